namespace ICSharpCode.SharpZipLib.Core
{

	/// <summary>
	/// File event handler delegate.
	/// </summary>
	internal delegate void ProcessFileHandler(object sender, ScanEventArgs e);
}
