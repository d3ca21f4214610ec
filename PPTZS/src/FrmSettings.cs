/*
 * Loads four AppConfig values into the dialog's controls when it is built, and writes them back
 * only when OK is clicked. After saving, ServerSelector rebuilds its addresses so a changed server
 * takes effect at once. Cancel and Escape close the dialog without touching AppConfig, and the
 * check-update button starts an update check while the dialog stays open.
 */
using System;
using System.Windows.Forms;

namespace PPTZS
{
    /// <summary>
    /// Edits the settings in AppConfig; OK saves them.
    /// </summary>
    public class FrmSettings : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblDownloadPath;
        private System.Windows.Forms.TextBox tbDownloadPath;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.TextBox tbServer;
        private System.Windows.Forms.CheckBox cbAutoUpdate;
        private System.Windows.Forms.CheckBox cbShowAddSuccess;
        private System.Windows.Forms.Button btnCheckUpdate;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public FrmSettings()
        {
            InitializeComponent();
            this.tbDownloadPath.Text = AppConfig.Instance.DownloadPath;
            this.tbServer.Text = AppConfig.Instance.DefaultServer;
            // AutoUpdate is stored as text, so the box is ticked only for the exact string "True";
            // an empty or unexpected value leaves it unticked.
            this.cbAutoUpdate.Checked = AppConfig.Instance.AutoUpdate == true.ToString();
            // This box uses the opposite test: it is unticked only for the exact string "False",
            // so an empty or unexpected value leaves it ticked.
            this.cbShowAddSuccess.Checked = AppConfig.Instance.ShowAddSuccessMessage != false.ToString();
        }

        private void InitializeComponent()
        {
            this.lblDownloadPath = new System.Windows.Forms.Label();
            this.tbDownloadPath = new System.Windows.Forms.TextBox();
            this.lblServer = new System.Windows.Forms.Label();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.cbAutoUpdate = new System.Windows.Forms.CheckBox();
            this.cbShowAddSuccess = new System.Windows.Forms.CheckBox();
            this.btnCheckUpdate = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDownloadPath
            // 
            this.lblDownloadPath.AutoSize = true;
            this.lblDownloadPath.Location = new System.Drawing.Point(12, 15);
            this.lblDownloadPath.Name = "lblDownloadPath";
            this.lblDownloadPath.Text = global::PPTZSMain.Properties.Resources.downloadPath;
            // 
            // tbDownloadPath
            // 
            this.tbDownloadPath.Location = new System.Drawing.Point(110, 12);
            this.tbDownloadPath.Name = "tbDownloadPath";
            this.tbDownloadPath.Size = new System.Drawing.Size(300, 21);
            this.tbDownloadPath.TabIndex = 0;
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(12, 45);
            this.lblServer.Name = "lblServer";
            this.lblServer.Text = global::PPTZSMain.Properties.Resources.server;
            // 
            // tbServer
            // 
            this.tbServer.Location = new System.Drawing.Point(110, 42);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(300, 21);
            this.tbServer.TabIndex = 1;
            // 
            // cbAutoUpdate
            // 
            this.cbAutoUpdate.AutoSize = true;
            this.cbAutoUpdate.Location = new System.Drawing.Point(110, 75);
            this.cbAutoUpdate.Name = "cbAutoUpdate";
            this.cbAutoUpdate.TabIndex = 2;
            this.cbAutoUpdate.Text = global::PPTZSMain.Properties.Resources.autoUpdate;
            // 
            // cbShowAddSuccess
            // 
            this.cbShowAddSuccess.AutoSize = true;
            this.cbShowAddSuccess.Location = new System.Drawing.Point(110, 100);
            this.cbShowAddSuccess.Name = "cbShowAddSuccess";
            this.cbShowAddSuccess.TabIndex = 3;
            this.cbShowAddSuccess.Text = global::PPTZSMain.Properties.Resources.showAddSuccess;
            // 
            // btnCheckUpdate
            // 
            this.btnCheckUpdate.Location = new System.Drawing.Point(12, 140);
            this.btnCheckUpdate.Name = "btnCheckUpdate";
            this.btnCheckUpdate.Size = new System.Drawing.Size(90, 25);
            this.btnCheckUpdate.TabIndex = 4;
            this.btnCheckUpdate.Text = global::PPTZSMain.Properties.Resources.checkUpdate;
            this.btnCheckUpdate.Click += new System.EventHandler(this.btnCheckUpdate_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(254, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = global::PPTZSMain.Properties.Resources.ok;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(335, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = global::PPTZSMain.Properties.Resources.cancel;
            // 
            // FrmSettings
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(422, 177);
            this.Controls.Add(this.lblDownloadPath);
            this.Controls.Add(this.tbDownloadPath);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.tbServer);
            this.Controls.Add(this.cbAutoUpdate);
            this.Controls.Add(this.cbShowAddSuccess);
            this.Controls.Add(this.btnCheckUpdate);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = global::PPTZSMain.Properties.Resources.settings;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnCheckUpdate_Click(object sender, EventArgs e)
        {
            new UpdateManager().CheckUpdate(false);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            AppConfig.Instance.DownloadPath = this.tbDownloadPath.Text;
            AppConfig.Instance.DefaultServer = this.tbServer.Text;
            AppConfig.Instance.AutoUpdate = this.cbAutoUpdate.Checked.ToString();
            AppConfig.Instance.ShowAddSuccessMessage = this.cbShowAddSuccess.Checked.ToString();
            // This call must follow the writes above, because it reads DefaultServer from
            // AppConfig when it rebuilds the addresses.
            ServerSelector.Instance.reconnectServer();
            this.DialogResult = DialogResult.OK;
        }
    }
}
