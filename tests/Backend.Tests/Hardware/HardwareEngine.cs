using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;
using Xunit;

namespace Backend.Tests.Hardware
{
    /// <summary>The jobs of 001 and 003 share the process's simulated HAL machine, so they run one at a time.</summary>
    [CollectionDefinition("HAL")]
    public class HalCollection
    {
    }

    /// <summary>A test that opens windows; skipped when there is no X display (run under xvfb-run).</summary>
    public sealed class WindowFactAttribute : FactAttribute
    {
        public WindowFactAttribute()
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
                Skip = "needs an X display";
        }
    }

    /// <summary>The engine services 003 calls, in memory; Scripts are its halscript resources.</summary>
    internal sealed class HardwareEngine : IMachineSettingsStore, IMacroService, ICallbackService, IKernelService,
        IKernelFunctionRegistryService, IFileCacheService, IResourceBundleService, IPreferenceService
    {
        private readonly Dictionary<string, object> m_settings = new Dictionary<string, object>();
        private readonly BlockingCollection<ICallbackEntry> m_callbacks = new BlockingCollection<ICallbackEntry>();
        private readonly string m_cache = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hal-cache-" + Guid.NewGuid())).FullName;
        public readonly Dictionary<string, string> Scripts = new Dictionary<string, string>();
        public readonly List<Assembly> Registered = new List<Assembly>();
        public readonly List<IPreferencePageHost> Pages = new List<IPreferencePageHost>();

        public HardwareEngine(bool withPages = false)
        {
            foreach (var type in GetType().GetInterfaces().Where(t => withPages || t != typeof(IPreferenceService)))
                ServiceLocator.Instance.AddService(type, this);
            if (!withPages)
                ServiceLocator.Instance.RemoveService(typeof(IPreferenceService));
        }

        /// <summary>Runs the queued callbacks until the condition holds.</summary>
        public void RunCallbacks(Func<bool> until)
        {
            ICallbackEntry entry;
            while (!until() && m_callbacks.TryTake(out entry, 10000))
                entry.Invoke();
            Assert.True(until());
        }

        public T GetValue<T>(string path, string key) { return GetValue(path, key, default(T)); }
        public T GetValue<T>(string path, string key, T defaultValue)
        {
            object value;
            return m_settings.TryGetValue(path + "|" + key, out value) ? (T)value : defaultValue;
        }
        public void SetValue<T>(string path, string key, T value) { m_settings[path + "|" + key] = value; }
        public string this[string name] { get { return null; } set { } }
        public void EnqueueCallback(ICallbackEntry entry) { m_callbacks.Add(entry); }
        public object NewTable() { return new LuaTable(); }
        public LuaTable ToLuaTable(object value)
        {
            var table = new LuaTable();
            var i = 1;
            foreach (var item in (System.Collections.IEnumerable)value)
                table[i++] = item;
            return table;
        }
        public bool RaiseDebuggerOrError(Exception e, string message) { return false; }
        public void RegisterKernelFunctions(Assembly assembly, string group) { Registered.Add(assembly); }
        public string GetCachePath() { return m_cache; }
        public void SetFileContent(string name, string content, bool overwrite) { File.WriteAllText(Path.Combine(m_cache, name), content); }
        public void Remove(string pattern) { foreach (var file in Directory.GetFiles(m_cache, pattern)) File.Delete(file); }
        public IEnumerable<IBundleSpecifier> Bundles { get { return new IBundleSpecifier[0]; } }
        public IDictionary<string, string> Filter { get { return null; } }
        public IEnumerable<IResource> GetResources(string type)
        {
            return type == "halscript" ? Scripts.Select(s => new Resource { Name = s.Key, Content = Encoding.ASCII.GetBytes(s.Value) }).ToList() : new List<Resource>();
        }
        public void AddPreferencePage(string key, string path, string name, PreferencePageTarget target, IPreferencePageHost host) { Pages.Add(host); }

        private class Resource : IResource, IResourceAspect
        {
            public string Name { get; set; }
            public string Type { get { return "halscript"; } }
            public byte[] Content { get; set; }
            public IResourceAspect GetAspect(string name) { return this; }
            public object GetContent() { return Content; }
        }
    }

    /// <summary>A preference page's values, kept in the engine's settings.</summary>
    internal sealed class Page : IPreferencePage
    {
        public string Key { get { return "page"; } }
        public string Path { get { return "Local Services\\Hardware Services"; } }
        public string Name { get { return "page"; } }
        public PreferencePageTarget Target { get { return PreferencePageTarget.ComponentModuleSettingsDialog; } }
        public IPreferencePageHost Host { get { return null; } }
        public T GetValue<T>(string key, T defaultValue) { return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue(Path, key, defaultValue); }
        public void SetValue<T>(string key, T value) { ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue(Path, key, value); }
    }
}
