using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace torrelio
{
    public class DbUtil
    {
        /// <summary>
        /// Static and not closed in this class; all windows share it.
        /// </summary>
        private static NpgsqlConnection conn;
        /// <summary>
        /// Null outside a transaction; createCommand passes it to each command.
        /// </summary>
        private static NpgsqlTransaction tran;

        private static NpgsqlConnection getConnection()
        {
            if (conn == null)
            {
                conn = new NpgsqlConnection(ConfigUtil.getAppConfig("connection"));
                conn.Open();
            }
            return conn;
        }

        /// <summary>
        /// sql/&lt;file&gt;.sql の「-- [id]」で始まるスクリプト
        /// </summary>
        public static String getScript(String file, String id)
        {
            String text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", file + ".sql"));
            // Takes the text after "-- [id]" and whitespace, up to the next "-- [" or the end of
            // the file. E.g. "-- [a]\nselect 1\n-- [b]..." gives "select 1\n" for id a. An id not
            // found gives "". id enters the pattern as regex text.
            return Regex.Match(text, @"-- \[" + id + @"\]\s(.*?)(?=-- \[|$)", RegexOptions.Singleline).Groups[1].Value;
        }

        // @name は values[name] で型なし（サーバーが型を決める）のパラメータとなる
        private static NpgsqlCommand createCommand(String sql, Hashtable values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, getConnection(), tran);
            foreach (Match m in Regex.Matches(sql, @"@(\w+)"))
            {
                String name = m.Groups[1].Value;
                // A name used twice is bound once.
                if (!cmd.Parameters.Contains(name))
                {
                    // Missing or null keys are bound as SQL NULL.
                    cmd.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = values[name] ?? DBNull.Value });
                }
            }
            return cmd;
        }

        public static DataTable selectTable(String sql, Hashtable values)
        {
            DataTable table = new DataTable();
            new NpgsqlDataAdapter(createCommand(sql, values)).Fill(table);
            return table;
        }

        public static ArrayList select(String sql, Hashtable values)
        {
            ArrayList rows = new ArrayList();
            DataTable table = selectTable(sql, values);
            foreach (DataRow dr in table.Rows)
            {
                Hashtable row = new Hashtable();
                foreach (DataColumn col in table.Columns)
                {
                    row[col.ColumnName] = dr[col];
                }
                rows.Add(row);
            }
            return rows;
        }

        public static void execute(String sql, Hashtable values)
        {
            createCommand(sql, values).ExecuteNonQuery();
        }

        public static void beginTran()
        {
            tran = getConnection().BeginTransaction();
        }

        public static void commitTran()
        {
            // Throws if no transaction was begun. Clearing it lets later commands run outside a
            // transaction.
            tran.Commit();
            tran = null;
        }

        public static void rollbackTran()
        {
            tran.Rollback();
            tran = null;
        }

        public static String getDbString(Object value)
        {
            // Trims the text; null and DBNull give "".
            return getDbStringNoTrim(value).Trim();
        }

        public static String getDbStringNoTrim(Object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }
    }
}
