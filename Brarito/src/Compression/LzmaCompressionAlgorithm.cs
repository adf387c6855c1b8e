/*
 * Compresses and decompresses data with LZMA from the 7-Zip SDK. The compressed form is a 13-byte
 * header, the 5 coder property bytes and then the uncompressed length as 8 little-endian bytes,
 * followed by the LZMA data. Decompress reads the header back in that order before decoding. The
 * array methods wrap their input and output in MemoryStreams and call the stream methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SevenZip;
using SevenZip.Compression.LZMA;

namespace Brarito.Compression
{
    class LzmaCompressionAlgorithm : CompressionAlgorithm
    {
        public override byte[] Compress(byte[] source)
        {
            using (var s = new MemoryStream())
            using (var inS = new MemoryStream(source))
            {
                Compress(inS, s);
                // ToArray returns only the bytes written, so no trimming is needed as in the other
                // algorithms.
                return s.ToArray();
            }
        }

        public override byte[] Decompress(byte[] source)
        {
            using (var s = new MemoryStream())
            using (var inS = new MemoryStream(source))
            {
                Decompress(inS, s);
                return s.ToArray();
            }
        }

        public override void Compress(Stream source, Stream target)
        {
            // Each property is paired by index with the entry at the same position in values
            // below, so both arrays must keep the same order.
            var properties = new CoderPropID[]
            {
                CoderPropID.DictionarySize,
                CoderPropID.PosStateBits,
                CoderPropID.LitContextBits,
                CoderPropID.LitPosBits,
                CoderPropID.Algorithm,
                CoderPropID.NumFastBytes,
                CoderPropID.MatchFinder,
                CoderPropID.EndMarker
            };
            // These give a dictionary of 1 << 21 = 2,097,152 bytes, 273 fast bytes, the bt4 match
            // finder and an end marker, in the order of properties above.
            var values = new object[]
            {
                1 << 21,
                2,
                4,
                0,
                2,
                273,
                "bt4",
                true
            };
            // Setup encoder
            var encoder = new SevenZip.Compression.LZMA.Encoder();
            encoder.SetCoderProperties(properties, values);
            encoder.WriteCoderProperties(target);
            // The length counts only the bytes from source's current position to its end.
            var fileSize = source.Length - source.Position;
            // The length is written least significant byte first; e.g. 1000 (0x3E8) is written as
            // E8 03 followed by six zero bytes.
            for (var i = 0; i < 8; i++)
            {
                target.WriteByte((Byte)(fileSize >> (8 * i)));
            }
            // Passing -1 for both sizes makes the encoder read source to its end.
            encoder.Code(source,target,-1,-1,null);
        }

        public override void Decompress(Stream source, Stream target)
        {
            var properties = new Byte[5];
            // These 5 bytes are the ones WriteCoderProperties wrote at the start of the compressed
            // data.
            if (source.Read(properties, 0, 5) != 5)
            {
                throw new Exception("input .lzma is too short");
            }
            var decoder = new SevenZip.Compression.LZMA.Decoder();
            decoder.SetDecoderProperties(properties);
            long outSize = 0;
            // The 8 length bytes are put back together least significant first, so E8 03 00 00 00
            // 00 00 00 gives 1000; a ReadByte result of -1 means the header is cut short.
            for (var i = 0; i < 8; i++)
            {
                var x = source.ReadByte();
                if (x < 0)
                {
                    throw new Exception("Can't Read 1");
                }
                outSize |= ((long)(Byte)x << (8*i));
            }
            // Everything after the 13-byte header, up to the end of source, is handed to the
            // decoder as compressed data.
            var compressedSize = source.Length - source.Position;
            decoder.Code(source,target,compressedSize,outSize,null);
        }
    }
}
