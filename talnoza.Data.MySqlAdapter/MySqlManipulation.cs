/*
 * Maps Entity objects to MySQL rows and back. Loads go through getReader, which opens a reader on
 * the shared connection and enlists it in the current transaction. doLoad then reads the first row
 * into the entity with loadFromReader and, above level All, loads relationships and child
 * collections recursively at lower levels. Saves build an INSERT or an UPDATE from dirty fields,
 * guarded by sys_recver and sys_lock, then save child collections. The remaining methods do soft
 * and hard deletes, begin, commit and roll back one shared transaction, and record row locks in
 * sys_lockinfo. Failures return false or 0 and put the exception, or null, in
 * ThisAccess.LastException.
 */
using System;
using System.Data;
using System.Collections.Generic;
using talnoza.Data.DataModel;
using talnoza.Data.DataAccess;
using MySql.Data.MySqlClient;

namespace talnoza.Data.MySqlAdapter
{
    public class MySqlManipulation : Manipulation
    {
        #region LOAD FUNCTIONS
        /// <summary>
        /// Supplies the connection (DBEngine.ADONetConnection), the current transaction
        /// (DBEngine.pcurrentTrans), the session used for locks and the LastException slot. The
        /// constructor leaves it unset, so it must be assigned before any method is called.
        /// </summary>
        internal MySqlAccess ThisAccess;

        public MySqlManipulation()
        {
        }

        // load
        public bool load(Entity entidad)
        {
            // Each if tests the entity's level, not ll, so at most one of them changes ll. Header
            // becomes All, and All, Relationships and Childs1 step up one level each. Any other
            // level keeps Header, which doLoad treats as All.
            loadLevel ll = loadLevel.Header;

            /* the load process will always increment the loadLevel */
			if(entidad.LoadLevel==loadLevel.Header || ll==loadLevel.NoLoad)
				ll = loadLevel.All;

            if (entidad.LoadLevel == loadLevel.All)
                ll = loadLevel.Relationships;

            if (entidad.LoadLevel == loadLevel.Relationships)
                ll = loadLevel.Childs1;

            if (entidad.LoadLevel == loadLevel.Childs1)
                ll = loadLevel.Childs2;

			// An entity with no positive sys_pk is looked up by sys_guid. That overload takes a
			// value containing '=' as a WHERE expression rather than as a guid.
			if(entidad.sys_pk<1) // new entity
				return load(entidad,entidad.sys_guid,ll);
			else // existing entity
				return load(entidad,entidad.sys_pk,ll);
		}

		public bool load(Entity entidad,int sys_pk)
		{
			// At level All, doLoad stops after the row's own columns, so no relationships or
			// children are read.
			return doLoad(entidad, loadLevel.All,getReader("SELECT * FROM "+entidad.table+" WHERE sys_pk="+sys_pk.ToString()+" LIMIT 1;"));
		}

		public bool load(Entity entidad,int sys_pk, loadLevel LoadLevel)
		{
			return doLoad(entidad, LoadLevel,getReader("SELECT * FROM "+entidad.table+" WHERE sys_pk="+sys_pk.ToString()+" LIMIT 1;"));
		}

		/// <summary>
		/// The parent and the name of its foreign-key field let doLoad point that relationship at
		/// the parent already in memory. This keeps parent and child from loading each other over
		/// and over.
		/// </summary>
		private bool load(Entity entidad,int sys_pk,loadLevel LoadLevel,Entity parent,string parentFK)
		{
			return doLoad(entidad,LoadLevel,getReader("SELECT * FROM "+entidad.table+" WHERE sys_pk="+sys_pk.ToString()+" LIMIT 1;"),parent,parentFK);
		}

		/* load an entity dynamically
		 */
		public bool load(Entity entidad,string guid_or_expr)
		{
			// A value containing '=' is used verbatim as the WHERE clause, with no LIMIT, and
			// doLoad keeps only the first row. For example, "code='A1'" gives SELECT * FROM t
			// WHERE code='A1'. Any other value is bound to @sys_guid.
			if(guid_or_expr.IndexOf("=")>=0)
				return doLoad(entidad, loadLevel.All,getReader("SELECT * FROM "+entidad.table+" WHERE "+guid_or_expr));
			return doLoad(entidad, loadLevel.All,getReader("SELECT * FROM "+entidad.table+" WHERE sys_guid=@sys_guid LIMIT 1;",guid_or_expr));
		}

		public bool load(Entity entidad,string guid_or_expr,loadLevel LoadLevel)
		{
			if(guid_or_expr.IndexOf("=")>=0)
				return doLoad(entidad,LoadLevel,getReader("SELECT * FROM "+entidad.table+" WHERE "+guid_or_expr));
			return doLoad(entidad,LoadLevel,getReader("SELECT * FROM "+entidad.table+" WHERE sys_guid=@sys_guid LIMIT 1;",guid_or_expr));
		}

		/*
		 * Tries to detect a reasonable load level for the collection
		 * by following these steps:
		 * 1 - Does the collection have loadLevel set to NoLoad or Header? => All
		 * 2 - Is the collection loadLevel set to All ? => Relationships
		 * 3 - Is the collection loadLevel set to Relationships ? => Childs1
		 * 4 - Is the collection loadLevel set to Childs1 ? => Childs2
		 * 5 - Is the collection loadLevel set to Childs2 ? => Childs2
		 * Otherwise nothing is loaded
		 */
		public bool load(Childs col)
		{
            // 1
			if(col.LoadLevel==loadLevel.NoLoad || col.LoadLevel==loadLevel.Header)
				return load(col,loadLevel.All);

  			// 2
  			 if(col.LoadLevel==loadLevel.All) 
				return load(col,loadLevel.Relationships);

  			// 3
  			 if(col.LoadLevel==loadLevel.Relationships) 
				return load(col,loadLevel.Childs1);

  			// 4
  			 if(col.LoadLevel==loadLevel.Childs1) 
				return load(col,loadLevel.Childs2);

  			// 5
  			 if(col.LoadLevel==loadLevel.Childs2) 
				return load(col,loadLevel.Childs2);

  			return false;
		}
		
		/// <summary>
		/// With no NewItem factory, childsEntityType is used as the table name. Otherwise one item
		/// is built only to read its table. If that throws, the name is "", the SELECT fails and
		/// load returns false.
		/// </summary>
		private string getTableName(Childs col)
		{
			if(col.NewItem==null) return col.childsEntityType;
			try
			{
				return (col.NewItem() as Entity).table;
			}
			catch(Exception)
			{
				return "";
			}
		}

		/* process the new childs rows
		 * you can load the cols in differents loadLevel
		 */
		public bool load(Childs col, loadLevel LoadLevel)
		{
			string sql = "";
			// The collection is cleared first, so after a failed query it is left empty rather
			// than holding earlier items.
			col.clear();
			if(LoadLevel==loadLevel.NoLoad || LoadLevel==loadLevel.Header)
				LoadLevel = loadLevel.All;
			
			// Children are the rows whose foreign-key column equals the parent's sys_pk. For a
			// parent not yet saved (sys_pk 0), this looks for rows whose foreign key is 0.
			sql = "SELECT * FROM "+getTableName(col)+" WHERE "+col.childsEntityFKey+"="+col.parent.sys_pk.ToString()+";";

			MySqlDataReader reader = getReader(sql);
			if(reader==null) return false;
			// Each row becomes a new item, either a generic Entity of childsEntityType or one from
			// NewItem, filled from the reader's current row. The result of loadFromReader is not
			// checked.
			while(reader.Read())
			{
				Object obj;

				if(col.NewItem==null)
				{
					obj = new Entity(col.childsEntityType);
				}
				else
				{
					obj = col.NewItem();
				}
				
				loadFromReader( obj as Entity,reader);
				col.add(obj);
			}        

			// The reader has to be closed before the per-child loads below, because a
			// MySqlConnection allows only one open reader at a time.
			closeReader(reader);

  			if(LoadLevel==loadLevel.All) return true;

  			// Above All, each child is read again by its sys_pk at the same level, one query per
  			// child. The parent is passed along so the child's back-reference is set to it instead
  			// of being loaded.
  			foreach(Entity entidad in col)
  				load(entidad,entidad.sys_pk,LoadLevel,col.parent,col.childsEntityFKey);

  			return true;
		}

		/* process a sql sintax expression and processes the row loading
		 * data to the entidad object */
		private bool doLoad(Entity entidad, loadLevel LoadLevel,MySqlDataReader reader)
		{
			return doLoad( entidad, LoadLevel, reader,null, "");
		}

		/// <summary>
		/// Uses only the first row of the reader. NoLoad and Header are treated as All, which ends
		/// the recursion. Above All, related entities load one level lower and child collections
		/// two levels lower, with sumLoadLevel keeping each level in range.
		/// </summary>
		private bool doLoad(Entity entidad, loadLevel LoadLevel, MySqlDataReader reader,Entity parent,string parentFKey)
		{
  			/* Determine LoadLevel */
  			if(LoadLevel==loadLevel.NoLoad || LoadLevel==loadLevel.Header)
  				LoadLevel = loadLevel.All;
			
  			/* if the Data Reader is nul => error */
			if(reader == null) return false;

			/* No rows readed */
			if(reader.HasRows)
			{
				// HasRows is tested first, so an empty result closes the reader and returns false
				// without clearing or changing the entity.
				reader.Read();
			}
			else
			{
				closeReader(reader);
				return false;
			}

				
			/* move to load recognized fields */
			try
			{
				if( !loadFromReader(entidad, reader))
				{
					closeReader(reader);
					return false;
				}
			}
			catch(Exception err)
			{
				closeReader(reader);
				// Exceptions thrown while reading the columns are stored in LastException rather
				// than rethrown.
				ThisAccess.LastException.Exception = err;
				return false;
			}
			// The reader is closed before recursing, since every nested load opens its own reader
			// on the same connection.
			closeReader(reader);

  			/* All done */
  			if(LoadLevel==loadLevel.All) return true;

  			/* process relations, if exists */
			foreach(IField x in entidad)
			{

				// The field whose name equals parentFKey (a case-sensitive comparison) is pointed
				// at the parent object. Every other relationship is created if needed and loaded
				// by the sys_pk that loadFromReader put on it. A failed load is ignored and leaves
				// that entity at Header.
				if(x.type==fieldTypes.Relationship)
				{

					/* process relation only if it is a parent <> child relation */
					if(x.field==parentFKey && parent!=null)
					{
						((entityField)x).value = parent;
					}
					else
					{
  						if( ((entityField)x).value==null)							
							((entityField)x).value = entidad.NewObjectByType(((entityFieldDef)x).entity);

						load((Entity)((entityField)x).value, ((Entity)((entityField)x).value).sys_pk, sumLoadLevel(LoadLevel,-1));
					}
  
				}
  
				/* process childs */
				if(x.type==fieldTypes.Childs)
				{
					// Child collections load two levels below this entity. load(Childs, level)
					// turns NoLoad or Header into All.
					load( (Childs)x, sumLoadLevel(LoadLevel,-2));
				} 
			}

  			return true;
		}

		/// <summary>
		/// Errors from Close are swallowed, so cleanup on an error path cannot replace the result
		/// or the exception already recorded.
		/// </summary>
		private void closeReader(MySqlDataReader reader)
		{
			try
			{
				reader.Close();
			}
			catch(Exception)
			{}
		}

		/// <summary>
		/// Adds x to the level's integer value and clamps the sum to 0..5. For example, a level
		/// worth 1 with x = -2 gives -1, which is clamped to 0.
		/// </summary>
		private loadLevel sumLoadLevel(loadLevel current, int x)
		{
		int l = (int)current;

			l += x;
			if(l<0) l=0;
			if(l>5) l= 5;

			return (loadLevel)l;
		}

		/* get a MySqlDataReader for any query */
		private MySqlDataReader getReader(string sql)
		{
			return getReader(sql, null);
		}

		/* get a MySqlDataReader for a query with an optional @sys_guid parameter */
		private MySqlDataReader getReader(string sql, string guid)
		{
  			MySqlDataReader reader;
			MySqlCommand command = new MySqlCommand();

			command.Connection = ThisAccess.DBEngine.ADONetConnection;

			if(ThisAccess.DBEngine.pcurrentTrans!=null)
  				command.Transaction = ThisAccess.DBEngine.pcurrentTrans;

			command.CommandText = sql;

			if(guid!=null)
				command.Parameters.AddWithValue("@sys_guid", guid);

			try
			{
				reader = command.ExecuteReader();
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return null;
			}

			return reader;
		}

		/// <summary>
		/// The object must be a MySqlDataReader already positioned on a row (for example after
		/// Read). A reader of another type throws InvalidCastException.
		/// </summary>
		public bool load(Entity entidad, Object reader)
		{
			return loadFromReader(entidad,(MySqlDataReader)reader);
		}

		/// <summary>
		/// Fills the entity from the row the reader is already on; it never calls Read. Schema rows
		/// come in column order, so schema row i matches reader ordinal i. The seven sys_ control
		/// columns go into locals and are counted in flag. Every other column is matched to a
		/// field, or added as one, and copied according to the field's type.
		/// </summary>
		private bool loadFromReader(Entity entidad, MySqlDataReader reader)
		{
			if(reader==null) return false;

			if(!reader.HasRows) return false;

			DataTable extraerFields = reader.GetSchemaTable();
			int sys_pk=0;
			string sys_guid = "";
			// These defaults are used for any control column the query does not return.
			DateTime sys_dtcreated = System.DateTime.Now;
			DateTime sys_timestamp = System.DateTime.Now;
			int sys_recver = 0;
			int sys_lock = 0;
			bool sys_deleted = false;

			byte flag = 0;

			entidad.clear();

			string camponom;
			IField campotemp;
			
			for(int i=0;i<extraerFields.Rows.Count;i++)
			{
				camponom = extraerFields.Rows[i]["ColumnName"].ToString();

				switch(camponom.ToLower())
				{
					
					case "sys_pk":
						sys_pk = reader.GetInt32(i);
						flag++;
						break;
					case "sys_guid":
						sys_guid = reader.GetString(i);
						flag++;
						break;
					case "sys_dtcreated":
						sys_dtcreated = reader.GetDateTime(i);
						flag++;
						break;
					case "sys_timestamp":
						sys_timestamp = reader.GetDateTime(i);
						flag++;
						break;
					case "sys_recver":

						sys_recver =  reader.IsDBNull(i)?0:reader.GetInt32(i) ;
						flag++;
						break;
					case "sys_lock":
						sys_lock = reader.IsDBNull(i)?0:reader.GetInt32(i) ;
						flag++;
						break;
					case "sys_deleted":
						sys_deleted = reader.IsDBNull(i)?false:reader.GetBoolean(i);
						flag++;
						break;
					default: // must be a user field

						/* Always suplex the base and do not rely on the database model */
						if(!entidad.FieldExists(camponom))
						{
							// A column that is not a field name is passed to NameOfField. An empty
							// result means no field matches, and the column is then added below as
							// a new field built from the schema.
							camponom = entidad.NameOfField(camponom);
						}

						if(camponom=="")
						{
							camponom = extraerFields.Rows[i]["ColumnName"].ToString();

							// The provider type is cast to MySqlDbType and its enum name
							// lowercased, so VarChar gives "varchar" and NewDecimal gives
							// "newdecimal". A type with no case here adds no field. FieldExists
							// then stays false below, and the column's value is skipped.
							switch(((MySqlDbType)extraerFields.Rows[i]["ProviderType"]).ToString().ToLower())
							{
								case "varchar":
									// String and binary fields take their size from ColumnSize,
									// and decimal fields take precision and scale from the schema.
									// All added fields use AllowDBNull as their nullability and
									// false for the last argument.
									campotemp = entidad.addField(fieldTypes.String,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									((stringField)campotemp).size = (int)extraerFields.Rows[i]["ColumnSize"];
									break;
								case "blob":
								case "longblob":
									campotemp = entidad.addField(fieldTypes.Binary,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									((binaryField)campotemp).size = (int)extraerFields.Rows[i]["ColumnSize"];
									break;
								case "smallint": case "int16": entidad.addField(fieldTypes.Short,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "int": case "int32": entidad.addField(fieldTypes.Integer,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "bigint" : case "int64": entidad.addField(fieldTypes.Long,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "decimal": case "newdecimal":
									campotemp = entidad.addField(fieldTypes.Decimal,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									((decimalField)campotemp).precision = Convert.ToByte(extraerFields.Rows[i]["NumericPrecision"]);
									((decimalField)campotemp).scale = Convert.ToByte(extraerFields.Rows[i]["NumericScale"]);
									break;
									case "bit": entidad.addField(fieldTypes.Boolean,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "datetime" : entidad.addField(fieldTypes.DateTime,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "date" : entidad.addField(fieldTypes.Date,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "time" : entidad.addField(fieldTypes.Time,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "money" : entidad.addField(fieldTypes.Decimal,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "smallmoney" : entidad.addField(fieldTypes.Decimal,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								// Floating columns become Decimal fields. Their values are later
								// converted with Convert.ToDecimal.
								case "double" : case "float" : entidad.addField(fieldTypes.Decimal,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "real" : entidad.addField(fieldTypes.Decimal,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;
								case "numeric":
									campotemp = entidad.addField(fieldTypes.Decimal,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									((decimalField)campotemp).precision = Convert.ToByte(extraerFields.Rows[i]["NumericPrecision"]);
									((decimalField)campotemp).scale = Convert.ToByte(extraerFields.Rows[i]["NumericScale"]);
									break;
									case "byte" : case "tinyint" : entidad.addField(fieldTypes.Short,camponom,(bool)extraerFields.Rows[i]["AllowDBNull"],false);
									break;

							}

							
						}

						// Values are copied by the field's declared type, not the column's, and a
						// database NULL sets the field to null.
						if(entidad.FieldExists(camponom))
						{
							switch(entidad[camponom].type)
							{
								case fieldTypes.Binary:
									// GetBytes with a null buffer returns the column's length in
									// bytes. The array is sized to that length and filled by the
									// second call. The (int) cast keeps a single read within int
									// range.
									if(reader.IsDBNull(i))
										((binaryField)entidad[camponom]).value = null;
									else
									{
										// get the total bytes from the DB
										long lb = reader.GetBytes(i,0,null,0,0);
										// initialize the FIELD byte[] array
										((binaryField)entidad[camponom]).value = new byte[lb];
										// loadat the binary array from the DB starting at Offset 0
										reader.GetBytes(i,0,((binaryField)entidad[camponom]).value,0,(int)lb);
									}
									break;
								case fieldTypes.Boolean:
									if(reader.IsDBNull(i))
										((boolField)entidad[camponom]).value = null;
									else
										((boolField)entidad[camponom]).value = reader.GetBoolean(i);                  
									break;
								case fieldTypes.Date:
									if(reader.IsDBNull(i))
										((dateField)entidad[camponom]).value = null;
									else
										((dateField)entidad[camponom]).value = reader.GetDateTime(i);
									break;
								case fieldTypes.DateTime:
									if(reader.IsDBNull(i))
										((datetimeField)entidad[camponom]).value = null;
									else
										((datetimeField)entidad[camponom]).value = reader.GetDateTime(i);
									break;
								case fieldTypes.Decimal:
									if(reader.IsDBNull(i))
										((decimalField)entidad[camponom]).value = null;
									else
										((decimalField)entidad[camponom]).value = Convert.ToDecimal( reader.GetValue(i));
									break;
								// Only the foreign-key integer is read here. The related entity is
								// created if missing and given that value as its sys_pk, a blank
								// guid and Header level. doLoad can later load it fully by that
								// key.
								case fieldTypes.Relationship:
									if(reader.IsDBNull(i))
    {									((entityField)entidad[camponom]).value=null;
    								}
		
									else
									{
  										if(((entityField)entidad[camponom]).value==null)	
		    								((entityField)entidad[camponom]).value = entidad.NewObjectByType(((entityFieldDef)entidad[camponom]).entity);
			    						((Entity)((entityField)entidad[camponom]).value).setControlFields(reader.GetInt32(i),"",DateTime.Now,DateTime.Now,0,0,false);
			    						((Entity)((entityField)entidad[camponom]).value).setLoadLevel(loadLevel.Header);
									}
									break;
								case fieldTypes.Integer:
									if(reader.IsDBNull(i))
										((intField)entidad[camponom]).value = null;
									else
										((intField)entidad[camponom]).value = reader.GetInt32(i);
									break;
								case fieldTypes.Long:
									if(reader.IsDBNull(i))
										((longField)entidad[camponom]).value = null;
									else
										((longField)entidad[camponom]).value = reader.GetInt64(i);
									break;
								case fieldTypes.Short:
									if(reader.IsDBNull(i))
										((shortField)entidad[camponom]).value = null;
									else
										((shortField)entidad[camponom]).value = reader.GetInt16(i);
									break;
								case fieldTypes.String:
									if(reader.IsDBNull(i))
										((stringField)entidad[camponom]).value = null;
									else
										((stringField)entidad[camponom]).value = reader.GetString(i);
									break;
								case fieldTypes.Time:
									if(reader.IsDBNull(i))
										((timeField)entidad[camponom]).value = null;
									else
										((timeField)entidad[camponom]).value = Convert.ToDateTime("1753-01-01 " + reader.GetValue(i));
									break;
							}
						}
						break;
				}

			}

			// Control fields are set only after all columns are read, since they are gathered into
			// locals. The dirty flag is then cleared, so save() treats the freshly loaded entity
			// as unchanged and skips it until a field is modified.
			entidad.setControlFields(sys_pk,sys_guid,sys_dtcreated,sys_timestamp,sys_recver,sys_lock,sys_deleted);
      			entidad.setIsdirty(false); // must be false
      			// All seven control columns must be present for level All. For example, a query
      			// returning only sys_pk and name gives flag 1 and level Header.
      			if(flag<7)
				entidad.setLoadLevel(loadLevel.Header);
			else
				entidad.setLoadLevel(loadLevel.All);

      			return true;
  		}																									
        #endregion

        #region SAVE Functions

		/* save, same as save(entidad,0,true)
		 * */
		public bool save(Entity entidad)
		{
			// The defaults are no lock check and recursion into related entities.
			return save(entidad,0,true);
		}

		/* save, same as save(entidad,lockid,false)
		 * */
		public bool save(Entity entidad, int lockid)
		{
			// Without recursion, related entities are not saved first. Child collections are still
			// saved after the row.
			return save(entidad,lockid,false);
		}

		/* save, same as save(entidad,0,Recursive) */
		public bool save(Entity entidad, bool Recursive)
		{
			return save(entidad,0,Recursive);
		}

		/* save, same as save(col,true) */
		public bool save(Childs col)
		{
			return save(col,true);
		}

		/* save a childs collection: deletes the removed items
		 * and saves the dirty ones */
		public bool save(Childs col, bool Recursive)
		{
			MySqlCommand cmd;
			// Removed items are hard-deleted with DELETE, not marked with sys_deleted. Items that
			// were never saved (sys_pk < 1) need no statement.
			List<Entity> removed = (List<Entity>)col.getRemovedList();

			foreach(Entity entidad in removed)
			{
				if(entidad.sys_pk>0)
				{
					cmd = ThisAccess.DBEngine.commandFactory("DELETE FROM "+entidad.table+" WHERE sys_pk="+entidad.sys_pk.ToString()+";");

					try
					{
						// Zero affected rows counts as failure, with LastException set to null.
						// The loop stops at the first failure, and deletes already run stay in
						// place unless the caller's transaction is rolled back.
						if(cmd.ExecuteNonQuery()==0) {ThisAccess.LastException.Exception=null;return false;}
					}
					catch(Exception err)
					{
						ThisAccess.LastException.Exception = err;
						return false;
					}
				}
			}

			foreach(Entity entidad in col)
			{
				// Only dirty items are saved. The foreign-key field name is passed so the save
				// does not recurse back into the parent through that relationship.
				if(entidad.isdirty)
					if(!save(entidad,0,Recursive,col.childsEntityFKey)) return false;
			}

			return true;
		}

		/* save, save entiy
		 * use Recursive=true to save childs too*/
		public bool save(Entity entidad,int lockid, bool Recursive)
		{
			return save( entidad, lockid, Recursive,"");
		}

		/// <summary>
		/// Returns true without writing when the entity is read-only or not dirty. In that case its
		/// child collections are not visited either. With Recursive set, related entities are saved
		/// first so their sys_pk exists for the foreign-key value. The row is then inserted or
		/// updated, and child collections are saved last.
		/// </summary>
		private bool save(Entity entidad,int lockid, bool Recursive,string parentEntityName)
		{
			MySqlCommand cmd;
			IField cmpTmp;
			Object ret;

  			/* if readOnly is active, just assume that entity is well saved */
  			if(entidad.readOnly)
    				return true;

			/* if isdirty is false, just ignore the request and returns true, assuming that entity is saved */
			if(!entidad.isdirty)
				return true;

  			// With a positive lockid, checkLock must confirm that this session holds that active
  			// lock on the table before anything is written. With lockid 0 the check is skipped,
  			// and the UPDATE below then requires the row to be unlocked.
  			if(lockid>0)
				if(!checkLock(lockid,entidad.table))
				{
					ThisAccess.LastException.Exception=null;
					return false;
				}

  			// save the related entities first if needed
  			if(Recursive)
  			{
  				// Each related entity is saved through save(Entity), which is recursive with no
  				// lock, so any error stops the whole save before this row is written. The parent
  				// link is skipped by comparing field names without regard to case.
  				foreach(IField fld in entidad)
  				{
  					if(fld.type==fieldTypes.Relationship)
  					{
							if(parentEntityName.ToLower()!=fld.field.ToLower())		
							{
  								if( ((entityField)fld).value!=null)
									if(!save((Entity)((entityField)fld).value))
										return false;
								}
						}
  				}
  			}

  			cmd = ThisAccess.DBEngine.commandFactory();

  			string sql;

  			// Only an entity that was never loaded or inserted (NoLoad) is inserted. Any other
  			// level means the row exists and is updated.
  			if(entidad.LoadLevel == loadLevel.NoLoad)
  			{
  				sql = "INSERT INTO "+entidad.table+"("+strInsertListFields(entidad)+") VALUES("+strInsertListValues(entidad,cmd)+");";
  			}
  			else
  			{
  				// The UPDATE matches only the version that was read. For example, an entity loaded
  				// with sys_recver 3 whose row has since been saved by another user (now 4) matches
  				// no row, and the save returns false.
  				sql = "UPDATE "+entidad.table+" SET "+strUpdateListFieldVale(entidad,cmd)+" WHERE sys_recver="+entidad.sys_recver.ToString() +" AND (sys_pk="+entidad.sys_pk.ToString()+" OR sys_guid=@sys_guid)";
  				// The guid is bound as a parameter. A null guid becomes DBNull, which never
  				// matches through '=', leaving sys_pk as the only match.
  				cmd.Parameters.AddWithValue("@sys_guid", (object)entidad.sys_guid ?? System.DBNull.Value);
                if (lockid > 0)
                    sql += " AND sys_lock=" + lockid.ToString() + ";";
                else
                    sql += " AND (sys_lock) is null;";
  			}

			cmd.CommandText = sql;

			try
			{
				if(entidad.LoadLevel == loadLevel.NoLoad)
				{
  					cmd.ExecuteNonQuery();

					// LastInsertedId is the new row's auto-increment key. A missing key or one
					// below 1 counts as failure.
					ret = cmd.LastInsertedId;

					if(ret==null) {ThisAccess.LastException.Exception=null;return false;}

					if(Convert.ToInt32(ret)<1) {ThisAccess.LastException.Exception=null;return false;}

					// Local state mirrors the INSERT: recver 0, lock 0 for the NULL column, and
					// level All so the next save issues an UPDATE. The local dates keep their old
					// values, not the server's NOW().
					entidad.setControlFields(Convert.ToInt32(ret),entidad.sys_guid,entidad.sys_dtcreated,entidad.sys_timestamp,0,0,false);
					entidad.setLoadLevel(loadLevel.All);
					
				}
				else
				{
					if(cmd.ExecuteNonQuery()==0) {ThisAccess.LastException.Exception=null;return false;}
					// The local version is raised by one to match sys_recver=sys_recver+1 in the
					// SET list, so the next UPDATE from this object still matches.
					entidad.setControlFields(entidad.sys_pk,entidad.sys_guid,entidad.sys_dtcreated,entidad.sys_timestamp,entidad.sys_recver+1,entidad.sys_lock,entidad.sys_deleted);
				}

			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
			}

			// process childs
			foreach(IField fld in entidad)
			{
  				// Child collections are saved whatever Recursive is; Recursive is only passed
  				// down. They come after the row so a child's relationship to this entity can write
  				// its new sys_pk. If one fails, the row stays written and the remaining fields and
  				// the entity stay dirty.
  				if(fld.type==fieldTypes.Childs)
  					if(!save((Childs)fld,Recursive)) return false;
  				fld.setIsdirty(false); // reset isdirty !! the entity was saved successfully 
			}


			// reset isdirty !! the entity was saved successfully
			entidad.setIsdirty(false);
  			// all done
			return true;
		}

		/// <summary>
		/// True only when a non-empty name equals the entity's name, compared with case.
		/// </summary>
		private bool isParentEntityReference(Entity entidad,string parentEntityName)
		{
			if(parentEntityName==null || parentEntityName=="") return false;

			if(entidad.name==parentEntityName)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks up the table's id in sys_catalog by name, then requires an active sys_lockinfo row
		/// with that id and this table. The lock's owner (sys_token, joined to sys_session.sys_pk)
		/// must be a session that is not deleted and whose sys_guid equals the current session
		/// token.
		/// </summary>
		public bool checkLock(int lockid, string table)
		{
			object ret;


			MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("SELECT sys_pk FROM sys_catalog WHERE objectname=@objectname;");
			cmd.Parameters.AddWithValue("@objectname",table);

			object tableid = cmd.ExecuteScalar();

			if(tableid==null)
			{
				ThisAccess.LastException.Exception=null;
				return false;
			}

			// The command is reused for the second query, so its connection is set again and the
			// @objectname parameter is removed.
			cmd.Connection = ThisAccess.DBEngine.ADONetConnection;
			cmd.Parameters.Clear();

  			cmd.CommandText = "SELECT sys_lockinfo.sys_pk FROM  sys_lockinfo INNER JOIN sys_session ON sys_lockinfo.sys_token=sys_session.sys_pk WHERE sys_table="+Convert.ToInt32(tableid).ToString()+
				" AND sys_lockinfo.sys_pk="+lockid.ToString()+" AND sys_session.sys_guid=@token AND (sys_session.sys_deleted) IS NULL AND sys_lockinfo.sys_active=1;";
			cmd.Parameters.AddWithValue("@token",ThisAccess.Session.Token);
			try
			{

			ret = cmd.ExecuteScalar();

			if(ret==null)
			{
				ThisAccess.LastException.Exception=null;
				return false;
			}
				
			
			// The returned key must equal lockid, so any other result fails with LastException set
			// to null.
			if(((int)ret)!=lockid)
			{
				ThisAccess.LastException.Exception=null;
				return false;
			}

  			return true;
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception=err;
				return false; 
			}
		}

		/// <summary>
		/// Every UPDATE bumps sys_timestamp and sys_recver. Only dirty fields are added after that,
		/// and Childs fields are never written.
		/// </summary>
		private string strUpdateListFieldVale(Entity entidad,MySqlCommand cmd)
		{
			string str = "sys_timestamp=NOW(), sys_recver=sys_recver+1";

			string vale = "";

			foreach(IField fld in entidad)
			{
        			if(fld.isdirty)
        			{
					/* binary field */
					if(fld.type==fieldTypes.Binary)
					{
						// The column is the field's field value, and the parameter is @ plus its
						// name. A null value is sent as DBNull with size 1, and bytes go with
						// their own length.
						str = str + ", "+((binaryField)fld).field+"=@"+((binaryField)fld).name;
        					if(((binaryField)fld).value==null)
							cmd.Parameters.Add("@"+((binaryField)fld).name, MySqlDbType.VarBinary,1).Value = System.DBNull.Value;
						else
							cmd.Parameters.Add("@"+((binaryField)fld).name, MySqlDbType.VarBinary,((binaryField)fld).value.Length).Value = ((binaryField)fld).value;
        				}

					/* string field */
					if(fld.type==fieldTypes.String)
					{
						str = str + ", "+((stringField)fld).field+"=?"+((stringField)fld).name;
        					if(((stringField)fld).value==null)
							cmd.Parameters.Add("@"+((stringField)fld).name, MySqlDbType.VarChar,1).Value = System.DBNull.Value;
						else
							cmd.Parameters.Add("@"+((stringField)fld).name, MySqlDbType.VarChar,((stringField)fld).value.Length).Value = ((stringField)fld).value;
        				}

					/* entity field - just get the sys_pk if present, or null if it is null */
					if(fld.type==fieldTypes.Relationship)
					{
						// A relationship writes the related row's sys_pk. It writes NULL when
						// there is no related object or that object has no positive sys_pk yet.
						vale = "NULL";
        					if(((entityField)fld).value!=null)
        					{
							if( ((Entity)((entityField)fld).value).sys_pk>0)
								vale = sqlValue(((Entity)((entityField)fld).value).sys_pk);
        					}

						str = str + ", "+((entityField)fld).field+"="+vale;
        				}

					/* all others types - use sqlValue() */
					if(!(fld.type == fieldTypes.Childs)&& 
					   !(fld.type == fieldTypes.Relationship) && 
					   !(fld.type == fieldTypes.Binary) && 
					   !(fld.type == fieldTypes.String))
					{
						switch(fld.type)
						{
							case fieldTypes.Date:
								// Date fields are written as a date only and Time fields as a time
								// only. Every other type goes through sqlValue unchanged.
								str = str + ", "+fld.field+"="+sqlValue( fld.getValue(),true,false);
								break;
							case fieldTypes.Time:
								str = str + ", "+fld.field+"="+sqlValue( fld.getValue(),false,true);
								break;
							default:
								str = str + ", "+fld.field+"="+sqlValue( fld.getValue());
								break;
						}
					}

				}
			}
			return str;
		}

		private string sqlValue(Object v)
		{
			return sqlValue(v,false,false);
		}

		/// <summary>
		/// Turns a value into a SQL literal. Null gives NULL, a Boolean gives 1 or 0, and a string
		/// is quoted with inner quotes doubled. A DateTime gives 'yyyy-MM-ddTHH:mm:ss', or only the
		/// date or only the time when asked.
		/// </summary>
		private string sqlValue(Object v,bool onlyDate,bool onlyTime)
		{
			if(v==null) return "NULL";

			switch(v.GetType().Name.ToLower())
			{
				case "bool":
				case "boolean":
					if((bool)v==true) return "1";
					return "0";
				// For example, O'Brien becomes 'O''Brien'.
				case "string": return "'" + v.ToString().Replace("'","''") +"'";
				case "datetime":
					if(onlyDate) return "'" + ((DateTime)v).Year.ToString("0000") + "-" + ((DateTime)v).Month.ToString("00") + "-" + ((DateTime)v).Day.ToString("00")  + "'";
					if(onlyTime) return "'" + ((DateTime)v).Hour.ToString("00") + ":" + ((DateTime)v).Minute.ToString("00") + ":" + ((DateTime)v).Second.ToString("00")  + "'";

					return "'" + ((DateTime)v).Year.ToString("0000") + "-" + ((DateTime)v).Month.ToString("00") + "-" + ((DateTime)v).Day.ToString("00") + "T" + ((DateTime)v).Hour.ToString("00") + ":" + ((DateTime)v).Minute.ToString("00") + ":" + ((DateTime)v).Second.ToString("00")  + "'";
			}

			// Other values use ToString with commas turned into dots. For example, a decimal
			// printed as 12,5 under a comma-decimal culture becomes 12.5.
			return v.ToString().Replace(",",".");
		}

		/// <summary>
		/// The five leading values match the five leading columns from strInsertListFields. Fields
		/// must then be chosen by the same condition and in the same enumeration order, skipping
		/// Childs, so that values line up with columns.
		/// </summary>
		private string strInsertListValues(Entity entidad,MySqlCommand cmd)
		{
			string str = "@sys_guid , NOW(), NOW(), 0, NULL";
			cmd.Parameters.AddWithValue("@sys_guid", (object)entidad.sys_guid ?? System.DBNull.Value);

			foreach(IField fld in entidad)
			{
        			// On the insert path the level is NoLoad, so required fields are written even
        			// when they are not dirty.
        			if(fld.isdirty || (fld.required && entidad.LoadLevel==loadLevel.NoLoad))
				{
					/* binary field */
					if(fld.type==fieldTypes.Binary)
					{
						str = str + ", @"+((binaryField)fld).name;
						if(((binaryField)fld).value==null)
							cmd.Parameters.Add("@"+((binaryField)fld).name, MySqlDbType.VarBinary,1).Value = System.DBNull.Value;
						else
							cmd.Parameters.Add("@"+((binaryField)fld).name, MySqlDbType.VarBinary,((binaryField)fld).value.Length).Value = ((binaryField)fld).value;
        				}

					/* string field */
					if(fld.type==fieldTypes.String)
					{
						str = str + ", @"+((stringField)fld).name;
						if(((stringField)fld).value==null)
							cmd.Parameters.Add("@"+((stringField)fld).name, MySqlDbType.VarChar,1).Value = System.DBNull.Value;
						else
							cmd.Parameters.Add("@"+((stringField)fld).name, MySqlDbType.VarChar,((stringField)fld).value.Length).Value = ((stringField)fld).value;
        				}

					/* entity field - just get the sys_pk if present, or null if it is null */
					if(fld.type==fieldTypes.Relationship)
					{
        					if(((entityField)fld).value!=null)
        					{
							if( ((Entity)((entityField)fld).value).sys_pk>0)
								str = str + ", " + sqlValue(((Entity)((entityField)fld).value).sys_pk);
							else
								str = str + ", NULL";
						}  
						else
							str = str + ", NULL";
        				}


					/* all others types - use sqlValue() */
					if(!(fld.type == fieldTypes.Childs)&& 
					   !(fld.type == fieldTypes.Relationship) && 
					   !(fld.type == fieldTypes.Binary) && 
					   !(fld.type == fieldTypes.String))
					{
						switch(fld.type)
						{
							case fieldTypes.Date:
								str = str + ", "+sqlValue( fld.getValue(),true,false);
								break;
							case fieldTypes.Time:
								str = str + ", "+sqlValue( fld.getValue(),false,true);
								break;
							default:
								str = str + ", "+sqlValue( fld.getValue());
								break;
						}
					}
				}
			}

			return str;
		}

		private string strInsertListFields(Entity entidad)
		{
			// This list must stay in step with strInsertListValues: any field added here needs a
			// value there at the same position.
			string str = "sys_guid, sys_dtcreated, sys_timestamp, sys_recver, sys_lock";

			foreach(IField fld in entidad)
			{
        			if(fld.isdirty || (fld.required && entidad.LoadLevel==loadLevel.NoLoad))
				{
					/* return all fields execept childs
					   because ... they are not persisted columns */
					if(!(fld.type == fieldTypes.Childs))
					{
						str = str + ", "+fld.field;
					}
				}
			}

			return str;
		}
        #endregion

        #region DELETE
        // delete row from table, set "sys_deleted" field to 1
		public bool delete(string tablename,int sys_pk)
		{
  			MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("UPDATE "+tablename+" SET sys_deleted=1 WHERE sys_pk="+sys_pk.ToString()+";");

			try
			{
				if(cmd.ExecuteNonQuery()==0) {ThisAccess.LastException.Exception=null;return false;}
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
			}

  			return true;
		}

		// remove row from table, only if is already archived
  		public bool remove(string tablename,int sys_pk)
		{
  			// Only rows already soft-deleted are removed, so delete must run first. Calling remove
  			// on a live row affects nothing and returns false.
  			MySqlCommand cmd = ThisAccess.DBEngine.commandFactory("DELETE FROM "+tablename+" WHERE sys_deleted=1 AND sys_pk="+sys_pk.ToString()+";");

			try
			{
				if(cmd.ExecuteNonQuery()==0) {ThisAccess.LastException.Exception=null;return false;}
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
			}

  			return true;
		}
    #endregion
    #region Transactions
        /* verify, for the transaction interface */
        public bool TransactionInProgress()
	{
		// There is one transaction per DBEngine, and getReader and the command factory pick it up
		// from pcurrentTrans.
		return ThisAccess.DBEngine.pcurrentTrans==null?false:true;
	}

        /* BeginTrans */
        public bool begin()
		{
  			// There is no nesting count. If a transaction is already open, begin returns true, and
  			// the first commit or rollback by any caller ends that shared transaction.
  			if(ThisAccess.DBEngine.pcurrentTrans!=null)
   				return true;
  				
			try
			{
				ThisAccess.DBEngine.pcurrentTrans = ThisAccess.DBEngine.ADONetConnection.BeginTransaction();
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
				
			}

  			return true;

		}
        
        /* CommitTrans */
        public bool commit()
		{
  			// Without an open transaction, commit fails with LastException set to null. The
  			// reference is cleared only after a successful commit, so after a failed commit
  			// rollback can still run.
  			if(ThisAccess.DBEngine.pcurrentTrans==null) {ThisAccess.LastException.Exception=null;return false;}

			try
			{
				ThisAccess.DBEngine.pcurrentTrans.Commit();
				ThisAccess.DBEngine.pcurrentTrans = null;
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
			}

  			return true;

		}

        /* RollbackTrans */
        public bool rollback()
		{
  			if(ThisAccess.DBEngine.pcurrentTrans==null) {ThisAccess.LastException.Exception=null;return false;}

			try
			{
				ThisAccess.DBEngine.pcurrentTrans.Rollback();
				ThisAccess.DBEngine.pcurrentTrans = null;
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
			}

  			return true;

		}

		// lock_entity - locks an entity
		public int lockEntity(string tablename, int sys_pk)
		{
			string sql;
			// The Guid's 32 hex digits are used as the lock's sys_guid. The method returns the
			// sys_lockinfo key, not this string.
			string lockid = Guid.NewGuid().ToString().Replace("-","").ToLower().Substring(0,32);
			bool needtocommitlocal = false;
			
			
			// If no transaction is open, one is started here and committed at the end, so the lock
			// row and the row update take effect together. Inside a caller's transaction, a
			// failure returns 0 without rolling back. The caller decides what happens to the
			// inserted lock row.
			if(!TransactionInProgress())
			{
				if(!begin()) return 0;
				needtocommitlocal = true;
			}

	   		MySqlCommand cmd;
	   		object sysTableID;
	   		object sysLockInfoID;

	   		try
			{
	   			cmd = ThisAccess.DBEngine.commandFactory("SELECT sys_pk FROM sys_catalog WHERE objectname=@objectname;");
	   			cmd.Parameters.AddWithValue("@objectname",tablename);

	   			sysTableID = cmd.ExecuteScalar();
	   			if(sysTableID==null) {ThisAccess.LastException.Exception=null;if(needtocommitlocal) rollback();return 0;}

	   			// sys_token stores the session's TokenKey, which checkLock joins to
	   			// sys_session.sys_pk.
	   			sql = @"INSERT INTO sys_lockinfo (sys_guid,sys_dtcreated,sys_timestamp,sys_recver,sys_deleted,sys_lock,sys_table,sys_row,sys_token,sys_active)
                    VALUES ('"+lockid+@"',NOW(),NOW(),0,0,NULL,"+Convert.ToInt32(sysTableID).ToString()+@","+
				  sys_pk.ToString()+@","+ThisAccess.Session.TokenKey.ToString()+@",1);";

	      		cmd = ThisAccess.DBEngine.commandFactory(sql);
				cmd.ExecuteNonQuery();

	    		sysLockInfoID = cmd.LastInsertedId;
	    		if(sysLockInfoID==null) {ThisAccess.LastException.Exception=null;if(needtocommitlocal) rollback();return 0;}


	    		// Takes the lock only if the row is currently unlocked. Anything other than
	    		// exactly one updated row (already locked, or no such row) gives 0 without setting
	    		// LastException.
	    		cmd.CommandText = "UPDATE "+tablename+" SET sys_lock="+Convert.ToInt32(sysLockInfoID).ToString() +" WHERE (sys_lock) IS NULL AND  sys_pk="+sys_pk.ToString()+";";

				if(cmd.ExecuteNonQuery()!=1) 
				{
					if(needtocommitlocal) rollback();
					return 0;
				}

	    			if(needtocommitlocal)
	    			{
					if(!commit())
					{
						rollback();
						return 0;
					}
				}

	    			return Convert.ToInt32(sysLockInfoID);
			}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				if(needtocommitlocal) rollback();
				return 0;
			}


		}
		
		// free_entity - unlocks an entity
		public bool freeEntity(int lockID)
		{
	   		string sql;
	   		string tableName;
	   		int ID=0;


    			MySqlCommand cmd;
    
    			// Only a lock recorded under this session's TokenKey is found. Its table name and
    			// row key come from the join with sys_catalog, and the first row is used.
    			sql = @"SELECT sys_catalog.objectname, sys_lockinfo.sys_row FROM sys_lockinfo INNER JOIN sys_catalog ON sys_lockinfo.sys_table=sys_catalog.sys_pk WHERE sys_lockinfo.sys_token="+ThisAccess.Session.TokenKey.ToString()+" AND sys_lockinfo.sys_pk="+lockID.ToString()+ ";";
			MySqlDataReader reader = getReader(sql);

   		    	// get first row
			if(reader==null) return false;
			if(!reader.HasRows) {closeReader(reader);ThisAccess.LastException.Exception=null;return false;}
	    		reader.Read();
	    		tableName = reader.GetString(0);
	    		ID = reader.GetInt32(1);
	    		closeReader(reader);

	    		// unlock entity
	    		sql = "UPDATE "+tableName+" SET sys_lock=NULL WHERE sys_pk="+ID.ToString()+" AND sys_lock="+lockID.ToString()+";";

	    		// The row is unlocked only if it still carries this lock id. Anything other than
	    		// one updated row counts as failure.
	    		try
			{
	    			cmd = ThisAccess.DBEngine.commandFactory(sql);
	    			if(cmd.ExecuteNonQuery()!=1) {ThisAccess.LastException.Exception=null;return false;}
	    		}
			catch(Exception err)
			{
				ThisAccess.LastException.Exception = err;
				return false;
			}
				    
	    		// update sys_lockinfo
	    		cmd.CommandText = "UPDATE sys_lockinfo SET sys_active=0 WHERE sys_pk="+lockID.ToString()+";";
	    		// do not abort the transaction if error happens
			try
			{
	    			// Failing to mark the lock inactive is ignored, since the row itself is
	    			// already unlocked. The command is reused with new text.
	    			cmd.ExecuteNonQuery();
	    		}
			catch(Exception) { }

	    		return true;
		}
        #endregion
    }

}
