/*
 * Picks the display format of a data field. The format is kept in the field's name as the prefix
 * "format&", which textControl_TextFieldChanged strips to find the name shown, and the preview
 * applies to the value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dsgnTemplateTXTC2
{
    public class dlgTextField : Form
    {
        private TXTextControl.TextField field;
        /// <summary>
        /// The field's name without its format prefix; btnAceptar_Click joins it back onto the
        /// chosen format.
        /// </summary>
        private string displayName = "";

        private Label label1;
        private Label lblCampo;
        private Label label2;
        private ComboBox cmbFormato;
        private Button btnAceptar;
        private Button btnCancelar;

        public dlgTextField()
        {
            InitializeComponent();
            cmbFormato.Items.AddRange(new object[] { "", "dd/MM/yyyy", "dd/MM/yyyy HH:mm", "HH:mm:ss", "#,##0.00", "$#,##0.00", "0", "00000000" });
        }

        /// <summary>
        /// Must be called before the dialog is shown, since btnAceptar_Click writes to field. A
        /// name such as "dd/MM/yyyy&amp;fecha" gives the format "dd/MM/yyyy" and the shown name
        /// "fecha".
        /// </summary>
        public void setField(TXTextControl.TextField mField)
        {
            field = mField;
            displayName = field.Name;
            string format = "";
            if (displayName.Contains("&"))
            {
                format = displayName.Split('&')[0];
                displayName = displayName.Split('&')[1];
            }
            lblCampo.Text = displayName;
            cmbFormato.Text = format;
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            string format = cmbFormato.Text.Trim();
            // A format containing & would be split wrongly the next time setField reads the name,
            // so it is refused; the dialog stays open because DialogResult is not set.
            if (format.Contains("&"))
            {
                MessageBox.Show("El formato no puede contener el caracter &.", "Plantillas", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // An empty format stores the bare name; "#,##0.00" with "importe" stores
            // "#,##0.00&importe".
            field.Name = format == "" ? displayName : format + "&" + displayName;
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.lblCampo = new Label();
            this.label2 = new Label();
            this.cmbFormato = new ComboBox();
            this.btnAceptar = new Button();
            this.btnCancelar = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Campo:";
            // 
            // lblCampo
            // 
            this.lblCampo.AutoSize = true;
            this.lblCampo.Location = new Point(70, 15);
            this.lblCampo.Name = "lblCampo";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Text = "Formato:";
            // 
            // cmbFormato
            // 
            this.cmbFormato.Location = new Point(70, 42);
            this.cmbFormato.Name = "cmbFormato";
            this.cmbFormato.Size = new Size(180, 21);
            this.cmbFormato.TabIndex = 0;
            // 
            // btnAceptar
            // 
            this.btnAceptar.Location = new Point(94, 80);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new Size(75, 23);
            this.btnAceptar.TabIndex = 1;
            this.btnAceptar.Text = "&Aceptar";
            this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new Point(175, 80);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(75, 23);
            this.btnCancelar.TabIndex = 2;
            this.btnCancelar.Text = "&Cancelar";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // dlgTextField
            // 
            this.AcceptButton = this.btnAceptar;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(264, 115);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblCampo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbFormato);
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.btnCancelar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgTextField";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Formato del campo";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
