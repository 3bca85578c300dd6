/*
 * Compresses a local invoice XML file into a ZIP in memory, sends it with stored credentials to
 * the stamping service through svCFDI, and unpacks the returned ZIP into the temp folder, giving
 * back the extracted file's path. It can also cancel invoices by UUID using a certificate file
 * read from disk. Callers must run credenciales before timbrarCFDI or cancelarCFDI. Every public
 * call first resets ErrDesc, ErrCode and cfdiStatus, and reports failure by returning an empty
 * string while setting those fields. The private helpers share ErrDesc, so their exception
 * messages show up after the caller's own prefix.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;

namespace dravodor.solteto
{
    public class cMain
    {
        /// <summary>
        /// Each cMain has its own proxy, and the proxy takes its endpoint URL from the application
        /// settings when it is built.
        /// </summary>
        private wsgecfdi.svCFDI sv = new wsgecfdi.svCFDI();

        private string nic;
        private string idSucursal;
        private string password;

        /// <summary>
        /// cfdiStatus holds 0 for success, 1 for bad input or missing credentials, 2 for a
        /// compression or certificate file problem, 3 for a missing or failed service reply, 4 for
        /// a decompression failure or nothing cancelled, 5 for an exception while stamping and 99
        /// for an exception while cancelling. ErrCode is set only from a stamping reply's
        /// ErrorCodigo.
        /// </summary>
        public string ErrDesc = "";
        public Int64 ErrCode = 0;
        public int cfdiStatus = 0;

        public void credenciales(string mNic, string midSucursal, string mpassword)
        {
            nic = mNic;
            idSucursal = midSucursal;
            password = mpassword;
        }

        /// <summary>
        /// The result is the path of the stamped file extracted into the temp folder, not the XML
        /// text, or an empty string on any failure.
        /// </summary>
        public string timbrarCFDI(string archivoXML, string rfcEmisor, string rfcReceptor, string guidCFD)
        {
            cfdiStatus = 0;
            ErrDesc = "";
            ErrCode = 0;

            string idCFD = "";
            try
            {
                if (!credencialesAsignadas())
                {
                    cfdiStatus = 1;
                    ErrDesc = "No se ha asignado la información de identificación del usuario.";
                    return "";
                }

                // Null arguments become empty strings, so the length checks below reject them
                // instead of throwing.
                if (rfcEmisor == null) rfcEmisor = "";
                if (rfcReceptor == null) rfcReceptor = "";
                if (guidCFD == null) guidCFD = "";

                // An RFC must be 12 or 13 characters long, and the GUID exactly 32, so the service
                // gets a fixed identifier shape.
                if (rfcEmisor.Length < 12 || rfcEmisor.Length > 13)
                {
                    cfdiStatus = 1;
                    ErrDesc = "rfc del emisor incorrecto";
                    return "";
                }
                if (rfcReceptor.Length < 12 || rfcReceptor.Length > 13)
                {
                    cfdiStatus = 1;
                    ErrDesc = "rfc del receptor incorrecto";
                    return "";
                }
                if (guidCFD.Length != 32)
                {
                    cfdiStatus = 1;
                    ErrDesc = "GUID del CFD incorrecto";
                    return "";
                }

                // For example, a 12-character emitter, a 32-character GUID and a 13-character
                // receiver give a 59-character idCFD, "EMISOR|GUID|RECEPTOR", counting the two
                // pipes.
                idCFD = rfcEmisor + "|" + guidCFD + "|" + rfcReceptor;
                byte[] xmlZip = comprimirXML(archivoXML);
                if (xmlZip == null)
                {
                    cfdiStatus = 2;
                    // ErrDesc already holds the exception message that comprimirXML stored, so
                    // that text follows this prefix.
                    ErrDesc = "Error al comprimir archivo XML de CFDI. " + ErrDesc;
                    return "";
                }
                wsgecfdi.respuestaTimbrar timbrado = sv.obtenerCFDI(xmlZip, nic, password, idCFD, idSucursal);
                if (timbrado == null)
                {
                    cfdiStatus = 3;
                    ErrDesc = "Error al obtener timbre fiscal digital.";
                    return "";
                }
                // A reply with a cfdi payload counts as stamped, and ErrorCodigo is read only when
                // the payload is absent.
                if (timbrado.cfdi != null)
                {
                    string archivoCFDI = descomprimirXML(timbrado.cfdi);
                    // descomprimirXML returns an empty string on failure. That path still goes
                    // back to the caller, and only cfdiStatus 4 tells it apart.
                    if (archivoCFDI == "")
                    {
                        cfdiStatus = 4;
                        ErrDesc = "Error al descomprimir cfdi. " + ErrDesc;
                    }
                    return  archivoCFDI;
                }
                else
                {
                    cfdiStatus = 3;
                    ErrCode = timbrado.ErrorCodigo;
                    ErrDesc = "Error al obtener timbre fiscal digital. " + timbrado.ErrorDescripcion;
                }


                return "";

            }
            catch (Exception eMessage)
            {
                cfdiStatus = 5;
                ErrDesc = eMessage.Message;
                return "";
            }
        }

        /// <summary>
        /// uuid_idCFD is a comma-separated list, so "A,B" sends two UUIDs in one request. A null
        /// list makes Split throw, and the catch block turns that into status 99.
        /// </summary>
        public string cancelarCFDI(string rfcEmisor, string uuid_idCFD, string ruta_pfx, string pwdLlavePrivada)
        {
            cfdiStatus = 0;
            ErrDesc = "";
            ErrCode = 0;

            try
            {

                if (!credencialesAsignadas())
                {
                    cfdiStatus = 1;
                    ErrDesc = "No se ha asignado la información de identificación del usuario.";
                    return "";
                }

                string[] uuids = uuid_idCFD.Split(',');
                byte[] pfx = null;
                // The whole certificate file is sent as bytes, with pwdLlavePrivada passed along
                // unchanged for the service to open it.
                if (!File.Exists(ruta_pfx))
                {
                    cfdiStatus = 2;
                    ErrDesc = "El archivo pfx no exite en: " + ruta_pfx;
                    return "";
                }
                pfx = File.ReadAllBytes(ruta_pfx);

                if (pfx == null)
                {
                    cfdiStatus = 2;
                    ErrDesc = "No se pudo cargar el archivo pfx: " + ruta_pfx;
                    return "";
                }
                wsgecfdi.respuestaCancelacion respuestaCancelacion = sv.cancelarCFDI(nic, password, rfcEmisor, uuids, pfx, pwdLlavePrivada);
                if (respuestaCancelacion == null)
                {
                    cfdiStatus = 3;
                    ErrDesc = "Error al cancelar comprobante. ";                    
                    return "";
                }
                // The UUIDs the service reports as cancelled are joined back into a comma list,
                // used only to decide whether anything was cancelled.
                string lista_uuids = "";
                if (respuestaCancelacion.uuid != null)
                {
                    foreach (string id in respuestaCancelacion.uuid)
                    {
                        if (lista_uuids != "") lista_uuids += ",";
                        lista_uuids += id;
                    }
                }
                if (lista_uuids != "")
                {
                    // The ack text is returned only when at least one UUID came back and
                    // ErrorCodigo is 0; another code is a failed reply.
                    if (respuestaCancelacion.ErrorCodigo == 0)
                    {
                        return respuestaCancelacion.ack;
                    }                        
                    cfdiStatus = 3;
                    ErrDesc = "Error al cancelar comprobante. " + respuestaCancelacion.ErrorDescripcion;
                }
                else
                {
                    cfdiStatus = 4;
                    // When nothing was cancelled, the service's description, text and ack are
                    // joined with ">" so that all three reach the caller.
                    ErrDesc = "Error: no se canceló ningún comprobante. " + respuestaCancelacion.ErrorDescripcion + ">" + respuestaCancelacion.text + ">" + respuestaCancelacion.ack;                    
                }
                return "";
            }
            catch (Exception eMessage)
            {
                cfdiStatus = 99;
                ErrDesc = eMessage.Message;
                return "";
            }
        }

        

        private string Md5(string datos)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(datos));
                string cadena = "";
                for (int i = 0; i < hash.Length; i++)
                    cadena += hash[i].ToString("x2");
                return cadena;
            }
            catch (Exception eMessage)
            {
                ErrDesc = eMessage.Message;
                return "";
            }

        }

        /// <summary>
        /// Only null is checked here, so empty strings passed to credenciales count as assigned.
        /// </summary>
        private bool credencialesAsignadas()
        {
            if (nic == null) return false;
            if (idSucursal == null) return false;
            if (password == null) return false;
            return true;
        }

        /// <summary>
        /// Writes a one-entry ZIP under the temp folder, named after the XML's base name, then
        /// reads it back into memory and deletes it. It returns null on failure, with the message
        /// left in ErrDesc.
        /// </summary>
        private byte[] comprimirXML(String archivoXML)
        {
            string nombreArchivo = "";
            try
            {
                nombreArchivo = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(archivoXML) + ".zip");

                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(nombreArchivo)))
                {
                    // Level 9 is the strongest compression ZipOutputStream offers, which keeps the
                    // request body small.
                    zipStream.SetLevel(9);
                    byte[] buffer = new byte[4096];
                    // The entry stores only the file name with no folders, so the archive holds a
                    // single flat entry.
                    string entryName = Path.GetFileName(archivoXML);
                    ZipEntry entry = new ZipEntry(entryName);
                    entry.DateTime = DateTime.Now;

                    zipStream.PutNextEntry(entry);

                    using (FileStream xmlStream = File.OpenRead(archivoXML))
                    {
                        int sourceBytes;
                        do
                        {
                            sourceBytes = xmlStream.Read(buffer, 0, buffer.Length);
                            // When Read returns 0, the last pass writes zero bytes before the loop
                            // ends.
                            zipStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }

                    // Finish writes the ZIP's central directory. Without it, the bytes read back
                    // below would not form a valid archive.
                    zipStream.Finish();
                    zipStream.Close();
                }
                // The file is read only after the using block has closed the stream, so all the
                // written bytes are on disk.
                byte[] arrZip = File.ReadAllBytes(nombreArchivo);
                borrarArchivo(nombreArchivo);
                return arrZip;
            }
            catch (Exception eMessage)
            {
                ErrDesc = eMessage.Message;
                borrarArchivo(nombreArchivo);
                return null;
            }
        }

        /// <summary>
        /// Saves the reply bytes to a temp file, extracts every entry under the temp folder, and
        /// returns the path the last file entry was extracted to. It returns an empty string on
        /// any exception.
        /// </summary>
        private string descomprimirXML(byte[] cfdi)
        {
            string nombreArchivo = "";
            string archivo = "";
            // The caller's current folder is given back when extraction ends, so its relative
            // paths keep resolving.
            string carpetaActual = Directory.GetCurrentDirectory();
            string rutaArchivo = "";
            try
            {
                Directory.SetCurrentDirectory(Path.GetTempPath());
                string carpetaBase = Path.GetFullPath(Path.GetTempPath());
                // The trailing separator makes the prefix test below exact. Without it, a target
                // in a sibling folder such as "Temp2" would still pass a prefix test against
                // "Temp".
                if (!carpetaBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    carpetaBase += Path.DirectorySeparatorChar;
                }
                nombreArchivo = Path.GetTempFileName();
                File.WriteAllBytes(nombreArchivo, cfdi);
                
                using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(nombreArchivo)))
                {

                    ZipEntry theEntry;
                    while ((theEntry = zipStream.GetNextEntry()) != null)
                    {

                        // Entry names are resolved to full paths first, so names containing ".."
                        // or rooted paths are caught before any file is created.
                        string rutaDestino = Path.GetFullPath(Path.Combine(carpetaBase, theEntry.Name));
                        if (!rutaDestino.StartsWith(carpetaBase, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException("Nombre de entrada no válido en el archivo comprimido: " + theEntry.Name);
                        }

                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        archivo = Path.GetFileName(theEntry.Name);

                        // create directory
                        if (directoryName.Length > 0)
                        {                            
                            // Folders come from the checked target path, not the raw entry name,
                            // so they are created only inside carpetaBase.
                            Directory.CreateDirectory(Path.GetDirectoryName(rutaDestino));
                        }

                        // Entries with no file name are folder entries and produce no file.
                        if (archivo != String.Empty)
                        {
                            rutaArchivo = rutaDestino;
                            using (FileStream streamWriter = File.Create(rutaDestino))
                            {

                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // Each Read returns the current entry's bytes until that entry
                                    // ends, then returns 0, which ends this loop.
                                    size = zipStream.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }                

                borrarArchivo(nombreArchivo);

                return rutaArchivo;
            }
            catch (Exception eMessage)
            {
                ErrDesc = eMessage.Message;
                borrarArchivo(nombreArchivo);
                return "";
            }
            finally
            {
                Directory.SetCurrentDirectory(carpetaActual);
            }
        }
        /// <summary>
        /// Exceptions are swallowed so that cleanup, even of an empty path left from an early
        /// failure, never replaces the error already stored in ErrDesc.
        /// </summary>
        private void borrarArchivo(string rutaArchivo)
        {
            try
            {
                File.Delete(rutaArchivo);
            }
            catch (Exception)
            {
            }
        }
    }
}
