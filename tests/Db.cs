/*
 * Gives the tests their MySQL server settings, new unique database names, connection strings for
 * both the MySQL client and ADODB, one-shot SQL execution, and reflection access to the private
 * fields of forms.
 */
using System;
using System.IO;

namespace tests
{
    /// <summary>The database settings the tests read, as test.sh sets them up.</summary>
    static class Db
    {
        /// <summary>
        /// Each setting falls back to a local default when its environment variable is unset.
        /// </summary>
        public static string Host = Environment.GetEnvironmentVariable("ENTERPRISE_DB_HOST") ?? "localhost";
        public static string User = Environment.GetEnvironmentVariable("ENTERPRISE_DB_USER") ?? "enterprise";
        public static string Pwd = Environment.GetEnvironmentVariable("ENTERPRISE_DB_PWD") ?? "enterprise";

        public static string NewName(string prefix)
        {
            // The N format gives 32 hex digits without hyphens and the first 12 are kept, so
            // NewName("erp_t_") yields an 18-character name.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static string ConnectionString(string database)
        {
            // An empty database argument connects without a default database, which is how
            // CreateErp and Drop use it.
            return "Server=" + Host + ";User Id=" + User + ";Password=" + Pwd + ";SslMode=None;CharSet=utf8mb4;Database=" + database;
        }

        /// <summary>A new database loaded with the ERP's sample data (stubs/ERP/erp-db.sql).</summary>
        public static string CreateErp()
        {
            string name = NewName("erp_t_");
            using (var cnn = new MySql.Data.MySqlClient.MySqlConnection(ConnectionString("")))
            {
                cnn.Open();
                // One command creates the database, switches to it and runs the whole script text,
                // so every statement of the script lands in the new database.
                new MySql.Data.MySqlClient.MySqlCommand("CREATE DATABASE " + name + " CHARACTER SET utf8mb4; USE " + name + ";"
                    + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "erp-db.sql")), cnn).ExecuteNonQuery();
            }
            return name;
        }

        public static void Drop(string database)
        {
            Scalar("", "DROP DATABASE " + database);
        }

        /// <summary>
        /// Opens a connection per call; ExecuteScalar returns the first column of the first row, or
        /// null when the SQL yields no rows, so callers also use it for INSERT and DROP.
        /// </summary>
        public static object Scalar(string database, string sql)
        {
            using (var cnn = new MySql.Data.MySqlClient.MySqlConnection(ConnectionString(database)))
            {
                cnn.Open();
                return new MySql.Data.MySqlClient.MySqlCommand(sql, cnn).ExecuteScalar();
            }
        }

        public static ADODB.Connection Ado(string database)
        {
            ADODB.Connection cnn = new ADODB.Connection();
            cnn.ConnectionString = ConnectionString(database);
            cnn.Open();
            return cnn;
        }

        /// <summary>A private field of a form, as the form's own code reaches it.</summary>
        public static T Field<T>(object o, string name)
        {
            // Type.GetField does not return private fields declared on a base class, so the loop
            // climbs the hierarchy.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }
    }
}
