/*
 * Adapts the process-wide ConfigurationClient to IConfigurationService. Add, Remove, RemoveAll,
 * Start and Stop catch every exception and return it as an ErrorList entry with its own code
 * (CS0002 to CS0007), so callers inspect the list instead of catching. The query methods pass
 * straight through and let exceptions propagate. The data-returning ones copy client records into
 * ConfigurationClientItem and ConfigurationData objects. The constructor is private; the host
 * reaches the instance through Singleton<ConfigurationService>.Instance.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.UpdateManager.Client;
using System;
using System.Collections.Generic;

namespace Brarito.UpdateServices.Proxy
{
  internal class ConfigurationService : IConfigurationService
  {
    /// <summary>
    /// Overload that also passes a check interval and activation callbacks; any client exception
    /// becomes error CS0002, and the method still returns normally.
    /// </summary>
    public ErrorList Add(string key, string filepath, string defaultCategory, TimeSpan? checkTime, Func<bool> canActivate, Action activateAction)
    {
      ErrorList l_list = new ErrorList();
      try
      {
        ConfigurationClient.Instance.Add(key, filepath, defaultCategory, checkTime, canActivate, activateAction);
      }
      catch (Exception p_ex)
      {
        l_list.Add(Error.NewError("CS0002", "Unhandled exception occurred in ConfigurationSerivce.Add", p_ex));
      }
      return l_list;
    }
    /// <summary>
    /// Same registration without timing or callbacks; failures become CS0003.
    /// </summary>
    public ErrorList Add(string key, string filepath, string defaultCategory)
    {
      var l_list = new ErrorList();
      try
      {
        ConfigurationClient.Instance.Add(key, filepath, defaultCategory);
      }
      catch (Exception ex)
      {
        l_list.Add(Error.NewError("CS0003", "Unhandled exception occurred in ConfigurationSerivce.Add", ex));
      }
      return l_list;
    }
    public ErrorList Remove(string key)
    {
      var l_list = new ErrorList();
      try
      {
        ConfigurationClient.Instance.Remove(key);
      }
      catch (Exception ex)
      {
        l_list.Add(Error.NewError("CS0004", "Unhandled exception occurred in ConfigurationSerivce.Remove", ex));
      }
      return l_list;
    }
    public ErrorList RemoveAll()
    {
      var l_list = new ErrorList();
      try
      {
        ConfigurationClient.Instance.RemoveAll();
      }
      catch (Exception ex)
      {
        l_list.Add(Error.NewError("CS0005", "Unhandled exception occurred in ConfigurationSerivce.RemoveAll", ex));
      }
      return l_list;
    }
    /// <summary>
    /// Returns new item objects rather than the client's own. It exposes only flags saying whether
    /// callbacks exist, not the delegates. There is no try/catch, so client exceptions reach the
    /// caller.
    /// </summary>
    public List<ConfigurationClientItem> GetItems()
    {
      var l_internal = ConfigurationClient.Instance.GetItems();
      var l_items = new List<ConfigurationClientItem>();
      foreach( var item in l_internal )
      {
        l_items.Add( new ConfigurationClientItem()
          {
            Key = item.Key,
            DefaultCategory = item.DefaultCategory,
            CheckTime = item.CheckTime,
            FilePath = item.FilePath,
            HasCanActivate = item.HasCanActivate,
            HasActivateAction = item.HasActivateAction
          });
      }
      return l_items;
    }
    /// <summary>
    /// The host calls Start from Activate and Stop from Deactivate; each captures failures as
    /// CS0006 and CS0007 respectively.
    /// </summary>
    public ErrorList Start()
    {
      var l_list = new ErrorList();
      try
      {
        ConfigurationClient.Instance.Start();
      }
      catch( Exception ex )
      {
        l_list.Add(Error.NewError("CS0006", "Unhandled exception occurred in ConfigurationSerivce.Start", ex));
      }
      return l_list;
    }
    public ErrorList Stop()
    {
      var l_list = new ErrorList();
      try
      {
        ConfigurationClient.Instance.Stop();
      }
      catch( Exception ex )
      {
        l_list.Add(Error.NewError("CS0007", "Unhandled exception occurred in ConfigurationSerivce.Stop", ex));
      }
      return l_list;
    }
    /// <summary>
    /// From here to the conversion helper, every query forwards to the client without a try/catch
    /// and returns the client's success flag unchanged.
    /// </summary>
    public bool GetCategoryNames(string key, out List<string> list)
    {
      return ConfigurationClient.Instance.GetCategoryNames(key, out list);
    }
    public bool GetSettingNames(string key, out List<string> list)
    {
      return ConfigurationClient.Instance.GetSettingNames(key, out list);
    }
    public bool GetSettingNames(string key, string category, out List<string> list)
    {
      return ConfigurationClient.Instance.GetSettingNames(key, category, out list);
    }
    public bool TryGetValue<T>(string key, string category, string setting, out T value)
    {
      return ConfigurationClient.Instance.TryGetValue<T>(key, category, setting, out value);
    }
    public bool TryGetValue<T>(string key, string setting, out T value)
    {
      return ConfigurationClient.Instance.TryGetValue<T>(key, setting, out value);
    }
    public bool TryGetObject(string key, string category, string setting, out object value)
    {
      return ConfigurationClient.Instance.TryGetObject(key, category, setting, out value);
    }
    public bool TryGetObject(string key, string setting, out object value)
    {
      return ConfigurationClient.Instance.TryGetObject(key, setting, out value);
    }
    public bool TryGetConfigurationData(string key, string category, string setting, out ConfigurationData value)
    {
      // value stays null whenever the client reports failure, whatever it put in its own out
      // parameter.
      value = null;
      ClientConfigurationData result;
      if( ConfigurationClient.Instance.TryGetConfigurationData( key, category, setting, out result ) )
      {
        value = ToConfigurationData( result );
        return true;
      }
      return false;
    }
    public bool TryGetConfigurationData(string key, string setting, out ConfigurationData value)
    {
      value = null;
      ClientConfigurationData result;
      if ( ConfigurationClient.Instance.TryGetConfigurationData( key, setting, out result ) )
      {
        value = ToConfigurationData( result );
        return true;
      }
      return false;
    }
    public bool GetAllConfigurationData(string key, out List<ConfigurationData> list)
    {
      // list is always a new, non-null list. It stays empty when the client returns false, and
      // otherwise holds one converted entry per client record, in the same order.
      list = new List<ConfigurationData>();
      List<ClientConfigurationData> result;
      if ( ConfigurationClient.Instance.GetAllConfigurationData( key, out result ) )
      {
        foreach ( var data in result )
          list.Add( ToConfigurationData( data ) );
        return true;
      }
      return false;
    }
    public bool GetAllConfigurationData(string key, string category, string setting, out List<ConfigurationData> list)
    {
      list = new List<ConfigurationData>();
      List<ClientConfigurationData> result;
      if ( ConfigurationClient.Instance.GetAllConfigurationData( key, category, setting, out result ) )
      {
        foreach( var data in result )
          list.Add( ToConfigurationData( data ) );
        return true;
      }
      return false;
    }
    public bool GetAllConfigurationData(string key, string setting, out List<ConfigurationData> list)
    {
      list = new List<ConfigurationData>();
      List<ClientConfigurationData> result;
      if ( ConfigurationClient.Instance.GetAllConfigurationData( key, setting, out result ) )
      {
        foreach ( var data in result )
          list.Add( ToConfigurationData( data ) );
        return true;
      }
      return false;
    }
    private ConfigurationService()
    {
    }

    /// <summary>
    /// Copies field by field, so any property not named here keeps its default in the result; data
    /// must not be null.
    /// </summary>
    private static ConfigurationData ToConfigurationData( ClientConfigurationData data )
    {
      return new ConfigurationData()
      {
        CategoryID = data.CategoryID,
        CategoryName = data.CategoryName,
        SettingName = data.SettingName,
        SettingDataType = data.SettingDataType,
        DefaultTypeName = data.DefaultTypeName,
        DefaultTypeRank = data.DefaultTypeRank,
        DefaultTypeDataType = data.DefaultTypeDataType,
        DefaultTypeKey = data.DefaultTypeKey,
        DefaultTypeValue = data.DefaultTypeValue,
        Value = data.Value,
        EffectiveTime = data.EffectiveTime,
        ExpireTime = data.ExpireTime,
      };
    }
  }
}
