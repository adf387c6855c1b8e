/*
 * Lets a byte array be compressed or decompressed in one call by looking up the algorithm for the
 * given CompressionType and passing the whole array to it.
 */
namespace Brarito.Compression
{
    internal static class ByteArrayExtensions
    {
        public static byte[] Compress(this byte[] buffer, CompressionType type)
        {
            return CompressionAlgorithm.GetAlgorithm(type).Compress(buffer);
        }

        public static byte[] Decompress(this byte[] buffer, CompressionType type)
        {
            return CompressionAlgorithm.GetAlgorithm(type).Decompress(buffer);
        }
    }
}
