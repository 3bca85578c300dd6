/*
 * Asks for the rows and columns of a new table; onlyCols fixes the rows, so only the columns are
 * chosen, as record lists need.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dsgnTemplateTXTC2
{
    public class dlgTable : Form
    {
        /// <summary>
        /// Set true only by the Aceptar button; Cancelar and Escape (which clicks it as the
        /// CancelButton) set it false, and closing the window by its title bar leaves it as it was.
        /// </summary>
        public bool buttonOK = false;

        private Label label1;
        private Label label2;
        private NumericUpDown numFilas;
        private NumericUpDown numColumnas;
        private Button btnAceptar;
        private Button btnCancelar;

        public dlgTable()
        {
            InitializeComponent();
        }

        public int filas()
        {
            return (int)numFilas.Value;
        }

        public int columnas()
        {
            return (int)numColumnas.Value;
        }

        /// <summary>
        /// The row count must lie in numFilas' range of 1 to 100, or setting Value throws
        /// ArgumentOutOfRangeException; disabling the spinner keeps the user from changing it.
        /// </summary>
        public void onlyCols(int rows)
        {
            numFilas.Value = rows;
            numFilas.Enabled = false;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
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
            this.numFilas = new NumericUpDown();
            this.numColumnas = new NumericUpDown();
            this.btnAceptar = new Button();
            this.btnCancelar = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numFilas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numColumnas)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Filas:";
            // 
            // numFilas
            // 
            this.numFilas.Location = new Point(90, 12);
            this.numFilas.Minimum = 1;
            this.numFilas.Maximum = 100;
            this.numFilas.Name = "numFilas";
            this.numFilas.Size = new Size(60, 20);
            this.numFilas.TabIndex = 0;
            this.numFilas.Value = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Text = "Columnas:";
            // 
            // numColumnas
            // 
            this.numColumnas.Location = new Point(90, 42);
            this.numColumnas.Minimum = 1;
            this.numColumnas.Maximum = 20;
            this.numColumnas.Name = "numColumnas";
            this.numColumnas.Size = new Size(60, 20);
            this.numColumnas.TabIndex = 1;
            this.numColumnas.Value = 2;
            // 
            // btnAceptar
            // 
            this.btnAceptar.Location = new Point(12, 80);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new Size(75, 23);
            this.btnAceptar.TabIndex = 2;
            this.btnAceptar.Text = "&Aceptar";
            this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new Point(93, 80);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 3;
            this.btnCancelar.Text = "&Cancelar";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // dlgTable
            // 
            this.AcceptButton = this.btnAceptar;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(182, 115);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numFilas);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numColumnas);
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgTable";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Tabla";
            ((System.ComponentModel.ISupportInitialize)(this.numFilas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numColumnas)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
