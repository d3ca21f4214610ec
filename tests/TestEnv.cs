using System;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PPTZS.Tests
{
    /// <summary>
    /// Points the settings, the library and the registry of this process and of the programs it
    /// starts at a folder of the tests' own, before anything reads them.
    /// </summary>
    static class TestEnv
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "pptzs-tests-" + Path.GetRandomFileName());
        public static readonly string Registry = Path.Combine(Dir, "registry");

        static TestEnv()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Puts an xdg-open of the tests' own first in PATH (this process's and its children's) and
        /// returns the file it writes what it was asked to open into, after removing that file.
        /// </summary>
        public static string FakeOpener()
        {
            string tools = Path.Combine(Dir, "tools");
            string opened = Path.Combine(tools, "opened.txt");
            if (!Directory.Exists(tools))
            {
                Directory.CreateDirectory(tools);
                File.WriteAllText(Path.Combine(tools, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
                ProgramRunner.Run("/bin/chmod", "+x " + Path.Combine(tools, "xdg-open"), mono: false);
                Environment.SetEnvironmentVariable("PATH", tools + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
            File.Delete(opened);
            return opened;
        }

        /// <summary>Waits up to ten seconds, letting window messages through, until done holds.</summary>
        public static void Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Xunit.Assert.True(done());
        }

        /// <summary>Waits for a file that another thread or program writes, and reads it.</summary>
        public static string WaitForFile(string file)
        {
            Until(() => File.Exists(file));
            return File.ReadAllText(file).Trim();
        }

        /// <summary>Opens a deck in a new PowerPoint stand-in and hands it to the add-in, as Connect does.</summary>
        public static ApplicationClass OpenDeck(string deck)
        {
            ApplicationClass app = new ApplicationClass();
            PPTGuider.Instance.ppt = app;
            string file = Path.Combine(Dir, Path.GetRandomFileName() + ".pptx");
            File.WriteAllText(file, deck);
            app.OpenDeck(file);
            return app;
        }

        /// <summary>Opens a deck and starts the add-in on it, as PowerPoint does.</summary>
        public static ApplicationClass Start(Connect connect, string deck)
        {
            ApplicationClass app = OpenDeck(deck);
            Array custom = new object[0];
            connect.OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            return app;
        }

        /// <summary>The asset added last.</summary>
        public static Asset NewestAsset()
        {
            return Asset.fromData(Convert.ToInt32(SQLiteHelper.Instance.ExecuteScalar("select max(id) from assets")));
        }

        /// <summary>A deck of two slides whose text no other test uses.</summary>
        public static string UniqueDeck()
        {
            return "slide Ocean #336699\nshape msoTextBox " + Guid.NewGuid() + "\nslide Paper\nshape msoAutoShape second\n";
        }
    }
}
