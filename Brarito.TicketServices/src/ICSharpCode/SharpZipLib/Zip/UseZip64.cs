namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines whether Zip64 extensions are used when creating Zip files.
	/// </summary>
	/// <remarks>
	/// Zip64 extensions can provide greater than 4GB file sizes,
	/// but are not as widely supported as older style Zip files, 
	/// use these extensions with care.
	/// </remarks>
	internal enum UseZip64
	{
		/// <summary>
		/// Zip64 will never be used.
		/// </summary>
		Off,
		/// <summary>
		/// Zip64 will always be used.
		/// </summary>
		/// <remarks>Archives created will not be readable by some older archivers or tools.</remarks>
		On,
		/// <summary>
		/// If required Zip64 will be used.
		/// </summary>
		Dynamic,
	}
}
