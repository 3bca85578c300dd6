/*
 * Loads and saves data-model entities and their child collections against an Access database
 * through OleDb, and runs the transaction and row-lock commands around those writes. Loads go from
 * a load overload to getReader, then doLoad, then loadFromReader, which copies one row into the
 * entity. When the load level asks for more, doLoad and the collection loader call back into load
 * for referenced entities and child collections, one level shallower each time. Saves write
 * referenced entities first, then the entity itself, using an INSERT or a version-checked UPDATE,
 * and then its child collections. All of these share ThisAccess: its connection, its current
 * transaction and its LastException slot, which every failing method fills before it returns false
 * or 0.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using talnoza.Data.DataModel;

namespace talnoza.Data.MSAccessAdapter
{
    /// <exclude/>
    /// <summary>
    /// ADT MSAccessManipulation Class. This class is instanciated internally, not the developer
    /// </summary>
    //parte de acceso a datos de la persistencia
    public class MSAccessManipulation : DataAccess.Manipulation
    {
        /// <summary>
        /// Every database call goes through this field's DBEngine, session and LastException, so it
        /// has to be assigned before any load, save, transaction or lock method runs.
        /// </summary>
        internal MSAccessAccess ThisAccess;
        /// <summary>
        /// Applied as the command timeout only to the INSERT or UPDATE built in save; the load and
        /// lock queries do not set it.
        /// </summary>
        public int ExecutionTimeout { get; set; }
        public MSAccessManipulation()
        {
            // OleDbCommand.CommandTimeout counts seconds, so save commands wait up to one minute
            // by default.
            this.ExecutionTimeout = 60;
        }
        #region READERS
        /// <summary>
        /// Reloads the entity one level deeper than its current LoadLevel: Header becomes Basic,
        /// Basic becomes BasicAndFrstChilds, and so on up to AllAndFrstChilds. For any other
        /// current level, including Nothiing and AllAndFrstChilds, ll stays Header, which doLoad
        /// then treats as Basic.
        /// </summary>
        public bool load(Entity entidad)
        {
            loadLevel ll = loadLevel.Header;
            if (entidad.LoadLevel == loadLevel.Header || ll == loadLevel.Nothiing)
                ll = loadLevel.Basic;
            if (entidad.LoadLevel == loadLevel.Basic)
                ll = loadLevel.BasicAndFrstChilds;
            if (entidad.LoadLevel == loadLevel.BasicAndFrstChilds)
                ll = loadLevel.Childs1;
            if (entidad.LoadLevel == loadLevel.Childs1)
                ll = loadLevel.AllAndFrstChilds;
            // An entity with no positive sys_pk has not been given a key yet, so it is looked up
            // by sys_guid instead.
            if (entidad.sys_pk < 1)
                return load(entidad, entidad.sys_guid, ll);
            else
                return load(entidad, entidad.sys_pk, ll);
        }
        /// <summary>
        /// The key is concatenated into the SQL as an integer; TOP 1 means doLoad only ever reads
        /// the first matching row.
        /// </summary>
        public bool load(Entity entidad, int sys_pk)
        {
            return doLoad(entidad, loadLevel.Basic, getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE sys_pk=" + sys_pk.ToString()));
        }
        public bool load(Entity entidad, int sys_pk, loadLevel LoadLevel)
        {
            return doLoad(entidad, LoadLevel, getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE sys_pk=" + sys_pk.ToString()));
        }
        /// <summary>
        /// Used by the collection loader so that doLoad can point the child's reference to its
        /// parent at the parent object already in memory.
        /// </summary>
        private bool load(Entity entidad, int sys_pk, loadLevel LoadLevel, Entity parent, string parentFK)
        {
            return doLoad(entidad, LoadLevel, getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE sys_pk=" + sys_pk.ToString()), parent, parentFK); 
        }
        /// <summary>
        /// A string containing "=" is used as a raw WHERE clause (for example "code='A1'"); any
        /// other string is bound positionally to the ? placeholder as the sys_guid value.
        /// </summary>
        public bool load(Entity entidad, string guid_or_expr)
        {
            return doLoad(entidad, loadLevel.Basic, guid_or_expr.IndexOf("=") >= 0 ? getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE " + guid_or_expr) : getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE sys_guid=?", guid_or_expr));
        }
        public bool load(Entity entidad, string guid_or_expr, loadLevel LoadLevel)
        {
            return doLoad(entidad, LoadLevel, guid_or_expr.IndexOf("=") >= 0 ? getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE " + guid_or_expr) : getReader("SELECT TOP 1 * FROM " + entidad.table + " WHERE sys_guid=?", guid_or_expr));
        }

        /// <summary>
        /// Raises the collection one level deeper than its current LoadLevel, in the same steps as
        /// load(Entity). AllAndFrstChilds is reloaded at the same level, and any other value
        /// returns false without touching the database.
        /// </summary>
        public bool load(talnoza.Data.DataModel.Childs col)
        {
            if (col.LoadLevel == loadLevel.Nothiing || col.LoadLevel == loadLevel.Header)
                return load(col, loadLevel.Basic);
            if (col.LoadLevel == loadLevel.Basic)
                return load(col, loadLevel.BasicAndFrstChilds);
            if (col.LoadLevel == loadLevel.BasicAndFrstChilds)
                return load(col, loadLevel.Childs1);
            if (col.LoadLevel == loadLevel.Childs1)
                return load(col, loadLevel.AllAndFrstChilds);
            // This is the deepest level, so reloading it repeats it instead of stepping past it.
            if (col.LoadLevel == loadLevel.AllAndFrstChilds)
                return load(col, loadLevel.AllAndFrstChilds);
            return false;
        }
        /// <summary>
        /// Table name for the child query: the childsEntityType string when the collection has no
        /// factory, otherwise the table of a throwaway item built by NewItem. A factory that throws
        /// yields "", and the query built from it then fails in getReader.
        /// </summary>
        private string getTableName(talnoza.Data.DataModel.Childs col)
        {
            if (col.NewItem == null) return col.childsEntityType;
            try {
                return ((Entity)col.NewItem()).table;
            } catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Fills the collection with every row whose foreign-key column equals the parent's sys_pk.
        /// At Basic level each item comes straight from its row; deeper levels then reload each
        /// item by key so that its own references and child collections get loaded too.
        /// </summary>
        public bool load(talnoza.Data.DataModel.Childs col, loadLevel LoadLevel)
        {
            string strsql = "";
            // The collection is emptied before the query, so a failed query leaves it empty rather
            // than holding stale items.
            col.clear();
            if (LoadLevel == loadLevel.Nothiing || LoadLevel == loadLevel.Header)
                LoadLevel = loadLevel.Basic;
            OleDbDataReader reader;
            // The parent's sys_pk is used as is; a parent that has not been saved yet has no
            // positive key and matches no child rows.
            strsql = "SELECT * FROM " + getTableName(col) + " WHERE " + col.childsEntityFKey + "=" + col.parent.sys_pk.ToString() + ";";
            reader = getReader(strsql);
            if (reader == null) return false;
            while (reader.Read())
            {
                
                Object tmp;
                // Without a factory, items are plain Entity objects built from the type name; with
                // one, NewItem supplies the concrete subclass, which must be an Entity because of
                // the cast below.
                if (col.NewItem == null)
                {
                    tmp = new talnoza.Data.DataModel.Entity(col.childsEntityType);
                }
                else
                {
                    tmp = col.NewItem();
                }
                loadFromReader((Entity)tmp, reader);
                col.add(tmp);
            }
            // The reader is closed before the per-item reloads below run their own queries.
            closeReader(reader);

            if (LoadLevel == loadLevel.Basic)
                return true;
            //Refrescamos cada uno de los miembros de la colección para que cargen los objetos y colecciones hijas
            foreach (Entity o in col)
{
                // Passing the parent and the FK column lets doLoad set the child's back-reference
                // to the in-memory parent instead of reloading it. Without that, each child would
                // load its parent, which would load its children again.
                load(o, o.sys_pk, LoadLevel, col.parent, col.childsEntityFKey); //Recursivo
 
            }
            return true;
        }
        /// <summary>
        /// Top-level entry point: no parent is known, so no reference field is treated as a
        /// back-reference.
        /// </summary>
        private bool doLoad(Entity entidad, loadLevel LoadLevel, OleDbDataReader reader)
        {
            return doLoad(entidad, LoadLevel, reader, null, "");
        }
        /// <summary>
        /// Reads the first row of the reader into the entity and then, above Basic, walks its
        /// fields. Referenced entities are loaded one level shallower and child collections two
        /// levels shallower, so the recursion always moves toward Basic and stops. Every exit path
        /// closes the reader.
        /// </summary>
        private bool doLoad(Entity entidad, loadLevel LoadLevel, OleDbDataReader reader, Entity parent, string parentFKey)
        {
            if (LoadLevel == loadLevel.Nothiing || LoadLevel == loadLevel.Header)
                LoadLevel = loadLevel.Basic;
            // getReader returns null when the query threw, and the exception is already in
            // LastException.
            if (reader == null)
                return false;
            // No matching row returns false, leaving the entity as it was; loadFromReader is never
            // reached.
            if (reader.HasRows)
            {
                reader.Read();
            }
            else
            {
                closeReader(reader);
                return false;
            }
            try
            {
                // loadFromReader clears the entity before copying values, so a failure partway
                // through leaves it partly filled.
                if (!loadFromReader(entidad, reader))
                {
                    closeReader(reader);
                    return false;
                }
            }
            catch (Exception E)
            {
                closeReader(reader);
                // A conversion or cast error while copying column values is recorded here rather
                // than raised to the caller.
                ThisAccess.LastException.Exception = E;
                return false;
            }
            closeReader(reader);
            // At Basic, reference fields keep the key-only stubs that loadFromReader created, at
            // Header load level.
            if (LoadLevel == loadLevel.Basic)
                return true;
            //Refrescamos cada uno de los miembros del objeto para que cargen los objetos y colecciones hijas
            foreach (IField m in entidad)
            {
                // The field holding the foreign key back to the calling collection's parent gets
                // the parent object itself; every other reference is created if empty and reloaded
                // by the key stored in its stub.
                if (m.type == fieldTypes.Entity)
                {
                    //Sólo si no es el padre al que estamos apuntando
                    if ((m.field == parentFKey) && parent != null)
                        ((entityField)m).value = parent;
                    else
                    {
                        //Creamos un objeto nulo para refrescarlo, si era nulo.
                        if (((entityField)m).value == null)
                            ((entityField)m).value = entidad.NewObjectByType(((entityField)m).entity);
                        //Refrescamos el objeto hijo.
                        load(((entityField)m).value as Entity, (((entityField)m).value as Entity).sys_pk, sumLoadLevel(LoadLevel,-1));
                    }
                }
                // Child collections step down two levels; for example, at level value 3 a
                // referenced entity loads at 2 and a child collection at 1, after clamping in
                // sumLoadLevel.
                if (m.type == fieldTypes.Childs)
                {
                    //Refrescamos la colección hija.
                    load(m as Childs, sumLoadLevel(LoadLevel,-2));
                }
            }
            return true;
        }
        /// <summary>
        /// Close errors are swallowed so that cleanup can never replace the result or exception the
        /// caller is about to see.
        /// </summary>
        private void closeReader(OleDbDataReader reader)
        {
            try
            {
                reader.Close();
            }
            catch (Exception e)
            {
            }

        }
        /// <summary>
        /// Shifts the level by x on its integer value and clamps it to 0..5; for example, 4 with x
        /// = -2 gives 2, and 1 with x = -2 gives 0.
        /// </summary>
        private loadLevel sumLoadLevel(loadLevel current, int x)
        {
            int n = (int)current;
            n += x;
            if (n < 0) n = 0;
            if (n > 5) n = 5;
            return (loadLevel)n;
        }
        private OleDbDataReader getReader(string sql)
        {
            return getReader(sql, (string)null);
        }
        /// <summary>
        /// Runs a query on the shared connection, inside the current transaction if one is open,
        /// and returns an open reader the caller must close. Returns null on any error, with the
        /// exception stored in LastException.
        /// </summary>
        private OleDbDataReader getReader(string sql, string sys_guid)
        {
            OleDbDataReader result;
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = ThisAccess.DBEngine.ADONetConnection;
            // OleDb requires a command on a connection with an open transaction to carry that
            // transaction, so reads join the current transaction when there is one.
            if (ThisAccess.DBEngine.pcurrentTrans != null)
                cmd.Transaction = ThisAccess.DBEngine.pcurrentTrans;
            cmd.CommandText = sql;
            // OleDb binds parameters by position, so this single value fills the one ? in the guid
            // queries; the name is not used for matching.
            if (sys_guid != null)
                cmd.Parameters.AddWithValue("@sys_guid", sys_guid);
            try
            {
                result = cmd.ExecuteReader();
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return null;
            }
            return result;
        }
        /// <summary>
        /// Lets a caller that already holds an open reader positioned on a row fill an entity from
        /// it; the object must be an OleDbDataReader or the cast throws.
        /// </summary>
        public bool load(Entity entidad, object reader)
        {
            return loadFromReader(entidad, (OleDbDataReader)reader);
        }
        /// <summary>
        /// Copies the current row into the entity by matching column names. The seven control
        /// columns are collected aside and applied together through setControlFields. Data columns
        /// fill existing fields, a field found through NameOfField, or a field created from the
        /// provider type. Returns false only for a null reader or one with no rows.
        /// </summary>
        private bool loadFromReader(Entity entidad, OleDbDataReader reader)
        {
            if (reader == null)
                return false;
            if (!reader.HasRows)
                return false;
            // The schema table has one row per result column in column order, so row i describes
            // reader column i.
            DataTable schema = reader.GetSchemaTable();
            int sys_pk = 0;
            string sys_guid = "";
            // Defaults used for any control column the row lacks; missing dates become the current
            // time.
            DateTime sys_dtcreated = DateTime.Now;
            DateTime sys_timestamp = DateTime.Now;
            int sys_recver = 0;
            int sys_lock = 0;
            bool sys_deleted = false;
            byte setted = 0;

            // Clears whatever the entity held before, so fields absent from this row do not keep
            // old values.
            entidad.clear();

            for (int i = 0; i < schema.Rows.Count; i++)
            {
                string fieldName = schema.Rows[i]["ColumnName"].ToString();
                // Control columns match case-insensitively; sys_pk, sys_guid and both dates are
                // read without a DBNull check, so a null there makes the getter throw.
                switch (fieldName.ToLower())
                {
                    case "sys_pk":
                        sys_pk = reader.GetInt32(i);
                        setted++;
                        break;
                    case "sys_guid":
                        sys_guid = reader.GetString(i);
                        setted++;
                        break;
                    case "sys_dtcreated":
                        sys_dtcreated = reader.GetDateTime(i);
                        setted++;
                        break;
                    case "sys_timestamp":
                        sys_timestamp = reader.GetDateTime(i);
                        setted++;
                        break;
                    case "sys_recver":
                        sys_recver = (reader.IsDBNull(i) ? 0 : reader.GetInt32(i));
                        setted++;
                        break;
                    case "sys_lock":
                        sys_lock = (reader.IsDBNull(i) ? 0 : reader.GetInt32(i));
                        setted++;
                        break;
                    case "sys_deleted":
                        sys_deleted = (reader.IsDBNull(i) ? false : reader.GetBoolean(i));
                        setted++;
                        break;
                    // Data column: the target field is the column itself if the entity has it,
                    // else whatever NameOfField maps the column to, and if that gives "" a new
                    // field is added with the column's name.
                    default: //Campos de datos
                        if (!entidad.FieldExists(fieldName)) //El campo la clase respectiva no existe, lo creamos.				
                            fieldName = entidad.NameOfField(fieldName);
                        if (fieldName == "")
                        {
                            // The new field's type comes from the lowercased OleDbType name, for
                            // example VarWChar gives "varwchar" and a String field sized from
                            // ColumnSize. A provider type with no case here adds no field, so the
                            // column is skipped by the FieldExists check below.
                            fieldName = schema.Rows[i]["ColumnName"].ToString();
                            //Mapeo de los tipos
                            switch (((OleDbType)schema.Rows[i]["ProviderType"]).ToString().ToLower())
                            {
                                case "varchar": case "varwchar": case "wchar":
                                    stringField vc = entidad.addField(fieldTypes.String, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false) as stringField;
                                    vc.size = (Int32)schema.Rows[i]["ColumnSize"];
                                    break;
                                case "blob":
                                case "longblob":
                                    binaryField bf = entidad.addField(fieldTypes.Binary, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false) as binaryField;
                                    bf.size = (Int32)schema.Rows[i]["ColumnSize"];
                                    break;
                                case "smallint":
                                    entidad.addField(fieldTypes.Short, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "int": case "integer":
                                    entidad.addField(fieldTypes.Int, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "bigint":
                                    entidad.addField(fieldTypes.Long, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "decimal":
                                    decimalField df = entidad.addField(fieldTypes.Decimal, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false) as decimalField;
                                    df.precision = Convert.ToByte(schema.Rows[i]["NumericPrecision"]);
                                    df.scale = Convert.ToByte(schema.Rows[i]["NumericScale"]);
                                    break;
                                case "bit": case "boolean":
                                    entidad.addField(fieldTypes.Bool, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "datetime":
                                    entidad.addField(fieldTypes.DateTime, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "date":
                                    entidad.addField(fieldTypes.Date, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "time":
                                    entidad.addField(fieldTypes.Time, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "money":
                                    entidad.addField(fieldTypes.Decimal, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "smallmoney":
                                    entidad.addField(fieldTypes.Decimal, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "double":
                                case "float":
                                    entidad.addField(fieldTypes.Decimal, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "real":
                                    entidad.addField(fieldTypes.Decimal, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                                case "numeric":
                                    decimalField nf = entidad.addField(fieldTypes.Decimal, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false) as decimalField;
                                    nf.precision = Convert.ToByte(schema.Rows[i]["NumericPrecision"]);
                                    nf.scale = Convert.ToByte(schema.Rows[i]["NumericScale"]);
                                    break; 
                                case "byte":
                                case "tinyint":
                                    entidad.addField(fieldTypes.Short, fieldName, (bool)schema.Rows[i]["AllowDBNull"], false);
                                    break;
                            }
                        }
                        // Copies the value according to the field's own type, which may differ
                        // from the column's; DBNull always becomes a null value.
                        if (entidad.FieldExists(fieldName))
                        {
                            switch (entidad[fieldName].type)
                            {
                                case fieldTypes.Binary:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as binaryField).value = null;
                                    else
                                	{
                                    	// Calling GetBytes with a null buffer returns the field's
                                    	// length, which sizes the array before the second call
                                    	// copies the bytes.
                                    	long n = reader.GetBytes(i, 0, null, 0, 0);
                                    	(entidad[fieldName] as binaryField).value = new byte[n];
                                    	reader.GetBytes(i, 0, (entidad[fieldName] as binaryField).value, 0, (int)n);
                                    }
                                    break;
                                case fieldTypes.Bool:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as boolField).value = null;
                                    else
                                        (entidad[fieldName] as boolField).value = reader.GetBoolean(i);
                                    break;
                                case fieldTypes.Date:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as dateField).value = null;
                                    else
                                        (entidad[fieldName] as dateField).value = reader.GetDateTime(i);
                                    break;
                                case fieldTypes.DateTime:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as datetimeField).value = null;
                                    else
                                        (entidad[fieldName] as datetimeField).value = reader.GetDateTime(i);
                                    break;
                                case fieldTypes.Decimal:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as decimalField).value = null;
                                    else
                                        (entidad[fieldName] as decimalField).value = Convert.ToDecimal(reader.GetValue(i));
                                    break;
                                case fieldTypes.Entity:
                                    if (reader.IsDBNull(i))
                                    {
                                        (entidad[fieldName] as entityField).value = null;
                                    }
                                    else
                                    {
                                        // A reference column holds only the other row's key, so
                                        // the referenced entity becomes a stub with that sys_pk,
                                        // an empty guid and Header level; doLoad fills it in later
                                        // when the level is deep enough.
                                        if ((entidad[fieldName] as entityField).value as Entity == null)
                                            (entidad[fieldName] as entityField).value = entidad.NewObjectByType((entidad[fieldName] as entityField).entity);
                                        ((entidad[fieldName] as entityField).value as Entity).setControlFields(reader.GetInt32(i), "", DateTime.Now, DateTime.Now, 0, 0, false);
                                        ((entidad[fieldName] as entityField).value as Entity).setLoadLevel(loadLevel.Header);
                                    }
                                    break;
                                case fieldTypes.Int:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as intField).value = null;
                                    else
                                        (entidad[fieldName] as intField).value = reader.GetInt32(i);
                                    break;
                                case fieldTypes.Long:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as longField).value = null;
                                    else
                                        (entidad[fieldName] as longField).value = reader.GetInt64(i);
                                    break;
                                case fieldTypes.Short:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as shortField).value = null;
                                    else
                                        (entidad[fieldName] as shortField).value = reader.GetInt16(i);
                                    break;
                                case fieldTypes.String:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as stringField).value = null;
                                    else
                                        (entidad[fieldName] as stringField).value = reader.GetString(i);
                                    break;
                                case fieldTypes.Time:
                                    if (reader.IsDBNull(i))
                                        (entidad[fieldName] as timeField).value = null;
                                    else
                                        (entidad[fieldName] as timeField).value = Convert.ToDateTime(reader.GetValue(i));
                                    break;
                            }
                        }
                        break;
                }
            }
            // Applied after the loop so that the key, version and lock values come from the row;
            // the dirty flag is cleared after them, since filling fields is not an edit.
            entidad.setControlFields(sys_pk, sys_guid, sys_dtcreated, sys_timestamp, sys_recver, sys_lock, sys_deleted);
            entidad.setIsdirty(false);
            // Any control column missing from the SELECT, for example a projection of only data
            // columns, marks the entity Header instead of Basic.
            if (setted < 7)
                entidad.setLoadLevel(loadLevel.Header);
            else
                entidad.setLoadLevel(loadLevel.Basic);
            return true;
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Saves with no lock check and recursively, so referenced entities and child collections
        /// are written too.
        /// </summary>
        public bool save(Entity entidad)
        {
            return save(entidad, 0, true);
        }
        /// <summary>
        /// A save under a lock is not recursive; only this entity's row is written.
        /// </summary>
        public bool save(Entity entidad, int lockid)
        {
            return save(entidad, lockid, false);
        }
        public bool save(Entity entidad, bool Recursive)
        {
            return save(entidad, 0, Recursive);
        }
        public bool save(Childs col)
        {
            return save(col, true);
        }
        /// <summary>
        /// Deletes the removed items from the database, then saves each dirty item. Items removed
        /// before they were ever saved have no positive key and are skipped. It stops at the first
        /// failure, leaving earlier deletes and saves done unless a surrounding transaction is
        /// rolled back.
        /// </summary>
        public bool save(Childs col, bool Recursive)
        { 
            //Borramos los Removidos
            OleDbCommand cmd;
            List<Entity> l = (List<Entity>)col.getRemovedList();
            foreach(Entity entidad in l)
            {
                if (entidad.sys_pk > 0)
                {
                    cmd = ThisAccess.DBEngine.commandFactory("DELETE FROM " + entidad.table + " WHERE sys_pk=" + entidad.sys_pk.ToString());
                    try
                    {
                        // A delete that matched no row counts as failure, with LastException
                        // cleared to null to show there was no exception.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            ThisAccess.LastException.Exception = null;
                            return false;
                        }
                    }
                    catch (Exception E)
                    {
                        ThisAccess.LastException.Exception = E;
                        return false;
                    }
                }
            }
            // The FK column name is passed so that the item does not save its reference to the
            // parent again.
            foreach (Entity entidad in col)
            {
                if (entidad.isdirty)
                    if (!save(entidad, 0, Recursive, col.childsEntityFKey))
                        return false;
            }
            return true;
        }
        public bool save(Entity entidad, int lockid, bool Recursive)
        {
            return save(entidad, lockid, Recursive, "");
        }
        /// <summary>
        /// Writes one entity: checks the lock, saves referenced entities so their keys exist, then
        /// INSERTs if LoadLevel is Nothiing and otherwise UPDATEs guarded by sys_recver and
        /// sys_lock. Child collections are saved after the row. Read-only and unchanged entities
        /// return true without touching the database.
        /// </summary>
        private bool save(Entity entidad, int lockid, bool Recursive, string parentEntityName)
        {
            if (entidad.readOnly)
                return true;
            if (!entidad.isdirty)
                return true;
            // When a lock id is given it must be an active lock of this session on this table, as
            // checkLock decides, or nothing is written.
            if (lockid > 0)
            {
                if (!checkLock(lockid, entidad.table))
                {
                    ThisAccess.LastException.Exception = null;
                    return false;
                }
            }
            string strsql;
            OleDbCommand cmd;
            // References go first because the row being written stores their sys_pk; a referenced
            // entity still without a key would otherwise be written as NULL.
            if (Recursive)
            {
                //Salvamos primero las entidades referenciadas.
                foreach (IField f in entidad)
                {
                    if (f.type == fieldTypes.Entity)
                    {
                        // Skips the field that points back to the parent being saved by the
                        // calling collection, which is already being written.
                        if (parentEntityName.ToLower() != f.field.ToLower())
                        {
                            if ((f as entityField).value != null)
                                if (!save((f as entityField).value as Entity)) return false; //Entity Recursivo
                        }
                    }
                }
            }
            // One command carries both the SQL and its parameters; the field-list builders add
            // parameters to it while the text is being put together.
            cmd = ThisAccess.DBEngine.commandFactory();
            // Nothiing marks an entity that has never been read from or written to the database.
            if (entidad.LoadLevel == loadLevel.Nothiing)
                strsql = "INSERT INTO " + entidad.table + "(" + strInsertListFields(entidad) + ") VALUES(" + strInsertListValues(entidad, cmd) + ");";
            else
            {
                // strUpdateListFieldVale runs while this string is built and adds its @ parameters
                // before the guid parameter below. That order has to stay, because OleDb matches
                // parameters by position and the SET parameters come before the ? in the WHERE
                // clause.
                strsql = "UPDATE " + entidad.table + " SET " + strUpdateListFieldVale(entidad, cmd) + " WHERE sys_recver=" + entidad.sys_recver.ToString() + " AND (sys_pk=" + entidad.sys_pk.ToString() + " OR sys_guid=?)";
                // A null guid binds as "", so the row is matched by sys_pk alone.
                cmd.Parameters.AddWithValue("@sys_guid", entidad.sys_guid ?? "");
                // With a lock id the row must hold exactly that lock; without one it must be
                // unlocked, so a row locked by anyone blocks an unlocked save.
                if (lockid > 0)
                    strsql = strsql + " AND sys_lock=" + lockid.ToString();
                else
                    strsql += " AND (sys_lock) is null;";
            }
            cmd.CommandText = strsql;
            // Only this command gets ExecutionTimeout; the identity query below reuses the command
            // and so the same timeout.
            cmd.CommandTimeout = this.ExecutionTimeout;
            try
            {
                if (entidad.LoadLevel == loadLevel.Nothiing)
                {
                    cmd.ExecuteNonQuery();
                    // @@IDENTITY is read on the same connection right after the INSERT to get the
                    // generated sys_pk.
                    cmd.CommandText = "SELECT @@IDENTITY";
                    object res = cmd.ExecuteScalar();
                    if (res == null)
                    {
                        ThisAccess.LastException.Exception = null;
                        return false;
                    }
                    if (Convert.ToInt32(res) < 1)
                    {
                        ThisAccess.LastException.Exception = null;
                        return false;
                    }
                    // The new key is stored and the version reset to 0, matching the 0 written by
                    // the INSERT; Basic level makes later saves take the UPDATE path.
                    entidad.setControlFields(Convert.ToInt32(res), entidad.sys_guid, entidad.sys_dtcreated, entidad.sys_timestamp, 0, 0, false);
                    entidad.setLoadLevel(loadLevel.Basic);
                }
                else
                {
                    // Zero rows means a version mismatch, a missing row, or a lock that does not
                    // match, so the caller's copy is out of date or blocked.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        ThisAccess.LastException.Exception = null;
                        return false;
                    }
                    // Keeps the in-memory version equal to the sys_recver+1 the UPDATE wrote, so
                    // the next save's WHERE still matches.
                    entidad.setControlFields(entidad.sys_pk, entidad.sys_guid, entidad.sys_dtcreated, entidad.sys_timestamp, entidad.sys_recver + 1, entidad.sys_lock, entidad.sys_deleted);
                }
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            // Child collections are saved after the row exists; every field's dirty flag is
            // cleared as the loop passes it, even when a later collection save fails.
            foreach (IField f in entidad)
            {

                if (f.type == fieldTypes.Childs)
                    if (!save((f as Childs), Recursive))	//Collection Recursivo
                        return false;
                f.setIsdirty(false);
            }
            entidad.setIsdirty(false);

            return true;
        }
        /// <summary>
        /// True only when parentEntityName is non-empty and equals the entity's name exactly, case
        /// included.
        /// </summary>
        private bool isParentEntityReference(Entity entidad, string parentEntityName)
        {
            if (parentEntityName == null || parentEntityName == "")
                return false;
            if (entidad.name == parentEntityName)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Confirms that lockid is an active lock on the given table owned by the current session.
        /// The table name is first turned into its sys_catalog key, and an unknown table returns
        /// false. Returns true only when the lock query returns that same id.
        /// </summary>
        public bool checkLock(int lockid, string table)
        {
            object chkres;
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("SELECT sys_pk FROM sys_catalog WHERE objectname=?");
            cmd.Parameters.AddWithValue("@objectname", table ?? "");
            object res = cmd.ExecuteScalar();
            if (res == null)
            {
                ThisAccess.LastException.Exception = null;
                return false;
            }
            cmd.Connection = ThisAccess.DBEngine.ADONetConnection;
            cmd.Parameters.Clear();
            // The table key and lock id are concatenated as integers; the session guid goes
            // through the single ? parameter.
            cmd.CommandText = "SELECT sys_lockinfo.sys_pk FROM  sys_lockinfo INNER JOIN sys_session ON sys_lockinfo.sys_token=sys_session.sys_pk WHERE sys_table=" + Convert.ToInt32(res).ToString() + " AND sys_lockinfo.sys_pk=" + lockid.ToString() + " AND sys_session.sys_guid=? AND (sys_session.sys_deleted) IS NULL AND sys_lockinfo.sys_active=-1;";
            cmd.Parameters.AddWithValue("@token", ThisAccess.Session.Token ?? "");
            try
            {
                chkres = cmd.ExecuteScalar();
                if (chkres == null)
                {
                    ThisAccess.LastException.Exception = null;
                    return false;
                }
                // The scalar is cast straight to Int32, so the column has to come back as a 32-bit
                // integer.
                if ((Int32)chkres != lockid)
                {
                    ThisAccess.LastException.Exception = null;
                    return false;
                }
                return true;
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
        }
        /// <summary>
        /// Builds the SET list: always a new timestamp and sys_recver+1, then one assignment per
        /// dirty field. Binary and string values go in as parameters added to cmd in field order,
        /// while other types are written as literals through sqlValue.
        /// </summary>
        private string strUpdateListFieldVale(Entity entidad, OleDbCommand cmd)
        {
            string result = "sys_timestamp= (NOW()), sys_recver=sys_recver+1";
            string ss = "";
            foreach (IField f in entidad)
            {
                if (f.isdirty)
                {
                    if (f.type == fieldTypes.Binary)
                    {
                        // Parameter names come from the field's name and the column from its
                        // field; with positional binding only the order in which these are added
                        // matters.
                        result = result + ", " + (f as binaryField).field + "=@" + (f as binaryField).name;

                        if ((f as binaryField).value == null)
                            cmd.Parameters.Add("@" + (f as binaryField).name, OleDbType.VarBinary, 1).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@" + (f as binaryField).name, OleDbType.VarBinary, (f as binaryField).value.Length).Value = (f as binaryField).value;
                    }
                    else if (f.type == fieldTypes.String)
                    {
                        result = result + ", " + (f as stringField).field + "=@" + (f as stringField).name;
                        if ((f as stringField).value == null)
                            cmd.Parameters.Add("@" + (f as stringField).name, OleDbType.VarChar, 1).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@" + (f as stringField).name, OleDbType.VarChar, (f as stringField).value.Length).Value = (f as stringField).value;
                    }
                    else if (f.type == fieldTypes.Entity)
                    {
                        // A reference with no object or with an unsaved object (sys_pk of 0 or
                        // less) clears the foreign key to NULL.
                        ss = "NULL";
                        if ((f as entityField).value != null)
                        {
                            if (((f as entityField).value as Entity).sys_pk > 0)
                                ss = sqlValue(((f as entityField).value as Entity).sys_pk);
                        }
                        result = result + ", " + (f as entityField).field + "=" + ss;
                    }
                    else if ((f.type == fieldTypes.Childs))
                    {
                        //No se hace nada: las colecciones son relaciones de otro modo
                    }
                    else
                    {
                        // Date and Time fields are cut to their date or time part so the literal
                        // matches the column kind.
                        switch (f.type)
                        {
                            case fieldTypes.Date:
                                result = result + ", " + f.field + "=" + sqlValue(f.getValue(), true, false);
                                break;
                            case fieldTypes.Time:
                                result = result + ", " + f.field + "=" + sqlValue(f.getValue(), false, true);
                                break;
                            default:
                                result = result + ", " + f.field + "=" + sqlValue(f.getValue());
                                break;
                        }
                    }
                }
            }
            return result;
        }
        private string sqlValue(object v)
        {
            return sqlValue(v, false, false);
        }
        /// <summary>
        /// Turns a value into an SQL literal: null gives NULL, a Boolean gives 1 or 0, and a string
        /// is quoted with apostrophes doubled, so O'Neil becomes 'O''Neil'. A DateTime becomes
        /// 'yyyy-MM-dd HH:mm:ss', or just the date or time part. Anything else uses ToString with
        /// commas turned into periods.
        /// </summary>
        private string sqlValue(object v, bool onlyDate, bool onlyTime)
        {
            if (v == null)
                return "NULL";
            // Matching uses the lowercased runtime type name, so System.Boolean arrives as
            // "boolean".
            switch (v.GetType().Name.ToLower())
            {
                case "bool":
                case "boolean":
                    if ((Boolean)v) return "1"; else return "0";
                case "string":
                    return "'" + v.ToString().Replace("'", "''") + "'";
                case "datetime":
                    if (onlyDate)
                        return "'" + ((DateTime)v).Year.ToString("0000") + "-" + ((DateTime)v).Month.ToString("00") + "-" + ((DateTime)v).Day.ToString("00") + "'";
                    if (onlyTime)
                        return "'" + ((DateTime)v).Hour.ToString("00") + ":" + ((DateTime)v).Minute.ToString("00") + ":" + ((DateTime)v).Second.ToString("00") + "'";
                    return "'" + ((DateTime)v).Year.ToString("0000") + "-" + ((DateTime)v).Month.ToString("00") + "-" + ((DateTime)v).Day.ToString("00") + " " + ((DateTime)v).Hour.ToString("00") + ":" + ((DateTime)v).Minute.ToString("00") + ":" + ((DateTime)v).Second.ToString("00") + "'";
            }
            // Numbers format with the current culture, so a decimal 3.5 may come out as "3,5"; the
            // replacement turns it into "3.5" for SQL.
            return v.ToString().Replace(",", ".");
        }
        /// <summary>
        /// Builds the VALUES list in the same field order and under the same condition as
        /// strInsertListFields, so each value lines up with its column; the two methods must be
        /// changed together.
        /// </summary>
        private string strInsertListValues(Entity entidad, OleDbCommand cmd)
        {
            // These five values match the five fixed columns in strInsertListFields: guid,
            // creation and timestamp as NOW(), version 0 and no lock.
            string result = sqlValue(entidad.sys_guid) + " , NOW(), NOW(), 0, NULL";
            Boolean first = true;
            foreach (IField f in entidad)
            {
                // Required fields are written on a first insert even when unchanged, so they get
                // at least their current value.
                if (f.isdirty || (f.required && entidad.LoadLevel == loadLevel.Nothiing))
                {
                    if (f.type == fieldTypes.Binary)
                    {
                        result = result + ", @" + (f as binaryField).name;

                        if ((f as binaryField).value == null)
                            cmd.Parameters.Add("@" + (f as binaryField).name, OleDbType.VarBinary, 1).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@" + (f as binaryField).name, OleDbType.VarBinary, (f as binaryField).value.Length).Value = (f as binaryField).value;
                    }
                    else if (f.type == fieldTypes.String)
                    {
                        result = result + ", @" + (f as stringField).name;
                        if ((f as stringField).value == null)
                            cmd.Parameters.Add("@" + (f as stringField).name, OleDbType.VarChar,1).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@" + (f as stringField).name, OleDbType.VarChar, (f as stringField).value.Length).Value = (f as stringField).value;
                    }
                    else if (f.type == fieldTypes.Entity)
                    {
                        // Every reference field that passes the condition adds exactly one value,
                        // either the key or NULL, so the column count stays aligned.
                        if ((f as entityField).value != null) { 
                            if (((f as entityField).value as Entity).sys_pk > 0) 
                                result = result + ", " + sqlValue(((f as entityField).value as Entity).sys_pk); 
                            else result += ", NULL";
                        }
                        else result += ", NULL";
                    }
                    else if (f.type == fieldTypes.Childs)
                    {
                        //No se hace nada: las colecciones son relaciones de otro modo
                    }
                    else
                    {
                        switch (f.type)
                        {
                            case fieldTypes.Date:
                                result = result + ", " + sqlValue(f.getValue(), true,false);
                                break;
                            case fieldTypes.Time:
                                result = result + ", " + sqlValue(f.getValue(), false,true);
                                break;
                            default:
                                result = result + ", " + sqlValue(f.getValue());
                                break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Column list for the INSERT; it skips Childs fields, just as strInsertListValues adds
        /// nothing for them.
        /// </summary>
        private string strInsertListFields(Entity entidad)
        {
            string result = "sys_guid, sys_dtcreated, sys_timestamp, sys_recver, sys_lock";
            Boolean first = true;
            foreach (IField f in entidad)
            {
                if ((f.isdirty || (f.required && entidad.LoadLevel == loadLevel.Nothiing)) && f.type != fieldTypes.Childs)
                {
                    result = result + ", " + f.field;
                }
            }
            return result;
        }
        /// <summary>
        /// Soft delete: marks the row with sys_deleted=1 and keeps it. A row that matches nothing
        /// returns false with a null exception.
        /// </summary>
        public bool delete(string tablename, int sys_pk) {
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("UPDATE " + tablename + " SET sys_deleted=1 WHERE sys_pk=" + sys_pk.ToString());
            try
            {
                if (cmd.ExecuteNonQuery() == 0)
                {
                    ThisAccess.LastException.Exception = null;
                    return false;
                }
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Hard delete that removes the row only when its sys_deleted equals -1; any other row, or
        /// a missing one, leaves zero rows affected and returns false.
        /// </summary>
        public bool remove(string tablename, int sys_pk)
        {
            OleDbCommand cmd = ThisAccess.DBEngine.commandFactory("DELETE FROM " + tablename + " WHERE sys_deleted=-1 AND sys_pk=" + sys_pk.ToString());
            try
            {
                if (cmd.ExecuteNonQuery() == 0)
                {
                    ThisAccess.LastException.Exception = null;
                    return false;
                }
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            return true;
        }
        /// <summary>
        /// The open transaction is shared through DBEngine, so this reflects transactions started
        /// by any code using the same engine.
        /// </summary>
        public bool TransactionInProgress()
        {
            return ThisAccess.DBEngine.pcurrentTrans != null ? true : false;
        }
        /// <summary>
        /// Transactions do not nest: if one is already open this returns true and later reads and
        /// writes join it.
        /// </summary>
        public bool begin()
        {
            if (ThisAccess.DBEngine.pcurrentTrans != null )
                return true;
            try
            {
                ThisAccess.DBEngine.pcurrentTrans = ThisAccess.DBEngine.ADONetConnection.BeginTransaction();
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Commits and clears the shared transaction; with none open it fails and sets
        /// LastException to null.
        /// </summary>
        public bool commit()
        {
            if (ThisAccess.DBEngine.pcurrentTrans == null)
            {
                ThisAccess.LastException.Exception = null;
                return false;
            }
            try
            {
                ThisAccess.DBEngine.pcurrentTrans.Commit();
                // Cleared only after a successful commit, so a failed commit leaves the
                // transaction open for rollback.
                ThisAccess.DBEngine.pcurrentTrans = null;
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rolls back and clears the shared transaction; with none open it fails and sets
        /// LastException to null.
        /// </summary>
        public bool rollback()
        {
            if (ThisAccess.DBEngine.pcurrentTrans == null)
            {
                ThisAccess.LastException.Exception = null;
                return false;
            }
            try
            {
                ThisAccess.DBEngine.pcurrentTrans.Rollback();
                ThisAccess.DBEngine.pcurrentTrans = null;
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes a row lock and returns its sys_lockinfo key, or 0 on any failure. A sys_lockinfo
        /// row is recorded for the table, row and session, and its key is then written into the
        /// target row's sys_lock, which succeeds only if the row was unlocked. Without an open
        /// transaction it runs in its own, so a failed step leaves neither write behind.
        /// </summary>
        public int lockEntity(string tablename, int sys_pk)
        {
            string strsql;
            // A new GUID's string is 36 characters with four hyphens; removing them leaves exactly
            // the 32 hex digits kept here.
            string lockguid = System.Guid.NewGuid().ToString().Replace("-", "").ToLower().Substring(0, 32);
            bool localTrans = false;
            // localTrans records whether this method owns the transaction; only then does it
            // commit or roll back, and a caller's transaction is left for the caller.
            if (!TransactionInProgress())
            {
                if (!begin())
                    return 0;
                localTrans = true;
            }
            OleDbCommand cmd;

            try
            {
                // Unknown table names are not in sys_catalog, so no lock row is created and 0
                // comes back.
                cmd = ThisAccess.DBEngine.commandFactory("SELECT sys_pk FROM sys_catalog WHERE objectname=?");
                cmd.Parameters.AddWithValue("@objectname", tablename ?? "");
                object tableId = cmd.ExecuteScalar();
                if (tableId == null)
                {
                    ThisAccess.LastException.Exception = null;
                    if (localTrans) rollback();
                    return 0;
                }
                // The lock row stores the catalog key of the table, the locked row's sys_pk, the
                // session's TokenKey and an active flag of 1.
                strsql = "INSERT INTO sys_lockinfo (sys_guid,sys_dtcreated,sys_timestamp,sys_recver,sys_deleted,sys_lock,sys_table,sys_row,sys_token,sys_active)\r\n" +
                    "                    VALUES ('" + lockguid + "',NOW(),NOW(),0,0,NULL," + Convert.ToInt32(tableId).ToString() + "," + sys_pk.ToString() + "," + ThisAccess.Session.TokenKey.ToString() + ",1);";
                cmd = ThisAccess.DBEngine.commandFactory(strsql);
                cmd.ExecuteNonQuery();
                // @@IDENTITY on the same connection gives the sys_pk of the lock row just
                // inserted; it is the value returned as the lock id.
                cmd = ThisAccess.DBEngine.commandFactory("SELECT @@IDENTITY");
                cmd.ExecuteNonQuery();
                Object pkId = cmd.ExecuteScalar();
                if (pkId == null)
                {
                    ThisAccess.LastException.Exception = null;
                    if (localTrans) rollback();
                    return 0;
                }
                // The sys_lock IS NULL condition makes taking the lock conditional: a row already
                // locked, or a missing row, updates nothing.
                cmd.CommandText = "UPDATE " + tablename + " SET sys_lock=" + Convert.ToInt32(pkId).ToString() + " " +
                    "WHERE (sys_lock) IS NULL AND  sys_pk=" + sys_pk.ToString();
                // Anything other than exactly one updated row undoes the lock row too, when this
                // method owns the transaction.
                if (cmd.ExecuteNonQuery() != 1)
                {
                    if (localTrans) rollback();
                    return 0;
                }
                if (localTrans)
                {
                    if (!commit())
                    {
                        rollback();
                        return 0;
                    }
                }
                // Lock ids are positive identity values, so a successful lock can never return 0.
                return Convert.ToInt32(pkId);
            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                if (localTrans) rollback();
                return 0;
            }
        }
        /// <summary>
        /// Releases a lock held by this session: finds the table and row through sys_lockinfo,
        /// clears sys_lock only if the row still holds this lock id, then marks the lock row
        /// inactive. Returns false if the lock is not this session's or the row no longer holds it.
        /// </summary>
        public bool freeEntity(int lockID)
        {
            string strsql, tablename;
            int sys_pk;
            OleDbCommand cmd;
            // Filtering on the session's TokenKey means a session can only find, and so free, its
            // own locks.
            OleDbDataReader reader = getReader("SELECT sys_catalog.objectname, sys_lockinfo.sys_row FROM sys_lockinfo INNER JOIN sys_catalog ON sys_lockinfo.sys_table=sys_catalog.sys_pk WHERE sys_lockinfo.sys_token=" + ThisAccess.Session.TokenKey.ToString() + " AND sys_lockinfo.sys_pk=" + lockID.ToString());
            if (reader == null)
                return false;
            if (!reader.HasRows)
            {
                closeReader(reader);
                ThisAccess.LastException.Exception = null;
                return false;
            }
            reader.Read();
            tablename = reader.GetString(0);
            sys_pk = reader.GetInt32(1);
            closeReader(reader);

            // The sys_lock condition leaves the row alone if it has since been locked under a
            // different id.
            strsql = "UPDATE " + tablename + " SET sys_lock=NULL WHERE sys_pk=" + sys_pk.ToString() + " AND sys_lock=" + lockID.ToString();
            try
            {
                cmd = ThisAccess.DBEngine.commandFactory(strsql);
                // Exactly one row must change; otherwise the lock row stays active and false is
                // returned.
                if (cmd.ExecuteNonQuery() != 1)
                {
                    ThisAccess.LastException.Exception = null;
                    return false;
                }

            }
            catch (Exception E)
            {
                ThisAccess.LastException.Exception = E;
                return false;
            }
            // Reuses the command from the release; a failure while marking the lock row inactive
            // is ignored and the method still returns true.
            cmd.CommandText = "UPDATE sys_lockinfo SET sys_active=0 WHERE sys_pk=" + lockID.ToString();
            try {
                cmd.ExecuteNonQuery();
            }
            catch (Exception E)
            {
            }
            return true;
        }
        #endregion
    }
}
