/*
 * Returns exit code 1 when a process named powerpnt, in any letter case, is running, otherwise 0.
 */
using System;
using System.Diagnostics;

namespace PPTIsRunning64
{
    class Program
    {
        static int Main(string[] args)
        {
            foreach (Process process in Process.GetProcesses())
            {
                if (process.ProcessName.ToLower() == "powerpnt")
                {
                    // The first match ends the scan.
                    return 1;
                }
            }
            return 0;
        }
    }
}
