using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Manina.Windows.Forms;

namespace PPTZS
{
    /// <summary>
    /// Exports assets into, or imports them from, an assets file (.sck): a zip of each asset's
    /// zip and of the list of their rows. The work runs in the background while the window shows.
    /// </summary>
    public class FrmExportImport : System.Windows.Forms.Form
    {
        private const string RowsFile = "assets.dat";

        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker bwWork;

        /// <summary>The assets to export; null when importing.</summary>
        private List<Asset> assets;
        /// <summary>The assets that the import added; their thumbnails are built once it ends.</summary>
        private List<Asset> imported = new List<Asset>();
        private string file;
        private int type_id;

        public FrmExportImport(ImageListView list, string file)
        {
            InitializeComponent();
            this.Text = global::PPTZSMain.Properties.Resources.exportAssets;
            this.file = file;
            assets = new List<Asset>();
            foreach (ImageListViewItem item in list.SelectedItems)
            {
                assets.Add((Asset)item.VirtualItemKey);
            }
        }

        public FrmExportImport(string file, int type_id)
        {
            InitializeComponent();
            this.Text = global::PPTZSMain.Properties.Resources.importAssets;
            this.file = file;
            this.type_id = type_id;
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.bwWork = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(20, 20);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // bwWork
            // 
            this.bwWork.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwWork_DoWork);
            this.bwWork.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwWork_RunWorkerCompleted);
            // 
            // FrmExportImport
            // 
            this.ClientSize = new System.Drawing.Size(340, 63);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FrmExportImport";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.FrmExportImport_Shown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Does the export or import and returns how many assets it exported or imported.
        /// </summary>
        public int Run()
        {
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                return assets != null ? Export(temp) : Import(temp);
            }
            finally
            {
                Directory.Delete(temp, true);
            }
        }

        private int Export(string temp)
        {
            List<AssetRow> rows = new List<AssetRow>();
            ArrayList files = new ArrayList();
            foreach (Asset asset in assets)
            {
                rows.Add(asset.row);
                files.Add(asset.ZipFile);
            }
            string rowsFile = Path.Combine(temp, RowsFile);
            CommonTool.serialAndCompressObject(rows, rowsFile);
            files.Add(rowsFile);
            CommonTool.zip(files, file, "");
            return rows.Count;
        }

        /// <summary>
        /// An asset whose zip is already in the library is skipped; the others are added to
        /// group type_id.
        /// </summary>
        private int Import(string temp)
        {
            CommonTool.unzip(file, temp, "");
            List<AssetRow> rows = (List<AssetRow>)CommonTool.unSerialAndUnCompressObject(Path.Combine(temp, RowsFile));
            foreach (AssetRow row in rows)
            {
                Asset asset = Asset.fromData(row);
                if (File.Exists(asset.ZipFile))
                {
                    continue;
                }
                File.Copy(Path.Combine(temp, row.sha1 + ".zip"), asset.ZipFile);
                row.id = -1;
                row.type_id = type_id;
                if (asset.save())
                {
                    imported.Add(asset);
                }
            }
            return imported.Count;
        }

        private void FrmExportImport_Shown(object sender, EventArgs e)
        {
            this.bwWork.RunWorkerAsync();
        }

        private void bwWork_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Run();
        }

        /// <summary>
        /// Runs on the window's thread, where PowerPoint is driven: unzips each imported asset and
        /// builds its thumbnails.
        /// </summary>
        private void bwWork_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foreach (Asset asset in imported)
            {
                try
                {
                    asset.verify();
                }
                catch
                {
                }
            }
            string format = assets != null ? global::PPTZSMain.Properties.Resources.exportedAssets : global::PPTZSMain.Properties.Resources.importedAssets;
            MessageBox.Show(e.Error != null ? e.Error.Message : string.Format(format, e.Result), global::PPTZSMain.Properties.Resources.appName);
            this.Close();
        }
    }
}
