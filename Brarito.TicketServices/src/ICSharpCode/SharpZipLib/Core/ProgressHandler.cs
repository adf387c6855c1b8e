using System;

namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked during processing of files or archives.
	/// </summary>
	internal delegate void ProgressHandler(object sender, ProgressEventArgs e);
}
