// Stand-in for the VistaDB database engine (VistaDB, VistaDB.DDA, VistaDB.Provider): the direct
// data access and ADO.NET calls the ticket catalogue makes, handing on to SQLite through
// Mono.Data.Sqlite; a database file is a SQLite file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using VistaDB.DDA;

namespace VistaDB
{
    public enum VistaDBDatabaseOpenMode
    {
        /// <summary>
        /// VistaDB's own open mode enum also has exclusive and read-only modes; this stub has only
        /// this one.
        /// </summary>
        NonexclusiveReadWrite
    }

    public interface IVistaDBValue
    {
        object Value { get; }
    }
}

namespace VistaDB.DDA
{
    public interface IVistaDBColumnAttributes
    {
        string Name { get; }
    }

    public interface IVistaDBDDA : IDisposable
    {
        IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string password);
    }

    public interface IVistaDBDatabase : IDisposable
    {
        bool ContainsTable(string tableName);
        VistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly);
        VistaDBTableSchema TableSchema(string tableName);
        IEnumerable EnumTables();
    }

    public static class VistaDBEngine
    {
        public static readonly VistaDBConnections Connections = new VistaDBConnections();
    }

    public class VistaDBConnections
    {
        public IVistaDBDDA OpenDDA()
        {
            return new Dda();
        }

        private class Dda : IVistaDBDDA
        {
            public IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string password)
            {
                // The open mode and password are ignored here. VistaDB itself honours the open
                // mode, and it opens an encrypted database only when given its password.
                return new Database(Sqlite.Open(fileName));
            }

            public void Dispose()
            {
            }
        }

        private class Database : IVistaDBDatabase
        {
            private readonly SqliteConnection m_connection;

            public Database(SqliteConnection connection)
            {
                m_connection = connection;
            }

            public bool ContainsTable(string tableName)
            {
                return EnumTables().Cast<string>().Any(t => string.Equals(t, tableName, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>The table is read whole; its cursor stands before the first row until Next.</summary>
            public VistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly)
            {
                // The exclusive and readOnly arguments are ignored here. VistaDB itself honours
                // them when it opens the table.
                var table = new VistaDBTable();
                using (var command = new SqliteCommand("SELECT * FROM " + Sqlite.Quote(tableName), m_connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        table.Rows.Add(new VistaDBRow(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray()));
                }
                return table;
            }

            public VistaDBTableSchema TableSchema(string tableName)
            {
                using (var command = new SqliteCommand("SELECT * FROM " + Sqlite.Quote(tableName) + " LIMIT 0", m_connection))
                using (var reader = command.ExecuteReader())
                    return new VistaDBTableSchema(Enumerable.Range(0, reader.FieldCount).Select(i => new VistaDBColumn { Name = reader.GetName(i) }));
            }

            public IEnumerable EnumTables()
            {
                var tables = new List<string>();
                using (var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", m_connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
                return tables;
            }

            public void Dispose()
            {
                m_connection.Dispose();
            }
        }
    }

    public class VistaDBColumn : IVistaDBColumnAttributes
    {
        public string Name { get; set; }
    }

    public class VistaDBTableSchema : List<IVistaDBColumnAttributes>, IDisposable
    {
        public VistaDBTableSchema(IEnumerable<IVistaDBColumnAttributes> columns) : base(columns)
        {
        }

        public int ColumnCount
        {
            get { return Count; }
        }

        public void Dispose()
        {
        }
    }

    public class VistaDBRow
    {
        private readonly object[] m_values;

        public VistaDBRow(object[] values)
        {
            m_values = values;
        }

        public IVistaDBValue this[int index]
        {
            get { return new Value { Content = m_values[index] }; }
        }

        private class Value : IVistaDBValue
        {
            public object Content;

            object IVistaDBValue.Value
            {
                get { return Content; }
            }
        }
    }

    public class VistaDBTable : IDisposable
    {
        internal readonly List<VistaDBRow> Rows = new List<VistaDBRow>();
        private int m_position = -1;

        public bool EndOfTable
        {
            get { return m_position >= Rows.Count; }
        }

        public VistaDBRow CurrentRow
        {
            get { return Rows[m_position]; }
        }

        public void Next()
        {
            if (!EndOfTable)
                m_position++;
        }

        public void Dispose()
        {
        }
    }

    internal static class Sqlite
    {
        /// <summary>Opens an existing database file; the path goes through the managed file layer first.</summary>
        public static SqliteConnection Open(string fileName)
        {
            var connection = new SqliteConnection(ConnectionString(fileName));
            connection.Open();
            return connection;
        }

        public static string ConnectionString(string fileName)
        {
            return "Data Source=" + Path.GetFullPath(fileName) + ";FailIfMissing=True";
        }

        public static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}

namespace VistaDB.Provider
{
    public class VistaDBConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        /// <summary>Takes "Data Source" from the connection string; the open mode is SQLite's own.</summary>
        public VistaDBConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Connection = new SqliteConnection(Sqlite.ConnectionString((string)builder["Data Source"]));
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class VistaDBDataAdapter : IDisposable
    {
        private readonly SqliteDataAdapter m_adapter;

        /// <summary>VistaDB's SET statements (such as SET OPTIMIZATION ON) tune its engine; SQLite has no such setting, so they are dropped.</summary>
        public VistaDBDataAdapter(string selectCommandText, VistaDBConnection connection)
        {
            m_adapter = new SqliteDataAdapter(Regex.Replace(selectCommandText, @"^(\s*SET\s+\w+\s+\w+\s*;)+", "", RegexOptions.IgnoreCase), connection.Connection);
        }

        public int Fill(DataTable dataTable)
        {
            return m_adapter.Fill(dataTable);
        }

        public void Dispose()
        {
            m_adapter.Dispose();
        }
    }
}
