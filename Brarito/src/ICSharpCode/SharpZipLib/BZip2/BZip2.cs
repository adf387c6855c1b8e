using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.BZip2
{
    /// <summary>
    /// A class providing compression and decompression of BZip2 streams.
    /// </summary>
    sealed class BZip2
    {
        /// <summary>
        /// Decompress the <paramref name="inStream">input</paramref> writing
        /// uncompressed data to the <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream containing data to decompress.</param>
        /// <param name="outStream">The output stream to receive the decompressed data.</param>
        public static void Decompress(Stream inStream, Stream outStream)
        {
            if (inStream == null) {
                throw new ArgumentNullException("inStream");
            }

            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // outStream is disposed when decompression ends, even if an exception is thrown, so
            // the caller cannot reuse it.
            using (outStream)
            {
                using (var bzipInput = new BZip2InputStream(inStream))
                {
                    // Reads one byte at a time until ReadByte returns -1 at the end of the data.
                    var c = bzipInput.ReadByte();
                    while ( c != -1 )
                    {
                        outStream.WriteByte((byte)c);
                        c = bzipInput.ReadByte();
                    }
                }
            }
        }

        /// <summary>
        /// Compress the <paramref name="inStream">input stream</paramref> sending
        /// result data to <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream to compress.</param>
        /// <param name="outStream">The output stream to receive the compressed data.</param>
        /// <param name="blockSize">The block size to use.</param>
        /// <remarks>Both streams are closed on completion if successful.</remarks>
        public static void Compress(Stream inStream, Stream outStream, int blockSize)
        {
            if (inStream == null) {
                throw new ArgumentNullException("inStream");
            }

            if (outStream == null) {
                throw new ArgumentNullException("outStream");
            }
            // Disposing inStream here closes it after compressing, so the caller loses access to
            // it.
            using (inStream)
            {
                // Disposing the output stream flushes the last block.
                using (var bzipOutput = new BZip2OutputStream(outStream, blockSize))
                {
                    // Copies one byte at a time; an empty input still produces a valid BZip2
                    // stream.
                    for (var c = inStream.ReadByte(); c != -1; c = inStream.ReadByte())
                        bzipOutput.WriteByte((byte)c);
                }
            }
        }

        /// <summary>
        /// The private constructor prevents instances; only the static methods are used.
        /// </summary>
        private BZip2()
        {
        }
    }
}
