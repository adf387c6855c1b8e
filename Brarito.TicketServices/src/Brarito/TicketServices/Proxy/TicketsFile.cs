/*
 * Manages the ticket data file and image zip, each as an active and a staged copy, in a data
 * folder next to the kernel assembly. Activate replaces the active pair with the staged pair and
 * unpacks the images into a cache folder, and ExtractImagesToCache does that unpacking, writing
 * only files not already cached. TicketDataService calls these to decide when to reload, and reads
 * cached images by name from CacheLocation.
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;

using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace Brarito.TicketServices.Proxy
{
    static class TicketsFile
    {
        const string _ticketsDataFileName = "tickets-profile.data";
        const string _ticketsImagesFileName = "tickets-images.zip";
        const string _stagedTicketsDataFileName = "staged_tickets-profile.data";
        const string _stagedTicketsImagesFileName = "staged_tickets-images.zip";
        /// <summary>
        /// The trailing backslash lets callers append an entry or image name straight onto
        /// CacheLocation.
        /// </summary>
        const string _cacheLocationDirectoryName = @"tickets-images\";
        static public string DataPath { get { return GetPath(_ticketsDataFileName); } }
        static public string ImagePath { get { return GetPath(_ticketsImagesFileName); } }
        static public string StagedDataPath { get { return GetPath(_stagedTicketsDataFileName); } }
        static public string StagedImagePath { get { return GetPath(_stagedTicketsImagesFileName); } }
        static public string CacheLocation { get { return GetPath(_cacheLocationDirectoryName); } }
        /// <summary>
        /// A pair counts only when both files exist; a lone data or image file is ignored.
        /// </summary>
        static public bool GetHasStaged()
        {
            return File.Exists(StagedDataPath) && File.Exists(StagedImagePath);
        }
        static public bool GetHasActive()
        {
            return File.Exists(DataPath) && File.Exists(ImagePath);
        }
        static public bool Activate()
        {
            if (!GetHasStaged())
                return false;

            bool movedData = false;
            try
            {
                // The active files are deleted first because File.Move fails when the destination
                // already exists.
                if (File.Exists(DataPath))
                    File.Delete(DataPath);

                if (File.Exists(ImagePath))
                    File.Delete(ImagePath);

                // Data moves before images; if the image move throws, the catch below returns the
                // data file to staging so the pair can be activated again, although the old active
                // files are already deleted.
                File.Move(StagedDataPath, DataPath);
                movedData = true;
                File.Move(StagedImagePath, ImagePath);

                // The result is the extraction result, so a bad zip leaves the new files active
                // while reporting false.
                return ExtractImagesToCache();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Unhandled exception occurred in TicketsFile.Activate", ex);
                if (movedData)
                {
                    LogHelper.Instance.Log("Tickets data moved with images.  Moving tickets data back.");
                    try
                    {
                        /// Move the data file back to the staged location if the images have failed.
                        File.Move(DataPath, StagedDataPath);
                    }
                    catch(Exception ex2)
                    {
                        LogHelper.Instance.Log("Unhandled exception occurred in TicketsFile.Activate move back.", ex2);
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Cached files are never overwritten except version.txt, so an image whose name is already
        /// in the cache keeps its old content. Any exception returns false, keeping files written
        /// before it.
        /// </summary>
        static public bool ExtractImagesToCache()
        {
            try
            {
                using (var zipFile = new ZipFile(ImagePath))
                {
                    if (!Directory.Exists(CacheLocation))
                        Directory.CreateDirectory(CacheLocation);

                    string cacheFullPath = Path.GetFullPath(CacheLocation);

                    foreach (ZipEntry entry in zipFile)
                    {
                        string newFile = CacheLocation + entry.Name;

                        // Entry names whose ".." segments resolve outside the cache folder are
                        // logged and skipped instead of written.
                        if (!Path.GetFullPath(newFile).StartsWith(cacheFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            LogHelper.Instance.Log(string.Format("Tickets image entry {0} lies outside the image cache and was skipped", entry.Name));
                            continue;
                        }

                        // Directory entries hold no data; a file's folder is created below.
                        if (!entry.IsFile)
                            continue;

                        if (!File.Exists(newFile) || entry.Name.Equals("version.txt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            using (var stream = zipFile.GetInputStream(entry))
                            {
                                using (var binaryReader = new BinaryReader(stream))
                                {
                                    // Each entry is read in one buffer sized by entry.Size, and
                                    // the folder for a nested name such as "a/b.png" is created
                                    // before writing.
                                    byte[] buffer = binaryReader.ReadBytes((int)entry.Size);
                                    Directory.CreateDirectory(Path.GetDirectoryName(newFile));
                                    using (var fileStream = new FileStream(newFile, FileMode.Create, FileAccess.Write))
                                    {
                                        fileStream.Write(buffer, 0, buffer.Length);
                                        fileStream.Close();
                                    }
                                }
                            }
                        }
                    }
                }

                LogHelper.Instance.Log("Tickets data service ExtractImagesToCache complete");
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Unhandled exception occurred in TicketsFile.ExtractImagesToCache", ex);
                return false;
            }
        }
        static string GetPath(string fileName)
        {
            var directory = Path.GetDirectoryName(typeof(IKernelService).Assembly.Location);
            // With the assembly in "<root>\bin", "tickets-profile.data" maps to
            // "<root>\bin\..\data\tickets-profile.data", a data folder beside bin.
            return Path.Combine(directory, string.Format("..\\data\\{0}", fileName));
        }
    }
}
