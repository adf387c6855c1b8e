/*
 * Abstract base for compressing and decompressing whole byte arrays or streams, with a factory
 * that maps a CompressionType to a new concrete algorithm instance on every call.
 */
using System.IO;

namespace Brarito.Compression
{
  internal abstract class CompressionAlgorithm
  {
    public abstract byte[] Compress(byte[] source);
    public abstract byte[] Decompress(byte[] source);
    public abstract void Compress(Stream source, Stream target);
    public abstract void Decompress(Stream source, Stream target);
    public static CompressionAlgorithm GetAlgorithm(CompressionType type)
    {
      switch (type)
      {
        case CompressionType.None:
          return new NullCompressionAlgorithm();
        case CompressionType.GZip:
          return new GZipCompressionAlgorithm();
        case CompressionType.LZMA:
          return new LzmaCompressionAlgorithm();
        case CompressionType.BZip2:
          return new BZip2CompressionAlgorithm();
        case CompressionType.Zip:
          return new ZipCompressionAlgorithm();
        // Any value not listed above, such as an integer cast to CompressionType, falls back to
        // the pass-through algorithm instead of throwing.
        default:
          return new NullCompressionAlgorithm();
      }
    }
    protected CompressionAlgorithm()
    {
    }
  }
}
