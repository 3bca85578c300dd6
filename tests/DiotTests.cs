/*
 * Checks the GenerateDIOT cMain against the sample ERP database: generarDIOT fills its private
 * listaElementos with one string array per DIOT row, elegirFecha asks for a month through
 * frmRangoDeFechas and shows the result in a frmBrowser grid, and that browser's exportar menu
 * writes the batch text file. Months are passed zero-based, so 2 is March and 4 is May. The
 * fixture database is shared by the tests of this class, so the May rows added by one test stay
 * for the others, which only look at March.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GenerateDIOT;
using Xunit;

namespace tests
{
    public class DiotTests : IClassFixture<ErpDatabase>
    {
        cMain main = new cMain();
        ErpDatabase erp;

        public DiotTests(ErpDatabase erp)
        {
            this.erp = erp;
            // cMain reads the database through the ADO connection held by the EDO_Fx object.
            main.setObjects(new EDOFx.EDO_Fx { ADOCnn = Db.Ado(erp.Name) });
        }

        [Fact]
        public void GenerarDIOTGroupsTheMonthsPaidLines()
        {
            // The error text is the assertion message, shown only if generation fails.
            Assert.True(main.generarDIOT(2025, 2), main.lastErrorDescription);
            List<string[]> rows = Db.Field<List<string[]>>(main, "listaElementos");
            // A full row has 22 fields; the expected one is built by splitting the known leading
            // fields into it and setting the rest by index, and the split leaves an empty string
            // at index 3 where the list holds null.
            var papeleria = new string[22];
            "04|85|PCE010101AB1||Papelería del Centro|001".Split('|').CopyTo(papeleria, 0);
            // Cash 1000 + half of 1000 through accounts payable at 16 %, 200 exempt, 1000 at 0 %
            // bought by bank; the cancelled expense (99) and April's are left out.
            papeleria[3] = null;
            papeleria[7] = "1500"; papeleria[18] = "1000"; papeleria[19] = "200"; papeleria[20] = "0"; papeleria[21] = "0";
            Assert.Equal(papeleria, rows[0]);

            Assert.Equal(new[] { "04", "03", "SFR020202CD2" }, rows[1].Take(3));
            Assert.Equal("500", rows[1][10]);
            Assert.Equal(11.0, double.Parse(rows[1][21]), 6);
            Assert.Equal("20", rows[1][20]);

            Assert.Equal(new[] { "05", "85", null, "US-998877", "Global Supplies Inc", "002" }, rows[2].Take(6));
            Assert.Equal("2000", rows[2][13]);
            Assert.Equal("300", rows[2][17]);

            Assert.Equal(new[] { "04", "85", "SFR020202CD2" }, rows[3].Take(3));
            Assert.Equal("1000", rows[3][7]);
            Assert.Equal(4, rows.Count);
            // generarDIOT still returns true with four rows while lastErrorDescription reports a
            // national supplier with no RFC.
            Assert.Equal("El elemento RFC para el tipo de proveedor nacional es obligatorio.", main.lastErrorDescription);

            // May: two cash purchases of one supplier with withheld IVA, the second with two lines,
            // the first with two other purchases applied to it.
            Db.Scalar(erp.Name, "INSERT INTO MovCaja VALUES (10, '2025-05-05', -1160), (11, '2025-05-06', -580);"
                + "INSERT INTO Compra VALUES (10, 1000, 160, 0, 0, 0, 0, 0, 10, NULL, 1, 2, NULL, NULL), (11, 500, 80, 0, 0, 0, 0, 0, 11, NULL, 1, 2, NULL, NULL),"
                + " (12, 100, 0, 0, 0, 0, 0, 0, NULL, NULL, 1, 2, 10, 1), (13, 100, 0, 0, 0, 0, 0, 0, NULL, NULL, 1, 2, 10, 1);"
                + "INSERT INTO ut_diot VALUES (20, NULL, 10, 10, 0), (21, NULL, 11, 5, 0);"
                + "INSERT INTO DDiot VALUES (20, 20, 1000, 1, 1, 0), (21, 21, 500, 1, 1, 0), (22, 21, 80, 3, 1, 0);");
            Assert.True(main.generarDIOT(2025, 4), main.lastErrorDescription);
            // Single asserts that both May purchases of the one supplier merge into one row, with
            // 1000 + 500 = 1500 at index 7.
            string[] mayo = Db.Field<List<string[]>>(main, "listaElementos").Single();
            Assert.Equal(new[] { "04", "85", "SFR020202CD2", "1500", "80", "15" }, mayo.Take(3).Concat(new[] { mayo[7], mayo[19], mayo[20] }));
        }

        frmBrowser showMarch2025()
        {
            Ui.Answer<frmRangoDeFechas>(f =>
            {
                Db.Field<NumericUpDown>(f, "numYear").Value = 2025;
                Db.Field<ComboBox>(f, "cmbMes").SelectedIndex = 2;
                Db.Field<Button>(f, "btnAceptar").PerformClick();
            });
            main.elegirFecha();
            // Last picks the newest browser if an earlier one is still open.
            return Application.OpenForms.OfType<frmBrowser>().Last();
        }

        [Fact]
        public void ElegirFechaShowsTheMonthInTheBrowser()
        {
            frmBrowser browser = showMarch2025();
            DataGridView grid = Db.Field<DataGridView>(browser, "DGrid");
            // The grid lists the foreign supplier first, unlike the generarDIOT list, and its
            // amounts are text with two decimals.
            Assert.Equal(new[] { "US-998877", "Papelería del Centro" }, new[] { grid.Rows[0].Cells[3].Value, grid.Rows[1].Cells[4].Value });
            Assert.Equal("1500.00", grid.Rows[1].Cells[7].Value);
            Assert.Equal("0.00", grid.Rows[1].Cells[8].Value);
            browser.Close();
        }

        [Fact]
        public void ExportarWritesTheBatchFile()
        {
            frmBrowser browser = showMarch2025();
            DataGridView grid = Db.Field<DataGridView>(browser, "DGrid");
            // Type cells as a table read from elsewhere holds them: equal text, other strings.
            foreach (DataGridViewRow r in grid.Rows)
                r.Cells[0].Value = new string(((string)r.Cells[0].Value).ToCharArray());
            // Without the nationality of the foreign supplier the export stops with a message.
            var message = Ui.AnswerMessage(DialogResult.OK);
            exportar(browser);
            Assert.StartsWith("Cuando el proveedor es extranjero", message());
            // The nationality of a foreign supplier is typed in the grid before exporting.
            grid.Rows[0].Cells[6].Value = "Estadounidense";
            string folder = exportar(browser);
            browser.Close();

            string[] lines = File.ReadAllLines(Directory.GetFiles(folder, "BatchBelvavo - *.txt").Single());
            // The file follows the grid order, foreign supplier first; the national line leaves
            // fields 4 and 5 and the zero amounts empty, where the list held a name, "001" and
            // "0".
            Assert.Equal(4, lines.Length);
            Assert.Equal("05|85||US-998877|Global Supplies Inc|002|Estadounidense|||||||2000||||300|||||", lines[0]);
            Assert.Equal("04|85|PCE010101AB1|||||1500|||||||||||1000|200|||", lines[1]);
        }

        /// <summary>Exportar into a new folder, picked as the user would: a folder, then OK.</summary>
        static string exportar(frmBrowser browser)
        {
            string folder = Path.Combine(Path.GetTempPath(), Db.NewName("diot"));
            Directory.CreateDirectory(folder);
            // The folder dialog shows up as a form named DialogForm whose owner field is the
            // FolderBrowserDialog; its SelectedPath is set before OK is clicked.
            Ui.Answer(f => f.GetType().Name == "DialogForm", f =>
            {
                ((FolderBrowserDialog)Db.Field<CommonDialog>(f, "owner")).SelectedPath = folder;
                f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            // The answer is registered first because this click opens the folder dialog.
            Db.Field<ToolStripMenuItem>(browser, "exportar").PerformClick();
            return folder;
        }
    }
}
