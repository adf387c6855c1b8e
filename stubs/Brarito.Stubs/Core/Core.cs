// Stand-in for the maker's Brarito.Core library: service locator, logging, singletons, timers,
// enum parsing and the JSON helpers that the parts call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;

namespace Brarito.Core
{
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        public static ServiceLocator Instance
        {
            get { return Singleton<ServiceLocator>.Instance; }
        }

        public void AddService(Type type, object service)
        {
            lock (m_services)
                m_services[type] = service;
        }

        public void RemoveService(Type type)
        {
            lock (m_services)
                m_services.Remove(type);
        }

        public T GetService<T>() where T : class
        {
            lock (m_services)
            {
                object service;
                return m_services.TryGetValue(typeof(T), out service) ? service as T : null;
            }
        }
    }

    public class Singleton<T> where T : class
    {
        private static T m_instance;
        private static readonly object m_lock = new object();

        public static T Instance
        {
            get
            {
                lock (m_lock)
                {
                    if (m_instance == null)
                        m_instance = (T)Activator.CreateInstance(typeof(T), true);
                    return m_instance;
                }
            }
        }
    }

    /// <summary>
    /// Writes log lines to the file named by the BRARITO_LOG environment variable (default
    /// brarito.log in the current folder); named logs go beside it.
    /// </summary>
    public class LogHelper
    {
        private readonly object m_lock = new object();

        public static LogHelper Instance
        {
            get { return Singleton<LogHelper>.Instance; }
        }

        public string FileName
        {
            get { return Environment.GetEnvironmentVariable("BRARITO_LOG") ?? "brarito.log"; }
        }

        public void Log(string message, params object[] args)
        {
            Write(FileName, args == null || args.Length == 0 ? message : string.Format(message, args));
        }

        public void Log(string message, Exception e)
        {
            Write(FileName, message + Environment.NewLine + e);
        }

        public void LogError(string code, string message)
        {
            Write(FileName, "ERROR " + code + ": " + message);
        }

        public void LogTo(string logName, string message, params object[] args)
        {
            var path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), logName + ".log");
            Write(path, args == null || args.Length == 0 ? message : string.Format(message, args));
        }

        private void Write(string path, string line)
        {
            lock (m_lock)
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line + Environment.NewLine);
        }
    }

    public class ExecutionTimer : IDisposable
    {
        private readonly Stopwatch m_watch = Stopwatch.StartNew();

        public TimeSpan Elapsed
        {
            get { return m_watch.Elapsed; }
        }

        public void Dispose()
        {
            m_watch.Stop();
        }
    }

    public static class Enum<T> where T : struct
    {
        public static T Parse(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        public static T ParseIgnoringCase(string value, T defaultValue)
        {
            T result;
            return value != null && Enum.TryParse(value.Trim(), true, out result) ? result : defaultValue;
        }
    }

    public static class AssemblyInfoHelper
    {
        public static string GetVersion(Assembly assembly)
        {
            return assembly.GetName().Version.ToString();
        }
    }

    public static class JsonExtensions
    {
        public static string ToJson(this object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }

        public static T ToObject<T>(this string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }

        public static IDictionary<string, object> ToDictionary(this string json)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
        }
    }
}
