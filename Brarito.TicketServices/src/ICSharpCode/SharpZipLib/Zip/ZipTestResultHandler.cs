namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Delegate invoked during <see cref="ZipFile.Test">testing</see> if supplied.
	/// </summary>
	internal delegate void ZipTestResultHandler(TestStatus status, string message);
}
