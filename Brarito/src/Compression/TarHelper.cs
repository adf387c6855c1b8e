/*
 * Writes tar archives with SharpZipLib and extracts them into a directory. One Archive overload
 * stores a single path and recurses into it if it is a directory. The other stores a set of files
 * under names chosen by the caller. Unpack writes each entry below an existing root and rejects
 * any entry whose resolved path falls outside that root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Tar;
namespace Brarito.Compression
{
    internal static class TarHelper {
        public static void Archive(string sourceRoot,string target)
        {
            using (var fs = File.Create(target))
            {
                using (var archive = TarArchive.CreateOutputTarArchive(fs))
                {
                    // With AsciiTranslate off, file contents are stored byte for byte; with
                    // ApplyUserInfoOverrides off, the user and group information already on each
                    // entry is kept.
                    archive.AsciiTranslate = false;
                    archive.ApplyUserInfoOverrides = false;
                    archive.SetKeepOldFiles(false);
                    // Passing true makes WriteEntry also add everything below sourceRoot when it
                    // is a directory.
                    archive.WriteEntry(TarEntry.CreateEntryFromFile(sourceRoot), true);
                }
            }
        }

        /// <summary>
        /// Each key is the name the entry gets in the archive and each value is the file on disk
        /// that it is read from.
        /// </summary>
        public static void Archive(string target,Dictionary<string,string> files,bool shouldStripPaths)
        {
            using (var fs = File.Create(target))
            {
                using (var archive = TarArchive.CreateOutputTarArchive(fs))
                {
                    archive.AsciiTranslate = false;
                    archive.ApplyUserInfoOverrides = false;
                    archive.SetKeepOldFiles(false);
                    foreach(var pair in files)
                    {
                        var entry = TarEntry.CreateEntryFromFile(pair.Value);
                        // In some cases, we don't want the root path, just the filename. So stripping here
                        // lets us just get the part we need.
                        if(shouldStripPaths)
                            entry.Name = Path.GetFileName(pair.Key);
                        else
                            entry.Name = pair.Key;
                        // Passing false stops recursion, so a directory given as a value adds only
                        // its own entry; with stripping on, two keys that share a file name
                        // produce two entries with the same name.
                        archive.WriteEntry(entry, false);
                    }
                }
            }
        }
        public static void Unpack(string source,string root)
        {
            // root must already exist, because Unpack does not create it.
            if(!Directory.Exists(root))
                throw new DirectoryNotFoundException(root);

            // The trailing separator keeps the prefix check below from accepting a sibling; with
            // root /data/out, /data/out2/x does not start with /data/out/.
            var rootPath = Path.GetFullPath(root);
            if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                rootPath += Path.DirectorySeparatorChar;

            using (var fs = File.OpenRead(source))
            {
                using (var tar = new TarInputStream(fs))
                {
                    TarEntry entry;
                    while ((entry = tar.GetNextEntry()) != null)
                    {
                        // Tar names use '/', so they are converted, and leading separators are
                        // trimmed so that a name such as /etc/x is taken as relative to root.
                        var name = entry.Name.Replace('/', Path.DirectorySeparatorChar)
                            .TrimStart(Path.DirectorySeparatorChar);
                        // GetFullPath resolves .. segments, so a name like a/../../x resolves
                        // above root and fails the check; adding a separator to destination lets
                        // an entry that resolves to root itself pass. Case is ignored in the
                        // comparison.
                        var destination = Path.GetFullPath(Path.Combine(rootPath, name));
                        if (!(destination + Path.DirectorySeparatorChar).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidDataException("Tar entry is outside the target directory: " + entry.Name);

                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(destination);
                            continue;
                        }

                        // The parent directory is created because a file entry can come without,
                        // or before, its directory's entry.
                        var parent = Path.GetDirectoryName(destination);
                        if (!string.IsNullOrEmpty(parent))
                            Directory.CreateDirectory(parent);

                        // File.Create replaces any existing file at destination, and
                        // CopyEntryContents writes the current entry's data into it.
                        using (var outStream = File.Create(destination))
                        {
                            tar.CopyEntryContents(outStream);
                        }
                    }
                }
            }
        }
    }
}
