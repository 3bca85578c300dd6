/*
 * Builds tax-report lines from purchases. For each purchase row in an open recordset, it works out
 * the share paid through a chosen money field. It then queries that purchase's detail lines,
 * together with supplier, country and any purchases applied to it, and hands each line with a
 * positive Importe to makeLista. Whether a line's amount is prorated by the share or sent whole
 * depends on the supplier's RFC, the stored RetIVA, and the AplicadoA and FormaPago values from
 * the applied purchases. The detail query runs on the shared EDO.ADOCnn connection, and the
 * caller's recordset is read to its end and closed here.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace GenerateDIOT
{
    public partial class cMain
    {
        #region COMPRAS
        /// <summary>
        /// Walks every purchase in R and, for each one paid partly through CampoDinero, adds its
        /// tax lines to the list through makeLista. R and each purchase's lines are always closed,
        /// whether the walk succeeds or fails. On any exception the message is kept through
        /// setLastError and false is returned, so lines added before the failure stay in the list.
        /// </summary>
        private bool BuscarEnCompra(ADODB.Recordset R, String CampoDinero)
        {
            // Declared outside the try so the catch block can close a detail recordset left open
            // by a failure part-way through a purchase. It stays null when no purchase reaches the
            // detail query.
            ADODB.Recordset DDiot = null;
            try
            {
                int IdCompra = 0;
                decimal Proporcion = 0;
                while (!R.EOF)
                {
                    // The assignment to int compiles only because field values are used as
                    // dynamic. So this conversion, the comparison with 0 and the division below
                    // are all bound at run time, and a value that cannot convert raises an
                    // exception handled by the catch.
                    IdCompra = R.Fields["Sys_PK"].Value;
                    #region cálculo de descuento pagado con dinero electrónico
                    // Proporcion becomes the share of the purchase paid through CampoDinero. The
                    // "Efectivo" field is negated first, so its stored value is expected to be
                    // negative. For example, Efectivo -250 on a Total of 1000 gives 0.25, and any
                    // other field holding 400 on 1000 gives 0.4. A purchase without a Total gets 0.
                    if (Convert.IsDBNull(R.Fields["Total"].Value) || R.Fields["Total"].Value == 0)
                        Proporcion = 0;
                    else if (CampoDinero == "Efectivo")
                        Proporcion = Convert.ToDecimal(-1 * R.Fields[CampoDinero].Value / R.Fields["Total"].Value);
                    else
                        Proporcion = Convert.ToDecimal(R.Fields[CampoDinero].Value / R.Fields["Total"].Value);
                    #endregion
                    // A share of zero or below skips the purchase entirely: no detail query runs
                    // and nothing is added for it.
                    if (Proporcion > 0)
                    {
                        // A new recordset is created for each purchase that qualifies. It is
                        // closed at the end of this block before the next purchase can open
                        // another.
                        DDiot = new ADODB.Recordset();
                        // The purchase's withheld IVA goes with its first line only.
                        bool primeraLinea = true;
                        // The left join to C2 picks up the purchases whose AplicadoA points at
                        // this one, grouped so that each DDiot line comes back once. When none
                        // exist, FormaPago and AplicadoA come back null. IdCompra is an int read
                        // from Sys_PK before being placed in the query text.
                        DDiot.Open("select c2.FormaPago,C2.AplicadoA,DDiot.Descuento, Pais.Sys_PK as PKPais, Pais.Codigo as IDPais,Proveedor.RFC, Proveedor.Nombre,DDiot.Importe, ut_diot.RetIVA, ut_diot.Importado,DDiot.TImpuesto, DDiot.TasaIVA from (ut_diot inner join ((Compra left join (select AplicadoA, max(FormaPago) as FormaPago from Compra group by AplicadoA) as C2 on Compra.Sys_PK=C2.AplicadoA) inner join (Proveedor inner join (Domicilio inner join (Ciudad inner join (EdoProv inner join Pais on EdoProv.IPais=Pais.Sys_PK) on Ciudad.Estado=EdoProv.Sys_PK) on Domicilio.ICiudad=Ciudad.Sys_PK) on Proveedor.Domicilio1=Domicilio.Sys_PK) on Compra.IProveedor=Proveedor.Sys_PK) on ut_diot.ICompra=Compra.Sys_PK) inner join DDiot on ut_diot.Sys_PK=DDiot.FK_Diot where ut_diot.ICompra=" + IdCompra, EDO.ADOCnn, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified);
                        // The query sets no ordering, so which row counts as the first line for
                        // RetIVA depends on the order in which the provider returns the rows.
                        while (!DDiot.EOF)
                        {
                            // Lines with an Importe of zero or below are skipped without clearing
                            // primeraLinea, so RetIVA goes to the first line that is actually
                            // sent.
                            if (DDiot.Fields["Importe"].Value > 0)
                            {
                                // When the supplier has no RFC, an empty tax id is sent. The
                                // amount is always prorated by the share, and RetIVA is passed as
                                // stored with the first line.
                                if (String.IsNullOrEmpty(Convert.ToString(DDiot.Fields["RFC"].Value)))
                                {
                                    // For example, a share of 0.25 on an Importe of 800 sends 200.
                                    // In this branch RetIVA is not tested for zero; it is simply
                                    // passed on the first line.
                                    makeLista("",
                                                Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                Convert.ToDouble(DDiot.Fields["IMPORTE"].Value * Proporcion),
                                                primeraLinea ? Convert.ToDouble(DDiot.Fields["RetIVA"].Value) : 0,
                                                Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                }
                                else if (Convert.ToDouble(DDiot.Fields["retiva"].Value) == 0)
                                {
                                    // Reached only with an RFC present and a zero RetIVA, so each
                                    // call in this branch passes 0 for RetIVA. Both AplicadoA and
                                    // FormaPago must be non-null to reach the full-amount check. A
                                    // null in either, as when no purchase is applied to this one,
                                    // prorates the Importe.
                                    if (!Convert.IsDBNull(DDiot.Fields["AplicadoA"].Value) && !Convert.IsDBNull(DDiot.Fields["FormaPago"].Value))
                                    {
                                        // When both values are positive, the full Importe is sent
                                        // unprorated, so 800 stays 800. A zero or negative value
                                        // in either prorates it, so 800 at a share of 0.25 becomes
                                        // 200.
                                        if (Convert.ToInt32(DDiot.Fields["AplicadoA"].Value) > 0 && Convert.ToInt32(DDiot.Fields["FormaPago"].Value) > 0)
                                            makeLista(Convert.ToString(DDiot.Fields["RFC"].Value),
                                                        Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                        Convert.ToDouble(DDiot.Fields["IMPORTE"].Value),
                                                        0,
                                                        Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                        Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                        else
                                            makeLista(Convert.ToString(DDiot.Fields["RFC"].Value),
                                                        Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                        Convert.ToDouble(DDiot.Fields["IMPORTE"].Value * Proporcion),
                                                        0,
                                                        Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                        Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                    }
                                    else
                                        makeLista(Convert.ToString(DDiot.Fields["RFC"].Value),
                                                    Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                    Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                    Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                    Convert.ToDouble(DDiot.Fields["IMPORTE"].Value * Proporcion),
                                                    0,
                                                    Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                    Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                    Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                    Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                }
                                else
                                {
                                    // In this branch RetIVA is nonzero and is passed with the first line. Only
                                    // AplicadoA decides the amount: a positive value prorates the
                                    // Importe by the share. A zero, negative or null value sends
                                    // the full Importe. FormaPago is not consulted.
                                    if (!Convert.IsDBNull(DDiot.Fields["AplicadoA"].Value))
                                    {
                                        // For example, with a share of 0.4 and an Importe of 500,
                                        // a positive AplicadoA sends 200 plus RetIVA on the first
                                        // line. Otherwise all 500 goes through with the same
                                        // RetIVA rule.
                                        if (Convert.ToInt32(DDiot.Fields["AplicadoA"].Value) > 0)
                                            makeLista(Convert.ToString(DDiot.Fields["RFC"].Value),
                                                        Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                        Convert.ToDouble(DDiot.Fields["IMPORTE"].Value * Proporcion),
                                                        primeraLinea ? Convert.ToDouble(DDiot.Fields["RetIVA"].Value) : 0,
                                                        Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                        Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                        else
                                            makeLista(Convert.ToString(DDiot.Fields["RFC"].Value),
                                                        Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                        Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                        Convert.ToDouble(DDiot.Fields["IMPORTE"].Value),
                                                        primeraLinea ? Convert.ToDouble(DDiot.Fields["RetIVA"].Value) : 0,
                                                        Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                        Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                        Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                    }
                                    else
                                        makeLista(Convert.ToString(DDiot.Fields["RFC"].Value),
                                                    Convert.ToInt32(DDiot.Fields["PKPAIS"].Value),
                                                    Convert.ToString(DDiot.Fields["IDPAIS"].Value),
                                                    Convert.ToString(DDiot.Fields["NOMBRE"].Value),
                                                    Convert.ToDouble(DDiot.Fields["IMPORTE"].Value),
                                                    primeraLinea ? Convert.ToDouble(DDiot.Fields["RetIVA"].Value) : 0,
                                                    Convert.ToBoolean(DDiot.Fields["Importado"].Value),
                                                    Convert.ToDouble(DDiot.Fields["TIMPUESTO"].Value),
                                                    Convert.ToDouble(DDiot.Fields["TASAIVA"].Value),
                                                    Convert.ToDouble(DDiot.Fields["Descuento"].Value));
                                }
                                // Cleared only after a line has been sent, so later lines of the
                                // same purchase pass 0 instead of RetIVA. It starts as true again
                                // for every purchase that is queried.
                                primeraLinea = false;
                            }
                            // Advancing happens for skipped lines too, so a non-positive Importe
                            // cannot stall the loop.
                            DDiot.MoveNext();
                        }
                        // The variable still refers to this closed recordset afterwards. That is
                        // why the catch checks its state and not just whether it is null.
                        DDiot.Close();
                    }
                    // Proporcion is recomputed for each row before use, so this reset only keeps
                    // the previous purchase's value from lingering between rows.
                    Proporcion = 0;
                    // Moving on comes after the detail lines are finished, so purchases are
                    // handled one at a time in recordset order.
                    R.MoveNext();
                }
                // The caller's recordset is closed on success, so it cannot be read again after
                // this call without reopening it.
                R.Close();
                return true;
            }
            catch (Exception e)
            {
                // R is closed on the failure path as well, so the caller does not get it back open
                // either way.
                R.Close();
                // Only a detail recordset that is still open is closed here, meaning one whose
                // reading failed part-way. One already closed at the end of its block is left
                // alone.
                if (DDiot != null && DDiot.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    DDiot.Close();
                // Only the exception message is kept, without its type or stack, for the caller to
                // read once false comes back.
                this.setLastError(e.Message);
                return false;
            }
        }
        #endregion  

    }
}
