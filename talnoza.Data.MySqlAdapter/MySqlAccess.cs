/*
 * Opens a MySQL connection from the settings held in a MySqlEngine, then keeps one login session
 * on it by writing rows to the sys_session table. Calls must run in order: connect first, then
 * logIn, after which ping and logOut act on the token that logIn stored. connect, disconnect and
 * logIn each clear the current session before doing their work. Every public method reports
 * failure by returning false and leaving the caught exception, or null when there is none, in the
 * shared AccessException. The three factory methods hand out definition, manipulation and query
 * objects that point back to this instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using talnoza.Data.DataAccess;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;


namespace talnoza.Data.MySqlAdapter
{
    public class MySqlAccess:Access
    {
        /// <summary>
        /// Set only by connect; every other method reads its connection, so connect must be called
        /// first.
        /// </summary>
        private MySqlEngine pEngine = null;
        
        public MySqlEngine DBEngine
        {
            get
            {
                return pEngine;
            }
        }


        
        /// <summary>
        /// Created once in the constructor and reused; each failure overwrites its Exception, and a
        /// later successful call does not clear it, so it describes only the most recent failure.
        /// </summary>
        private AccessException pLastException = null;
        public AccessException LastException
        {
            get
            {
                return pLastException;
            }
        }

        /// <summary>
        /// Null until logIn succeeds; connect, disconnect, logIn and logOut reset it to null.
        /// </summary>
        private Session pSession=null;

        public MySqlAccess()
        {
            pLastException = new AccessException();
        }

        public Session Session
        {
            get
            {
                return pSession;
            }
        }

        /// <summary>
        /// The engine arrives as object and is cast to MySqlEngine, so any other type throws
        /// InvalidCastException before anything is opened. A fresh MySqlConnection replaces any
        /// earlier one on the engine.
        /// </summary>
        public bool connect(object engine)
        {
            pSession = null;
            pEngine = (MySqlEngine)engine;

            pEngine.connection = new MySqlConnection();

            MySqlConnectionStringBuilder myStrBld;
            
            // When StringParameters is empty or null the builder starts blank; otherwise it parses
            // them first, so the user, password and server set next override any same keys in
            // them.
            if(pEngine.StringParameters=="" || pEngine.StringParameters==null)
                myStrBld = new MySqlConnectionStringBuilder();
            else
                myStrBld = new MySqlConnectionStringBuilder(pEngine.StringParameters);

            myStrBld.UserID = pEngine.userName;
            myStrBld.Password = pEngine.PWD;
            myStrBld.Server = pEngine.Host;

            pEngine.connection.ConnectionString = myStrBld.ConnectionString;

            // Open failures are stored in LastException and reported as false rather than thrown.
            try
            {
                pEngine.connection.Open();
            }
            catch (Exception exc)
            {
                pLastException.Exception = exc;
                return false;
            }

            return true;
        }

        public bool disconnect()
        {
            pSession = null;
            try
            {
                pEngine.connection.Close();
            }
            catch (Exception exc)
            {
                pLastException.Exception = exc;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Performs Log In process
        /// </summary>
        /// <param name="userid">UserID</param>
        /// <param name="password">PassWord</param>
        /// <returns></returns>
        public bool logIn(string userid, string password, string ip)
        {
            // The user id and the MD5 hex of the password are both matched case-insensitively by
            // lowering each side. Any open sessions of that user are then closed and a new one is
            // inserted.
            int ipk = 0;
            MySqlCommand oCmd = new MySqlCommand();

            // A GUID without dashes is exactly 32 hex digits, so Substring(0, 32) keeps the whole
            // value as the session token.
            String token = Guid.NewGuid().ToString().Replace("-", "").ToLower().Substring(0, 32);

            pSession = null;

            MySqlDataReader reader = getReader("SELECT sys_pk FROM tuser WHERE LOWER(userid)=@userid AND LOWER(pwdmd5)=@pwdmd5;",
                new MySqlParameter("@userid", userid.ToLower()),
                new MySqlParameter("@pwdmd5", hashMD5(password).ToLower()));
            // A null reader means the query threw and getReader already stored the exception; no
            // rows means an unknown user or a wrong password, and LastException is left unchanged.
            if (reader == null)
                return false;
            else if (!reader.HasRows)
            {
                reader.Close();
                return false;
            }

            // If several users match, only the first row's sys_pk is used.
            reader.Read();
            ipk = reader.GetInt32(0);

            reader.Close();

            oCmd.Connection = pEngine.connection;

            // Marks every still-open session row of this user as deleted, so earlier sessions end
            // before the new one is added.
            oCmd.CommandText = "UPDATE sys_session SET sys_deleted=1 WHERE iuser=" + ipk + " AND (sys_deleted) IS NULL;";
            try
            {
                oCmd.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                pLastException.Exception = e;
                return false;
            }
            // The caller's IP goes in through the clientinfo parameter; the new row's own id, read
            // back through LastInsertedId, becomes TokenKey.
            oCmd.CommandText = @"INSERT INTO sys_session (sys_guid,sys_dtcreated,sys_timestamp,sys_recver,iuser,clientinfo) 
                                VALUES('" + token + "',NOW(),NOW(),0," + ipk + ",@clientinfo);";
            oCmd.Parameters.AddWithValue("@clientinfo", ip);
            try
            {
                oCmd.ExecuteNonQuery();
                object o = oCmd.LastInsertedId;
                // A missing or non-positive id counts as a failed insert, with LastException set
                // to null.
                if (o == null)
                {
                    pLastException.Exception = null;
                    return false;
                }
                else if (Convert.ToInt32(o) < 1)
                {
                    pLastException.Exception = null;
                    return false;
                }
                
                
                // The session is built only after both statements succeed; LogIn and LastPing
                // share the same local timestamp.
                pSession = new Session();
                pSession.Close = false;
                pSession.LogIn = DateTime.Now;
                pSession.Token = token;
                pSession.TokenKey = Convert.ToInt32(o);
                pSession.LastPing = pSession.LogIn;

                return true;
            }
            catch (System.Exception e)
            {
                pLastException.Exception = e;
                return false;
            }

        }

        /// <summary>
        /// Returns the digest as 32 lowercase hex characters: BitConverter gives pairs like
        /// "A1-B2", and removing dashes and lowering gives "a1b2". Bytes come from
        /// Encoding.Default, so non-ASCII passwords hash according to the platform's default
        /// encoding.
        /// </summary>
        private string hashMD5(string v)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(v));

            return System.BitConverter.ToString(hash).Replace("-", "").ToLower();

        }

        

        /// <summary>
        /// Returns an open reader that the caller must close before running another command on the
        /// same connection. On failure it stores the exception and returns null.
        /// </summary>
        private MySqlDataReader getReader(string sql, params MySqlParameter[] parameters)
        {
            MySqlDataReader reader;
            MySqlCommand cmdCheck = new MySqlCommand();

            cmdCheck.Connection = pEngine.connection;
            cmdCheck.CommandText = sql;
            if (parameters != null)
                cmdCheck.Parameters.AddRange(parameters);
            try
            {
                reader = cmdCheck.ExecuteReader();

            }
            catch (Exception e)
            {
                pLastException.Exception = e;
                return null;
            }
            
            return reader;
        }

        /// <summary>
        /// The session is dropped locally before the update runs, so even a failed logout leaves no
        /// session. Zero affected rows, for example when the row was already ended, returns false
        /// with LastException null.
        /// </summary>
        public bool logOut()
        {
            if (pSession==null)
            {
                pLastException.Exception = null;
                return false;
            }
            
            MySqlCommand cmd=new MySqlCommand("UPDATE sys_session SET sys_deleted=1 WHERE sys_guid='"+pSession.Token+"' AND (sys_deleted) IS NULL;", pEngine.connection);
            pSession = null;
            try
            {
                if (cmd.ExecuteNonQuery() < 1)
                {
                    pLastException.Exception = null;
                    return false;
                }
            }
            catch (Exception e)
            {
                pLastException.Exception = e;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes sys_timestamp on the open session row; LastPing advances only when at least
        /// one row was updated.
        /// </summary>
        public bool ping()
        {
            if (pSession == null)
            {
                pLastException.Exception = null;
                return false;
            }

            MySqlCommand cmd = new MySqlCommand("UPDATE sys_session SET sys_timestamp=NOW() WHERE sys_guid='" + pSession.Token + "' AND (sys_deleted) IS NULL;", pEngine.connection);

            try
            {
                if (cmd.ExecuteNonQuery() < 1)
                {
                    pLastException.Exception = null;
                    return false;
                }
            }
            catch (Exception e)
            {
                pLastException.Exception = e;
                return false;
            }
            pSession.LastPing = DateTime.Now;

            return true;

        }

        /// <summary>
        /// Switches the default database of the open connection, with failures reported through
        /// LastException like the other methods.
        /// </summary>
        public bool setDB(string name)
        {
            try
            {
                pEngine.connection.ChangeDatabase(name);
            }
            catch (Exception exc)
            {
                this.LastException.Exception = exc;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each call returns a new object bound to this access instance; the return type is object,
        /// so callers must cast it.
        /// </summary>
        public object getDataDefinition()
        {
            MySqlDefinition ret = new MySqlDefinition();
            ret.ThisAccess = this;
            return ret;
        }

        public object getDataManipulation()
        {
            MySqlManipulation ret = new MySqlManipulation();
            ret.ThisAccess = this;
            return ret;
        }

        public object getDataQuery()
        {
            MySqlQuery ret = new MySqlQuery();
            ret.ThisAccess = this;
            return ret;
        }
                
    }

 }
