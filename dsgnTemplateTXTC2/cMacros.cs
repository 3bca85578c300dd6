using System;
using System.Data;
using System.Text.RegularExpressions;
using ADODB;

namespace dsgnTemplateTXTC2
{
    /// <summary>
    /// Resolves the conditional macros of a record source's SQL:
    /// {IF***condition***THEN***text***ELSE***text} becomes the first text when the database finds
    /// the condition true, and the second one otherwise.
    /// </summary>
    public class cMacros
    {
        public cCommonConnection cmConnection;

        private static Regex macroIF = new Regex(@"\{IF\*\*\*(.*?)\*\*\*THEN\*\*\*(.*?)\*\*\*ELSE\*\*\*(.*?)\}", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        public string executeMacro_IF(string sql)
        {
            return macroIF.Replace(sql, m => conditionHolds(m.Groups[1].Value) ? m.Groups[2].Value : m.Groups[3].Value);
        }

        /// <summary>
        /// Asks the database; a condition it cannot evaluate counts as false.
        /// </summary>
        private bool conditionHolds(string condition)
        {
            try
            {
                object value;
                if (cmConnection.cnnType == cCommonConnection.enumConnectionType.cADODB)
                {
                    Recordset rs = cmConnection.getADORecordset("SELECT CASE WHEN " + condition + " THEN 1 ELSE 0 END", CursorLocationEnum.adUseClient);
                    value = rs.Fields[0].Value;
                    rs.Close();
                }
                else
                {
                    string sql = cmConnection.cnnType == cCommonConnection.enumConnectionType.cOledb
                        ? "SELECT IIF(" + condition + ", 1, 0)" : "SELECT CASE WHEN " + condition + " THEN 1 ELSE 0 END";
                    value = cmConnection.getDataSet(sql).Tables[0].Rows[0][0];
                }
                return Convert.ToInt32(value) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
