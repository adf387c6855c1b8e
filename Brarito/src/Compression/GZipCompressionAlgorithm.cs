/*
 * Compresses and decompresses data in the GZip format through SharpZipLib, either as byte arrays
 * held in memory or between caller-supplied streams. The array methods run a MemoryStream through
 * GZipOutputStream or GZipInputStream and copy out the used bytes. The stream methods work from
 * each stream's current position and finish the GZip data with Finish rather than Close.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Brarito.Compression
{
    /// <summary>
    /// Represents a GZip compression class.
    /// </summary>
    internal class GZipCompressionAlgorithm : CompressionAlgorithm
    {
        public override byte[] Compress(byte[] source)
        {
            using (var @in = new MemoryStream(source))
            {
                var binaryReader = new BinaryReader(@in);
                using (var s = new MemoryStream())
                {
                    var gzipOs = new GZipOutputStream(s);
                    gzipOs.Write(binaryReader.ReadBytes((int)@in.Length), 0, (int)@in.Length);
                    // Finish writes the remaining compressed data and the GZip trailer without
                    // closing s, which the copy below still reads.
                    gzipOs.Finish();
                    gzipOs.Flush();
                    // Only the first s.Length bytes of the array from GetBuffer are data, so the
                    // copy is trimmed to that length.
                    var buffer = new byte[s.Length];
                    Array.Copy(s.GetBuffer(), 0L, buffer, 0L, s.Length);
                    binaryReader.Close();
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
                // 4096 sets the input stream's internal buffer size, the same size as the chunks
                // read in the loop below.
                var adapter = new GZipInputStream(ms, 4096);
                while (true)
                {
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
            var binaryReader = new BinaryReader(source);
            var gzipOs = new GZipOutputStream(target);
            // All of source from its current position is read into memory at once, so the
            // remaining length must fit in an int.
            var length = (int)(source.Length - source.Position);
            gzipOs.Write(binaryReader.ReadBytes(length), 0, length);
            // Finish completes the GZip data, trailer included, without closing target.
            gzipOs.Finish();
            gzipOs.Flush();
        }

        public override void Decompress(Stream source, Stream target)
        {
            var b = new byte[4096];
            // Reads from source's current position until Read returns 0, writing each chunk of up
            // to 4096 bytes to target.
            var adapter = new GZipInputStream(source, 4096);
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
