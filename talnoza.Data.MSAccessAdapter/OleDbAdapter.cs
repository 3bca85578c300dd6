/*
 * Builds and changes the schema of an Access database over OLE DB, and runs named SQL commands
 * against it. MSAccessDefinition creates the database file with ADOX, switches to it through
 * setDB, and then sends DDL through commands from the shared DBEngine factory. Its create methods
 * record each table or view they make as a row in sys_catalog. MSAccessQuery looks up SQL text by
 * key in the engine's SQL dictionary, binds the caller's parameters, and runs the command as a
 * scalar, reader, DataSet, DataTable or non-query. Both classes share one MSAccessAccess through
 * ThisAccess, and most failures return false, null or -1 after storing the caught exception in its
 * LastException.
 */
using System;
using System.Data;
using System.Data.OleDb;
using talnoza.Data.DataModel;
using talnoza.Data.DataAccess;

namespace talnoza.Data.MSAccessAdapter
{
    /// <summary>
    /// Schema operations for an Access database. Each public method returns true on success and
    /// false on failure, and on failure the exception is left in ThisAccess.LastException instead
    /// of being thrown.
    /// </summary>
    public class MSAccessDefinition : Definition
    {
        /// <summary>
        /// Supplies the command factory, connection settings and error slot. It must be assigned
        /// before any method is called, because every method dereferences it without a check.
        /// </summary>
        internal MSAccessAccess ThisAccess;

        /// <summary>
        /// Creates the database together with all four groups of system tables.
        /// </summary>
        public bool createDatabase(string name)
        {
            return createDatabase(name, true, true, true, true);
        }

        /// <summary>
        /// The ADOX catalog is created from the engine's Provider and DataSource, not from name;
        /// name is passed only to setDB afterwards. The order of the steps is required. sys_catalog
        /// comes first because every later create method registers its objects there. sys_lockinfo
        /// comes last because its foreign keys reference sys_catalog and sys_session. If
        /// createTSysCatalog is false, sys_catalog must already exist or the later registrations
        /// fail. The first failing step stops the sequence, so the steps before it stay applied.
        /// </summary>
        public bool createDatabase(string name, bool createTUser, bool createTSysCatalog, bool createTSysSession, bool createTSysLockinfo)
        {
            ADOX.Catalog cat = new ADOX.Catalog();
            try
            {
                cat.Create(new OleDbConnectionStringBuilder { Provider = ThisAccess.DBEngine.Provider, DataSource = ThisAccess.DBEngine.DataSource }.ConnectionString);
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            // Once the file exists, setDB points ThisAccess at the named database so the DDL that
            // follows runs inside it.
            if (!ThisAccess.setDB(name)) return false;

            if (createTSysCatalog)
               if (!create_sys_catalog()) return false;

            if (createTUser)
               if (!create_sys_tuser()) return false;

            if (createTSysSession)
               if (!create_sys_session()) return false;

            if (createTSysLockinfo)
               if (!create_sys_lockinfo()) return false;

            return true;
        }

        /// <summary>
        /// Creates the session table, which has the standard sys_* bookkeeping columns plus the
        /// user number and client info. It then registers the table in sys_catalog, so sys_catalog
        /// must already exist.
        /// </summary>
        public bool create_sys_session()
        {
            try
            {
                // sys_pk is an IDENTITY(1,1) primary key, and sys_lockinfo.sys_token later
                // references it.
                OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE sys_session(
	                                                    sys_pk int IDENTITY(1,1) NOT NULL CONSTRAINT idx_sys_session_pk PRIMARY KEY,
	                                                    sys_timestamp datetime NOT NULL,
	                                                    sys_guid varchar(32) NOT NULL UNIQUE,
	                                                    sys_dtcreated datetime NULL,
	                                                    sys_user varchar(5) NULL,
	                                                    sys_lastuser varchar(5) NULL,
	                                                    sys_exported bit NULL,
	                                                    sys_dtexported datetime NULL,
	                                                    sys_info varchar(32) NULL,
	                                                    sys_recver int NULL,
	                                                    sys_deleted bit NULL,
	                                                    sys_lock int NULL,
	                                                    iuser INT NOT NULL,
	                                                    clientinfo varchar(64) NOT NULL
	                                                    )");

                cmd.ExecuteNonQuery();
                if (!insertObjectName("sys_session", "TABLE", "")) return false;
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the catalog table that insertObjectName writes to. The table then registers
        /// itself, which works because its own row goes into the table just created.
        /// </summary>
        public bool create_sys_catalog()
        {
            try
            {
                // objectname is UNIQUE, so registering the same object name a second time fails
                // the insert, and the caller returns false.
                OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE sys_catalog(
	                                                    sys_pk int IDENTITY(1,1) NOT NULL CONSTRAINT idx_sys_catalog_pk PRIMARY KEY,
	                                                    sys_timestamp datetime NOT NULL,
	                                                    sys_guid varchar(32) NOT NULL UNIQUE,
	                                                    sys_dtcreated datetime NULL,
	                                                    sys_user varchar(5) NULL,
	                                                    sys_lastuser varchar(5) NULL,
	                                                    sys_exported bit NULL,
	                                                    sys_dtexported datetime NULL,
	                                                    sys_info varchar(32) NULL,
	                                                    sys_recver int NULL,
	                                                    sys_deleted bit NULL,
	                                                    sys_lock int NULL,
	
	                                                    objectname varchar(64) NOT NULL UNIQUE,
	                                                    objectdescription LONGTEXT NULL,
	                                                    objecttype varchar(64) NOT NULL
	                                                    )");
                cmd.ExecuteNonQuery();
                if (!insertObjectName("sys_catalog", "TABLE", "")) return false;
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the lock table and links it to the catalog and session tables by foreign keys.
        /// Both of those tables must already exist, or an ALTER fails and the table is left without
        /// its keys.
        /// </summary>
        public bool create_sys_lockinfo()
        {
            try
            {
                OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE sys_lockinfo(
	                                                    sys_pk int IDENTITY(1,1) NOT NULL CONSTRAINT idx_sys_lockinfo_pk PRIMARY KEY,
	                                                    sys_timestamp datetime NOT NULL,
	                                                    sys_guid varchar(32) NOT NULL UNIQUE,
	                                                    sys_dtcreated datetime NULL,
	                                                    sys_user varchar(5) NULL,
	                                                    sys_lastuser varchar(5) NULL,
	                                                    sys_exported bit NULL,
	                                                    sys_dtexported datetime NULL,
	                                                    sys_info varchar(32) NULL,
	                                                    sys_recver int NULL,
	                                                    sys_deleted bit NULL,
	                                                    sys_lock int NULL,
	
	                                                    sys_table int NOT NULL,
	                                                    sys_row int NOT NULL,
	                                                    sys_token int NOT NULL,
	                                                    sys_active bit NULL
	                                                    );");
                cmd.ExecuteNonQuery();
                // The foreign keys are added in separate ALTER statements after CREATE TABLE, and
                // the same command object is reused with new text for each statement.
                cmd.CommandText = @"ALTER TABLE sys_lockinfo ADD CONSTRAINT sys_lockinfo_catalog FOREIGN KEY  (sys_table ) REFERENCES sys_catalog (Sys_PK);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE sys_lockinfo ADD CONSTRAINT sys_lockinfo_session FOREIGN KEY  (sys_token ) REFERENCES sys_session (Sys_PK);";
                cmd.ExecuteNonQuery();
                if (!insertObjectName("sys_lockinfo", "TABLE", "")) return false;
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the user and permission tables, which are users, profiles, items, groups and the
        /// user/group link. It then adds their foreign keys, seeds one admin user, creates three
        /// views and registers all eight objects in sys_catalog. Any failing statement stops the
        /// rest, and whatever already ran stays in the database.
        /// </summary>
        public bool create_sys_tuser()
        {
            try
            {
                OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE tuser (sys_pk Int  NOT NULL IDENTITY(1,1) CONSTRAINT IDX_User_PK PRIMARY KEY , 
                                    sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE , sys_dtcreated Datetime , 
                                    sys_user VARCHAR(5), sys_lastuser VARCHAR(5), sys_exported Bit , sys_dtexported Datetime , sys_info VARCHAR(32), 
                                    locked Bit , message LONGTEXT, notes LONGTEXT , pwd VARCHAR(32), userid VARCHAR(120) NOT NULL  UNIQUE , username VARCHAR(120) NOT NULL,pwdmd5 VARCHAR(64),
                                    sys_recver int NULL,
	                                sys_deleted bit NULL,
	                                sys_lock int NULL);");
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"CREATE TABLE profile (sys_pk Int  NOT NULL IDENTITY(1,1) CONSTRAINT IDX_Profile_PK PRIMARY KEY , 
                                    sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE, sys_dtcreated Datetime , sys_user VARCHAR(5), 
                                    sys_lastuser VARCHAR(5), sys_exported Bit , sys_dtexported Datetime , sys_info VARCHAR(32), item Int  NOT NULL , usergroup Int  NOT NULL,
                                    sys_recver int NULL,
	                                sys_deleted bit NULL,
	                                sys_lock int NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"CREATE TABLE sitem (sys_pk Int  NOT NULL IDENTITY(1,1) CONSTRAINT IDX_SItem_PK PRIMARY KEY , sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE,
                                     sys_dtcreated Datetime , sys_user VARCHAR(5), sys_lastuser VARCHAR(5), sys_exported Bit , sys_dtexported Datetime , sys_info VARCHAR(32), description VARCHAR(250) , 
                                    itemid VARCHAR(32) NOT NULL  UNIQUE , itemparent Int,
                                    sys_recver int NULL,
	                                sys_deleted bit NULL,
	                                sys_lock int NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"CREATE TABLE usergroup (sys_pk Int  NOT NULL IDENTITY(1,1) CONSTRAINT IDX_UserGroup_PK PRIMARY KEY , sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE, 
                                sys_dtcreated Datetime , sys_user VARCHAR(5), sys_lastuser VARCHAR(5), sys_exported bit , sys_dtexported Datetime , sys_info VARCHAR(32), description VARCHAR(80) NOT NULL , 
                                groupid VARCHAR(15) NOT NULL  UNIQUE , notes LONGTEXT,uf_hidetoolbar VARCHAR(1),
                                sys_recver int NULL,
	                            sys_deleted bit NULL,
	                            sys_lock int NULL);";
                cmd.ExecuteNonQuery();

                // user_usergroup_ is the many-to-many link: groups points to usergroup and users
                // points to tuser, as the constraints below set up.
                cmd.CommandText = @"CREATE TABLE user_usergroup_ (sys_pk Int  NOT NULL IDENTITY(1,1) CONSTRAINT IDX__User_UserGroup__PK PRIMARY KEY , groups Int  NOT NULL , users Int  NOT NULL,
                                    sys_timestamp datetime NOT NULL,
	                                sys_guid varchar (32) NOT NULL UNIQUE,
	                                sys_dtcreated datetime NULL,
	                                sys_user varchar (5) NULL,
	                                sys_lastuser varchar (5) NULL,
	                                sys_exported bit NULL,
	                                sys_dtexported datetime NULL,
	                                sys_info varchar (32) NULL,
	                                sys_recver int NULL,
	                                sys_deleted bit NULL,
	                                sys_lock int NULL);";
                cmd.ExecuteNonQuery();

                // The foreign keys run only after all five tables exist, because each one
                // references a table created earlier in this method.
                cmd.CommandText = @"ALTER TABLE profile ADD CONSTRAINT RLProfileItem_SItemSys_PK FOREIGN KEY  (item ) REFERENCES sitem(sys_pk);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE profile ADD CONSTRAINT RLProfileUserGroup_UserGroupSys_PK FOREIGN KEY  (usergroup ) REFERENCES usergroup(sys_pk);";
                cmd.ExecuteNonQuery();
                // sitem references itself through itemparent, which forms a parent/child tree of
                // items.
                cmd.CommandText = @"ALTER TABLE sitem ADD CONSTRAINT RLSItemItemParent_SItemSys_PK FOREIGN KEY  (itemparent ) REFERENCES SItem(sys_pk);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE user_usergroup_ ADD CONSTRAINT RL_User_UserGroup_Groups_UserSys_PK FOREIGN KEY  (groups ) REFERENCES usergroup(sys_pk);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE user_usergroup_ ADD CONSTRAINT RL_User_UserGroup_Users_UserGroupSys_PK FOREIGN KEY  (users ) REFERENCES tuser(sys_pk);";
                cmd.ExecuteNonQuery();
              

                // Seeds the single ADMIN user row. sys_guid, userid and the other values are fixed
                // literals, so running this against a table that already holds that row breaks the
                // UNIQUE constraints.
                cmd.CommandText = @"INSERT INTO tuser (sys_timestamp,sys_guid,sys_dtcreated,sys_dtexported,sys_user, notes,pwd,userid,username,locked,pwdmd5) values(NOW(), 'DA6A732827E14559BECFDA89938FC5',NOW(),NOW(),'ADMIN','Administrador del sistema','D41D8CD98F00B204E9800998ECF8427E','ADMIN','ADMINISTRADOR',0,'d41d8cd98f00b204e9800998ecf8427e');";
                cmd.ExecuteNonQuery();
             
                // The first two view definitions are lowercased as a whole before they run; the
                // third is sent exactly as written.
                cmd.CommandText = (@"Create view qryGroupProfile AS SELECT Profile.Sys_PK, Profile.Sys_TimeStamp, Profile.Sys_GUID, Profile.Sys_DTCreated, Profile.Sys_User, Profile.Sys_LastUser, Profile.Sys_Exported, Profile.Sys_DTExported, Profile.Sys_Info, Profile.Item, Profile.UserGroup, UserGroup.GroupID, SItem.Description, SItem.ItemID FROM UserGroup INNER JOIN (SItem INNER JOIN Profile ON SItem.Sys_PK = Profile.Item) ON UserGroup.Sys_PK = Profile.UserGroup;".ToLower());
                cmd.ExecuteNonQuery();
                // GROUP BY collapses duplicates, so a user who gets the same item through several
                // groups appears once per item.
                cmd.CommandText = (@"Create view qryUserProfile AS SELECT TUser.UserID, Profile.Item, SItem.Description, SItem.ItemID FROM SItem INNER JOIN (TUser INNER JOIN (User_UserGroup_ INNER JOIN Profile ON User_UserGroup_.Groups=Profile.UserGroup) ON TUser.Sys_PK=User_UserGroup_.Users) ON SItem.Sys_PK=Profile.Item GROUP BY TUser.UserID, Profile.Item, SItem.Description, SItem.ItemID;".ToLower());
                cmd.ExecuteNonQuery();
               cmd.CommandText=( @"Create view qryUsersByGroup AS SELECT TUser.UserID, TUser.UserName, TUser.PWD, TUser.Message, TUser.Locked, TUser.Notes, UserGroup.GroupID FROM TUser INNER JOIN (UserGroup INNER JOIN User_UserGroup_ ON UserGroup.Sys_PK=User_UserGroup_.Groups) ON TUser.Sys_PK=User_UserGroup_.Users;");
               cmd.ExecuteNonQuery();
                
                // Registration runs after every statement has succeeded, so a failure above leaves
                // these objects unregistered.
                if (!insertObjectName("tuser", "TABLE", "")) return false;
                if (!insertObjectName("profile", "TABLE", "")) return false;
                if (!insertObjectName("sitem", "TABLE", "")) return false;
                if (!insertObjectName("usergroup", "TABLE", "")) return false;
                if (!insertObjectName("user_usergroup_", "TABLE", "")) return false;
                if (!insertObjectName("qryGroupProfile", "VIEW", "")) return false;
                if (!insertObjectName("qryUserProfile", "VIEW", "")) return false;
                if (!insertObjectName("qryUsersByGroup", "VIEW", "")) return false;
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the three bookkeeping columns sys_recver, sys_deleted and sys_lock to an existing
        /// table, then sets sys_recver to 0 wherever it is null. If any of the columns already
        /// exists, the ALTER throws and the UPDATE is never reached.
        /// </summary>
        public bool update_table(string name)
        {
            try
            {
                // name is placed into the SQL text directly.
                OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"ALTER TABLE " + name + " ADD sys_recver int NULL, sys_deleted bit NULL,sys_lock int NULL;");
                cmd.ExecuteNonQuery();

                cmd = ThisAccess.DBEngine.commandFactory(@"UPDATE " + name + " SET sys_recver= 0 WHERE (sys_recver) is null;");
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates an empty table that holds only the standard sys_* columns and registers it in
        /// sys_catalog.
        /// </summary>
        public bool createTable(string name)
        {	
            try
            {
                // Each single quote in name is replaced with three before name is used. The
                // changed name is also the one stored in sys_catalog.
                name = name.Replace("'", "'''");
                // The @tname token appears twice, so name fills both the table name and the
                // primary key constraint name. For example, "orders" gives CREATE TABLE orders(
                // ... CONSTRAINT idx_orders_pk ...).
                OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE @tname(
	                                sys_pk int IDENTITY(1,1) NOT NULL CONSTRAINT idx_@tname_pk PRIMARY KEY,
	                                sys_timestamp datetime NOT NULL,
	                                sys_guid varchar(32) NOT NULL UNIQUE,
	                                sys_dtcreated datetime NULL,
	                                sys_user varchar(5) NULL,
	                                sys_lastuser varchar(5) NULL,
	                                sys_exported bit NULL,
	                                sys_dtexported datetime NULL,
	                                sys_info varchar(32) NULL,
	                                sys_recver int NULL,
	                                sys_deleted bit NULL,
	                                sys_lock int NULL
	                                )".Replace("@tname", name));
                cmd.ExecuteNonQuery();
                if (!insertObjectName(name, "TABLE", "")) return false;
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts one sys_catalog row for a created object. Both timestamps are NOW(), sys_recver
        /// and sys_deleted are 0, and sys_guid is a fresh value. The command is built outside the
        /// try block, so an exception from commandFactory reaches the calling method, and every
        /// caller shown catches it there.
        /// </summary>
        private bool insertObjectName(string name, string type, string description)
        {
            // The GUID without hyphens is 32 lowercase hex characters, so Substring(0, 32) keeps
            // all of it and the value fits varchar(32).
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(@"INSERT INTO sys_catalog
                                                   (sys_timestamp
                                                   ,sys_guid
                                                   ,sys_dtcreated
                                                   ,sys_recver
                                                   ,sys_deleted
                                                   ,objectname
                                                   ,objecttype
                                                   ,objectdescription)
                                             VALUES
                                                   (NOW()," +
                                                  "'" + Guid.NewGuid().ToString().Replace("-", "").ToLower().Substring(0, 32) + "',NOW(),0,0," +
                                                  "?,?,? );");
            // OLE DB binds "?" markers by position, not by name. The three values must therefore
            // be added in the same order as objectname, objecttype and objectdescription in the
            // column list. Null arguments are stored as empty strings.
            cmd.Parameters.AddWithValue("@objectname", name ?? "");
            cmd.Parameters.AddWithValue("@objecttype", type ?? "");
            cmd.Parameters.AddWithValue("@objectdescription", description ?? "");
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds several columns in one ALTER TABLE ... ADD statement. Each element must be a
        /// FieldDef subclass, and the SQL type is chosen from the runtime class name. Foreign keys
        /// for entity fields are collected and run after the columns exist. An empty list returns
        /// false without touching the database. The casts run before the try block, so an element
        /// that is not a FieldDef throws to the caller.
        /// </summary>
        public bool addFields(string table, System.Collections.Generic.List<object> fields)
        {
            string sqlfieldlist = "";
            System.Collections.Generic.List<string> foreignKeys = new System.Collections.Generic.List<string>();

            // Each single quote in the table name becomes three quotes before the name is put into
            // the ALTER and foreign key statements.
            table = table.Replace("'", "'''");
            OleDbCommand cmd;

            foreach (object fld in fields)
            {
                FieldDef Field = (FieldDef)fld;

                // Columns are joined with commas. Each entry starts with the column name, and the
                // type, nullability and uniqueness clauses follow.
                if (sqlfieldlist == "")
                    sqlfieldlist = " " + Field.field + " ";
                else
                    sqlfieldlist += "," + Field.field + " ";


                // An entity field becomes an INT column plus a queued foreign key to
                // entity(keyfield). The constraint name is "fk_" followed by 32 random hex
                // characters, so every call gives a new, unique constraint name.
                if (fld.GetType().Name == "entityFieldDef" || fld.GetType().Name == "entityField")
                {
                    sqlfieldlist += " INT ";
                    foreignKeys.Add("ALTER TABLE " + table +
                        " ADD CONSTRAINT fk_" + Guid.NewGuid().ToString().Replace("-", "").ToLower().Substring(0, 32) +
                        " FOREIGN KEY  (" + Field.field + ")" +
                        " REFERENCES " + ((entityFieldDef)fld).entity + " (" + ((entityFieldDef)fld).keyfield + ");");
                }
                if (fld.GetType().Name == "boolFieldDef" || fld.GetType().Name == "boolField")
                {
                    sqlfieldlist += " BIT ";
                }
                if (fld.GetType().Name == "shortFieldDef" || fld.GetType().Name == "shortField")
                {
                    sqlfieldlist += " SMALLINT ";
                }
                if (fld.GetType().Name == "intFieldDef" || fld.GetType().Name == "intField")
                {
                    sqlfieldlist += " INT ";
                }
                if (fld.GetType().Name == "longFieldDef" || fld.GetType().Name == "longField")
                {
                    sqlfieldlist += " BIGINT ";
                }
                // precision and scale come straight from the definition; for example, precision 18
                // and scale 2 give DECIMAL(18,2).
                if (fld.GetType().Name == "decimalFieldDef" || fld.GetType().Name == "decimalField")
                {
                    sqlfieldlist = sqlfieldlist + " DECIMAL(" + ((decimalFieldDef)fld).precision + "," + ((decimalFieldDef)fld).scale + ") ";
                }
                if (fld.GetType().Name == "stringFieldDef" || fld.GetType().Name == "stringField")
                {
                    // Strings up to 255 become VARCHAR(size), and longer ones become MEMO; for
                    // example, size 40 gives VARCHAR (40) and size 1000 gives MEMO.
                    if (((stringFieldDef)fld).size <= 255)
                        sqlfieldlist = sqlfieldlist + " VARCHAR (" + ((stringFieldDef)fld).size + ") ";
                    else
                        sqlfieldlist += " MEMO ";
                }
                if (fld.GetType().Name == "binaryFieldDef" || fld.GetType().Name == "binaryField")
                {
                    // Sizes up to 8000 become varbinary(size); larger ones become varbinary with
                    // no length.
                    if (((binaryFieldDef)fld).size <= 8000)
                        sqlfieldlist = sqlfieldlist + " varbinary (" + ((binaryFieldDef)fld).size + ") ";
                    else
                        sqlfieldlist += " varbinary ";
                }
                if (fld.GetType().Name == "datetimeFieldDef" || fld.GetType().Name == "datetimeField")
                {
                    sqlfieldlist += " DATETIME ";
                }
                if (fld.GetType().Name == "dateFieldDef" || fld.GetType().Name == "dateField")
                {
                    sqlfieldlist += " DATE ";
                }
                if (fld.GetType().Name == "timeFieldDef" || fld.GetType().Name == "timeField")
                {
                    sqlfieldlist += " TIME ";
                }

                // The nullability and uniqueness clauses are added for every field, even when no
                // type check above matched and the column has no type keyword. For example, a
                // required string of size 40 named code gives " code  VARCHAR (40)  NOT NULL ".
                if (Field.required) 
                    sqlfieldlist += " NOT NULL ";
                else
                    sqlfieldlist += " NULL ";

                if (Field.unique)
                    sqlfieldlist += " UNIQUE ";

            }

            if (sqlfieldlist == "")
            {
                return false;
            }
            else
            {
                // All columns go into one statement, so either all of them are added or none are.
                // The foreign keys run one by one afterwards, and if one fails, the columns and
                // any earlier keys stay in place.
                cmd = ThisAccess.DBEngine.commandFactory("ALTER TABLE " + table + " ADD " + sqlfieldlist + ";");
                try
                {
                    cmd.ExecuteNonQuery();
                    foreach (string str in foreignKeys)
                    {
                        cmd.CommandText = str;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    ThisAccess.LastException.Exception = ex;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes one column. The ALTER fails if the column is part of an index or a constraint,
        /// and then the method returns false.
        /// </summary>
        public bool dropField(string table, string field)
        {
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("ALTER TABLE " + table.Replace("'", "'''") + " DROP COLUMN " + field .Replace("'","'''") + ";");
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates an index on the given columns. fields is put inside the parentheses as given, so
        /// it can hold a comma list such as "a, b". For example, ("tuser", "ix_name", "username",
        /// true) gives CREATE UNIQUE INDEX ix_name ON tuser (username);. The table name is not
        /// changed before use.
        /// </summary>
        public bool addIndex(string table, string idxname, string fields, bool unique)
        {
            string cmdstr;
            if (unique)
                cmdstr = "CREATE UNIQUE INDEX ";
            else
                cmdstr = "CREATE INDEX ";

            OleDbCommand cmd;

            cmd = ThisAccess.DBEngine.commandFactory(cmdstr + idxname.Replace("'", "'''") + " ON " + table + " (" + fields.Replace("'","'''") + ");");
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }
        

        /// <summary>
        /// Removes a named index from a table, using the Access DROP INDEX ... ON ... form.
        /// </summary>
        public bool dropIndex(string table, string idxname)
        {
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("DROP INDEX " + idxname.Replace("'", "'''") + " ON " + table.Replace("'", "'''") + ";");
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops the table without changing sys_catalog, so the catalog row for the table remains.
        /// </summary>
        public bool dropTable(string table)
        {
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("DROP TABLE " + table.Replace("'", "'''") + ";");
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a DROP DATABASE statement through the current connection. Whether the engine
        /// accepts it is decided when the command runs; on failure the method returns false.
        /// </summary>
        public bool dropDatabase(string name)
        {
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("DROP DATABASE " + name.Replace("'", "'''") + ";");
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return false;
            }

            return true;
        }

    }

    /// <summary>
    /// Runs SQL that is looked up by key in the engine's SQL dictionary. Each public method returns
    /// null, or -1 for execute, when the key has no SQL text or when execution throws; only a
    /// thrown exception is kept in LastException.
    /// </summary>
    public class MSAccessQuery : Query
    {
        /// <summary>
        /// Timeout in seconds applied to every prepared command. 0 is the default, and for OLE DB
        /// commands it means no time limit.
        /// </summary>
        int pCommandTimeout = 0;

        public int CommandTimeout { get { return pCommandTimeout; } set { pCommandTimeout = value; } }

        public MSAccessQuery() { }

        /// <summary>
        /// Must be assigned before use; every call to preparecommand dereferences it for the
        /// dictionary and the command factory.
        /// </summary>
        internal MSAccessAccess ThisAccess;

        /// <summary>
        /// Returns the first column of the first row, or null on failure or an unknown key. A query
        /// that runs but returns no rows also gives null, so null alone does not mean an error.
        /// </summary>
        public object scalar(string idcmd, Parameters pars)
        {
            OleDbCommand cmd = preparecommand(idcmd, pars);
            if (cmd == null) return null;

            try
            {
                return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return null;
            }
        }

        /// <summary>
        /// Returns an open OleDbDataReader as object. The caller owns the reader and must close it,
        /// because this method does not.
        /// </summary>
        public object rowset(string idcmd, Parameters pars)
        {
            OleDbCommand cmd = preparecommand(idcmd, pars);
            if (cmd == null) return null;
            try
            {
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return null;
            }
        }

        /// <summary>
        /// Buffers every result set the command returns into a new DataSet; Fill opens and closes
        /// the connection itself if it is not already open.
        /// </summary>
        public object dataset(string idcmd, Parameters pars)
        {
            OleDbCommand cmd = preparecommand(idcmd, pars);
            if (cmd == null) return null;

            try
            {
                OleDbDataAdapter sda = new OleDbDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                sda = null;
                cmd = null;
                return ds;

            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return null;
            }
        }

        /// <summary>
        /// Like dataset, but returns only the first table. If the command returns no result set,
        /// Tables[0] throws, and the catch turns that into null.
        /// </summary>
        public object datatable(string idcmd, Parameters pars)
        {
            OleDbCommand cmd = preparecommand(idcmd, pars);
            if (cmd == null) return null;
            try
            {
                OleDbDataAdapter sda = new OleDbDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                sda = null;
                cmd = null;
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return null;
            }
        }

        /// <summary>
        /// Returns the number of affected rows, or -1 on an unknown key or an exception.
        /// ExecuteNonQuery itself can also return -1 for statements such as DDL, so -1 does not
        /// always mean failure.
        /// </summary>
        public int execute(string idcmd, Parameters pcol)
        {
            OleDbCommand cmd = preparecommand(idcmd, pcol);
            if (cmd == null) return -1;

            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ThisAccess.LastException.Exception = ex;
                return -1;
            }
        }

        /// <summary>
        /// Turns a dictionary key and parameter collection into a ready command. String values that
        /// have a matching @{key} token in the SQL are written into the text; every other value
        /// becomes an OLE DB parameter. LastException is set to null when the key maps to null, so
        /// the earlier error does not stay attached to this call.
        /// </summary>
        private OleDbCommand preparecommand(string idcmd, Parameters pcol)
        {
            //BUSCA LO QUERY EN EL DICCIONARIO
            string sqlcommand = ThisAccess.DBEngine.SQLdictionary[idcmd];
            if (sqlcommand == null)
            {
                ThisAccess.LastException.Exception = null;
                return null;
            }

            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory(sqlcommand);
            cmd.CommandTimeout = CommandTimeout;

            // Parameters are added in the collection's enumeration order. OLE DB binds "?" markers
            // by position, so that order must match the order of the markers in the SQL text.
            if (pcol.count > 0)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, object> par in pcol)
                {
                    // The type name is lowercased, so typical values land on these cases: String
                    // gives "string", Int32 gives "int32", Byte[] gives "byte[]" and DateTime
                    // gives "datetime". A null value maps to "" and falls through to the default
                    // case, where it is sent as DBNull.
                    switch (par.Value == null ? "" : par.Value.GetType().Name.ToLower())
                    {
                        case "string":
                            // When the SQL holds @{key}, the value is written into the text with
                            // each single quote doubled and no surrounding quotes added. For
                            // example, O'Brien becomes O''Brien in the text, so the SQL must
                            // supply the quotes. Without that token, the string is bound as a
                            // VarChar parameter sized to its length.
                            if (cmd.CommandText.Contains("@{" + par.Key + "}"))
                            {
                                string valorstr = ((string)par.Value).Replace("'", "''");
                                cmd.CommandText = cmd.CommandText.Replace("@{" + par.Key + "}", valorstr);
                            }
                            else
                                cmd.Parameters.Add("@" + par.Key, OleDbType.VarChar, ((string)par.Value).Length).Value = par.Value;
                            break;
                        case "short":
                        case "int16":
                            cmd.Parameters.Add(par.Key, OleDbType.SmallInt).Value = par.Value;
                            break;
                        case "int":
                        case "int32":
                            cmd.Parameters.Add(par.Key, OleDbType.Integer).Value = par.Value;
                            break;
                        case "long":
                        case "int64":
                            cmd.Parameters.Add(par.Key, OleDbType.BigInt).Value = par.Value;
                            break;
                        case "byte":
                        case "byte[]":
                            // byte[] becomes VarBinary sized to the array length, and a single
                            // byte becomes UnsignedTinyInt.
                            if (par.Value.GetType().IsArray)
                            {
                                cmd.Parameters.Add(par.Key, OleDbType.VarBinary, ((byte[])par.Value).Length).Value = par.Value;
                            }
                            else cmd.Parameters.Add(par.Key, OleDbType.UnsignedTinyInt).Value = par.Value;
                            break;
                        case "bool":
                        case "boolean":
                            cmd.Parameters.Add(par.Key, OleDbType.Boolean).Value = par.Value;
                            break;
                        case "datetime":
                            cmd.Parameters.Add(par.Key, OleDbType.DBTimeStamp).Value = par.Value;
                            break;
                        case "decimal":
                            cmd.Parameters.Add(par.Key, OleDbType.Decimal).Value = par.Value;
                            break;
                        case "float":
                        case "single":
                            cmd.Parameters.Add(par.Key, OleDbType.Single).Value = par.Value;
                            break;
                        case "double":
                            cmd.Parameters.Add(par.Key, OleDbType.Double).Value = par.Value;
                            break;
                        default:
                            // Any other type, and every null, is bound with an OLE DB type
                            // inferred from the value, and null is sent as DBNull.Value.
                            cmd.Parameters.AddWithValue(par.Key, par.Value ?? DBNull.Value);
                            break;
                    }
                }
            }
            return cmd;
        }
    }

}
