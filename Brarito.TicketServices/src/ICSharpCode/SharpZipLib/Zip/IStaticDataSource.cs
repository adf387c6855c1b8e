using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can be evaluated multiple times.
	/// </summary>
	internal interface IStaticDataSource
	{
		/// <summary>
		/// Gets a <see cref="Stream">source</see> for this entry.
		/// </summary>
		/// <returns>Returns the <see cref="Stream"/> result or null if none is available.</returns>
		Stream GetSource();
	}
}
