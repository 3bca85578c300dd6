// The ERP's part for its hosted plug-ins: a connection to its database, handed to the part.
using System;
using System.Linq;
using System.Windows.Forms;

namespace examples
{
    static partial class Program
    {
        // The ERP's database: ENTERPRISE_ERP_DB (default erp) on the database settings above.
        static ADODB.Connection erpConnection()
        {
            ADODB.Connection cnn = new ADODB.Connection();
            cnn.ConnectionString = "Server=" + dbHost + ";User Id=" + dbUser + ";Password=" + dbPwd + ";SslMode=None;CharSet=utf8mb4;Database="
                + (Environment.GetEnvironmentVariable("ENTERPRISE_ERP_DB") ?? "erp");
            cnn.Open();
            return cnn;
        }

        static int cfd(bool cancel)
        {
            CFDmng.cMain main = new CFDmng.cMain();
            main.setObjects(erpConnection(), CFDmng.cMain.enumConnectionType.cAdodb);
            if (cancel)
                main.showCFDListForCancel();
            else
                main.showCFDList();
            return 0;
        }
    
        static int diot()
        {
            GenerateDIOT.cMain main = new GenerateDIOT.cMain();
            main.setObjects(new EDOFx.EDO_Fx { ADOCnn = erpConnection() });
            main.elegirFecha();
            // The ERP's message loop keeps the grid open until the user leaves it.
            GenerateDIOT.frmBrowser browser = Application.OpenForms.OfType<GenerateDIOT.frmBrowser>().FirstOrDefault();
            if (browser != null)
                Application.Run(browser);
            Console.WriteLine(main.lastErrorDescription);
            return 0;
        }
    }
}
