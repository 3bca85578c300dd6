using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

namespace CFDmng
{
    public partial class cMain
    {
        /// <summary>
        /// Runs the statement on the connection. False when it fails, without a message, or when
        /// it affects no rows; a SELECT counts as run.
        /// </summary>
        public bool executeCommand(string sql)
        {
            try
            {
                if (connectionType == enumConnectionType.cOledb)
                {
                    OleDbCommand cmd = ((OleDbConnection)connetion).CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
                    return cmd.ExecuteNonQuery() != 0;
                }
                object affected;
                ((ADODB.Connection)connetion).Execute(sql, out affected, (int)ADODB.CommandTypeEnum.adCmdUnspecified);
                return Convert.ToInt32(affected) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Elimina el registro de CFD 2.0 especificado, si no está registrado en un informe mensual
        /// </summary>
        /// <param name="pkCFD"></param>
        /// <returns></returns>
        public bool deleteCFDRow(long pkCFD)
        {
            try
            {
                string filename = getCFDFileName(pkCFD, null);
                if (executeCommand("DELETE FROM ut_CFD WHERE uf_Tipo=2 AND Sys_PK=" + pkCFD +
                    " AND Sys_PK NOT IN (SELECT uf_CFD FROM ut_CFDBitacora WHERE uf_Reportado=1)"))
                {
                    if (connectionType == enumConnectionType.cOledb)
                    {
                        File.Delete(filename + ".xml");
                        File.Delete(filename + ".pdf");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg(ex.Message, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
