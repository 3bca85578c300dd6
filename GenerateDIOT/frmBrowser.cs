/*
 * Shows a table of supplier transactions in a grid and writes its rows to a pipe-delimited text
 * file. setObjects binds the DataTable, freezes and greys the first seven columns, and rewrites
 * the amount columns 7–21 as two-decimal text. The Exportar menu item reads those same 22 grid
 * cells, checks rows of type "05", and writes one line per row. The grid is the only state shared
 * between loading and export, so setObjects must run before export. Export errors are not shown to
 * the user; they are kept in LastErrorDescription.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GenerateDIOT {
    public class frmBrowser : Form {
        /// <summary>
        /// Holds the message of the last exception caught during export and is never cleared by
        /// this form, so callers read it to learn why no file, or only part of one, was written.
        /// </summary>
        public string LastErrorDescription;
        private DataGridView DGrid;
        private MenuStrip menuStrip1;
        /// <summary>
        /// Its Click event runs exportarToolStripMenuItem_Click, the routine that writes the batch
        /// file.
        /// </summary>
        private ToolStripMenuItem exportar;
        private ToolStripMenuItem salirToolStripMenuItem;
        private System.ComponentModel.IContainer components = null;

        public frmBrowser() {
            InitializeComponent();
        }

        /// <summary>
        /// Expects a table with at least 22 columns, because columns 0–21 are indexed directly. A
        /// narrower table throws ArgumentOutOfRangeException.
        /// </summary>
        public void setObjects(DataTable dt) {
            DGrid.DataSource = dt;
            DGrid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[0].Width = 50;
            DGrid.Columns[0].Frozen = true;
            DGrid.Columns[0].DefaultCellStyle.BackColor = Color.LightGray;
            DGrid.Columns[0].ReadOnly = true;
            DGrid.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[1].Width = 60;
            DGrid.Columns[1].Frozen = true;
            DGrid.Columns[1].DefaultCellStyle.BackColor = Color.LightGray;
            DGrid.Columns[1].ReadOnly = true;
            DGrid.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[2].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[2].Frozen = true;
            DGrid.Columns[2].DefaultCellStyle.BackColor = Color.LightGray;
            DGrid.Columns[2].ReadOnly = true;
            DGrid.Columns[3].Frozen = true;
            DGrid.Columns[3].DefaultCellStyle.BackColor = Color.LightGray;
            DGrid.Columns[3].ReadOnly = true;
            DGrid.Columns[3].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[3].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[4].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[4].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[4].Width = 200;
            DGrid.Columns[4].Frozen = true;
            DGrid.Columns[4].DefaultCellStyle.BackColor = Color.LightGray;
            DGrid.Columns[4].ReadOnly = true;
            DGrid.Columns[5].Width = 70;
            DGrid.Columns[5].Frozen = true;
            DGrid.Columns[5].DefaultCellStyle.BackColor = Color.LightGray;
            DGrid.Columns[5].ReadOnly = true;
            DGrid.Columns[5].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[5].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[6].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
            DGrid.Columns[6].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGrid.Columns[6].Width = 70;
            DGrid.Columns[6].Frozen = true;
            DGrid.Columns[6].DefaultCellStyle.BackColor = Color.LightGray;
            // Columns 7–21 are sized and styled inside the row loop. With zero rows they keep the
            // grid defaults.
            for (int fila = 0; fila < DGrid.Rows.Count; fila++) {
                for (int columna = 7; columna < 22; columna++) {
                    DGrid.Columns[columna].Width = 150;
                    DGrid.Columns[columna].SortMode = DataGridViewColumnSortMode.NotSortable;
                    DGrid.Columns[columna].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
                    DGrid.Columns[columna].HeaderCell.Style.WrapMode = DataGridViewTriState.True;
                    // A null amount becomes "0.00", and 12.5 becomes "12.50", so the export later
                    // sees numeric text in every amount cell.
                    if (DGrid.Rows[fila].Cells[columna].Value == DBNull.Value) {
                        DGrid.Rows[fila].Cells[columna].Value = 0.ToString("0.00");
                    } else {
                        DGrid.Rows[fila].Cells[columna].Value = Convert.ToDecimal(DGrid.Rows[fila].Cells[columna].Value).ToString("0.00");
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a folder and appends the grid rows to a new text file named with the current
        /// time. Any exception stops the export and is stored in LastErrorDescription instead of
        /// being shown.
        /// </summary>
        private void exportarToolStripMenuItem_Click(object sender, EventArgs e) {
            StreamWriter archivo = null;
            try {
                FolderBrowserDialog dialogo = new FolderBrowserDialog();
                dialogo.Description = "Seleccione un destino para guardar la carga batch";
                if (dialogo.ShowDialog() == DialogResult.OK) {
                    string ruta = dialogo.SelectedPath;
                    string linea = "";
                    // File.AppendText creates the file if it is missing and appends if it exists.
                    // The time parts are joined without separators, each padded to its width.
                    archivo = File.AppendText(ruta + "\\BatchBelvavo - " + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
                    foreach (DataGridViewRow renglon in DGrid.Rows) {
                        // A "05" row, a foreign supplier, must have values in columns 3–6. The
                        // first row that fails this shows a message naming the supplier and ends
                        // the export.
                        if (renglon.Cells[0].Value.ToString() == "05") {
                            if (!(renglon.Cells[3].Value != DBNull.Value && renglon.Cells[4].Value != DBNull.Value && renglon.Cells[5].Value != DBNull.Value && renglon.Cells[6].Value != DBNull.Value)) {
                                MessageBox.Show("Cuando el proveedor es extranjero debe contener Número de ID Fiscal, Nombre, País de Residencia, Nacionalidad. Error en proveedor: " + renglon.Cells[4].Value);
                                archivo.Close();
                                return;
                            }
                        }
                        // Every row gets exactly 22 fields, each followed by "|", so every line
                        // ends with a pipe.
                        for (int columna = 0; columna < 22; columna++) {
                            // An empty or whitespace cell writes nothing, leaving an empty field
                            // between two pipes.
                            if (!string.IsNullOrWhiteSpace(renglon.Cells[columna].Value.ToString())) {
                                if (columna > 6) {
                                    try {
                                        // Math.Round on a decimal rounds halves to the even
                                        // neighbour, so 1234.50 is written as 1234 and 1235.50 as
                                        // 1236. An amount that rounds to zero is left as an empty
                                        // field.
                                        decimal importe = Math.Round(Convert.ToDecimal(renglon.Cells[columna].Value));
                                        if (importe != 0) {
                                            linea += importe.ToString();
                                        }
                                    } catch {
                                        // Text that does not convert to a number is copied as it
                                        // is.
                                        linea += renglon.Cells[columna].Value.ToString();
                                    }
                                } else if (renglon.Cells[0].Value.ToString() == "04") {
                                    // For "04" rows, columns 4, 5 and 6 are left empty, but their
                                    // separators are still written.
                                    if (columna != 4 && columna != 5 && columna != 6) {
                                        linea += renglon.Cells[columna].Value.ToString();
                                    }
                                } else {
                                    linea += renglon.Cells[columna].Value.ToString();
                                }
                            }
                            linea += "|";
                        }
                        archivo.WriteLine(linea);
                        linea = "";
                    }
                    archivo.Close();
                }
            } catch (Exception ex) {
                if (archivo != null) archivo.Close();
                LastErrorDescription = ex.Message;
            }
        }

        /// <summary>
        /// Lets the user pick one .txt file and opens it with FileMode.Open. If opening fails, it
        /// shows the error text and then rethrows the exception to the caller.
        /// </summary>
        private void importarToolStripMenuItem_Click(object sender, EventArgs e) {
            OpenFileDialog dialogo = new OpenFileDialog();
            dialogo.Multiselect = false;
            dialogo.InitialDirectory = "C:\\";
            dialogo.Filter = "txt files (*.txt)|*.txt";
            dialogo.RestoreDirectory = true;
            dialogo.Title = "Seleccione la carga batch a Importar";
            if (dialogo.ShowDialog() == DialogResult.OK) {
                try {
                    FileStream archivo = File.Open(dialogo.FileName, FileMode.Open);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                    throw;
                }
            }
        }

        private void salirToolStripMenuItem_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Disposes the designer's component container, then the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a grid anchored to all four edges, with no new-row line and full-row selection.
        /// It adds a menu with the Exportar and Salir items and opens the form maximized.
        /// </summary>
        private void InitializeComponent() {
            this.DGrid = new DataGridView();
            this.menuStrip1 = new MenuStrip();
            this.exportar = new ToolStripMenuItem();
            this.salirToolStripMenuItem = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.DGrid)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // DGrid
            // 
            this.DGrid.AllowUserToAddRows = false;
            this.DGrid.AllowUserToResizeColumns = false;
            this.DGrid.AllowUserToResizeRows = false;
            this.DGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.DGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGrid.GridColor = SystemColors.ActiveCaption;
            this.DGrid.Location = new Point(12, 40);
            this.DGrid.Name = "DGrid";
            this.DGrid.RowHeadersVisible = false;
            this.DGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DGrid.Size = new Size(701, 626);
            this.DGrid.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.exportar,
                this.salirToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(725, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // exportar
            // 
            this.exportar.Name = "exportar";
            this.exportar.Size = new Size(62, 20);
            this.exportar.Text = "&Exportar";
            this.exportar.Click += new EventHandler(this.exportarToolStripMenuItem_Click);
            // 
            // salirToolStripMenuItem
            // 
            this.salirToolStripMenuItem.Name = "salirToolStripMenuItem";
            this.salirToolStripMenuItem.Size = new Size(41, 20);
            this.salirToolStripMenuItem.Text = "S&alir";
            this.salirToolStripMenuItem.Click += new EventHandler(this.salirToolStripMenuItem_Click);
            // 
            // frmBrowser
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(725, 678);
            this.Controls.Add(this.DGrid);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmBrowser";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Datos generales";
            this.WindowState = FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.DGrid)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
