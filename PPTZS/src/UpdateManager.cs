/*
 * Checks for an update on a BackgroundWorker. The worker loads an XML document from
 * ServerSelector.Instance.UpdateURL and reads its version, detail and download URL into an
 * UpdateInfo. The completion handler then either shows the FrmUpdate dialog or, for a manual
 * check, a message box. Automatic checks stay silent when there is nothing to offer.
 */
using System;

using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;

namespace PPTZS
{
    class UpdateManager
    {
        private BackgroundWorker _bwCheckUpdate;
        private FrmUpdate _frmUpdate;

        public void CheckUpdate(bool isAuto)
        {
            // Each call creates and starts a fresh worker; the field holds only the latest one.
            _bwCheckUpdate = new BackgroundWorker();
            _bwCheckUpdate.WorkerSupportsCancellation = true;
            _bwCheckUpdate.DoWork += new DoWorkEventHandler(bwCheckUpdate_DoWork);
            _bwCheckUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwCheckUpdate_RunWorkerCompleted);
            _bwCheckUpdate.RunWorkerAsync(isAuto);
        }

        void bwCheckUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateInfo info = e.Result as UpdateInfo;
            if (info != null)
            {
                // An empty AppUrl means the server listed no update; null means the check failed.
                if (string.IsNullOrEmpty(info.AppUrl))
                {
                    if (!info.isAuto)
                        MessageBox.Show(info.AppUrl == null ? PPTZSMain.Properties.Resources.connectFailed : PPTZSMain.Properties.Resources.notNeedUpdate, PPTZSMain.Properties.Resources.appName);
                    return;
                }
                _frmUpdate = new FrmUpdate(info);
                // ShowDialog blocks until the form closes, and only then is the worker reference
                // cleared.
                _frmUpdate.ShowDialog();
            }
            _bwCheckUpdate = null;
        }

        void bwCheckUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isAuto = (bool)e.Argument;
            UpdateInfo info = new UpdateInfo();
            info.isAuto = isAuto;

            // Any failure (network, bad XML, a missing node giving a null reference) clears AppUrl;
            // fields read so far keep their values and the result goes back as usual.
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(ServerSelector.Instance.UpdateURL);

                // These paths expect a root element named Update with Version, Detail and AppUrl
                // children.
                XmlNode version = doc.SelectSingleNode("Update/Version");
                info.Version = version.InnerText;
                XmlNode detail = doc.SelectSingleNode("Update/Detail");
                info.Detail = detail.InnerText;
                XmlNode appurl = doc.SelectSingleNode("Update/AppUrl");
                info.AppUrl = appurl.InnerText;
            }
            catch
            {
                info.AppUrl = null;
            }
            e.Result = info;
        }
    }
}
