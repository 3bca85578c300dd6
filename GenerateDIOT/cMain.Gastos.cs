/*
 * Walks a recordset of expenses and, for each one whose chosen money field pays part of its total,
 * reads that expense's DIOT detail lines and passes each positive line to makeLista, scaled by
 * that share. The share is the money column divided by Total, so a 1000 line on an expense paid
 * 500 of 1000 in the chosen field is sent as 500. On any exception both recordsets are closed, the
 * message goes to setLastError and the method returns false. R is closed in both outcomes, so
 * callers cannot reuse it.
 */
using System;
using System.Linq;
using System.Windows.Forms;


namespace GenerateDIOT
{
    public partial class cMain
    {
        /// <summary>
        /// R must expose Sys_PK, Total and the column named by CampoDinero. It is read from its
        /// current row to EOF.
        /// </summary>
        private bool BuscarEnGasto(ADODB.Recordset R, string CampoDinero)
        {
            ADODB.Recordset r_DIOT = null;
            try
            {

                int IdGasto = 0;
                decimal Proporcion = 0;
                while (!R.EOF)
                {
                    IdGasto = R.Fields["Sys_PK"].Value;
                    // An expense without a Total has no paid share and is skipped.
                    if (Convert.IsDBNull(R.Fields["Total"].Value) || R.Fields["Total"].Value == 0)
                        Proporcion = 0;
                    else if (CampoDinero == "Efectivo")
                    {
                        // Cash amounts are stored with the opposite sign, so the ratio is negated.
                        Proporcion = Convert.ToDecimal((-1 * R.Fields[CampoDinero].Value) / R.Fields["Total"].Value);
                    }
                    else
                    {
                        // For other money fields the ratio keeps its sign. For example, 250 paid
                        // of a 1000 total gives 0.25.
                        Proporcion = Convert.ToDecimal(R.Fields[CampoDinero].Value / R.Fields["Total"].Value);
                    }

                    // A zero or negative share adds no lines for this expense.
                    if (Proporcion > 0)
                    {
                        // A new recordset is opened for each expense and closed at the end of that
                        // pass. The catch closes it only if it is still open.
                        r_DIOT = new ADODB.Recordset();
                        // The expense's withheld IVA goes with its first line only.
                        bool primeraLinea = true;
                        // Abrir el recordset
                        r_DIOT.Open("select DDiot.Descuento,Pais.Sys_PK as PKPais, Pais.Codigo as IDPais,TipoOperacion.ID, Proveedor.RFC, Proveedor.Nombre,DDiot.Importe, DDiot.TImpuesto, DDiot.TasaIVA, ut_diot.RetIVA, ut_diot.Importado from (ut_diot inner join ((ut_Gasto inner join TipoOperacion on ut_Gasto.TipoOperacion=TipoOperacion.Sys_PK) inner join (Proveedor inner join (Domicilio inner join (Ciudad inner join (EdoProv inner join Pais on EdoProv.IPais=Pais.Sys_PK) on Ciudad.Estado=EdoProv.Sys_PK) on Domicilio.ICiudad=Ciudad.Sys_PK) on Proveedor.Domicilio1=Domicilio.Sys_PK) on ut_Gasto.IProveedor=Proveedor.Sys_PK) on ut_diot.IGasto=ut_Gasto.Sys_PK) inner join DDiot on ut_diot.Sys_PK=DDiot.FK_Diot where ut_diot.IGasto=" + IdGasto, EDO.ADOCnn);
                        while (!r_DIOT.EOF)
                        {
                            // Only lines with a positive amount are reported, and only they clear
                            // primeraLinea. So the retained IVA lands on the first positive line,
                            // not on a skipped one.
                            if (r_DIOT.Fields["Importe"].Value > 0)
                            {
                                // A supplier with an empty or null RFC is passed an empty RFC.
                                // Otherwise both calls pass the same values.
                                if (string.IsNullOrEmpty(Convert.ToString(r_DIOT.Fields["RFC"].Value)))
                                {
                                    // Only the amount is multiplied by the share. Retained IVA,
                                    // tax, rate and discount are passed unscaled.
                                    makeLista("",
                                        Convert.ToInt32(r_DIOT.Fields["PKPAIS"].Value),
                                        Convert.ToString(r_DIOT.Fields["IDPAIS"].Value),
                                        Convert.ToString(r_DIOT.Fields["NOMBRE"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["IMPORTE"].Value * Proporcion),
                                        primeraLinea ? Convert.ToDouble(r_DIOT.Fields["RetIVA"].Value) : 0,
                                        Convert.ToBoolean(r_DIOT.Fields["Importado"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["TIMPUESTO"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["TASAIVA"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["Descuento"].Value),
                                        Convert.ToString(r_DIOT.Fields["ID"].Value));
                                }
                                else
                                {
                                    makeLista(Convert.ToString(r_DIOT.Fields["RFC"].Value),
                                        Convert.ToInt32(r_DIOT.Fields["PKPAIS"].Value),
                                        Convert.ToString(r_DIOT.Fields["IDPAIS"].Value),
                                        Convert.ToString(r_DIOT.Fields["NOMBRE"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["IMPORTE"].Value * Proporcion),
                                        primeraLinea ? Convert.ToDouble(r_DIOT.Fields["RetIVA"].Value) : 0,
                                        Convert.ToBoolean(r_DIOT.Fields["Importado"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["TIMPUESTO"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["TASAIVA"].Value),
                                        Convert.ToDouble(r_DIOT.Fields["Descuento"].Value),
                                        Convert.ToString(r_DIOT.Fields["ID"].Value));
                                }
                                primeraLinea = false;
                            }

                            r_DIOT.MoveNext();
                        }
                        r_DIOT.Close();
                    }

                    Proporcion = 0;
                    R.MoveNext();
                }
                // The expense recordset is closed here on success and in the catch on failure.
                R.Close();
            }
            catch (Exception ex)
            {
                R.Close();
                if (r_DIOT != null && r_DIOT.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    r_DIOT.Close();
                // The error is recorded rather than rethrown, so callers learn of a failure only
                // from the false return and the stored message.
                setLastError(ex.Message);
                return false;
            }
            return true;
        }
    }
}
