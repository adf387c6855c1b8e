using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Backend.Tests.TicketServices
{
    /// <summary>
    /// 002's tests start the engine stand-in (with 005 for the configuration service) and the ticket
    /// server as processes, or share the process's service locator; they run alone, after the rest.
    /// </summary>
    [CollectionDefinition("TicketServices", DisableParallelization = true)]
    public class TicketServicesCollection
    {
    }

    /// <summary>
    /// A kiosk in a temporary folder: a copy of the engine's bin with the sample catalogue staged in
    /// data/ beside it (kiosk 1001 in its own registry), driven through standard input.
    /// </summary>
    internal sealed class TicketEngine : IDisposable
    {
        public const string ServerUrl = "http://127.0.0.1:18733/ControllerService";
        public static readonly string Root = FindRoot();
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ticket-engine-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_engine;
        private readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();

        /// <summary>settings: the engine's machine settings (settings.json) to start with.</summary>
        public TicketEngine(string settings = "{}")
        {
            var bin = Directory.CreateDirectory(Path.Combine(m_folder, "bin")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs/KioskEngine/bin/Debug")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            StageCatalogue();
            var data = Directory.CreateDirectory(Path.Combine(m_folder, "engine-data")).FullName;
            File.WriteAllText(Path.Combine(data, "settings.json"), settings);
            File.WriteAllText(Path.Combine(data, "system.ini"), "[general]\nTicketServicesURL=" + ServerUrl + "\nSellTickets=true\n");
            m_engine = Start(Path.Combine(bin, "KioskEngine.exe"), "--data", data,
                Path.Combine(Root, "Brarito/bin/Debug/Brarito.dll"), Path.Combine(Root, "Brarito.TicketServices/bin/Debug/Brarito.TicketServices.dll"));
            m_engine.OutputDataReceived += (s, e) => { if (e.Data != null) m_lines.Add(e.Data); };
            m_engine.BeginOutputReadLine();
            Startup = Read("^ready");
            // The first refresh may run before the system configuration turns selling on; the
            // timer's refresh at Activate then loads the catalogue, which the kiosk takes up here.
            for (var i = 0; i < 100 && !Run("call kernel.ticketsvcs_refreshifneeded").Contains("returned true"); i++)
                Run("sleep 200");
        }

        public string Startup { get; private set; }

        public string DataFolder
        {
            get { return Path.Combine(m_folder, "data"); }
        }

        public void StageCatalogue()
        {
            var tool = Start(Path.Combine(Root, "Brarito.TicketServices/tools/TicketCatalogue/bin/Debug/TicketCatalogue.exe"), "--staged", "--kiosk", "1001", DataFolder);
            Assert.True(tool.WaitForExit(60000));
            Assert.Equal(0, tool.ExitCode);
        }

        /// <summary>Runs one command and returns what the engine printed for it.</summary>
        public string Run(string command)
        {
            m_engine.StandardInput.WriteLine(command);
            m_engine.StandardInput.WriteLine("end-of-command");
            return Read("^unknown command end-of-command");
        }

        /// <summary>Calls a kernel function and returns what its callback (named cb) was called with.</summary>
        public string Callback(string function, string arguments)
        {
            Run("call " + function + " " + arguments + ", cb");
            var output = Run("callbacks 30000");
            return Regex.Match(output, "^cb called with (.*)$", RegexOptions.Multiline).Groups[1].Value;
        }

        private string Read(string last)
        {
            var output = new StringBuilder();
            string line;
            while (m_lines.TryTake(out line, 60000))
            {
                if (Regex.IsMatch(line, last))
                    return output.ToString();
                output.AppendLine(line);
            }
            throw new TimeoutException("engine stopped answering after:\n" + output);
        }

        public static Process Start(string program, params string[] arguments)
        {
            var info = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", Array.ConvertAll(arguments, a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Path.GetTempPath(), "ticket-engine-registry");
            return Process.Start(info);
        }

        private static string FindRoot()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Backend.sln")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }

        public void Dispose()
        {
            m_engine.StandardInput.WriteLine("quit");
            if (!m_engine.WaitForExit(20000))
                m_engine.Kill();
            Directory.Delete(m_folder, true);
        }
    }

    /// <summary>The ticket controller stand-in on ServerUrl; Log holds what it printed.</summary>
    internal sealed class TicketServer : IDisposable
    {
        private readonly Process m_server = TicketEngine.Start(Path.Combine(TicketEngine.Root, "stubs/TicketServer/bin/Debug/TicketServer.exe"), TicketEngine.ServerUrl);
        private readonly StringBuilder m_log = new StringBuilder();

        public TicketServer()
        {
            var listening = new System.Threading.ManualResetEventSlim();
            m_server.OutputDataReceived += (s, e) => { lock (m_log) m_log.AppendLine(e.Data); listening.Set(); };
            m_server.BeginOutputReadLine();
            if (!listening.Wait(30000) || !Log.StartsWith("ticket controller service listening"))
            {
                Dispose();
                Assert.Fail("the ticket server did not start: " + Log);
            }
        }

        public string Log
        {
            get { lock (m_log) return m_log.ToString(); }
        }

        public void Dispose()
        {
            if (!m_server.HasExited)
                m_server.Kill();
            m_server.WaitForExit();
        }
    }
}
