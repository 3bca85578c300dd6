// Stand-in for the stamping web service (SOAP) behind 008's proxy, which can't be had here.
// An HTTP server on loopback that answers obtenerCFDI and cancelarCFDI in the proxy's namespace and
// message shapes: it checks the account it was started with, stamps the invoice with a
// TimbreFiscalDigital complement and cancels the UUIDs it stamped. Failures come back as
// ErrorCodigo and ErrorDescripcion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace StampService
{
    public class StampServer
    {
        const string ns = "https://stamp-service.example/wsgecfdi/";
        const string soapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string tfdNs = "http://www.sat.gob.mx/TimbreFiscalDigital";

        private HttpListener listener = new HttpListener();
        private string nic, sucursal, pwd;
        // UUIDs stamped here, with the issuer's RFC, and those already cancelled.
        private Dictionary<string, string> timbrados = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HashSet<string> cancelados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public StampServer(string mNic, string mSucursal, string mPwd)
        {
            nic = mNic;
            sucursal = mSucursal;
            pwd = mPwd;
        }

        /// <summary>url is the service's address, e.g. http://localhost:8089/wsgecfdi/svCFDI.asmx</summary>
        public void Start(string url)
        {
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    lock (this) atender(ctx);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void atender(HttpListenerContext ctx)
        {
            string respuesta;
            try
            {
                XmlDocument req = new XmlDocument();
                using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    req.LoadXml(r.ReadToEnd());
                XmlNamespaceManager nsm = new XmlNamespaceManager(req.NameTable);
                nsm.AddNamespace("s", soapNs);
                XmlElement op = (XmlElement)req.SelectSingleNode("/s:Envelope/s:Body/*", nsm);
                if (op.LocalName == "obtenerCFDI")
                    respuesta = obtenerCFDI(op);
                else if (op.LocalName == "cancelarCFDI")
                    respuesta = cancelarCFDI(op);
                else
                    throw new InvalidOperationException("Operación desconocida: " + op.LocalName);
                ctx.Response.ContentType = "text/xml; charset=utf-8";
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                respuesta = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] datos = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + soapNs + "\"><soap:Body>" + respuesta + "</soap:Body></soap:Envelope>");
            ctx.Response.ContentLength64 = datos.Length;
            ctx.Response.OutputStream.Write(datos, 0, datos.Length);
            ctx.Response.Close();
        }

        private static string escape(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? "");
        }

        private static string valor(XmlElement op, string nombre)
        {
            XmlNode n = op[nombre, ns];
            return n == null ? null : n.InnerText;
        }

        private static string resultado(string operacion, long codigo, string descripcion, string resto)
        {
            return "<" + operacion + "Response xmlns=\"" + ns + "\"><" + operacion + "Result><ErrorCodigo>" + codigo +
                "</ErrorCodigo><ErrorDescripcion>" + escape(descripcion) + "</ErrorDescripcion>" + resto +
                "</" + operacion + "Result></" + operacion + "Response>";
        }

        private string obtenerCFDI(XmlElement op)
        {
            if (valor(op, "nic") != nic || valor(op, "pwd") != pwd || valor(op, "idSucursal") != sucursal)
                return resultado("obtenerCFDI", 301, "Usuario, contraseña o sucursal incorrectos.", "");
            string[] id = (valor(op, "idCFD") ?? "").Split('|');
            if (id.Length != 3)
                return resultado("obtenerCFDI", 302, "idCFD incorrecto.", "");

            string nombre;
            XmlDocument cfdi = new XmlDocument();
            try
            {
                using (ZipInputStream zip = new ZipInputStream(new MemoryStream(Convert.FromBase64String(valor(op, "xmlZipFile")))))
                {
                    nombre = zip.GetNextEntry().Name;
                    cfdi.Load(zip);
                }
            }
            catch (Exception ex)
            {
                return resultado("obtenerCFDI", 303, "Archivo comprimido no válido: " + ex.Message, "");
            }

            XmlElement comprobante = cfdi.DocumentElement;
            if (rfc(comprobante, "Emisor") != id[0] || rfc(comprobante, "Receptor") != id[2])
                return resultado("obtenerCFDI", 304, "Los RFC de idCFD no son los del comprobante.", "");

            string uuid = Guid.NewGuid().ToString().ToUpper();
            XmlElement complemento = hijo(comprobante, "Complemento");
            if (complemento == null)
                complemento = (XmlElement)comprobante.AppendChild(cfdi.CreateElement(comprobante.Prefix, "Complemento", comprobante.NamespaceURI));
            XmlElement tfd = cfdi.CreateElement("tfd", "TimbreFiscalDigital", tfdNs);
            // The timbre gets only Version, UUID and FechaTimbrado. SAT's TimbreFiscalDigital 1.1
            // also requires RfcProvCertif, SelloCFD, NoCertificadoSAT and SelloSAT, which this
            // stub never adds, so its output does not validate against that schema.
            tfd.SetAttribute("Version", "1.1");
            tfd.SetAttribute("UUID", uuid);
            tfd.SetAttribute("FechaTimbrado", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            complemento.AppendChild(tfd);
            timbrados[uuid] = id[0];

            MemoryStream salida = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(salida))
            {
                zip.PutNextEntry(new ZipEntry(nombre));
                cfdi.Save(zip);
                zip.Finish();
            }
            return resultado("obtenerCFDI", 0, "", "<cfdi>" + Convert.ToBase64String(salida.ToArray()) + "</cfdi>");
        }

        private static XmlElement hijo(XmlElement padre, string nombre)
        {
            foreach (XmlNode n in padre.ChildNodes)
                if (n is XmlElement && n.LocalName == nombre)
                    return (XmlElement)n;
            return null;
        }

        // CFD 2.0 names the attribute rfc, CFDI 3.3 and later Rfc.
        private static string rfc(XmlElement comprobante, string nodo)
        {
            XmlElement e = hijo(comprobante, nodo);
            if (e == null) return null;
            return e.HasAttribute("Rfc") ? e.GetAttribute("Rfc") : e.GetAttribute("rfc");
        }

        private string cancelarCFDI(XmlElement op)
        {
            if (valor(op, "nic") != nic || valor(op, "pwd") != pwd)
                return resultado("cancelarCFDI", 301, "Usuario o contraseña incorrectos.", "");
            try
            {
                new X509Certificate2(Convert.FromBase64String(valor(op, "pfx")), valor(op, "pfxPwd"));
            }
            catch (Exception ex)
            {
                return resultado("cancelarCFDI", 305, "No se pudo abrir el pfx: " + ex.Message, "");
            }

            string rfcEmisor = valor(op, "rfc");
            StringBuilder uuids = new StringBuilder(), folios = new StringBuilder();
            XmlElement lista = op["uuid_uiCFD", ns];
            if (lista != null)
                foreach (XmlNode n in lista.ChildNodes)
                {
                    string uuid = n.InnerText.Trim();
                    string emisor;
                    if (!timbrados.TryGetValue(uuid, out emisor) || emisor != rfcEmisor || cancelados.Contains(uuid))
                        continue;
                    cancelados.Add(uuid);
                    uuids.Append("<string>" + escape(uuid) + "</string>");
                    folios.Append("<Folios><UUID>" + escape(uuid) + "</UUID><EstatusUUID>201</EstatusUUID></Folios>");
                }
            if (uuids.Length == 0)
                return resultado("cancelarCFDI", 205, "Ningún UUID fue timbrado por este servicio para el RFC " + rfcEmisor + ".", "<ack></ack><text>No cancelado</text>");
            string ack = "<Acuse Fecha=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\" RfcEmisor=\"" + escape(rfcEmisor) + "\">" + folios + "</Acuse>";
            return resultado("cancelarCFDI", 0, "", "<ack>" + escape(ack) + "</ack><text>Cancelado</text><uuid>" + uuids + "</uuid>");
        }
    }
}
