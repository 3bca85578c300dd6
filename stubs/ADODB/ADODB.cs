// Stand-in for Microsoft ADO (COM, assembly ADODB), which the ERP's plug-ins use to reach their
// database and which nothing serves here. It keeps ADO's names and enum values for the members the
// parts call and does the real work on MariaDB through MySql.Data: ConnectionString is a MySQL
// connection string. A Recordset reads all its rows when it opens, so several can be open on one
// connection, as the parts nest them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }

    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4 }

    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }

    public enum CommandTypeEnum { adCmdUnspecified = -1, adCmdText = 1, adCmdTable = 2, adCmdStoredProc = 4, adCmdUnknown = 8 }

    public enum CursorLocationEnum { adUseNone = 1, adUseServer = 2, adUseClient = 3 }

    public enum DataTypeEnum
    {
        adEmpty = 0, adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adCurrency = 6, adDate = 7, adBSTR = 8,
        adIDispatch = 9, adError = 10, adBoolean = 11, adVariant = 12, adIUnknown = 13, adDecimal = 14, adTinyInt = 16,
        adUnsignedTinyInt = 17, adUnsignedSmallInt = 18, adUnsignedInt = 19, adBigInt = 20, adUnsignedBigInt = 21,
        adFileTime = 64, adGUID = 72, adChar = 129, adNumeric = 131, adDBDate = 133, adDBTime = 134, adDBTimeStamp = 135,
        adChapter = 136, adVarNumeric = 139, adVarChar = 200, adLongVarChar = 201, adVarWChar = 202, adLongVarWChar = 203,
        adLongVarBinary = 205
    }

    public class Connection
    {
        internal MySqlConnection cnn = new MySqlConnection();

        public string ConnectionString
        {
            get { return cnn.ConnectionString; }
            set { cnn.ConnectionString = value; }
        }

        public void Open()
        {
            cnn.Open();
        }

        /// <summary>
        /// Runs the statement. RecordsAffected is -1 for a query, whose rows come back in the
        /// recordset, and the number of rows changed otherwise.
        /// </summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options = -1)
        {
            Recordset rs = new Recordset();
            rs.Open(CommandText, this);
            RecordsAffected = rs.Fields.Count > 0 ? -1 : rs.recordsAffected;
            return rs;
        }
    }

    public class Recordset
    {
        private DataTable table;
        private int position;
        internal int recordsAffected;

        /// <summary>
        /// Callers can set this, but nothing in this stub reads it; ADO uses it to choose between a
        /// client-side and a server-side cursor.
        /// </summary>
        public CursorLocationEnum CursorLocation = CursorLocationEnum.adUseServer;
        public Fields Fields = new Fields(null);

        public bool EOF
        {
            // A closed recordset reads as EOF in this stub, whereas ADO raises an error when EOF
            // is read on a closed recordset.
            get { return table == null || position >= table.Rows.Count; }
        }

        public int State
        {
            get { return table == null ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen; }
        }

        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified,
            LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            // Source always runs as SQL text: CursorType, LockType and Options are ignored. ADO,
            // by contrast, treats the source as a table name under adCmdTable.
            MySqlCommand cmd = new MySqlCommand(Convert.ToString(Source), ((Connection)ActiveConnection).cnn);
            table = new DataTable();
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                // Rows are copied as they come: DataTable.Load would merge the rows of a join that
                // repeat a key column.
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? reader.GetName(i) + i : reader.GetName(i), reader.GetFieldType(i));
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                recordsAffected = reader.RecordsAffected;
            }
            position = 0;
            Fields = new Fields(this);
        }

        public void MoveNext()
        {
            // There is no check here, so moving past the last row just keeps EOF true; ADO raises
            // an error on MoveNext at EOF.
            position++;
        }

        public void Close()
        {
            table = null;
            Fields = new Fields(null);
        }

        internal DataTable Table
        {
            get { return table; }
        }

        internal object current(DataColumn column)
        {
            if (EOF)
                throw new InvalidOperationException("El registro actual ha sido eliminado o se encuentra en BOF o EOF.");
            return table.Rows[position][column];
        }
    }

    /// <summary>The columns of a recordset, by name without regard to case, as ADO finds them.</summary>
    public class Fields : IEnumerable
    {
        private List<Field> list = new List<Field>();

        internal Fields(Recordset rs)
        {
            if (rs != null && rs.Table != null)
                foreach (DataColumn c in rs.Table.Columns)
                    list.Add(new Field(rs, c));
        }

        public int Count
        {
            get { return list.Count; }
        }

        public Field this[object Index]
        {
            get
            {
                if (Index is int)
                    return list[(int)Index];
                foreach (Field f in list)
                    if (string.Equals(f.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase))
                        return f;
                throw new IndexOutOfRangeException("No se encontró el elemento en la colección: " + Index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Field
    {
        private Recordset rs;
        private DataColumn column;

        internal Field(Recordset rs, DataColumn column)
        {
            this.rs = rs;
            this.column = column;
        }

        public string Name
        {
            get { return column.ColumnName; }
        }

        /// <summary>The current row's value, DBNull.Value for a NULL; a time, as ADO gives it, on 30/12/1899.</summary>
        public dynamic Value
        {
            // Value is read-only in this stub, while ADO's Field.Value can be assigned to change
            // the current row.
            get
            {
                object value = rs.current(column);
                return value is TimeSpan ? new DateTime(1899, 12, 30).Add((TimeSpan)value) : value;
            }
        }

        public DataTypeEnum Type
        {
            get
            {
                switch (System.Type.GetTypeCode(column.DataType))
                {
                    case TypeCode.Boolean: return DataTypeEnum.adBoolean;
                    case TypeCode.SByte: return DataTypeEnum.adTinyInt;
                    case TypeCode.Byte: return DataTypeEnum.adUnsignedTinyInt;
                    case TypeCode.Int16: return DataTypeEnum.adSmallInt;
                    case TypeCode.UInt16: return DataTypeEnum.adUnsignedSmallInt;
                    case TypeCode.Int32: return DataTypeEnum.adInteger;
                    case TypeCode.UInt32: return DataTypeEnum.adUnsignedInt;
                    case TypeCode.Int64: return DataTypeEnum.adBigInt;
                    case TypeCode.UInt64: return DataTypeEnum.adUnsignedBigInt;
                    case TypeCode.Single: return DataTypeEnum.adSingle;
                    case TypeCode.Double: return DataTypeEnum.adDouble;
                    case TypeCode.Decimal: return DataTypeEnum.adDecimal;
                    case TypeCode.DateTime: return DataTypeEnum.adDBTimeStamp;
                    case TypeCode.String: return DataTypeEnum.adVarWChar;
                }
                if (column.DataType == typeof(TimeSpan)) return DataTypeEnum.adDBTime;
                if (column.DataType == typeof(byte[])) return DataTypeEnum.adLongVarBinary;
                if (column.DataType == typeof(Guid)) return DataTypeEnum.adGUID;
                return DataTypeEnum.adVariant;
            }
        }
    }
}
