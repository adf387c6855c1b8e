namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Completed file handler delegate.
	/// Called when processing of a file has completed.
	/// </summary>
	internal delegate void CompletedFileHandler(object sender, ScanEventArgs e);
}
