/*
 * Holds the connection settings and the live MySqlConnection that MySqlAccess builds and opens,
 * and makes commands bound to that connection. The constructor passes the fixed engine name,
 * together with the caller's schema data and version, to the base initEngine. commandFactory
 * attaches the current transaction when one is set, so the commands it makes run inside that
 * transaction.
 */
using System;
using MySql.Data.MySqlClient;

using talnoza.Data.DataAccess;


namespace talnoza.Data.MySqlAdapter
{
    public class MySqlEngine:Engine
    {
      const string engineName="MY_SQL";
      private string puserName;
      private string pPWD;
        
      /// <summary>
      /// MySQL specific String parameters
      /// </summary>
      private string pStringParameters = "";



        /// <summary>
        /// When not null, every command from commandFactory is enlisted in this transaction.
        /// </summary>
        internal MySqlTransaction pcurrentTrans;
        internal MySqlConnection ADONetConnection
        {
            get
            {
                return connection;
            }
        }

        /// <summary>
        /// Assigned and opened by MySqlAccess.connect and null before then, so commands made
        /// earlier carry a null connection.
        /// </summary>
        internal MySqlConnection connection;

        internal MySqlCommand commandFactory()
        {
            // Gives an empty command text that the caller fills in later.
            return commandFactory("");
        }

        internal MySqlCommand commandFactory(string sql)
        {
            MySqlCommand command = new MySqlCommand();

            if (pcurrentTrans != null)
                command.Transaction = pcurrentTrans;

            command.Connection = connection;
            command.CommandText = sql;

            return command;
        }

        /// <summary>
      /// Host name for connection
      /// </summary>
      private string pHost="localhost";

      public MySqlEngine(string XMLSQLData, int SchemaVersion)
      {
        initEngine(engineName, XMLSQLData, SchemaVersion);
      }

      /// <summary>
      /// Host name for connection
      /// </summary>
      public string Host
      {
        get
        {
          return pHost;
        }
        set
        {
          pHost=value;
        }
      }
      #region dummyDBDependency
        /// <summary>
        /// DataBase User name property
        /// </summary>
      public string userName
      {
        get { return puserName; }
        set { puserName = value; }
      }
        /// <summary>
        /// Data Base Password
        /// </summary>
      public string PWD
      {
        get { return pPWD; }
        set { pPWD = value; }
      }

        /// <summary>
        /// Extra connection-string text that is parsed before user, password and host are applied,
        /// so those three replace any same keys given here.
        /// </summary>
        public string StringParameters
        {
            get { return pStringParameters; }
            set { pStringParameters = value; }
        }
      #endregion
    }

}
