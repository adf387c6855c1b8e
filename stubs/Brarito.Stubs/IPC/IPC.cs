// Stand-in for the maker's Brarito.IPC.Framework: endpoint parsing, the command attribute and a
// listener host that hands each line received on a TCP port to the command types registered with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Brarito.IPC.Framework
{
    public class IPCProtocol
    {
        public string Scheme { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>Parses scheme://host:port, as in rcp://localhost:7004.</summary>
        public static IPCProtocol Parse(string url)
        {
            var uri = new Uri(url);
            return new IPCProtocol { Scheme = uri.Scheme, Host = uri.Host, Port = uri.Port };
        }

        public override string ToString()
        {
            return string.Format("{0}://{1}:{2}", Scheme, Host, Port);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Listens on the protocol's port; each line received is a command name followed by its
    /// arguments, answered with "OK name" when a type carries that [Command] name, else "ERROR".
    /// </summary>
    public class IPCServiceHost : IDisposable
    {
        private readonly TcpListener m_listener;
        private readonly Dictionary<string, Type> m_commands;

        public IPCServiceHost(IPCProtocol protocol, params Type[] commandTypes)
        {
            var address = protocol.Host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(protocol.Host);
            m_listener = new TcpListener(address, protocol.Port);
            m_commands = commandTypes.ToDictionary(
                t => ((CommandAttribute)Attribute.GetCustomAttribute(t, typeof(CommandAttribute))).Name,
                StringComparer.OrdinalIgnoreCase);
        }

        public bool IsListening { get; private set; }

        /// <summary>Raised with each line received, before it is answered.</summary>
        public event Action<string> CommandReceived;

        public void Start()
        {
            m_listener.Start();
            IsListening = true;
            m_listener.BeginAcceptTcpClient(OnAccept, null);
        }

        private void OnAccept(IAsyncResult ar)
        {
            TcpClient client;
            try
            {
                client = m_listener.EndAcceptTcpClient(ar);
                m_listener.BeginAcceptTcpClient(OnAccept, null);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                using (client)
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var name = line.Split(' ')[0];
                        var received = CommandReceived;
                        if (received != null)
                            received(line);
                        writer.WriteLine(m_commands.ContainsKey(name) ? "OK " + name : "ERROR unknown command " + name);
                    }
                }
            });
        }

        public void Stop()
        {
            if (!IsListening)
                return;
            IsListening = false;
            m_listener.Stop();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
