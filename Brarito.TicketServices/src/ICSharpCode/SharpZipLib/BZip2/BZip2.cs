using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.BZip2
{
    /// <summary>
    /// Performs BZip2 decompression or compression on streams
    /// </summary>
    internal sealed class BZip2
    {
        /// <summary>
        /// Prevent instantiation of this class
        /// </summary>
        private BZip2()
        {
        }

        #region Decompress

        /// <summary>
        /// Decompress the <paramref name="inStream">input</paramref> writing 
        /// uncompressed data to the <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream containing data to decompress.</param>
        /// <param name="outStream">The output stream to receive the decompressed data.</param>
        /// <exception cref="ArgumentNullException">Either <paramref name="inStream"/> or <paramref name="outStream"/> is <see langword="null"/></exception>
        public static void Decompress(
            Stream inStream,
            Stream outStream
            )
        {
            // Both streams are checked before anything is opened, so a null argument leaves the
            // other stream open.
            if (inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }
            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // The output stream is disposed of here, so the caller cannot use it after this call
            // returns.
            using (outStream)
            {
                // Bzip2 could also throw an exception
                using (BZip2InputStream bzipInput = new BZip2InputStream(inStream))
                {
                    int b = bzipInput.ReadByte();
                    // ReadByte returns -1 at the end of the data. This copies one byte at a time
                    // until the compressed input runs out.
                    while(b!=-1)
                    {
                        outStream.WriteByte((byte)b);
                        b = bzipInput.ReadByte();
                    }
                }
            }
        }
        #endregion

        #region Compress

        /// <summary>
        /// Compress the <paramref name="inStream">input stream</paramref> with Bzip2
        /// writing compressed data to the <paramref name="outStream">output stream</paramref>.
        /// </summary>
        /// <param name="inStream">The readable stream to compress.</param>
        /// <param name="outStream">The output stream to receive the compressed data.</param>
        /// <param name="blockSize">The block size to use.</param>
        /// <remarks>Valid block sizes are 1..9 with 1 giving the lowest compression and 9 the highest.</remarks>
        /// <exception cref="ArgumentNullException">Either <paramref name="inStream"/> or <paramref name="outStream"/> are <see langword="null"/>.</exception>
        public static void Compress(
            Stream inStream,
            Stream outStream,
            int blockSize
            )
        {
            if (inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }
            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // The input stream is disposed of here, so it is consumed and closed by this call.
            using (inStream)
            {
                // Bzip2 could also throw an exception here.
                // For example if blockSize < 1 or blockSize > 9
                using(BZip2OutputStream bzipOutput = new BZip2OutputStream(outStream, blockSize))
                {
                    int b = inStream.ReadByte();
                    // The whole input is copied one byte at a time until ReadByte returns -1.
                    while(b!=-1)
                    {
                        bzipOutput.WriteByte((byte)b);
                        b = inStream.ReadByte();
                    }
                }
            }
        }
        #endregion
    }
}
