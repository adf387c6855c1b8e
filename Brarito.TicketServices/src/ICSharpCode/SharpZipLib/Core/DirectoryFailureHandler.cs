namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Directory failure handler delegate.
	/// Called when a directory failure is detected.
	/// </summary>
	internal delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);
}
