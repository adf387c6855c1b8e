using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{

	/// <summary>
	/// Defines facilities for data storage when updating Zip Archives.
	/// </summary>
	internal interface IArchiveStorage
	{
		/// <summary>
		/// Get the <see cref="FileUpdateMode"/> to apply during updates.
		/// </summary>
		FileUpdateMode UpdateMode { get; }
		
		/// <summary>
		/// Get an empty <see cref="Stream">output stream</see> that can be used temporarily.
		/// </summary>
		/// <returns>Returns an empty <see cref="Stream"/> that can use to save intermediate data.</returns>
		Stream GetTemporaryOutput();

		/// <summary>
		/// Converts a temporary <see cref="Stream"/> to its final form.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> that can be used to read 
		/// the final storage for the archive.</returns>
		Stream ConvertTemporaryToFinal();

		/// <summary>
		/// Make a temporary copy of the original stream.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to copy.</param>
		/// <returns>Returns a temporary output <see cref="Stream"/> that is a copy of the input.</returns>
		Stream MakeTemporaryCopy(Stream stream);

		/// <summary>
		/// Return a stream suitable for performing direct updates on the original source.
		/// </summary>
		/// <param name="stream">The original source stream.</param>
		/// <returns>Returns a stream suitable for direct updating.</returns>
		/// <remarks>This may be the same as the original source stream.</remarks>
		Stream OpenForDirectUpdate(Stream stream);

		/// <summary>
		/// Disposes this instance, ensuring that all resources are released.
		/// </summary>
		void Dispose();
	}
}
