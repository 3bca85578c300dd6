/*
 * Tests the invoice stamping and cancelling client cMain against a local StampServer that a shared
 * fixture starts before the class's tests and stops after them. Each test builds a cMain with the
 * same user, number and password the server was created with, and writes a minimal invoice to a
 * fresh temp file. After each call, the test reads the outcome back through cfdiStatus, ErrDesc
 * and ErrCode. A stamped file is parsed for the UUID of its TimbreFiscalDigital element, which the
 * cancel test then passes back to the server.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace tests
{
    public class StampServiceFixture : IDisposable
    {
        /// <summary>
        /// These credentials must match those that client() passes to credenciales; the
        /// wrong-password test depends on "otra" differing from the last one.
        /// </summary>
        public StampService.StampServer server = new StampService.StampServer("nic01", "1", "secreto");
        const string url = "http://localhost:8091/wsgecfdi/svCFDI.asmx";

        public StampServiceFixture()
        {
            server.Start(url);
            // The test host reads no settings file of the test assembly under Mono, so the proxy's
            // setting is pointed at the stand-in here.
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(dravodor.solteto.cMain).Assembly
                .GetType("dravodor.solteto.Properties.Settings").GetProperty("Default").GetValue(null);
            // Setting the proxy's address after Start points the client's calls at the server just
            // started.
            settings["dravodor_solteto_wsgecfdi_svCFDI"] = url;
        }
        public void Dispose() { server.Stop(); }
    }

    public class StampTests : IClassFixture<StampServiceFixture>
    {
        const string emisor = "EKU9003173C9", receptor = "XAXX010101000";
        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens; the input check test shows that "123" is
        /// refused as a GUID.
        /// </summary>
        static string guid() { return Guid.NewGuid().ToString("N"); }

        static dravodor.solteto.cMain client(string pwd = "secreto")
        {
            dravodor.solteto.cMain c = new dravodor.solteto.cMain();
            c.credenciales("nic01", "1", pwd);
            return c;
        }

        static string invoice()
        {
            // A fresh name per call keeps one stamping from overwriting another test's file.
            string path = Path.Combine(Path.GetTempPath(), "cfdi-" + guid() + ".xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" Version=\"3.3\" Total=\"116.00\"><cfdi:Emisor Rfc=\"" + emisor + "\"/><cfdi:Receptor Rfc=\"" + receptor + "\"/></cfdi:Comprobante>");
            return path;
        }

        static string stampedUuid(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // Fails with an exception when the file holds no stamp, so a test that gets a UUID has
            // already shown the stamp was added.
            XmlElement tfd = (XmlElement)doc.GetElementsByTagName("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")[0];
            return tfd.GetAttribute("UUID");
        }

        [Fact]
        public void TimbrarReturnsTheStampedInvoice()
        {
            dravodor.solteto.cMain c = client();
            // timbrarCFDI returns the path of the stamped file, which is read both for its UUID
            // and to see that the original Total survived.
            string path = c.timbrarCFDI(invoice(), emisor, receptor, guid());

            Assert.Equal(0, c.cfdiStatus);
            // 36 characters is a GUID in its hyphenated form: 32 hex digits plus 4 hyphens.
            Assert.Equal(36, stampedUuid(path).Length);
            Assert.Contains("Total=\"116.00\"", File.ReadAllText(path));

            // A file named from the current folder is found on every call.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Db.NewName("facturas"))).FullName;
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            // The working folder is process-wide, so the finally block restores it even when an
            // assertion fails; otherwise later tests would resolve relative paths against this
            // folder.
            try
            {
                foreach (string name in new[] { Db.NewName("a") + ".xml", Db.NewName("b") + ".xml" })
                {
                    File.Copy(invoice(), Path.Combine(folder, name));
                    c.timbrarCFDI(name, emisor, receptor, guid());
                    Assert.Equal(0, c.cfdiStatus);
                }
            }
            finally { Directory.SetCurrentDirectory(current); }
        }

        [Fact]
        public void TimbrarChecksItsInput()
        {
            dravodor.solteto.cMain c = new dravodor.solteto.cMain();
            // An instance that never got credenciales returns an empty string with status 1.
            Assert.Equal("", c.timbrarCFDI(invoice(), emisor, receptor, guid()));
            Assert.Equal(1, c.cfdiStatus);

            c = client();
            c.timbrarCFDI(invoice(), "ABC", receptor, guid());
            Assert.Equal("rfc del emisor incorrecto", c.ErrDesc);
            c.timbrarCFDI(invoice(), emisor, null, guid());
            Assert.Equal("rfc del receptor incorrecto", c.ErrDesc);
            c.timbrarCFDI(invoice(), emisor, receptor, "123");
            Assert.Equal("GUID del CFD incorrecto", c.ErrDesc);
            // Status 1 follows each of the three input errors above; only the last one is checked
            // here.
            Assert.Equal(1, c.cfdiStatus);
        }

        [Fact]
        public void TimbrarWithAWrongPasswordGivesTheServiceCode()
        {
            dravodor.solteto.cMain c = client("otra");
            Assert.Equal("", c.timbrarCFDI(invoice(), emisor, receptor, guid()));
            Assert.Equal(3, c.cfdiStatus);
            // 301 comes from the server, unlike the local status 3.
            Assert.Equal(301, c.ErrCode);
        }

        [Fact]
        public void CancelarReturnsTheAcknowledgementForAStampedUuid()
        {
            string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "csd.pfx");
            dravodor.solteto.cMain c = client();
            string uuid = stampedUuid(c.timbrarCFDI(invoice(), emisor, receptor, guid()));

            string ack = c.cancelarCFDI(emisor, uuid, pfx, "12345678a");
            Assert.Equal(0, c.cfdiStatus);
            Assert.Contains("<UUID>" + uuid + "</UUID>", ack);

            // A fresh UUID that was never stamped gives status 4, and a certificate path that does
            // not exist gives status 2, each with an empty result.
            Assert.Equal("", c.cancelarCFDI(emisor, Guid.NewGuid().ToString(), pfx, "12345678a"));
            Assert.Equal(4, c.cfdiStatus);

            Assert.Equal("", c.cancelarCFDI(emisor, uuid, pfx + ".no", "12345678a"));
            Assert.Equal(2, c.cfdiStatus);
        }
    }
}
