// The ERP's part for its hosted plug-ins: a connection to its database, handed to the part.
using System;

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
    }
}
