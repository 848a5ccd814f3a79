/*
 * Small replacement for Finisar's SQLite ADO.NET provider, which no package registry serves. It
 * holds only the members that DataBaseObject calls and hands the work on to Mono.Data.Sqlite (from
 * Debian's libmono-sqlite4.0-cil, running on the system's libsqlite3).
 */
using System;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace Finisar.SQLite
{
    public class SQLiteConnection : IDisposable
    {
        internal readonly SqliteConnection connection;
        private readonly string dataSource;
        private readonly bool createNew;

        // Takes Finisar's connection string: Data Source names the file, and New=False opens an
        // existing file only; the other keys (Version, Compress) change nothing here.
        public SQLiteConnection(string connectionString)
        {
            foreach (string pair in connectionString.Split(';'))
            {
                string[] keyValue = pair.Split(new[] { '=' }, 2);
                if (keyValue.Length != 2) continue;
                string key = keyValue[0].Trim();
                if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase)) dataSource = keyValue[1].Trim();
                if (key.Equals("New", StringComparison.OrdinalIgnoreCase)) createNew = keyValue[1].Trim().Equals("True", StringComparison.OrdinalIgnoreCase);
            }
            connection = new SqliteConnection("Data Source=" + dataSource + ";Version=3");
        }

        public void Open()
        {
            if (!createNew && !File.Exists(dataSource))
                throw new FileNotFoundException("Unable to open the database file", dataSource);
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public SQLiteCommand CreateCommand()
        {
            return new SQLiteCommand(connection.CreateCommand());
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class SQLiteCommand : IDisposable
    {
        private readonly SqliteCommand command;

        internal SQLiteCommand(SqliteCommand command_arg)
        {
            command = command_arg;
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        public SQLiteDataReader ExecuteReader()
        {
            return new SQLiteDataReader(command.ExecuteReader());
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SQLiteDataReader
    {
        private readonly SqliteDataReader reader;

        internal SQLiteDataReader(SqliteDataReader reader_arg)
        {
            reader = reader_arg;
        }

        public bool Read()
        {
            return reader.Read();
        }

        // Any column's value as text, as Finisar's reader gives it; NULL reads as an empty string.
        public string GetString(int i)
        {
            return Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            reader.Close();
        }
    }

    // DataBaseObject only declares and disposes one; nothing fills it.
    public class SQLiteDataAdapter : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
