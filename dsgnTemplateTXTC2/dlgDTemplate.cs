/*
 * Adds or edits one record source (a name and its SQL) of the shared cTXTemplate. Aceptar refuses
 * an empty or repeated name and an SQL that does not run with the primary-key macro replaced by 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dsgnTemplateTXTC2
{
    public class dlgDTemplate : Form
    {
        /// <summary>
        /// The template whose record-source list this dialog edits; load and Aceptar both look
        /// names up in it, so it must be set before either runs.
        /// </summary>
        public cTXTemplate TXTemplate;
        public cCommonConnection cmConnection;
        /// <summary>
        /// Replaced by "0" when Aceptar test-runs the SQL, so it must be given a non-empty value
        /// first, because String.Replace rejects an empty search string.
        /// </summary>
        public string primaryKeyMacro = "";
        /// <summary>
        /// True once Aceptar has stored the record source in TXTemplate.
        /// </summary>
        public bool buttonOK = false;
        /// <summary>
        /// The record source being edited, or null when adding one.
        /// </summary>
        private cDTemplate current = null;

        private Label label1;
        private Label label2;
        private TextBox txtName;
        private TextBox txtSql;
        private Button btnAceptar;
        private Button btnCancelar;

        public dlgDTemplate()
        {
            InitializeComponent();
        }

        public void addNew()
        {
            current = null;
            txtName.Text = "";
            txtSql.Text = "";
            this.Text = "Nuevo origen de registros";
        }

        /// <summary>
        /// Returns false and leaves the boxes as they were when no source has that name; current is
        /// then null, so Aceptar would add a new source instead of editing.
        /// </summary>
        public bool load(string name)
        {
            current = TXTemplate.getADTemplate(name);
            if (current == null) return false;
            txtName.Text = current.Name;
            txtSql.Text = current.Sql;
            this.Text = "Origen de registros " + current.Name;
            return true;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            string name = txtName.Text.Trim();
            if (name == "")
            {
                MessageBox.Show("Escriba el nombre del origen de registros.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            cDTemplate other = TXTemplate.getADTemplate(name);
            // Comparing with current lets an edited source keep its own name, while renaming it
            // onto another source's name is refused.
            if (other != null && other != current)
            {
                MessageBox.Show("Ya existe un origen de registros con el nombre " + name + ".", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            cMacros macros = new cMacros();
            macros.cmConnection = cmConnection;
            // The SQL only has to run: the key macro becomes 0 and the IF macros are resolved
            // against the database, and a null column list means failure, with the connection's
            // lastError shown.
            if (cmConnection.getJustFieldsName(macros.executeMacro_IF(txtSql.Text.Replace(primaryKeyMacro, "0"))) == null)
            {
                MessageBox.Show("La instrucción SQL no se pudo ejecutar: " + cmConnection.lastError, "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A new source is appended only after every check passes, so a refused or cancelled
            // dialog leaves the list unchanged.
            if (current == null)
            {
                current = new cDTemplate();
                TXTemplate.DTemplate.Add(current);
            }
            current.Name = name;
            // The stored SQL keeps its macros unresolved; they are replaced again each time it
            // runs.
            current.Sql = txtSql.Text;
            buttonOK = true;
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            buttonOK = false;
            this.DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtName = new TextBox();
            this.txtSql = new TextBox();
            this.btnAceptar = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Nombre:";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(70, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(300, 20);
            this.txtName.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Text = "SQL:";
            // 
            // txtSql
            // 
            this.txtSql.Location = new Point(70, 40);
            this.txtSql.Multiline = true;
            this.txtSql.Name = "txtSql";
            this.txtSql.ScrollBars = ScrollBars.Vertical;
            this.txtSql.Size = new Size(300, 150);
            this.txtSql.TabIndex = 1;
            // 
            // btnAceptar
            // 
            this.btnAceptar.Location = new Point(214, 200);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new Size(75, 23);
            this.btnAceptar.TabIndex = 2;
            this.btnAceptar.Text = "&Aceptar";
            this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new Point(295, 200);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "&Cancelar";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // dlgDTemplate
            // 
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(384, 235);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtSql);
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgDTemplate";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
