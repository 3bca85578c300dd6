/*
 * Tests the XPR to PDF converter Xpr2Pdf on packages that package() zips into the temp folder from
 * name and content pairs. In each package, document.xml holds a GExecomXPR root of DigitalPage
 * elements made of eShape elements. The static constructor sets PdfSharp's process-wide font
 * resolver before any conversion draws text. The tests check the PDF's page count and orientation,
 * that a package without document.xml is refused, and that an entry named with "../" leaves no
 * file in the temp folder.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Xunit;

namespace tests
{
    public class XprTests
    {
        static XprTests()
        {
            // Set only when empty, because the resolver is global to the process and another test
            // may already have set one.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        static string shape(string text, string border)
        {
            // Coordinates and sizes are written straight into the attributes; text is not escaped,
            // so callers pass text without quotes or markup.
            return "<eShape X=\"570\" Y=\"570\" Width=\"5700\" Height=\"1140\" Text=\"" + text + "\" FontName=\"Arial\" FontSize=\"12\" FontItalic=\"false\" FontBold=\"true\" FontUnderline=\"x\" ForeColor=\"255\" BackColor=\"16777215\" TextHAligment=\"2\" BorderStyle=\"" + border + "\"/>";
        }

        static string package(params string[] entries)
        {
            string path = Path.GetTempFileName();
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                // Entries come in pairs, name then content, so the count must be even.
                for (int i = 0; i < entries.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(entries[i]));
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(entries[i + 1]);
                    zip.Write(data, 0, data.Length);
                }
            }
            return path;
        }

        // A 1x1 PNG for the Picture shape's .img entry.
        const string png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";

        [Fact]
        public void ConvertWritesOnePdfPagePerDigitalPage()
        {
            // The two pages use Orientation 1 and 0, and ${TotalPages}$ is a placeholder filled
            // with the page count.
            string doc = "<GExecomXPR Pages=\"2\"><DigitalPage Orientation=\"1\">" + shape("Página 1 de ${TotalPages}$", "4609")
                + "<eShape X=\"570\" Y=\"2280\" Width=\"570\" Height=\"570\" Picture=\"logo\"/></DigitalPage>"
                + "<DigitalPage Orientation=\"0\">" + shape("", "256") + shape("Total ${TotalPages}$", "7683") + "</DigitalPage></GExecomXPR>";
            string src = package("document.xml", doc);
            using (ZipFile zip = new ZipFile(src))
            {
                zip.BeginUpdate();
                // The shape's Picture "logo" is read from the entry logo.img, which is added after
                // the package was written.
                zip.Add(new StaticDataSource(System.Convert.FromBase64String(png)), "logo.img");
                zip.CommitUpdate();
            }
            string dest = Path.GetTempFileName();
            XPRPDF.Xpr2Pdf conv = new XPRPDF.Xpr2Pdf();

            // LastErrorDescription becomes the failure message.
            Assert.True(conv.Convert(src, dest), conv.LastErrorDescription);
            var pdf = PdfReader.Open(dest, PdfDocumentOpenMode.Import);
            Assert.Equal(2, pdf.PageCount);
            // The second page, with Orientation 0, comes out wider than it is tall.
            Assert.True(pdf.Pages[1].Width > pdf.Pages[1].Height);
        }

        class StaticDataSource : IStaticDataSource
        {
            byte[] data;
            public StaticDataSource(byte[] d) { data = d; }
            public Stream GetSource() { return new MemoryStream(data); }
        }

        [Fact]
        public void ConvertFailsWithoutDocumentXml()
        {
            Assert.False(new XPRPDF.Xpr2Pdf().Convert(package("otro.xml", "<a/>"), Path.GetTempFileName()));
        }

        [Fact]
        public void EntryClimbingOutOfTheFolderIsNotWritten()
        {
            // A random name ensures that no file by that name exists before the run.
            string name = "xpr-escape-" + Path.GetRandomFileName();
            string outside = Path.Combine(Path.GetTempPath(), name);
            // The empty directory entry and a valid document.xml still make a package that
            // converts, so the check below is not passed merely by an early failure.
            string src = package("../" + name, "x", "imagenes/", "", "document.xml", "<GExecomXPR Pages=\"1\"><DigitalPage Orientation=\"1\">" + shape("x", "256") + "</DigitalPage></GExecomXPR>");

            Assert.True(new XPRPDF.Xpr2Pdf().Convert(src, Path.GetTempFileName()));
            Assert.False(File.Exists(outside));
        }
    }
}
