// Stand-in for the COM SQLite wrapper NPDatabaseLib (NPDBSQLite3): opens a SQLite database file
// and runs SQL on it, returning every cell of the result as a string (over Mono.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace NPDatabaseLib
{
    public interface NPDBSQLite3
    {
        void Open(string path);
        void Close();
        Array Execute(string sql);
    }

    public class NPDBSQLite3Class : NPDBSQLite3
    {
        private SqliteConnection _db;

        public void Open(string path)
        {
            Close();
            _db = new SqliteConnection("Data Source=" + path + ";Version=3;");
            _db.Open();
        }

        public void Close()
        {
            if (_db != null)
            {
                _db.Dispose();
                _db = null;
            }
        }

        /// <summary>Runs the SQL and returns the cells of all rows, row by row (NULL cells as "").</summary>
        public Array Execute(string sql)
        {
            if (_db == null)
                throw new InvalidOperationException("The database is not open.");
            List<string> cells = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand(sql, _db))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    for (int i = 0; i < r.FieldCount; i++)
                        cells.Add(r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture));
                }
            }
            return cells.ToArray();
        }
    }
}
