/*
 * Runs the print-template designer window: it loads a template file into a TX Text Control editor,
 * lets the user place data fields from record sources, system date and time fields, tables,
 * record-list tables and images, and writes everything back through cTXTemplate. On load,
 * editTemplate fills the editor and recomputes the record-list counter. loadDTemplate then fills
 * the record-source combo, whose selection change calls loadDTFields to list that source's columns
 * for addTextField. The shared TXTemplate object is handed to the record-source and image dialogs,
 * which change it in place. Field names encode source and column, and table IDs from
 * idTableRecordList to max_idTableRecordList mark record-list tables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace dsgnTemplateTXTC2
{
    public partial class dlgTemplate : Form
    {
        /// <summary>
        /// Must be assigned before the form loads, because dlgTemplate_Load reads its connection
        /// and the path macros straight away.
        /// </summary>
        public cMain cM;
        public string Divisa;
        /// <summary>
        /// Path of the template file to open, or an empty string for a new template; save()
        /// overwrites it with the chosen file name, and the preview and print actions read it.
        /// </summary>
        public string template;

        /// <summary>
        /// Tables whose ID lies in the inclusive range idTableRecordList..max_idTableRecordList
        /// (100..200) are treated as record lists; every other table is an ordinary layout table.
        /// </summary>
        public int idTableRecordList = 100;
        public int max_idTableRecordList = 200;
        /// <summary>
        /// Offset from idTableRecordList that the next record-list table will get, so the next ID
        /// is idTableRecordList + last_idTableRecordList; editTemplate raises it from the loaded
        /// tables and each new list adds one.
        /// </summary>
        private int last_idTableRecordList = 0;

        /// <summary>
        /// Shared template model holding the editor content, file name and record sources; it is
        /// replaced when another file is opened and passed by reference to the child dialogs.
        /// </summary>
        public cTXTemplate TXTemplate = new cTXTemplate();
        private cMacros macros = new cMacros();

        public dlgTemplate()
        {
            InitializeComponent();
        }

        private void dlgTemplate_Load(object sender, EventArgs e)
        {
            // The connection must be in place before loadDTemplate runs below, because selecting a
            // combo item there fires loadDTFields, which resolves macros and queries through this
            // connection.
            macros.cmConnection = cM.cmConnection;
            textControl.ButtonBar = this.buttonBar1;
            textControl.RulerBar = this.rulerBar1;
            textControl.VerticalRulerBar = this.rulerBar2;
            textControl.StatusBar = this.statusBar1;
            // Applied before the template content is loaded, so the loaded document opens with the
            // Edit mode already set and its text can be written.
            textControl.EditMode = TXTextControl.EditMode.Edit;
            
            editTemplate();
            loadDTemplate();
        }

        /// <summary>
        /// Returns true only when the path is non-empty, the file exists and cTXTemplate.loadXML
        /// succeeds; otherwise the editor keeps whatever it already showed and false is returned.
        /// </summary>
        private bool editTemplate()
        {
            if (template != "")
            {
                // Swaps the stored path macro for the real template folder, so paths saved with
                // the macro resolve on this machine before the existence check.
                template = template.Replace(cM.macroTemplatePath, cM.valueTemplatePath);
                if (System.IO.File.Exists(template))
                {
                    if (TXTemplate.loadXML(template))
                    {
                        textControl.Load(TXTemplate.TxControlContent, TXTextControl.BinaryStreamType.InternalFormat);

                        //Controlando que todos los campos sean editables
                        foreach (TXTextControl.TextField campo in textControl.TextFields)
                        {
                            // Fields are created editable by addTextField, and this reapplies the
                            // same flag to every field read from a file.
                            campo.Editable = true;
                        }
                        //Controlando las tablas
                        foreach(TXTextControl.Table tabla in textControl.Tables)
                        {
                            // Only tables in the record-list ID range count, and the counter keeps
                            // the highest offset plus one. Example: loaded lists with IDs 100 and
                            // 103 give offsets 1 and 4, so last_idTableRecordList becomes 4 and
                            // the next list gets ID 104.
                            if (tabla.ID >= idTableRecordList && tabla.ID <= max_idTableRecordList)
                            {
                                if ((tabla.ID - idTableRecordList)+1 > last_idTableRecordList) last_idTableRecordList = (tabla.ID - idTableRecordList)+1;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private void guardarToolStripButton_Click(object sender, EventArgs e)
        {
            this.save();
       }

        private void agregarOrigenToolStripButton_Click(object sender, EventArgs e)
        {
            addDTemplate();
        }

        /// <summary>
        /// Returns false when the user cancels the save dialog or when an exception is shown;
        /// otherwise returns the result of cTXTemplate.save.
        /// </summary>
        private bool save()
        {
            try
            {
                string fileName = "";
                // An empty currFileName means the template was never saved, so a file must be
                // chosen first; the chosen name also becomes the template's Name without its
                // extension.
                if (TXTemplate.currFileName == "")
                {
                    saveFileDialog.Filter = "Plantilla *.txf|*.txf";
                    if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    {
                        return false;
                    }
                    fileName = saveFileDialog.FileName;
                    template = fileName;
                    TXTemplate.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                }
                else { fileName = TXTemplate.currFileName; }

                // The editor content has to be serialized into TxControlContent before
                // TXTemplate.save runs, or the file would be written with the previous content.
                textControl.Save(out TXTemplate.TxControlContent, TXTextControl.BinaryStreamType.InternalFormat);
                return TXTemplate.save(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the record-source combo from TXTemplate.DTemplate while trying to keep the same
        /// position selected. A negative index is turned into 0, so the first source is picked on
        /// the first fill.
        /// </summary>
        private bool loadDTemplate()
        {
            try
            {
                int index = toolStripCmbDTemplate.SelectedIndex;
                if (index < 0) { index = 0; }
                toolStripCmbDTemplate.Items.Clear();
                foreach (cDTemplate dt in TXTemplate.DTemplate)
                {
                    toolStripCmbDTemplate.Items.Add(dt.Name);
                }
                // After a list shrinks, an old index past the end leaves nothing selected. Setting
                // SelectedIndex raises SelectedIndexChanged, which reloads the column combo
                // through loadDTFields.
                if (index >= 0 && toolStripCmbDTemplate.Items.Count > 0 && index < toolStripCmbDTemplate.Items.Count)
                {
                    toolStripCmbDTemplate.SelectedIndex = index;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error " + ex.Message, "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Fills the column combo for the selected record source by running its SQL only to obtain
        /// column names. Returns false on no selection, an unknown source name, a failed query or
        /// an exception.
        /// </summary>
        private bool loadDTFields()
        {
            try
            {
                toolStripCmbFields.Items.Clear();
                if (toolStripCmbDTemplate.SelectedItem == null) { return false; }
                string name = toolStripCmbDTemplate.SelectedItem.ToString();
                cDTemplate dt = TXTemplate.getADTemplate(name);

                if (dt == null) { cM.showMsg("No se encontró el elemento.", MessageBoxIcon.Warning); return false; }

                // The primary-key macro is replaced with the literal 0 so the query runs without a
                // real record; only the column names returned for it are used.
                string cmd = dt.Sql.Replace(this.cM.primaryKeyMacro, "0");
                //Resolviendo posibles macros condicionales en el tipo "IF***THENELSE"
                cmd = this.macros.executeMacro_IF(cmd);

                System.Collections.ArrayList fields = this.cM.cmConnection.getJustFieldsName(cmd);

                // A null list signals a query failure, and the connection's lastError text is
                // shown to the user.
                if (fields == null) { this.cM.showMsg(this.cM.cmConnection.lastError, MessageBoxIcon.Warning); return false; }
                
                for (int i = 0; i < fields.Count; i++)
                {
                    // Each item keeps its column position, column name and source name;
                    // addTextField later reads the combo's displayed Text.
                    toolStripCmbFields.Items.Add(new cFieldValue(i, fields[i].ToString(), name));
                }
                if (toolStripCmbFields.Items.Count > 0)
                {
                    toolStripCmbFields.SelectedIndex = 0;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error " + ex.Message, "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Hands the shared TXTemplate to dlgDTemplate, which adds the new source to it directly.
        /// The combo is reloaded only when the dialog reports buttonOK.
        /// </summary>
        private bool addDTemplate()
        {
            dlgDTemplate dlg = new dlgDTemplate();
            bool resultado = false;

            dlg.TXTemplate = this.TXTemplate;
            dlg.cmConnection = this.cM.cmConnection;
            dlg.primaryKeyMacro = this.cM.primaryKeyMacro;
            dlg.addNew();
            dlg.ShowDialog();
            if (dlg.buttonOK)
            {
                loadDTemplate();
                resultado = true;
            }
            dlg.Close();
            dlg = null;
            return resultado;
        }

        private bool editDTemplate()
        {
            if (toolStripCmbDTemplate.SelectedItem == null) { MessageBox.Show("Seleccione un elemento de la lista.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information); return false;  }
            bool resultado = false;
            dlgDTemplate dlg = new dlgDTemplate();
            dlg.TXTemplate = this.TXTemplate;
            dlg.cmConnection = this.cM.cmConnection;
            dlg.primaryKeyMacro = this.cM.primaryKeyMacro;

            // If the selected source cannot be loaded into the dialog, nothing is shown and false
            // is returned.
            if (!dlg.load(toolStripCmbDTemplate.SelectedItem.ToString())) return false;
            dlg.ShowDialog();
            if (dlg.buttonOK)
            {
                loadDTemplate();
                resultado = true;
            }
            dlg.Close();
            dlg = null;
            return resultado;
        }

        /// <summary>
        /// Matches the selected name against the record sources case-insensitively and removes the
        /// first match after the user confirms.
        /// </summary>
        private bool deleteDTemplate()
        {
            if (toolStripCmbDTemplate.SelectedItem == null) { MessageBox.Show("Seleccione un elemento de la lista.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
            if (MessageBox.Show("¿Está seguro que desea eliminar el elemento selecionado?", "Plantillas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) { return false; }
            foreach (cDTemplate dt in TXTemplate.DTemplate)
            {
                if (dt.Name.ToLower() == toolStripCmbDTemplate.SelectedItem.ToString().ToLower())
                {
                    // Returning straight after Remove keeps the foreach from advancing over a
                    // collection that was just changed, which would throw.
                    TXTemplate.DTemplate.Remove(dt);
                    loadDTemplate();
                    return true;
                }
            }
            return false;
        }


        private void editarOrigenToolStripButton_Click(object sender, EventArgs e)
        {
            editDTemplate();
        }

        private void toolStripCmbDTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadDTFields();
        }

        private void toolAddField_Click(object sender, EventArgs e)
        {
            addTextField();
        }

        /// <summary>
        /// Para insertar un campo en la plantilla, primero se deben de haber cargado los campos
        /// de la consulta en el combo de los campos
        /// </summary>
        private bool addTextField()
        {
            try
            {
                if (toolStripCmbDTemplate.SelectedItem == null) { MessageBox.Show("Seleccione un origen de registros.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
                if (toolStripCmbFields.SelectedItem == null) { MessageBox.Show("Seleccione un elemento de la lista.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
                TXTextControl.TextField f = new TXTextControl.TextField();
                f.Deleteable = true;
                f.Editable = true;
                f.ShowActivated = true;
                // The separator encodes where the field sits: source "Clientes" with column
                // "Nombre" becomes "Clientes>Nombre" inside a record-list table and
                // "Clientes@Nombre" anywhere else.
                if (cursorInTableRecordList())
                {
                    f.Name = toolStripCmbDTemplate.Text + ">" + toolStripCmbFields.Text;
                }
                else
                {
                    f.Name = toolStripCmbDTemplate.Text + "@" + toolStripCmbFields.Text;
                }
                // The field shows its own name as placeholder text; textControl_TextFieldChanged
                // later keeps the text equal to this name.
                f.Text = f.Name;
                
                textControl.TextFields.Add(f);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error " + ex.Message, "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        private bool cursorInTableRecordList()
        {
            try
            {
                // GetItem returns the table at the current input position or null; any exception
                // from the control is treated as not being in a record list.
                TXTextControl.Table tabla = textControl.Tables.GetItem();
                if (tabla != null)
                {
                    if(tabla.ID >= idTableRecordList && tabla.ID <= max_idTableRecordList)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds only the table whose ID equals the base idTableRecordList, not any table in the
        /// range, and returns null when there is none.
        /// </summary>
        private TXTextControl.Table getTableRecordList()
        {
            foreach (TXTextControl.Table t in textControl.Tables)
            {
                if (t.ID == idTableRecordList) { return t; }
            }
            return null;
        }

        private void toolList_Click(object sender, EventArgs e)
        {

        }

        private void vistaPreviaToolStripButton_Click(object sender, EventArgs e)
        {
            // The preview receives the template path, not the editor content, so it reflects
            // whatever was last saved to that file.
            if (MessageBox.Show("¿Desea guardar los cambios?", "Plantillas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                save();
            }
            this.cM.showPreview(this.template, 0);
        }

        private void agregarTabla_Click(object sender, EventArgs e)
        {
        }

        private void textControl_Click(object sender, EventArgs e)
        {
           
        }

        private void fechaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            addSystemField(systemFields.cFecha);
        }

        public enum systemFields { cFecha, cHora, cFechaHora }

        /// <summary>
        /// System fields get a fixed name with a leading "@" and no source part. Unlike data fields
        /// they are created non-editable; the method returns false if the control throws.
        /// </summary>
        private bool addSystemField(systemFields sf)
        {
            try
            {
                TXTextControl.TextField f = new TXTextControl.TextField();
                f.Deleteable = true;
                f.Editable = false;
                f.ShowActivated = true;
                switch(sf)
                {
                    case systemFields.cFecha:
                        f.Name = "@Fecha";
                        break;
                    case systemFields.cHora:
                        f.Name = "@Hora";
                        break;
                    case systemFields.cFechaHora:
                        f.Name = "@FechaHora";
                        break;
                }
                f.Text = f.Name;
                textControl.TextFields.Add(f);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void horaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            addSystemField(systemFields.cHora);
        }

        private void fechaHoraToolStripMenuItem_Click(object sender, EventArgs e)
        {
            addSystemField(systemFields.cFechaHora);
        }

        private void toolFormat_Click(object sender, EventArgs e)
        {
            setFormat();
        }

        /// <summary>
        /// With the cursor in a text field, that field's format dialog opens; anywhere else the
        /// editor's general formatting styles dialog is shown instead.
        /// </summary>
        private void setFormat()
        {
            try
            {
                TXTextControl.TextField campoActual = textControl.TextFields.GetItem();
                if (campoActual == null) { this.textControl.FormattingStylesDialog(); return; }
                dlgTextField dlg = new dlgTextField();
                dlg.setField(campoActual);
                dlg.ShowDialog();
                dlg.Dispose();
                dlg = null;
            }
            catch (Exception)
            {
            }
        }

        private void insertarToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void tablaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            dlgTable dlg = new dlgTable();
            dlg.ShowDialog();
            if (dlg.buttonOK) { this.textControl.Tables.Add(dlg.filas(), dlg.columnas()); }
            dlg.Close();
            dlg = null;
        }

        private void columnaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.textControl.Tables.GetItem() != null) { this.textControl.Tables.GetItem().Columns.Add(TXTextControl.TableAddPosition.Before); }
        }

        private void columnaALaDerechaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.textControl.Tables.GetItem() != null) { this.textControl.Tables.GetItem().Columns.Add(TXTextControl.TableAddPosition.After); }
        }

        private void filaArribaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.textControl.Tables.GetItem() != null) { this.textControl.Tables.GetItem().Rows.Add(TXTextControl.TableAddPosition.Before, 1); }
        }

        private void filaAbajoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.textControl.Tables.GetItem() != null) { this.textControl.Tables.GetItem().Rows.Add(TXTextControl.TableAddPosition.After, 1); }
        }

        private void tablaToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                this.textControl.Tables.Remove();
            }
            catch (Exception)
            {
            }
        }

        private void columnaToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (this.textControl.Tables.GetItem() != null) { this.textControl.Tables.GetItem().Columns.Remove(); }
        }

        private void filaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.textControl.Tables.GetItem() != null) { this.textControl.Tables.GetItem().Rows.Remove(); }
        }

        private void propiedadesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.textControl.TableFormatDialog();
            }
            catch (Exception)
            {
            }
        }

        private void listaDeRegistrosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // With a base of 100 and a maximum of 200, offsets 0..100 are allowed, which means
                // 101 record lists; at offset 101 the sum 201 exceeds the limit and the insert is
                // refused.
                if (idTableRecordList + last_idTableRecordList > max_idTableRecordList)
                {
                    MessageBox.Show("Límite alcanzado ("+max_idTableRecordList.ToString()+"). No es posible agregar otra lista en esta plantilla.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                dlgTable dlg = new dlgTable();
                // Record lists are always created with two rows; the dialog only lets the user
                // choose the column count.
                dlg.onlyCols(2);
                dlg.ShowDialog();
                if (dlg.buttonOK)
                {
                    // The third argument fixes the table ID at base plus offset. Example: with
                    // offset 3 the table gets ID 103 and the offset becomes 4. Offsets are never
                    // lowered here when tables are deleted.
                    this.textControl.Tables.Add(2, dlg.columnas(), idTableRecordList + last_idTableRecordList);
                    last_idTableRecordList++;
                }
                dlg.Close();
                dlg = null;
            }
            catch (Exception ex)
            {
                this.cM.showMsg(ex.Message, MessageBoxIcon.Warning);
            }
        }

        private void tsImage_Click(object sender, EventArgs e)
        {
        }

        private void imprimirToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The file name without its extension is passed to Print as the document name.
                this.textControl.Print(System.IO.Path.GetFileNameWithoutExtension(this.template));
            }
            catch (Exception)
            {
            }
        }

        private void cortarToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.textControl.Cut();
            }
            catch (Exception)
            {
            }
        }

        private void copiarToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.textControl.Copy();
            }
            catch (Exception)
            {
            }
        }

        private void pegarToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.textControl.Paste();
            }
            catch (Exception)
            {
            }
        }

        private void propiedadesToolStripButton_Click(object sender, EventArgs e)
        {

        }

        private void eliminarOrigenToolStripButton_Click(object sender, EventArgs e)
        {
            deleteDTemplate();
        }

        private void toolStripEliminarCampo_Click(object sender, EventArgs e)
        {
            deleteParameter();
        }

        /// <summary>
        /// Removes the text field at the input position after a Yes/No confirmation and shows a
        /// hint when the cursor is not in a field.
        /// </summary>
        private void deleteParameter()
        {
            try
            {
                TXTextControl.TextField campoActual = textControl.TextFields.GetItem();
                if (campoActual == null) { MessageBox.Show("Seleccione un campo.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                if (MessageBox.Show("¿Eliminar el parametro seleccionado?", "Plantillas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.textControl.TextFields.Remove(campoActual);
                }
            }
            catch (Exception)
            {
            }
        }

        private void tsConfigPage_Click(object sender, EventArgs e)
        {
            try
            {
                this.textControl.SectionFormatDialog(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only Yes or No is offered, so the window always closes, whether or not the save succeeds
        /// or its file dialog is cancelled.
        /// </summary>
        private void dlgTemplate_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (MessageBox.Show("¿Desea guardar los cambios?", "Plantillas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.save();
            }
        }

        /// <summary>
        /// Stops the user from typing into a field by writing the field's display name back over
        /// any changed text. Example: a name such as "x&amp;Clientes@Nombre" uses
        /// "Clientes@Nombre"; only the part between the first and second "&amp;" is kept.
        /// </summary>
        private void textControl_TextFieldChanged(object sender, TXTextControl.TextFieldEventArgs e)
        {
            try
            {
                string name = e.TextField.Name;
                if (name.Contains("&")) { name = name.Split('&')[1].ToString(); }
                // The case-insensitive comparison lets changes that only affect letter case stay
                // in place.
                if (e.TextField.Text.ToLower() != name.ToLower())
                {
                    // Text that has been emptied is left empty rather than restored.
                    if (e.TextField.Text != "")
                    {
                        e.TextField.Text = name;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Este evétno se usa para poder meter enter en los campos
        /// dentro de las tablas que no son de registro
        /// </summary>
        private void textControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Handles both Enter and Space, despite the inline note naming only Enter.
                if (e.KeyChar == '\r' || e.KeyChar == ' ') //Enter
                {
                    if (this.textControl.TextFields.GetItem() != null)
                    {
                        // Moves the caret one character forward. If it is then past the field's
                        // end, the key is typed outside the field; if it is still inside a field,
                        // the key is swallowed by setting KeyChar to '\0'.
                        this.textControl.InputPosition = new TXTextControl.InputPosition(this.textControl.InputPosition.TextPosition + 1);
                        if (this.textControl.TextFields.GetItem() != null) e.KeyChar = '\0';
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void textControl_TextFieldDoubleClicked(object sender, TXTextControl.TextFieldEventArgs e)
        {
            setFormat();
        }

        private void textControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Pressing Delete while the caret is in a field goes through deleteParameter and
                // its confirmation prompt.
                if (e.KeyCode == Keys.Delete)
                {
                    if (this.textControl.TextFields.GetItem() != null)
                    {
                        this.deleteParameter();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void nuevoToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.cM.newTemplate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Offers to save the current template before replacing it. A fresh cTXTemplate is created
        /// so record sources from the old file do not carry over, and the same load sequence as on
        /// startup is then run.
        /// </summary>
        private void abrirToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                openFileDialog.FileName = "";
                openFileDialog.Filter = "Plantilla *.txf|*.txf";
                if (openFileDialog.ShowDialog() != DialogResult.OK) { return; }
                // This question comes after a file is picked, so cancelling the open dialog leaves
                // the current template untouched without asking.
                if (MessageBox.Show("¿Desea guardar los cambios en "+ TXTemplate.Name +"?", "Plantillas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.save();
                }
                this.template = openFileDialog.FileName;
                this.TXTemplate = new cTXTemplate();
                last_idTableRecordList = 0;
                editTemplate();
                loadDTemplate();
            }
            catch (Exception ex)
            {
                this.cM.showMsg(ex.Message, MessageBoxIcon.Warning);
            }
        }

        private void tsImage_ButtonClick(object sender, EventArgs e)
        {
            incluirImagen();
        }

        private void incluirImágenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            incluirImagen();
        }

        private void incluirImagen()
        {
            try
            {
                openFileDialog.FileName = "";
                openFileDialog.Filter = "Imagenes(*.jpg,*.jpeg,*.bmp,*.png,*.gif,*.tif,*.wmf)|*.jpg;*.jpeg;*.bmp;*.png;*.gif;*.tif;*.wmf";
                if(openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The image is inserted at the pixel location of the input position at 100%
                    // scaling, and the user can resize and move it.
                    Point p = textControl.InputPosition.Location;
                    TXTextControl.Image i = new TXTextControl.Image();
                    i.FileName = openFileDialog.FileName;
                    i.Sizeable = true;
                    i.Moveable = true;
                    i.HorizontalScaling = 100;
                    i.VerticalScaling = 100;
                    i.SaveMode = TXTextControl.ImageSaveMode.Unpacked;
                    textControl.Images.Add(i, p, TXTextControl.ImageInsertionMode.InsertOrAdd);
                }
            }
            catch (Exception ex)
            {
                this.cM.showMsg(ex.Message, MessageBoxIcon.Warning);
            }
        }

        private void incluirReferenciaAImágenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                dlgImage dlg = new dlgImage();
                // The dialog receives the shared template and the main object, and on OK supplies
                // a ready-made image object through img.
                dlg.setObjects(this.TXTemplate, this.cM);
                dlg.ShowDialog();
                if (dlg.buttonOK)
                {
                    Point p = textControl.InputPosition.Location;
                    textControl.Images.Add(dlg.img, p, TXTextControl.ImageInsertionMode.InsertOrAdd);
                }
                dlg = null;
            }
            catch (Exception ex)
            {
                this.cM.showMsg(ex.Message, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Obtenemos el siguiente ID para el siguiente cursor de datos del DTemplate
        /// </summary>
        private int getNewRecordTableID()
        {
            // Returns one more than the highest ID among all tables, not only record lists, and
            // never less than idTableRecordList. Example: tables with IDs 5, 100 and 102 give 103,
            // and a document with no tables gives 100.
            int lastID = this.idTableRecordList - 1;
            foreach (TXTextControl.Table tabla in textControl.Tables)
            {
                if (tabla.ID > lastID) { lastID = tabla.ID; }
            }
            return lastID + 1;
        }
    }
}
