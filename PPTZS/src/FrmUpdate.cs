/*
 * Shows an UpdateInfo's version in a label and its details in a read-only text box. The update
 * button opens AppUrl and closes the form, while the later button or Escape closes it with Cancel.
 */
using System;
using System.Windows.Forms;

namespace PPTZS
{
    /// <summary>
    /// Shows a new version; the update button opens its download address.
    /// </summary>
    public class FrmUpdate : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.TextBox tbDetail;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Button btnCancel;

        private UpdateInfo info;

        public FrmUpdate(UpdateInfo info)
        {
            this.info = info;
            InitializeComponent();
            // The newVersion resource is a format string, and its first placeholder receives the
            // version.
            this.lblVersion.Text = string.Format(global::PPTZSMain.Properties.Resources.newVersion, info.Version);
            this.tbDetail.Text = info.Detail;
        }

        private void InitializeComponent()
        {
            this.lblVersion = new System.Windows.Forms.Label();
            this.tbDetail = new System.Windows.Forms.TextBox();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 12);
            this.lblVersion.Name = "lblVersion";
            // 
            // tbDetail
            // 
            this.tbDetail.Location = new System.Drawing.Point(12, 35);
            this.tbDetail.Multiline = true;
            this.tbDetail.Name = "tbDetail";
            this.tbDetail.ReadOnly = true;
            this.tbDetail.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbDetail.Size = new System.Drawing.Size(376, 150);
            this.tbDetail.TabStop = false;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(232, 197);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 25);
            this.btnUpdate.TabIndex = 0;
            this.btnUpdate.Text = global::PPTZSMain.Properties.Resources.updateNow;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 197);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = global::PPTZSMain.Properties.Resources.updateLater;
            // 
            // FrmUpdate
            // 
            this.AcceptButton = this.btnUpdate;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 234);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.tbDetail);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = global::PPTZSMain.Properties.Resources.updateTitle;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            CommonTool.Open(info.AppUrl);
            this.Close();
        }
    }
}
