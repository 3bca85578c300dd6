/*
 * Runs SQL commands looked up by id against MySQL and returns results in several shapes: a single
 * value, an open reader, a filled DataSet, its first table, or an affected-row count. Every public
 * method goes through preparecommand. It takes the SQL text from the engine's SQL dictionary,
 * builds the command through the engine's factory, applies CommandTimeout and binds each parameter
 * by its runtime type. Errors are not thrown to callers. They are stored in
 * ThisAccess.LastException, and the method returns null, or -1 for execute. ThisAccess must be set
 * before any call.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnoza.Data.DataAccess;
using talnoza.Data.MySqlAdapter;
namespace talnoza.Data.MySqlAdapter
{
    public class MySqlQuery : Query
    {
        /// <summary>
        /// Supplies the SQL dictionary, the command factory and the LastException slot, so every
        /// method dereferences it.
        /// </summary>
        internal MySqlAccess ThisAccess;
        /// <summary>
        /// Copied onto each command before it runs; left at 0, which ADO.NET commands treat as no
        /// time limit.
        /// </summary>
        int pCommandTimeout = 0;
        public int CommandTimeout { get { return pCommandTimeout; } set { pCommandTimeout = value; } }

        public Object scalar(string idcmd,Parameters pars)
        {
            MySqlCommand dc = preparecommand(idcmd, pars);
            // A null command means the id had no SQL text; preparecommand has already cleared
            // LastException.
            if (dc == null) return null;
            try
            {
                return dc.ExecuteScalar();
            }
            catch (Exception gex)
            {
                ThisAccess.LastException.Exception = gex;
                return null;
            }
        }
        public Object rowset(string idcmd,Parameters pars)
        {
            MySqlCommand dc = preparecommand(idcmd, pars);
            if (dc == null) return null;            
            try
            {
                // The reader is returned open, so the caller owns it and must close it to release
                // the connection.
                return dc.ExecuteReader();
            }
            catch (Exception gex)
            {
                ThisAccess.LastException.Exception = gex;
                return null;
            }
        }
        public Object dataset(string idcmd,Parameters pars)
        {
            MySqlCommand dc = preparecommand(idcmd,pars);
            if (dc == null) return null;
            try
            {
                MySqlDataAdapter ada = new MySqlDataAdapter(dc);
                DataSet ds = new DataSet();
                // Fill adds one table to the DataSet for each result set the command produces.
                ada.Fill(ds);
                ada = null;
                dc = null;
                return ds;
            }
            catch (Exception gex)
            {
                ThisAccess.LastException.Exception = gex;
                return null;
            }
        }
        public Object datatable(string idcmd, Parameters pars)
        {
            MySqlCommand dc = preparecommand(idcmd, pars);
            if (dc == null) return null;
            try
            {
                MySqlDataAdapter ada = new MySqlDataAdapter(dc);
                DataSet ds = new DataSet();
                ada.Fill(ds);
                ada = null;
                dc = null;
                // Only the first result set is returned; any later ones are dropped with the
                // DataSet.
                return ds.Tables[0];
            }
            catch (Exception gex)
            {
                ThisAccess.LastException.Exception = gex;
                return null;
            }
        }
        public int execute(string idcmd,Parameters pcol)
        {
            MySqlCommand dc = preparecommand(idcmd, pcol);
            if (dc == null) return -1; 
            try
            {
                // Returns the count of affected rows, so -1 doubles as the failure value for both
                // missing commands and errors.
                return dc.ExecuteNonQuery();
            }
            catch (Exception gex)
            {
                ThisAccess.LastException.Exception = gex;
                return -1;
            }
        }

        private MySqlCommand preparecommand(string idcmd, Parameters pcol)
        {
            string sqlcmd = ThisAccess.DBEngine.SQLdictionary[idcmd];
            // Clearing the stored exception marks a missing command, which lets callers tell it
            // apart from a database error that left an exception behind.
            if (sqlcmd == null)
            {
                ThisAccess.LastException.Exception = null;
                return null;
            }
            MySqlCommand dc = ThisAccess.DBEngine.commandFactory(sqlcmd);
            dc.CommandTimeout = CommandTimeout;
            if (pcol.count > 0)
            {
                foreach (KeyValuePair<string, object> p in pcol)
                { 
                    // Dispatches on the lowercased runtime type name. For example, an int value
                    // gives Int32, then int32. A null value gives the empty string and falls to
                    // default.
                    switch (p.Value == null ? "" : p.Value.GetType().Name.ToLower())
                    {
                        case "string":
                            // A @{key} placeholder is replaced inside the SQL text by the escaped
                            // string. Otherwise the string is bound as @key with a VarChar size
                            // equal to its length, so "abc" gets size 3.
                            if (dc.CommandText.Contains("@{" + p.Key + "}"))
                            {
                                string valuestr = MySqlHelper.EscapeString(p.Value.ToString());
                                dc.CommandText = dc.CommandText.Replace("@{" + p.Key + "}", valuestr);
                            }
                            else dc.Parameters.Add("@" + p.Key, MySqlDbType.VarChar, p.Value.ToString().Length).Value = p.Value;
                            break;
                        case "short":
                        case "int16":
                            dc.Parameters.Add(p.Key, MySqlDbType.Int16).Value = p.Value;
                            break;
                        case "int":
                        case "int32":
                            dc.Parameters.Add(p.Key, MySqlDbType.Int32).Value = p.Value;
                            break;
                        case "long":
                        case "int64":
                            dc.Parameters.Add(p.Key, MySqlDbType.Int64).Value = p.Value;
                            break;
                        case "byte":
                        case "byte[]":
                            // A byte[] value is bound as VarBinary sized to the array length, and
                            // a single byte as UByte.
                            if (p.Value.GetType().IsArray)
                            {
                                dc.Parameters.Add(p.Key, MySqlDbType.VarBinary, ((byte[])p.Value).Length).Value = p.Value;
                            }
                            else dc.Parameters.Add(p.Key, MySqlDbType.UByte).Value = p.Value;
                            break;
                        case "bool":
                        case "boolean":
                            dc.Parameters.Add(p.Key, MySqlDbType.Bit).Value = p.Value;
                            break;

                        case "datetime":
                            dc.Parameters.Add(p.Key, MySqlDbType.Datetime).Value = p.Value;
                            break;
                        case "decimal":
                            dc.Parameters.Add(p.Key, MySqlDbType.Decimal).Value = p.Value;
                            break;
                        case "float":
                        case "single":
                            dc.Parameters.Add(p.Key, MySqlDbType.Float).Value = p.Value;
                            break;
                        case "double":
                            dc.Parameters.Add(p.Key, MySqlDbType.Double).Value = p.Value;
                            break;
                        default:
                            // Null becomes DBNull.Value. Types with no case, such as Guid, are
                            // bound through AddWithValue, which leaves the type to the connector.
                            dc.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                            break;
                    }
                }
            }
            return dc;
        }
    }
}
