// Stand-in for the LZMA SDK (SevenZip, SevenZip.Compression.LZMA): only the members that
// Brarito.Compression.LzmaCompressionAlgorithm calls. The coding itself is handed on to the
// SharpCompress package's LZMA coder.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public enum CoderPropID
    {
        DefaultProp = 0,
        DictionarySize,
        UsedMemorySize,
        Order,
        BlockSize,
        PosStateBits,
        LitContextBits,
        LitPosBits,
        NumFastBytes,
        MatchFinder,
        MatchFinderCycles,
        NumPasses,
        Algorithm,
        NumThreads,
        EndMarker
    }

    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace SevenZip.Compression.LZMA
{
    public class Encoder
    {
        private int _dictionarySize = 1 << 22;
        private int _numFastBytes = 32;
        private bool _endMarker;

        /// <summary>Takes the properties the SharpCompress coder can honour: dictionary size, fast bytes and end marker.</summary>
        public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
        {
            for (var i = 0; i < propIDs.Length; i++)
            {
                switch (propIDs[i])
                {
                    case CoderPropID.DictionarySize: _dictionarySize = (int)properties[i]; break;
                    case CoderPropID.NumFastBytes: _numFastBytes = (int)properties[i]; break;
                    case CoderPropID.EndMarker: _endMarker = (bool)properties[i]; break;
                }
            }
        }

        private LzmaStream Open(Stream outStream)
        {
            return new LzmaStream(new LzmaEncoderProperties(_endMarker, _dictionarySize, _numFastBytes), false, outStream);
        }

        /// <summary>Writes the five property bytes of the coder as it will be run.</summary>
        public void WriteCoderProperties(Stream outStream)
        {
            using (var lzma = Open(new MemoryStream()))
            {
                outStream.Write(lzma.Properties, 0, 5);
            }
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            using (var lzma = Open(outStream))
            {
                inStream.CopyTo(lzma);
            }
        }
    }

    public class Decoder
    {
        private byte[] _properties;

        public void SetDecoderProperties(byte[] properties)
        {
            if (properties.Length < 5)
                throw new ArgumentException("LZMA properties need five bytes");
            _properties = properties;
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            // The SharpCompress coder refuses an end marker behind a known size, so it is given no
            // size and the loop reads no further than outSize.
            var lzma = new LzmaStream(_properties, inStream, inSize, -1);
            var buffer = new byte[4096];
            var left = outSize < 0 ? long.MaxValue : outSize;
            int read;
            while (left > 0 && (read = lzma.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
            {
                outStream.Write(buffer, 0, read);
                left -= read;
            }
        }
    }
}
