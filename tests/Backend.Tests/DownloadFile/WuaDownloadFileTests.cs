/*
 * Drives WuaDownloadFile against the simulated update agent in Manager.Instance and the
 * DownloadFileService singleton, then checks the status trail and final state of each scenario.
 * Load writes agent lines to a temp file and reloads the agent. New saves a download-file record
 * keyed by an update id and wraps it. Run repeats one update-manager pass until the record is
 * deleted, a reboot is flagged or the pass limit is hit. Both singletons live on between tests, so
 * Load clears the reboot flag each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brarito.UpdateManager.ComponentModel;
using Brarito.UpdateManager.DownloadFile;
using Brarito.UpdateService.Model;
using Brarito.WUA;
using Xunit;

namespace Backend.Tests.DownloadFile
{
    // One class: the agent and the download-file service are singletons, as in the update manager.
    public class WuaDownloadFileTests
    {
        /// <summary>
        /// These update ids serve as file keys. C is never written into an agent file, so it stands
        /// for an update the search does not find.
        /// </summary>
        private const string A = "11111111-1111-1111-1111-111111111111", B = "22222222-2222-2222-2222-222222222222", C = "33333333-3333-3333-3333-333333333333";

        /// <summary>
        /// Each line is an update id followed by its state and optional flags such as
        /// download-error=, install-error= or reboot, as the tests below use them.
        /// </summary>
        private static void Load(params string[] lines)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            Manager.Instance.Load(path);
            Manager.Instance.WorkTime = 10;
            DownloadFileService.Instance.IsRebootRequired = false;
        }

        private static WuaDownloadFile New(string key, DateTime? end = null)
        {
            // Name takes the first four characters of the key, so a key shorter than four would
            // throw here. EndTime, when set, closes the window in which the file may proceed.
            var data = new DownloadFileData { Id = Guid.NewGuid(), FileKey = key, Name = key.Substring(0, 4), EndTime = end };
            DownloadFileService.Instance.SaveDownloadFile(data);
            return new WuaDownloadFile(data);
        }

        // What the update manager does each pass, until the record is deleted.
        private static List<string> Run(WuaDownloadFile file, int passes = 300)
        {
            // The loop condition is checked before the first pass, so a record that is already
            // gone or a reboot flag that is already set gives no passes at all.
            for (var i = 0; i < passes && DownloadFileService.Instance.Contains(file.DownloadFileData.Id) && !DownloadFileService.Instance.IsRebootRequired; i++)
            {
                file.ProcessDownloadFile();
                WuaDownloadFile.StartDownloads();
                WuaDownloadFile.StartInstalls();
                Thread.Sleep(5);
            }
            // Each status is flattened to Type and Message, plus ": " and the trimmed Details when
            // present, for example "Info Update is installed".
            return DownloadFileService.Instance.GetStatuses().Where(s => s.DownloadFileId == file.DownloadFileData.Id).Select(s => s.Type + " " + s.Message + (s.Details == null ? "" : ": " + s.Details.TrimEnd())).ToList();
        }

        [Fact]
        public void AvailableUpdateIsInstalledAndInstalledOrMissingCompleteAtOnce()
        {
            Load(A + " available", B + " installed");
            var file = New(A);
            Assert.Equal(new[] { "Info Update is available, pending download", "Info Update is downloaded", "Info Update is downloaded, pending install", "Info Update is installed", "Info DownloadFile success" }, Run(file));
            Assert.Equal(DownloadFileDataState.Complete, file.DownloadFileData.DownloadFileDataState);
            List<Update> updates;
            Manager.Instance.ListAvailable(out updates);
            Assert.True(updates[0].IsInstalled);

            foreach (var other in new[] { Tuple.Create(B, "Update is already installed"), Tuple.Create(C, "Update is not available") })
            {
                var file2 = New(other.Item1);
                // One pass is enough: an installed or unknown update reports success at once, and
                // the record is removed.
                Assert.Equal(new[] { "Info DownloadFile success" }, Run(file2, 1));
                Assert.Equal(other.Item2, file2.DownloadFileData.Message);
                Assert.False(DownloadFileService.Instance.Contains(file2.DownloadFileData.Id));
            }
        }

        [Fact]
        public void AgentErrorsEndInErrorWithTheirText()
        {
            // A fails in the download step and B, already downloaded, fails in the install step,
            // each with the code given on its line.
            Load(A + " available download-error=0x80240022", B + " downloaded install-error=0x80070643");
            var download = New(A);
            Assert.Equal("Error DownloadFile error: Code: 0x80240022, Message: Download failed, Details: " + A, Run(download).Last());
            Assert.Equal(DownloadFileDataState.Error, download.DownloadFileData.DownloadFileDataState);
            Assert.False(DownloadFileService.Instance.Contains(download.DownloadFileData.Id));
            Assert.Equal("Error DownloadFile error: Code: 0x80070643, Message: Install failed, Details: " + B, Run(New(B)).Last());

            // A key that is not a GUID makes this first call record an unhandled-exception error
            // and delete the record. The Run below therefore does no passes and only returns that
            // one status.
            var badKey = New("not-a-guid");
            badKey.ProcessDownloadFile();
            Assert.False(DownloadFileService.Instance.Contains(badKey.DownloadFileData.Id));
            Assert.StartsWith("Error DownloadFile error: An unhandled exception occurred in WuaDownloadFile.CheckUpdateErrors", Run(badKey).Single());
        }

        [Fact]
        public void AFailedSearchEndsInErrorAndADroppedDownloadIsQueuedAgain()
        {
            // This path was never created, so the agent has nothing to search and the file ends
            // with a single search error.
            Manager.Instance.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            Assert.Equal("Error DownloadFile error: Update search failed", Run(New(A)).Single());

            Load(A + " available");
            var dropped = New(A);
            // Reloading the agent after one pass discards what that pass set up, yet later passes
            // still reach success, so the download is queued again.
            dropped.ProcessDownloadFile();
            Load(A + " available");
            Assert.Equal("Info DownloadFile success", Run(dropped).Last());
        }

        [Fact]
        public void OutsideItsWindowItWaitsAndPendingRebootIsMarked()
        {
            Load(A + " downloaded", B + " downloaded reboot");
            // An EndTime one minute in the past puts the file outside its window: five passes
            // leave it in PostDownload and nothing enters the install queue.
            var late = New(A, DateTime.Now.AddMinutes(-1));
            Run(late, 5);
            Assert.Equal(DownloadFileDataState.PostDownload, late.DownloadFileData.DownloadFileDataState);
            Assert.Empty(Manager.Instance.ListInstallQueue());

            var reboot = New(B);
            // Run stops as soon as the reboot flag is set, which leaves the file in Installing.
            // Clearing the flag and restarting the agent lets the next Run finish.
            Run(reboot);
            Assert.True(DownloadFileService.Instance.IsRebootRequired);
            Assert.Equal(DownloadFileDataState.Installing, reboot.DownloadFileData.DownloadFileDataState);
            DownloadFileService.Instance.IsRebootRequired = false;
            Manager.Instance.Restart();
            Assert.Equal("Info DownloadFile success", Run(reboot).Last());
        }
    }
}
