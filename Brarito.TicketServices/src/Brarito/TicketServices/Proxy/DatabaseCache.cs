/*
 * Reads tables from a VistaDB database file and turns them into ticket data tables keyed by each
 * row's "Key" column. Open must succeed before GetData or GetSqlData is used: both read the shared
 * _database handle without checking it. GetData walks the table row by row through the DDA handle,
 * while GetSqlData runs a SQL query over its own ADO.NET connection to the same file. Both use
 * GetColumns for column names and GetColumnPos to find the key and filter columns. Close and
 * Dispose release the handles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brarito.Core;
using Brarito.TicketServices.Proxy.ComponentModel;
using VistaDB;
using VistaDB.Provider;
using VistaDB.DDA;

namespace Brarito.TicketServices.Proxy
{
    internal class DatabaseCache : IDisposable
    {
        /// <summary>
        /// Full path of the database file, used by Open and again as the data source of each
        /// GetSqlData connection.
        /// </summary>
        private string _path;
        private IVistaDBDDA _dda;
        private IVistaDBDatabase _database;

        public DatabaseCache(string path)
        {
            _path = path;
        }

       /// <summary>
       /// Returns false, without creating any handle, when the file is missing or opening throws.
       /// The mode is non-exclusive, so other processes may open the same file.
       /// </summary>
       public bool Open()
        {
            var mode = VistaDBDatabaseOpenMode.NonexclusiveReadWrite; 
            try
            {
                if (!File.Exists(_path))
                {
                    LogHelper.Instance.Log("TicketsService database: {0} does not exist", _path);
                    return false;
                }

                _dda = VistaDBEngine.Connections.OpenDDA();
                _database = _dda.OpenDatabase(_path, mode, null);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Unhandled exception in TicketDataService.OpenDatabaseCache.", ex);
                return false;
            }
        }

        /// <summary>
        /// Disposes the database before the DDA engine that opened it. The fields are set to null,
        /// so calling Close again, or calling Dispose after Close, does nothing more.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (_database != null)
                {
                    _database.Dispose();
                    _database = null;
                }
                if (_dda != null)
                {
                    _dda.Dispose();
                    _dda = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Unhandled exception in TicketDataService.CloseDatabaseCache.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the table or its "Key" column is missing, and an empty table when the
        /// table has only one column. When filterExpression is given, it receives the values of the
        /// filter1 and filter2 columns and takes the place of the filterValues1 check. Without it,
        /// a found filter1 column makes filterValues1 required. Exceptions are logged and rethrown,
        /// so an unopened cache surfaces as an exception rather than null.
        /// </summary>
        public ITicketDataTable GetData(string tableName, string filter1 = null, long[] filterValues1 = null, string filter2 = null, Func<object, object, bool> filterExpression = null)
        {
            var startTime = DateTime.Now;

            var data = new TicketDataTable
            {
                Data = new Dictionary<string,object[]>(),
                DataList = new List<object[]>(),
                TableName = tableName,
            };

            LogHelper.Instance.Log("Tickets data service GetData({0})", tableName);

            try
            {
                if (!_database.ContainsTable(tableName))
                {
                    LogHelper.Instance.Log("Tickets data service GetData({0}). Table does not exist.", tableName);
                    return null;
                }

                data.ColumnNames = GetColumns(tableName);
                using (var table = _database.OpenTable(tableName, false, true))
                {
                    table.Next();
                    var schema = _database.TableSchema(tableName);
                    var colCount = schema.ColumnCount;
                    schema.Dispose();
                    // With a single column there is nothing left once the first column is dropped,
                    // so no rows are read.
                    if (colCount > 1)
                    {
                        int filterPos1 = GetColumnPos(filter1, data.ColumnNames.ToList());
                        int filterPos2 = GetColumnPos(filter2, data.ColumnNames.ToList());
                        // idx is looked up among the schema's column names. It indexes CurrentRow
                        // directly, so both lists must use the same order.
                        int idx = GetColumnPos("Key", data.ColumnNames.ToList());
                        if (idx == -1)
                        {
                            return null;
                        }

                        while (!table.EndOfTable)
                        {
                            // The key comes from the Key column wherever it sits. It is copied
                            // into the row only if that column is not the first.
                            string key = table.CurrentRow[idx].Value as string;
                            if (string.IsNullOrEmpty(key))
                            {
                                table.Next();
                                continue;
                            }

                            if (filterExpression != null)
                            {
                                if (!filterExpression(table.CurrentRow[filterPos1].Value, table.CurrentRow[filterPos2].Value))
                                {
                                    table.Next();
                                    continue;
                                }
                            }

                            else
                            {
                                if (filterPos1 > -1)

                                    if (!filterValues1.Contains((long)table.CurrentRow[filterPos1].Value))
                                    {
                                        table.Next();
                                        continue;
                                    }
                            }

                            // Example: with columns Id, Key, Name and Price, colCount is 4 and the
                            // row becomes [Key, Name, Price].
                            var row = new object[colCount - 1]; // skip first column
                            for (var col = 1; col < colCount; col++)
                            {
                                row[col - 1] = table.CurrentRow[col].Value;
                            }
                            // A repeated key replaces the earlier row in Data, but DataList keeps
                            // both, so the two counts can differ. The logged row count comes from
                            // DataList.
                            data.Data[key] = row;
                            data.DataList.Add(row);

                            table.Next();
                        }
                    }
                }
                var elapsedTime = DateTime.Now - startTime;
                LogHelper.Instance.Log("Tickets data service GetData({0}) complete.  Rows: {1} Milliseconds: {2}", tableName, data.DataList.Count, elapsedTime.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("Exception in TicketDataService.GetData({0})", tableName), ex);
                throw;
            }
            return data;
        }

        /// <summary>
        /// Builds the same shape of table as GetData, but from the result of the given SQL. It
        /// checks the named table's existence and column names, not what the query returns. Column
        /// positions come from the table schema and are then applied to the query result, so the
        /// SELECT must return the table's columns in schema order.
        /// </summary>
        public ITicketDataTable GetSqlData(string tableName, string sql)
        {
            var startTime = DateTime.Now;

            var data = new TicketDataTable
            {
                Data = new Dictionary<string, object[]>(),
                DataList = new List<object[]>(),
                TableName = tableName,
            };

            LogHelper.Instance.Log("Tickets data service GetSqlData({0})", tableName);

            try
            {
                if (!_database.ContainsTable(tableName))
                {
                    LogHelper.Instance.Log("Tickets data service GetSqlData({0}). Table does not exist.", tableName);
                    return null;
                }

                data.ColumnNames = GetColumns(tableName);

                var dataTable = new DataTable();

                // A separate connection is opened for each call and disposed once Fill has loaded
                // every row, so all later work uses the in-memory DataTable.
                using (var vistaDBConnection = new VistaDBConnection("Open Mode=NonExclusiveReadWrite;Data Source=" + _path))
                using (var da = new VistaDBDataAdapter("SET OPTIMIZATION ON; " + sql, vistaDBConnection))
                {
                    da.Fill(dataTable);
                }

                var colCount = dataTable.Columns.Count;
                if (colCount > 1)
                {
                    var idx = GetColumnPos("Key", data.ColumnNames.ToList());
                    if (idx == -1)
                    {
                        return null;
                    }

                    foreach (DataRow row in dataTable.Rows)
                    {
                        string key = row[idx] as string;
                        // As in GetData, a row whose key is null or not a string is skipped.
                        if (key == null)
                            continue;

                        var newRow = new object[colCount - 1];
                        for (var col = 1; col < colCount; col++)
                        {
                            // DBNull from ADO.NET becomes a plain null, so callers see the same
                            // empty value that GetData hands back from the DDA cells.
                            if(DBNull.Value.Equals(row[col]))
                            {
                                newRow[col - 1] = null;
                            }
                            else
                            {
                                newRow[col - 1] = row[col];
                            }
                        }
                        // An empty-string key passes the null check here and is stored, while
                        // GetData skips it.
                        data.Data[key] = newRow;
                        data.DataList.Add(newRow);
                    }
                }

                var elapsedTime = DateTime.Now - startTime;
                LogHelper.Instance.Log("Tickets data service GetSqlData({0}) complete.  Rows: {1} Milliseconds: {2}", tableName, data.DataList.Count, elapsedTime.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("Exception in TicketDataService.GetSqlData({0})", tableName), ex);
                throw;
            }
            return data;
        }

        /// <summary>
        /// Matching ignores case under the current culture. Both a null or empty name and a name
        /// that is not found give -1, which callers treat as "no such column".
        /// </summary>
        private int GetColumnPos(string columnName, List<string> columnNames)
        {
            if (string.IsNullOrEmpty(columnName)) {
                return -1;
            }
            return columnNames.FindIndex(s => s.Equals(columnName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Returns null rather than an empty list when the database is not open or enumeration
        /// throws, so callers must check for null.
        /// </summary>
        public List<string> GetTables()
        {
            var tables = new List<string>();
            if (_database == null)
            {
                LogHelper.Instance.Log("TicketDataService.GetTables failed. Database is null.");
                return null;
            }
            try
            {
                foreach (string table in _database.EnumTables())
                {
                    tables.Add(table);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("Exception in TicketsDataService.GetTables()"), ex);
                return null;
            }
            return tables;
        }

        /// <summary>
        /// Names are added in the order the schema enumerates its columns. GetData and GetSqlData
        /// rely on that order to line the names up with row positions. Returns null when the
        /// database is not open or the schema cannot be read, for example because the table does
        /// not exist.
        /// </summary>
        public List<string> GetColumns(string tableName)
        {
            var columns = new List<string>();
            
            if (_database == null)
            {
                LogHelper.Instance.Log("TicketDataService.GetColumns failed. Database is null.");
                return null;
            }
            try
            {
                using (var schema = _database.TableSchema(tableName))
                {
                    foreach (IVistaDBColumnAttributes column in schema)
                    {
                        columns.Add(column.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log(string.Format("Exception in TicketsDataService.GetColumns()"), ex);
                return null;
            }
            return columns;
        }

        /// <summary>
        /// Any failure during release is logged inside Close and not rethrown.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
