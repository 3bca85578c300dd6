/*
 * Drives the CFD list dialog and the cMain row operations against a throwaway ERP database loaded
 * from the sample script. ErpDatabase is created once per test class through IClassFixture and
 * dropped afterwards, so rows one test changes or inserts are seen by later tests of the same
 * class but never by the other class. The list tests open dlgCFDs, set its private combo boxes
 * through Db.Field and read the ListView back as text. The change tests call cMain directly and
 * count the affected ut_CFD rows with plain SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CFDmng;
using Xunit;

namespace tests
{
    public class ErpDatabase : IDisposable
    {
        /// <summary>
        /// The initializer runs when xUnit builds the fixture, before the first test of the class;
        /// Dispose drops the database after its last test.
        /// </summary>
        public string Name = Db.CreateErp();
        public void Dispose() { Db.Drop(Name); }
    }

    public class CfdListTests : IClassFixture<ErpDatabase>
    {
        ErpDatabase erp;
        public CfdListTests(ErpDatabase erp) { this.erp = erp; }

        /// <summary>
        /// Each call gives a fresh cMain bound to its own open ADO connection on the fixture's
        /// database.
        /// </summary>
        cMain host()
        {
            cMain main = new cMain();
            main.setObjects(Db.Ado(erp.Name), cMain.enumConnectionType.cAdodb);
            return main;
        }

        /// <summary>
        /// SubItems[0] is the item's own text, so each array starts with the first column; a
        /// dlgCFDs is passed here as the dlgCFDsFD it derives from, and Db.Field still finds the
        /// ListView because it searches base types.
        /// </summary>
        static string[][] rows(dlgCFDsFD dlg)
        {
            return Db.Field<ListView>(dlg, "lvw").Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
        }

        /// <summary>
        /// The year is chosen by value and the month by zero-based index, so 2 is March.
        /// </summary>
        static void march2025(dlgCFDsFD dlg)
        {
            Db.Field<ComboBox>(dlg, "cmbYear").SelectedItem = "2025";
            Db.Field<ComboBox>(dlg, "cmbMonth").SelectedIndex = 2;
        }

        [Fact]
        public void DatabaseTypeOnMariaDBIsMySql()
        {
            Assert.Equal(cMain.enumDBType.cMySql, host().DatabaseType());
        }

        [Fact]
        public void ListShowsTheMonthsCFDOfTheChosenType()
        {
            dlgCFDs dlg = new dlgCFDs { main = host() };
            dlg.Show();
            march2025(dlg);
            Assert.Equal(new[] {
                new[] { "A00000041", "05/03/2025", "Comercial del Norte SA de CV", "SÍ" },
                new[] { "A00000042", "10/03/2025", "Juan Pérez López", "NO" } }, rows(dlg));

            // Index 1 selects the second CFD type; the list refills for the same month without
            // reopening the dialog.
            Db.Field<ComboBox>(dlg, "cmbType").SelectedIndex = 1;
            Assert.Equal(new[] { new[] { "B00000007", "12/03/2025", "Comercial del Norte SA de CV", "NO" } }, rows(dlg));
            dlg.Close();
        }

        [Fact]
        public void CancelModeListsOnlyStampedCFDINotCancelled()
        {
            dlgCFDs dlg = new dlgCFDs { main = host(), onlyCancel = true };
            dlg.Show();
            march2025(dlg);
            // In cancel mode the type choice is locked and only B00000008 of March is expected.
            Assert.False(Db.Field<ComboBox>(dlg, "cmbType").Enabled);
            Assert.Equal(new[] { "B00000008" }, rows(dlg).Select(r => r[0]));
            dlg.Close();
        }
    }

    public class CfdChangeTests : IClassFixture<ErpDatabase>
    {
        ErpDatabase erp;
        cMain main = new cMain();

        public CfdChangeTests(ErpDatabase erp)
        {
            this.erp = erp;
            main.setObjects(Db.Ado(erp.Name), cMain.enumConnectionType.cAdodb);
        }

        long count(string where)
        {
            return Convert.ToInt64(Db.Scalar(erp.Name, "SELECT COUNT(*) FROM ut_CFD WHERE " + where));
        }

        [Fact]
        public void DeleteCFDIRowDeletesOnlyAnUnstampedCFDI()
        {
            // With the sample data, rows 4 and 1 must be refused and left in place, and only row 3
            // may be deleted.
            Assert.False(main.deleteCFDIRow(4));
            Assert.False(main.deleteCFDIRow(1));
            Assert.True(main.deleteCFDIRow(3));
            Assert.Equal(0, count("Sys_PK=3"));
            Assert.Equal(1, count("Sys_PK=4"));
        }

        [Fact]
        public void DeleteCFDRowRefusesAReportedCFD()
        {
            // Row 1 is refused as reported and row 5 is refused too; row 2 is deleted while row 1
            // stays.
            Assert.False(main.deleteCFDRow(1));
            Assert.False(main.deleteCFDRow(5));
            Assert.True(main.deleteCFDRow(2));
            Assert.Equal(0, count("Sys_PK=2"));
            Assert.Equal(1, count("Sys_PK=1"));
        }

        [Fact]
        public void SetCancelCFDIMarksTheRow()
        {
            Assert.True(main.setCancelCFDI(4));
            Assert.Equal(1, count("Sys_PK=4 AND uf_CanceladoSAT=1"));
            Assert.False(main.setCancelCFDI(999));
        }

        [Fact]
        public void DeletePrintViewClearsIt()
        {
            Assert.True(main.deletePrintView(1));
            Assert.Equal(1, count("Sys_PK=1 AND uf_Presentacion IS NULL"));
        }

        /// <summary>Checks every CFD that the dialog lists for July 2025 and clicks the button, answering Yes.</summary>
        static List<string> actOnJuly2025(dlgCFDs dlg, string button)
        {
            dlg.Show();
            Db.Field<ComboBox>(dlg, "cmbYear").SelectedItem = "2025";
            // Index 6 is July.
            Db.Field<ComboBox>(dlg, "cmbMonth").SelectedIndex = 6;
            Db.Field<CheckBox>(dlg, "chkSelAll").Checked = true;
            // The answers are set up before the click that brings up the messages; the callers
            // read the last text collected, the completion notice.
            List<string> messages = Ui.AnswerMessages(DialogResult.Yes, DialogResult.OK);
            Db.Field<Button>(dlg, button).PerformClick();
            return messages;
        }

        [Fact]
        public void EliminarDeletesEveryCheckedCFD()
        {
            // Rows 501 and 502 are added for July, so the later count can check exactly these two.
            Db.Scalar(erp.Name, "INSERT INTO Comprobante VALUES (501, 501, '2025-07-01', 1, 1, 1, 1), (502, 502, '2025-07-02', 2, 1, 1, 1);"
                + "INSERT INTO ut_CFD VALUES (501, 2, 501, NULL, 0, NULL), (502, 2, 502, NULL, 0, NULL)");
            dlgCFDs dlg = new dlgCFDs { main = main };
            Assert.Equal("Proceso terminado correctamente.", actOnJuly2025(dlg, "btnEliminar").Last());
            Assert.Empty(Db.Field<ListView>(dlg, "lvw").Items);
            Assert.Equal(0, count("Sys_PK IN (501, 502)"));
            dlg.Close();
        }

        [Fact]
        public void CanceladoMarksEveryCheckedCFDI()
        {
            // Rows 503 and 504 are added with UUID values; clicking btnCancelado must set
            // uf_CanceladoSAT on both.
            Db.Scalar(erp.Name, "INSERT INTO Comprobante VALUES (503, 503, '2025-07-03', 1, 2, 1, 1), (504, 504, '2025-07-04', 2, 2, 1, 1);"
                + "INSERT INTO ut_CFD VALUES (503, 3, 503, 'UUID-503', 0, NULL), (504, 3, 504, 'UUID-504', 0, NULL)");
            dlgCFDs dlg = new dlgCFDs { main = main, onlyCancel = true };
            Assert.Equal("Proceso terminado correctamente.", actOnJuly2025(dlg, "btnCancelado").Last());
            Assert.Equal(2, count("Sys_PK IN (503, 504) AND uf_CanceladoSAT=1"));
            dlg.Close();
        }
    }
}
