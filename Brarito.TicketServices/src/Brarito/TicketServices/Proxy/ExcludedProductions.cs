/*
 * Keeps the excluded production ids in a local data store table and mirrors them in an in-memory
 * list that callers read. The single instance registers itself with the ServiceLocator as
 * IExcludeProductions and loads the list from the data store when it is first created. Add and
 * Remove write the data store first and then update the list under _lock. GetList hands out
 * copies, and RemoveIfNotIn and RemoveAll work from such a copy, calling Remove once per id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy.ComponentModel;

namespace Brarito.TicketServices.Proxy
{
    /// <summary>
    /// A Singleton class holding the production_ids kept in the local data store table "ExcludedProductions".
    /// </summary>
    internal class ExcludedProductions: IExcludeProductions
    {
        /// <summary>
        /// Guarded by _lock. Refresh replaces the whole list object, while Add and Remove change it
        /// in place.
        /// </summary>
        List<long> _excludedProductions = new List<long>();
        object _lock = new object();

        private ExcludedProductions()
        {
            // Registration comes before Refresh, so the service can be found even if loading fails
            // and the list stays empty.
            ServiceLocator.Instance.AddService(typeof(IExcludeProductions), this);
            Refresh();
        }

        public static ExcludedProductions Instance
        {
            get { return Singleton<ExcludedProductions>.Instance; }
        }

        public List<long> GetList()
        {
            List<long> returnList = new List<long>();
            lock (_lock)
            {
                // The copy is taken under the lock, so the caller can iterate over it or change it
                // while Add, Remove or Refresh run.
                _excludedProductions.ForEach(p=>returnList.Add(p));        
            }
            return returnList;
        }

        public void RemoveIfNotIn(List<long> list)
        {
            var thisList = GetList();
            // Works on a snapshot, so Remove can change the live list during the loop. If {1,2,3}
            // is held and the argument is {2}, ids 1 and 3 are removed from both the data store
            // and memory.
            var exceptCollection = thisList.Except(list);
            exceptCollection.ForEach(p => Remove(p));
        }

        public void RemoveAll()
        {
            var thisList = GetList();
            thisList.ForEach(p => Remove(p));
        }


        const string LocalDataStore = "local";
        const string ExcludedProductionsTableName = "ExcludedProductions";

        public void Remove(long production_id)
        {
            try
            {
                var dataStoreService = ServiceLocator.Instance.GetService<IDataStoreService>();
                if (dataStoreService == null)
                {
                    LogHelper.Instance.Log("ExcludedProductions.Remove failed. IDataStoreService not found.");
                    return;
                }
                // The data store row is deleted before the memory entry, so if the service is
                // missing or throws, the list keeps the id. An id that is not in the list is still
                // removed from the data store, with no log line.
                dataStoreService.Remove(LocalDataStore, ExcludedProductionsTableName, production_id.ToString());

                // After removal from the data store refresh the list.
                lock (_lock)
                {
                    if (_excludedProductions.Exists(p => p == production_id))
                    {
                        _excludedProductions.Remove(production_id);
                        LogHelper.Instance.Log("ExcludedProductions.Remove( production_id = {0})", production_id);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("An exception was raised in ExcludedProductions.Remove (production_id={0})", production_id), ex);
            }
        }
        public void Add(long production_id)
        {
            try
            {
                var dataStoreService = ServiceLocator.Instance.GetService<IDataStoreService>();
                if (dataStoreService == null)
                {
                    LogHelper.Instance.Log("ExcludedProductions.Add failed. IDataStoreService not found.");
                    return;
                }
                // Each row is keyed by the id's text: 42 is stored under "42" with the value
                // "{production_id=42}", and Refresh turns the key back into a long.
                dataStoreService.Set(LocalDataStore, ExcludedProductionsTableName, production_id.ToString(), "{production_id=" + production_id.ToString() + "}");

                // After insertion to the data store refresh the list.
                lock (_lock)
                {
                    // The existence check keeps a repeated Add from putting the same id into the
                    // list twice.
                    if (!_excludedProductions.Exists(p => p == production_id))
                    {
                        _excludedProductions.Add(production_id);
                        LogHelper.Instance.Log("ExcludedProductions.Add( production_id = {0})", production_id);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("An exception was raised in ExcludedProductions.Add (production_id={0})", production_id), ex);
            }
        }


        /// <summary>
        /// Convenience method to get a DataStoreTable from a datastore.
        /// </summary>
        /// <param name="dataStore">The data store name</param>
        /// <param name="tableName">The table name</param>
        /// <returns>Returns a Dictionary with the table data.</returns>
        Dictionary<string, object> GetDataStoreTable(string dataStore, string tableName)
        {
            // Returns null both when the service is missing and when GetAll throws, so the two
            // cases differ only in the log.
            try
            {
                var dataStoreService = ServiceLocator.Instance.GetService<IDataStoreService>();
                if (dataStoreService == null)
                {
                    LogHelper.Instance.Log("ExcludedProductions.GetDataStoreTable failed. IDataStoreService not found.");
                    return null;
                }
                return dataStoreService.GetAll(dataStore, tableName);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("An exception was raised in ExcludedProductions.GetDataStoreTable({0},{1}).", dataStore, tableName), ex);
                return null;
            }
        }

        /// <summary>
        /// Internal method to read the excluded productions data store data and refresh the ExcludedProductions list.
        /// </summary>
        private void Refresh()
        {
            LogHelper.Instance.Log("ExcludedProductions.Refresh Started.");
            var dataStoreTable = GetDataStoreTable(LocalDataStore, ExcludedProductionsTableName);
            // When the table is null the current list is kept as it is, which is an empty list if
            // this happens during construction.
            if (dataStoreTable == null)
            {
                LogHelper.Instance.Log("ExcludedProductions.Refresh failed.");
                return;
            }

            var list = new List<long>();
            if (dataStoreTable != null)
            {
                // Each key goes through Convert.ToInt64, as Add stores a long, and a non-numeric
                // key throws out of Refresh.
                dataStoreTable.Keys.ForEach(key => list.Add(Convert.ToInt64(key)));
            }

            // Instantiate the new list and release the old list.
            lock (_lock)
            {
                // The new list is built outside the lock and swapped in with one assignment, so
                // readers see either the old list or the new one, never a partial one.
                _excludedProductions = list;
            }

            LogHelper.Instance.Log("ExcludedProductions.Refresh Finished. RowCount={0}", list.Count);
        }

    }
}
