/*
 * Loads every assetType row into the group box, along with a parallel list of ids, and preselects
 * the asset's current group. On OK it copies the title, note and chosen group into asset.row.
 * Nothing here saves the row; the caller reads DialogResult and share after the dialog closes.
 * Cancel closes the dialog through its DialogResult without touching the row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PPTZS
{
    /// <summary>
    /// Edits an asset's title, note and group; OK writes them into asset.row.
    /// </summary>
    public class FrmModifyAsset : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.TextBox tbTitle;
        private System.Windows.Forms.Label lblGroup;
        private System.Windows.Forms.ComboBox cbGroup;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.TextBox tbNote;
        private System.Windows.Forms.CheckBox cbShare;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private Asset asset;
        /// <summary>The assetType ids, in the order of cbGroup's items.</summary>
        private List<int> typeIds = new List<int>();

        public FrmModifyAsset(Asset asset)
        {
            this.asset = asset;
            InitializeComponent();
            this.tbTitle.Text = asset.row.title;
            this.tbNote.Text = asset.row.note;
            // Ids and titles are added in the same order, so cbGroup's item i always names
            // typeIds[i].
            SQLiteHelper.Instance.ExecuteReader("select id,title from assetType", rs =>
            {
                while (rs.Read())
                {
                    typeIds.Add(rs.GetInt32(0));
                    cbGroup.Items.Add(rs.GetString(1));
                }
            });
            // IndexOf gives -1 when type_id matches no row, which leaves the box with nothing
            // selected.
            this.cbGroup.SelectedIndex = typeIds.IndexOf(asset.row.type_id);
        }

        /// <summary>Whether the asset is also to be uploaded, read after the dialog closes.</summary>
        public bool share
        {
            get { return this.cbShare.Checked; }
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.lblGroup = new System.Windows.Forms.Label();
            this.cbGroup = new System.Windows.Forms.ComboBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.tbNote = new System.Windows.Forms.TextBox();
            this.cbShare = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(12, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Text = global::PPTZSMain.Properties.Resources.assetTitle;
            // 
            // tbTitle
            // 
            this.tbTitle.Location = new System.Drawing.Point(80, 12);
            this.tbTitle.Name = "tbTitle";
            this.tbTitle.Size = new System.Drawing.Size(268, 21);
            this.tbTitle.TabIndex = 0;
            // 
            // lblGroup
            // 
            this.lblGroup.AutoSize = true;
            this.lblGroup.Location = new System.Drawing.Point(12, 45);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Text = global::PPTZSMain.Properties.Resources.assetGroup;
            // 
            // cbGroup
            // 
            this.cbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGroup.Location = new System.Drawing.Point(80, 42);
            this.cbGroup.Name = "cbGroup";
            this.cbGroup.Size = new System.Drawing.Size(268, 21);
            this.cbGroup.TabIndex = 1;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(12, 75);
            this.lblNote.Name = "lblNote";
            this.lblNote.Text = global::PPTZSMain.Properties.Resources.assetNote;
            // 
            // tbNote
            // 
            this.tbNote.Location = new System.Drawing.Point(80, 72);
            this.tbNote.Multiline = true;
            this.tbNote.Name = "tbNote";
            this.tbNote.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbNote.Size = new System.Drawing.Size(268, 100);
            this.tbNote.TabIndex = 2;
            // 
            // cbShare
            // 
            this.cbShare.AutoSize = true;
            this.cbShare.Location = new System.Drawing.Point(80, 182);
            this.cbShare.Name = "cbShare";
            this.cbShare.TabIndex = 3;
            this.cbShare.Text = global::PPTZSMain.Properties.Resources.shareAsset;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(192, 215);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = global::PPTZSMain.Properties.Resources.ok;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(273, 215);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = global::PPTZSMain.Properties.Resources.cancel;
            // 
            // FrmModifyAsset
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(360, 252);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.tbTitle);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.cbGroup);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.tbNote);
            this.Controls.Add(this.cbShare);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmModifyAsset";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = global::PPTZSMain.Properties.Resources.modifyAssetTitle;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            asset.row.title = this.tbTitle.Text;
            asset.row.note = this.tbNote.Text;
            // A group that has no assetType row leaves nothing selected; the asset then keeps it.
            if (this.cbGroup.SelectedIndex >= 0)
            {
                asset.row.type_id = typeIds[this.cbGroup.SelectedIndex];
            }
            // Setting DialogResult closes the modal dialog and reports OK to the caller.
            this.DialogResult = DialogResult.OK;
        }
    }
}
