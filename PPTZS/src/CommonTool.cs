using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ionic.Zlib;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using Microsoft.Win32;
using PPTZSMain.Properties;

namespace PPTZS
{
    public static class CommonTool
    {
        /// <summary>Zips the files, each at the top of the archive; an empty password means none.</summary>
        public static void zip(ArrayList files, string zipFile, string password)
        {
            using (ZipFile zip = new ZipFile())
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                foreach (string file in files)
                {
                    zip.AddFile(file, "");
                }
                zip.Save(zipFile);
            }
        }

        /// <summary>Zips one file, or every file of a folder (the zip may be written inside it).</summary>
        public static void zip(string path, string zipFile, string password)
        {
            zip(new ArrayList(Directory.Exists(path) ? Directory.GetFiles(path) : new[] { path }), zipFile, password);
        }

        public static void unzip(string zipFile, string folder, string password)
        {
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static string GetSHA1Hash(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            using (SHA1 sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(stream));
            }
        }

        /// <summary>The password of an asset's zip: always the same for the same sha1.</summary>
        public static string getPasswordFromSha1(string sha1)
        {
            using (SHA1 hash = SHA1.Create())
            {
                return ToHex(hash.ComputeHash(Encoding.UTF8.GetBytes("PPTZS" + sha1))).Substring(0, 16);
            }
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        public static bool serialAndCompressObject(object obj, string file)
        {
            try
            {
                using (GZipStream stream = new GZipStream(File.Create(file), CompressionMode.Compress))
                {
                    new BinaryFormatter().Serialize(stream, obj);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static object unSerialAndUnCompressObject(string file)
        {
            using (GZipStream stream = new GZipStream(File.OpenRead(file), CompressionMode.Decompress))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>Writes a PNG of the picture scaled to fit inside width x height, proportions kept.</summary>
        public static void ResizeImage(string source, string target, int width, int height)
        {
            using (Image image = Image.FromFile(source))
            {
                float scale = Math.Min((float)width / image.Width, (float)height / image.Height);
                using (Bitmap bitmap = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                {
                    bitmap.Save(target, ImageFormat.Png);
                }
            }
        }

        /// <summary>Every web request goes through the system's proxy.</summary>
        public static void SetProxy()
        {
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
        }

        public static void InitLanguage()
        {
            AppConfig.Instance.InitLanguage();
        }

        /// <summary>(Re)writes the add-in's registration, so PowerPoint loads it at start-up.</summary>
        public static void RestartAddin()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Office\\PowerPoint\\Addins\\PPTZS.Connect"))
            {
                key.SetValue("FriendlyName", Resources.appName);
                key.SetValue("Description", Resources.appName);
                key.SetValue("LoadBehavior", 3);
            }
        }

        /// <summary>Opens the readme presentation beside the programs; a failure is ignored.</summary>
        public static void OpenReadMePPT()
        {
            try
            {
                Open(Path.Combine(Path.GetDirectoryName(typeof(CommonTool).Assembly.Location), "ReadMe.pptx"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens a file or an address with the system's opener. Mono's shell execute never reaches
        /// xdg-open, so on Unix it is started by name.
        /// </summary>
        public static void Open(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
            }
            else
            {
                Process.Start(target);
            }
        }
    }
}
