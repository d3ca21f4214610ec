/*
 * Registers or unregisters a PowerPoint COM add-in and its native start-up helper, depending on
 * process bitness and the first command-line argument. In a 64-bit process, "uninstall" deletes
 * the add-in's registry keys and calls the native unregister export, while "install" writes ProgId
 * and CLSID keys so the runtime loads the managed assembly through mscoree.dll, then calls the
 * native register export. With no argument or any other argument, a 64-bit process also starts the
 * 32-bit companion executable and registers the 64-bit DLL, while a 32-bit process registers the
 * 32-bit DLL. When no arguments are given, a readme presentation opens at the end whatever the
 * outcome.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using PPTZS;

namespace PPTZSStartup
{
    static class Program
    {
        /// <summary>
        /// P/Invoke entry points are resolved at their first call, so a 32-bit process that only
        /// takes the else branch never loads this 64-bit DLL.
        /// </summary>
        [DllImport("PPTZSStartAddin64.dll")]
        public static extern int DllRegisterServer();

        [DllImport("PPTZSStartAddin64.dll")]
        public static extern int DllUnregisterServer();

        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                CommonTool.InitLanguage();
                
                // IntPtr.Size is 8 only in a 64-bit process, which selects the 64-bit DLL path.
                if (IntPtr.Size == 8)
                {
                    if (args.Length > 0)
                    {
                        string appPath = Environment.CurrentDirectory;
                        string codebase = "PPTZS.dll";
                        string fileName = Path.Combine(appPath, codebase);
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(codebase);
                        string version = info.FileVersion;

                        if (string.Compare(args[0], "uninstall", true) == 0)
                        {
                            // Each deletion has its own try, since DeleteSubKeyTree throws for an
                            // absent key and that must not stop the remaining deletions.
                            try
                            {
                                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Office\\PowerPoint\\Addins\\PPTZS.Connect");
                            }
                            catch { }

                            try
                            {
                                Registry.ClassesRoot.DeleteSubKeyTree("PPTZS.Connect");
                            }
                            catch { }

                            try
                            {
                                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\{B62FAE05-E117-4EDE-8AA1-A55968AC9E64}");
                            }
                            catch { }

                            // The native result becomes the exit code; RestartAddin at the end is
                            // skipped, but the finally block still runs.
                            return DllUnregisterServer();
                        }
                        else if (string.Compare(args[0], "install", true) == 0)
                        {
                            // Install returns at the register call below, so this is its only
                            // RestartAddin call.
                            CommonTool.RestartAddin();

                            using (RegistryKey hKey = Registry.ClassesRoot.CreateSubKey("PPTZS.Connect", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                hKey.SetValue("", "PPTZS.Connect");
                            }

                            using (RegistryKey hKey = Registry.ClassesRoot.CreateSubKey("PPTZS.Connect\\CLSID", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                hKey.SetValue("", "{B62FAE05-E117-4EDE-8AA1-A55968AC9E64}");
                            }

                            using (RegistryKey hKey = Registry.ClassesRoot.CreateSubKey("CLSID\\{B62FAE05-E117-4EDE-8AA1-A55968AC9E64}\\InprocServer32", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                // With mscoree.dll as the in-process server, the runtime loads
                                // Class from Assembly at CodeBase.
                                hKey.SetValue("", "mscoree.dll");
                                hKey.SetValue("ThreadingModel", "Both");
                                hKey.SetValue("Class", "PPTZS.Connect");
                                hKey.SetValue("Assembly", string.Format("PPTZS, Version={0}, Culture=neutral, PublicKeyToken=null", version));
                                hKey.SetValue("RuntimeVersion", "v2.0.50727");
                                hKey.SetValue("CodeBase", fileName);
                            }

                            // The same values are repeated under a subkey named after the file
                            // version read above.
                            using (RegistryKey hKey = Registry.ClassesRoot.CreateSubKey("CLSID\\{B62FAE05-E117-4EDE-8AA1-A55968AC9E64}\\InprocServer32\\" + version, RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                hKey.SetValue("Class", "PPTZS.Connect");
                                hKey.SetValue("Assembly", string.Format("PPTZS, Version={0}, Culture=neutral, PublicKeyToken=null", version));
                                hKey.SetValue("RuntimeVersion", "v2.0.50727");
                                hKey.SetValue("CodeBase", fileName);
                            }

                            using (RegistryKey hKey = Registry.ClassesRoot.CreateSubKey("CLSID\\{B62FAE05-E117-4EDE-8AA1-A55968AC9E64}\\ProgId", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                hKey.SetValue("", "PPTZS.Connect");
                            }

                            return DllRegisterServer();
                        }
                    }

                    //32位兼容
                    try
                    {
                        // Reached with no argument or an unrecognised one; waits at most two
                        // seconds, and a failed start is ignored.
                        Process process = Process.Start("PPTZSStartup32.exe");
                        process.WaitForExit(2000);
                    }
                    catch { }

                    // Unlike the install branch, this result is discarded and the exit code stays
                    // 0.
                    DllRegisterServer();
                }
                else
                {
                    StartUpAddin32.DllRegisterServer();
                }

                CommonTool.RestartAddin();
            }
            catch (Exception)
            {
                // Any exception escaping the inner steps maps to exit code -1.
                return -1;
            }
            finally
            {
                // Being in finally, the readme opens even after a failure, but only on an
                // argument-less launch.
                if (args.Length <= 0)
                {
                    CommonTool.OpenReadMePPT();
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// 32-bit counterparts of the native exports, used when IntPtr.Size is not 8.
    /// </summary>
    public class StartUpAddin32
    {
        [DllImport("PPTZSStartAddin.dll")]
        public static extern int DllRegisterServer();

        [DllImport("PPTZSStartAddin.dll")]
        public static extern int DllUnregisterServer();
    }
}
