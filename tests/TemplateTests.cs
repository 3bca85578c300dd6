/*
 * Tests the template designer dlgTemplate, the template files it reads and writes, the merged
 * preview of cMain and the query wrapper cCommonConnection, all against a MySQL database shared
 * through the ErpDatabase fixture. templateFile builds a template in code and saves it to the temp
 * folder, which the constructor also sets as the template path so the returned "{RUTAPLANTILLAS}"
 * name resolves there. Designer tests show the dialog without blocking and drive its private
 * handlers through Ui.Call. Before calling a handler, they queue answers for the modal windows it
 * opens. Field names carry where a value comes from: "source@column" outside a record list,
 * "source>column" inside one, and an optional format before "&".
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dsgnTemplateTXTC2;
using MySql.Data.MySqlClient;
using TXTextControl;
using Xunit;

namespace tests
{
    public class TemplateTests : IClassFixture<ErpDatabase>
    {
        ErpDatabase erp;
        cMain main = new cMain();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own cMain and opened
        /// MySQL connection while the database fixture is shared.
        /// </summary>
        public TemplateTests(ErpDatabase erp)
        {
            this.erp = erp;
            MySqlConnection cnn = new MySqlConnection(Db.ConnectionString(erp.Name));
            cnn.Open();
            main.cmConnection.connection = cnn;
            main.cmConnection.cnnType = cCommonConnection.enumConnectionType.cMySQL;
            // Must be the folder that save writes to, since template names are given relative to
            // the template path.
            main.valueTemplatePath = Path.GetTempPath();
        }

        /// <summary>
        /// A template with the record source Cliente, a data field that is not editable, a typed
        /// space, and record lists 100 and 103, the second with Ventas fields in its second row.
        /// </summary>
        static string templateFile()
        {
            TextControl tx = new TextControl();
            tx.Text = "Cliente: ";
            // Position 9 is just after the nine characters of "Cliente: ", so the field follows
            // the label.
            tx.InputPosition = new InputPosition(9);
            tx.TextFields.Add(new TextField { Name = "Cliente@NombreFiscal", Text = "Cliente@NombreFiscal" });
            // Typing through the control's key handler adds the space after the field as a user
            // would.
            Ui.Call(tx, "OnKeyPress", new KeyPressEventArgs(' '));
            // "dd/MM/yyyy" before "&" is the format the preview applies to the system date field
            // @Fecha.
            tx.TextFields.Add(new TextField { Name = "dd/MM/yyyy&@Fecha", Text = "@Fecha" });
            // Tables.Add takes rows, columns and ID; IDs 100 and 103 fall in the range the
            // designer numbers record lists from.
            tx.Tables.Add(2, 1, 100);
            tx.Tables.Add(2, 2, 103);
            Table ventas = tx.Tables.Cast<Table>().Last();
            ventas.Cells.GetItem(1, 1).Text = "Folio";
            tx.InputPosition = new InputPosition(ventas.Cells.GetItem(2, 1).Start);
            tx.TextFields.Add(new TextField { Name = "Ventas>Folio", Text = "Ventas>Folio" });
            tx.InputPosition = new InputPosition(ventas.Cells.GetItem(2, 2).Start);
            // The format "00000" pads Sys_PK to five digits, so key 3 shows as 00003 in the
            // preview.
            tx.TextFields.Add(new TextField { Name = "00000&Ventas>Sys_PK", Text = "Ventas>Sys_PK" });

            cTXTemplate t = new cTXTemplate { Name = "prueba" };
            t.DTemplate.Add(new cDTemplate { Name = "Cliente", Sql = "SELECT NombreFiscal, RFC FROM Cliente WHERE Sys_PK={PK}" });
            // {PK} is replaced by the key given to the preview, and the IF macro keeps its THEN or
            // ELSE text. For key 1, 1>1 is false, so 1=1 keeps the customer's sales; for key 2,
            // 2>1 is true, so 1=0 leaves the list empty, as PreviewMergesTheRecordsData checks.
            t.DTemplate.Add(new cDTemplate { Name = "Ventas", Sql = "SELECT Sys_PK, Folio FROM Comprobante WHERE Cliente={PK} AND {IF***{PK}>1***THEN***1=0***ELSE***1=1} ORDER BY Folio" });
            return save(tx, t);
        }

        static string save(TextControl tx, cTXTemplate t)
        {
            // The control's content goes into the template object before it is written, so the
            // file carries both the document and its record sources.
            tx.Save(out t.TxControlContent, BinaryStreamType.InternalFormat);
            string file = Path.Combine(Path.GetTempPath(), Db.NewName("plantilla") + ".txf");
            Assert.True(t.save(file));
            // The returned name is relative to the template path placeholder, not a full path.
            return "{RUTAPLANTILLAS}" + Path.GetFileName(file);
        }

        dlgTemplate designer(string template)
        {
            dlgTemplate dlg = new dlgTemplate { cM = main, template = template };
            // Show rather than ShowDialog lets the test go on and call handlers on the open
            // dialog.
            dlg.Show();
            return dlg;
        }

        static void close(dlgTemplate dlg)
        {
            // Queued before Close so that a message box raised on closing is answered No instead
            // of blocking the test.
            Ui.AnswerMessage(DialogResult.No);
            dlg.Close();
        }

        /// <summary>The text of the preview, or the message that the preview shows instead.</summary>
        static string preview(cMain m, string template, long pk)
        {
            string shown = null;
            // Queued before showPreview because the window is shown from inside that call; the
            // timer reads and closes it from the same message loop so the call can return. Either
            // the preview or a message box is accepted, so the result is the message text when no
            // preview appears.
            Ui.Answer(f => f is frmDefault || f.GetType().Name == "MessageBoxForm", f =>
            {
                shown = f is frmDefault ? Db.Field<TextControl>(f, "textControlOnWindow").Text : Db.Field<string>(f, "msgbox_text");
                f.Close();
            });
            m.showPreview(template, pk);
            return shown;
        }

        static TextControl editor(dlgTemplate dlg) { return Db.Field<TextControl>(dlg, "textControl"); }
        static ToolStripComboBox combo(dlgTemplate dlg, string name) { return Db.Field<ToolStripComboBox>(dlg, name); }
        static string[] names(TextControl tx) { return tx.TextFields.Cast<TextField>().Select(f => f.Name).ToArray(); }

        [Fact]
        public void OpenTemplateFile()
        {
            dlgTemplate dlg = designer(templateFile());
            // After loading, every field must be editable, whatever flag it held in the file.
            Assert.All(editor(dlg).TextFields.Cast<TextField>(), f => Assert.True(f.Editable));
            // The counter reads 4 for a file whose lists are 100 and 103.
            Assert.Equal(4, Db.Field<int>(dlg, "last_idTableRecordList"));
            // The source combo lists the record sources in file order, and the field combo lists
            // the columns of the first source's SQL.
            Assert.Equal(new object[] { "Cliente", "Ventas" }, combo(dlg, "toolStripCmbDTemplate").Items.Cast<object>());
            Assert.Equal(new[] { "NombreFiscal", "RFC" }, combo(dlg, "toolStripCmbFields").Items.Cast<object>().Select(o => o.ToString()));
            editor(dlg).InputPosition = new InputPosition(0);
            // A key typed at position 0 goes in front of the existing text.
            Ui.Call(editor(dlg), "OnKeyPress", new KeyPressEventArgs('A'));
            Assert.StartsWith("ACliente: ", editor(dlg).Text);
            close(dlg);

            // In a new template each typed character follows the one before, repeated ones too.
            dlg = designer("");
            foreach (char c in "Cliente: ")
                Ui.Call(editor(dlg), "OnKeyPress", new KeyPressEventArgs(c));
            Assert.Equal("Cliente: ", editor(dlg).Text);
            close(dlg);
        }

        [Fact]
        public void SaveAndReloadTemplate()
        {
            string file = templateFile();
            dlgTemplate dlg = designer(file);
            Ui.Call(dlg, "addSystemField", dlgTemplate.systemFields.cHora);
            string image = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Db.NewName("imagenes"))).FullName, "logo.png");
            // A blank 4x4 bitmap is enough for incluirImagen to embed.
            new System.Drawing.Bitmap(4, 4).Save(image);
            // Mono's file picker is answered as the user would: a file name, then Open. It starts in
            // a folder without images, whatever folder it remembers: answered while it makes the
            // thumbnails of a folder's images, it never closes.
            Db.Field<OpenFileDialog>(dlg, "openFileDialog").InitialDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Db.NewName("inicio"))).FullName;
            // Queued before incluirImagen, which opens the picker modally; the handler reaches the
            // picker through the dialog form's owner and fills in its file name field.
            Ui.Answer(f => f.GetType().Name == "DialogForm", f =>
            {
                CommonDialog picker = Db.Field<CommonDialog>(f, "owner");
                Db.Field<ComboBox>(picker, "fileNameComboBox").Text = image;
                Db.Field<Button>(picker, "openSaveButton").PerformClick();
            });
            Ui.Call(dlg, "incluirImagen");
            // The page setup window is answered by editing the margins object in its property
            // grid; the Top of 50 is checked after the reload.
            Ui.Answer(f => f.Text == "Página", f =>
            {
                ((PageMargins)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).Top = 50;
                f.Close();
            });
            Ui.Call(dlg, "tsConfigPage_Click", null, EventArgs.Empty);
            // Captured before saving, so the reloaded text can be compared with what the designer
            // showed.
            string shown = editor(dlg).Text;
            Assert.True((bool)Ui.Call(dlg, "save"));
            close(dlg);

            dlg = designer(file);
            // The image appears in the text as its file name in brackets, between the time field
            // and the label.
            Assert.StartsWith("@Hora[" + Path.GetFileName(image) + "]Cliente: Cliente@NombreFiscal @Fecha", shown);
            Assert.Equal(shown, editor(dlg).Text);
            Assert.Contains("@Hora", names(editor(dlg)));
            Assert.Equal(50, editor(dlg).PageMargins.Top);
            Assert.Equal(2, dlg.TXTemplate.DTemplate.Count);
            close(dlg);

            cTXTemplate empty = new cTXTemplate { Name = "vacía" };
            // A template with no document content is refused by save, which leaves the reason in
            // lastError.
            Assert.False(empty.save(Path.Combine(Path.GetTempPath(), Db.NewName("vacia") + ".txf")));
            Assert.NotEqual("", empty.lastError);
        }

        [Fact]
        public void RecordSourcesAreAddedEditedAndDeleted()
        {
            dlgTemplate dlg = designer(templateFile());
            string[] refusals = new string[3];
            // Each click shows a refusal modally, so a fresh answer is queued before it and the
            // returned function reads the message text afterwards. The refusals come from an empty
            // name, a name that differs from "Cliente" only in case, and a query that fails; a
            // valid query then closes the dialog.
            Ui.Answer<dlgDTemplate>(d =>
            {
                TextBox name = Db.Field<TextBox>(d, "txtName"), sql = Db.Field<TextBox>(d, "txtSql");
                Button ok = Db.Field<Button>(d, "btnAceptar");
                sql.Text = "SELECT Serie FROM BlockDocumentos WHERE Sys_PK={PK}";
                var message = Ui.AnswerMessage(DialogResult.OK);
                ok.PerformClick();
                refusals[0] = message();
                name.Text = "cliente";
                message = Ui.AnswerMessage(DialogResult.OK);
                ok.PerformClick();
                refusals[1] = message();
                name.Text = "Bloques";
                sql.Text = "SELECT Serie FROM NoExiste";
                message = Ui.AnswerMessage(DialogResult.OK);
                ok.PerformClick();
                refusals[2] = message();
                sql.Text = "SELECT Serie FROM BlockDocumentos WHERE Sys_PK={PK}";
                ok.PerformClick();
            });
            // addDTemplate returns true once the dialog was accepted.
            Assert.True((bool)Ui.Call(dlg, "addDTemplate"));
            Assert.Equal("Escriba el nombre del origen de registros.", refusals[0]);
            Assert.StartsWith("Ya existe un origen de registros", refusals[1]);
            Assert.StartsWith("La instrucción SQL no se pudo ejecutar", refusals[2]);

            ToolStripComboBox sources = combo(dlg, "toolStripCmbDTemplate");
            // Selecting a source refills the field combo with the columns of its SQL.
            sources.SelectedItem = "Bloques";
            Assert.Equal(new[] { "Serie" }, combo(dlg, "toolStripCmbFields").Items.Cast<object>().Select(o => o.ToString()));
            Ui.Answer<dlgDTemplate>(d =>
            {
                Db.Field<TextBox>(d, "txtSql").Text = "SELECT Sys_PK, Serie FROM BlockDocumentos";
                Db.Field<Button>(d, "btnAceptar").PerformClick();
            });
            Assert.True((bool)Ui.Call(dlg, "editDTemplate"));
            Assert.Equal("SELECT Sys_PK, Serie FROM BlockDocumentos", dlg.TXTemplate.getADTemplate("Bloques").Sql);

            sources.SelectedItem = "Bloques";
            // Confirms the delete question, which would otherwise block deleteDTemplate.
            Ui.AnswerMessage(DialogResult.Yes);
            Assert.True((bool)Ui.Call(dlg, "deleteDTemplate"));
            Assert.Null(dlg.TXTemplate.getADTemplate("Bloques"));
            Assert.DoesNotContain("Bloques", sources.Items.Cast<object>());
            close(dlg);
        }

        [Fact]
        public void FieldsAreNamedByWhereTheyStand()
        {
            dlgTemplate dlg = designer(templateFile());
            TextControl tx = editor(dlg);
            // At position 0, outside any table, the new field gets the "@" form of its source and
            // column.
            tx.InputPosition = new InputPosition(0);
            Assert.True((bool)Ui.Call(dlg, "addTextField"));
            Table lista = tx.Tables.Cast<Table>().First(t => t.ID == 100);
            tx.InputPosition = new InputPosition(lista.Cells.GetItem(2, 1).Start);
            // Index 1 is RFC, the second column of Cliente.
            combo(dlg, "toolStripCmbFields").SelectedIndex = 1;
            // Inside a record list, the same source yields the ">" form, Cliente>RFC.
            Assert.True((bool)Ui.Call(dlg, "addTextField"));
            Ui.Call(dlg, "addSystemField", dlgTemplate.systemFields.cFechaHora);
            // Ventas fields are filtered out, so only the Cliente fields and the system fields are
            // compared.
            Assert.Equal(new[] { "Cliente@NombreFiscal", "Cliente@NombreFiscal", "dd/MM/yyyy&@Fecha", "Cliente>RFC", "@FechaHora" }, names(tx).Where(n => !n.Contains("Ventas")));

            TextField fechaHora = tx.TextFields.Cast<TextField>().Last(f => f.Name == "@FechaHora");
            tx.InputPosition = new InputPosition(fechaHora.Start);
            Ui.Answer<dlgTextField>(d =>
            {
                Db.Field<ComboBox>(d, "cmbFormato").Text = "dd/MM/yyyy HH:mm";
                Db.Field<Button>(d, "btnAceptar").PerformClick();
            });
            // setFormat puts the chosen format in front of the name, joined by "&".
            Ui.Call(dlg, "setFormat");
            Assert.Equal("dd/MM/yyyy HH:mm&@FechaHora", fechaHora.Name);
            fechaHora.Text = "otro";
            // Setting the text does not stick; the field keeps showing its name without the
            // format.
            Assert.Equal("@FechaHora", fechaHora.Text);

            Ui.AnswerMessage(DialogResult.Yes);
            // After the Yes, deleteParameter removes the field at the input position.
            Ui.Call(dlg, "deleteParameter");
            Assert.DoesNotContain(fechaHora, tx.TextFields.Cast<TextField>());
            close(dlg);
        }

        [Fact]
        public void RecordListsAreNumberedFrom100To200()
        {
            dlgTemplate dlg = designer("");
            // Each list dialog is answered before its handler runs; accepting the defaults gives a
            // two-row list.
            Ui.Answer<dlgTable>(d => Db.Field<Button>(d, "btnAceptar").PerformClick());
            Ui.Call(dlg, "listaDeRegistrosToolStripMenuItem_Click", null, EventArgs.Empty);
            Ui.Answer<dlgTable>(d => Db.Field<Button>(d, "btnAceptar").PerformClick());
            Ui.Call(dlg, "listaDeRegistrosToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { 100, 101 }, editor(dlg).Tables.Cast<Table>().Select(t => t.ID));
            Assert.Equal(2, editor(dlg).Tables.Cast<Table>().First().Rows.Count);

            // Setting the private counter to 101 brings the designer to where one more list would
            // pass the limit of 200. The next request is then refused with a message, and no table
            // is added.
            typeof(dlgTemplate).GetField("last_idTableRecordList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(dlg, 101);
            var message = Ui.AnswerMessage(DialogResult.OK);
            Ui.Call(dlg, "listaDeRegistrosToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal("Límite alcanzado (200). No es posible agregar otra lista en esta plantilla.", message());
            Assert.Equal(2, editor(dlg).Tables.Count);
            close(dlg);
        }

        [Fact]
        public void FieldAddedRightAfterARecordListIsFilledPerRecord()
        {
            dlgTemplate dlg = designer(templateFile());
            TextControl tx = editor(dlg);
            // The cursor goes to the end of the text, so the new list is the last table.
            tx.InputPosition = new InputPosition(tx.Text.Length);
            Ui.Answer<dlgTable>(d => Db.Field<Button>(d, "btnAceptar").PerformClick());
            Ui.Call(dlg, "listaDeRegistrosToolStripMenuItem_Click", null, EventArgs.Empty);
            combo(dlg, "toolStripCmbDTemplate").SelectedItem = "Ventas";
            // Index 1 is Folio, the second column of Ventas.
            combo(dlg, "toolStripCmbFields").SelectedIndex = 1;
            Assert.True((bool)Ui.Call(dlg, "addTextField"));
            // Adding a column to the right must leave the field in the list's data row, as the
            // next check shows.
            Ui.Call(dlg, "columnaALaDerechaToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.EndsWith("| | | |\n| |Ventas>Folio| |\n", tx.Text);
            Assert.True((bool)Ui.Call(dlg, "save"));
            close(dlg);
            // The preview repeats that row once per sale of customer 1, giving folios 7, 9, 41 and
            // 43 in ORDER BY Folio order.
            Assert.EndsWith("| | | |\n| |7| |\n| |9| |\n| |41| |\n| |43| |\n", preview(main, dlg.template, 1));
        }

        [Fact]
        public void ImageReferenceNamesItsSourceAndColumn()
        {
            dlgTemplate dlg = designer(templateFile());
            Ui.Answer<dlgImage>(d =>
            {
                // RFC is picked from the columns of the selected source, Cliente.
                Db.Field<ComboBox>(d, "cmbColumna").SelectedItem = "RFC";
                Db.Field<Button>(d, "btnAceptar").PerformClick();
            });
            Ui.Call(dlg, "incluirReferenciaAImágenToolStripMenuItem_Click", null, EventArgs.Empty);
            TXTextControl.Image img = editor(dlg).Images.Cast<TXTextControl.Image>().Single();
            // The image is named "source@column", as a field outside a list would be.
            Assert.Equal("Cliente@RFC", img.Name);
            // A picture file must exist on disk for the reference to be shown.
            Assert.True(File.Exists(img.FileName));
            close(dlg);
        }

        [Fact]
        public void PreviewMergesTheRecordsData()
        {
            string template = templateFile();
            string shown = preview(main, template, 1);
            // After the merged customer name comes today's date, formatted by the dd/MM/yyyy
            // prefix of the date field.
            Assert.StartsWith("Cliente: Comercial del Norte SA de CV " + DateTime.Now.ToString("dd/MM/yyyy"), shown);
            // Each row shows Folio, then Sys_PK padded by "00000"; for example, sale 3 with folio
            // 7 gives |7|00003|.
            Assert.Contains("|7|00003|\n|9|00005|\n|41|00001|\n|43|00006|\n", shown);

            // For another customer the conditional macro leaves the list without records.
            shown = preview(main, template, 2);
            Assert.Contains("Juan Pérez López", shown);
            // The header row stays, followed by the list's data row left empty.
            Assert.EndsWith("|Folio| |\n| | |\n", shown);
        }

        [Fact]
        public void PreviewFormatsTimeColumnsOverMySqlAndADODB()
        {
            TextControl tx = new TextControl();
            // The TIME column is formatted with HH:mm:ss; the same template is previewed over
            // MySQL and then ADODB, and both must give 10:00:00.
            tx.TextFields.Add(new TextField { Name = "HH:mm:ss&Horas@Hora", Text = "Horas@Hora" });
            cTXTemplate t = new cTXTemplate { Name = "horas" };
            t.DTemplate.Add(new cDTemplate { Name = "Horas", Sql = "SELECT TIME(FechaHora) AS Hora FROM Comprobante WHERE Sys_PK={PK}" });
            string template = save(tx, t);
            Assert.Equal("10:00:00", preview(main, template, 1));

            // A second cMain shares the template path but reads through an ADODB connection.
            cMain ado = new cMain { valueTemplatePath = main.valueTemplatePath };
            ado.cmConnection = new cCommonConnection { connection = Db.Ado(erp.Name), cnnType = cCommonConnection.enumConnectionType.cADODB };
            Assert.Equal("10:00:00", preview(ado, template, 1));
        }

        [Fact]
        public void CommonConnectionOverMySqlAndADODB()
        {
            cCommonConnection mysql = main.cmConnection;
            // getJustFieldsName returns the query's column names in select order.
            Assert.Equal(new object[] { "Sys_PK", "Serie" }, mysql.getJustFieldsName("SELECT Sys_PK, Serie FROM BlockDocumentos").ToArray());
            object reader = mysql.getASQLResult("SELECT Serie FROM BlockDocumentos");
            Assert.IsType<MySqlDataReader>(reader);
            // closeThis releases the reader before the same connection runs the next query; a
            // MySQL connection allows one open reader at a time.
            mysql.closeThis(reader);
            Assert.Equal(2, mysql.getDataSet("SELECT Serie FROM BlockDocumentos").Tables[0].Rows.Count);
            // A failing query gives null and leaves its reason in lastError instead of throwing.
            Assert.Null(mysql.getJustFieldsName("SELECT x FROM NoExiste"));
            Assert.NotEqual("", mysql.lastError);

            cCommonConnection ado = new cCommonConnection { connection = Db.Ado(erp.Name), cnnType = cCommonConnection.enumConnectionType.cADODB };
            Assert.Equal(new object[] { "Sys_PK", "Serie" }, ado.getJustFieldsName("SELECT Sys_PK, Serie FROM BlockDocumentos").ToArray());
            ADODB.Recordset rs = (ADODB.Recordset)ado.getASQLResult("SELECT Serie FROM BlockDocumentos");
            ado.closeThis(rs);
            // For ADODB, getDataSet gives null with a fixed message, while column names and
            // recordsets still work.
            Assert.Null(ado.getDataSet("SELECT 1"));
            Assert.Equal("Error. Imposible ejecutar para ADODB.Connection", ado.lastError);

            // An ODBC connection with no connection object answers getDataSet with null and "No
            // implementado".
            cCommonConnection odbc = new cCommonConnection { cnnType = cCommonConnection.enumConnectionType.cODBC };
            Assert.Null(odbc.getDataSet("SELECT 1"));
            Assert.Equal("No implementado", odbc.lastError);
        }
    }
}
