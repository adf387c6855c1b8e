namespace ICSharpCode.SharpZipLib.Tar
{
	/// <summary>
	/// Delegate invoked during processing to allow user control over extraction of entries.
	/// </summary>
	internal delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);

}
