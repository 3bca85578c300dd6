/*
 * The object the host creates: it holds the connection and the macros, opens the designer on a
 * template file or on a new template, and previews a template filled with one record's data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ADODB;

namespace dsgnTemplateTXTC2
{
    public class cMain
    {
        public cCommonConnection cmConnection = new cCommonConnection();
        /// <summary>
        /// Stands for the template folder in stored paths; valueTemplatePath replaces it.
        /// </summary>
        public string macroTemplatePath = "{RUTAPLANTILLAS}";
        public string valueTemplatePath = "";
        /// <summary>
        /// Stands for the primary key of the record in the record sources' SQL.
        /// </summary>
        public string primaryKeyMacro = "{PK}";
        public string lastError = "";

        public void showMsg(string text, MessageBoxIcon icon)
        {
            MessageBox.Show(text, "Plantillas", MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Opens the designer on the template file, or on a new template when the name is empty.
        /// </summary>
        public void editTemplate(string template)
        {
            dlgTemplate dlg = new dlgTemplate();
            dlg.cM = this;
            dlg.template = template;
            dlg.ShowDialog();
            dlg.Dispose();
        }

        public void newTemplate()
        {
            editTemplate("");
        }

        /// <summary>
        /// Fills the template with the record whose primary key is pk and shows it. Each record
        /// source runs with the primary-key macro replaced by pk; "source@column" fields and image
        /// references take the first row, and record-list tables get one row per record for their
        /// "source>column" fields.
        /// </summary>
        public bool showPreview(string template, long pk)
        {
            try
            {
                lastError = "";
                cTXTemplate oTemplate = new cTXTemplate();
                if (!oTemplate.loadXML(template.Replace(macroTemplatePath, valueTemplatePath)))
                {
                    lastError = oTemplate.lastError;
                    showMsg(lastError, MessageBoxIcon.Warning);
                    return false;
                }
                cMacros macros = new cMacros();
                macros.cmConnection = cmConnection;
                Dictionary<string, DataTable> data = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
                foreach (cDTemplate dt in oTemplate.DTemplate)
                {
                    DataTable table = getData(macros.executeMacro_IF(dt.Sql.Replace(primaryKeyMacro, pk.ToString())));
                    if (table == null)
                    {
                        lastError = dt.Name + ": " + cmConnection.lastError;
                        showMsg(lastError, MessageBoxIcon.Warning);
                        return false;
                    }
                    data[dt.Name] = table;
                }

                TXTextControl.TextControl tx = new TXTextControl.TextControl();
                tx.Load(oTemplate.TxControlContent, TXTextControl.BinaryStreamType.InternalFormat);
                foreach (TXTextControl.Table tabla in tx.Tables)
                {
                    // Record lists are numbered as dlgTemplate numbers them, 100 to 200.
                    if (tabla.ID >= 100 && tabla.ID <= 200) fillRecordList(tx, tabla, data);
                }
                foreach (TXTextControl.TextField campo in tx.TextFields)
                {
                    if (!campo.Name.Contains(">")) campo.Text = fieldValue(campo.Name, data, 0);
                }
                foreach (TXTextControl.Image imagen in tx.Images)
                {
                    if (imagen.Name != null && imagen.Name.Contains("@")) imagen.FileName = fieldValue(imagen.Name, data, 0);
                }

                string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tx");
                tx.Save(fileName, TXTextControl.StreamType.InternalFormat);
                frmDefault frm = new frmDefault();
                frm.setInfo(fileName, false, TXTextControl.StreamType.InternalFormat, true);
                frm.ShowDialog();
                frm.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                showMsg(lastError, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// The rows of the SQL as a table; over ADODB the recordset is copied with the column types
        /// that getTypeOfADOType gives.
        /// </summary>
        private DataTable getData(string sql)
        {
            if (cmConnection.cnnType != cCommonConnection.enumConnectionType.cADODB)
            {
                DataSet ds = cmConnection.getDataSet(sql);
                return ds == null ? null : ds.Tables[0];
            }
            Recordset rs = cmConnection.getADORecordset(sql, CursorLocationEnum.adUseClient);
            if (rs == null) return null;
            DataTable table = new DataTable();
            foreach (ADODB.Field f in rs.Fields)
            {
                table.Columns.Add(f.Name, cmConnection.getTypeOfADOType(f.Type));
            }
            while (!rs.EOF)
            {
                DataRow row = table.NewRow();
                foreach (ADODB.Field f in rs.Fields)
                {
                    row[f.Name] = f.Value;
                }
                table.Rows.Add(row);
                rs.MoveNext();
            }
            rs.Close();
            return table;
        }

        /// <summary>
        /// The text of a field named [format&amp;]source@column, source>column or a system field,
        /// from the given row of its source; "" when the source has no such row or column.
        /// </summary>
        private string fieldValue(string name, Dictionary<string, DataTable> data, int row)
        {
            string format = "";
            if (name.Contains("&"))
            {
                format = name.Split('&')[0];
                name = name.Split('&')[1];
            }
            object value = null;
            switch (name)
            {
                case "@Fecha": value = DateTime.Now.Date; if (format == "") format = "dd/MM/yyyy"; break;
                case "@Hora": value = DateTime.Now; if (format == "") format = "HH:mm:ss"; break;
                case "@FechaHora": value = DateTime.Now; if (format == "") format = "dd/MM/yyyy HH:mm:ss"; break;
                default:
                    string[] parts = name.Split('@', '>');
                    DataTable table;
                    if (parts.Length == 2 && data.TryGetValue(parts[0], out table) && table.Columns.Contains(parts[1]) && row < table.Rows.Count)
                    {
                        value = table.Rows[row][parts[1]];
                    }
                    break;
            }
            if (value == null || value == DBNull.Value) return "";
            if (value is TimeSpan && format != "") value = new DateTime(1899, 12, 30).Add((TimeSpan)value);
            return format == "" ? value.ToString() : string.Format("{0:" + format + "}", value);
        }

        /// <summary>
        /// The row holding "source>column" fields is repeated once per record of that source.
        /// </summary>
        private void fillRecordList(TXTextControl.TextControl tx, TXTextControl.Table tabla, Dictionary<string, DataTable> data)
        {
            List<TXTextControl.TextField> campos = new List<TXTextControl.TextField>();
            int fila = 0;
            foreach (TXTextControl.TableCell celda in tabla.Cells)
            {
                foreach (TXTextControl.TextField campo in tx.TextFields)
                {
                    if (campo.Name.Contains(">") && campo.Start >= celda.Start && campo.Start < celda.Start + celda.Text.Length)
                    {
                        if (fila == 0) fila = celda.Row;
                        if (celda.Row == fila) campos.Add(campo);
                    }
                }
            }
            if (fila == 0) return;
            string fuente = campos[0].Name.Substring(campos[0].Name.IndexOf('&') + 1).Split('>')[0];
            int registros = data.ContainsKey(fuente) ? data[fuente].Rows.Count : 0;

            string[] plantillas = new string[tabla.Columns.Count];
            for (int c = 1; c <= tabla.Columns.Count; c++)
            {
                plantillas[c - 1] = tabla.Cells.GetItem(fila, c).Text;
            }
            if (registros > 1)
            {
                tx.InputPosition = new TXTextControl.InputPosition(tabla.Cells.GetItem(fila, 1).Start);
                tabla.Rows.Add(TXTextControl.TableAddPosition.After, registros - 1);
            }
            for (int r = 0; r < Math.Max(1, registros); r++)
            {
                for (int c = 1; c <= tabla.Columns.Count; c++)
                {
                    string texto = plantillas[c - 1];
                    foreach (TXTextControl.TextField campo in campos)
                    {
                        texto = texto.Replace(campo.Text, r < registros ? fieldValue(campo.Name, data, r) : "");
                    }
                    tabla.Cells.GetItem(fila + r, c).Text = texto;
                }
            }
        }
    }

    /// <summary>
    /// An item of the column combo, shown as its column name.
    /// </summary>
    public class cFieldValue
    {
        public int index;
        public string column;
        public string source;

        public cFieldValue(int mIndex, string mColumn, string mSource)
        {
            index = mIndex;
            column = mColumn;
            source = mSource;
        }

        public override string ToString()
        {
            return column;
        }
    }

    public partial class cCommonConnection
    {
        /// <summary>
        /// Opens a recordset of the SQL on the ADODB connection, or null with lastError set.
        /// </summary>
        public Recordset getADORecordset(string sql, CursorLocationEnum cursorLocation)
        {
            try
            {
                this.lastError = "";
                Recordset rs = new Recordset();
                rs.CursorLocation = cursorLocation;
                rs.Open(sql, this.connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)CommandTypeEnum.adCmdText);
                return rs;
            }
            catch (Exception ex)
            {
                this.lastError = ex.Message;
                return null;
            }
        }
    }
}
