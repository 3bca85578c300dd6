/*
 * Runs the launcher executable from the test output folder and checks that the agent it starts
 * reports that folder as where it started.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace tests
{
    public class LauncherTests
    {
        [Fact]
        public void MainStartsTheAgentFromItsOwnFolder()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo pinfo = new ProcessStartInfo(Path.Combine(folder, "WinAgentInstallerLauncher.exe")) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(pinfo))
            {
                // The agent inherits the launcher's output, so its line arrives here.
                string line = p.StandardOutput.ReadToEnd();
                // Reading the output to the end before waiting keeps the child from stalling on a
                // full pipe.
                p.WaitForExit();
                Assert.Contains("Talnoza.winAgent iniciado en " + folder, line);
            }
        }
    }
}
