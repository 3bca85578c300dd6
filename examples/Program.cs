// The host's or caller's part for each part of the project: the first argument names the part.
using System;

namespace examples
{
    static partial class Program
    {
        static int Main(string[] args)
        {
            // With no arguments part is empty, no case matches, and the usage line is printed with
            // exit code 1.
            string part = args.Length > 0 ? args[0] : "";
            switch (part)
            {
                // xpr, stamp and cancel index their arguments directly, so passing too few of them
                // throws IndexOutOfRangeException.
                case "xpr": return xpr(args[1], args[2]);
                case "stamp": return stamp(args[1], args[2], args[3], args[4]);
                case "cancel": return cancel(args[1], args[2], args[3], args[4]);
                case "mysql": return mysql();
                case "cfd": return cfd(args.Length > 1 && args[1] == "cancel");
                case "diot": return diot();
                // template takes an optional file and an optional trailing "adodb". "template"
                // alone opens a new template over MySQL, "template adodb" opens a new one over
                // ADODB, and "template plan.tx adodb" edits plan.tx over ADODB.
                case "template": return template(args.Length > 1 && args[1] != "adodb" ? args[1] : "", args[args.Length - 1] == "adodb");
            }
            Console.WriteLine("uso: examples <xpr|stamp|cancel|mysql|cfd|diot|template> ...");
            return 1;
        }

        static int xpr(string src, string dest)
        {
            // The font resolver is set before the converter runs, so PDFsharp has it when it looks
            // up fonts to draw.
            PdfSharp.Fonts.GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            XPRPDF.Xpr2Pdf conv = new XPRPDF.Xpr2Pdf();
            if (conv.Convert(src, dest))
            {
                Console.WriteLine("PDF escrito en " + dest);
                return 0;
            }
            Console.WriteLine("Error: " + conv.LastErrorDescription);
            return 1;
        }

        // Stamping account of the service: STAMP_NIC, STAMP_SUCURSAL, STAMP_PWD (default demo, 1, demo).
        static dravodor.solteto.cMain stampClient()
        {
            dravodor.solteto.cMain c = new dravodor.solteto.cMain();
            // The credentials default to demo, 1 and demo, the same account the StampService
            // program starts its server with when given none.
            c.credenciales(Environment.GetEnvironmentVariable("STAMP_NIC") ?? "demo", Environment.GetEnvironmentVariable("STAMP_SUCURSAL") ?? "1", Environment.GetEnvironmentVariable("STAMP_PWD") ?? "demo");
            return c;
        }

        static int stampResult(dravodor.solteto.cMain c, string result)
        {
            Console.WriteLine(result);
            // The service's reply is printed either way. A cfdiStatus other than 0 also prints the
            // error code and description and gives exit code 1.
            if (c.cfdiStatus == 0) return 0;
            Console.WriteLine("cfdiStatus=" + c.cfdiStatus + " ErrCode=" + c.ErrCode + " ErrDesc=" + c.ErrDesc);
            return 1;
        }

        static int stamp(string xml, string rfcEmisor, string rfcReceptor, string guid)
        {
            dravodor.solteto.cMain c = stampClient();
            return stampResult(c, c.timbrarCFDI(xml, rfcEmisor, rfcReceptor, guid));
        }

        static int cancel(string rfcEmisor, string uuids, string pfx, string pwd)
        {
            dravodor.solteto.cMain c = stampClient();
            return stampResult(c, c.cancelarCFDI(rfcEmisor, uuids, pfx, pwd));
        }
    }
}
