/*
 * Starts the engine with the update services extension and checks what the extension brings up:
 * the configuration client, an engine listener on a local TCP port, a configuration service over
 * the system file and registered INI files, and forced subscription publishes sent to an update
 * manager. Each test starts the engine over a new temporary folder. ForceDvdDataPublishCommand
 * gives the test's IPC host a command type to accept, so the publish can be observed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Brarito.IPC.Framework;
using Brarito.KioskEngine.ComponentModel;
using Brarito.UpdateManager.Client;
using Brarito.UpdateServices.KernelExtension;
using Brarito.UpdateServices.Proxy.ComponentModel;
using KioskEngine;
using Xunit;

namespace Backend.Tests.UpdateServices
{
    /// <summary>
    /// The attribute name is the command text the test's update manager host receives.
    /// </summary>
    [Command("ForceDvdDataPublish")]
    public class ForceDvdDataPublishCommand
    {
    }

    public class UpdateServicesHostTests
    {
        /// <summary>The engine stand-in over a new data folder, with the update services extension loaded and activated.</summary>
        private static IKernelExtensionHost StartEngine()
        {
            // A random folder keeps each start apart from data left by earlier runs. Single() then
            // requires that exactly one extension loaded.
            Engine.Start(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), new[] { typeof(UpdateServicesHost).Assembly.Location });
            return ((KernelExtensionService)Engine.Get<IKernelExtensionService>()).Loaded.Single().Host;
        }

        [Fact]
        public void ActivateStartsTheConfigurationClientAndTheEngineListenerAndDeactivateStopsThem()
        {
            var host = StartEngine();
            try
            {
                Assert.True(ConfigurationClient.Instance.IsStarted);
                string reply = null;
                // The listener may not be accepting yet, so a refused connection sleeps 100 ms and
                // retries, up to 50 tries or about five seconds.
                for (var i = 0; i < 50 && reply == null; i++)
                {
                    try
                    {
                        using (var client = new TcpClient("127.0.0.1", 7005))
                        {
                            // AutoFlush sends the line at once, before the reader waits for the
                            // reply.
                            new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine("engine");
                            reply = new StreamReader(client.GetStream()).ReadLine();
                        }
                    }
                    catch (SocketException)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                Assert.Equal("OK engine", reply);
            }
            finally
            {
                // Deactivate returns a list of errors, and it must be empty. It runs in finally so
                // the listener is stopped even when an assertion fails.
                Assert.Empty(host.Deactivate());
            }
            Assert.False(ConfigurationClient.Instance.IsStarted);
        }

        [Fact]
        public void ConfigurationServiceReadsTheSystemAndRegisteredFilesAndReportsErrors()
        {
            StartEngine();
            var service = Engine.Get<IConfigurationService>();
            bool sellTickets;
            // The system configuration must define SellTickets as true.
            Assert.True(service.TryGetValue("system", "SellTickets", out sellTickets));
            Assert.True(sellTickets);
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "[general]", "Url=http://127.0.0.1:1/x", "[other]", "Count=3", "On=true" });
            // Add returns errors, and none are expected. general is passed as the default
            // category.
            Assert.Empty(service.Add("cfg", file, "general"));
            List<string> names;
            Assert.True(service.GetCategoryNames("cfg", out names));
            Assert.Equal(new[] { "general", "other" }, names);
            int count;
            Assert.True(service.TryGetValue("cfg", "other", "Count", out count));
            Assert.Equal(3, count);
            ConfigurationData data;
            // The lookup without a category finds Url in the default general category but not
            // Count, which lives in other.
            Assert.True(service.TryGetConfigurationData("cfg", "Url", out data));
            Assert.Equal("http://127.0.0.1:1/x", data.Value);
            Assert.False(service.TryGetConfigurationData("cfg", "Count", out data));
            Assert.Empty(service.Remove("cfg"));
            // A second remove of the same name reports CS0004, and adding a file that does not
            // exist reports CS0003.
            Assert.Equal("CS0004", Assert.Single(service.Remove("cfg")).Code);
            Assert.Equal("CS0003", Assert.Single(service.Add("missing", file + ".none", "general")).Code);
        }

        [Fact]
        public void ForceSubscriptionPublishReachesTheUpdateManagerOrReportsWhyNot()
        {
            StartEngine();
            var service = Engine.Get<IUpdateManagerService>();
            // With nothing listening on the update manager port yet, the publish reports UMS001.
            Assert.Equal("UMS001", Assert.Single(service.ForceSubscriptionPublish()).Code);
            var received = new List<string>();
            // The host listens where the update services expect the update manager, and it accepts
            // only the ForceDvdDataPublish command.
            using (var manager = new IPCServiceHost(IPCProtocol.Parse("rcp://localhost:7004"), typeof(ForceDvdDataPublishCommand)))
            {
                manager.CommandReceived += received.Add;
                manager.Start();
                Assert.Empty(service.ForceSubscriptionPublish());
            }
            // Exactly one command arrived, so each forced publish sends a single
            // ForceDvdDataPublish.
            Assert.Equal(new[] { "ForceDvdDataPublish" }, received);
        }
    }
}
