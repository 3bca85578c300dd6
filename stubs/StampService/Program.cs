// Stand-in for the stamping web service: starts StampServer on this machine.
// Usage: StampService.exe [url] [nic] [sucursal] [password]; the url defaults to
// STAMP_SERVICE_URL or http://localhost:8089/wsgecfdi/svCFDI.asmx.
using System;

namespace StampService
{
    class Program
    {
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("STAMP_SERVICE_URL") ?? "http://localhost:8089/wsgecfdi/svCFDI.asmx";
            StampServer server = new StampServer(args.Length > 1 ? args[1] : "demo", args.Length > 2 ? args[2] : "1", args.Length > 3 ? args[3] : "demo");
            server.Start(url);
            Console.WriteLine("Servicio de timbrado en " + url + " (Enter para terminar)");
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            server.Stop();
        }
    }
}
