/*
 * Converts a zip package into a PDF. Convert makes a fresh temp folder, and LoadFile extracts the
 * zip there, skipping entries whose path leaves it, and parses its document.xml. Each DigitalPage
 * element then becomes a MigraDoc section, and each eShape inside it becomes a positioned text
 * frame holding either an extracted image or formatted text with an optional fill and border.
 * Twip2Metric turns the twip sizes and positions into centimetre strings. The document is rendered
 * with PdfDocumentRenderer and saved to dest; failures return false and leave their message in
 * _LastError, which LastErrorDescription exposes through the COM interface. The temp folder is
 * deleted at the end when this call created it.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace XPRPDF
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach this
    /// object only through the _Xpr2Pdf dispatch interface and its fixed DispIds.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Xpr2Pdf : _Xpr2Pdf
    {
        /// <summary>
        /// Holds the message of the last exception caught in Convert, or of a failed unzip or XML
        /// load in LoadFile.
        /// </summary>
        private string _LastError;

        /// <summary>
        /// Not reset when a call succeeds, so after a true result it may still hold the message of
        /// an earlier failure; it is null until the first failure.
        /// </summary>
        public string LastErrorDescription
        {
            get { return _LastError; }
        }

        /// <summary>
        /// Returns true only after the PDF is saved to dest. Exceptions thrown while unzipping,
        /// reading attributes or rendering are caught, so callers get false and read
        /// LastErrorDescription instead. A missing attribute on a page or shape makes its
        /// Attributes lookup return null, and the conversion ends in that same way.
        /// </summary>
        public bool Convert(string src, string dest) {

            string outFolder = string.Empty;
            // Set only when this call created the folder, so the finally block never deletes a
            // folder that existed before.
            bool bOutFolder = false;
            try
            {
                // GetRandomFileName gives a random name, so each call works in its own folder;
                // extracted images are later loaded from here by path.
                outFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                if (!Directory.Exists(outFolder))
                {
                    Directory.CreateDirectory(outFolder);
                    bOutFolder = true;
                }

                XmlDocument xDoc = LoadFile(src, outFolder);
                // LoadFile has already stored the reason in _LastError; the finally block still
                // removes the temp folder.
                if (xDoc == null)
                    return false;

                // Holds the Pages total; it is read only when a shape's text contains the
                // ${TotalPages}$ token.
                XmlElement GExecomXPR = (XmlElement)xDoc.GetElementsByTagName("GExecomXPR")[0];

                Document xpr = new Document();
                // GetElementsByTagName searches the whole tree, so DigitalPage elements at any
                // depth each become one section, in document order.
                XmlNodeList DigitalPages = xDoc.GetElementsByTagName("DigitalPage");
                // 1 selects centimetres in Twip2Metric; Metric must name the same unit, because
                // the number and this suffix are joined into one MigraDoc unit string.
                int MetricAct = 1;
                string Metric = "cm";
                foreach (XmlElement DigitalPage in DigitalPages)
                {
                    Section Page = new Section();
                    // Only the string "1" gives portrait; any other value, such as "0" or "2",
                    // gives landscape.
                    Page.PageSetup.Orientation = DigitalPage.Attributes["Orientation"].Value == "1" ? Orientation.Portrait : Orientation.Landscape;
                    // With zero side margins the column, and so every frame's X, starts at the
                    // page's left edge.
                    Page.PageSetup.RightMargin = 0;
                    Page.PageSetup.LeftMargin = 0;
                    // Called on the page element, so only shapes inside this page are collected,
                    // including nested ones.
                    XmlNodeList eShapes = DigitalPage.GetElementsByTagName("eShape");
                    foreach (XmlElement eShape in eShapes)
                    {
                        TextFrame textFrame = new TextFrame();
                        // Left is measured from the column and Top from the top of the page,
                        // matching the X and Y stored for each shape.
                        textFrame.RelativeHorizontal = RelativeHorizontal.Column;
                        textFrame.RelativeVertical = RelativeVertical.Page;
                        // Sizes and positions are stored in twips. With MetricAct 1 they become cm
                        // strings, e.g. a Height of 566.93 twips gives "1cm".
                        textFrame.Height = Twip2Metric(System.Convert.ToDecimal(eShape.Attributes["Height"].Value), MetricAct).ToString() + Metric;
                        textFrame.Width = Twip2Metric(System.Convert.ToDecimal(eShape.Attributes["Width"].Value), MetricAct).ToString() + Metric;
                        textFrame.Left = Twip2Metric(System.Convert.ToDecimal(eShape.Attributes["X"].Value), MetricAct).ToString() + Metric;
                        textFrame.Top = Twip2Metric(System.Convert.ToDecimal(eShape.Attributes["Y"].Value), MetricAct).ToString() + Metric;
                        
                        #region Load Images
                        // A Picture attribute makes the shape an image and skips all text, fill
                        // and border handling.
                        if (eShape.HasAttribute("Picture"))
                        {
                            // The attribute names an entry extracted from the zip as <name>.img in
                            // outFolder; rendering happens before the finally block deletes the
                            // folder, so the file is still present then.
                            MigraDoc.DocumentObjectModel.Shapes.Image img = new MigraDoc.DocumentObjectModel.Shapes.Image(Path.Combine(outFolder, eShape.Attributes["Picture"].Value + ".img"));
                            // The image gets the frame's own height and width, so it fills the
                            // frame.
                            img.Height = Twip2Metric(System.Convert.ToDecimal(eShape.Attributes["Height"].Value), MetricAct).ToString() + Metric;
                            img.Width = Twip2Metric(System.Convert.ToDecimal(eShape.Attributes["Width"].Value), MetricAct).ToString() + Metric;
                            textFrame.Add(img);
                        }
                        else
                        {
                            #region Insercion de Texto
                            Paragraph Text = new Paragraph();
                            // Every occurrence of ${TotalPages}$ is replaced with the Pages
                            // attribute, e.g. "Page 3 of ${TotalPages}$" with Pages "7" gives
                            // "Page 3 of 7"; other text is kept as is.
                            string strTextRepl = eShape.Attributes["Text"].Value.Contains("${TotalPages}$") ? eShape.Attributes["Text"].Value.Replace("${TotalPages}$", GExecomXPR.Attributes["Pages"].Value) : eShape.Attributes["Text"].Value;
                            Text.AddText(strTextRepl);
                            Text.Format.Font.Name = eShape.Attributes["FontName"].Value;
                            // FontSize is taken as points, e.g. "10" becomes "10pt".
                            Text.Format.Font.Size = eShape.Attributes["FontSize"].Value + "pt";
                            bool FontItalic = false;
                            bool FontBold = false;
                            bool FontUnderline = false;
                            // TryParse accepts only "True" or "False" in any letter case; anything
                            // else, such as "1", leaves the flag false.
                            bool.TryParse(eShape.Attributes["FontItalic"].Value, out FontItalic);
                            bool.TryParse(eShape.Attributes["FontBold"].Value, out FontBold);
                            bool.TryParse(eShape.Attributes["FontUnderline"].Value, out FontUnderline);
                            Text.Format.Font.Italic = FontItalic;
                            Text.Format.Font.Bold = FontBold;
                            Text.Format.Font.Underline = FontUnderline ? Underline.Single : Underline.None;
                            // FromWin32 reads the integer as 0x00BBGGRR, e.g. 255 gives opaque
                            // red; ToArgb then yields 0xFFFF0000, which the uint cast keeps bit
                            // for bit for MigraDoc.
                            System.Drawing.Color color = ColorTranslator.FromWin32(System.Convert.ToInt32(eShape.Attributes["ForeColor"].Value));
                            MigraDoc.DocumentObjectModel.Color MColor = new MigraDoc.DocumentObjectModel.Color((UInt32)color.ToArgb());
                            Text.Format.Font.Color = MColor;
                            // The BackColor fill is applied only when the text is non-empty;
                            // shapes with empty text get no fill.
                            if (!string.IsNullOrEmpty(eShape.Attributes["Text"].Value))
                            {
                                System.Drawing.Color FillColor = ColorTranslator.FromWin32(System.Convert.ToInt32(eShape.Attributes["BackColor"].Value));
                                MColor = new MigraDoc.DocumentObjectModel.Color((UInt32)FillColor.ToArgb());
                                textFrame.FillFormat.Color = MColor;
                            }
                            // 2 centres, 1 right-aligns and 0 left-aligns; any other value keeps
                            // MigraDoc's default alignment.
                            switch (System.Convert.ToInt32(eShape.Attributes["TextHAligment"].Value))
                            {
                                case 2:
                                    Text.Format.Alignment = ParagraphAlignment.Center;
                                    break;
                                case 1:
                                    Text.Format.Alignment = ParagraphAlignment.Right;
                                    break;
                                case 0:
                                    Text.Format.Alignment = ParagraphAlignment.Left;
                                    break;
                                default:
                                    break;
                            }
                            #endregion



                            #region Insercion de Border

                            int value = System.Convert.ToInt32(eShape.Attributes["BorderStyle"].Value);
                            // 256 means no border, so none of the line settings below are applied.
                            if (value != 256)
                            {

                                // The low three bits pick the dash style and are then subtracted,
                                // leaving side flags at 512 top, 1024 right, 2048 bottom and 4096
                                // left; e.g. 4097 gives style 1 (Dash) with the left flag set.
                                int lineStyle = (value & 7);
                                bool DrawLeft = false;
                                bool DrawBottom = false;
                                bool DrawRight = false;
                                bool DrawTop = false;
                                value = value - lineStyle;
                                if ((value & 4096) > 0)
                                    DrawLeft = true;
                                if ((value & 2048) > 0)
                                    DrawBottom = true;
                                if ((value & 1024) > 0)
                                    DrawRight = true;
                                if ((value & 512) > 0)
                                    DrawTop = true;
                                // Style 5 sets neither colour nor dash style; styles 6 and 7 set
                                // the colour but keep the default dash style.
                                if (lineStyle != 5)
                                {
                                    // The border uses ForeColor, the same colour as the text.
                                    System.Drawing.Color LineColor = ColorTranslator.FromWin32(System.Convert.ToInt32(eShape.Attributes["ForeColor"].Value));
                                    MColor = new MigraDoc.DocumentObjectModel.Color((UInt32)LineColor.ToArgb());
                                    textFrame.LineFormat.Color = MColor;
                                    switch (lineStyle)
                                    {
                                        case 0:
                                            textFrame.LineFormat.DashStyle = DashStyle.Solid;
                                            break;
                                        case 1:
                                            textFrame.LineFormat.DashStyle = DashStyle.Dash;
                                            break;
                                        case 2:
                                            textFrame.LineFormat.DashStyle = DashStyle.SquareDot;
                                            break;
                                        case 3:
                                            textFrame.LineFormat.DashStyle = DashStyle.DashDot;
                                            break;
                                        case 4:
                                            textFrame.LineFormat.DashStyle = DashStyle.DashDotDot;
                                            break;
                                        case 5:
                                            break;
                                        default:
                                            break;
                                    }
                                }

                            } 
                            #endregion

                            textFrame.Add(Text);
                        }
                        #endregion

                        Page.Add(textFrame);
                    }
                    xpr.Add(Page);
                }

                // The true argument turns on Unicode text encoding in the PDF.
                PdfDocumentRenderer renderer = new PdfDocumentRenderer(true);
                renderer.Document = xpr;
                renderer.RenderDocument();
                // Rendering has read every image before the temp folder is deleted in the finally
                // block.
                renderer.Save(dest);
                return true;
            }
            catch (Exception ex)
            {
                _LastError = ex.Message;
                return false;
            }
            finally
            {
                // Runs on success, failure and early return alike; Directory.Delete with true also
                // removes the extracted files and subfolders.
                if (bOutFolder)
                {
                    Directory.Delete(outFolder, true);
                }
            }
        }

        /// <summary>
        /// Converts twips to the unit selected by Metric: 1 cm, 2 mm, 3 inches, 4 twips unchanged.
        /// Worked numbers: 566.93 twips give 1 cm. 2880 twips give 2880 × 25.4 / 1440 = 50.8 mm.
        /// 1440 twips give 1 inch. Any other Metric returns 0.
        /// </summary>
        private decimal Twip2Metric(decimal twips, int Metric)
        {

            decimal value = 0;
            switch (Metric)
            {
                case 1: //Centimeters
                    // 566.93 is the number of twips per centimetre, 1440 / 2.54 rounded.
                    value = (twips / 566.93m);
                    break;
                case 2: //Millimeters
                    value = (twips * 25.4m);
                    value = (value / 1440);
                    break;
                case 3: //Inches
                    value = (twips / 1440);
                    break;
                case 4:
                    value = (twips);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Extracts every entry of the zip into outFolder, then parses document.xml from it. Any
        /// failure, including a missing document.xml or malformed XML, returns null with its
        /// message in LastErrorDescription.
        /// </summary>
        private XmlDocument LoadFile(string src,string outFolder)
        {
            try
            {
                using (var packageStream = File.OpenRead(src))
                {
                    ZipFile file = new ZipFile(packageStream);
                    foreach (ZipEntry zipEntry in file)
                    {
                        // Folder entries hold no file; nested files create their folders below.
                        if (!zipEntry.IsFile)
                            continue;
                        String entryFileName = zipEntry.Name;
                        byte[] buffer = new byte[4096];
                        Stream zipStream = file.GetInputStream(zipEntry);
                        // GetFullPath resolves .. segments, so an entry named ../x.img resolves
                        // above outFolder and is skipped by the check below.
                        String fullOutPath = Path.GetFullPath(Path.Combine(outFolder, entryFileName));
                        if (!IsInsideFolder(fullOutPath, outFolder))
                            continue;
                        String directoryName = Path.GetDirectoryName(fullOutPath);
                        // Creates the folders of nested entries such as img/a.img before the file
                        // is written.
                        if (directoryName.Length > 0) Directory.CreateDirectory(directoryName);
                        using (FileStream streamWriter = File.Create(fullOutPath))
                        {
                            // StreamUtils.Copy moves the entry's bytes through the 4096-byte
                            // buffer into the new file.
                            StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }
                    }
                }
                // Encoding.Default is the platform's default encoding; because LoadXml takes the
                // decoded string, any encoding named in the XML declaration does not change how
                // the bytes are read.
                string xml = File.ReadAllText(Path.Combine(outFolder, "document.xml"), Encoding.Default);
                XmlDocument docXml = new XmlDocument();
                docXml.LoadXml(xml);

                return docXml;
            }
            catch (Exception ex)
            {
                _LastError = ex.Message;
                return null;
            }
            
        }

        private static bool IsInsideFolder(string fullPath, string folder)
        {
            // Both sides are full paths; the trailing separator keeps a sibling such as C:\tmp\ab2
            // from matching the base C:\tmp\ab.
            string baseFolder = Path.GetFullPath(folder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFolder += Path.DirectorySeparatorChar;
            // The comparison ignores case, as Windows file paths do.
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns data with each listed accented Latin letter replaced by an HTML named entity,
        /// one Replace at a time over the whole string; text without these letters comes back
        /// unchanged, and a null data throws.
        /// </summary>
        private string replaceAll(string data)
        {
            // Conversion de Acentuados
            data = data.Replace("Á", "&Aacute;");
            data = data.Replace("É", "&Eacute;");
            data = data.Replace("Í", "&Iacute;");
            data = data.Replace("Ó", "&Oacute;");
            data = data.Replace("Ú", "&Uacute;");
            data = data.Replace("á", "&aacute;");
            data = data.Replace("é", "&eacute;");
            data = data.Replace("í", "&iacute;");
            data = data.Replace("ó", "&oacute;");
            data = data.Replace("ú", "&uacute;");

            // Conversion Dieresis
            data = data.Replace("Ä", "&Auml;");
            data = data.Replace("Ë", "&Euml;");
            data = data.Replace("Ï", "&Iuml;");
            data = data.Replace("Ö", "&Ouml;");
            data = data.Replace("Ü", "&Uuml;");
            data = data.Replace("ä", "&auml;");
            data = data.Replace("ë", "&euml;");
            data = data.Replace("ï", "&iuml;");
            data = data.Replace("ö", "&ouml;");
            data = data.Replace("ü", "&uuml;");

            // Conversión Tilde y eñe
            data = data.Replace("Ã", "&Atilde;");
            data = data.Replace("Ñ", "&Ntilde;");
            data = data.Replace("Õ", "&Otilde;");
            data = data.Replace("ã", "&atilde;");
            data = data.Replace("ñ", "&ntilde;");
            data = data.Replace("õ", "&otilde;");

            //Conversión a barrado
            data = data.Replace("Ø", "&Oslash");
            data = data.Replace("ø", "&oslash;");
            data = data.Replace("Ð", "&ETH;");
            data = data.Replace("ð", "&eth;");
            data = data.Replace("ß", "&szlig;");

            //Conversión Acento Grave
            data = data.Replace("À", "&Agrave;");
            data = data.Replace("È", "&Egrave;");
            data = data.Replace("Ì", "&Igrave;");
            data = data.Replace("Ò", "&Ograve;");
            data = data.Replace("Ù", "&Ugrave;");
            data = data.Replace("à", "&agrave;");
            data = data.Replace("è", "&egrave;");
            data = data.Replace("ì", "&igrave;");
            data = data.Replace("ò", "&ograve;");
            data = data.Replace("ù", "&ugrave;");

            //Conversión Circunflejo
            data = data.Replace("Â", "&Acirc;");
            data = data.Replace("Ê", "&Ecirc;");
            data = data.Replace("Î", "&Icirc;");
            data = data.Replace("Ô", "&Ocirc;");
            data = data.Replace("Û", "&Ucirc;");
            data = data.Replace("â", "&acirc;");
            data = data.Replace("ê", "&ecirc;");
            data = data.Replace("î", "&icirc;");
            data = data.Replace("ô", "&ocirc;");
            data = data.Replace("û", "&ucirc;");

            //Coninvertir de Angstrom
            data = data.Replace("å", "&aring;");
            data = data.Replace("Å", "&Aring;");

            //Convertir CCedilla
            data = data.Replace("Ç", "&Ccedil;");
            data = data.Replace("ç", "&ccedil;");

            //Convertir Y con acento y Y dieresis
            data = data.Replace("Ý", "&Yacute;");
            data = data.Replace("ý", "&yacute;");
            data = data.Replace("ÿ", "&yuml;");
            data = data.Replace("Þ", "&THORN;");
            data = data.Replace("þ", "&thorn;");

            data = data.Replace("Æ", "&AElig;");
            data = data.Replace("æ", "&aelig;");
            return data;
        }
    }
}
