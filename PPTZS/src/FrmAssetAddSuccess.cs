/*
 * A fixed dialog whose OK button, also pressed by Enter through AcceptButton, closes it after
 * storing the tick box's choice in AppConfig.
 */
using System;
using System.Windows.Forms;

namespace PPTZS
{
    /// <summary>
    /// Tells that the asset was added; ticking the box turns this message off.
    /// </summary>
    public class FrmAssetAddSuccess : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.CheckBox cbNotShow;
        private System.Windows.Forms.Button btnOK;

        public FrmAssetAddSuccess()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.cbNotShow = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(20, 24);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = global::PPTZSMain.Properties.Resources.addSuccess;
            // 
            // cbNotShow
            // 
            this.cbNotShow.AutoSize = true;
            this.cbNotShow.Location = new System.Drawing.Point(20, 72);
            this.cbNotShow.Name = "cbNotShow";
            this.cbNotShow.TabIndex = 1;
            this.cbNotShow.Text = global::PPTZSMain.Properties.Resources.notShowAgain;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(213, 68);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = global::PPTZSMain.Properties.Resources.ok;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // FrmAssetAddSuccess
            // 
            this.AcceptButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(300, 105);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.cbNotShow);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAssetAddSuccess";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = global::PPTZSMain.Properties.Resources.appName;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.cbNotShow.Checked)
            {
                // This writes the setting to settings.json at once, so later additions skip this
                // dialog.
                AppConfig.Instance.ShowAddSuccessMessage = false.ToString();
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
