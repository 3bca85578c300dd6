/*
 * Starts the agent executable in the launcher's own directory, then exits without waiting for it.
 */
using System;

namespace WinAgentInstallerLauncher
{
    class Program
    {
        static void Main(string[] args)
        {
            string exe = "\"" + AppDomain.CurrentDomain.BaseDirectory + "Talnoza.winAgent.exe\""; 
            // The quotes added above are stripped again, so ProcessStartInfo gets the bare path.
            System.Diagnostics.ProcessStartInfo pinfo = new System.Diagnostics.ProcessStartInfo(exe.Replace("\"", ""));
            
            System.Diagnostics.Process.Start(pinfo);
        }
    }
}
