// Stand-in for the kiosk engine's component model: the engine services that the extensions call.
using System;
using System.Collections.Generic;

namespace Brarito.KioskEngine.ComponentModel
{
    public interface ICallbackEntry
    {
        void Invoke();
    }

    public interface ICallbackService
    {
        void EnqueueCallback(ICallbackEntry entry);
    }

    public interface IMachineSettingsStore
    {
        T GetValue<T>(string path, string key);
        T GetValue<T>(string path, string key, T defaultValue);
        void SetValue<T>(string path, string key, T value);
    }

    public delegate void ConfigurationCallback(string store, string action, string path, string key, object newValue);

    public interface IEnvironmentNotificationService
    {
        void RegisterConfigurationCallback(string name, ConfigurationCallback callback);
        void UnregisterConfigurationCallback(string name);
    }

    public interface IMacroService
    {
        string this[string name] { get; set; }
    }

    public enum PreferencePageTarget
    {
        Generic,
        Client,
        ComponentModuleSettingsDialog
    }

    public interface IPreferencePage
    {
        string Key { get; }
        string Path { get; }
        string Name { get; }
        PreferencePageTarget Target { get; }
        IPreferencePageHost Host { get; }
        T GetValue<T>(string key, T defaultValue);
        void SetValue<T>(string key, T value);
    }

    public interface IPreferencePageHost
    {
        void LoadValues(IPreferencePage preferencePage);
        bool SaveValues(IPreferencePage preferencePage);
    }

    public interface IPreferenceService
    {
        void AddPreferencePage(string key, string path, string name, PreferencePageTarget target, IPreferencePageHost host);
    }

    public enum TaskAction : byte
    {
        Payload = 0
    }

    public interface IMessage
    {
        Guid Id { get; }
        byte Priority { get; }
        string Type { get; }
        byte[] Data { get; }
    }

    /// <summary>Returns true when the message was handled and may leave the queue.</summary>
    public delegate bool ProcessMessageDelegate(IMessage message);

    public interface IQueueService
    {
        event ProcessMessageDelegate ProcessMessage;
        ErrorList Enqueue(byte priority, string type, object message);
        /// <summary>Enqueues the message unless one of the same type is already waiting.</summary>
        ErrorList EnqueueOnlyOne(byte priority, string type, object message);
        ErrorList GetDepth(out int depth);
    }

    public interface IObjectCacheService
    {
        void SetObject<T>(string key, T value);
        T GetObject<T>(string key);
    }

    public interface IFileCacheService
    {
        string GetCachePath();
        void SetFileContent(string name, string content, bool overwrite);
        /// <summary>Removes the cached files that match the pattern.</summary>
        void Remove(string pattern);
    }

    public enum BundleType
    {
        Product,
        Media,
        Script
    }

    public interface IBundleSpecifier
    {
        BundleType Type { get; }
        string Name { get; }
        Version Version { get; }
    }

    public interface IResourceAspect
    {
        object GetContent();
    }

    public interface IResource
    {
        string Name { get; }
        string Type { get; }
        IResourceAspect GetAspect(string name);
    }

    public interface IResourceBundleService
    {
        IEnumerable<IBundleSpecifier> Bundles { get; }
        IDictionary<string, string> Filter { get; }
        IEnumerable<IResource> GetResources(string type);
    }

    public interface IDataStoreService
    {
        void Set(string dataStore, string table, string key, string value);
        void Remove(string dataStore, string table, string key);
        Dictionary<string, object> GetAll(string dataStore, string table);
    }

    public interface ITimer
    {
        void Start();
        void Stop();
    }

    public interface ITimerService
    {
        ITimer CreateTimer(string name, int dueTime, int period, Action<object> callback);
        void RemoveTimer(string name);
    }

    public interface IEngineApplication
    {
        bool CanShutDown();
    }
}
