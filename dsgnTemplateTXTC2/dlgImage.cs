/*
 * Picks a record source and one of its columns for an image reference: img is an image named
 * "source@column" showing a blank placeholder until the preview loads the file the column names.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dsgnTemplateTXTC2
{
    public class dlgImage : Form
    {
        public bool buttonOK = false;
        /// <summary>
        /// Stays null unless Aceptar succeeds; the caller inserts it into the document.
        /// </summary>
        public TXTextControl.Image img = null;
        private cTXTemplate TXTemplate;
        private cMain cM;

        private Label label1;
        private Label label2;
        private ComboBox cmbOrigen;
        private ComboBox cmbColumna;
        private Button btnAceptar;
        private Button btnCancelar;

        public dlgImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the dialog is shown, since cM is also needed by Aceptar; selecting the
        /// first source raises SelectedIndexChanged, which fills the column combo.
        /// </summary>
        public void setObjects(cTXTemplate mTXTemplate, cMain mcM)
        {
            TXTemplate = mTXTemplate;
            cM = mcM;
            cmbOrigen.Items.Clear();
            foreach (cDTemplate dt in TXTemplate.DTemplate)
            {
                cmbOrigen.Items.Add(dt.Name);
            }
            if (cmbOrigen.Items.Count > 0) cmbOrigen.SelectedIndex = 0;
        }

        private void cmbOrigen_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmbColumna.Items.Clear();
            cDTemplate dt = TXTemplate.getADTemplate(cmbOrigen.Text);
            if (dt == null) return;
            cMacros macros = new cMacros();
            macros.cmConnection = cM.cmConnection;
            // Column names come from running the source's SQL with the key macro as 0 and its IF
            // macros resolved; only the names are used, not the rows.
            System.Collections.ArrayList fields = cM.cmConnection.getJustFieldsName(macros.executeMacro_IF(dt.Sql.Replace(cM.primaryKeyMacro, "0")));
            // On failure the column combo stays empty, so Aceptar refuses until another source is
            // picked.
            if (fields == null) { cM.showMsg(cM.cmConnection.lastError, MessageBoxIcon.Warning); return; }
            foreach (object f in fields)
            {
                cmbColumna.Items.Add(f.ToString());
            }
            if (cmbColumna.Items.Count > 0) cmbColumna.SelectedIndex = 0;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            if (cmbOrigen.SelectedItem == null || cmbColumna.SelectedItem == null)
            {
                cM.showMsg("Seleccione un origen de registros y una columna.", MessageBoxIcon.Information);
                return;
            }
            // The same temporary file is written again for every image; its blank 100 by 100
            // picture only fills the space until the preview sets FileName from the column's
            // value.
            string placeholder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "imagen.png");
            using (Bitmap blank = new Bitmap(100, 100))
            {
                using (Graphics g = Graphics.FromImage(blank)) g.Clear(Color.White);
                blank.Save(placeholder, System.Drawing.Imaging.ImageFormat.Png);
            }
            img = new TXTextControl.Image();
            // The preview recognises image references by the '@' in this name and reads the file
            // name from the first row of that source's column.
            img.Name = cmbOrigen.Text + "@" + cmbColumna.Text;
            img.FileName = placeholder;
            img.Sizeable = true;
            img.Moveable = true;
            img.HorizontalScaling = 100;
            img.VerticalScaling = 100;
            img.SaveMode = TXTextControl.ImageSaveMode.Unpacked;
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
            this.cmbOrigen = new ComboBox();
            this.cmbColumna = new ComboBox();
            this.btnAceptar = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Origen:";
            // 
            // cmbOrigen
            // 
            this.cmbOrigen.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbOrigen.Location = new Point(70, 12);
            this.cmbOrigen.Name = "cmbOrigen";
            this.cmbOrigen.Size = new Size(180, 21);
            this.cmbOrigen.TabIndex = 0;
            this.cmbOrigen.SelectedIndexChanged += new EventHandler(this.cmbOrigen_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Text = "Columna:";
            // 
            // cmbColumna
            // 
            this.cmbColumna.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbColumna.Location = new Point(70, 42);
            this.cmbColumna.Name = "cmbColumna";
            this.cmbColumna.Size = new Size(180, 21);
            this.cmbColumna.TabIndex = 1;
            // 
            // btnAceptar
            // 
            this.btnAceptar.Location = new Point(94, 80);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new Size(75, 23);
            this.btnAceptar.TabIndex = 2;
            this.btnAceptar.Text = "&Aceptar";
            this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new Point(175, 80);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "&Cancelar";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // dlgImage
            // 
            this.AcceptButton = this.btnAceptar;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(264, 115);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbOrigen);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbColumna);
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgImage";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Referencia a imagen";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
