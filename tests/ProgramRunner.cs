using System;
using System.Diagnostics;
using System.IO;

namespace PPTZS.Tests
{
    /// <summary>Starts a built program of the root bin/ folder under mono, there, and returns its exit code.</summary>
    static class ProgramRunner
    {
        public static readonly string BinDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../bin"));

        public static int Run(string exe, string args = "", bool mono = true)
        {
            var psi = mono ? new ProcessStartInfo("mono", Path.Combine(BinDir, exe) + " " + args) : new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = BinDir;
            using (var p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
