using Alvetro.Common.DTM.Points.DAL;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Alvetro.Postgres
{
    /// <summary>
    /// Query helpers of the PostgreSQL stores; each call opens its own connection from the
    /// connection string (Npgsql pools them). The Try forms report a failed query as false.
    /// </summary>
    public static class PostgresUtils
    {
        private static string ServerConnectionString(string host, string login, string password)
        {
            return "Host=" + host + ";Username=" + login + ";Password=" + password + ";Database=postgres";
        }

        private static string QuoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Creates the database when it does not exist; an existing one is kept with what it holds
        /// (test: as PostgresPointDBV2 passes it, the database has to exist).
        /// </summary>
        public static void CreateDatabase(string host, string login, string password, string dbName, bool test)
        {
            using (var conn = new NpgsqlConnection(ServerConnectionString(host, login, password)))
            {
                conn.Open();
                var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname=@name", conn);
                exists.Parameters.Add("@name", NpgsqlDbType.Text).Value = dbName;
                if (exists.ExecuteScalar() == null)
                {
                    new NpgsqlCommand("CREATE DATABASE " + QuoteIdentifier(dbName), conn).ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Name and size of every database on the server, one row each.
        /// </summary>
        public static List<List<string>> getAllDatabases(string host, string login, string password)
        {
            var rows = new List<List<string>>();
            using (var conn = new NpgsqlConnection(ServerConnectionString(host, login, password)))
            {
                conn.Open();
                var cmd = new NpgsqlCommand("SELECT datname, pg_size_pretty(pg_database_size(datname)) FROM pg_database WHERE NOT datistemplate ORDER BY datname", conn);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(new List<string> { reader.GetString(0), reader.GetString(1) });
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The command of a query, with the values it takes as parameters (@name in the SQL).
        /// </summary>
        private static NpgsqlCommand Command(string query, NpgsqlConnection conn, NpgsqlParameter[] parameters)
        {
            var cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddRange(parameters);
            return cmd;
        }

        public static bool ExecuteQuery(string query, string connectionString, params NpgsqlParameter[] parameters)
        {
            try
            {
                using (var conn = new NpgsqlConnection(connectionString))
                {
                    conn.Open();
                    Command(query, conn, parameters).ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The first column of the first row, or null when no row (or a NULL) comes back.
        /// </summary>
        private static object GetFirstValue(string query, string connectionString, NpgsqlParameter[] parameters)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                var value = Command(query, conn, parameters).ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        public static string GetFirstRowStringFromQuery(string query, string connectionString, params NpgsqlParameter[] parameters)
        {
            return Convert.ToString(GetFirstValue(query, connectionString, parameters), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// False, with value 0, when no row or a NULL comes back.
        /// </summary>
        public static bool GetFirstRowInt32FromQuery(string query, out int value, string connectionString, params NpgsqlParameter[] parameters)
        {
            var res = GetFirstValue(query, connectionString, parameters);
            value = res == null ? 0 : Convert.ToInt32(res, CultureInfo.InvariantCulture);
            return res != null;
        }

        public static bool GetFirstRowBoolFromQuery(string query, out bool value, string connectionString, params NpgsqlParameter[] parameters)
        {
            var res = GetFirstValue(query, connectionString, parameters);
            value = res != null && Convert.ToBoolean(res, CultureInfo.InvariantCulture);
            return res != null;
        }

        public static bool TryGetFirstRowStringFromQuery(string query, out string value, string connectionString, params NpgsqlParameter[] parameters)
        {
            try
            {
                value = GetFirstRowStringFromQuery(query, connectionString, parameters);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        public static bool TryGetFirstRowInt32FromQuery(string query, out int value, string connectionString, params NpgsqlParameter[] parameters)
        {
            try
            {
                // True when the query ran, whether or not a row came back (value is then 0).
                GetFirstRowInt32FromQuery(query, out value, connectionString, parameters);
                return true;
            }
            catch (Exception)
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads (blob id, file id) rows into a blob list.
        /// </summary>
        public static BlobList readBlockCollection(string sql, string connectionString, params NpgsqlParameter[] parameters)
        {
            var l = new BlobList();
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                using (var reader = Command(sql, conn, parameters).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        l.Add(reader.GetInt32(0), reader.GetInt32(1));
                    }
                }
            }
            return l;
        }
    }
}
