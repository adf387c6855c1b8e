// Stand-in for the update manager's part that runs handlers: builds download-file records from the
// command line and drives the WuaDownloadFile handler pass after pass until each record ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarito.IPC.Framework;
using Brarito.UpdateManager.ComponentModel;
using Brarito.UpdateManager.DownloadFile;
using Brarito.UpdateService.Model;
using Brarito.WUA;

namespace UpdateManager
{
    /// <summary>The update manager's IPC command that the update services extension sends.</summary>
    [Command("ForceDvdDataPublish")]
    internal class ForceDvdDataPublishCommand
    {
    }

    internal static class Program
    {
        private const string Usage = "UpdateManager.exe --listen [SECONDS]\n  or UpdateManager.exe CATALOGUE [--interval MS] [--passes N] [--work MS] --update GUID NAME [--start T] [--end T] [--script CMD] [--update ...]\n  T: a date/time or +SECONDS from now";

        private static int Main(string[] args)
        {
            // --listen [SECONDS]: only answer the update manager's IPC commands on rcp://localhost:7004.
            if (args.Length > 0 && args[0] == "--listen")
            {
                using (var host = new IPCServiceHost(IPCProtocol.Parse("rcp://localhost:7004"), typeof(ForceDvdDataPublishCommand)))
                {
                    host.CommandReceived += line => Console.WriteLine("received {0}", line);
                    host.Start();
                    Console.WriteLine("listening on rcp://localhost:7004");
                    Thread.Sleep(args.Length > 1 ? int.Parse(args[1]) * 1000 : Timeout.Infinite);
                }
                return 0;
            }
            if (args.Length < 4)
            {
                Console.WriteLine(Usage);
                return 2;
            }

            var records = new List<DownloadFileData>();
            int interval = 300, passes = 200;
            for (var i = 1; i < args.Length; i++)
            {
                var record = records.LastOrDefault();
                switch (args[i])
                {
                    case "--update": records.Add(new DownloadFileData { Id = Guid.NewGuid(), FileKey = args[++i], Name = args[++i] }); break;
                    case "--start": record.StartTime = ParseTime(args[++i]); break;
                    case "--end": record.EndTime = ParseTime(args[++i]); break;
                    case "--script": record.ActivateScript = args[++i]; break;
                    case "--interval": interval = int.Parse(args[++i]); break;
                    case "--passes": passes = int.Parse(args[++i]); break;
                    case "--work": Manager.Instance.WorkTime = int.Parse(args[++i]); break;
                    default: Console.WriteLine(Usage); return 2;
                }
            }

            Manager.Instance.Load(args[0]);

            // The handler is found by name in its assembly, as the update manager loads it.
            var type = Assembly.Load("Brarito.UpdateManager.DownloadFile").GetType("Brarito.UpdateManager.DownloadFile.WuaDownloadFile", true);
            var handlers = records.Select(r => (DownloadFileBase)Activator.CreateInstance(type, r)).ToList();
            Func<string, ErrorList> callStatic = name => (ErrorList)type.GetMethod(name).Invoke(null, null);
            records.ForEach(r => DownloadFileService.Instance.SaveDownloadFile(r));

            var shown = 0;
            var states = records.ToDictionary(r => r.Id, r => (DownloadFileDataState?)null);
            for (var pass = 1; pass <= passes && records.Any(r => DownloadFileService.Instance.Contains(r.Id)); pass++)
            {
                foreach (var handler in handlers.Where(h => DownloadFileService.Instance.Contains(h.DownloadFileData.Id)))
                {
                    var data = handler.DownloadFileData;
                    Print(pass, "errors", handler.ProcessDownloadFile());
                    if (states[data.Id] != data.DownloadFileDataState)
                        Console.WriteLine("pass {0,3}  {1}: {2}{3}", pass, data.Name, data.DownloadFileDataState, String.IsNullOrEmpty(data.Message) ? "" : " (" + data.Message.TrimEnd() + ")");
                    states[data.Id] = data.DownloadFileDataState;
                }
                Print(pass, "StartDownloads", callStatic("StartDownloads"));
                Print(pass, "StartInstalls", callStatic("StartInstalls"));
                Print(pass, "async", callStatic("GetAsyncErrors"));

                foreach (var status in DownloadFileService.Instance.GetStatuses().Skip(shown))
                    Console.WriteLine("pass {0,3}  status {1} {2}: {3}{4}", pass, status.Type, status.Name, status.Message, status.Details == null ? "" : " | " + status.Details.TrimEnd().Replace("\n", " | "));
                shown = DownloadFileService.Instance.GetStatuses().Count;

                if (DownloadFileService.Instance.IsRebootRequired)
                {
                    Console.WriteLine("pass {0,3}  reboot required: restarting", pass);
                    DownloadFileService.Instance.IsRebootRequired = false;
                    Manager.Instance.Restart();
                }
                Thread.Sleep(interval);
            }

            var left = records.Where(r => DownloadFileService.Instance.Contains(r.Id)).ToList();
            left.ForEach(r => Console.WriteLine("not ended: {0}: {1}", r.Name, r.DownloadFileDataState));
            return left.Count == 0 ? 0 : 1;
        }

        private static DateTime ParseTime(string text)
        {
            return text.StartsWith("+") ? DateTime.Now.AddSeconds(double.Parse(text.Substring(1))) : DateTime.Parse(text);
        }

        private static void Print(int pass, string what, ErrorList errorList)
        {
            errorList.ForEach(e => Console.WriteLine("pass {0,3}  {1}: {2}", pass, what, e.ToString().TrimEnd()));
        }
    }
}
