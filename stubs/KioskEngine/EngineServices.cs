// Stand-in for the kiosk engine's services: plain working versions of the engine services that
// the kernel extensions call, kept in the engine's data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;

namespace KioskEngine
{
    /// <summary>Marks an engine class that is created once and registered under each service type given.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class EngineServiceAttribute : Attribute
    {
        public EngineServiceAttribute(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; private set; }
    }

    /// <summary>Machine settings kept as JSON in settings.json: path to key to value.</summary>
    [EngineService(typeof(IMachineSettingsStore), typeof(IEnvironmentNotificationService))]
    internal class MachineSettingsStore : IMachineSettingsStore, IEnvironmentNotificationService
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private readonly Dictionary<string, ConfigurationCallback> m_callbacks = new Dictionary<string, ConfigurationCallback>();
        private readonly string m_file = Path.Combine(Engine.DataFolder, "settings.json");
        private readonly Dictionary<string, Dictionary<string, object>> m_values;

        public MachineSettingsStore()
        {
            m_values = File.Exists(m_file)
                ? Json.Deserialize<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText(m_file)) ?? new Dictionary<string, Dictionary<string, object>>()
                : new Dictionary<string, Dictionary<string, object>>();
        }

        public T GetValue<T>(string path, string key)
        {
            return GetValue(path, key, default(T));
        }

        public T GetValue<T>(string path, string key, T defaultValue)
        {
            lock (m_values)
            {
                Dictionary<string, object> section;
                object value;
                if (!m_values.TryGetValue(path, out section) || !section.TryGetValue(key, out value) || value == null)
                    return defaultValue;
                try
                {
                    return Json.Deserialize<T>(Json.Serialize(value));
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        public void SetValue<T>(string path, string key, T value)
        {
            lock (m_values)
            {
                Dictionary<string, object> section;
                if (!m_values.TryGetValue(path, out section))
                    m_values[path] = section = new Dictionary<string, object>();
                section[key] = Json.DeserializeObject(Json.Serialize(value));
                File.WriteAllText(m_file, Json.Serialize(m_values));
            }
            foreach (var callback in m_callbacks.Values.ToList())
                callback("machine", "set", path, key, value);
        }

        public void RegisterConfigurationCallback(string name, ConfigurationCallback callback)
        {
            m_callbacks[name] = callback;
        }

        public void UnregisterConfigurationCallback(string name)
        {
            m_callbacks.Remove(name);
        }
    }

    [EngineService(typeof(IMacroService))]
    internal class MacroService : IMacroService
    {
        private readonly ConcurrentDictionary<string, string> m_macros = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public MacroService()
        {
            var version = typeof(MacroService).Assembly.GetName().Version.ToString();
            m_macros["EngineVersion"] = version;
            m_macros["ProductVersion"] = version;
        }

        public string this[string name]
        {
            get
            {
                string value;
                return m_macros.TryGetValue(name, out value) ? value : null;
            }
            set { m_macros[name] = value; }
        }
    }

    internal class PreferencePage : IPreferencePage
    {
        public string Key { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public PreferencePageTarget Target { get; set; }
        public IPreferencePageHost Host { get; set; }

        public T GetValue<T>(string key, T defaultValue)
        {
            return Engine.Get<IMachineSettingsStore>().GetValue(Path, key, defaultValue);
        }

        public void SetValue<T>(string key, T value)
        {
            Engine.Get<IMachineSettingsStore>().SetValue(Path, key, value);
        }
    }

    [EngineService(typeof(IPreferenceService))]
    internal class PreferenceService : IPreferenceService
    {
        public readonly List<PreferencePage> Pages = new List<PreferencePage>();

        public void AddPreferencePage(string key, string path, string name, PreferencePageTarget target, IPreferencePageHost host)
        {
            Pages.RemoveAll(p => p.Key == key);
            Pages.Add(new PreferencePage { Key = key, Path = path, Name = name, Target = target, Host = host });
        }
    }

    [EngineService(typeof(IKernelFunctionRegistryService))]
    internal class KernelFunctionRegistry : IKernelFunctionRegistryService
    {
        public readonly SortedDictionary<string, MethodInfo> Functions = new SortedDictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        public void RegisterKernelFunctions(Assembly assembly, string group)
        {
            var count = 0;
            foreach (var type in assembly.GetTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attribute = (KernelFunctionAttribute)Attribute.GetCustomAttribute(method, typeof(KernelFunctionAttribute));
                    if (attribute == null)
                        continue;
                    Functions[attribute.Name ?? method.Name] = method;
                    count++;
                }
            }
            Console.WriteLine("registered {0} kernel functions of {1}", count, group);
        }
    }

    [EngineService(typeof(ICallbackService))]
    internal class CallbackService : ICallbackService
    {
        private readonly BlockingCollection<ICallbackEntry> m_entries = new BlockingCollection<ICallbackEntry>();

        public void EnqueueCallback(ICallbackEntry entry)
        {
            m_entries.Add(entry);
        }

        /// <summary>Waits up to the timeout for a first entry, then runs every entry queued; returns how many ran.</summary>
        public int Drain(int timeout)
        {
            var count = 0;
            ICallbackEntry entry;
            while (m_entries.TryTake(out entry, count == 0 ? timeout : 0))
            {
                entry.Invoke();
                count++;
            }
            return count;
        }
    }

    internal class Message : IMessage
    {
        public Guid Id { get; set; }
        public byte Priority { get; set; }
        public string Type { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>Messages wait in memory, highest priority first, until a ProcessMessage handler takes them.</summary>
    [EngineService(typeof(IQueueService))]
    internal class QueueService : IQueueService
    {
        private readonly List<Message> m_messages = new List<Message>();

        public event ProcessMessageDelegate ProcessMessage;

        private static Message NewMessage(byte priority, string type, object message)
        {
            var data = message as string ?? new JavaScriptSerializer().Serialize(message);
            return new Message { Id = Guid.NewGuid(), Priority = priority, Type = type, Data = Encoding.ASCII.GetBytes(data) };
        }

        public ErrorList Enqueue(byte priority, string type, object message)
        {
            lock (m_messages)
                m_messages.Add(NewMessage(priority, type, message));
            return new ErrorList();
        }

        public ErrorList EnqueueOnlyOne(byte priority, string type, object message)
        {
            lock (m_messages)
            {
                m_messages.RemoveAll(m => m.Type == type);
                m_messages.Add(NewMessage(priority, type, message));
            }
            return new ErrorList();
        }

        public ErrorList GetDepth(out int depth)
        {
            lock (m_messages)
                depth = m_messages.Count;
            return new ErrorList();
        }

        /// <summary>Offers each waiting message to the handlers once; a message leaves the queue when one returns true.</summary>
        public int Process()
        {
            List<Message> waiting;
            lock (m_messages)
                waiting = m_messages.OrderByDescending(m => m.Priority).ToList();
            var handled = 0;
            foreach (var message in waiting)
            {
                var handlers = ProcessMessage;
                var taken = handlers != null && handlers.GetInvocationList().Cast<ProcessMessageDelegate>().Any(h => h(message));
                Console.WriteLine("message {0} {1}: {2}", message.Type, message.Id, taken ? "handled" : "kept");
                if (!taken)
                    continue;
                lock (m_messages)
                    m_messages.Remove(message);
                handled++;
            }
            return handled;
        }
    }

    [EngineService(typeof(IObjectCacheService))]
    internal class ObjectCacheService : IObjectCacheService
    {
        private readonly ConcurrentDictionary<string, object> m_objects = new ConcurrentDictionary<string, object>();

        public void SetObject<T>(string key, T value)
        {
            m_objects[key] = value;
        }

        public T GetObject<T>(string key)
        {
            object value;
            return m_objects.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }
    }

    [EngineService(typeof(IFileCacheService))]
    internal class FileCacheService : IFileCacheService
    {
        public string GetCachePath()
        {
            return Directory.CreateDirectory(Path.Combine(Engine.DataFolder, "cache")).FullName;
        }

        public void SetFileContent(string name, string content, bool overwrite)
        {
            var path = Path.Combine(GetCachePath(), name);
            if (overwrite || !File.Exists(path))
                File.WriteAllText(path, content);
        }

        public void Remove(string pattern)
        {
            foreach (var file in Directory.GetFiles(GetCachePath(), pattern))
                File.Delete(file);
        }
    }

    internal class Bundle : IBundleSpecifier
    {
        public BundleType Type { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
        public string Folder { get; set; }
    }

    internal class Resource : IResource, IResourceAspect
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string File { get; set; }

        public IResourceAspect GetAspect(string name)
        {
            return name == "content" ? this : null;
        }

        public object GetContent()
        {
            return System.IO.File.ReadAllBytes(File);
        }
    }

    /// <summary>
    /// Each folder under bundles/ is a product bundle; each folder in it holds the resources of
    /// that type (bundles/NAME/halscript/x.hs is the halscript resource x).
    /// </summary>
    [EngineService(typeof(IResourceBundleService))]
    internal class ResourceBundleService : IResourceBundleService
    {
        private readonly Dictionary<string, string> m_filter = new Dictionary<string, string>();

        private static string Root
        {
            get { return Directory.CreateDirectory(Path.Combine(Engine.DataFolder, "bundles")).FullName; }
        }

        public IEnumerable<IBundleSpecifier> Bundles
        {
            get
            {
                return Directory.GetDirectories(Root).OrderBy(d => d).Select(d => new Bundle
                {
                    Type = BundleType.Product, Name = Path.GetFileName(d), Version = new Version(1, 0), Folder = d
                }).ToList();
            }
        }

        public IDictionary<string, string> Filter
        {
            get { return m_filter; }
        }

        public IEnumerable<IResource> GetResources(string type)
        {
            return Bundles.Cast<Bundle>()
                .Select(b => Path.Combine(b.Folder, type))
                .Where(Directory.Exists)
                .SelectMany(Directory.GetFiles)
                .Select(f => new Resource { Name = Path.GetFileNameWithoutExtension(f), Type = type, File = f })
                .ToList();
        }
    }

    /// <summary>Data stores kept as JSON in datastore.json: store to table to key to value.</summary>
    [EngineService(typeof(IDataStoreService))]
    internal class DataStoreService : IDataStoreService
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private readonly string m_file = Path.Combine(Engine.DataFolder, "datastore.json");

        private Dictionary<string, Dictionary<string, Dictionary<string, object>>> Read()
        {
            return File.Exists(m_file)
                ? Json.Deserialize<Dictionary<string, Dictionary<string, Dictionary<string, object>>>>(File.ReadAllText(m_file))
                : new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
        }

        private Dictionary<string, object> Table(Dictionary<string, Dictionary<string, Dictionary<string, object>>> all, string dataStore, string table)
        {
            Dictionary<string, Dictionary<string, object>> store;
            if (!all.TryGetValue(dataStore, out store))
                all[dataStore] = store = new Dictionary<string, Dictionary<string, object>>();
            Dictionary<string, object> rows;
            if (!store.TryGetValue(table, out rows))
                store[table] = rows = new Dictionary<string, object>();
            return rows;
        }

        public void Set(string dataStore, string table, string key, string value)
        {
            lock (this)
            {
                var all = Read();
                Table(all, dataStore, table)[key] = value;
                File.WriteAllText(m_file, Json.Serialize(all));
            }
        }

        public void Remove(string dataStore, string table, string key)
        {
            lock (this)
            {
                var all = Read();
                Table(all, dataStore, table).Remove(key);
                File.WriteAllText(m_file, Json.Serialize(all));
            }
        }

        public Dictionary<string, object> GetAll(string dataStore, string table)
        {
            lock (this)
                return Table(Read(), dataStore, table);
        }
    }

    internal class EngineTimer : ITimer
    {
        private readonly Timer m_timer;
        private readonly int m_dueTime;
        private readonly int m_period;

        public EngineTimer(int dueTime, int period, Action<object> callback)
        {
            m_dueTime = dueTime;
            m_period = period;
            m_timer = new Timer(o => callback(o));
        }

        public void Start()
        {
            m_timer.Change(m_dueTime, m_period < 0 ? m_dueTime : m_period);
        }

        public void Stop()
        {
            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    [EngineService(typeof(ITimerService))]
    internal class TimerService : ITimerService
    {
        private readonly ConcurrentDictionary<string, EngineTimer> m_timers = new ConcurrentDictionary<string, EngineTimer>();

        /// <summary>A negative period repeats the timer at its due time until it is removed.</summary>
        public ITimer CreateTimer(string name, int dueTime, int period, Action<object> callback)
        {
            RemoveTimer(name);
            return m_timers[name] = new EngineTimer(dueTime, period, callback);
        }

        public void RemoveTimer(string name)
        {
            EngineTimer timer;
            if (m_timers.TryRemove(name, out timer))
                timer.Stop();
        }
    }

    [EngineService(typeof(IKernelService))]
    internal class KernelService : IKernelService
    {
        public object NewTable()
        {
            return new LuaTable();
        }

        /// <summary>Dictionaries become keyed tables, other sequences 1-based arrays, plain values stay.</summary>
        public LuaTable ToLuaTable(object value)
        {
            return (LuaTable)ToLua(value);
        }

        internal static object ToLua(object value)
        {
            if (value == null || value is string || value is LuaTable || value is LuaFunction || value.GetType().IsPrimitive)
                return value;
            var table = new LuaTable();
            var dictionary = value as System.Collections.IDictionary;
            if (dictionary != null)
            {
                foreach (System.Collections.DictionaryEntry entry in dictionary)
                    table[entry.Key] = ToLua(entry.Value);
                return table;
            }
            var sequence = value as System.Collections.IEnumerable;
            if (sequence == null)
                return value;
            var index = 1;
            foreach (var item in sequence)
                table[index++] = ToLua(item);
            return table;
        }

        public bool RaiseDebuggerOrError(Exception e, string message)
        {
            Console.WriteLine("script error: {0}: {1}", message, e.GetBaseException().Message);
            return true;
        }
    }

    [EngineService(typeof(IEngineApplication))]
    internal class EngineApplication : IEngineApplication
    {
        public bool CanShutDown()
        {
            return true;
        }
    }
}
