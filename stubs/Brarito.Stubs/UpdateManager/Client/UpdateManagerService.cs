// Stand-in for the update manager's service client (Brarito.UpdateManager.Client): sends a
// command line to the update manager's IPC listener and hands back what it answers as errors.
using System;
using System.IO;
using System.Net.Sockets;
using Brarito.IPC.Framework;
using Brarito.UpdateManager.ComponentModel;

namespace Brarito.UpdateManager.Client
{
    public class UpdateManagerResult
    {
        public UpdateManagerResult()
        {
            Errors = new ErrorList();
        }

        public ErrorList Errors { get; private set; }
    }

    public class UpdateManagerService
    {
        private readonly IPCProtocol m_protocol;
        private readonly int m_timeout;

        public UpdateManagerService(string url, int timeout)
        {
            m_protocol = IPCProtocol.Parse(url);
            m_timeout = timeout;
        }

        public UpdateManagerResult ForceDvdDataPublish()
        {
            return Send("ForceDvdDataPublish");
        }

        private UpdateManagerResult Send(string command)
        {
            var result = new UpdateManagerResult();
            try
            {
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(m_protocol.Host, m_protocol.Port).Wait(m_timeout))
                        throw new TimeoutException("No answer from " + m_protocol);
                    client.ReceiveTimeout = m_timeout;
                    var stream = client.GetStream();
                    var writer = new StreamWriter(stream) { AutoFlush = true };
                    writer.WriteLine(command);
                    var reply = new StreamReader(stream).ReadLine() ?? "ERROR no reply";
                    if (!reply.StartsWith("OK"))
                        result.Errors.Add(Error.NewError("UMS002", "The update manager refused " + command, reply));
                }
            }
            catch (Exception e)
            {
                result.Errors.Add(Error.NewError("UMS001", "Unable to reach the update manager at " + m_protocol, e.GetBaseException().Message));
            }
            return result;
        }
    }
}
