using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.ComponentModel;
using Brarito.Lua;

namespace Backend.Tests.KioskServices
{
    /// <summary>The tests share the engine's service locator, so they run alone.</summary>
    [Xunit.CollectionDefinition("KioskServices", DisableParallelization = true)]
    public class KioskServicesCollection
    {
    }

    /// <summary>
    /// The engine services 004 calls, in memory, and a kiosk services server answering the REST
    /// form post with Reply; each test makes its own, which registers itself.
    /// </summary>
    internal sealed class FakeEngine : IMachineSettingsStore, ICallbackService, IQueueService, IMacroService, IPreferenceService,
        IKernelFunctionRegistryService, IKernelService, IShoppingSessionService, ITrackDataService, IDisposable
    {
        private readonly Dictionary<string, object> m_settings = new Dictionary<string, object>();
        private readonly BlockingCollection<ICallbackEntry> m_callbacks = new BlockingCollection<ICallbackEntry>();
        private readonly HttpListener m_listener = new HttpListener();
        public readonly List<IMessage> Queue = new List<IMessage>();
        public readonly List<IPreferencePageHost> Pages = new List<IPreferencePageHost>();
        public readonly List<Assembly> Registered = new List<Assembly>();
        public readonly List<IDictionary<string, object>> Requests = new List<IDictionary<string, object>>();
        public readonly Dictionary<string, IShoppingSession> Sessions = new Dictionary<string, IShoppingSession>();
        public Func<IDictionary<string, object>, object> Reply = q => new { Success = true, IsOnline = true, ServerBusy = false };

        public FakeEngine()
        {
            foreach (var type in GetType().GetInterfaces().Where(t => t != typeof(IDisposable)))
                ServiceLocator.Instance.AddService(type, this);
            var url = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/";
            m_listener.Prefixes.Add(url);
            m_listener.Start();
            m_listener.BeginGetContext(Serve, null);
            SetValue("Remote Services\\Store Services", "KioskServicesProtocol", KioskServicesProtocol.Rest);
            SetValue("Remote Services\\Store Services", "KioskServicesURL", url);
            SetValue("Remote Services\\Health Services", "IsServerBusy", false);
            SetValue("Store", "ID", "1001");
        }

        private void Serve(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = m_listener.EndGetContext(ar); } catch (Exception) { return; }
            m_listener.BeginGetContext(Serve, null);
            var request = WebUtility.UrlDecode(new StreamReader(context.Request.InputStream).ReadToEnd().Substring("payload=".Length)).ToDictionary();
            lock (Requests)
                Requests.Add(request);
            var reply = Encoding.UTF8.GetBytes(WebUtility.UrlEncode(Reply(request).ToJson()));
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        /// <summary>Calls with a script callback, running queued callbacks until the script is called back.</summary>
        public LuaTable Call(Action<LuaFunction> call)
        {
            LuaTable result = null;
            call(new LuaFunction(args => { result = (LuaTable)args[0]; return new object[0]; }));
            ICallbackEntry entry;
            while (result == null && m_callbacks.TryTake(out entry, 10000))
                entry.Invoke();
            return result;
        }

        /// <summary>The requests the server took under that message name.</summary>
        public List<IDictionary<string, object>> Sent(string name)
        {
            lock (Requests)
                return Requests.Where(r => new[] { "Action", "Command", "Function", "MessageType", "DateTime" }.Any(k => r.ContainsKey(k) && Equals(r[k], name))).ToList();
        }

        /// <summary>Offers each queued message to the handlers; returns how many they took.</summary>
        public int Drain()
        {
            var taken = Queue.ToList().Where(m => ProcessMessage != null && ProcessMessage(m)).ToList();
            Queue.RemoveAll(taken.Contains);
            return taken.Count;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
        }

        public void Dispose() { m_listener.Close(); }
        public T GetValue<T>(string path, string key) { return GetValue(path, key, default(T)); }
        public T GetValue<T>(string path, string key, T defaultValue) { object v; lock (m_settings) return m_settings.TryGetValue(path + "|" + key, out v) ? (T)v : defaultValue; }
        public void SetValue<T>(string path, string key, T value) { lock (m_settings) m_settings[path + "|" + key] = value; }
        public void EnqueueCallback(ICallbackEntry entry) { m_callbacks.Add(entry); }
        public event ProcessMessageDelegate ProcessMessage;
        public ErrorList Enqueue(byte priority, string type, object message) { lock (Queue) Queue.Add(new Message { Type = type, Data = Encoding.ASCII.GetBytes(message.ToJson()) }); return new ErrorList(); }
        public ErrorList EnqueueOnlyOne(byte priority, string type, object message) { lock (Queue) Queue.RemoveAll(m => m.Type == type); return Enqueue(priority, type, message); }
        public ErrorList GetDepth(out int depth) { depth = Queue.Count; return new ErrorList(); }
        public string this[string name] { get { return name.EndsWith("Version") ? "1.0" : null; } set { } }
        public void AddPreferencePage(string key, string path, string name, PreferencePageTarget target, IPreferencePageHost host) { Pages.Add(host); }
        public void RegisterKernelFunctions(Assembly assembly, string group) { Registered.Add(assembly); }
        public object NewTable() { return new LuaTable(); }
        public LuaTable ToLuaTable(object value) { return null; }
        public bool RaiseDebuggerOrError(Exception e, string message) { return false; }
        public IShoppingSession GetSession(string sessionId) { return Sessions.ContainsKey(sessionId) ? Sessions[sessionId] : null; }
        public int GetKeyId() { return 0; }
        public string GetNumber() { return "4111111111111111"; }
        public string GetCardType() { return "Visa"; }
        public string GenerateCardHashId() { return "HASH"; }

        private class Message : IMessage
        {
            public Guid Id { get; set; }
            public byte Priority { get; set; }
            public string Type { get; set; }
            public byte[] Data { get; set; }
        }
    }

    /// <summary>Session "s1" with an empty cart and the card holder's name.</summary>
    internal sealed class FakeSession : IShoppingSession, IShoppingCart
    {
        public string Id { get { return "s1"; } }
        public string StoreNumber { get { return "1001"; } }
        public IShoppingCart ShoppingCart { get { return this; } }
        public ShoppingCartType Type { get; set; }
        public IDictionary<string, IShoppingCartLineItemGroup> Groups { get; } = new Dictionary<string, IShoppingCartLineItemGroup>();
        public string DiscountCode { get; set; }
        public decimal DiscountValue { get; set; }
        public bool? UseCredits { get; set; }
        public long? ReferenceNumber { get; private set; }
        public void SetReferenceNumber(long referenceNumber) { ReferenceNumber = referenceNumber; }
        public string Email { get; set; }
        public string FirstName { get { return "Ann"; } }
        public string LastName { get { return "Lee"; } }
        public string PostalCode { get; set; }
        public string ExpiryYear { get; set; }
        public string ExpiryMonth { get; set; }
        public SecureString TrackData { get; } = new SecureString();
        public void ClearTrackData() { TrackData.Clear(); }
    }
}
