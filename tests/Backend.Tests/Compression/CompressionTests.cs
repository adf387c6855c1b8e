/*
 * Round-trips a 300-byte sample through each tested compression type, first as byte arrays via the
 * Compress and Decompress extensions and then as streams via the algorithm that
 * CompressionAlgorithm.GetAlgorithm returns. TarHelper is checked separately: it archives either a
 * folder or a map of entry names to files, and unpacks the archive under an existing root. Unpack
 * refuses an entry whose name would land outside that root.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarito.Compression;
using Xunit;

namespace Backend.Tests.Compression
{
    public class CompressionTests
    {
        /// <summary>
        /// The bytes cycle through 'a' to 'g' (i = 8 gives 8 % 7 + 'a' = 'b'), so the sample is
        /// highly repetitive and should shrink under any real compressor.
        /// </summary>
        private static readonly byte[] Data = Enumerable.Range(0, 300).Select(i => (byte)(i % 7 + 'a')).ToArray();

        [Theory]
        [InlineData("None")]
        [InlineData("GZip")]
        [InlineData("BZip2")]
        [InlineData("Zip")]
        [InlineData("LZMA")]
        public void RoundTripsBytesAndStreams(string name)
        {
            // The InlineData strings must match CompressionType member names exactly, or
            // Enum.Parse throws before anything is compressed.
            var type = (CompressionType)System.Enum.Parse(typeof(CompressionType), name);
            var packed = Data.Compress(type);
            Assert.Equal(Data, packed.Decompress(type));

            var algorithm = CompressionAlgorithm.GetAlgorithm(type);
            var target = new MemoryStream();
            algorithm.Compress(new MemoryStream(Data), target);
            var back = new MemoryStream();
            algorithm.Decompress(new MemoryStream(target.ToArray()), back);
            Assert.Equal(Data, back.ToArray());

            // A source already read into: only the rest is compressed.
            target = new MemoryStream();
            // The source holds 302 bytes with Position set to 2, so exactly 300 remain, and those
            // must decompress to Data.
            algorithm.Compress(new MemoryStream(new byte[] { 1, 2 }.Concat(Data).ToArray()) { Position = 2 }, target);
            back = new MemoryStream();
            algorithm.Decompress(new MemoryStream(target.ToArray()), back);
            Assert.Equal(Data, back.ToArray());
        }

        [Fact]
        public void CompressingShrinksAndUnknownTypeFallsBackToNone()
        {
            Assert.True(Data.Compress(CompressionType.BZip2).Length < Data.Length);
            // Skipping the first five bytes of the LZMA output leaves eight bytes that read
            // little-endian as 0x012C = 300, the length of Data.
            Assert.Equal(new byte[] { 0x2C, 1, 0, 0, 0, 0, 0, 0 }, Data.Compress(CompressionType.LZMA).Skip(5).Take(8).ToArray());
            // 99 is not among the five names tested above, yet GetAlgorithm returns the
            // pass-through algorithm for it instead of throwing.
            Assert.IsType<NullCompressionAlgorithm>(CompressionAlgorithm.GetAlgorithm((CompressionType)99));
        }
    }

    public class TarHelperTests
    {
        private static string NewFolder()
        {
            // Each call makes its own randomly named folder under the temp path, so the source,
            // archive and unpack roots stay apart.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ArchivesFolderAndMapAndUnpacksThem()
        {
            var src = NewFolder();
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "alpha");
            var tar = Path.Combine(NewFolder(), "folder.tar");
            // Archive is given only the folder's name, resolved against this current directory, so
            // entries are stored under that name and unpack to outDir/<folder>/sub/a.txt.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(src));
            TarHelper.Archive(Path.GetFileName(src), tar);
            var outDir = NewFolder();
            TarHelper.Unpack(tar, outDir);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(outDir, Path.GetFileName(src), "sub", "a.txt")));

            var map = new Dictionary<string, string> { { "x/y/b.txt", Path.Combine(src, "sub", "a.txt") } };
            var stripped = NewFolder();
            // With true the directory part of the entry name is dropped, so x/y/b.txt unpacks as
            // b.txt at the root; the false case below keeps x/y.
            TarHelper.Archive(tar, map, true);
            TarHelper.Unpack(tar, stripped);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(stripped, "b.txt")));
            var kept = NewFolder();
            TarHelper.Archive(tar, map, false);
            TarHelper.Unpack(tar, kept);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(kept, "x", "y", "b.txt")));
        }

        [Fact]
        public void UnpackRefusesEntriesOutsideTheRootAndMissingRoot()
        {
            var src = NewFolder();
            var file = Path.Combine(src, "evil.txt");
            File.WriteAllText(file, "x");
            var tar = Path.Combine(src, "evil.tar");
            // The entry name ../evil.txt would resolve to the parent of the unpack root, which
            // Unpack rejects with InvalidDataException; a root that does not exist fails with
            // DirectoryNotFoundException.
            TarHelper.Archive(tar, new Dictionary<string, string> { { "../evil.txt", file } }, false);
            Assert.Throws<InvalidDataException>(() => TarHelper.Unpack(tar, NewFolder()));
            Assert.Throws<DirectoryNotFoundException>(() => TarHelper.Unpack(tar, Path.Combine(src, "missing")));
        }
    }
}
