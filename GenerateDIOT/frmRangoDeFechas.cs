/*
 * Asks for the month of the DIOT. On Aceptar it keeps the chosen year and month in year and mes,
 * where mes is 0 for January, as generarDIOT expects, and closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenerateDIOT {
    public class frmRangoDeFechas : Form {
        public int year = DateTime.Now.Year;
        /// <summary>
        /// 0 for January through 11 for December.
        /// </summary>
        public int mes = DateTime.Now.Month - 1;
        private Label label1;
        private Label label2;
        private NumericUpDown numYear;
        private ComboBox cmbMes;
        private Button btnAceptar;
        private Button btnCancelar;

        public frmRangoDeFechas() {
            InitializeComponent();
            // The names are added in calendar order, so an item's index equals mes. This must come
            // before the SelectedIndex assignment below, which needs a filled list.
            cmbMes.Items.AddRange(new object[] { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" });
            numYear.Value = year;
            cmbMes.SelectedIndex = mes;
        }

        private void btnAceptar_Click(object sender, EventArgs e) {
            year = (int)numYear.Value;
            // Because the list is DropDownList and starts with an item selected, the index stays
            // in 0 to 11.
            mes = cmbMes.SelectedIndex;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancelar_Click(object sender, EventArgs e) {
            // Cancel leaves year and mes at the values set when the form was built.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// AcceptButton and CancelButton make Enter and Esc act as the two buttons' clicks.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new Label();
            this.label2 = new Label();
            this.numYear = new NumericUpDown();
            this.cmbMes = new ComboBox();
            this.btnAceptar = new Button();
            this.btnCancelar = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numYear)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Año:";
            // 
            // numYear
            // 
            this.numYear.Location = new Point(60, 12);
            this.numYear.Maximum = 2100;
            this.numYear.Minimum = 2000;
            this.numYear.Name = "numYear";
            this.numYear.Size = new Size(70, 20);
            this.numYear.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Text = "Mes:";
            // 
            // cmbMes
            // 
            this.cmbMes.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbMes.Location = new Point(60, 42);
            this.cmbMes.Name = "cmbMes";
            this.cmbMes.Size = new Size(140, 21);
            this.cmbMes.TabIndex = 1;
            // 
            // btnAceptar
            // 
            this.btnAceptar.Location = new Point(44, 80);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new Size(75, 23);
            this.btnAceptar.TabIndex = 2;
            this.btnAceptar.Text = "&Aceptar";
            this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new Point(125, 80);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "&Cancelar";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // frmRangoDeFechas
            // 
            this.AcceptButton = this.btnAceptar;
            this.CancelButton = this.btnCancelar;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(214, 115);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numYear);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbMes);
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRangoDeFechas";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DIOT";
            ((System.ComponentModel.ISupportInitialize)(this.numYear)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
