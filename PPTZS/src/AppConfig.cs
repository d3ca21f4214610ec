/*
 * Keeps the add-in's settings in one process-wide instance, created the first time Instance is
 * read; creating it loads settings.json once if the file exists. Every getter reads the in-memory
 * dictionary and falls back to its default. Every setter rewrites the whole file, so the file
 * holds every value set so far. Values are stored as strings, and flags hold the text of a bool,
 * such as "True".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace PPTZS
{
    /// <summary>
    /// The add-in's settings: name/value strings kept in PPTZS/settings.json under the user's
    /// application-data folder, saved whenever one is set.
    /// </summary>
    public sealed class AppConfig
    {
        public static readonly string ConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PPTZS");
        private readonly string _file = Path.Combine(ConfigDir, "settings.json");
        /// <summary>
        /// Starts empty, so when no file exists every getter returns its default.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public static AppConfig Instance
        {
            get { return Nested.instance; }
        }

        private AppConfig()
        {
            if (File.Exists(_file))
            {
                _values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_file));
            }
        }

        private string Get(string name, string defaultValue)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : defaultValue;
        }

        private void Set(string name, string value)
        {
            _values[name] = value;
            // The folder may not exist at the first save; creating it lets WriteAllText succeed,
            // and CreateDirectory does nothing when the folder is already there.
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(_file, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }

        public string DownloadPath
        {
            get
            {
                // The folder is created on each read, whether it is the default or a stored path,
                // so callers can write into the returned path at once.
                string path = Get("DownloadPath", Path.Combine(ConfigDir, "assets"));
                Directory.CreateDirectory(path);
                return path;
            }
            set { Set("DownloadPath", value); }
        }

        /// <summary>host[:port] of the asset server.</summary>
        public string DefaultServer
        {
            get { return Get("DefaultServer", "assets.example"); }
            set { Set("DefaultServer", value); }
        }

        public string RunTime
        {
            get { return Get("RunTime", ""); }
            set { Set("RunTime", value); }
        }

        public string AutoUpdate
        {
            get { return Get("AutoUpdate", true.ToString()); }
            set { Set("AutoUpdate", value); }
        }

        public string ShowAddSuccessMessage
        {
            // FrmAssetAddSuccess writes false.ToString() here, so the value reads back as "False"
            // in place of the default "True".
            get { return Get("ShowAddSuccessMessage", true.ToString()); }
            set { Set("ShowAddSuccessMessage", value); }
        }

        /// <summary>The blank picture shown for an asset whose thumbnail is lost; it ships beside PPTZS.dll.</summary>
        public string AssetLossFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(AppConfig).Assembly.Location), "AssetLoss.png"); }
        }

        public void InitLanguage()
        {
            // This sets the UI culture only on the calling thread, so it must run on the thread
            // that builds the windows; with no Language entry in settings.json, zh-CN is used.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Get("Language", "zh-CN"));
        }

        /// <summary>
        /// The runtime initialises the nested static field once, when Nested is first touched
        /// through Instance, so the constructor runs only once even if several threads read
        /// Instance first at the same time.
        /// </summary>
        class Nested
        {
            internal static readonly AppConfig instance = new AppConfig();
        }
    }
}
