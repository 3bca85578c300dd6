/*
 * Keeps connection settings and a live OleDb connection in MSAccessEngine, and MSAccessAccess uses
 * them to open that connection, check users against tuser, track their sessions in sys_session,
 * and hand out helper objects bound to itself. connect must succeed before any other Access method
 * is called, because each of them uses pEngine.connection. Failures come back as false. The caught
 * exception is kept in LastException, or null is stored there when the failure is a logical one.
 * logIn creates the Session that logOut and ping both require.
 */
using System;
using System.Text;
using System.Data.OleDb;
using talnoza.Data.DataAccess;
using System.Data.Odbc;
using System.Security.Cryptography;
using System.Data;

namespace talnoza.Data.MSAccessAdapter
{
    public class MSAccessEngine : Engine
    {
        private const string engineName = "MSAccess";
        private string puserName;
        private string pPWD;
        /// <summary>
        /// When set, each command built by commandFactory joins this transaction.
        /// </summary>
        internal OleDbTransaction pcurrentTrans = null;
        internal System.Data.OleDb.OleDbConnection connection;
        internal OleDbConnection ADONetConnection
        {
            get { return connection; }
        }
        internal OleDbCommand commandFactory()
        {
            return commandFactory("");
        }
        /// <summary>
        /// Reads connection at call time, so a command built before setDB swaps the connection
        /// keeps the earlier object.
        /// </summary>
        internal OleDbCommand commandFactory(string sql)
        {
            OleDbCommand cmd = new OleDbCommand();
            if (pcurrentTrans != null)
            { cmd.Transaction = pcurrentTrans; }
            cmd.Connection = connection;
            cmd.CommandText = sql;
            return cmd;
        }
        /// <summary>
        /// Not read by connect or setDB when they build the connection string.
        /// </summary>
        private string pHost = "localhost";
        private string pStringParameters = "";
        private string pProvider = "";
        private string pDataSource = "";
        /// <summary>
        /// Passes the fixed engine name "MSAccess" together with the schema XML and version to the
        /// base initializer.
        /// </summary>
        public MSAccessEngine(string XMLSQLData, int SchemaVersion)
        {
            initEngine(engineName, XMLSQLData, SchemaVersion);
        }
        public string Host
        {
            get { return pHost; }
            set { pHost = value; }
        }
        public string userName
        {
            get { return puserName; }
            set { puserName = value; }
        }
        public string PWD
        {
            get { return pPWD; }
            set { pPWD = value; }
        }
        public string Provider
        {
            get { return pProvider; }
            set { pProvider = value; }
        }
        public string DataSource
        {
            get { return pDataSource; }
            set { pDataSource = value; }
        }
        public string StringParameters
        {
            get { return pStringParameters; }
            set { pStringParameters = value; }
        }
    }
    public class MSAccessAccess : talnoza.Data.DataAccess.Access
    {
        public MSAccessEngine DBEngine
        {
            get { return pEngine; }
        }
        public AccessException LastException
        {
            get { return pLastException; }
        }
        private MSAccessEngine pEngine = null;
        private talnoza.Data.DataAccess.AccessException pLastException = null;
        private Session pSession = null;


        public MSAccessAccess()
        {
            pLastException = new AccessException();
        }
        public Session Session
        {
            get { return pSession; }
        }
        /// <summary>
        /// The cast throws InvalidCastException for any other engine type instead of returning
        /// false. Any previous session is forgotten and a new connection object replaces the old
        /// one.
        /// </summary>
        public bool connect(object engine)
        {
            pSession = null;
            pEngine = (MSAccessEngine)engine;
            pEngine.connection = new OleDbConnection();
            OleDbConnectionStringBuilder cstrBuild;
            // Null or empty StringParameters start an empty builder. Otherwise its keywords are
            // parsed first, and Provider and DataSource are assigned afterwards, so they override
            // keys of the same name.
            if (pEngine.StringParameters == "" || pEngine.StringParameters == null)
            {
                cstrBuild = new OleDbConnectionStringBuilder();
            }
            else
            {
                cstrBuild = new OleDbConnectionStringBuilder(pEngine.StringParameters);
            }
            cstrBuild.Provider = pEngine.Provider;
            cstrBuild.DataSource = pEngine.DataSource;
            pEngine.connection.ConnectionString = cstrBuild.ConnectionString;
            try
            {
                // Only Open is guarded here. A malformed StringParameters throws from the builder
                // above instead.
                pEngine.connection.Open();
            }
            catch (Exception ex)
            {
                pLastException.Exception = ex;
                return false;
            }
            return true;
        }
        public bool disconnect()
        {
            // The local session is dropped even if Close fails.
            pSession = null;
            try
            {
                pEngine.connection.Close();
            }
            catch (Exception ex)
            {
                pLastException.Exception = ex;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Looks up the user, marks the user's open sessions deleted, inserts a new session row and
        /// reads it back. Each step that fails returns false and leaves pSession null.
        /// </summary>
        public bool logIn(string userid, string password, string ip)
        {

            int ikey = 0;
            OleDbCommand cmd = new OleDbCommand();
            // A Guid string has 36 characters. Removing its four hyphens leaves 32 lowercase hex
            // digits, so Substring keeps all of them.
            string token = Guid.NewGuid().ToString().Replace("-", "").ToLower().Substring(0, 32);
            pSession = null;

            // Both sides are lowercased, so the userid match and the hex comparison ignore case.
            OleDbDataReader recordSet = this.getReader("SELECT sys_pk FROM tuser WHERE LOWER(userid)=? AND LOWER(pwdmd5)=?;",
                        userid.ToLower(), hashMD5(password).ToLower());
            // A null reader means the query threw, and getReader has already stored the exception.
            if (recordSet == null)
            {
                return false;
            }
            if (!recordSet.HasRows)
            {
                recordSet.Close();
                return false;
            }

            // If several rows match, only the first one's key is used.
            recordSet.Read();
            ikey = recordSet.GetInt32(0);
            recordSet.Close();

            cmd.Connection = pEngine.connection;
            // Closes every still-open session of this user, so after login only the new row has a
            // null sys_deleted.
            cmd.CommandText = "UPDATE sys_session SET sys_deleted=1 WHERE iuser=" + ikey.ToString() + " AND (sys_deleted) IS NULL;";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                pLastException.Exception = ex;
                return false;
            }
            cmd.CommandText = "INSERT INTO sys_session (sys_guid,sys_dtcreated,sys_timestamp,sys_recver,iuser,clientinfo) \r\n"
                                + "                                VALUES('" + token + "',NOW(),NOW(),0," + ikey.ToString() + ",?);";
            // OleDb binds ? placeholders by position and ignores the name, so ip fills the only
            // placeholder, the one for clientinfo.
            cmd.Parameters.AddWithValue("?", ip);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                pLastException.Exception = ex;
                return false;
            }
            // Cleared because the next statement has no placeholder.
            cmd.Parameters.Clear();
            cmd.CommandText = "SELECT * FROM sys_session where sys_guid='" + token + "';";
            try
            {
                cmd.ExecuteNonQuery();
                // ExecuteScalar yields the first column of the first row. A missing row, or a
                // value below 1, counts as failure with a null exception; otherwise, for example,
                // 42 becomes TokenKey.
                object o = cmd.ExecuteScalar();
                if (o == null)
                {
                    pLastException.Exception = null;
                    return false;
                } 
                if(Convert.ToInt32(o)<1)
                {
                    pLastException.Exception = null;
                    return false;
                }
                pSession = new Session();
                // LastPing starts equal to the login time, until ping succeeds.
                pSession.Close = false;
                pSession.LogIn = DateTime.Now;
                pSession.Token = token;
                pSession.TokenKey = Convert.ToInt32(o);
                pSession.LastPing = pSession.LogIn;
                return true;
            }
            catch (Exception ex)
            {
                pLastException.Exception = ex;
                return false;
            }
        }
        /// <summary>
        /// For a non-ASCII password the bytes depend on Encoding.Default. The 16-byte digest prints
        /// as "9A-0B-…", and removing the hyphens gives 32 lowercase hex characters, the form
        /// compared with pwdmd5.
        /// </summary>
        private string hashMD5(string v)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] byteArrayToEncrypt = System.Text.Encoding.Default.GetBytes(v);
            byte[] result = md5.ComputeHash(byteArrayToEncrypt);
            return BitConverter.ToString(result).Replace("-", "").ToLower();
        }
        /// <summary>
        /// Adds values in order, one for each ? in sql. The caller owns the returned reader and
        /// must Close it so the connection can run further commands.
        /// </summary>
        private OleDbDataReader getReader(string sql, params object[] values)
        {
            OleDbDataReader recordSet;
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = pEngine.connection;
            cmd.CommandText = sql;
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value);
            }
            try
            {
                recordSet = cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                pLastException.Exception = ex;
                return null;
            }
            return recordSet;

        }
        /// <summary>
        /// Marks the current session row deleted. pSession is cleared before the update runs, so
        /// the local session is gone even when the update throws or matches nothing.
        /// </summary>
        public bool logOut()
        {
            if (pSession == null)
            {
                pLastException.Exception = null;
                return false;
            }

            {
                string sql = "UPDATE sys_session SET sys_deleted=1 WHERE sys_guid='" + pSession.Token + "' AND (sys_deleted) IS NULL;";
                OleDbCommand ado = new OleDbCommand(sql, pEngine.connection);
                pSession = null;
                try
                {
                    // Zero affected rows means the row was already deleted, for example by a later
                    // logIn, and is reported as false with a null exception.
                    if (ado.ExecuteNonQuery() < 1)
                    {
                        pLastException.Exception = null;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    pLastException.Exception = ex;
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// Refreshes sys_timestamp on the session's row while it is still open.
        /// </summary>
        public bool ping()
        {
            if (pSession == null)
            {
                pLastException.Exception = null;
                return false;
            }

            {
                string sql = "UPDATE sys_session SET sys_timestamp=NOW() WHERE sys_guid='" + pSession.Token + "' AND (sys_deleted) IS NULL;";
                OleDbCommand ado = new OleDbCommand(sql, pEngine.connection);
                try
                {
                    if (ado.ExecuteNonQuery() < 1)
                    {
                        pLastException.Exception = null;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    pLastException.Exception = ex;
                    return false;
                }
            }
            // Updated only after the database confirms that a row changed.
            pSession.LastPing = DateTime.Now;
            return true;
        }
        /// <summary>
        /// Closes the connection and reopens it from the engine's current Provider, DataSource and
        /// StringParameters, so changes made to them after connect take effect. The session is left
        /// untouched. The error is stored through LastException, which returns the same object as
        /// pLastException.
        /// </summary>
        public bool setDB(string name)
        {
            try
            {
                pEngine.connection.Close();
                pEngine.connection = new OleDbConnection(new OleDbConnectionStringBuilder(pEngine.StringParameters ?? "") { Provider = pEngine.Provider, DataSource = pEngine.DataSource }.ConnectionString);
                pEngine.connection.Open();
            }
            catch (Exception ex)
            {
                LastException.Exception = ex;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Each call returns a new instance tied to this access object. Callers cast the result
        /// from object.
        /// </summary>
        public object getDataDefinition()
        {
            MSAccessDefinition dd = new MSAccessDefinition();
            dd.ThisAccess = this;
            return dd;
        }
        public object getDataManipulation()
        {
            MSAccessManipulation dm = new MSAccessManipulation();
            dm.ThisAccess = this;
            return dm;
        }
        public object getDataQuery()
        {
            MSAccessQuery dq = new MSAccessQuery();
            dq.ThisAccess = this;
            return dq;
        }

    }
}
