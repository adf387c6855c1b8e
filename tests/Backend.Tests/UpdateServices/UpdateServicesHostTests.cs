using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Brarito.Core;
using Brarito.IPC.Framework;
using Brarito.KioskEngine.ComponentModel;
using Brarito.UpdateServices.KernelExtension;
using Brarito.UpdateServices.Proxy.ComponentModel;
using Xunit;

namespace Backend.Tests.UpdateServices
{
    [Command("ForceDvdDataPublish")]
    public class ForceDvdDataPublishCommand
    {
    }

    public class UpdateServicesHostTests
    {
        [Fact]
        public void LoadRegistersServicesAndActivateListensForTheEngineCommand()
        {
            var host = new UpdateServicesHost();
            Assert.Empty(host.Load());
            Assert.NotNull(ServiceLocator.Instance.GetService<IConfigurationService>());
            Assert.Empty(host.Activate());
            try
            {
                string reply = null;
                for (var i = 0; i < 50 && reply == null; i++)
                {
                    try
                    {
                        using (var client = new TcpClient("127.0.0.1", 7005))
                        {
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
                Assert.Empty(host.Deactivate());
            }
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 7005));
        }

        [Fact]
        public void ConfigurationServiceReadsRegisteredFilesAndReportsErrors()
        {
            new UpdateServicesHost().Load();
            var service = ServiceLocator.Instance.GetService<IConfigurationService>();
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "[general]", "Url=http://127.0.0.1:1/x", "[other]", "Count=3", "On=true" });
            Assert.Empty(service.Add("cfg", file, "general"));
            List<string> names;
            Assert.True(service.GetCategoryNames("cfg", out names));
            Assert.Equal(new[] { "general", "other" }, names);
            int count;
            Assert.True(service.TryGetValue("cfg", "other", "Count", out count));
            Assert.Equal(3, count);
            ConfigurationData data;
            Assert.True(service.TryGetConfigurationData("cfg", "Url", out data));
            Assert.Equal("http://127.0.0.1:1/x", data.Value);
            Assert.False(service.TryGetConfigurationData("cfg", "Count", out data));
            Assert.Empty(service.Remove("cfg"));
            Assert.Equal("CS0004", Assert.Single(service.Remove("cfg")).Code);
            Assert.Equal("CS0003", Assert.Single(service.Add("missing", file + ".none", "general")).Code);
        }

        [Fact]
        public void ForceSubscriptionPublishReachesTheUpdateManagerOrReportsWhyNot()
        {
            new UpdateServicesHost().Load();
            var service = ServiceLocator.Instance.GetService<IUpdateManagerService>();
            Assert.Equal("UMS001", Assert.Single(service.ForceSubscriptionPublish()).Code);
            var received = new List<string>();
            using (var manager = new IPCServiceHost(IPCProtocol.Parse("rcp://localhost:7004"), typeof(ForceDvdDataPublishCommand)))
            {
                manager.CommandReceived += received.Add;
                manager.Start();
                Assert.Empty(service.ForceSubscriptionPublish());
            }
            Assert.Equal(new[] { "ForceDvdDataPublish" }, received);
        }
    }
}
