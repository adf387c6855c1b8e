using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can dynamically provide 
	/// multiple <see cref="Stream">data sources</see> based on the contents 
	/// of an <see cref="ZipEntry"/>.
	/// </summary>
	internal interface IDynamicDataSource
	{
		/// <summary>
		/// Get a <see cref="Stream"/> containing the data for a given <see cref="ZipEntry"/>.
		/// </summary>
		/// <param name="entry">The <see cref="ZipEntry"/> to get data for.</param>
		/// <param name="name">The name given to the entry.</param>
		/// <returns>Returns a stream for the required entry.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}
}
