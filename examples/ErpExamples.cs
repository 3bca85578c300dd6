// The ERP's part for its hosted plug-ins: a connection to its database, handed to the part.
using System;
using System.Linq;
using System.Windows.Forms;

namespace examples
{
    static partial class Program
    {
        // The ERP's database: ENTERPRISE_ERP_DB (default erp) on the database settings above.
        static string erpConnectionString()
        {
            return "Server=" + dbHost + ";User Id=" + dbUser + ";Password=" + dbPwd + ";SslMode=None;CharSet=utf8mb4;Database="
                + (Environment.GetEnvironmentVariable("ENTERPRISE_ERP_DB") ?? "erp");
        }

        static ADODB.Connection erpConnection()
        {
            ADODB.Connection cnn = new ADODB.Connection();
            cnn.ConnectionString = erpConnectionString();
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
    
        // The designer on the template file (its folder is the template folder), or on a new one,
        // over a MySQL connection to the ERP's database, or over ADODB with "adodb".
        static int template(string file, bool adodb)
        {
            dsgnTemplateTXTC2.cMain main = new dsgnTemplateTXTC2.cMain();
            if (adodb)
            {
                main.cmConnection.connection = erpConnection();
                main.cmConnection.cnnType = dsgnTemplateTXTC2.cCommonConnection.enumConnectionType.cADODB;
            }
            else
            {
                MySql.Data.MySqlClient.MySqlConnection cnn = new MySql.Data.MySqlClient.MySqlConnection(erpConnectionString());
                cnn.Open();
                main.cmConnection.connection = cnn;
                main.cmConnection.cnnType = dsgnTemplateTXTC2.cCommonConnection.enumConnectionType.cMySQL;
            }
            main.valueTemplatePath = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file == "" ? "." : file));
            if (file == "")
                main.newTemplate();
            else
                main.editTemplate(file);
            return 0;
        }
    }
}
