/*
 * Stores data as a single Deflate-compressed entry named "file" in a zip archive through
 * SharpZipLib, and on decompression reads back the first entry. Both forms are offered: byte
 * arrays held in memory, and caller-supplied streams read from their current position. The
 * compressed methods end with Finish, which writes the archive's closing records.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Brarito.Compression
{
    internal class ZipCompressionAlgorithm : CompressionAlgorithm
    {
        public override byte[] Compress(byte[] source)
        {
            using (var @in = new MemoryStream(source))
            {
                var reader = new BinaryReader(@in);
                using (var s = new MemoryStream())
                {
                    var z = new ZipOutputStream(s);
                    // The entry's time is set to the current UTC time, so compressing the same
                    // input twice can give different bytes.
                    var entry = new ZipEntry("file")
                    {
                        DateTime = DateTime.UtcNow,
                        Size = source.Length,
                        CompressionMethod = CompressionMethod.Deflated
                    };
                    z.PutNextEntry(entry);
                    z.Write(reader.ReadBytes((int)@in.Length), 0, (int)@in.Length);
                    // Finish ends the entry and writes the zip central directory without closing
                    // s, which is still read below.
                    z.Finish();
                    z.Flush();
                    // GetBuffer's array can be longer than the data, so the copy is limited to
                    // s.Length bytes.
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
                var adapter = new ZipInputStream(ms);
                // GetNextEntry moves to the first entry, and the loop reads only that entry, so
                // any further entries are ignored.
                adapter.GetNextEntry();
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
            var reader = new BinaryReader(source);
            var zipOs = new ZipOutputStream(target);
            // This is the number of bytes from source's current position to its end; it becomes
            // the entry size and must fit in an int.
            var length = (int)(source.Length - source.Position);
            var entry = new ZipEntry("file")
            {
                DateTime = DateTime.UtcNow,
                Size = length,
                CompressionMethod = CompressionMethod.Deflated
            };
            zipOs.PutNextEntry(entry);
            // The rest of source, from its current position, is read into memory; it must fit in
            // an int.
            zipOs.Write(reader.ReadBytes(length), 0, length);
            // Finish writes the closing zip records without closing target.
            zipOs.Finish();
            zipOs.Flush();
            // Closing the BinaryReader also closes source, so the caller cannot use source after
            // this call.
            reader.Close();
        }

        public override void Decompress(Stream source, Stream target)
        {
            var b = new byte[4096];
            var adapter = new ZipInputStream(source);
            // Only the first entry is decompressed into target, read in chunks of up to 4096 bytes
            // until Read returns 0.
            adapter.GetNextEntry();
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
