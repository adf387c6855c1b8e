namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// File failure handler delegate.
	/// </summary>
	internal delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);
}
