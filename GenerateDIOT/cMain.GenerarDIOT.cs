/*
 * Loads one month of paid expenses and purchases from the database for the DIOT, and looks up
 * purchase tax rates. generarDIOT runs six queries in a fixed order: three for expense records
 * (ut_Gasto) and three for purchases (Compra). Each query is paid through cash movements, account
 * movements or payables applications, and its recordset is handed to BuscarEnGasto or
 * BuscarEnCompra along with the name of the paid-amount column. The first failure stops the run
 * and leaves its message in lastErrorDescription. Every query uses the connection held by EDO, so
 * EDO must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace GenerateDIOT
{
    public partial class cMain
    {
        /// <summary>
        /// Reads the I1Compra text of the cfgImpuesto row whose Sys_PK equals TImpuesto and parses
        /// two characters of it as a number. The recordset is closed in the finally block whether
        /// parsing succeeds or throws.
        /// </summary>
        private double IVA(double TImpuesto, double TASA)
        {
            ADODB.Recordset tp = new ADODB.Recordset();
            tp.Open("select I1Compra from cfgImpuesto where Sys_PK=" + TImpuesto, EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            try
            {
            // TASA 1 takes the characters at positions 1–2 and any other value takes positions
            // 5–6, so the stored text must be at least 7 characters long for the second branch;
            // e.g. if positions 1–2 hold "16", the result is 16.0.
            if (TASA == 1)
            {
                return Convert.ToDouble(tp.Fields["I1compra"].Value.ToString().Substring(1, 2));
            }
            else
            {
                return Convert.ToDouble(tp.Fields["I1compra"].Value.ToString().Substring(5, 2));
            }
            }
            finally
            {
                tp.Close();
            }
        }
        /// <summary>
        /// Genera un archivo correspondiente a la DIOT
        /// </summary>
        /// <param name="year">Año a consultar</param>
        /// <param name="mes">Mes a consultar</param>
        public bool generarDIOT(int year, int mes)
        {
            //Gastos
            //Consulta de movimientos de caja
            ADODB.Recordset tp = new ADODB.Recordset();
            // Emptied on every call, so rows from an earlier run are not mixed into this one.
            listaElementos.Clear();
            // mes is zero-based here: mes = 0 selects month 1 in the query. Records with
            // StatusAdministrativo 99 are left out of this and all later queries.
            tp.Open("select ut_Gasto.Sys_PK, ut_Gasto.Total, MovCaja.Efectivo from ut_Gasto inner join MovCaja on ut_Gasto.IMovCaja=MovCaja.Sys_PK where year(movcaja.fecha)=" + year + " and month(movcaja.fecha)=" +(mes+1)+" AND ut_Gasto.StatusAdministrativo <> 99", EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            // The third argument names the column holding the amount paid by this kind of
            // movement: Efectivo for cash, Egreso for account movements, Importe for payables
            // applications.
            bool op = BuscarEnGasto(tp,"Efectivo");
            if (!op)
            {
                // The helper's own message is kept, with this prefix placed in front of it.
                setLastError("Error al cargar los gastos. " + lastErrorDescription);
                return false;
            }
            //Consulta de movimientos en cuenta
            tp.Open("select ut_Gasto.Sys_PK, ut_Gasto.Total, MovCuenta.Egreso from ut_Gasto inner join MovCuenta on ut_Gasto.IMovChequera=MovCuenta.Sys_PK where year(MovCuenta.fecha)=" + year + " and month(MovCuenta.fecha)="+(mes+1)+" AND ut_Gasto.StatusAdministrativo <> 99", EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            op = BuscarEnGasto(tp,"Egreso");
            if (!op)
            {
                setLastError("Error al cargar los gastos. " + lastErrorDescription);
                return false;
            }
            //Consulta de relación de cuentas por pagar
            tp.Open("select ut_Gasto.Sys_PK, ut_Gasto.Total, AplCxP.Importe from ut_Gasto inner join (DCxP inner join AplCxP on DCxP.Sys_PK=AplCxP.AplicadoA) on ut_Gasto.Sys_PK=DCxP.uf_IGasto where year(AplCxP.fecha)=" + year + " and month(AplCxP.fecha)=" + (mes + 1) + " AND ut_Gasto.StatusAdministrativo <> 99", EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            op = BuscarEnGasto(tp,"Importe");
            if (!op)
            {
                setLastError("Error al cargar los gastos. " + lastErrorDescription);
                return false;
            }
            //Compras
            //Consulta de movimientos de caja
            tp.Open("select Compra.Sys_PK, Compra.Subtotal+Compra.Impuesto1+Compra.Impuesto2+Compra.Impuesto3+Compra.Impuesto4-Compra.Descuento1-Compra.Descuento2 as Total, MovCaja.Efectivo from Compra inner join MovCaja on Compra.IMovCaja=MovCaja.Sys_PK where year(movcaja.fecha)=" + year + " and month(movcaja.fecha)=" + (mes + 1) + " AND Compra.StatusAdministrativo <> 99", EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            op = BuscarEnCompra(tp,"Efectivo");
            if (!op)
            {
                setLastError("Error al cargar los gastos. " + lastErrorDescription);
                return false;
            }
            //Consulta de movimientos en cuenta
            tp.Open("select Compra.Sys_PK, Compra.Subtotal+Compra.Impuesto1+Compra.Impuesto2+Compra.Impuesto3+Compra.Impuesto4-Compra.Descuento1-Compra.Descuento2 as Total, MovCuenta.Egreso from Compra inner join MovCuenta on Compra.IMovChequera=MovCuenta.Sys_PK where year(MovCuenta.fecha)=" + year + " and month(MovCuenta.fecha)=" + (mes + 1) + " AND Compra.StatusAdministrativo <> 99", EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            op = BuscarEnCompra(tp,"Egreso");
            if (!op)
            {
                setLastError("Error al cargar los gastos. " + lastErrorDescription);
                return false;
            }
            //Consulta de relación de cuentas por pagar
            tp.Open("select Compra.Sys_PK, Compra.Subtotal+Compra.Impuesto1+Compra.Impuesto2+Compra.Impuesto3+Compra.Impuesto4-Compra.Descuento1-Compra.Descuento2 as Total, AplCxP.Importe from (AplCxP inner join DCxP DC2 on AplCxP.FK_DCxP_AplicadoA=DC2.Sys_PK) inner join (DCxP inner join Compra on DCxP.ICompra=Compra.Sys_PK) on AplCxP.AplicadoA=DCxP.Sys_PK where (DC2.Documento=18 or DC2.Documento=19 or DCxP.Documento=18 or DCxP.Documento=19) and year(AplCxP.fecha)=" + year + " and month(AplCxP.fecha)=" + (mes + 1) + " AND Compra.StatusAdministrativo <> 99", EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
            op = BuscarEnCompra(tp,"Importe");
            if (!op)
            {
                setLastError("Error al cargar los gastos. " + lastErrorDescription);
                return false;
            }
            // True only after all six loads have succeeded in turn.
            return true;
        }
        private void setLastError(string er)
        {
            lastErrorDescription = er;
        }
        private void clearLastError()
        {
            lastErrorDescription = "";
        }
        /// <summary>
        /// Each element is a string array, one per loaded row.
        /// </summary>
        List<string[]> listaElementos = new List<string[]>();
        eUISS.UserManagment UM = null;
        /// <summary>
        /// Supplies ADOCnn, the connection used by every query in this class.
        /// </summary>
        EDOFx.EDO_Fx EDO = null;
        /// <summary>
        /// Public so callers can read why generarDIOT returned false.
        /// </summary>
        public string lastErrorDescription = "";
    }
}
