/*
 * Builds an isolated kiosk for one test: a temporary folder, a kiosk services server process
 * started under mono on two free loopback ports, and the kiosk engine started in this process over
 * that folder with the kiosk services host assembly as its extension. The constructor must finish
 * before any other member is used, because Host, Queue, Depth and Set all reach the running engine
 * through Engine.Get. Call and Peek drive the engine and its queue, while Served polls the
 * server's captured output for the messages it handled. Dispose deactivates the host, stops the
 * server, restores BRARITO_LOG and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.KernelExtension;
using Brarito.Lua;
using KioskEngine;
using Xunit;

namespace Backend.Tests.KioskServices
{
    /// <summary>
    /// 004 in the kiosk engine stand-in (in this process, over a fresh temporary data folder) talking
    /// REST to its own kiosk services stand-in server process on free ports.
    /// </summary>
    internal sealed class Kiosk : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each kiosk its own folder, so kiosks never share settings,
        /// logs or server data.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "kiosk-services-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can put back whatever value the constructor overwrites.
        /// </summary>
        private readonly string m_previousLog = Environment.GetEnvironmentVariable("BRARITO_LOG");
        /// <summary>
        /// Holds every line the server prints. The output event thread appends to it and Served
        /// reads it, so both lock on it.
        /// </summary>
        private readonly StringBuilder m_served = new StringBuilder();
        private readonly Process m_server;

        /// <summary>serverBusy: the server answers every message with ServerBusy.</summary>
        public Kiosk(bool serverBusy = false)
        {
            // Walks up from the test binaries, one parent folder at a time, until it reaches the
            // folder holding Backend.sln.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Backend.sln")))
                root = Path.GetDirectoryName(root);
            var server = Path.Combine(root, "stubs/KioskServicesServer/bin/Debug/");
            var data = Path.Combine(Directory.CreateDirectory(m_folder).FullName, "server.json");
            // The ServerBusy flag is switched by plain text replacement. It only changes if the
            // sample file contains exactly "\"ServerBusy\": false" with that spacing.
            File.WriteAllText(data, File.ReadAllText(server + "KioskServicesServer.data.json").Replace("\"ServerBusy\": false", "\"ServerBusy\": " + (serverBusy ? "true" : "false")));
            // Each port is found by briefly binding port 0 and is released again before the server
            // binds it.
            int rest = FreePort(), remoting = FreePort();
            // Output is redirected so the test can see both when the server is ready and what it
            // served.
            m_server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}KioskServicesServer.exe\" --rest-port {1} --remoting-port {2} --data \"{3}\"", server, rest, remoting, data))
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            var ready = new ManualResetEventSlim();
            // Every line is appended, including the null that ends the stream. The first line
            // starting with "Waiting" releases the constructor.
            m_server.OutputDataReceived += (s, e) => { lock (m_served) m_served.AppendLine(e.Data); if (e.Data != null && e.Data.StartsWith("Waiting")) ready.Set(); };
            m_server.BeginOutputReadLine();
            // Waits at most 30 seconds for the server to announce itself.
            Assert.True(ready.Wait(30000), "the kiosk services server did not start");

            // Store 1001, with store services sent over REST to the chosen port and health
            // services starting out not busy.
            File.WriteAllText(Path.Combine(m_folder, "settings.json"), @"{""Store"": {""ID"": ""1001""},
                ""Remote Services\\Store Services"": {""KioskServicesProtocol"": ""Rest"", ""KioskServicesURL"": ""http://127.0.0.1:" + rest + @"/KioskServices/MessageService.rem""},
                ""Remote Services\\Health Services"": {""IsServerBusy"": false}}");
            // Set before Engine.Start so the engine logs to the Log path, which tests later read.
            Environment.SetEnvironmentVariable("BRARITO_LOG", Log);
            // The KioskServicesHost assembly is passed as the engine's only extension assembly.
            Engine.Start(m_folder, new[] { typeof(KioskServicesHost).Assembly.Location });
        }

        public string Log
        {
            get { return Path.Combine(m_folder, "engine.log"); }
        }

        public IKernelExtensionHost Host
        {
            // Single throws unless exactly one extension is registered.
            get { return Engine.Get<IKernelExtensionService>().Extensions.Single().Host; }
        }

        public QueueService Queue
        {
            get { return (QueueService)Engine.Get<IQueueService>(); }
        }

        public int Depth
        {
            // GetDepth reports the count through an out parameter.
            get { int depth; Queue.GetDepth(out depth); return depth; }
        }

        public void Set<T>(string path, string key, T value)
        {
            Engine.Get<IMachineSettingsStore>().SetValue(path, key, value);
        }

        /// <summary>Calls a kernel function with a script callback last and returns what the callback got.</summary>
        public LuaTable Call(string function, params object[] args)
        {
            LuaTable result = null;
            // A LuaFunction is appended as the last argument. When called, it keeps its first
            // argument as the result table.
            Engine.CallFunction(function, args.Concat(new object[] { new LuaFunction(a => { result = (LuaTable)a[0]; return new object[0]; }) }).ToArray());
            // Drains queued callbacks in one-second slices, up to 30 times, and stops as soon as
            // the callback has run. If it never runs, null is returned.
            for (var i = 0; i < 30 && result == null; i++)
                ((CallbackService)Engine.Get<ICallbackService>()).Drain(1000);
            return result;
        }

        /// <summary>Opens a shopping session with Ann's name, one rental in the cart and the card of the track.</summary>
        public ShoppingCart Open(string id, string track2)
        {
            // The cart holds one line item priced 1.99 in a group keyed "rental".
            var group = new ShoppingCartLineItemGroup();
            group.LineItems.Add(new ShoppingCartLineItem { Barcode = "001234567890", Price = 1.99m, Prices = new Dictionary<string, decimal> { { "price", 1.99m } } });
            var cart = new ShoppingCart(track2) { FirstName = "Ann", LastName = "Lee", UseCredits = false, Groups = { { "rental", group } } };
            ((ShoppingSessionService)Engine.Get<IShoppingSessionService>()).Open(new ShoppingSession { Id = id, StoreNumber = "1001", ShoppingCart = cart }, track2.Split('=')[0]);
            return cart;
        }

        /// <summary>Processes the queue with a handler after the host's that takes nothing; returns the messages the host left.</summary>
        public List<IDictionary<string, object>> Peek()
        {
            var seen = new List<IDictionary<string, object>>();
            // Each message body is decoded as ASCII into a dictionary. Returning false means this
            // handler does not take the message.
            ProcessMessageDelegate peek = m => { seen.Add(Encoding.ASCII.GetString(m.Data).ToDictionary()); return false; };
            // The handler is attached only for this single Process run and removed right after it.
            Queue.ProcessMessage += peek;
            Queue.Process();
            Queue.ProcessMessage -= peek;
            return seen;
        }

        /// <summary>Whether the server printed a line holding every part (waiting a while for it).</summary>
        public bool Served(params string[] parts)
        {
            // Checks each output line separately, so every part must appear on the same line.
            Func<bool> served = () => { lock (m_served) return m_served.ToString().Split('\n').Any(l => parts.All(l.Contains)); };
            // Waits up to about ten seconds, then returns the result of a final check.
            WaitFor(served);
            return served();
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart. It returns quietly on timeout, so callers must
            // assert afterwards.
            for (var i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
        }

        private static int FreePort()
        {
            // Binding port 0 lets the operating system pick a free port, which is then read back
            // from the endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The host is deactivated first, while the server is still running.
            Host.Deactivate();
            if (!m_server.HasExited)
                m_server.Kill();
            m_server.WaitForExit();
            Environment.SetEnvironmentVariable("BRARITO_LOG", m_previousLog);
            // An IOException while deleting is ignored, so leftover files cannot fail the test.
            try { Directory.Delete(m_folder, true); } catch (IOException) { }
        }
    }
}
