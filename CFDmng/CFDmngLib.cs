/*
 * Lists invoices from one year and month in a checkbox dialog, and either deletes unstamped ones
 * or marks stamped CFDI as cancelled, through shared cMain database operations. cMain.setObjects
 * stores the connection and probes the database type. showCFDList or showCFDListForCancel then
 * opens dlgCFDsFD for OLE DB connections (dlgCFDs otherwise) and passes this cMain through the
 * main field. The dialog builds SQL from its combo boxes, reads rows through getDataList and keeps
 * each row's ut_CFD key in the item Tag. Its buttons call deleteCFDRow, deleteCFDIRow or
 * setCancelCFDI for each checked row, drop the row on success and stop at the first failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.OleDb;
using System.Data;
using ADODB;
using System.Windows.Forms;


namespace CFDmng
{
    /// <summary>
    /// Invoice list dialog used with OLE DB connections (see showCFDList), where
    /// cMain.getDataList returns a DataSet; dlgCFDs reads an ADODB Recordset instead. It runs in
    /// one of two modes: deleting unstamped invoices, or marking stamped CFDI as cancelled.
    /// </summary>
    public class dlgCFDsFD : Form
    {
        private ComboBox cmbMonth;
        private ComboBox cmbYear;
        private ColumnHeader Informe;
        private ColumnHeader Cliente;
        private Button btnEliminar;
        private Button btnCerrar;
        private CheckBox chkSelAll;
        private ComboBox cmbType;
        private Label label4;
        private Label label2;
        private ColumnHeader Fecha;
        private Label label1;
        /// <summary>
        /// The four columns are Folio, Fecha, Cliente and Informe; loadList and btnEliminar_Click
        /// read the Informe column by index 3 and use its width as a switch.
        /// </summary>
        private ListView lvw;
        private ColumnHeader Folio;
        private Button btnCancelado;
        /// <summary>
        /// Clase de operaciones principales
        /// </summary>
        public cMain main;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hooks SelectedIndexChanged on all three combo boxes, so every selection change,
        /// including those made during Load, reaches loadList unless the loading flag is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmbMonth = new System.Windows.Forms.ComboBox();
            this.cmbYear = new System.Windows.Forms.ComboBox();
            this.Informe = new System.Windows.Forms.ColumnHeader();
            this.Cliente = new System.Windows.Forms.ColumnHeader();
            this.btnEliminar = new System.Windows.Forms.Button();
            this.btnCerrar = new System.Windows.Forms.Button();
            this.chkSelAll = new System.Windows.Forms.CheckBox();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Fecha = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.lvw = new System.Windows.Forms.ListView();
            this.Folio = new System.Windows.Forms.ColumnHeader();
            this.btnCancelado = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmbMonth
            // 
            this.cmbMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMonth.FormattingEnabled = true;
            this.cmbMonth.Location = new System.Drawing.Point(145, 16);
            this.cmbMonth.Name = "cmbMonth";
            this.cmbMonth.Size = new System.Drawing.Size(105, 21);
            this.cmbMonth.TabIndex = 10;
            this.cmbMonth.SelectedIndexChanged += new System.EventHandler(this.cmbMonth_SelectedIndexChanged);
            // 
            // cmbYear
            // 
            this.cmbYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbYear.FormattingEnabled = true;
            this.cmbYear.Location = new System.Drawing.Point(35, 16);
            this.cmbYear.Name = "cmbYear";
            this.cmbYear.Size = new System.Drawing.Size(77, 21);
            this.cmbYear.TabIndex = 9;
            this.cmbYear.SelectedIndexChanged += new System.EventHandler(this.cmbYear_SelectedIndexChanged);
            // 
            // Informe
            // 
            this.Informe.Text = "Informe";
            // 
            // Cliente
            // 
            this.Cliente.Text = "Cliente";
            this.Cliente.Width = 234;
            // 
            // btnEliminar
            // 
            this.btnEliminar.BackColor = System.Drawing.Color.Tomato;
            this.btnEliminar.Location = new System.Drawing.Point(8, 423);
            this.btnEliminar.Name = "btnEliminar";
            this.btnEliminar.Size = new System.Drawing.Size(174, 33);
            this.btnEliminar.TabIndex = 19;
            this.btnEliminar.Text = "Eliminar seleccionados";
            this.btnEliminar.UseVisualStyleBackColor = false;
            this.btnEliminar.Click += new System.EventHandler(this.btnEliminar_Click);
            // 
            // btnCerrar
            // 
            this.btnCerrar.Location = new System.Drawing.Point(434, 423);
            this.btnCerrar.Name = "btnCerrar";
            this.btnCerrar.Size = new System.Drawing.Size(81, 30);
            this.btnCerrar.TabIndex = 20;
            this.btnCerrar.Text = "&Cerrar";
            this.btnCerrar.UseVisualStyleBackColor = true;
            this.btnCerrar.Click += new System.EventHandler(this.btnCerrar_Click);
            // 
            // chkSelAll
            // 
            this.chkSelAll.AutoSize = true;
            this.chkSelAll.Location = new System.Drawing.Point(404, 16);
            this.chkSelAll.Name = "chkSelAll";
            this.chkSelAll.Size = new System.Drawing.Size(111, 17);
            this.chkSelAll.TabIndex = 18;
            this.chkSelAll.Text = "Seleccionar todos";
            this.chkSelAll.UseVisualStyleBackColor = true;
            this.chkSelAll.CheckedChanged += new System.EventHandler(this.chkSelAll_CheckedChanged);
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Location = new System.Drawing.Point(289, 16);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(91, 21);
            this.cmbType.TabIndex = 17;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(261, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(31, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Tipo:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(118, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Mes:";
            // 
            // Fecha
            // 
            this.Fecha.Text = "Fecha";
            this.Fecha.Width = 106;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Año:";
            // 
            // lvw
            // 
            this.lvw.CheckBoxes = true;
            this.lvw.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Folio,
            this.Fecha,
            this.Cliente,
            this.Informe});
            this.lvw.HideSelection = false;
            this.lvw.Location = new System.Drawing.Point(8, 39);
            this.lvw.Name = "lvw";
            this.lvw.Size = new System.Drawing.Size(507, 378);
            this.lvw.TabIndex = 11;
            this.lvw.UseCompatibleStateImageBehavior = false;
            this.lvw.View = System.Windows.Forms.View.Details;
            // 
            // Folio
            // 
            this.Folio.Text = "Folio";
            this.Folio.Width = 102;
            // 
            // btnCancelado
            // 
            this.btnCancelado.Location = new System.Drawing.Point(250, 423);
            this.btnCancelado.Name = "btnCancelado";
            this.btnCancelado.Size = new System.Drawing.Size(163, 30);
            this.btnCancelado.TabIndex = 24;
            this.btnCancelado.Text = "Marcar  CFDI como cancelado";
            this.btnCancelado.UseVisualStyleBackColor = true;
            this.btnCancelado.Click += new System.EventHandler(this.btnCancelado_Click);
            // 
            // dlgCFDsFD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 460);
            this.Controls.Add(this.btnCancelado);
            this.Controls.Add(this.cmbMonth);
            this.Controls.Add(this.cmbYear);
            this.Controls.Add(this.btnEliminar);
            this.Controls.Add(this.btnCerrar);
            this.Controls.Add(this.chkSelAll);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lvw);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "dlgCFDsFD";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Comprobantes fiscales";
            this.Load += new System.EventHandler(this.dlgCFDsFD_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// InitializeComponent never assigns this, so the null check in Dispose leaves it alone.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Load reads this only once to pick the mode, so it has to be set before ShowDialog, as
        /// showCFDListForCancel does.
        /// </summary>
        public bool onlyCancel = false;

        /// <summary>
        /// While true, loadList returns at once, so the SelectedIndex assignments made during Load
        /// do not each run a query.
        /// </summary>
        private bool loading = false;

        public dlgCFDsFD()
        {
            InitializeComponent();
        }

        private void dlgCFDsFD_Load(object sender, EventArgs e)
        {
            try
            {
                // Has to be set before any SelectedIndex assignment below, because each one fires
                // a handler that calls loadList.
                loading = true;
                cmbMonth.Items.Add("1. Enero");
                cmbMonth.Items.Add("2. Febrero");
                cmbMonth.Items.Add("3. Marzo");
                cmbMonth.Items.Add("4. Abril");
                cmbMonth.Items.Add("5. Mayo");
                cmbMonth.Items.Add("6. Junio");
                cmbMonth.Items.Add("7. Julio");
                cmbMonth.Items.Add("8. Agosto");
                cmbMonth.Items.Add("9. Septiembre");
                cmbMonth.Items.Add("10. Octubre");
                cmbMonth.Items.Add("11. Noviembre");
                cmbMonth.Items.Add("12. Diciembre");


                for (int i = 2009; i < 2050; i++)
                {
                    cmbYear.Items.Add(i.ToString());

                }
                cmbType.Items.Add("1. CFD 2.0");
                cmbType.Items.Add("2. CFDI 3.0");
                // This assignment fires cmbType_SelectedIndexChanged, which sets the Informe
                // column width to 60 even though the list load is suppressed.
                cmbType.SelectedIndex = 0;
                // Cancel mode locks the type to CFDI (index 1), which also sets the Informe width
                // to 0, and shows only the cancel button.
                if (onlyCancel)
                {
                    cmbType.SelectedIndex = 1;
                    cmbType.Enabled = false;
                    btnCancelado.Visible = true;
                    btnEliminar.Visible = false;
                }
                else
                {
                    btnCancelado.Visible = false;
                    btnEliminar.Visible = true;
                }
                // Month items are zero-based: in March, Month is 3 and the index is 2, which is
                // "3. Marzo".
                cmbMonth.SelectedIndex = DateTime.Now.Month - 1;
                cmbYear.SelectedItem = DateTime.Now.Year.ToString();
                loading = false;
                // The only load during Load, made after the flag is cleared, so the query uses the
                // final year, month and type.
                loadList();
            }
            catch (Exception ex)
            {
                main.msg(ex.Message, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch for the selected year, month and type; returns false
        /// while loading, when the query returns null, or after an exception shown as a warning.
        /// </summary>
        private bool loadList()
        {
            try
            {
                if (loading) return false;
                lvw.Items.Clear();
                string sSQL = "";
                string sTipo = "";
                // Must stay in step with the item order in cmbType and with the type checks in
                // btnEliminar_Click and btnCancelado_Click.
                if (cmbType.SelectedIndex == 0)
                {
                    // Index 0 ("CFD 2.0") filters uf_Tipo=2 and index 1 ("CFDI 3.0") filters
                    // uf_Tipo=3.
                    sTipo = " AND ut_CFD.uf_Tipo=2 ";
                }
                else
                {
                    sTipo = " AND ut_CFD.uf_Tipo=3 ";
                }
                // SQL Server's isnull takes a replacement value, as in deleteCFDIRow.
                string sinFolioSAT = main.curDatabaseType == cMain.enumDBType.cMSSqlServer ? "isnull(ut_CFD.uf_FolioSAT,'')=''" : "isnull(ut_CFD.uf_FolioSAT)";
                // Cancel mode shows CFDI with status 99, 1 or 2 that have a SAT folio and are not
                // yet flagged as cancelled; delete mode shows status 1 or 2 with no SAT folio.
                if (onlyCancel)
                {
                    sTipo += " AND (Comprobante.Status=99 OR Comprobante.Status=1 OR Comprobante.Status=2) AND " +
                        " NOT " + sinFolioSAT + " " +
                        " AND ut_CFD.uf_CanceladoSAT<>1 ";
                }
                else
                {
                    sTipo += " AND (Comprobante.Status=1 OR Comprobante.Status=2) AND " + sinFolioSAT;
                }
                // LEFT JOIN keeps invoices with no ut_CFDBitacora row, giving DBNull for
                // uf_Reportado. With year "2024" and month index 2, the filter reads
                // Year(...)=2024 AND Month(...)=3.
                sSQL = "SELECT ut_CFD.Sys_PK AS PKCFD,BlockDocumentos.Serie, Comprobante.Folio,Comprobante.FechaHora AS Fecha,Cliente.NombreFiscal,ut_CFDBitacora.uf_Reportado FROM ((ut_CFD INNER JOIN (Comprobante INNER JOIN Cliente ON Comprobante.Cliente=Cliente.Sys_PK) ON ut_CFD.uf_IVenta=Comprobante.Sys_PK) INNER JOIN BlockDocumentos ON Comprobante.Block=BlockDocumentos.Sys_PK) LEFT JOIN ut_CFDBitacora ON ut_CFD.Sys_PK=ut_CFDBitacora.uf_CFD " + 
                    " WHERE Year(Comprobante.FechaHora)=" + cmbYear.Text + " AND Month(Comprobante.FechaHora)=" + (cmbMonth.SelectedIndex + 1) + " " + sTipo + " ORDER BY Comprobante.FechaHora,Comprobante.Folio";

                // getDataList already shows its own error before returning null, so a failed query
                // shows two messages.
                object ds = main.getDataList(sSQL);
                if (ds == null) { 
                    main.msg("Error al consultar base de datos", MessageBoxIcon.Error); 
                    return false; 
                }
                // Virtual, so a subclass can convert another return type of getDataList.
                DataSet ds1 = toDataSet(ds);
                foreach (DataRow r in ds1.Tables[0].Rows)
                {
                    // Serie followed by the folio padded to eight digits: Serie "A" and Folio 123
                    // give "A00000123".
                    var item = lvw.Items.Add(r["Serie"].ToString() + Convert.ToInt64(r["Folio"]).ToString("00000000"));
                    // The ut_CFD Sys_PK; the button handlers convert it back with Convert.ToInt64.
                    item.Tag = r["PKCFD"];
                    item.SubItems.Add(Convert.ToDateTime(r["Fecha"]).ToString("dd/MM/yyyy"));
                    item.SubItems.Add(r["NombreFiscal"].ToString());
                    string BInforme = "NO";
                    // uf_Reportado is read only while the Informe column is visible (CFD type);
                    // for CFDI the width is 0 and every row shows "NO".
                    if (lvw.Columns[3].Width > 0)
                    {
                        if (r["uf_Reportado"] != null && !Convert.IsDBNull(r["uf_Reportado"]))
                        {
                            if (Convert.ToInt32(r["uf_Reportado"]) == 1)
                            {
                                BInforme = "SÍ";
                            }
                        }
                    }
                    // btnEliminar_Click blocks deletion of any checked row whose text here is not
                    // "NO".
                    item.SubItems.Add(BInforme);
                }
                ds = null;
                ds1 = null;
                return true;
            }catch(Exception ex)
            {
                main.msg(ex.Message, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// On OLE DB, getDataList returns a DataSet.
        /// </summary>
        protected virtual DataSet toDataSet(object data)
        {
            // A plain cast; any other type throws InvalidCastException, which loadList catches and
            // shows as a warning.
            return (DataSet)data;
        }

        /// <summary>
        /// Affects only the rows listed now; rows loaded afterwards start unchecked whatever the
        /// box shows.
        /// </summary>
        private void chkSelAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lvw.Items)
            {
                item.Checked = chkSelAll.Checked;
            }
        }

        private void cmbYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadList();
        }

        private void cmbMonth_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadList();
        }

        /// <summary>
        /// Shows the Informe column (width 60) only for CFD, and that width decides whether
        /// loadList reads uf_Reportado.
        /// </summary>
        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbType.SelectedIndex == 0)
            {
                lvw.Columns[3].Width = 60;
            }else
            {
                lvw.Columns[3].Width = 0;
            }
            loadList();
        }

        /// <summary>
        /// First pass checks every checked row before anything is deleted and aborts on the first
        /// one already in a monthly report; the second pass deletes after confirmation.
        /// </summary>
        private void btnEliminar_Click(object sender, EventArgs e)
        {
            bool Bchec = false;
            foreach (ListViewItem item in lvw.Items)
            {
                if (item.Checked)
                {
                    if (item.SubItems[3].Text.ToUpper() != "NO")
                    {
                        // HideSelection is false, so the selected row stays highlighted while the
                        // message box has focus.
                        item.Selected = true;
                        main.msg("No se puede continuar porque el comprobante " + item.Text + " se encuentra registrado en un informe mensual de uso de folios del mes correspondiente a " + item.SubItems[1].Text + ". Para continuar debe eliminar el reporte del sistema.", MessageBoxIcon.Warning);
                        return;
                    }
                    Bchec = true;
                }
            }
            if (!Bchec)
            {
                main.msg("No ha seleccionado ningún comprobante.", MessageBoxIcon.Information);
            }else
            {
                bool bok = false;
                if (MessageBox.Show("¿Está seguro que desea eliminar los comprobantes seleccioandos?", "Eliminar", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Enumerates a copy so lvw.Items can be removed from inside the loop.
                    foreach (ListViewItem item in new System.Collections.ArrayList(lvw.Items))
                    {
                        if (item.Checked)
                        {
                            bok = false;
                            // The type index picks the delete routine; deleteCFDIRow's SQL removes
                            // only CFDI rows that have no SAT folio.
                            if (cmbType.SelectedIndex == 0)
                            {
                                bok = main.deleteCFDRow(Convert.ToInt64(item.Tag));
                            }
                            else
                            {
                                bok = main.deleteCFDIRow(Convert.ToInt64(item.Tag));
                            }
                            if (bok)
                            {
                                lvw.Items.Remove(item);
                            }else
                            {
                                // Stops at the first failure: rows already deleted are gone from
                                // the list, and the rest stay checked.
                                main.msg("No se pudieron eliminar todos los registros. Si intenta eliminar un CFDI, el comprobante no debe contener el timbre fiscal digital. Para CFD el comprobante no debe estar registrado en un reporte mensual de uso de folios.", MessageBoxIcon.Information);
                                return;
                            }
                        }
                    }
                    main.msg("Proceso terminado correctamente.", MessageBoxIcon.Information);
                }
            }
        }

        private void btnCerrar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Unlike deletion, any checked row is enough here and no report check runs.
        /// </summary>
        private void btnCancelado_Click(object sender, EventArgs e)
        {
            bool Bchec = false;
            foreach (ListViewItem item in lvw.Items)
            {
                if (item.Checked)
                {
                    Bchec = true;
                    break;
                }
            }
            if (!Bchec)
            {
                main.msg("No ha seleccionado ningún comprobante.", MessageBoxIcon.Information);
            }
            else
            {
                bool bok = false;
                if (MessageBox.Show("Este proceso solo debe realizarlo cuando previamente se ha cancelado el comprobante usando el servicio del cancelación en la página web del SAT. ¿Está seguro que desea marcar los comprobantes como cancelados?", "Eliminar", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    foreach (ListViewItem item in new System.Collections.ArrayList(lvw.Items))
                    {
                        if (item.Checked)
                        {
                            bok = false;
                            // Only index 1 (CFDI) calls setCancelCFDI; with any other type bok
                            // stays false and the failure message appears. Cancel mode locks the
                            // type to 1.
                            if (cmbType.SelectedIndex == 1)
                            {
                                bok = main.setCancelCFDI(Convert.ToInt64(item.Tag));
                            }
                            if (bok)
                            {
                                lvw.Items.Remove(item);
                            }
                            else
                            {
                                main.msg("No se pudieron cancelar todos los registros.", MessageBoxIcon.Information);
                                return;
                            }
                        }
                    }
                    main.msg("Proceso terminado correctamente.", MessageBoxIcon.Information);
                }
            }
        }
    }
    public partial class cMain
    {
        public enum enumConnectionType { cAdodb = 1, cOledb = 2 };
        /// <summary>
        /// Holds an OleDbConnection when connectionType is cOledb; otherwise it is passed to ADODB
        /// Recordset.Open as the active connection.
        /// </summary>
        public object connetion;
        public enumConnectionType connectionType = enumConnectionType.cAdodb;
        /// <summary>
        /// Stays cMySql until setObjects runs DatabaseType.
        /// </summary>
        internal enumDBType curDatabaseType = enumDBType.cMySql;
        public enum enumDBType { cMSAccess = 1, cMySql = 2, cMSSqlServer = 3 };
        /// <summary>
        /// Base folder for the files that getCFDFileName resolves, combined with one of the three
        /// document-type folder names below.
        /// </summary>
        public string resourcePath = "";
        public string folderFactura = "Factura";
        public string folderNCredito = "NCredito";
        public string folderRecibo = "Recibo";

        /// <summary>
        /// Probes with a function that only one dialect accepts: cbool for Access, UUID() for
        /// MySQL, NEWID() for SQL Server. The first probe whose executeCommand returns true
        /// decides, and MySQL is the fallback.
        /// </summary>
        public enumDBType DatabaseType()
        {
            if (executeCommand("Select cbool(-1) as Valor;"))
            {
                return enumDBType.cMSAccess;
            }
            else if (executeCommand("Select UUID() as GUID;"))
            {
                return enumDBType.cMySql;
            }
            else if (executeCommand("SELECT NEWID() as sGUID;"))
            {
                return enumDBType.cMSSqlServer;
            }
            return enumDBType.cMySql;
        }

        public void setObjects(object cnn,enumConnectionType cnnType)
        {

            connetion = cnn;
            connectionType = cnnType;
            // The database type is detected once, here. deleteCFDIRow and the list dialog rely on
            // it to pick the isnull syntax, so setObjects must run before either.
            curDatabaseType = DatabaseType();
        }


        /// <summary>
        /// Returns a filled DataSet for OLE DB, or an open ADODB Recordset (dynamic cursor,
        /// optimistic lock) otherwise; callers have to know which. Returns null after showing a
        /// message on any exception.
        /// </summary>
        public object getDataList(string sql)
        {
            try
            {
                if (connectionType == enumConnectionType.cOledb)
                {
                    OleDbCommand cmd = ((OleDbConnection)connetion).CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
                    OleDbDataAdapter cmda = new OleDbDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    // Fill opens a closed connection and closes it again afterwards.
                    cmda.Fill(ds);
                    cmda = null;
                    cmd = null;
                    return ds;
                }
                else
                {
                    ADODB.Recordset aRecordset = new ADODB.Recordset();
                    aRecordset.Open(sql,connetion,  ADODB.CursorTypeEnum.adOpenDynamic
                        , ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdUnspecified);
                    return aRecordset;
                }
            }
            catch (Exception ex)
            {
                msg(ex.Message, MessageBoxIcon.Error);
                return null;
            }
            
        }
        /// <summary>
        /// Show CFDs list as dialog.
        /// </summary>
        public void showCFDList()
        {
            // dlgCFDsFD reads getDataList's result as a DataSet, so it is used only with OLE DB.
            if (connectionType == enumConnectionType.cOledb)
            {
                dlgCFDsFD _dlg = new dlgCFDsFD();
                _dlg.main = this;
                _dlg.ShowDialog();

            }else
            {
                dlgCFDs _dlg = new dlgCFDs();
                _dlg.main = this;
                _dlg.ShowDialog();
            }  
        }
        /// <summary>
        /// Show CFD document list as dialog to use only for cancel proccess.
        /// </summary>
        public void showCFDListForCancel()
        {
            // onlyCancel is set before ShowDialog because the dialog's Load reads it.
            if (connectionType == enumConnectionType.cOledb)
            {
                dlgCFDsFD _dlg = new dlgCFDsFD();
                _dlg.main = this;
                _dlg.onlyCancel = true;
                _dlg.ShowDialog();
            }else
            {
                dlgCFDs _dlg = new dlgCFDs();
                _dlg.main = this;
                _dlg.onlyCancel = true;
                _dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Elimina el registro de CFDI especificado
        /// </summary>
        /// <param name="pkCFDI"></param>
        /// <returns></returns>
        public bool deleteCFDIRow(long pkCFDI)
        {
            try
            {
                // The file name is resolved before the DELETE because getCFDFileName finds the
                // invoice by joining through the ut_CFD row. On ADODB, its OleDbConnection cast
                // fails and it returns "", but the name is used only under OLE DB.
                string filename = getCFDFileName(pkCFDI, null);
                if (curDatabaseType == enumDBType.cMSSqlServer)
                {
                    // SQL Server's isnull needs a replacement value; the WHERE clause limits
                    // deletion to type 3 rows with no SAT folio.
                    if (executeCommand("DELETE FROM ut_CFD WHERE uf_Tipo=3 AND isnull(uf_FolioSAT,'')=''" +
                       " AND Sys_PK=" + pkCFDI))
                    {
                        if (connectionType == enumConnectionType.cOledb)
                        {
                            // Files are deleted only after the row is removed; File.Delete does
                            // not throw when the file does not exist.
                            File.Delete(filename + ".xml");
                            File.Delete(filename + ".pdf");
                        }
                        return true;
                    }
                }
                else
                {
                    // Single-argument isnull form, used for the non-SQL Server dialects.
                    if (executeCommand("DELETE FROM ut_CFD WHERE uf_Tipo=3 AND isnull(uf_FolioSAT) AND Sys_PK=" + pkCFDI))
                    {
                        if (connectionType == enumConnectionType.cOledb)
                        {
                            File.Delete(filename + ".xml");
                            File.Delete(filename + ".pdf");
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                msg(ex.Message, MessageBoxIcon.Warning);
                return false;
            }
        }

        public bool deletePrintView(long pkcfd)
        {
            // Clears the stored uf_Presentacion of one ut_CFD row; the result comes straight from
            // executeCommand.
            return executeCommand("UPDATE ut_CFD SET uf_Presentacion=NULL WHERE Sys_PK=" + pkcfd);
        }
        /// <summary>
        /// Marcar un CFDI como cancelado sin eliminarlo de la base de datos
        /// </summary>
        /// <param name="pkcfd"></param>
        /// <returns></returns>
        public bool setCancelCFDI(long pkcfd)
        {
            // Sets the flag that loadList's cancel filter excludes. On OLE DB it also sets the
            // linked Comprobante to status 99; the return value reflects only the first update.
            bool bok = executeCommand("UPDATE ut_CFD SET uf_CanceladoSAT=1 WHERE Sys_PK=" + pkcfd);
            if (bok && connectionType == enumConnectionType.cOledb)
            {
                OleDbCommand cmd = ((OleDbConnection)connetion).CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT uf_IVenta FROM ut_CFD WHERE Sys_PK=" + pkcfd;
                // ExecuteScalar gives null for no row and DBNull for a null uf_IVenta; both skip
                // the status update.
                object iVenta = cmd.ExecuteScalar();
                if (iVenta != null && !Convert.IsDBNull(iVenta))
                {
                    executeCommand("UPDATE Comprobante SET Status=99 WHERE Sys_PK="+iVenta.ToString());
                }
            }
            return bok;
        }
        /// <summary>
        /// Get file path without extension, inside resourcePath and the folder of the document type
        /// </summary>
        /// <param name="pkcfd"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        private string getCFDFileName(long pkcfd, OleDbTransaction trans)
        {
            // Declared outside the try so the catch can close it.
            OleDbDataReader dr = null;
            try
            {
                OleDbCommand cmd = ((OleDbConnection)connetion).CreateCommand();
                cmd.CommandText = "SELECT Cliente.RFC,Comprobante.Folio,Comprobante.Documento,BlockDocumentos.Serie FROM ((Comprobante INNER JOIN Cliente ON Comprobante.Cliente=Cliente.Sys_PK) INNER JOIN BlockDocumentos ON Comprobante.Block=BlockDocumentos.Sys_PK) INNER JOIN ut_CFD ON Comprobante.Sys_PK=ut_CFD.uf_IVenta WHERE ut_CFD.Sys_PK=" + pkcfd;
                cmd.CommandType = CommandType.Text;
                // OLE DB requires the command to carry the connection's pending transaction; null
                // runs it outside one, as deleteCFDIRow does.
                cmd.Transaction = trans;
                dr = cmd.ExecuteReader();
                if (dr == null)
                { return ""; }
                if (dr.HasRows)
                {
                    dr.Read();
                    string path = "";
                    // Documento 1, 2 or 3 picks the folder; any other value leaves path empty, so
                    // the result is just the file name.
                    switch (Convert.ToInt64(dr.GetValue(2)))
                    {
                        case 1:
                            path = Path.Combine(resourcePath, folderFactura);
                            break;
                        case 2:
                            path = Path.Combine(resourcePath, folderNCredito);
                            break;
                        case 3:
                            path = Path.Combine(resourcePath, folderRecibo);
                            break;
                    }
                    // RFC R, Folio 15, Documento 1 and Serie A give "R.15.1.A", inside
                    // resourcePath\Factura.
                    string archivo = dr.GetValue(0).ToString() + "." + dr.GetValue(1).ToString() + "."
                        + dr.GetValue(2).ToString() + "." + dr.GetValue(3).ToString();
                    // Closed before returning so the next command on the same connection is not
                    // blocked by an open reader.
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                    return (Path.Combine(path, archivo));
                }
                else
                {
                    dr.Close();
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the connection cast, yields "" after the reader is
                // released.
                if (dr != null)
                {
                    if (!dr.IsClosed) { dr.Close();  }
                    dr.Dispose();
                    dr = null;
                }
                return "";
            }
        }

        /// <summary>
        /// Every message shares the "CFD" caption and a single OK button.
        /// </summary>
        public void msg(string m,MessageBoxIcon icon)
        {
            MessageBox.Show(m, "CFD", MessageBoxButtons.OK, icon);
        }
    }
}
