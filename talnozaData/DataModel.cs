/*
 * Defines the in-memory data model. Field definitions carry column metadata, and the typed field
 * subclasses add a nullable value. Entity owns an ordered list of fields plus an index of them by
 * name. Assigning a value goes through changed(), which marks the field dirty and, when the field
 * has an owner, its entity too; setIsdirty(false) on the entity resets both. Childs is a field
 * holding child entities: it stamps new ones with their parent and keeps removed ones aside.
 * NewObjectByTypeName maps a type name to a loaded Entity subclass, falling back to a plain
 * Entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace talnoza.Data.DataModel
{
    /// <summary>
    /// Kinds of field. The two adapters name some kinds differently: Int, Bool and Entity are the
    /// same members as Integer, Boolean and Relationship.
    /// </summary>
    public enum fieldTypes
    {
        /// <summary>
        /// Values run from String = 0 to Childs = 11. Aliases share a value, so a switch on Int,
        /// Bool or Entity takes the same branch as Integer, Boolean or Relationship, and ToString
        /// of such a value may give either name.
        /// </summary>
        String, Binary, Short, Integer, Long, Decimal, Boolean, DateTime, Date, Time, Relationship, Childs,
        Int = Integer, Bool = Boolean, Entity = Relationship
    }

    /// <summary>
    /// How much of an entity is loaded, 0 to 5. The MS Access adapter's names are aliases of the
    /// same levels; All is level 2 as the MySQL adapter uses it.
    /// </summary>
    public enum loadLevel
    {
        /// <summary>
        /// Example: loadLevel.Basic == loadLevel.All, and (int)loadLevel.AllAndFrstChilds == 5. A
        /// test for NoLoad also matches Nothiing.
        /// </summary>
        NoLoad = 0, Header = 1, All = 2, Relationships = 3, Childs1 = 4, Childs2 = 5,
        Nothiing = NoLoad, Basic = All, BasicAndFrstChilds = Relationships, AllAndFrstChilds = Childs2
    }

    /// <summary>
    /// Every typed field and Childs implement this interface and also derive from FieldDef, which
    /// addField relies on when it casts between the two.
    /// </summary>
    public interface IField
    {
        fieldTypes type { get; }
        string field { get; }
        string name { get; }
        bool isdirty { get; }
        bool required { get; }
        object getValue();
        void setIsdirty(bool value);
    }

    /// <summary>
    /// Definition of a column: field is the column's name, name the field's name in its entity.
    /// </summary>
    public abstract class FieldDef
    {
        private bool pIsdirty = false;
        /// <summary>
        /// Set by Entity.addField. A field built directly has a null owner, so changing it never
        /// marks any entity dirty.
        /// </summary>
        internal Entity owner;

        /// <summary>
        /// name starts equal to the column name. Set name afterwards to give the field a different
        /// name within its entity.
        /// </summary>
        protected FieldDef(string field)
        {
            this.field = field;
            name = field;
        }

        public abstract fieldTypes type { get; }
        public string field { get; set; }
        public string name { get; set; }
        public bool required { get; set; }
        public bool unique { get; set; }

        public bool isdirty
        {
            get { return pIsdirty; }
        }

        public void setIsdirty(bool value)
        {
            pIsdirty = value;
        }

        /// <summary>
        /// A bare definition has no value and returns null here. Each typed field and Childs
        /// override this method.
        /// </summary>
        public virtual object getValue()
        {
            return null;
        }

        /// <summary>
        /// A new value marks the field and its entity dirty.
        /// </summary>
        protected void changed()
        {
            // Marks the field dirty on every assignment, even of the same value or of null.
            // Nothing in this method ever clears a flag.
            pIsdirty = true;
            if (owner != null)
                owner.setIsdirty(true);
        }
    }

    public class entityFieldDef : FieldDef
    {
        /// <summary>
        /// keyfield defaults to "sys_pk". The two-argument constructor chains here, so it keeps
        /// that default as well.
        /// </summary>
        public entityFieldDef(string field) : base(field) { keyfield = "sys_pk"; }
        public entityFieldDef(string field, string entity) : this(field) { this.entity = entity; }
        public override fieldTypes type { get { return fieldTypes.Relationship; } }
        public string entity { get; set; }
        public string keyfield { get; set; }
    }

    public class decimalFieldDef : FieldDef
    {
        /// <summary>
        /// With no arguments the column is decimal(18,2): 18 digits in all, 2 of them after the
        /// point.
        /// </summary>
        public decimalFieldDef(string field) : base(field) { precision = 18; scale = 2; }
        public decimalFieldDef(string field, byte precision, byte scale) : base(field) { this.precision = precision; this.scale = scale; }
        public override fieldTypes type { get { return fieldTypes.Decimal; } }
        public byte precision { get; set; }
        public byte scale { get; set; }
    }

    public class stringFieldDef : FieldDef
    {
        /// <summary>
        /// A string column without an explicit size gets 255; a binary column gets 8000.
        /// </summary>
        public stringFieldDef(string field) : base(field) { size = 255; }
        public stringFieldDef(string field, int size) : base(field) { this.size = size; }
        public override fieldTypes type { get { return fieldTypes.String; } }
        public int size { get; set; }
    }

    public class binaryFieldDef : FieldDef
    {
        public binaryFieldDef(string field) : base(field) { size = 8000; }
        public binaryFieldDef(string field, int size) : base(field) { this.size = size; }
        public override fieldTypes type { get { return fieldTypes.Binary; } }
        public int size { get; set; }
    }

    public class boolFieldDef : FieldDef
    {
        public boolFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.Boolean; } }
    }

    public class shortFieldDef : FieldDef
    {
        public shortFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.Short; } }
    }

    public class intFieldDef : FieldDef
    {
        public intFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.Integer; } }
    }

    public class longFieldDef : FieldDef
    {
        public longFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.Long; } }
    }

    public class datetimeFieldDef : FieldDef
    {
        public datetimeFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.DateTime; } }
    }

    public class dateFieldDef : FieldDef
    {
        public dateFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.Date; } }
    }

    public class timeFieldDef : FieldDef
    {
        public timeFieldDef(string field) : base(field) { }
        public override fieldTypes type { get { return fieldTypes.Time; } }
    }

    public class entityField : entityFieldDef, IField
    {
        private object pValue;
        public entityField(string field) : base(field) { }
        /// <summary>
        /// Holds an object rather than a typed value; Childs.add stores the parent Entity here.
        /// </summary>
        public object value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class decimalField : decimalFieldDef, IField
    {
        private decimal? pValue;
        public decimalField(string field) : base(field) { }
        /// <summary>
        /// Each typed field stores a nullable value, so null means no value. getValue boxes that
        /// value, and an empty one boxes to null.
        /// </summary>
        public decimal? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class stringField : stringFieldDef, IField
    {
        private string pValue;
        public stringField(string field) : base(field) { }
        public string value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class binaryField : binaryFieldDef, IField
    {
        private byte[] pValue;
        public binaryField(string field) : base(field) { }
        public byte[] value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class boolField : boolFieldDef, IField
    {
        private bool? pValue;
        public boolField(string field) : base(field) { }
        public bool? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class shortField : shortFieldDef, IField
    {
        private short? pValue;
        public shortField(string field) : base(field) { }
        public short? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class intField : intFieldDef, IField
    {
        private int? pValue;
        public intField(string field) : base(field) { }
        public int? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class longField : longFieldDef, IField
    {
        private long? pValue;
        public longField(string field) : base(field) { }
        public long? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class datetimeField : datetimeFieldDef, IField
    {
        private DateTime? pValue;
        public datetimeField(string field) : base(field) { }
        public DateTime? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class dateField : dateFieldDef, IField
    {
        private DateTime? pValue;
        public dateField(string field) : base(field) { }
        public DateTime? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    public class timeField : timeFieldDef, IField
    {
        private DateTime? pValue;
        public timeField(string field) : base(field) { }
        /// <summary>
        /// Times are kept in a DateTime, just as in dateField and datetimeField; only the reported
        /// type differs.
        /// </summary>
        public DateTime? value { get { return pValue; } set { pValue = value; changed(); } }
        public override object getValue() { return pValue; }
    }

    /// <summary>
    /// A field holding the child entities whose column childsEntityFKey points at parent.
    /// </summary>
    public class Childs : FieldDef, IField, IEnumerable<Entity>
    {
        /// <summary>
        /// pItems are the live children the field enumerates. pRemoved holds the children taken out
        /// by remove until a save deletes them.
        /// </summary>
        private List<Entity> pItems = new List<Entity>();
        private List<Entity> pRemoved = new List<Entity>();

        public Childs(string field) : base(field)
        {
            // The lambda reads childsEntityType only when it is invoked, so the type may be set
            // after construction. If the type is still unset, the result is a plain Entity whose
            // name and table are null.
            NewItem = () => Entity.NewObjectByTypeName(childsEntityType);
        }

        public override fieldTypes type { get { return fieldTypes.Childs; } }
        public Entity parent { get { return owner; } }
        public string childsEntityFKey { get; set; }
        public string childsEntityType { get; set; }
        public Func<object> NewItem { get; set; }
        public loadLevel LoadLevel { get; set; }

        /// <summary>
        /// A new child gets its parent in the foreign key field.
        /// </summary>
        public void add(object item)
        {
            Entity e = (Entity)item;
            // The cast throws InvalidCastException for anything that is not an Entity. Only a
            // never-loaded child gets the key set, so adding a loaded child keeps its existing
            // parent. childsEntityFKey is tried first as a field name, then as a column name.
            // Example: with childsEntityFKey "order_id" and a child field "order" stored in column
            // "order_id", n becomes "order" and that field receives the parent, which marks the
            // child dirty.
            if (e.LoadLevel == loadLevel.NoLoad && childsEntityFKey != null)
            {
                string n = e.FieldExists(childsEntityFKey) ? childsEntityFKey : e.NameOfField(childsEntityFKey);
                if (n != "" && e[n] is entityField)
                    ((entityField)e[n]).value = parent;
            }
            // add and remove never call changed(), so they leave this field and the parent clean.
            // The same entity can be added more than once.
            pItems.Add(e);
        }

        /// <summary>
        /// The child leaves the collection and is deleted by the next save of it.
        /// </summary>
        public void remove(Entity item)
        {
            // Only an item that is actually present moves to pRemoved; List.Remove takes its first
            // occurrence.
            if (pItems.Remove(item))
                pRemoved.Add(item);
        }

        public void clear()
        {
            // Also empties pRemoved, so any deletions pending from remove are forgotten.
            pItems.Clear();
            pRemoved.Clear();
        }

        public object getRemovedList()
        {
            // Returns the internal list itself, so later calls to remove or clear show up in it.
            return pRemoved;
        }

        public override object getValue()
        {
            // The collection is its own value, so getValue never returns null here.
            return this;
        }

        public IEnumerator<Entity> GetEnumerator()
        {
            return pItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return pItems.GetEnumerator();
        }
    }

    /// <summary>
    /// A row of a table with its control fields and its own fields. A new entity has a fresh
    /// sys_guid and LoadLevel NoLoad, so saving it inserts it.
    /// </summary>
    public class Entity : IEnumerable<IField>
    {
        private List<IField> pFields = new List<IField>();
        /// <summary>
        /// Case-insensitive, so "Name" and "name" are one key. Adding a field under an existing
        /// name replaces its index entry while pFields keeps both fields, and the indexer then
        /// returns the later one.
        /// </summary>
        private Dictionary<string, IField> pByName = new Dictionary<string, IField>(StringComparer.OrdinalIgnoreCase);
        private bool pIsdirty = false;

        public Entity(string type)
        {
            name = type;
            table = type;
            // Format "N" gives 32 hex digits with no hyphens.
            sys_guid = Guid.NewGuid().ToString("N");
            sys_dtcreated = DateTime.Now;
            // A new entity's timestamp equals its creation time until setControlFields replaces
            // both.
            sys_timestamp = sys_dtcreated;
            LoadLevel = loadLevel.NoLoad;
        }

        public string name { get; protected set; }
        public string table { get; protected set; }
        public int sys_pk { get; private set; }
        public string sys_guid { get; private set; }
        public DateTime sys_dtcreated { get; private set; }
        public DateTime sys_timestamp { get; private set; }
        public int sys_recver { get; private set; }
        public int sys_lock { get; private set; }
        public bool sys_deleted { get; private set; }
        public loadLevel LoadLevel { get; private set; }
        public bool readOnly { get; set; }

        public bool isdirty
        {
            get { return pIsdirty; }
        }

        public IField this[string fieldName]
        {
            // Throws KeyNotFoundException for an unknown name; call FieldExists first when the
            // name may be missing.
            get { return pByName[fieldName]; }
        }

        public bool FieldExists(string fieldName)
        {
            return pByName.ContainsKey(fieldName);
        }

        /// <summary>
        /// The name of the field stored in the column, or "" when no field is.
        /// </summary>
        public string NameOfField(string column)
        {
            // Linear search in field order that ignores case; the first field whose column matches
            // wins.
            foreach (IField f in pFields)
                if (string.Equals(f.field, column, StringComparison.OrdinalIgnoreCase))
                    return f.name;
            return "";
        }

        /// <summary>
        /// Adds a field of the kind given, stored in a column of the same name.
        /// </summary>
        public IField addField(fieldTypes type, string fieldName, bool nullable, bool unique)
        {
            FieldDef f;
            switch (type)
            {
                case fieldTypes.String: f = new stringField(fieldName); break;
                case fieldTypes.Binary: f = new binaryField(fieldName); break;
                case fieldTypes.Short: f = new shortField(fieldName); break;
                case fieldTypes.Integer: f = new intField(fieldName); break;
                case fieldTypes.Long: f = new longField(fieldName); break;
                case fieldTypes.Decimal: f = new decimalField(fieldName); break;
                case fieldTypes.Boolean: f = new boolField(fieldName); break;
                case fieldTypes.DateTime: f = new datetimeField(fieldName); break;
                case fieldTypes.Date: f = new dateField(fieldName); break;
                case fieldTypes.Time: f = new timeField(fieldName); break;
                case fieldTypes.Relationship: f = new entityField(fieldName); break;
                // Any other value, including Childs or an undefined number, produces a Childs
                // field.
                default: f = new Childs(fieldName); break;
            }
            // nullable is inverted into required. Example: addField(fieldTypes.Int, "qty", true,
            // false) creates an intField named and stored as "qty", with required and unique both
            // false.
            f.required = !nullable;
            f.unique = unique;
            f.owner = this;
            // Every class built above derives from FieldDef and implements IField, so these casts
            // succeed.
            pFields.Add((IField)f);
            pByName[fieldName] = (IField)f;
            return (IField)f;
        }

        public object NewObjectByType(string type)
        {
            return NewObjectByTypeName(type);
        }

        /// <summary>
        /// An instance of the loaded Entity class of that name, or a plain Entity of that table.
        /// </summary>
        internal static Entity NewObjectByTypeName(string type)
        {
            // Scans every assembly loaded in the current domain. A ReflectionTypeLoadException
            // still yields the types that did load, with null entries for the rest, which is why
            // the null check is needed. A match needs the simple name (ignoring case) or the exact
            // full name, a concrete type assignable to Entity, and a public parameterless
            // constructor. The first match found wins; with none, a plain Entity uses the type
            // name as its name and table.
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && (string.Equals(t.Name, type, StringComparison.OrdinalIgnoreCase) || t.FullName == type) && typeof(Entity).IsAssignableFrom(t)
                        && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                        return (Entity)Activator.CreateInstance(t);
            }
            return new Entity(type);
        }

        /// <summary>
        /// Copies the control values of a stored row. It changes neither LoadLevel nor any dirty
        /// flag, so those are set separately through setLoadLevel and setIsdirty.
        /// </summary>
        public void setControlFields(int sys_pk, string sys_guid, DateTime sys_dtcreated, DateTime sys_timestamp, int sys_recver, int sys_lock, bool sys_deleted)
        {
            this.sys_pk = sys_pk;
            this.sys_guid = sys_guid;
            this.sys_dtcreated = sys_dtcreated;
            this.sys_timestamp = sys_timestamp;
            this.sys_recver = sys_recver;
            this.sys_lock = sys_lock;
            this.sys_deleted = sys_deleted;
        }

        public void setLoadLevel(loadLevel value)
        {
            LoadLevel = value;
        }

        /// <summary>
        /// A clean entity has clean fields too.
        /// </summary>
        public void setIsdirty(bool value)
        {
            // Setting true changes only the entity's own flag; its fields keep theirs.
            pIsdirty = value;
            if (!value)
                foreach (IField f in pFields)
                    f.setIsdirty(false);
        }

        /// <summary>
        /// Empties the values of every field before a load fills them again.
        /// </summary>
        public void clear()
        {
            foreach (IField f in pFields)
            {
                if (f is Childs)
                    ((Childs)f).clear();
                else
                    f.GetType().GetProperty("value").SetValue(f, null);
            }
            setIsdirty(false);
        }

        public IEnumerator<IField> GetEnumerator()
        {
            // Fields come back in the order addField added them, duplicates included.
            return pFields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return pFields.GetEnumerator();
        }
    }
}
