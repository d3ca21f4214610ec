/*
 * Entry points that run the asset library features inside PowerPoint: settings, using or opening a
 * stored asset, adding content as an asset, showing the asset manager and network asset windows,
 * and sharing the active presentation. The constructor counts runs and may check for updates. Most
 * methods show any exception in a message box instead of letting it reach the caller. Sharing
 * exports the slides on the calling thread, then zips and uploads them on a BackgroundWorker.
 */
using System;
using System.Text;
using System.Windows.Forms;

using Microsoft.Office.Core;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Net;


using Microsoft.Office.Interop.PowerPoint;

namespace PPTZS
{
    public class PPTZSGuider
    {
        UpdateManager updateMgr;
        BackgroundWorker bwUpload;
        public PPTZSGuider()
        {
            try
            {
                CommonTool.SetProxy();

                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                //升级判断
                int runCount = 1;
                // RunTime is stored as text: empty means no earlier run, so the count starts at 1;
                // otherwise the stored number plus one is written back.
                if (AppConfig.Instance.RunTime != "")
                {
                    runCount = Convert.ToInt32(AppConfig.Instance.RunTime) + 1;
                }

                AppConfig.Instance.RunTime = runCount.ToString();

                // Settings hold booleans as strings, so the check is against "True", the text of
                // true.ToString().
                if (AppConfig.Instance.AutoUpdate == true.ToString())
                {
                    updateMgr = new UpdateManager();
                    updateMgr.CheckUpdate(true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void ShowSettings()
        {
            var frmSettings = new FrmSettings();
            frmSettings.ShowDialog();
        }
        public void UseAssetById(int asset_id)
        {
            try
            {
                var asset=Asset.fromData(asset_id);
                asset.use();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void OpenAssetById(int asset_id)
        {
            try
            {
                var asset = Asset.fromData(asset_id);
                // Only slide assets can be opened; any other asset type is ignored without a
                // message.
                if (asset is SlideAsset)
                {
                    var slideAsset=(SlideAsset)asset;
                    slideAsset.Open();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds an asset through Asset.fromPPT and does nothing when that returns null.
        /// Cancelling the edit dialog deletes the new asset. OK saves it, and only if saving
        /// succeeds does it refresh an open asset manager, upload when sharing was chosen, and show
        /// the success form.
        /// </summary>
        public void copy2AssetsLib()
        {
            try
            {
                Asset asset = Asset.fromPPT();
                if (asset == null) return;

                var frm = new FrmModifyAsset(asset);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    if (asset.save())
                    {
                        if (FrmAssetManager.instance != null) FrmAssetManager.instance.refreshShow();
                        if (frm.share)
                        {
                            asset.Upload();
                        }
                        // Compared as text, so any value other than "False", including an empty
                        // one, shows the message.
                        if (AppConfig.Instance.ShowAddSuccessMessage != false.ToString())
                        {
                            var frmSuccess = new FrmAssetAddSuccess();
                            frmSuccess.ShowDialog();
                        }
                    }
                }
                else
                {
                    asset.delete();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, PPTZSMain.Properties.Resources.appName);
            }
        }

        /// <summary>
        /// Reuses the single open asset manager: it jumps to the given type node, is restored if
        /// minimised and brought to the front. Otherwise a new window opens at that type.
        /// </summary>
        public void ShowAssetManager(int type_id=-1)
        {
            try
            {
                if (FrmAssetManager.instance != null)
                {
                    FrmAssetManager.instance.jumpNode(type_id, false);
                    if (FrmAssetManager.instance.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                        FrmAssetManager.instance.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    FrmAssetManager.instance.Activate();
                }
                else
                {
                    var form = new FrmAssetManager(type_id);
                    form.Show();
                }
            }
            catch (Exception e)
            {
                // Clearing the shared instance makes the next call create a new window rather than
                // reuse one that failed.
                FrmAssetManager.instance = null;
                MessageBox.Show(e.Message);
            }
        }

        public void GetAssetFromNet()
        {
            try
            {
                if (FrmNetAsset.instance != null)
                {
                    if (FrmNetAsset.instance.WindowState == FormWindowState.Minimized)
                        FrmNetAsset.instance.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    FrmNetAsset.instance.Activate();
                }
                else
                {
                    var form = new FrmNetAsset();
                    form.Show();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void SharePPT()
        {
            var downloadFolderPath = AppConfig.Instance.DownloadPath;
            // Each share uses a fresh GUID-named folder under the download path, so exports from
            // different shares stay apart.
            var slideFolderName = Guid.NewGuid().ToString("D");
            var slideFolderPath = Path.Combine(downloadFolderPath, slideFolderName);
            Directory.CreateDirectory(slideFolderPath);
            var extension = ".pptx";
            // Version "11" picks the .ppt extension; every other version gets .pptx.
            if (PPTGuider.Instance.ppt.Version == "11")
                extension = ".ppt";
            var slideFileName = "1" + extension;
            var slideFilePath = Path.Combine(slideFolderPath, slideFileName);
            

            Presentation presentation = PPTGuider.Instance.ppt.ActivePresentation;

            int i = 1;
            // Slides are exported as 1.jpg, 2.jpg and so on in presentation order, before the
            // worker starts, since it only receives the folder path.
            foreach (Slide slide in presentation.Slides)
            {
                slide.Export(slideFolderPath + "/" + i.ToString() + ".jpg", "jpg", 0, 0);
                i++;
            }

            try
            {
                bwUpload = new BackgroundWorker();
                bwUpload.DoWork += new DoWorkEventHandler(bwUpload_DoWork);
                // An exception thrown in DoWork arrives here as e.Error and is shown in a message
                // box.
                bwUpload.RunWorkerCompleted += (s, e) => { if (e.Error != null) MessageBox.Show(e.Error.Message); };
                bwUpload.RunWorkerAsync(slideFolderPath);
            }
            catch (System.Exception)
            {
                return;
            }

            
        }

        /// <summary>
        /// Zips the folder into upload.zip inside it and posts the archive, with at most two
        /// attempts (i = 1, then 0). The reply is read as UTF-8 text. The first reply that parses
        /// as an absolute web address is opened and ends the work; if neither does, nothing more
        /// happens.
        /// </summary>
        void bwUpload_DoWork(object sender, DoWorkEventArgs e)
        {
                                
            var wc = new WebClient();
            string slideFolderPath = (string)e.Argument;

            var uploadZip = Path.Combine(slideFolderPath, "upload.zip");
            CommonTool.zip(slideFolderPath, uploadZip, "");
            if (File.Exists(uploadZip))
            {
                for (int i = 1; i >= 0; i--)
                {
                    byte[] returnByte = wc.UploadFile("http://share.example/Index/Index/UploadFromClient", "POST", uploadZip);
                    var ret = System.Text.Encoding.UTF8.GetString(returnByte);
                    Uri url;
                    // Only an http or https address is opened, never another program or file.
                    if (Uri.TryCreate(ret.Trim(), UriKind.Absolute, out url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
                    {
                        CommonTool.Open(url.AbsoluteUri);
                        return;
                    }
                }
            }
        }
    }
}
