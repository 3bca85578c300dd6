/*
 * Builds MySQL schema for a data layer by running SQL text assembled from arguments through the
 * command factory on ThisAccess. Every public method returns true on success; on an exception it
 * stores the exception in ThisAccess.LastException.Exception and returns false, so callers read
 * that field for the cause. Object-creating methods also write a row into sys_catalog through
 * insertObjectName, so sys_catalog must exist before any of them runs. createDatabase runs the
 * whole sequence: it creates the database, switches the connection to it, then builds the catalog,
 * user, session and lock tables in dependency order.
 */
using System;
using System.Collections.Generic;
using talnoza.Data.DataAccess;
using MySql.Data.MySqlClient;
using talnoza.Data.DataModel;

namespace talnoza.Data.MySqlAdapter
{
    /// <summary>
    /// Schema operations for one MySQL connection; the instance holds no state of its own beyond
    /// the access object below.
    /// </summary>
    public class MySqlDefinition : Definition
    {

        /// <summary>
        /// Must be assigned before any method is called, because every method dereferences it for
        /// DBEngine, setDB or LastException; while it is null, a call throws NullReferenceException
        /// instead of returning false.
        /// </summary>
        internal MySqlAccess ThisAccess;

        /// <summary>
        /// Convenience overload that asks for all four system table groups.
        /// </summary>
        public bool createDatabase(string name)
        {
            return createDatabase(name, true, true, true, true);
        }


        /// <summary>
        /// Steps run in a fixed order and stop at the first failure, returning false. Nothing
        /// already created is undone, so a failure partway leaves the database and any earlier
        /// tables in place.
        /// </summary>
        public bool createDatabase(string name, bool createTUser, bool createTSysCatalog, bool createTSysSession, bool createTSysLockinfo)
        {
            try
            {
                // The database is created before the connection points at it. If this fails, for
                // example because the database already exists, the error is recorded and setDB is
                // never reached.
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("CREATE DATABASE " + name.Replace("'", "'''") + ";");
                cmd.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                // Only this first step is wrapped here; the later steps catch and record their own
                // errors.
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            // change connection database
            if (!ThisAccess.setDB(name))
                return false;

            // sys table
            if (createTSysCatalog) if (!create_sys_catalog()) return false;
            // User table
            if (createTUser) if (!create_sys_tuser()) return false;
            // sys_session must exist before sys_lockinfo, because the lock table adds a foreign
            // key to it. sys_catalog comes first because every create step inserts a row into it,
            // and in a freshly created database that insert fails if createTSysCatalog was false.
            if (createTSysSession) if (!create_sys_session()) return false;
            // sys_lockinfo also references sys_catalog, so passing false for either the catalog or
            // the session flag makes this step fail.
            if (createTSysLockinfo) if (!create_sys_lockinfo()) return false;

            // Reached only when every requested step returned true.
            return true;
        }


        /// <summary>
        /// Creates the session table and records it in sys_catalog. If the CREATE succeeds but the
        /// catalog insert fails, the table stays and the method still returns false.
        /// </summary>
        public bool create_sys_session()
        {
            try
            {
                // The first twelve columns, sys_pk through sys_lock, are the same block that every
                // table here carries; sys_pk is the auto-increment key that sys_lockinfo.sys_token
                // points at.
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE sys_session(
	                                                    sys_pk int AUTO_INCREMENT NOT NULL PRIMARY KEY,
	                                                    sys_timestamp datetime NOT NULL,
	                                                    sys_guid varchar(32) NOT NULL UNIQUE,
	                                                    sys_dtcreated datetime NULL,
	                                                    sys_user varchar(5) NULL,
	                                                    sys_lastuser varchar(5) NULL,
	                                                    sys_exported bool NULL,
	                                                    sys_dtexported datetime NULL,
	                                                    sys_info varchar(32) NULL,
	                                                    sys_recver int NULL,
	                                                    sys_deleted bool NULL,
	                                                    sys_lock int NULL,
	                                                    iuser INT NOT NULL,
	                                                    clientinfo varchar(64) NOT NULL
	                                                    );");
                cmd.ExecuteNonQuery();
                // Needs sys_catalog to exist already; this false return skips the catch, and the
                // error was already recorded inside insertObjectName.
                if (!insertObjectName("sys_session", "TABLE", ""))
                    return false;
            }
            catch (Exception exc)
            {
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the registry table that all other create methods write into. It registers
        /// itself, so it records its own row right after creation.
        /// </summary>
        public bool create_sys_catalog()
        {
            try
            {
                // objectname is UNIQUE, so registering the same object name a second time makes
                // insertObjectName fail.
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE sys_catalog(
	                                                    sys_pk int AUTO_INCREMENT NOT NULL PRIMARY KEY,
	                                                    sys_timestamp datetime NOT NULL,
	                                                    sys_guid varchar(32) NOT NULL UNIQUE,
	                                                    sys_dtcreated datetime NULL,
	                                                    sys_user varchar(5) NULL,
	                                                    sys_lastuser varchar(5) NULL,
	                                                    sys_exported bool NULL,
	                                                    sys_dtexported datetime NULL,
	                                                    sys_info varchar(32) NULL,
	                                                    sys_recver int NULL,
	                                                    sys_deleted bool NULL,
	                                                    sys_lock int NULL,
	
	                                                    objectname varchar(64) NOT NULL UNIQUE,
	                                                    objectdescription varchar(4096) NULL,
	                                                    objecttype varchar(64) NOT NULL
	                                                    );");
                cmd.ExecuteNonQuery();
                // This insert targets the table created just above, which is why this method must
                // run before the other create methods.
                if (!insertObjectName("sys_catalog", "TABLE", ""))
                    return false;
            }
            catch (Exception exc)
            {
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the lock table, then links it to the catalog and session tables by their sys_pk.
        /// Both of those tables must already exist or the ALTER statements throw.
        /// </summary>
        public bool create_sys_lockinfo()
        {
            try
            {
                // sys_table, sys_row and sys_token are NOT NULL ints. sys_table and sys_token are
                // tied by the constraints below to sys_catalog and sys_session rows.
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE sys_lockinfo(
	                                                    sys_pk int AUTO_INCREMENT NOT NULL PRIMARY KEY,
	                                                    sys_timestamp datetime NOT NULL,
	                                                    sys_guid varchar(32) NOT NULL UNIQUE,
	                                                    sys_dtcreated datetime NULL,
	                                                    sys_user varchar(5) NULL,
	                                                    sys_lastuser varchar(5) NULL,
	                                                    sys_exported bool NULL,
	                                                    sys_dtexported datetime NULL,
	                                                    sys_info varchar(32) NULL,
	                                                    sys_recver int NULL,
	                                                    sys_deleted bool NULL,
	                                                    sys_lock int NULL,
	
	                                                    sys_table int NOT NULL,
	                                                    sys_row int NOT NULL,
	                                                    sys_token int NOT NULL,
	                                                    sys_active bool NULL
	                                                    );");
                // The table is created first and the constraints are added afterwards, reusing the
                // same command object by replacing CommandText.
                cmd.ExecuteNonQuery();
                cmd.CommandText = "ALTER TABLE sys_lockinfo ADD CONSTRAINT sys_lockinfo_catalog FOREIGN KEY  (sys_table ) REFERENCES sys_catalog (Sys_PK);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "ALTER TABLE sys_lockinfo ADD CONSTRAINT sys_lockinfo_session FOREIGN KEY  (sys_token ) REFERENCES sys_session (Sys_PK);";
                cmd.ExecuteNonQuery();

                // Registration happens only after both constraints succeed; a constraint failure
                // leaves the table created but unregistered.
                if (!insertObjectName("sys_lockinfo", "TABLE", ""))
                return false;
            }
            catch (Exception exc)
            {
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates five user and permission tables, their foreign keys, one seed user row and three
        /// views, then registers them all in sys_catalog. Any exception stops the sequence, and the
        /// objects created so far are kept.
        /// </summary>
        public bool create_sys_tuser()
        {
            try
            {
                // tuser
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE tuser (sys_pk Int  NOT NULL AUTO_INCREMENT PRIMARY KEY , 
                                    sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE , sys_dtcreated Datetime , 
                                    sys_user VARCHAR(5), sys_lastuser VARCHAR(5), sys_exported bool, sys_dtexported Datetime , sys_info VARCHAR(32), 
                                    locked bool, message VARCHAR(255), notes LONGTEXT, pwd VARCHAR(32), userid VARCHAR(32) NOT NULL  UNIQUE , username VARCHAR(100) NOT NULL,pwdmd5 VARCHAR(64),
                                    sys_recver int NULL,
	                                sys_deleted bool NULL,
	                                sys_lock int NULL);");
                // tuser.userid is UNIQUE and NOT NULL; the seed insert below depends on these
                // columns.
                cmd.ExecuteNonQuery();
                // profile
                cmd.CommandText = @"CREATE TABLE profile (sys_pk Int  NOT NULL AUTO_INCREMENT PRIMARY KEY , 
                                    sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE, sys_dtcreated Datetime , sys_user VARCHAR(5), 
                                    sys_lastuser VARCHAR(5), sys_exported bool, sys_dtexported Datetime , sys_info VARCHAR(32), item Int  NOT NULL , usergroup Int  NOT NULL,
                                    sys_recver int NULL,
	                                sys_deleted bool NULL,
	                                sys_lock int NULL);";
                // profile links a usergroup to an sitem through the integer columns item and
                // usergroup, constrained further down.
                cmd.ExecuteNonQuery();
                // sitem
                cmd.CommandText = @"CREATE TABLE sitem (sys_pk Int  NOT NULL AUTO_INCREMENT PRIMARY KEY , sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE,
                                     sys_dtcreated Datetime , sys_user VARCHAR(5), sys_lastuser VARCHAR(5), sys_exported bool, sys_dtexported Datetime , sys_info VARCHAR(32), description VARCHAR(250) , 
                                    itemid VARCHAR(32) NOT NULL  UNIQUE , itemparent Int,
                                    sys_recver int NULL,
	                                sys_deleted bool NULL,
	                                sys_lock int NULL);";
                // itemparent is nullable and later points back into sitem itself, so items can
                // form a tree with NULL at the roots.
                cmd.ExecuteNonQuery();
                // usergroup
                cmd.CommandText = @"CREATE TABLE usergroup (sys_pk Int  NOT NULL AUTO_INCREMENT PRIMARY KEY , sys_timestamp Datetime  NOT NULL , sys_guid VARCHAR(32) NOT NULL UNIQUE, 
                                sys_dtcreated Datetime , sys_user VARCHAR(5), sys_lastuser VARCHAR(5), sys_exported bool, sys_dtexported Datetime , sys_info VARCHAR(32), description VARCHAR(80) NOT NULL , 
                                groupid VARCHAR(15) NOT NULL  UNIQUE , notes LONGTEXT,uf_hidetoolbar VARCHAR(1),
                                sys_recver int NULL,
	                            sys_deleted bool NULL,
	                            sys_lock int NULL);";
                // groupid is UNIQUE, at most 15 characters.
                cmd.ExecuteNonQuery();
                // user_usergroup_
                cmd.CommandText = @"CREATE TABLE user_usergroup_ (sys_pk Int  NOT NULL AUTO_INCREMENT PRIMARY KEY , groups Int  NOT NULL , users Int  NOT NULL,
                                    sys_timestamp datetime NOT NULL,
	                                sys_guid varchar(32) NOT NULL UNIQUE,
	                                sys_dtcreated datetime NULL,
	                                sys_user varchar(5) NULL,
	                                sys_lastuser varchar(5) NULL,
	                                sys_exported bool NULL,
	                                sys_dtexported datetime NULL,
	                                sys_info varchar(32) NULL,
	                                sys_recver int NULL,
	                                sys_deleted bool NULL,
	                                sys_lock int NULL);";
                // Join table for the many-to-many link between tuser (users) and usergroup
                // (groups).
                cmd.ExecuteNonQuery();

                // relationships
                cmd.CommandText = @"ALTER TABLE profile ADD CONSTRAINT RLProfileItem_SItemSys_PK FOREIGN KEY  (item ) REFERENCES sitem(sys_pk);";
                // Constraints are added only after all five tables exist, because each one
                // references a table created in a separate statement above.
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE profile ADD CONSTRAINT RLProfileUserGroup_UserGroupSys_PK FOREIGN KEY  (usergroup ) REFERENCES usergroup(sys_pk);";
                // Second key on profile, pointing at usergroup.
                cmd.ExecuteNonQuery();
                cmd.CommandText = "ALTER TABLE sitem ADD CONSTRAINT RLSItemItemParent_SItemSys_PK FOREIGN KEY  (itemparent ) REFERENCES sitem(sys_pk);";
                // Self-reference: sitem.itemparent points at another sitem row.
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE user_usergroup_ ADD CONSTRAINT RL_User_UserGroup_Groups_UserSys_PK FOREIGN KEY  (groups ) REFERENCES usergroup(sys_pk);";
                // The constraint names are fixed, so running this method twice on one database
                // fails at the CREATE TABLE steps before any constraint is reached.
                cmd.ExecuteNonQuery();
                cmd.CommandText = @"ALTER TABLE user_usergroup_ ADD CONSTRAINT RL_User_UserGroup_Users_UserGroupSys_PK FOREIGN KEY  (users ) REFERENCES tuser(sys_pk);";
                // Last constraint, users to tuser; the seed row and views follow only after every
                // key is in place.
                cmd.ExecuteNonQuery();
                // data
                cmd.CommandText = @"INSERT INTO tuser (sys_timestamp,sys_guid,sys_dtcreated,sys_dtexported,sys_user, notes,pwd,userid,username,locked,pwdmd5) values(NOW(), 'DA6A732827E14559BECFDA89938FC5',NOW(),NOW(),'ADMIN','Administrador del sistema','D41D8CD98F00B204E9800998ECF8427E','ADMIN','ADMINISTRADOR',0,'d41d8cd98f00b204e9800998ecf8427e');";
                // Inserts one initial tuser row with fixed guid, userid and password column
                // values; userid is UNIQUE, so this can succeed only once per database.
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Create view qryGroupProfile AS SELECT Profile.Sys_PK, Profile.Sys_TimeStamp, Profile.Sys_GUID, Profile.Sys_DTCreated, Profile.Sys_User, Profile.Sys_LastUser, Profile.Sys_Exported, Profile.Sys_DTExported, Profile.Sys_Info, Profile.Item, Profile.UserGroup, UserGroup.GroupID, SItem.Description, SItem.ItemID FROM UserGroup INNER JOIN (SItem INNER JOIN Profile ON SItem.Sys_PK = Profile.Item) ON UserGroup.Sys_PK = Profile.UserGroup;".ToLower();
                // The statement text is lowercased before it runs, so the view is created as
                // qrygroupprofile. The catalog rows below keep the mixed-case spellings passed to
                // insertObjectName.
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Create view qryUserProfile AS SELECT TUser.UserID, Profile.Item, SItem.Description, SItem.ItemID FROM SItem INNER JOIN (TUser INNER JOIN (User_UserGroup_ INNER JOIN Profile ON User_UserGroup_.Groups=Profile.UserGroup) ON TUser.Sys_PK=User_UserGroup_.Users) ON SItem.Sys_PK=Profile.Item GROUP BY TUser.UserID, Profile.Item, SItem.Description, SItem.ItemID;".ToLower();
                // Groups by user, item and item fields so a user who reaches the same item through
                // several groups gets one row.
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Create view qryUsersByGroup AS SELECT TUser.UserID, TUser.UserName, TUser.PWD, TUser.Message, TUser.Locked, TUser.Notes, UserGroup.GroupID FROM TUser INNER JOIN (UserGroup INNER JOIN User_UserGroup_ ON UserGroup.Sys_PK=User_UserGroup_.Groups) ON TUser.Sys_PK=User_UserGroup_.Users;".ToLower();
                // Lists each user once per group membership, with the groupid attached.
                cmd.ExecuteNonQuery();

                // create entry meta points table
                if (!insertObjectName("tuser", "TABLE", "")) return false;
                // Catalog rows are written only after every table, key, seed row and view above
                // succeeded; a failure here returns false with the earlier rows already inserted.
                if (!insertObjectName("profile", "TABLE", "")) return false;
                // Each insert gets a fresh guid from insertObjectName, so only a duplicate
                // objectname can make one fail.
                if (!insertObjectName("sitem", "TABLE", "")) return false;
                // The type string "TABLE" is stored as given in sys_catalog.objecttype.
                if (!insertObjectName("usergroup", "TABLE", "")) return false;
                // The trailing underscore in the name is kept exactly as the table was created.
                if (!insertObjectName("user_usergroup_", "TABLE", "")) return false;

                // Views are registered with type "VIEW" instead of "TABLE".
                if (!insertObjectName("qryGroupProfile", "VIEW", "")) return false;
                // Each call stops the method on false; the error is already recorded inside
                // insertObjectName.
                if (!insertObjectName("qryUserProfile", "VIEW", "")) return false;
                // Last of the eight registrations: five tables and three views.
                if (!insertObjectName("qryUsersByGroup", "VIEW", "")) return false;


            }
            catch (Exception exc)
            {
                // Catches any failure among the DDL and DML statements above; nothing created
                // before the failure is undone.
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the three columns sys_recver, sys_deleted and sys_lock to an existing table and
        /// sets sys_recver to 0 in rows where it is null. The table is not registered in
        /// sys_catalog. If the table already has any of these columns, the ALTER fails and nothing
        /// is added.
        /// </summary>
        public bool update_table(string name)
        {
            try
            {
                // All three columns are added in one ALTER, so either all of them are added or
                // none is.
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("ALTER TABLE " + name + " ADD sys_recver int NULL, ADD sys_deleted BOOL NULL, ADD sys_lock int NULL;");
                cmd.ExecuteNonQuery();
                // Runs only after the ALTER succeeded. New rows are not given a default, so only
                // rows that exist at this moment get the 0.
                cmd = ThisAccess.DBEngine.commandFactory("UPDATE " + name + " SET sys_recver= 0 WHERE (sys_recver) is null;");
                cmd.ExecuteNonQuery();
             }
            catch (Exception exc)
            {
                // If the UPDATE fails after the ALTER, the columns remain and the method still
                // returns false.
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            // Returns true even when the table had no rows to update.
            return true;
		}	
 

        /// <summary>
        /// Creates a table holding only the shared sys_* column block and registers it in
        /// sys_catalog as a TABLE. For example, "orders" yields CREATE TABLE orders( sys_pk ... )
        /// and a catalog row whose objectname is "orders".
        /// </summary>
        public bool createTable(string name)
        {
            try
            {
                // The replaced name is used both in the DDL and in the catalog row, so both carry
                // the same text.
                name = name.Replace("'", "'''");
                // The placeholder @tname is swapped in by plain string replacement, not bound as a
                // parameter.
                MySqlCommand cmd = ThisAccess.DBEngine.commandFactory(@"CREATE TABLE @tname(
	                                sys_pk int AUTO_INCREMENT NOT NULL PRIMARY KEY,
	                                sys_timestamp datetime NOT NULL,
	                                sys_guid varchar(32) NOT NULL UNIQUE,
	                                sys_dtcreated datetime NULL,
	                                sys_user varchar(5) NULL,
	                                sys_lastuser varchar(5) NULL,
	                                sys_exported BOOL NULL,
	                                sys_dtexported datetime NULL,
	                                sys_info varchar(32) NULL,
	                                sys_recver int NULL,
	                                sys_deleted BOOL NULL,
	                                sys_lock int NULL
	                                );".Replace("@tname", name));
                // Fails if the table already exists; then insertObjectName is not reached.
                cmd.ExecuteNonQuery();
                // create entry meta points table
                if (!insertObjectName(name, "TABLE", ""))
                    return false;
            }
            catch (Exception exc)
            {
                // Records errors from the CREATE; insertObjectName records its own.
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            // At this point both the table and its catalog row exist.
            return true;
        }










        /// <summary>
        /// Writes one sys_catalog row that is marked undeleted with sys_recver 0 and timestamped
        /// with the server's NOW(). It is private and returns false with the exception recorded on
        /// failure, which callers pass straight up.
        /// </summary>
        private bool insertObjectName(string name, string type,string description)
        {
            // Unlike the DDL in this class, the values here are bound as parameters, so names and
            // descriptions go in as data.
            MySqlCommand logCommand = ThisAccess.DBEngine.commandFactory(@"INSERT INTO sys_catalog
                                                   (sys_timestamp
                                                   ,sys_guid
                                                   ,sys_dtcreated
                                                   ,sys_recver
                                                   ,sys_deleted
                                                   ,objectname
                                                   ,objecttype
                                                   ,objectdescription)
                                             VALUES
                                                   (NOW(),@guid,NOW(),0,0,@objectname,@objecttype,@objectdescription );");
            // Guid.ToString() gives 36 characters including four hyphens; removing them leaves 32
            // hex characters, which fits sys_guid varchar(32), and Substring(0, 32) keeps all of
            // them.
            logCommand.Parameters.AddWithValue("@guid", Guid.NewGuid().ToString().Replace("-","").ToLower().Substring(0, 32));
            // A null argument is stored as an empty string, because objectname is NOT NULL.
            logCommand.Parameters.AddWithValue("@objectname", name ?? "");
            // objecttype is NOT NULL as well; the callers here pass "TABLE" or "VIEW".
            logCommand.Parameters.AddWithValue("@objecttype", type ?? "");
            // objectdescription is nullable but still receives "" for null; every caller here
            // passes "".
            logCommand.Parameters.AddWithValue("@objectdescription", description ?? "");
            try
            {
                // A duplicate objectname breaks the UNIQUE constraint and lands in the catch.
                logCommand.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                ThisAccess.LastException.Exception = exc;
                // The error stays in LastException for the caller to inspect.
                return false;
            }

            // One catalog row has been inserted for the object.
            return true;
        }



        /// <summary>
        /// Adds columns to a table in one ALTER TABLE, mapping each field object to a MySQL type by
        /// its runtime class name, then adds one foreign key per entity field. Tracing an int field
        /// qty that is required, followed by a string field name with size 50 that is unique, gives
        /// ALTER TABLE t ADD  qty  INT  NOT NULL , ADD name  VARCHAR (50)  NULL  UNIQUE ;
        /// </summary>
        public bool addFields(string table, List<Object> fields)
        {
            // Accumulates the column definitions; the first column omits the leading ", ADD "
            // because the final statement supplies the first ADD.
            string sqlfields = "";
            // Foreign key statements are held back until the columns they name have been created.
            List<string> constList = new List<string>();
            table = table.Replace("'", "'''");

            MySqlCommand AlterCommand;

            foreach (Object Field in fields)
            {
                // The cast runs outside any try block, so an element that is not a FieldDef throws
                // InvalidCastException to the caller instead of returning false.
                FieldDef fdef = (FieldDef)Field;
                if (sqlfields == "")
                    sqlfields = " " + fdef.field + " ";
                else
                    sqlfields = sqlfields + ", ADD " + fdef.field + " ";

                // Entity fields become INT columns. Each one gets a constraint named fk_ plus 32
                // hex characters from a new GUID, so repeated runs never clash on the constraint
                // name.
                if (Field.GetType().Name == "entityFieldDef" || Field.GetType().Name == "entityField")
                {
                    sqlfields += " INT ";
                    constList.Add("ALTER TABLE " + table + " ADD CONSTRAINT fk_" + Guid.NewGuid().ToString().Replace("-", "").ToLower().Substring(0, 32) +
                            " FOREIGN KEY  (" + fdef.field + ") REFERENCES " + ((entityFieldDef)Field).entity + " (" + ((entityFieldDef)Field).keyfield + ");");
                }
                // Type checks are separate if statements matched on exact class names; a class
                // name that matches none of them adds no type keyword.
                if (Field.GetType().Name == "boolFieldDef" || Field.GetType().Name == "boolField")
                {
                    sqlfields += " BOOL ";
                }
                if (Field.GetType().Name == "shortFieldDef" || Field.GetType().Name == "shortField")
                {
                    sqlfields += " SMALLINT ";
                }
                if (Field.GetType().Name == "intFieldDef" || Field.GetType().Name == "intField")
                {
                    sqlfields += " INT ";
                }
                if (Field.GetType().Name == "longFieldDef" || Field.GetType().Name == "longField")
                {
                    sqlfields += " BIGINT ";
                }
                // Precision and scale come from the field, for example 10 and 2 give
                // DECIMAL(10,2).
                if (Field.GetType().Name == "decimalFieldDef" || Field.GetType().Name == "decimalField")
                {
                    sqlfields = sqlfields + " DECIMAL(" + ((decimalFieldDef)Field).precision.ToString() + "," + ((decimalFieldDef)Field).scale.ToString() + ") ";
                }
                // Sizes up to 8000 map to VARCHAR(size), for example 100 gives VARCHAR (100);
                // larger sizes such as 9000 become LONGTEXT.
                if (Field.GetType().Name == "stringFieldDef" || Field.GetType().Name == "stringField")
                {
                    if (((stringFieldDef)Field).size <= 8000)
                        sqlfields = sqlfields + " VARCHAR (" + ((stringFieldDef)Field).size.ToString() + ") ";
                    else
                        sqlfields += " LONGTEXT ";

                }
                // Same 8000 cutoff as strings: BLOB(size) up to it, LONGBLOB above it.
                if (Field.GetType().Name == "binaryFieldDef" || Field.GetType().Name == "binaryField")
                {
                    if (((binaryFieldDef)Field).size <= 8000)
                        sqlfields = sqlfields + " BLOB (" + ((binaryFieldDef)Field).size.ToString() + ") ";
                    else
                        sqlfields += " LONGBLOB ";

                }
                if (Field.GetType().Name == "datetimeFieldDef" || Field.GetType().Name == "datetimeField")
                {
                    sqlfields += " DATETIME ";
                }
                if (Field.GetType().Name == "dateFieldDef" || Field.GetType().Name == "dateField")
                {
                    sqlfields += " DATE ";
                }
                if (Field.GetType().Name == "timeFieldDef" || Field.GetType().Name == "timeField")
                {
                    sqlfields += " TIME ";
                }
                // Every column gets an explicit NULL or NOT NULL after its type.
                if (fdef.required)
                    sqlfields += " NOT NULL ";
                else
                    sqlfields += " NULL ";
                // UNIQUE is appended after the nullability keyword, when set.
                if (fdef.unique)
                    sqlfields += " UNIQUE ";


            }

            // An empty list never builds any SQL and returns false without running anything or
            // recording an exception.
            if (sqlfields == "")
                return false;

            // All columns go into one statement, so if any one column is rejected, none are added.
            AlterCommand = ThisAccess.DBEngine.commandFactory("ALTER TABLE " + table + " ADD " + sqlfields + ";");
            try
            {
                // Columns are created first; only then do the foreign key statements run, because
                // they refer to the new columns.
                AlterCommand.ExecuteNonQuery();
                foreach (string sql in constList)
                {
                    AlterCommand.CommandText = sql;
                    // Constraints run one at a time on the reused command, so a failure leaves the
                    // columns and any earlier constraints in place.
                    AlterCommand.ExecuteNonQuery();
                }
            }
            catch (Exception exc)
            {
                // Any column or constraint error is recorded here.
                ThisAccess.LastException.Exception = exc;
                return false;
            }
			
			// Columns and all constraints are in place.
			return true;
		}
		
		/// <summary>
		/// Drops one column; fails if the column does not exist or a constraint still uses it.
		/// </summary>
		public bool dropField(string table,string field)
		{
            // Single quotes in both names are replaced before they are spliced into the SQL.
            MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("ALTER TABLE " + table.Replace("'", "'''") + " DROP COLUMN " + field.Replace("'", "'''") + ";");
			
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(Exception exc) { 
				// The error is recorded and the table keeps the column.
				ThisAccess.LastException.Exception = exc;
				return false;
			}
			// The column has been dropped.
			return true;
		}
		/// <summary>
		/// Creates an index named idxname on table. fields is column text placed inside the
		/// parentheses as given, so "a, b" with unique set yields CREATE UNIQUE INDEX ix ON t (a,
		/// b);
		/// </summary>
		public bool addIndex(string table,string idxname,string fields,bool unique)
		{
			string sql;
			// unique only changes the keyword; existing duplicate values make a UNIQUE index fail
			// to build.
			if(unique)
				sql = "CREATE UNIQUE INDEX ";
			else
				sql = "CREATE INDEX ";
            MySqlCommand cmd;
			// All three pieces get the same quote replacement before being joined.
			sql =sql + idxname.Replace("'", "'''") + " ON " + table.Replace("'", "'''") + " (" + fields.Replace("'", "'''") + ");";
			// The command is built outside the try; only execution errors are recorded.
			cmd = ThisAccess.DBEngine.commandFactory(sql);
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(Exception exc) { 
				// Recorded error, false result.
				ThisAccess.LastException.Exception = exc;
				return false;
			}
			// The index exists.
			return true;
		}
		/// <summary>
		/// Drops an index by name on the given table; MySQL requires the table name alongside the
		/// index name.
		/// </summary>
		public bool dropIndex(string table,string idxname)
		{
            // Quote replacement as in addIndex.
            MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("DROP INDEX " + idxname.Replace("'", "'''") + " ON " + table.Replace("'", "'''") + ";");
			
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(Exception exc) { 
				// A missing index ends up here.
				ThisAccess.LastException.Exception = exc;
				return false;
			}
			// The index has been removed.
			return true;
			
		}
		
		
		/// <summary>
		/// Drops a table. Its sys_catalog row is not removed, so a later createTable with the same
		/// name fails at the catalog insert even though the CREATE succeeds.
		/// </summary>
		public bool dropTable(string table)
		{
			// Quote replacement as in the other methods.
			MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("DROP TABLE " + table.Replace("'","'''") + ";");
			
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(Exception exc) { 
				// The error is recorded, for example when another table's foreign key still
				// references this one.
				ThisAccess.LastException.Exception = exc;
				return false;
			}
			// The table has been dropped.
			return true;
		}
		
		
		/// <summary>
		/// Drops a whole database by name; ThisAccess is not switched to another database.
		/// </summary>
		public bool dropDatabase(string name)
		{
            // Same quote replacement as createDatabase uses.
            MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("DROP DATABASE " + name.Replace("'", "'''") + ";");

            try
            {
                // Removes the database and every table in it, including sys_catalog.
                cmd.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                // A missing database ends up here.
                ThisAccess.LastException.Exception = exc;
                return false;
            }
            // The database has been dropped.
            return true;
        }
	 }
}
