using System.Data;

namespace CFDmng
{
    /// <summary>
    /// The invoice list dialog for ADODB connections, where cMain.getDataList returns an
    /// ADODB.Recordset. Its rows are read into a DataSet for the list.
    /// </summary>
    public class dlgCFDs : dlgCFDsFD
    {
        protected override DataSet toDataSet(object data)
        {
            ADODB.Recordset rs = (ADODB.Recordset)data;
            DataTable dt = new DataTable();
            foreach (ADODB.Field f in rs.Fields)
            {
                dt.Columns.Add(f.Name, typeof(object));
            }
            while (!rs.EOF)
            {
                DataRow r = dt.NewRow();
                foreach (ADODB.Field f in rs.Fields)
                {
                    r[f.Name] = f.Value;
                }
                dt.Rows.Add(r);
                rs.MoveNext();
            }
            rs.Close();
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }
    }
}
