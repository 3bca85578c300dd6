/*
 * Declares the contracts of the data layer. Engine builds a per-engine SQLDictionary from an XML
 * list of commands. The Access, Definition, Manipulation and Query interfaces cover connecting,
 * schema changes, saving and loading entities, and running commands. Parameters carries named
 * values to the Query methods, and AccessException holds an error for callers to inspect. Until a
 * subclass calls initEngine, SQLdictionary is empty and returns null for every id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace talnoza.Data.DataAccess
{
    /// <summary>
    /// Base of every database engine. The SQL commands that Query runs by id come from an XML
    /// text given to initEngine:
    /// &lt;commands&gt;&lt;command id="clientes" engine="MY_SQL"&gt;SELECT ...&lt;/command&gt;&lt;/commands&gt;
    /// A command without engine serves every engine; one naming this engine takes its place.
    /// </summary>
    public abstract class Engine
    {
        /// <summary>
        /// Starts as an empty dictionary, so SQLdictionary is never null, even before initEngine
        /// runs.
        /// </summary>
        private SQLDictionary pSQLdictionary = new SQLDictionary();

        public SQLDictionary SQLdictionary
        {
            get { return pSQLdictionary; }
        }

        /// <summary>
        /// Rebuilds the dictionary from scratch, so a second call discards every command of the
        /// first. Engine names match exactly and case-sensitively. An engine-specific command wins
        /// whatever its position: a generic one is stored only if the id is absent, while a
        /// specific one always overwrites. Example: generic "a" then MY_SQL "a" ends with the
        /// MY_SQL text, and MY_SQL "a" then generic "a" keeps the MY_SQL text too.
        /// </summary>
        protected void initEngine(string engineName, string XMLSQLData, int SchemaVersion)
        {
            pSQLdictionary = new SQLDictionary();
            // Null, empty or whitespace-only XML leaves the new, empty dictionary. Malformed XML
            // makes LoadXml throw XmlException, and by then the old dictionary has already been
            // replaced.
            if (XMLSQLData == null || XMLSQLData.Trim() == "")
                return;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XMLSQLData);
            // GetElementsByTagName finds command elements at any depth, not only under the root.
            // GetAttribute returns an empty string for a missing attribute, so a command without
            // engine counts as generic.
            foreach (XmlElement cmd in doc.GetElementsByTagName("command"))
            {
                string engine = cmd.GetAttribute("engine");
                if (engine == "")
                {
                    // Leaves in place any engine-specific text already stored for this id.
                    // Commands naming other engines fall through both branches and are ignored.
                    if (!pSQLdictionary.commands.ContainsKey(cmd.GetAttribute("id")))
                        pSQLdictionary.commands[cmd.GetAttribute("id")] = cmd.InnerText;
                }
                else if (engine == engineName)
                    pSQLdictionary.commands[cmd.GetAttribute("id")] = cmd.InnerText;
            }
        }
    }

    /// <summary>
    /// The SQL text of each command id for one engine; null for an id it does not hold.
    /// </summary>
    public class SQLDictionary
    {
        /// <summary>
        /// Internal so that Engine can fill it. Keys use the default case-sensitive comparer, so
        /// ids must match exactly.
        /// </summary>
        internal Dictionary<string, string> commands = new Dictionary<string, string>();

        public string this[string id]
        {
            get
            {
                string sql;
                // Checking for null first avoids the ArgumentNullException that TryGetValue throws
                // on a null key, so a null id returns null like an unknown one.
                if (id != null && commands.TryGetValue(id, out sql))
                    return sql;
                return null;
            }
        }
    }

    /// <summary>
    /// Not an Exception type itself, so it is returned and inspected rather than thrown.
    /// </summary>
    public class AccessException
    {
        private Exception pException = null;

        /// <summary>
        /// The last error caught, or null when the operation failed without one.
        /// </summary>
        public Exception Exception
        {
            get { return pException; }
            set { pException = value; }
        }
    }

    public class Session
    {
        public bool Close;
        public DateTime LogIn;
        public string Token;
        public int TokenKey;
        public DateTime LastPing;
    }

    /// <summary>
    /// Named values for a command: a string replaces @{name} in the SQL text, or binds @name.
    /// </summary>
    public class Parameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// A list rather than a dictionary: names keep their insertion order and the same name can
        /// be added twice, because add checks neither name nor value.
        /// </summary>
        private List<KeyValuePair<string, object>> pList = new List<KeyValuePair<string, object>>();

        public int count
        {
            get { return pList.Count; }
        }

        public void add(string name, object value)
        {
            pList.Add(new KeyValuePair<string, object>(name, value));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return pList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return pList.GetEnumerator();
        }
    }

    public interface Access
    {
        AccessException LastException { get; }
        Session Session { get; }
        /// <summary>
        /// Both the engine argument and the results of the three get methods are typed object.
        /// </summary>
        bool connect(object engine);
        bool disconnect();
        bool logIn(string userid, string password, string ip);
        bool logOut();
        bool ping();
        bool setDB(string name);
        object getDataDefinition();
        object getDataManipulation();
        object getDataQuery();
    }

    public interface Definition
    {
        bool createDatabase(string name);
        bool createDatabase(string name, bool createTUser, bool createTSysCatalog, bool createTSysSession, bool createTSysLockinfo);
        bool create_sys_session();
        bool create_sys_catalog();
        bool create_sys_lockinfo();
        bool create_sys_tuser();
        bool update_table(string name);
        bool createTable(string name);
        bool addFields(string table, List<object> fields);
        bool dropField(string table, string field);
        bool addIndex(string table, string idxname, string fields, bool unique);
        bool dropIndex(string table, string idxname);
        bool dropTable(string table);
        bool dropDatabase(string name);
    }

    public interface Manipulation
    {
        bool load(DataModel.Entity entidad);
        bool load(DataModel.Entity entidad, int sys_pk);
        bool load(DataModel.Entity entidad, int sys_pk, DataModel.loadLevel LoadLevel);
        bool load(DataModel.Entity entidad, string guid_or_expr);
        bool load(DataModel.Entity entidad, string guid_or_expr, DataModel.loadLevel LoadLevel);
        bool load(DataModel.Entity entidad, object reader);
        bool load(DataModel.Childs col);
        bool load(DataModel.Childs col, DataModel.loadLevel LoadLevel);
        bool save(DataModel.Entity entidad);
        bool save(DataModel.Entity entidad, int lockid);
        bool save(DataModel.Entity entidad, bool Recursive);
        bool save(DataModel.Entity entidad, int lockid, bool Recursive);
        bool save(DataModel.Childs col);
        bool save(DataModel.Childs col, bool Recursive);
        bool delete(string tablename, int sys_pk);
        bool remove(string tablename, int sys_pk);
        bool checkLock(int lockid, string table);
        bool TransactionInProgress();
        bool begin();
        bool commit();
        bool rollback();
        /// <summary>
        /// Returns an int, which is the type that freeEntity, checkLock and the lockid overloads of
        /// save accept.
        /// </summary>
        int lockEntity(string tablename, int sys_pk);
        bool freeEntity(int lockID);
    }

    public interface Query
    {
        int CommandTimeout { get; set; }
        object scalar(string idcmd, Parameters pars);
        object rowset(string idcmd, Parameters pars);
        object dataset(string idcmd, Parameters pars);
        object datatable(string idcmd, Parameters pars);
        int execute(string idcmd, Parameters pcol);
    }
}
