// Stand-in for the kiosk engine's component model: the configuration service that the update
// services extension implements and the other extensions read.
using System;
using System.Collections.Generic;

namespace Brarito.KioskEngine.ComponentModel
{
    public class ConfigurationClientItem
    {
        public string Key { get; set; }
        public string DefaultCategory { get; set; }
        public TimeSpan? CheckTime { get; set; }
        public string FilePath { get; set; }
        public bool HasCanActivate { get; set; }
        public bool HasActivateAction { get; set; }
    }

    public class ConfigurationData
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

    public interface IConfigurationService
    {
        ErrorList Add(string key, string filepath, string defaultCategory, TimeSpan? checkTime, Func<bool> canActivate, Action activateAction);
        ErrorList Add(string key, string filepath, string defaultCategory);
        ErrorList Remove(string key);
        ErrorList RemoveAll();
        List<ConfigurationClientItem> GetItems();
        ErrorList Start();
        ErrorList Stop();
        bool GetCategoryNames(string key, out List<string> list);
        bool GetSettingNames(string key, out List<string> list);
        bool GetSettingNames(string key, string category, out List<string> list);
        bool TryGetValue<T>(string key, string category, string setting, out T value);
        bool TryGetValue<T>(string key, string setting, out T value);
        bool TryGetObject(string key, string category, string setting, out object value);
        bool TryGetObject(string key, string setting, out object value);
        bool TryGetConfigurationData(string key, string category, string setting, out ConfigurationData value);
        bool TryGetConfigurationData(string key, string setting, out ConfigurationData value);
        bool GetAllConfigurationData(string key, out List<ConfigurationData> list);
        bool GetAllConfigurationData(string key, string category, string setting, out List<ConfigurationData> list);
        bool GetAllConfigurationData(string key, string setting, out List<ConfigurationData> list);
    }
}
