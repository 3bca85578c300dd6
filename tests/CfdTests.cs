using System;
using System.Linq;
using System.Windows.Forms;
using CFDmng;
using Xunit;

namespace tests
{
    public class ErpDatabase : IDisposable
    {
        public string Name = Db.CreateErp();
        public void Dispose() { Db.Drop(Name); }
    }

    public class CfdListTests : IClassFixture<ErpDatabase>
    {
        ErpDatabase erp;
        public CfdListTests(ErpDatabase erp) { this.erp = erp; }

        cMain host()
        {
            cMain main = new cMain();
            main.setObjects(Db.Ado(erp.Name), cMain.enumConnectionType.cAdodb);
            return main;
        }

        static string[][] rows(dlgCFDsFD dlg)
        {
            return Db.Field<ListView>(dlg, "lvw").Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
        }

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
            Assert.False(main.deleteCFDIRow(4));
            Assert.False(main.deleteCFDIRow(1));
            Assert.True(main.deleteCFDIRow(3));
            Assert.Equal(0, count("Sys_PK=3"));
            Assert.Equal(1, count("Sys_PK=4"));
        }

        [Fact]
        public void DeleteCFDRowRefusesAReportedCFD()
        {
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
            Assert.True(main.executeCommand("SELECT 1"));
            Assert.False(main.executeCommand("SELEC mal"));
        }
    }
}
