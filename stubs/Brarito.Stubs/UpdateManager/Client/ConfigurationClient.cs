// Stand-in for the update manager's configuration client (Brarito.UpdateManager.Client): each
// registered key names a plain settings file of [category] sections and name=value lines, read
// when asked. While started, a changed file runs its activate action when canActivate allows it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Brarito.UpdateManager.Client
{
    public class ClientConfigurationData
    {
        public long CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string SettingName { get; set; }
        public string SettingDataType { get; set; }
        public string DefaultTypeName { get; set; }
        public int DefaultTypeRank { get; set; }
        public string DefaultTypeDataType { get; set; }
        public string DefaultTypeKey { get; set; }
        public string DefaultTypeValue { get; set; }
        public string Value { get; set; }
        public DateTime? EffectiveTime { get; set; }
        public DateTime? ExpireTime { get; set; }
    }

    public class ClientConfigurationItem
    {
        public string Key { get; set; }
        public string FilePath { get; set; }
        public string DefaultCategory { get; set; }
        public TimeSpan? CheckTime { get; set; }
        public Func<bool> CanActivate { get; set; }
        public Action ActivateAction { get; set; }
        public bool HasCanActivate { get { return CanActivate != null; } }
        public bool HasActivateAction { get { return ActivateAction != null; } }
        internal DateTime LastWrite { get; set; }
        internal DateTime LastCheck { get; set; }
    }

    public class ConfigurationClient
    {
        private static readonly ConfigurationClient m_instance = new ConfigurationClient();
        private readonly Dictionary<string, ClientConfigurationItem> m_items = new Dictionary<string, ClientConfigurationItem>(StringComparer.OrdinalIgnoreCase);
        private Timer m_timer;

        public static ConfigurationClient Instance
        {
            get { return m_instance; }
        }

        public bool IsStarted
        {
            get { return m_timer != null; }
        }

        public void Add(string key, string filepath, string defaultCategory, TimeSpan? checkTime, Func<bool> canActivate, Action activateAction)
        {
            if (!File.Exists(filepath))
                throw new FileNotFoundException("Configuration file not found.", filepath);
            lock (m_items)
                m_items[key] = new ClientConfigurationItem
                {
                    Key = key, FilePath = filepath, DefaultCategory = defaultCategory, CheckTime = checkTime,
                    CanActivate = canActivate, ActivateAction = activateAction,
                    LastWrite = File.GetLastWriteTimeUtc(filepath), LastCheck = DateTime.UtcNow
                };
        }

        public void Add(string key, string filepath, string defaultCategory)
        {
            Add(key, filepath, defaultCategory, null, null, null);
        }

        public void Remove(string key)
        {
            lock (m_items)
                if (!m_items.Remove(key))
                    throw new KeyNotFoundException("No configuration is registered under " + key);
        }

        public void RemoveAll()
        {
            lock (m_items)
                m_items.Clear();
        }

        public List<ClientConfigurationItem> GetItems()
        {
            lock (m_items)
                return m_items.Values.ToList();
        }

        public void Start()
        {
            if (m_timer == null)
                m_timer = new Timer(_ => Check(), null, 1000, 1000);
        }

        public void Stop()
        {
            if (m_timer == null)
                return;
            m_timer.Dispose();
            m_timer = null;
        }

        /// <summary>Runs the activate action of each item whose file changed and whose check time has come.</summary>
        private void Check()
        {
            foreach (var item in GetItems())
            {
                if (item.ActivateAction == null || !File.Exists(item.FilePath))
                    continue;
                if (item.CheckTime.HasValue && DateTime.UtcNow - item.LastCheck < item.CheckTime.Value)
                    continue;
                item.LastCheck = DateTime.UtcNow;
                var write = File.GetLastWriteTimeUtc(item.FilePath);
                if (write == item.LastWrite || (item.CanActivate != null && !item.CanActivate()))
                    continue;
                item.LastWrite = write;
                item.ActivateAction();
            }
        }

        private ClientConfigurationItem Find(string key)
        {
            lock (m_items)
            {
                ClientConfigurationItem item;
                return m_items.TryGetValue(key, out item) ? item : null;
            }
        }

        /// <summary>Reads the file of the key: category to ordered settings.</summary>
        private List<ClientConfigurationData> Read(string key)
        {
            var item = Find(key);
            if (item == null || !File.Exists(item.FilePath))
                return null;
            var list = new List<ClientConfigurationData>();
            string category = item.DefaultCategory;
            var categories = new List<string>();
            foreach (var raw in File.ReadAllLines(item.FilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    category = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var eq = line.IndexOf('=');
                if (eq < 0)
                    continue;
                if (!categories.Contains(category, StringComparer.OrdinalIgnoreCase))
                    categories.Add(category);
                var value = line.Substring(eq + 1).Trim();
                list.Add(new ClientConfigurationData
                {
                    CategoryID = categories.FindIndex(c => string.Equals(c, category, StringComparison.OrdinalIgnoreCase)) + 1,
                    CategoryName = category,
                    SettingName = line.Substring(0, eq).Trim(),
                    SettingDataType = TypeOf(value),
                    Value = value
                });
            }
            return list;
        }

        private static string TypeOf(string value)
        {
            bool b;
            long l;
            decimal d;
            return bool.TryParse(value, out b) ? "Boolean" : long.TryParse(value, out l) ? "Int64" : decimal.TryParse(value, out d) ? "Decimal" : "String";
        }

        private string DefaultCategory(string key)
        {
            var item = Find(key);
            return item == null ? null : item.DefaultCategory;
        }

        private IEnumerable<ClientConfigurationData> Select(string key, string category, string setting)
        {
            return (Read(key) ?? new List<ClientConfigurationData>()).Where(d =>
                string.Equals(d.CategoryName, category, StringComparison.OrdinalIgnoreCase) &&
                (setting == null || string.Equals(d.SettingName, setting, StringComparison.OrdinalIgnoreCase)));
        }

        public bool GetCategoryNames(string key, out List<string> list)
        {
            var data = Read(key);
            list = data == null ? new List<string>() : data.Select(d => d.CategoryName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return data != null;
        }

        public bool GetSettingNames(string key, out List<string> list)
        {
            return GetSettingNames(key, DefaultCategory(key), out list);
        }

        public bool GetSettingNames(string key, string category, out List<string> list)
        {
            list = Select(key, category, null).Select(d => d.SettingName).ToList();
            return Find(key) != null;
        }

        public bool TryGetConfigurationData(string key, string category, string setting, out ClientConfigurationData value)
        {
            value = Select(key, category, setting).LastOrDefault();
            return value != null;
        }

        public bool TryGetConfigurationData(string key, string setting, out ClientConfigurationData value)
        {
            return TryGetConfigurationData(key, DefaultCategory(key), setting, out value);
        }

        public bool TryGetObject(string key, string category, string setting, out object value)
        {
            ClientConfigurationData data;
            var found = TryGetConfigurationData(key, category, setting, out data);
            value = found ? data.Value : null;
            return found;
        }

        public bool TryGetObject(string key, string setting, out object value)
        {
            return TryGetObject(key, DefaultCategory(key), setting, out value);
        }

        public bool TryGetValue<T>(string key, string category, string setting, out T value)
        {
            value = default(T);
            ClientConfigurationData data;
            if (!TryGetConfigurationData(key, category, setting, out data))
                return false;
            try
            {
                value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(data.Value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TryGetValue<T>(string key, string setting, out T value)
        {
            return TryGetValue(key, DefaultCategory(key), setting, out value);
        }

        public bool GetAllConfigurationData(string key, out List<ClientConfigurationData> list)
        {
            var data = Read(key);
            list = data ?? new List<ClientConfigurationData>();
            return data != null;
        }

        public bool GetAllConfigurationData(string key, string category, string setting, out List<ClientConfigurationData> list)
        {
            list = Select(key, category, setting).ToList();
            return list.Count > 0;
        }

        public bool GetAllConfigurationData(string key, string setting, out List<ClientConfigurationData> list)
        {
            return GetAllConfigurationData(key, DefaultCategory(key), setting, out list);
        }
    }
}
