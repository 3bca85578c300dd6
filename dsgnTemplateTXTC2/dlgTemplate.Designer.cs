namespace dsgnTemplateTXTC2
{
    partial class dlgTemplate
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dlgTemplate));
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.imprimirToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.cortarToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.copiarToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pegarToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripFormat = new System.Windows.Forms.ToolStrip();
            this.abrirToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.nuevoToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.guardarToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsConfigPage = new System.Windows.Forms.ToolStripButton();
            this.vistaPreviaToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.propiedadesToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripCmbDTemplate = new System.Windows.Forms.ToolStripComboBox();
            this.agregarOrigenToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.editarOrigenToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.eliminarOrigenToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripCmbFields = new System.Windows.Forms.ToolStripComboBox();
            this.toolAddField = new System.Windows.Forms.ToolStripButton();
            this.toolStripEliminarCampo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolFormat = new System.Windows.Forms.ToolStripButton();
            this.tsImage = new System.Windows.Forms.ToolStripSplitButton();
            this.incluirImágenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.incluirReferenciaAImágenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripTable = new System.Windows.Forms.ToolStripDropDownButton();
            this.insertarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tablaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.listaDeRegistrosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.columnaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnaALaDerechaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.filaArribaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filaAbajoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eliminarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tablaToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.columnaToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.filaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.propiedadesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSystem = new System.Windows.Forms.ToolStripDropDownButton();
            this.fechaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.horaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fechaHoraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel2 = new System.Windows.Forms.Panel();
            this.textControl = new TXTextControl.TextControl();
            this.rulerBar2 = new TXTextControl.RulerBar();
            this.rulerBar1 = new TXTextControl.RulerBar();
            this.buttonBar1 = new TXTextControl.ButtonBar();
            this.statusBar1 = new TXTextControl.StatusBar();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolStripFormat.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Controls.Add(this.toolStripFormat);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(950, 51);
            this.panel1.TabIndex = 6;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.imprimirToolStripButton,
            this.toolStripSeparator,
            this.cortarToolStripButton,
            this.copiarToolStripButton,
            this.pegarToolStripButton,
            this.toolStripSeparator2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 25);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(950, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // imprimirToolStripButton
            // 
            this.imprimirToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.imprimirToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("imprimirToolStripButton.Image")));
            this.imprimirToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.imprimirToolStripButton.Name = "imprimirToolStripButton";
            this.imprimirToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.imprimirToolStripButton.Text = "&Imprimir";
            this.imprimirToolStripButton.Click += new System.EventHandler(this.imprimirToolStripButton_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // cortarToolStripButton
            // 
            this.cortarToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cortarToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("cortarToolStripButton.Image")));
            this.cortarToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cortarToolStripButton.Name = "cortarToolStripButton";
            this.cortarToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.cortarToolStripButton.Text = "Cort&ar";
            this.cortarToolStripButton.Click += new System.EventHandler(this.cortarToolStripButton_Click);
            // 
            // copiarToolStripButton
            // 
            this.copiarToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.copiarToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("copiarToolStripButton.Image")));
            this.copiarToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copiarToolStripButton.Name = "copiarToolStripButton";
            this.copiarToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.copiarToolStripButton.Text = "&Copiar";
            this.copiarToolStripButton.Click += new System.EventHandler(this.copiarToolStripButton_Click);
            // 
            // pegarToolStripButton
            // 
            this.pegarToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pegarToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("pegarToolStripButton.Image")));
            this.pegarToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pegarToolStripButton.Name = "pegarToolStripButton";
            this.pegarToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.pegarToolStripButton.Text = "&Pegar";
            this.pegarToolStripButton.Click += new System.EventHandler(this.pegarToolStripButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripFormat
            // 
            this.toolStripFormat.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.abrirToolStripButton,
            this.nuevoToolStripButton,
            this.guardarToolStripButton,
            this.toolStripSeparator6,
            this.tsConfigPage,
            this.vistaPreviaToolStripButton,
            this.propiedadesToolStripButton,
            this.toolStripSeparator4,
            this.toolStripCmbDTemplate,
            this.agregarOrigenToolStripButton,
            this.editarOrigenToolStripButton,
            this.eliminarOrigenToolStripButton,
            this.toolStripCmbFields,
            this.toolAddField,
            this.toolStripEliminarCampo,
            this.toolStripSeparator1,
            this.toolFormat,
            this.tsImage,
            this.toolStripSeparator3,
            this.toolStripTable,
            this.toolStripSeparator5,
            this.toolStripSystem});
            this.toolStripFormat.Location = new System.Drawing.Point(0, 0);
            this.toolStripFormat.Name = "toolStripFormat";
            this.toolStripFormat.Size = new System.Drawing.Size(950, 25);
            this.toolStripFormat.TabIndex = 1;
            this.toolStripFormat.Text = "Formato";
            // 
            // abrirToolStripButton
            // 
            this.abrirToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.abrirToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("abrirToolStripButton.Image")));
            this.abrirToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.abrirToolStripButton.Name = "abrirToolStripButton";
            this.abrirToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.abrirToolStripButton.Text = "&Abrir";
            this.abrirToolStripButton.Click += new System.EventHandler(this.abrirToolStripButton_Click);
            // 
            // nuevoToolStripButton
            // 
            this.nuevoToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.nuevoToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("nuevoToolStripButton.Image")));
            this.nuevoToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.nuevoToolStripButton.Name = "nuevoToolStripButton";
            this.nuevoToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.nuevoToolStripButton.Text = "&Nuevo";
            this.nuevoToolStripButton.Click += new System.EventHandler(this.nuevoToolStripButton_Click);
            // 
            // guardarToolStripButton
            // 
            this.guardarToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.guardarToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("guardarToolStripButton.Image")));
            this.guardarToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.guardarToolStripButton.Name = "guardarToolStripButton";
            this.guardarToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.guardarToolStripButton.Text = "Guardar";
            this.guardarToolStripButton.Click += new System.EventHandler(this.guardarToolStripButton_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // tsConfigPage
            // 
            this.tsConfigPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsConfigPage.Image = ((System.Drawing.Image)(resources.GetObject("tsConfigPage.Image")));
            this.tsConfigPage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsConfigPage.Name = "tsConfigPage";
            this.tsConfigPage.Size = new System.Drawing.Size(23, 22);
            this.tsConfigPage.Text = "Configuración de página";
            this.tsConfigPage.Click += new System.EventHandler(this.tsConfigPage_Click);
            // 
            // vistaPreviaToolStripButton
            // 
            this.vistaPreviaToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.vistaPreviaToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("vistaPreviaToolStripButton.Image")));
            this.vistaPreviaToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.vistaPreviaToolStripButton.Name = "vistaPreviaToolStripButton";
            this.vistaPreviaToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.vistaPreviaToolStripButton.Text = "Vista previa";
            this.vistaPreviaToolStripButton.Click += new System.EventHandler(this.vistaPreviaToolStripButton_Click);
            // 
            // propiedadesToolStripButton
            // 
            this.propiedadesToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.propiedadesToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("propiedadesToolStripButton.Image")));
            this.propiedadesToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.propiedadesToolStripButton.Name = "propiedadesToolStripButton";
            this.propiedadesToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.propiedadesToolStripButton.Text = "Propiedades";
            this.propiedadesToolStripButton.Visible = false;
            this.propiedadesToolStripButton.Click += new System.EventHandler(this.propiedadesToolStripButton_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripCmbDTemplate
            // 
            this.toolStripCmbDTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripCmbDTemplate.Name = "toolStripCmbDTemplate";
            this.toolStripCmbDTemplate.Size = new System.Drawing.Size(121, 25);
            this.toolStripCmbDTemplate.SelectedIndexChanged += new System.EventHandler(this.toolStripCmbDTemplate_SelectedIndexChanged);
            // 
            // agregarOrigenToolStripButton
            // 
            this.agregarOrigenToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.agregarOrigenToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("agregarOrigenToolStripButton.Image")));
            this.agregarOrigenToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.agregarOrigenToolStripButton.Name = "agregarOrigenToolStripButton";
            this.agregarOrigenToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.agregarOrigenToolStripButton.Text = "Agregar origen de registro";
            this.agregarOrigenToolStripButton.Click += new System.EventHandler(this.agregarOrigenToolStripButton_Click);
            // 
            // editarOrigenToolStripButton
            // 
            this.editarOrigenToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editarOrigenToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("editarOrigenToolStripButton.Image")));
            this.editarOrigenToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editarOrigenToolStripButton.Name = "editarOrigenToolStripButton";
            this.editarOrigenToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.editarOrigenToolStripButton.Text = "Editar origen de registro";
            this.editarOrigenToolStripButton.Click += new System.EventHandler(this.editarOrigenToolStripButton_Click);
            // 
            // eliminarOrigenToolStripButton
            // 
            this.eliminarOrigenToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.eliminarOrigenToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("eliminarOrigenToolStripButton.Image")));
            this.eliminarOrigenToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.eliminarOrigenToolStripButton.Name = "eliminarOrigenToolStripButton";
            this.eliminarOrigenToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.eliminarOrigenToolStripButton.Text = "Eliminar";
            this.eliminarOrigenToolStripButton.Click += new System.EventHandler(this.eliminarOrigenToolStripButton_Click);
            // 
            // toolStripCmbFields
            // 
            this.toolStripCmbFields.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripCmbFields.Name = "toolStripCmbFields";
            this.toolStripCmbFields.Size = new System.Drawing.Size(121, 25);
            // 
            // toolAddField
            // 
            this.toolAddField.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolAddField.Image = ((System.Drawing.Image)(resources.GetObject("toolAddField.Image")));
            this.toolAddField.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolAddField.Name = "toolAddField";
            this.toolAddField.Size = new System.Drawing.Size(23, 22);
            this.toolAddField.Text = "Agregar campo";
            this.toolAddField.Click += new System.EventHandler(this.toolAddField_Click);
            // 
            // toolStripEliminarCampo
            // 
            this.toolStripEliminarCampo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripEliminarCampo.Image = ((System.Drawing.Image)(resources.GetObject("toolStripEliminarCampo.Image")));
            this.toolStripEliminarCampo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripEliminarCampo.Name = "toolStripEliminarCampo";
            this.toolStripEliminarCampo.Size = new System.Drawing.Size(23, 22);
            this.toolStripEliminarCampo.Text = "Eliminar campo";
            this.toolStripEliminarCampo.Click += new System.EventHandler(this.toolStripEliminarCampo_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolFormat
            // 
            this.toolFormat.Image = ((System.Drawing.Image)(resources.GetObject("toolFormat.Image")));
            this.toolFormat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolFormat.Name = "toolFormat";
            this.toolFormat.Size = new System.Drawing.Size(67, 22);
            this.toolFormat.Text = "Formato";
            this.toolFormat.Click += new System.EventHandler(this.toolFormat_Click);
            // 
            // tsImage
            // 
            this.tsImage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsImage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.incluirImágenToolStripMenuItem,
            this.incluirReferenciaAImágenToolStripMenuItem});
            this.tsImage.Image = ((System.Drawing.Image)(resources.GetObject("tsImage.Image")));
            this.tsImage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsImage.Name = "tsImage";
            this.tsImage.Size = new System.Drawing.Size(32, 22);
            this.tsImage.Text = "Imagen";
            this.tsImage.Click += new System.EventHandler(this.tsImage_Click);
            this.tsImage.ButtonClick += new System.EventHandler(this.tsImage_ButtonClick);
            // 
            // incluirImágenToolStripMenuItem
            // 
            this.incluirImágenToolStripMenuItem.Name = "incluirImágenToolStripMenuItem";
            this.incluirImágenToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.incluirImágenToolStripMenuItem.Text = "Incluir imagen";
            this.incluirImágenToolStripMenuItem.Click += new System.EventHandler(this.incluirImágenToolStripMenuItem_Click);
            // 
            // incluirReferenciaAImágenToolStripMenuItem
            // 
            this.incluirReferenciaAImágenToolStripMenuItem.Name = "incluirReferenciaAImágenToolStripMenuItem";
            this.incluirReferenciaAImágenToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.incluirReferenciaAImágenToolStripMenuItem.Text = "Incluir referencia a imagen";
            this.incluirReferenciaAImágenToolStripMenuItem.Click += new System.EventHandler(this.incluirReferenciaAImágenToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripTable
            // 
            this.toolStripTable.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertarToolStripMenuItem,
            this.eliminarToolStripMenuItem,
            this.toolStripMenuItem4,
            this.propiedadesToolStripMenuItem});
            this.toolStripTable.Image = ((System.Drawing.Image)(resources.GetObject("toolStripTable.Image")));
            this.toolStripTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripTable.Name = "toolStripTable";
            this.toolStripTable.Size = new System.Drawing.Size(67, 22);
            this.toolStripTable.Text = "Tablas";
            // 
            // insertarToolStripMenuItem
            // 
            this.insertarToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tablaToolStripMenuItem,
            this.listaDeRegistrosToolStripMenuItem,
            this.toolStripMenuItem2,
            this.columnaToolStripMenuItem,
            this.columnaALaDerechaToolStripMenuItem,
            this.toolStripMenuItem1,
            this.filaArribaToolStripMenuItem,
            this.filaAbajoToolStripMenuItem});
            this.insertarToolStripMenuItem.Name = "insertarToolStripMenuItem";
            this.insertarToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
            this.insertarToolStripMenuItem.Text = "Insertar";
            this.insertarToolStripMenuItem.Click += new System.EventHandler(this.insertarToolStripMenuItem_Click);
            // 
            // tablaToolStripMenuItem
            // 
            this.tablaToolStripMenuItem.Name = "tablaToolStripMenuItem";
            this.tablaToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.tablaToolStripMenuItem.Text = "Tabla";
            this.tablaToolStripMenuItem.Click += new System.EventHandler(this.tablaToolStripMenuItem_Click);
            // 
            // listaDeRegistrosToolStripMenuItem
            // 
            this.listaDeRegistrosToolStripMenuItem.Name = "listaDeRegistrosToolStripMenuItem";
            this.listaDeRegistrosToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.listaDeRegistrosToolStripMenuItem.Text = "Lista de registros";
            this.listaDeRegistrosToolStripMenuItem.Click += new System.EventHandler(this.listaDeRegistrosToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(178, 6);
            // 
            // columnaToolStripMenuItem
            // 
            this.columnaToolStripMenuItem.Name = "columnaToolStripMenuItem";
            this.columnaToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.columnaToolStripMenuItem.Text = "Columna a la izquierda";
            this.columnaToolStripMenuItem.Click += new System.EventHandler(this.columnaToolStripMenuItem_Click);
            // 
            // columnaALaDerechaToolStripMenuItem
            // 
            this.columnaALaDerechaToolStripMenuItem.Name = "columnaALaDerechaToolStripMenuItem";
            this.columnaALaDerechaToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.columnaALaDerechaToolStripMenuItem.Text = "Columna a la derecha";
            this.columnaALaDerechaToolStripMenuItem.Click += new System.EventHandler(this.columnaALaDerechaToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(178, 6);
            // 
            // filaArribaToolStripMenuItem
            // 
            this.filaArribaToolStripMenuItem.Name = "filaArribaToolStripMenuItem";
            this.filaArribaToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.filaArribaToolStripMenuItem.Text = "Fila arriba";
            this.filaArribaToolStripMenuItem.Click += new System.EventHandler(this.filaArribaToolStripMenuItem_Click);
            // 
            // filaAbajoToolStripMenuItem
            // 
            this.filaAbajoToolStripMenuItem.Name = "filaAbajoToolStripMenuItem";
            this.filaAbajoToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.filaAbajoToolStripMenuItem.Text = "Fila abajo";
            this.filaAbajoToolStripMenuItem.Click += new System.EventHandler(this.filaAbajoToolStripMenuItem_Click);
            // 
            // eliminarToolStripMenuItem
            // 
            this.eliminarToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tablaToolStripMenuItem1,
            this.toolStripMenuItem3,
            this.columnaToolStripMenuItem1,
            this.filaToolStripMenuItem});
            this.eliminarToolStripMenuItem.Name = "eliminarToolStripMenuItem";
            this.eliminarToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
            this.eliminarToolStripMenuItem.Text = "Eliminar";
            // 
            // tablaToolStripMenuItem1
            // 
            this.tablaToolStripMenuItem1.Name = "tablaToolStripMenuItem1";
            this.tablaToolStripMenuItem1.Size = new System.Drawing.Size(115, 22);
            this.tablaToolStripMenuItem1.Text = "Tabla";
            this.tablaToolStripMenuItem1.Click += new System.EventHandler(this.tablaToolStripMenuItem1_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(112, 6);
            // 
            // columnaToolStripMenuItem1
            // 
            this.columnaToolStripMenuItem1.Name = "columnaToolStripMenuItem1";
            this.columnaToolStripMenuItem1.Size = new System.Drawing.Size(115, 22);
            this.columnaToolStripMenuItem1.Text = "Columna";
            this.columnaToolStripMenuItem1.Click += new System.EventHandler(this.columnaToolStripMenuItem1_Click);
            // 
            // filaToolStripMenuItem
            // 
            this.filaToolStripMenuItem.Name = "filaToolStripMenuItem";
            this.filaToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
            this.filaToolStripMenuItem.Text = "Fila";
            this.filaToolStripMenuItem.Click += new System.EventHandler(this.filaToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(130, 6);
            // 
            // propiedadesToolStripMenuItem
            // 
            this.propiedadesToolStripMenuItem.Name = "propiedadesToolStripMenuItem";
            this.propiedadesToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
            this.propiedadesToolStripMenuItem.Text = "Propiedades";
            this.propiedadesToolStripMenuItem.Click += new System.EventHandler(this.propiedadesToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSystem
            // 
            this.toolStripSystem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSystem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fechaToolStripMenuItem,
            this.horaToolStripMenuItem,
            this.fechaHoraToolStripMenuItem});
            this.toolStripSystem.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSystem.Image")));
            this.toolStripSystem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSystem.Name = "toolStripSystem";
            this.toolStripSystem.Size = new System.Drawing.Size(129, 22);
            this.toolStripSystem.Text = "Parámetros de sistema";
            // 
            // fechaToolStripMenuItem
            // 
            this.fechaToolStripMenuItem.Name = "fechaToolStripMenuItem";
            this.fechaToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.fechaToolStripMenuItem.Text = "Fecha";
            this.fechaToolStripMenuItem.Click += new System.EventHandler(this.fechaToolStripMenuItem_Click);
            // 
            // horaToolStripMenuItem
            // 
            this.horaToolStripMenuItem.Name = "horaToolStripMenuItem";
            this.horaToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.horaToolStripMenuItem.Text = "Hora";
            this.horaToolStripMenuItem.Click += new System.EventHandler(this.horaToolStripMenuItem_Click);
            // 
            // fechaHoraToolStripMenuItem
            // 
            this.fechaHoraToolStripMenuItem.Name = "fechaHoraToolStripMenuItem";
            this.fechaHoraToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.fechaHoraToolStripMenuItem.Text = "Fecha/Hora";
            this.fechaHoraToolStripMenuItem.Click += new System.EventHandler(this.fechaHoraToolStripMenuItem_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.textControl);
            this.panel2.Controls.Add(this.rulerBar2);
            this.panel2.Controls.Add(this.rulerBar1);
            this.panel2.Controls.Add(this.buttonBar1);
            this.panel2.Controls.Add(this.statusBar1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 51);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(950, 404);
            this.panel2.TabIndex = 7;
            // 
            // textControl
            // 
            this.textControl.AllowDrag = true;
            this.textControl.AllowDrop = true;
            this.textControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textControl.Font = new System.Drawing.Font("Arial", 10F);
            this.textControl.Location = new System.Drawing.Point(25, 53);
            this.textControl.Name = "textControl";
            this.textControl.PageMargins.Bottom = 79;
            this.textControl.PageMargins.Left = 79;
            this.textControl.PageMargins.Right = 79;
            this.textControl.PageMargins.Top = 79;
            this.textControl.Size = new System.Drawing.Size(925, 332);
            this.textControl.TabIndex = 7;
            this.textControl.ViewMode = TXTextControl.ViewMode.PageView;
            this.textControl.Click += new System.EventHandler(this.textControl_Click);
            this.textControl.TextFieldChanged += new TXTextControl.TextFieldEventHandler(this.textControl_TextFieldChanged);
            this.textControl.TextFieldDoubleClicked += new TXTextControl.TextFieldEventHandler(this.textControl_TextFieldDoubleClicked);
            this.textControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textControl_KeyDown);
            this.textControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textControl_KeyPress);
            // 
            // rulerBar2
            // 
            this.rulerBar2.Alignment = TXTextControl.RulerBarAlignment.Vertical;
            this.rulerBar2.Dock = System.Windows.Forms.DockStyle.Left;
            this.rulerBar2.Location = new System.Drawing.Point(0, 53);
            this.rulerBar2.Name = "rulerBar2";
            this.rulerBar2.Size = new System.Drawing.Size(25, 332);
            this.rulerBar2.TabIndex = 8;
            this.rulerBar2.Text = "rulerBar2";
            // 
            // rulerBar1
            // 
            this.rulerBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.rulerBar1.Location = new System.Drawing.Point(0, 28);
            this.rulerBar1.Name = "rulerBar1";
            this.rulerBar1.Size = new System.Drawing.Size(950, 25);
            this.rulerBar1.TabIndex = 9;
            this.rulerBar1.Text = "rulerBar1";
            // 
            // buttonBar1
            // 
            this.buttonBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonBar1.Location = new System.Drawing.Point(0, 0);
            this.buttonBar1.Name = "buttonBar1";
            this.buttonBar1.Size = new System.Drawing.Size(950, 28);
            this.buttonBar1.TabIndex = 6;
            this.buttonBar1.Text = "buttonBar1";
            // 
            // statusBar1
            // 
            this.statusBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusBar1.Location = new System.Drawing.Point(0, 385);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(950, 19);
            this.statusBar1.TabIndex = 10;
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog1";
            // 
            // dlgTemplate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(950, 455);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "dlgTemplate";
            this.Text = "Plantilla para impresión";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.dlgTemplate_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.dlgTemplate_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStripFormat.ResumeLayout(false);
            this.toolStripFormat.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStrip toolStripFormat;
        private System.Windows.Forms.Panel panel2;
        private TXTextControl.RulerBar rulerBar2;
        private TXTextControl.RulerBar rulerBar1;
        private TXTextControl.ButtonBar buttonBar1;
        private TXTextControl.StatusBar statusBar1;
        private TXTextControl.TextControl textControl;
        private System.Windows.Forms.ToolStripButton guardarToolStripButton;
        private System.Windows.Forms.ToolStripComboBox toolStripCmbDTemplate;
        private System.Windows.Forms.ToolStripButton editarOrigenToolStripButton;
        private System.Windows.Forms.ToolStripComboBox toolStripCmbFields;
        private System.Windows.Forms.ToolStripButton toolAddField;
        private System.Windows.Forms.ToolStripButton agregarOrigenToolStripButton;
        private System.Windows.Forms.ToolStripButton eliminarOrigenToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton vistaPreviaToolStripButton;
        private System.Windows.Forms.ToolStripDropDownButton toolStripTable;
        private System.Windows.Forms.ToolStripDropDownButton toolStripSystem;
        private System.Windows.Forms.ToolStripMenuItem fechaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem horaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fechaHoraToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolFormat;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem insertarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tablaToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem columnaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem columnaALaDerechaToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem filaArribaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filaAbajoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eliminarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tablaToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem columnaToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem filaToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem propiedadesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem listaDeRegistrosToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton imprimirToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripButton cortarToolStripButton;
        private System.Windows.Forms.ToolStripButton copiarToolStripButton;
        private System.Windows.Forms.ToolStripButton pegarToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton propiedadesToolStripButton;
        private System.Windows.Forms.ToolStripButton toolStripEliminarCampo;
        private System.Windows.Forms.ToolStripButton tsConfigPage;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ToolStripButton abrirToolStripButton;
        private System.Windows.Forms.ToolStripButton nuevoToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSplitButton tsImage;
        private System.Windows.Forms.ToolStripMenuItem incluirImágenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem incluirReferenciaAImágenToolStripMenuItem;
    }
}
