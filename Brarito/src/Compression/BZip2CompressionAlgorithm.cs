/*
 * Compresses and decompresses data with BZip2 through SharpZipLib, either as byte arrays held
 * wholly in memory or between caller-supplied streams. The array methods wrap the input in a
 * MemoryStream, pass it through BZip2OutputStream or BZip2InputStream, and copy out only the used
 * part of the result buffer. The stream methods start at each stream's current position and close
 * neither stream.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

namespace Brarito.Compression
{
    internal class BZip2CompressionAlgorithm : CompressionAlgorithm
    {
        public override byte[] Compress(byte[] source)
        {
            using (var @in = new MemoryStream(source))
            {
                var reader = new BinaryReader(@in);
                using (var s = new MemoryStream())
                {
                    var binaryOs = new BZip2OutputStream(s) { IsStreamOwner = false };
                    // Close finishes the BZip2 stream, writing whatever is still buffered, and
                    // leaves s open for the copy.
                    binaryOs.Write(reader.ReadBytes((int)@in.Length), 0, (int)@in.Length);
                    binaryOs.Close();
                    // GetBuffer returns the whole backing array, which can be longer than the data
                    // written, so only s.Length bytes are copied; e.g. 37 compressed bytes in a
                    // 256-byte array give a 37-byte result.
                    var buffer = new byte[s.Length];
                    Array.Copy(s.GetBuffer(), 0L, buffer, 0L, s.Length);
                    reader.Close();
                    return buffer;
                }
            }
        }

        public override byte[] Decompress(byte[] source)
        {
            using (var s = new MemoryStream())
            using (var writer = new BinaryWriter(s))
            using (var ms = new MemoryStream(source))
            {
                var b = new byte[4096];
                var adapter = new BZip2InputStream(ms);
                while (true)
                {
                    // Read returns 0 only once the compressed data is exhausted; each pass moves
                    // at most 4096 decompressed bytes into s.
                    var size = adapter.Read(b, 0, 4096);
                    if (size != 0)
                    {
                        writer.Write(b, 0, size);
                        continue;
                    }
                    break;
                }
                var buffer = new byte[s.Length];
                Array.Copy(s.GetBuffer(), 0, buffer, 0, s.Length);
                writer.Close();
                return buffer;
            }
        }

        public override void Compress(Stream source, Stream target)
        {
            var reader = new BinaryReader(source);
            // With IsStreamOwner false, the Close below finishes the BZip2 data but leaves target
            // open for the caller.
            var bzip2Os = new BZip2OutputStream(target) { IsStreamOwner = false };
            // The rest of source, from its current position, is read into memory first; it must
            // fit in an int.
            var length = (int)(source.Length - source.Position);
            bzip2Os.Write(reader.ReadBytes(length), 0, length);
            bzip2Os.Close();
        }

        public override void Decompress(Stream source, Stream target)
        {
            var b = new byte[4096];
            // Decompression starts at source's current position and copies 4096-byte chunks to
            // target until Read returns 0.
            var adapter = new BZip2InputStream(source);
            while (true)
            {
                var size = adapter.Read(b, 0, 4096);
                if (size != 0)
                {
                    target.Write(b, 0, size);
                    continue;
                }
                break;
            }
        }
    }
}
