/*
 * Builds the rows of the DIOT supplier report and shows them in a grid. elegirFecha asks for a
 * year and month, calls generarDIOT for that period and, on success, copies every string array in
 * the shared listaElementos list into a DataTable and opens it in a frmBrowser window. makeLista
 * and makeLista_ fill that list. Each takes one amount with its supplier, tax type and rate, and
 * either adds it into matching rows or starts a new 22-cell row. Cell positions in those arrays
 * must match the column order built in elegirFecha.
 */
namespace GenerateDIOT
{
    using System;
    using System.Data;
    using System.Windows.Forms;

    public partial class cMain
    {
        public void cargarDiotxCompra(int PKCompra)
        {
        }

        /// <summary>
        /// Keeps the passed EDO_Fx in the EDO field as given, null included; nothing here checks
        /// it.
        /// </summary>
        public void setObjects(EDOFx.EDO_Fx oEDO)
        {
            this.EDO = oEDO;
        }

        public void elegirFecha()
        {
            DataTable dt;
            frmBrowser browser;

            // The dialog is disposed at the end whatever the outcome, so its year and mes are read
            // only before that.
            frmRangoDeFechas fechas = new frmRangoDeFechas();
            // Short-circuit order matters: generarDIOT runs only when the user confirms, and the
            // grid is built only when it returns true.
            if (fechas.ShowDialog() == DialogResult.OK && generarDIOT(fechas.year, fechas.mes))
            {
                // Columns are added without a type, so they hold strings. Their order fixes the
                // cell index each makeLista variant writes to, from 0 for Tipo de Tercero to 21
                // for the devoluciones column, 22 in all.
                dt = new DataTable();
                dt.Columns.Add("Tipo de Tercero");
                dt.Columns.Add("Tipo de Operación");
                dt.Columns.Add("RFC");
                dt.Columns.Add("Número de ID Fiscal");
                dt.Columns.Add("Nombre del extranjero");
                dt.Columns.Add("País de Residencia");
                dt.Columns.Add("Nacionalidad");
                dt.Columns.Add("Valor de los actos o actividades pagados a la tasa del 15% o 16% de IVA");
                dt.Columns.Add("Valor de los actos o actividades pagados a la tasa del 15% de IVA");
                dt.Columns.Add("Monto del IVA pagado no acreditable a la tasa del 15% ó 16%");
                dt.Columns.Add("Valor de los actos o actividades pagados a la tasa del 10% o 11% de IVA");
                dt.Columns.Add("Valor de los actos o actividades pagados a la tasa del 10% de IVA");
                dt.Columns.Add("Monto del IVA pagado no acreditable a la tasa del 10% ó 11%");
                dt.Columns.Add("Valor de los actos o actividades pagado en la importación de bienes y servicios a la tasa del 15% o 16% de IVA");
                dt.Columns.Add("Monto del IVA pagado no acreditable por la importación a la tasa del 15% ó 16%");
                dt.Columns.Add("Valor de los actos o actividades pagado en la importación de bienes y servicios a la tasa del 10% o 11% de IVA");
                dt.Columns.Add("Monto del IVA pagado no acreditable por la importación a la tasa del 10% ó 11%");
                dt.Columns.Add("Valor de los actos o actividades pagado en la importación de bienes y servicios por los que no se pagará el IVA (Exentos)");
                dt.Columns.Add("Valor de los actos o actividades pagados a la tasa del 0% de IVA");
                dt.Columns.Add("Valor de los actos o actividades pagados por los que no se pagará el IVA (Exentos)");
                dt.Columns.Add("IVA retenido por el contribuyente");
                dt.Columns.Add("IVA correspondiente a las devoluciones, descuentos y bonificaciones sobre compras");

                // Each array fills one row by position; an array longer than the 22 columns would
                // make Rows.Add throw.
                foreach (string[] element in listaElementos)
                {
                    dt.Rows.Add(element);
                }

                browser = new frmBrowser();
                // Sorting is textual because the columns hold strings, so rows group by RFC text
                // and then by operation code. Foreign rows, whose RFC cell is never set, sort
                // apart from national ones.
                dt.DefaultView.Sort = "RFC, Tipo de Operación";
                browser.setObjects(dt);
                // Show is modeless, so the method returns while the grid is still open, and the
                // browser is not disposed here.
                browser.Show();
            }
            fechas.Dispose();
        }

        /// <summary>
        /// Adds one amount for a supplier to listaElementos. IDPais "001" gives Tipo de Tercero 04
        /// with the RFC in cell 2. Any other country gives 05 with the RFC value in cell 3.
        /// TImpuesto 1 with TasaIVA 1 or 2 picks the two taxed-rate value columns, TImpuesto 2 the
        /// 0% column and 3 the exempt column. RetIVA always goes to cell 20.
        /// </summary>
        private void makeLista(string RFC, int PKPais, string IDPais, string NombreProveedor, double importe, double RetIVA, bool Importado, double TImpuesto, double TasaIVA, double descuento, string TipoOperacion = "85")
        {
            try
            {

                bool encontrado = false;
                string TipoTercero = "04";
                string[] add;

                // Every country code other than "001" counts as foreign, null or empty ones
                // included.
                if (IDPais != "001")
                    TipoTercero = "05";

                // Every matching row is updated, not only the first. A match needs the same
                // operation type and name, with the RFC in either the RFC or the foreign ID cell,
                // so the same text can match a national or a foreign row.
                foreach (string[] elemento in listaElementos)
                {
                    if (elemento[1] == TipoOperacion && (elemento[2] == RFC || elemento[3] == RFC) && elemento[4] == NombreProveedor)
                    {
                        if (!Importado)
                        {
                            if (TImpuesto == 1 && TasaIVA == 1)
                            {
                                elemento[7] = (Convert.ToDouble(elemento[7]) + importe).ToString();
                                // Cell 21 gains descuento times IVA(TImpuesto, TasaIVA) divided by
                                // 100; for example, if IVA returned 16, a descuento of 250 would
                                // add 40.
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            if (TImpuesto == 1 && TasaIVA == 2)
                            {
                                elemento[10] = (Convert.ToDouble(elemento[10]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            // TImpuesto 2 and 3 ignore TasaIVA. A TImpuesto outside 1 to 3, or 1
                            // with a TasaIVA other than 1 or 2, adds to no amount cell but still
                            // adds RetIVA below.
                            if (TImpuesto == 2)
                                elemento[18] = (Convert.ToDouble(elemento[18]) + importe).ToString();
                            if (TImpuesto == 3)
                                elemento[19] = (Convert.ToDouble(elemento[19]) + importe).ToString();
                        }
                        else
                        {
                            if (TImpuesto == 1 && TasaIVA == 1)
                            {
                                elemento[13] = (Convert.ToDouble(elemento[13]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            if (TImpuesto == 1 && TasaIVA == 2)
                            {
                                elemento[15] = (Convert.ToDouble(elemento[15]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            // For imports, TImpuesto 2 and 3 both add to cell 17, the exempt
                            // import column.
                            if (TImpuesto == 2)
                                elemento[17] = (Convert.ToDouble(elemento[17]) + importe).ToString();
                            if (TImpuesto == 3)
                                elemento[17] = (Convert.ToDouble(elemento[17]) + importe).ToString();

                        }
                        // RetIVA is added for every matching call, whatever the tax type or import
                        // flag.
                        elemento[20] = (Convert.ToDouble(elemento[20]) + RetIVA).ToString();

                        encontrado = true;
                    }
                }

                // A new row is started only when nothing matched. Cells not written stay null and
                // count as 0 on later merges; cell 6 is never set.
                if (!encontrado)
                {
                    add = new string[22];
                    add[0] = TipoTercero;
                    add[1] = TipoOperacion;

                    if (IDPais == "001")
                    {
                        // A national supplier with an empty RFC is reported through setLastError
                        // and dropped. The method returns without adding a row or throwing, so the
                        // caller must check the last error to notice. A null RFC passes this
                        // check.
                        if (RFC == "")
                        {
                            setLastError("El elemento RFC para el tipo de proveedor nacional es obligatorio.");
                            return;
                        }
                        add[2] = RFC;
                    }
                    else
                        add[3] = RFC;

                    add[4] = NombreProveedor;
                    add[5] = IDPais;

                    if (!Importado)
                    {
                        if (TImpuesto == 1 && TasaIVA == 1)
                        {
                            add[7] = importe.ToString();
                            // Cell 21 gets the discount's IVA only on the taxed-rate branches;
                            // other tax types leave it null.
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 1 && TasaIVA == 2)
                        {
                            add[10] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 2)
                            add[18] = importe.ToString();
                        if (TImpuesto == 3)
                            add[19] = importe.ToString();
                    }
                    else
                    {
                        if (TImpuesto == 1 && TasaIVA == 1)
                        {
                            add[13] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 1 && TasaIVA == 2)
                        {
                            add[15] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 2)
                            add[17] = importe.ToString();
                        if (TImpuesto == 3)
                            add[17] = importe.ToString();
                    }
                    // RetIVA starts the row here; later purchases that merge into this row add
                    // their withheld IVA to it. Callers send it with one line of each purchase.
                    add[20] = RetIVA.ToString();

                    listaElementos.Add(add);
                }

            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so conversion errors reach the
                // caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Same merge-or-add logic as makeLista, with whole-number arguments and two differences.
        /// Foreign suppliers are kept only for operation types "03" and "85", and an empty national
        /// RFC is not rejected. Amount cells and cell 20 are summed as decimal, cell 21 as double.
        /// </summary>
        private void makeLista_(string RFC, int PKPais, string IDPais, string NombreProveedor, int importe, int RetIVA, bool Importado, int TImpuesto, int TasaIVA, int descuento, string TipoOperacion = "85")
        {
            try
            {

                bool encontrado = false;
                string TipoTercero = "04";
                string[] add;

                if (IDPais != "001")
                    TipoTercero = "05";

                if (TipoTercero == "05")
                {
                    // Foreign suppliers with any other operation type are dropped silently, before
                    // matching, so they never reach the list.
                    if (TipoOperacion != "03" && TipoOperacion != "85")
                        return;
                }

                foreach (string[] elemento in listaElementos)
                {
                    if (elemento[1] == TipoOperacion && (elemento[2] == RFC || elemento[3] == RFC) && elemento[4] == NombreProveedor)
                    {

                        if (!Importado)
                        {
                            if (TImpuesto == 1 && TasaIVA == 1)
                            {
                                // Convert.ToDecimal also returns 0 for a null cell. The int amount
                                // widens to decimal, so these sums stay exact, while cell 21 still
                                // goes through double.
                                elemento[7] = (Convert.ToDecimal(elemento[7]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            if (TImpuesto == 1 && TasaIVA == 2)
                            {
                                elemento[10] = (Convert.ToDecimal(elemento[10]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            if (TImpuesto == 2)
                                elemento[18] = (Convert.ToDecimal(elemento[18]) + importe).ToString();
                            if (TImpuesto == 3)
                                elemento[19] = (Convert.ToDecimal(elemento[19]) + importe).ToString();
                        }
                        else
                        {
                            if (TImpuesto == 1 && TasaIVA == 1)
                            {
                                elemento[13] = (Convert.ToDecimal(elemento[13]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            if (TImpuesto == 1 && TasaIVA == 2)
                            {
                                elemento[15] = (Convert.ToDecimal(elemento[15]) + importe).ToString();
                                elemento[21] = (Convert.ToDouble(elemento[21]) + descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                            }
                            if (TImpuesto == 2)
                                elemento[17] = (Convert.ToDecimal(elemento[17]) + importe).ToString();
                            if (TImpuesto == 3)
                                elemento[17] = (Convert.ToDecimal(elemento[17]) + importe).ToString();
                        }
                        // The withheld IVA is summed as decimal too, so a cell first written by
                        // makeLista with a fractional double string is read back in the current
                        // culture.
                        elemento[20] = (Convert.ToDecimal(elemento[20]) + RetIVA).ToString();

                        encontrado = true;
                    }
                }

                if (!encontrado)
                {
                    add = new string[22];
                    add[0] = TipoTercero;
                    add[1] = TipoOperacion;
                    // There is no empty-RFC check here. A national row may be created with an
                    // empty RFC cell, and later calls with an empty RFC and the same name merge
                    // into it.
                    if (IDPais == "001")
                        add[2] = RFC;
                    else
                        add[3] = RFC;
                    add[4] = NombreProveedor;
                    add[5] = IDPais;
                    if (!Importado)
                    {
                        if (TImpuesto == 1 && TasaIVA == 1)
                        {
                            // int.ToString writes a whole number such as "1500", which the decimal
                            // conversion on later merges reads back directly.
                            add[7] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 1 && TasaIVA == 2)
                        {
                            add[10] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 2)
                            add[18] = importe.ToString();
                        if (TImpuesto == 3)
                            add[19] = importe.ToString();
                    }
                    else
                    {
                        if (TImpuesto == 1 && TasaIVA == 1)
                        {
                            add[13] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 1 && TasaIVA == 2)
                        {
                            add[15] = importe.ToString();
                            add[21] = (descuento * IVA(TImpuesto, TasaIVA) * .01).ToString();
                        }
                        if (TImpuesto == 2)
                            add[17] = importe.ToString();
                        // As in makeLista, imported TImpuesto 2 and 3 share cell 17. Other codes
                        // leave every amount cell null but still create the row with RetIVA.
                        if (TImpuesto == 3)
                            add[17] = importe.ToString();
                    }
                    add[20] = RetIVA.ToString();

                    listaElementos.Add(add);
                }

            }
            catch (Exception)
            {
                // A bare throw passes conversion errors up with their original stack trace.
                throw;
            }
        }
    }
}
