/*
 * Keeps the asset library in a SQLite file under AppConfig.ConfigDir and exposes it as a single
 * shared instance. Every call opens its own connection and disposes it before returning, so no
 * connection or transaction spans two calls. Values bind as parameters @p0, @p1 and onward in list
 * order, while table names, column names and where clauses become part of the statement text as
 * given. Insert, Update and Delete report success only when at least one row changed, and they
 * turn any exception into false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PPTZSMain.Properties;

namespace PPTZS
{
    /// <summary>
    /// The asset library: PPTZS.db beside the settings, created with its schema and the default
    /// group (id 0) on first use.
    /// </summary>
    public sealed class SQLiteHelper
    {
        /// <summary>
        /// Field initializers run before the constructor body, so ConfigDir is read once, when the
        /// instance is created, and the path stays fixed from then on.
        /// </summary>
        private readonly string _connectionString = "Data Source=" + Path.Combine(AppConfig.ConfigDir, "PPTZS.db");

        public static SQLiteHelper Instance
        {
            get { return Nested.instance; }
        }

        private SQLiteHelper()
        {
            // SQLite can create the database file but not its folder, so the folder is made first;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(AppConfig.ConfigDir);
            // The whole schema goes through as one command. Because of "insert or ignore", later
            // runs leave an existing row 0 and its title as they are, and type_id defaults to 0,
            // which puts new assets in that group.
            Execute("create table if not exists assetType(id integer primary key autoincrement, title text not null);" +
                "create table if not exists assets(id integer primary key autoincrement, sha1 text not null, note text not null default '', title text not null default ''," +
                " slide_count integer not null default 0, time text not null default '', type_id integer not null default 0, pv integer not null default 0," +
                " ppSelectionType text not null default '', msoShapeType text not null default '', password text not null default '', size integer not null default 0);" +
                "insert or ignore into assetType(id, title) values(0, @p0)", new[] { Resources.defaultGroup });
        }

        private SQLiteCommand Command(SQLiteConnection conn, string sql, IList<string> values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            for (int i = 0; values != null && i < values.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return cmd;
        }

        private int Execute(string sql, IList<string> values)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                // The affected-row count is returned before the using block disposes the
                // connection.
                return Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds no parameters. The handler must finish reading inside the callback, because the
        /// reader and its connection are disposed as soon as it returns.
        /// </summary>
        public void ExecuteReader(string sql, Action<IDataReader> handler)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (IDataReader rs = Command(conn, sql, null).ExecuteReader())
                {
                    handler(rs);
                }
            }
        }

        /// <summary>
        /// Following ADO.NET, this returns the first column of the first row, or null when the
        /// query yields no rows.
        /// </summary>
        public object ExecuteScalar(string sql, IList<string> values = null)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteScalar();
            }
        }

        /// <summary>Returns the number of rows changed.</summary>
        public int ExecuteNonQuery(string sql)
        {
            return Execute(sql, null);
        }

        /// <summary>The rows as a JSON array of objects named by their columns.</summary>
        public string GetJson(string sql)
        {
            JArray rows = new JArray();
            ExecuteReader(sql, rs =>
            {
                while (rs.Read())
                {
                    JObject row = new JObject();
                    for (int i = 0; i < rs.FieldCount; i++)
                    {
                        // Columns are keyed by name, so when two columns share a name, the later
                        // one overwrites the earlier one in the row object.
                        row[rs.GetName(i)] = new JValue(rs.GetValue(i));
                    }
                    rows.Add(row);
                }
            });
            // Produces compact JSON with no indentation or line breaks.
            return rows.ToString(Newtonsoft.Json.Formatting.None);
        }

        public bool Insert(string table, Dictionary<string, string> values)
        {
            string names = string.Join(",", values.Keys);
            // A Dictionary's Values follow the same order as its Keys, so the names and parameters
            // line up. For example, {title:"x", note:"y"} gives "insert into assets(title,note)
            // values(@p0,@p1)" with @p0="x" and @p1="y".
            string parameters = string.Join(",", values.Keys.Select((k, i) => "@p" + i));
            return TryExecute(string.Format("insert into {0}({1}) values({2})", table, names, parameters), values.Values.ToList());
        }

        public bool Update(string table, Dictionary<string, string> values, string where)
        {
            // {title:"x", note:"y"} becomes "title=@p0,note=@p1", bound in the same key order.
            string sets = string.Join(",", values.Keys.Select((k, i) => k + "=@p" + i));
            return TryExecute(string.Format("update {0} set {1} where {2}", table, sets, where), values.Values.ToList());
        }

        public bool Delete(string table, string where)
        {
            return TryExecute(string.Format("delete from {0} where {1}", table, where), null);
        }

        /// <summary>
        /// False covers both a failed statement (such as bad SQL or a locked file) and one that
        /// changed no rows (such as a where clause that matches nothing); callers cannot tell the
        /// two apart.
        /// </summary>
        private bool TryExecute(string sql, IList<string> values)
        {
            try
            {
                return Execute(sql, values) > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The instance is built during type initialization, which the runtime performs once even
        /// when several threads ask at the same time. If the constructor throws, every later access
        /// to Instance throws a TypeInitializationException.
        /// </summary>
        class Nested
        {
            internal static readonly SQLiteHelper instance = new SQLiteHelper();
        }
    }
}
