/*
 * Runs the setup program and its 32-bit helper under mono and checks the keys they write into the
 * Mono registry folder that TestEnv sets for this process and its children: the COM registration
 * and the add-in's LoadBehavior on install or a plain run, their removal on uninstall, and the
 * readme opened on a plain run.
 */
using System.IO;
using Xunit;

namespace PPTZS.Tests
{
    public class SetupTests
    {
        const string Clsid = "{B62FAE05-E117-4EDE-8AA1-A55968AC9E64}";
        const string AddinKey = "LocalMachine/SOFTWARE/Microsoft/Office/PowerPoint/Addins/PPTZS.Connect";

        public SetupTests()
        {
            TestEnv.Init();
            // Deleting the registry folder starts each test from an empty registry, since all
            // tests share TestEnv's folder.
            if (Directory.Exists(TestEnv.Registry))
            {
                Directory.Delete(TestEnv.Registry, true);
            }
        }

        // Mono keeps each registry key as a folder under its hive's, lower-cased, with its values in values.xml.
        static string Values(string key)
        {
            // For AddinKey the hive is LocalMachine and the file is
            // Registry/LocalMachine/software/microsoft/office/powerpoint/addins/pptzs.connect/values.xml;
            // a missing file gives null.
            int hive = key.IndexOf('/');
            string file = Path.Combine(TestEnv.Registry, key.Substring(0, hive), key.Substring(hive + 1).ToLower(), "values.xml");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void InstallWritesTheComRegistrationAndUninstallRemovesIt()
        {
            Assert.Equal(0, ProgramRunner.Run("PPTZSStartup.exe", "install"));
            string inproc = Values("ClassesRoot/CLSID/" + Clsid + "/InprocServer32");
            Assert.Contains(">mscoree.dll<", inproc);
            Assert.Contains(">PPTZS.Connect<", inproc);
            Assert.Contains(">PPTZS, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null<", inproc);
            Assert.Contains(">" + Path.Combine(ProgramRunner.BinDir, "PPTZS.dll") + "<", inproc);
            Assert.Contains(">PPTZS.Connect<", Values("ClassesRoot/CLSID/" + Clsid + "/InprocServer32/1.0.0.0"));
            Assert.Contains(">PPTZS.Connect<", Values("ClassesRoot/CLSID/" + Clsid + "/ProgId"));
            Assert.Contains(">" + Clsid + "<", Values("ClassesRoot/PPTZS.Connect/CLSID"));
            // values.xml puts a line break between the name and type attributes, so the expected
            // text includes it.
            Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3<", Values(AddinKey));

            Assert.Equal(0, ProgramRunner.Run("PPTZSStartup.exe", "uninstall"));
            // Removed keys are checked as missing lower-cased folders.
            Assert.False(Directory.Exists(Path.Combine(TestEnv.Registry, "ClassesRoot/pptzs.connect")));
            Assert.False(Directory.Exists(Path.Combine(TestEnv.Registry, "ClassesRoot/clsid", Clsid.ToLower())));
            Assert.Null(Values(AddinKey));
            // A second uninstall, with nothing left to remove, must still exit 0.
            Assert.Equal(0, ProgramRunner.Run("PPTZSStartup.exe", "uninstall"));
        }

        [Fact]
        public void PlainRunOfThe32BitHelperWritesTheAddinKey()
        {
            Assert.Equal(0, ProgramRunner.Run("PPTZSStartup32.exe"));
            Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3<", Values(AddinKey));
        }

        [Fact]
        public void PlainRunWritesTheAddinKeyAndOpensTheReadme()
        {
            string opened = TestEnv.FakeOpener();
            Assert.Equal(0, ProgramRunner.Run("PPTZSStartup.exe"));
            Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3<", Values(AddinKey));
            Assert.Equal(Path.Combine(ProgramRunner.BinDir, "ReadMe.pptx"), TestEnv.WaitForFile(opened));
        }
    }
}
