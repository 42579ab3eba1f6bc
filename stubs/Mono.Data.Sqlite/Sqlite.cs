// Stand-in for Mono.Data.Sqlite: the members the scripts call, handed on to Microsoft.Data.Sqlite.
// Mono's "URI=file:path" connection string becomes "Data Source=path".
using System;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : IDisposable
    {
        internal readonly Microsoft.Data.Sqlite.SqliteConnection inner;

        public SqliteConnection(string connectionString)
        {
            string path = null;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? "" : part.Substring(0, eq).Trim().ToLowerInvariant();
                string value = part.Substring(eq + 1).Trim();
                if (key == "uri")
                    path = value.StartsWith("file:") ? value.Substring(5) : value;
                else if (key == "data source")
                    path = value;
            }
            Microsoft.Data.Sqlite.SqliteConnectionStringBuilder builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Pooling = false;
            inner = new Microsoft.Data.Sqlite.SqliteConnection(builder.ToString());
        }

        public void Open() { inner.Open(); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SqliteCommand : IDisposable
    {
        private readonly Microsoft.Data.Sqlite.SqliteCommand inner;

        public SqliteCommand(string commandText, SqliteConnection connection)
        {
            inner = new Microsoft.Data.Sqlite.SqliteCommand(commandText, connection.inner);
        }

        public SqliteDataReader ExecuteReader() { return new SqliteDataReader(inner.ExecuteReader()); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SqliteDataReader : IDisposable
    {
        private readonly Microsoft.Data.Sqlite.SqliteDataReader inner;

        internal SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader reader) { inner = reader; }

        public bool Read() { return inner.Read(); }
        public int GetInt32(int i) { return inner.GetInt32(i); }
        public float GetFloat(int i) { return inner.GetFloat(i); }
        public string GetString(int i) { return inner.GetString(i); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
    }
}
