namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Directory event handler delegate.
	/// </summary>
	internal delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);
}
