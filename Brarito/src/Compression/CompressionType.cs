/*
 * Lists the compression formats: none, GZip, LZMA, BZip2 and Zip.
 */
namespace Brarito.Compression
{
    internal enum CompressionType
    {
        None,
        GZip,
        LZMA,
        BZip2,
        Zip
    }
}
