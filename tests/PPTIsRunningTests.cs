/*
 * Checks PPTIsRunning64.exe's exit code: 0 while no powerpnt process runs, then 1 while a copy of
 * /bin/sleep named powerpnt sleeps for 30 seconds; the process is then killed and its temporary
 * folder deleted.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PPTZS.Tests
{
    public class PPTIsRunningTests
    {
        [Fact]
        public void ExitCodeTellsWhetherPowerpntRuns()
        {
            Assert.Equal(0, ProgramRunner.Run("PPTIsRunning64.exe"));

            string dir = Path.Combine(Path.GetTempPath(), "pptzs-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string fake = Path.Combine(dir, "powerpnt");
            File.Copy("/bin/sleep", fake);
            // chmod makes the copy executable.
            ProgramRunner.Run("/bin/chmod", "+x " + fake, mono: false);
            using (Process p = Process.Start(fake, "30"))
            {
                try
                {
                    Assert.Equal(1, ProgramRunner.Run("PPTIsRunning64.exe"));
                }
                finally
                {
                    p.Kill();
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
