using PPTZS;
using System.Runtime.InteropServices;

namespace PPTZSStartup32
{
    class Program
    {
        /// <summary>
        /// Binds by name to a native export; returns an HRESULT, which Main returns as its exit
        /// code.
        /// </summary>
        [DllImport("PPTZSStartAddin.dll", EntryPoint = ("DllRegisterServer"))]
        public static extern int DllRegisterServer();
        static int Main(string[] args)
        {
            CommonTool.InitLanguage();
            CommonTool.RestartAddin();
            // Runs after the language setup and restart calls, so registration is the last step.
            return DllRegisterServer();
        }
    }
}
