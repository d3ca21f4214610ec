/*
 * Shows a window for browsing locally stored assets by group: a tree of groups on the left and a
 * Manina ImageListView of assets on the right, both read from the assetType and assets tables
 * through SQLiteHelper. On Load, refreshShow rebuilds the tree and the per-group count dictionary,
 * jumpNode picks a node, and the tree's AfterSelect handler reloads the asset list for that node.
 * Moving, modifying and deleting assets, and changing groups, write to the database or the Asset
 * object and then adjust typesCountDic directly instead of counting again, before
 * refreshAssetTypeTitle redraws the node titles. Toolbar buttons and the asset context menu share
 * handlers, and which of them are enabled follows the selection count. A web panel under the main
 * area stays collapsed until its page asks to be shown.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Manina.Windows.Forms;
using Manina.Windows.Forms.ImageListViewRenderers;
using System.Drawing.Imaging;
using System.Data.SQLite;
using PPTZS;
using Manina.Windows.Forms.Utility;
using PPTZSMain;
using PPTZSMain.Properties;

namespace PPTZS
{
    /// <summary>
    /// FrmAssetManager Class.<br />
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FrmAssetManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Data kept in each tree node's Tag. The group id and the bare title are stored here
        /// because node.Text carries a "(count)" suffix and cannot be read back as the title.
        /// </summary>
        private class NodeTag
        {
            public NodeTag(int id, string title){
                type_id = id;
                this.title = title;
            }
            /// <summary>
            /// -1 marks the root node that lists every local asset; zero or above is an id from the
            /// assetType table.
            /// </summary>
            public int type_id { get; set; }
            /// <summary>
            /// Title without the count suffix. setNodeTextWithCount builds the display text from
            /// it, and RenameMenuItem_Click writes it back into the node before editing starts.
            /// </summary>
            public string title { get; set; }
            public string url { get; set; }
        }
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView tvTypes;
        private System.Windows.Forms.Panel pLocal;
        private System.Windows.Forms.ContextMenuStrip menuTypes;
        private System.Windows.Forms.ToolStripMenuItem newTypeMenu;
        private System.Windows.Forms.ToolStripMenuItem DeleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RenameMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.WebBrowser wbAd;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip menuAssets;
        private System.Windows.Forms.ToolStripMenuItem AssetUsingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AssetModifyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AssetDeleteMenuItem;
        /// <summary>
        /// Panel that refreshAssetTypeTitle shows only when the total asset count across all groups
        /// is zero.
        /// </summary>
        private System.Windows.Forms.Panel plMsg;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.ToolTip tp;
        /// <summary>
        /// Its items are virtual: each key is an Asset object, and thumbnails and column values
        /// come from CustomAdaptor.
        /// </summary>
        private Manina.Windows.Forms.ImageListView lvAssets;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnUse;
        private System.Windows.Forms.ToolStripButton btnModify;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton BtnThumbnailsView;
        private System.Windows.Forms.ToolStripButton btnDetailsView;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnImport;
        private System.Windows.Forms.ToolStripButton btnExport;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripTextBox tbSearch;
        private System.Windows.Forms.ToolStripButton btnSearch;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;

        /// <summary>
        /// Set by the constructor and cleared in FrmAssetManager_FormClosing, so it holds the open
        /// window and is null once that window closes.
        /// </summary>
        public static FrmAssetManager instance;
        /// <summary>
        /// Group the caller asked to open. -1 asks for no particular group; refreshShow and
        /// jumpNode use it to choose the selected node.
        /// </summary>
        private int type_id;
        /// <summary>
        /// Maps a group id to its number of assets. refreshShow fills it, the move, modify and
        /// delete handlers keep it in step by hand, and the sum of all its values is the root
        /// node's count.
        /// </summary>
        private Dictionary<int, int> typesCountDic = new Dictionary<int, int>();
        /// <summary>
        /// A single adaptor instance is passed to every Items.Add, so the list view asks it for the
        /// thumbnail and the details of each Asset key.
        /// </summary>
        private CustomAdaptor adaptor;
        /// <summary>
        /// Root of the group tree. Every group node is a direct child, and the root's tag id is -1.
        /// </summary>
        private TreeNode localRootNode;
        /// <summary>
        /// The default of -1 opens the window without preselecting a group.
        /// </summary>
        public FrmAssetManager(int type_id=-1)
        {
            instance = this;
            this.type_id = type_id;
            InitializeComponent();
            // These four columns, in this order, match the tuples returned by GetDetails and the
            // sub-item indices 0 and 1 that btnModify_Click sets.
            this.lvAssets.Columns.AddRange(new ImageListView.ImageListViewColumnHeader[] {
                new ImageListView.ImageListViewColumnHeader(ColumnType.Name, global::PPTZSMain.Properties.Resources.assetTitle, 200, 0, true),
                new ImageListView.ImageListViewColumnHeader(Manina.Windows.Forms.ColumnType.Name, global::PPTZSMain.Properties.Resources.assetNote, 300, 1, true),
                new ImageListView.ImageListViewColumnHeader(ColumnType.Name, global::PPTZSMain.Properties.Resources.slideCount, 100, 2, true),
                new ImageListView.ImageListViewColumnHeader(ColumnType.Name, global::PPTZSMain.Properties.Resources.addTime, 200, 3, true)});
            // Created here, after the controls exist and before Load runs refreshShow, which is
            // the first code to add items that use it.
            this.adaptor = new CustomAdaptor();
            
            // The web panel starts hidden and only ShowAD can open it.
            this.splitContainer2.Panel2Collapsed = true;
            this.wbAd.Navigate(ServerSelector.Instance.AdUrl);
            // The ad page reaches ShowAD through window.external, and nothing else of the form.
            // The panel stays collapsed until the page calls it.
            this.wbAd.ObjectForScripting = new AdScript(this);
            
        }
        /// <summary>What the ad page may call: ShowAD alone.</summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public class AdScript
        {
            private readonly FrmAssetManager form;
            public AdScript(FrmAssetManager form) { this.form = form; }
            public void ShowAD(Boolean isTrue, int height) { form.ShowAD(isTrue, height); }
        }
        /// <summary>
        /// Positions the splitter so that the web panel gets the requested height. For example, a
        /// container height of 600 and a height of 90 give a SplitterDistance of 505, leaving 90
        /// pixels plus a 5-pixel gap. The distance is set even when isTrue is false and the panel
        /// is collapsed.
        /// </summary>
        public void ShowAD(Boolean isTrue, int height){
            this.splitContainer2.Panel2Collapsed = !isTrue;
            this.splitContainer2.SplitterDistance = this.splitContainer2.Size.Height - height - 5;
        }
        /// <summary>
        /// Designer layout and event wiring. The three asset context menu items reuse the Click
        /// handlers of the Use, Modify and Delete buttons. The tree starts with LabelEdit off, so
        /// node labels can only be edited through the rename and new-group handlers, which switch
        /// it on for a single edit.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmAssetManager));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvTypes = new System.Windows.Forms.TreeView();
            this.menuTypes = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.newTypeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RenameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pLocal = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnUse = new System.Windows.Forms.ToolStripButton();
            this.btnModify = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExport = new System.Windows.Forms.ToolStripButton();
            this.btnImport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSearch = new System.Windows.Forms.ToolStripButton();
            this.tbSearch = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDetailsView = new System.Windows.Forms.ToolStripButton();
            this.BtnThumbnailsView = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.plMsg = new System.Windows.Forms.Panel();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lvAssets = new Manina.Windows.Forms.ImageListView();
            this.menuAssets = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.AssetUsingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AssetModifyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AssetDeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.wbAd = new System.Windows.Forms.WebBrowser();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tp = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.menuTypes.SuspendLayout();
            this.pLocal.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.plMsg.SuspendLayout();
            this.menuAssets.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.tvTypes);
            this.tp.SetToolTip(this.splitContainer1.Panel1, resources.GetString("splitContainer1.Panel1.ToolTip"));
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.pLocal);
            this.tp.SetToolTip(this.splitContainer1.Panel2, resources.GetString("splitContainer1.Panel2.ToolTip"));
            this.tp.SetToolTip(this.splitContainer1, resources.GetString("splitContainer1.ToolTip"));
            // 
            // tvTypes
            // 
            resources.ApplyResources(this.tvTypes, "tvTypes");
            this.tvTypes.AllowDrop = true;
            this.tvTypes.ContextMenuStrip = this.menuTypes;
            this.tvTypes.FullRowSelect = true;
            this.tvTypes.HideSelection = false;
            this.tvTypes.ItemHeight = 20;
            this.tvTypes.LabelEdit = false;
            this.tvTypes.Name = "tvTypes";
            this.tvTypes.ShowNodeToolTips = true;
            this.tp.SetToolTip(this.tvTypes, resources.GetString("tvTypes.ToolTip"));
            this.tvTypes.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvTypes_AfterLabelEdit);
            this.tvTypes.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.tvTypes.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvTypes_DragDrop);
            this.tvTypes.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvTypes_DragEnter);
            this.tvTypes.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvTypes_MouseDown);
            // 
            // menuTypes
            // 
            resources.ApplyResources(this.menuTypes, "menuTypes");
            this.menuTypes.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newTypeMenu,
            this.DeleteMenuItem,
            this.RenameMenuItem});
            this.menuTypes.Name = "menuTypes";
            this.tp.SetToolTip(this.menuTypes, resources.GetString("menuTypes.ToolTip"));
            // 
            // newTypeMenu
            // 
            resources.ApplyResources(this.newTypeMenu, "newTypeMenu");
            this.newTypeMenu.Name = "newTypeMenu";
            this.newTypeMenu.Click += new System.EventHandler(this.newTypeMenu_Click);
            // 
            // DeleteMenuItem
            // 
            resources.ApplyResources(this.DeleteMenuItem, "DeleteMenuItem");
            this.DeleteMenuItem.Name = "DeleteMenuItem";
            this.DeleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItem_Click);
            // 
            // RenameMenuItem
            // 
            resources.ApplyResources(this.RenameMenuItem, "RenameMenuItem");
            this.RenameMenuItem.Name = "RenameMenuItem";
            this.RenameMenuItem.Click += new System.EventHandler(this.RenameMenuItem_Click);
            // 
            // pLocal
            // 
            resources.ApplyResources(this.pLocal, "pLocal");
            this.pLocal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.pLocal.Controls.Add(this.toolStrip1);
            this.pLocal.Controls.Add(this.plMsg);
            this.pLocal.Controls.Add(this.lvAssets);
            this.pLocal.Name = "pLocal";
            this.tp.SetToolTip(this.pLocal, resources.GetString("pLocal.ToolTip"));
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnUse,
            this.btnModify,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnExport,
            this.btnImport,
            this.toolStripSeparator2,
            this.btnSearch,
            this.tbSearch,
            this.toolStripLabel2,
            this.toolStripSeparator3,
            this.btnDetailsView,
            this.BtnThumbnailsView,
            this.toolStripLabel1});
            this.toolStrip1.Name = "toolStrip1";
            this.tp.SetToolTip(this.toolStrip1, resources.GetString("toolStrip1.ToolTip"));
            // 
            // btnUse
            // 
            resources.ApplyResources(this.btnUse, "btnUse");
            this.btnUse.Name = "btnUse";
            this.btnUse.Click += new System.EventHandler(this.btnUse_Click);
            // 
            // btnModify
            // 
            resources.ApplyResources(this.btnModify, "btnModify");
            this.btnModify.Name = "btnModify";
            this.btnModify.Click += new System.EventHandler(this.btnModify_Click);
            // 
            // btnDelete
            // 
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // btnExport
            // 
            resources.ApplyResources(this.btnExport, "btnExport");
            this.btnExport.Name = "btnExport";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnImport
            // 
            resources.ApplyResources(this.btnImport, "btnImport");
            this.btnImport.Name = "btnImport";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // btnSearch
            // 
            resources.ApplyResources(this.btnSearch, "btnSearch");
            this.btnSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // tbSearch
            // 
            resources.ApplyResources(this.tbSearch, "tbSearch");
            this.tbSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
            // 
            // toolStripLabel2
            // 
            resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
            this.toolStripLabel2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel2.Name = "toolStripLabel2";
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // btnDetailsView
            // 
            resources.ApplyResources(this.btnDetailsView, "btnDetailsView");
            this.btnDetailsView.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnDetailsView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDetailsView.Name = "btnDetailsView";
            this.btnDetailsView.Click += new System.EventHandler(this.btnDetailsView_Click);
            // 
            // BtnThumbnailsView
            // 
            resources.ApplyResources(this.BtnThumbnailsView, "BtnThumbnailsView");
            this.BtnThumbnailsView.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.BtnThumbnailsView.Checked = true;
            this.BtnThumbnailsView.CheckState = System.Windows.Forms.CheckState.Checked;
            this.BtnThumbnailsView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.BtnThumbnailsView.Name = "BtnThumbnailsView";
            this.BtnThumbnailsView.Click += new System.EventHandler(this.BtnThumbnailsView_Click);
            // 
            // toolStripLabel1
            // 
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            // 
            // plMsg
            // 
            resources.ApplyResources(this.plMsg, "plMsg");
            this.plMsg.BackColor = System.Drawing.SystemColors.Menu;
            this.plMsg.Controls.Add(this.textBox2);
            this.plMsg.Controls.Add(this.textBox1);
            this.plMsg.Controls.Add(this.label1);
            this.plMsg.Name = "plMsg";
            this.tp.SetToolTip(this.plMsg, resources.GetString("plMsg.ToolTip"));
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.tp.SetToolTip(this.textBox2, resources.GetString("textBox2.ToolTip"));
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.tp.SetToolTip(this.textBox1, resources.GetString("textBox1.ToolTip"));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label1.Name = "label1";
            this.tp.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // lvAssets
            // 
            resources.ApplyResources(this.lvAssets, "lvAssets");
            this.lvAssets.AllowColumnClick = false;
            this.lvAssets.ColumnHeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lvAssets.ContextMenuStrip = this.menuAssets;
            this.lvAssets.GroupHeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lvAssets.Name = "lvAssets";
            this.lvAssets.PersistentCacheFile = "";
            this.lvAssets.PersistentCacheSize = ((long)(100));
            this.lvAssets.ThumbnailSize = new System.Drawing.Size(150, 150);
            this.tp.SetToolTip(this.lvAssets, resources.GetString("lvAssets.ToolTip"));
            this.lvAssets.SelectionChanged += new System.EventHandler(this.lvAssets_ItemSelectionChanged);
            this.lvAssets.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvAssets_KeyDown);
            this.lvAssets.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lvAssets_KeyPress);
            this.lvAssets.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvAssets_MouseDoubleClick);
            this.lvAssets.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvAssets_MouseDown);
            this.lvAssets.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvAssets_MouseMove);
            this.lvAssets.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvAssets_MouseUp);
            // 
            // menuAssets
            // 
            resources.ApplyResources(this.menuAssets, "menuAssets");
            this.menuAssets.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AssetUsingMenuItem,
            this.AssetModifyMenuItem,
            this.AssetDeleteMenuItem});
            this.menuAssets.Name = "menuAssets";
            this.tp.SetToolTip(this.menuAssets, resources.GetString("menuAssets.ToolTip"));
            // 
            // AssetUsingMenuItem
            // 
            resources.ApplyResources(this.AssetUsingMenuItem, "AssetUsingMenuItem");
            this.AssetUsingMenuItem.Name = "AssetUsingMenuItem";
            this.AssetUsingMenuItem.Click += new System.EventHandler(this.btnUse_Click);
            // 
            // AssetModifyMenuItem
            // 
            resources.ApplyResources(this.AssetModifyMenuItem, "AssetModifyMenuItem");
            this.AssetModifyMenuItem.Name = "AssetModifyMenuItem";
            this.AssetModifyMenuItem.Click += new System.EventHandler(this.btnModify_Click);
            // 
            // AssetDeleteMenuItem
            // 
            resources.ApplyResources(this.AssetDeleteMenuItem, "AssetDeleteMenuItem");
            this.AssetDeleteMenuItem.Name = "AssetDeleteMenuItem";
            this.AssetDeleteMenuItem.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer1);
            this.tp.SetToolTip(this.splitContainer2.Panel1, resources.GetString("splitContainer2.Panel1.ToolTip"));
            // 
            // splitContainer2.Panel2
            // 
            resources.ApplyResources(this.splitContainer2.Panel2, "splitContainer2.Panel2");
            this.splitContainer2.Panel2.Controls.Add(this.wbAd);
            this.tp.SetToolTip(this.splitContainer2.Panel2, resources.GetString("splitContainer2.Panel2.ToolTip"));
            this.tp.SetToolTip(this.splitContainer2, resources.GetString("splitContainer2.ToolTip"));
            // 
            // wbAd
            // 
            resources.ApplyResources(this.wbAd, "wbAd");
            this.wbAd.Name = "wbAd";
            this.wbAd.ScriptErrorsSuppressed = true;
            this.wbAd.ScrollBarsEnabled = false;
            this.tp.SetToolTip(this.wbAd, resources.GetString("wbAd.ToolTip"));
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList1, "imageList1");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FrmAssetManager
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer2);
            this.Name = "FrmAssetManager";
            this.tp.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmAssetManager_FormClosing);
            this.Load += new System.EventHandler(this.FrmAssetManager_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.menuTypes.ResumeLayout(false);
            this.pLocal.ResumeLayout(false);
            this.pLocal.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.plMsg.ResumeLayout(false);
            this.plMsg.PerformLayout();
            this.menuAssets.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Dispose of form resources.
        /// </summary>
        /// <param name="disposing">true to dispose of managed and unmanaged resources; false to dispose of unmanaged resources only.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the context menus, the image list and the tooltip, so they are
            // disposed along with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Adaptor that lets ImageListView treat Asset objects as virtual items. Each method
        /// receives an Asset as its key.
        /// </summary>
        private class CustomAdaptor : ImageListView.ImageListViewItemAdaptor
        {
            /// <summary>
            /// Loads the asset's ribbon thumbnail file, or the configured placeholder file when
            /// that load throws, and scales it into a new Bitmap of the requested size. The source
            /// image is disposed in finally, so only the scaled copy stays alive. A key that is not
            /// an Asset gives null.
            /// </summary>
            public override Image GetThumbnail(object key, Size size,
                UseEmbeddedThumbnails useEmbeddedThumbnails, bool useExifOrientation, bool useWIC)
            {
                Asset asset = key as Asset;
                if (asset != null)
                {
                    Image img = null;
                    try
                    {
                        img = Image.FromFile(asset.RibbonThumb);
                    }
                    catch
                    {
                        // If the placeholder file also fails to load, the exception leaves this
                        // method.
                        img = Image.FromFile(AppConfig.Instance.AssetLossFile);
                    }
                    if (img == null) return null;
                    try
                    {
                        // The Bitmap(Image, Size) constructor stretches to exactly the given size,
                        // so a wide slide image is squeezed into the 150 by 150 thumbnail set in
                        // the designer.
                        return new Bitmap(img, size);
                    }
                    catch { return null; }
                    finally { img.Dispose(); }
                }
                else return null;
            }
            /// <summary>
            /// Gives the first slide's thumbnail path as the item's full-size source image.
            /// </summary>
            public override string GetSourceImage(object key)
            {
                Asset asset = key as Asset;
                return asset.FirstSlideThumb;
            }

            /// <summary>
            /// Returns one tuple per column, in the same order as the headers added in the
            /// constructor. The slide count is turned into a string, and the title, note and time
            /// are passed through as they are.
            /// </summary>
            public override Manina.Windows.Forms.Utility.Tuple<ColumnType, string, object>[] GetDetails(object key, bool useWIC)
            {
                AppConfig.Instance.InitLanguage();
                Asset asset = key as Asset;

                Manina.Windows.Forms.Utility.Tuple<ColumnType, string, object>[] tuples = new Manina.Windows.Forms.Utility.Tuple<ColumnType, string, object>[]{
             new Manina.Windows.Forms.Utility.Tuple<ColumnType,string, object>(ColumnType.Name, global::PPTZSMain.Properties.Resources.assetTitle,asset.row.title),
             new Manina.Windows.Forms.Utility.Tuple<ColumnType, string, object>(Manina.Windows.Forms.ColumnType.Name, global::PPTZSMain.Properties.Resources.assetNote, asset.row.note),
             new Manina.Windows.Forms.Utility.Tuple<ColumnType, string, object>(ColumnType.Name, global::PPTZSMain.Properties.Resources.slideCount, asset.row.slideCount.ToString()),
             new Manina.Windows.Forms.Utility.Tuple<ColumnType, string, object>(ColumnType.Name, global::PPTZSMain.Properties.Resources.addTime, asset.row.time)};
                return tuples;
            }

            /// <summary>
            /// Left empty: the adaptor keeps no resources between calls, because GetThumbnail
            /// disposes its source image each time.
            /// </summary>
            public override void Dispose()
            {
            }
        }
        /// <summary>
        /// Rebuilds the tree and the counts from the database. Groups are read first, so every
        /// group gets a count of 0, and the count query then overwrites the groups that have
        /// assets. Example: groups 1 and 2 with count rows (1,3) and (0,2) give {1:3, 2:0, 0:2},
        /// and the root shows 5. Titles are redrawn after both queries, and jumpNode then selects a
        /// node.
        /// </summary>
        public void refreshShow() {
            typesCountDic.Clear();
            this.tvTypes.Nodes.Clear();
            //根节点
            string title = global::PPTZSMain.Properties.Resources.localAssets;
            this.localRootNode = this.tvTypes.Nodes.Add(title);
            this.localRootNode.Tag = new NodeTag(-1, title);
            //加载分组
            string query = "select id,title from assetType";
            SQLiteHelper.Instance.ExecuteReader(query, (rsType) =>{
                while (rsType.Read())
                {
                    NodeTag tag = new NodeTag(rsType.GetInt32(0), rsType.GetString(1));
                    TreeNode node = localRootNode.Nodes.Add(tag.title);
                    node.Tag = tag;
                    typesCountDic.Add(tag.type_id, 0);
                    // Setting SelectedNode here raises AfterSelect, which loads that group's
                    // assets while the tree is still being built.
                    if (type_id >= 0 && tag.type_id == type_id)
                    {
                        this.tvTypes.SelectedNode = node;
                    }
                }
            });
            //查询分组数量
            query = "select type_id, count(*) as count from assets group by type_id";
            SQLiteHelper.Instance.ExecuteReader(query, (rs) =>{
                while (rs.Read())
                {
                    try
                    {
                        // The dictionary indexer adds any key it does not hold, so a type_id that
                        // has assets but no assetType row also gets an entry, and that entry
                        // counts toward the root total.
                        typesCountDic[rs.GetInt32(0)] = rs.GetInt32(1);
                    }
                    catch {
                        typesCountDic.Add(rs.GetInt32(0), rs.GetInt32(1));
                    }
                }
            });
            // Must run after both queries, because the node texts are built from the finished
            // counts.
            refreshAssetTypeTitle();
            jumpNode(type_id,true);
        }
        /// <summary>
        /// Selects the node for type_id. With -1, the root is selected if nothing is selected yet;
        /// if a node is already selected, its list is reloaded directly, and only when refresh is
        /// true. Any other id selects the matching child of the root. An id with no matching node
        /// changes nothing.
        /// </summary>
        public void jumpNode(int type_id,bool refresh=false)
        {
            if (type_id == -1)
            {
                if (this.tvTypes.SelectedNode == null)
                {
                    this.tvTypes.SelectedNode = localRootNode;
                }
                else if (refresh)
                {
                    refreshAssetListByTreeNode(this.tvTypes.SelectedNode);
                }
                return;
            }
            foreach (TreeNode node in localRootNode.Nodes)
            {
                NodeTag tag = (NodeTag)node.Tag;
                if (tag.type_id == type_id)
                {
                    this.tvTypes.SelectedNode = node;
                    return;
                }
            }
        }
        /// <summary>
        /// Clears the list and refills it from the database. The root (-1) lists all assets, a
        /// group lists only its own, and both are sorted newest first by time.
        /// </summary>
        private void refreshAssetListByTreeNode(TreeNode tn)
        {
            NodeTag tag = (NodeTag)tn.Tag;
            //清理
            lvAssets.Items.Clear();

            //查询
            string query = "select * from assets ";
            if (tag.type_id >= 0)
            {
                // The id comes from the node tag as an int and is formatted straight into the SQL
                // text.
                query += string.Format(" where type_id = {0}", tag.type_id);
            }
            query += " order by time desc";
            SQLiteHelper.Instance.ExecuteReader(query, rs =>
            {
                while (rs.Read())
                {
                    Asset asset = Asset.fromData(rs);
                    lvAssets.Items.Add(asset,asset.row.title,adaptor);
                }
            });
            // The list now has no selection, so the button handler is called to disable the item
            // actions. It reads only lvAssets, which is why null arguments are accepted.
            lvAssets_ItemSelectionChanged(null, null);
        }
        /// <summary>
        /// Expands the chosen node, then shows its assets. Any change of selection, whether by code
        /// or by mouse, goes through here.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            e.Node.ExpandAll();//加载tree expand
            refreshAssetListByTreeNode(e.Node);
        }
        

        /// <summary>
        /// Enables actions by selection size. With exactly one item everything is on. With several
        /// items only Delete and Export stay on, because Use and Modify act on the first item
        /// alone. With none, all are off.
        /// </summary>
        private void lvAssets_ItemSelectionChanged(object sender, EventArgs e)
        {
            int count = lvAssets.SelectedItems.Count;
            if (count == 1)
            {
                this.btnUse.Enabled = true;
                this.btnModify.Enabled = true;
                this.btnDelete.Enabled = true;
                this.btnExport.Enabled = true;
                this.AssetUsingMenuItem.Enabled = true;
                this.AssetModifyMenuItem.Enabled = true;
                this.AssetDeleteMenuItem.Enabled = true;
            }
            else if (count > 1)
            {
                this.btnUse.Enabled = false;
                this.btnModify.Enabled = false;
                this.btnDelete.Enabled = true;
                this.btnExport.Enabled = true;
                this.AssetUsingMenuItem.Enabled = false;
                this.AssetModifyMenuItem.Enabled = false;
                this.AssetDeleteMenuItem.Enabled = true;
            }
            else
            {
                this.btnUse.Enabled = false;
                this.btnModify.Enabled = false;
                this.btnDelete.Enabled = false;
                this.btnExport.Enabled = false;
                this.AssetUsingMenuItem.Enabled = false;
                this.AssetModifyMenuItem.Enabled = false;
                this.AssetDeleteMenuItem.Enabled = false;
            }
        }
        /// <summary>
        /// Accepts only the selected-item collection type that lvAssets_MouseMove passes to
        /// DoDragDrop. Any other data leaves the effect at None, so a drop is refused.
        /// </summary>
        private void tvTypes_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(this.lvAssets.SelectedItems.GetType()))
            {
                e.Effect = DragDropEffects.Move;
            }
        }
        //Asset Item Drag Drop
        private void tvTypes_DragDrop(object sender, DragEventArgs e)
        {
            // Reads the same collection type that DragEnter checked for.
            ImageListView.ImageListViewSelectedItemCollection items =
                (ImageListView.ImageListViewSelectedItemCollection)
                e.Data.GetData(this.lvAssets.SelectedItems.GetType());
            Point clientPoint = new Point(e.X, e.Y);
            // DragEventArgs gives screen coordinates, so they are converted before the node hit
            // test.
            clientPoint = this.tvTypes.PointToClient(clientPoint);
            TreeNode tn = this.tvTypes.GetNodeAt(clientPoint);
            if (tn != null)
            {
                NodeTag tag = (NodeTag)tn.Tag;
                int id = tag.type_id;
                if (id < 0)
                {//默认组不能拖拽
                    return;
                }
                Asset asset;
                int oldType;
                // ToList takes a copy, because removing items from the list view inside the loop
                // would change the selected collection being enumerated.
                foreach (ImageListViewItem item in items.ToList())
                {
                    asset = (Asset)item.VirtualItemKey;
                    oldType = asset.row.type_id;
                    // Assets already in the target group are skipped, with no database write and
                    // no count change.
                    if (oldType != id)
                    {
                        Dictionary<string, string> values = new Dictionary<string, string>();
                        values.Add("type_id", id.ToString());
                        SQLiteHelper.Instance.Update("assets", values, string.Format("id={0}", asset.row.id));//update
                        // When the root is selected, the list shows every group, so a moved asset
                        // stays visible there.
                        if (this.tvTypes.SelectedNode.Level != 0)
                        {//remove 不是默认组的话就把移除的几率remove掉
                            lvAssets.Items.Remove(item);
                        }
                        asset.row.type_id = id;
                        // Example: moving two assets from group 1 (count 3) to group 2 (count 0)
                        // leaves counts of 1 and 2, and the root total is unchanged.
                        typesCountDic[oldType] -= 1;//refresh count
                        typesCountDic[id] += 1;//refresh count
                    }
                }
                this.refreshAssetTypeTitle();
            }
        }
        /// <summary>
        /// Produces text such as "Reports(3)" from the stored bare title.
        /// </summary>
        private void setNodeTextWithCount(TreeNode node, int count)
        {
            NodeTag tag = (NodeTag)node.Tag;
            node.Text = tag.title + string.Format("({0})", count);
        }
        /// <summary>
        /// The root shows the sum of all dictionary values, including ids that have no node, and
        /// the empty-state panel shows only when that sum is 0. Each group node shows its own
        /// count, or 0 when it has no entry, as after a group is deleted.
        /// </summary>
        private void refreshAssetTypeTitle()
        {
            if (localRootNode != null)
            {
                int localCount = 0;
                foreach (KeyValuePair<int, int> kv in typesCountDic)
                {
                    localCount += kv.Value;
                }
                this.plMsg.Visible = localCount == 0;
                setNodeTextWithCount(localRootNode, localCount);
            }
            foreach (TreeNode tn in localRootNode.Nodes)
            {
                NodeTag tag = (NodeTag)tn.Tag;
                int value = 0;
                if (typesCountDic.ContainsKey(tag.type_id))
                {
                    value = typesCountDic[tag.type_id];
                }
                setNodeTextWithCount(tn, value);
            }
        }
        /// <summary>
        /// The first refreshShow happens here rather than in the constructor.
        /// </summary>
        private void FrmAssetManager_Load(object sender, EventArgs e)
        {
            refreshShow();
        }

        /// <summary>
        /// Asks for confirmation with the number of selected items, then deletes each asset,
        /// removes its list item and lowers its group count. Layout is suspended during the batch.
        /// An exception ends the loop at that item and is shown as a message; assets handled before
        /// it stay deleted.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                ImageListView.ImageListViewSelectedItemCollection items = this.lvAssets.SelectedItems;
                string formatStr = global::PPTZSMain.Properties.Resources.deleteSure;
                string text = string.Format(formatStr, items.Count);
                DialogResult dr = MessageBox.Show(text, global::PPTZSMain.Properties.Resources.deleteSureTitle, MessageBoxButtons.OKCancel);
                if (dr == DialogResult.OK)
                {
                    lvAssets.SuspendLayout();
                    Asset asset;
                    // A copy, because items are removed from the list while the loop runs.
                    foreach (ImageListViewItem item in items.ToList())
                    {
                        asset = (Asset)item.VirtualItemKey;
                        asset.delete();
                        lvAssets.Items.Remove(item);
                        typesCountDic[asset.row.type_id] -= 1;//refresh count
                    }
                    lvAssets.ResumeLayout();
                    this.refreshAssetTypeTitle();
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }
        
        /// <summary>
        /// Edits the first selected asset in a dialog and reads asset.row again afterwards to see
        /// what changed. After a successful save, a group change moves the count and, when a
        /// specific group is being viewed, removes the item. The title and note columns (0 and 1)
        /// are then updated in place. A failed save is thrown to the catch, so Upload runs only
        /// after a save succeeds and the user chose to share.
        /// </summary>
        private void btnModify_Click(object sender, EventArgs e)
        {
            try
            {
                ImageListViewItem lvi = this.lvAssets.SelectedItems[0];
                Asset asset = (Asset)lvi.VirtualItemKey;
                int oldTypeId = asset.row.type_id;
                FrmModifyAsset dlg = new FrmModifyAsset(asset);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (asset.save())
                    {
                        if (oldTypeId != asset.row.type_id)
                        {//type_id has changed
                            if (this.tvTypes.SelectedNode.Level != 0)
                            {//remove lvi from ListView when current tvnode is not defaultGroup
                                lvAssets.Items.Remove(lvi);
                            }
                            typesCountDic[oldTypeId] -= 1;//refresh count
                            typesCountDic[asset.row.type_id] += 1;//refresh count
                            this.refreshAssetTypeTitle();
                        }
                        // Item Text and sub-item 0 both show the title, so both are set.
                        lvi.Text = asset.row.title;
                        lvi.SetSubItemText(0, asset.row.title);
                        lvi.SetSubItemText(1, asset.row.note);
                    }
                    else
                    {
                        throw new Exception(global::PPTZSMain.Properties.Resources.saveDataFailed);
                    }
                    if (dlg.share)
                    {
                        asset.Upload();
                    }
                }
            }
            catch (Exception x) {
                MessageBox.Show(x.Message);
            }
        }
        /// <summary>
        /// On right-click, selects the node under the pointer so that the menu handlers act on it.
        /// Delete and Rename are enabled only for ids above 0, which keeps the root (-1) and group
        /// 0 fixed. Right-clicking empty space leaves the previous selection and item states as
        /// they were.
        /// </summary>
        private void tvTypes_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Point clientPoint = new Point(e.X, e.Y);
                TreeNode tn = this.tvTypes.GetNodeAt(clientPoint);
                if (tn != null)
                {
                    this.tvTypes.SelectedNode = tn;
                    NodeTag tag = (NodeTag)tn.Tag;
                    if (tag.type_id > 0)
                    {
                        this.DeleteMenuItem.Enabled = true;
                        this.RenameMenuItem.Enabled = true;
                    }
                    else
                    {
                        this.DeleteMenuItem.Enabled = false;
                        this.RenameMenuItem.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the count suffix by restoring the bare title, so the user edits only the name.
        /// LabelEdit is turned on for this single edit, and tvTypes_AfterLabelEdit turns it off
        /// again.
        /// </summary>
        private void RenameMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode tn = this.tvTypes.SelectedNode;
            if (tn != null && (!tn.IsEditing))
            {
                NodeTag tag = (NodeTag)tn.Tag;
                tn.Text = tag.title;
                this.tvTypes.LabelEdit = true;
                tn.BeginEdit();
            }
        }

        /// <summary>
        /// Saves a non-empty new label to assetType and updates the tag title only if the update
        /// succeeds. The edit is then always cancelled, and the text is rebuilt from the tag title
        /// plus its count. A failed save, an empty label, or a null label (the user made no change)
        /// therefore shows the old name again.
        /// </summary>
        private void tvTypes_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label != null && e.Label.Length > 0)
            {
                NodeTag tag = (NodeTag)e.Node.Tag;
                Dictionary<string, string> values = new Dictionary<string, string>();
                values["title"] = e.Label;
                if (SQLiteHelper.Instance.Update("assetType", values, "id=" + tag.type_id.ToString()))
                {
                    tag.title = e.Label;
                }
                else
                {
                    MessageBox.Show(global::PPTZSMain.Properties.Resources.renameGroupFailed);
                }
            }
            // Cancelling stops the TreeView from keeping the raw typed text, which lacks the count
            // suffix. refreshAssetTypeTitle sets the final text instead.
            e.CancelEdit = true;
            this.tvTypes.LabelEdit = false;
            e.Node.EndEdit(true);
            this.refreshAssetTypeTitle();
        }

        /// <summary>
        /// Inserts a group row with a default title, gives it a count of 0, and starts label
        /// editing so that tvTypes_AfterLabelEdit can store the user's name. If the user keeps or
        /// cancels the edit, the default title stays in the database.
        /// </summary>
        private void newTypeMenu_Click(object sender, EventArgs e)
        {
            string title = global::PPTZSMain.Properties.Resources.newItem;
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["title"] = title;
            if (SQLiteHelper.Instance.Insert("assetType", values))
            {//添加成功
                // The row with the highest id is taken to be the one just inserted, and its id
                // becomes the node's tag id.
                int id = System.Convert.ToInt32(SQLiteHelper.Instance.ExecuteScalar("select id from assetType order by id desc limit 1"));
                NodeTag tag = new NodeTag(id, title);
                TreeNode node = this.localRootNode.Nodes.Add(title);
                node.Tag = tag;
                typesCountDic.Add(id, 0);
                this.tvTypes.LabelEdit = true;
                node.BeginEdit();
            }
            else
            {
                MessageBox.Show(global::PPTZSMain.Properties.Resources.newGroupFailed);
            }
        }

        /// <summary>
        /// Deletes the group row, then removes its node. An empty group is removed directly and its
        /// zero entry stays in the dictionary. A group with assets first has those assets moved to
        /// group 0; its count is added to group 0's count and its entry is dropped. For example,
        /// group 3 with 4 assets and group 0 with 2 leave group 0 at 6. Any failed step shows the
        /// failure message.
        /// </summary>
        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode tn = this.tvTypes.SelectedNode;
            if (tn != null)
            {
                NodeTag tag = (NodeTag)tn.Tag;
                string formatStr = global::PPTZSMain.Properties.Resources.deleteGroupSure;
                string text = string.Format(formatStr, tag.title);
                DialogResult dr = MessageBox.Show(text, global::PPTZSMain.Properties.Resources.deleteSureTitle, MessageBoxButtons.OKCancel);
                if (dr == DialogResult.OK)
                {
                    bool success = false;
                    if (SQLiteHelper.Instance.Delete("assetType", "id=" + tag.type_id.ToString()))
                    {
                        //默认组的TypeId始终是0
                        Dictionary<string, string> values = new Dictionary<string, string>();
                        values["type_id"] = "0";
                        if (typesCountDic[tag.type_id] == 0)
                        {
                            tn.Remove();
                            success = true;
                        }
                        else if (SQLiteHelper.Instance.Update("assets", values, "type_id=" + tag.type_id.ToString()))
                        {
                            tn.Remove();
                            typesCountDic[0] += typesCountDic[tag.type_id];
                            typesCountDic.Remove(tag.type_id);
                            this.refreshAssetTypeTitle();
                            success = true;
                        }
                    }
                    if (!success)
                    {
                        MessageBox.Show(global::PPTZSMain.Properties.Resources.deleteGroupFailed);
                    }
                }
            }
        }

        //UseAsset
        private void btnUse_Click(object sender, EventArgs e)
        {
            // Uses only the first selected asset. The debug output line marks that an item was
            // found.
            if (this.lvAssets.SelectedItems.Count > 0)
            {
                ImageListViewItem item = this.lvAssets.SelectedItems[0];
                if (item != null)
                {
                    PPTDebug.Instance.output("item!=null");
                    Asset asset = (Asset)item.VirtualItemKey;
                    if (asset == null) { return; }
                    asset.use();
                }
            }
        }

        /// <summary>
        /// Uses the item under the pointer, found by hit test, whatever the current selection is. A
        /// double-click on empty space does nothing.
        /// </summary>
        private void lvAssets_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ImageListView.HitInfo info;
            this.lvAssets.HitTest(new Point(e.X, e.Y),out info);
            if (info.ItemHit)
            {
                ImageListViewItem item=this.lvAssets.Items[info.ItemIndex];
                Asset asset = (Asset)item.VirtualItemKey;
                if (asset == null) { return; }
                asset.use();
            }
        }

        private void FrmAssetManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clears the static handle so that callers stop reaching a closed window.
            instance = null;
        }

        //Export Assets
        private void btnExport_Click(object sender, EventArgs e)
        {
            // Asks for a .sck target file, then hands the list view and the path to
            // FrmExportImport, shown modally. If the file dialog is cancelled, nothing happens.
            string filePath = string.Empty;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = PPTZSMain.Properties.Resources.selectSaveAssetsFile;
            dlg.Filter = PPTZSMain.Properties.Resources.assetsFile + "(*.sck)|*.sck";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                filePath = dlg.FileName;
                FrmExportImport form = new FrmExportImport(this.lvAssets, filePath);
                form.ShowDialog();
            }
        }
        //Import from Assets
        private void btnImport_Click(object sender, EventArgs e)
        {
            string filePath = string.Empty;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = global::PPTZSMain.Properties.Resources.selectImportAssetsFile;
            dlg.Filter = PPTZSMain.Properties.Resources.assetsFile + "(*.sck)|*.sck";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Imported assets go to the selected group when its id is above 0. The root and
                // group 0 both map to 0.
                int type_id = 0;
                TreeNode tn = this.tvTypes.SelectedNode;
                if (tn != null)
                {
                    NodeTag tag = (NodeTag)tn.Tag;
                    if(tag.type_id > 0){
                        type_id = tag.type_id;
                    }
                }
                filePath = dlg.FileName;
                FrmExportImport form = new FrmExportImport(filePath,type_id);
                form.ShowDialog();
                // Runs after the import dialog closes, whatever its result, so the tree, counts
                // and list take in any assets it added.
                this.refreshShow();
            }
        }
        /// <summary>
        /// Drag-start threshold rectangle, centred on the point where an item was pressed.
        /// Rectangle.Empty means no drag is pending.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;
        private void lvAssets_MouseDown(object sender, MouseEventArgs e)
        {

            ImageListView.HitInfo info;
            this.lvAssets.HitTest(new Point(e.X, e.Y), out info);
            if (info.ItemHit)
            {
                Size dragSize = SystemInformation.DragSize;
                // Example: with a 4x4 DragSize and a press at (100,50), the box spans (98,48) to
                // (102,52). A drag begins once the pointer leaves it.
                dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2),
                                                               e.Y - (dragSize.Height / 2)), dragSize);
            }
            else dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// While the left button is held and the pointer has left the threshold box, starts a Move
        /// drag of the selected collection. tvTypes_DragEnter accepts exactly that type.
        /// </summary>
        private void lvAssets_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                if (dragBoxFromMouseDown != Rectangle.Empty &&
                    !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    if (this.lvAssets.SelectedItems.Count != 0)
                    {
                        this.lvAssets.DoDragDrop(this.lvAssets.SelectedItems, DragDropEffects.Move);
                    }
                }
            }
        }

        private void lvAssets_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the button cancels any pending drag, so a later move without a fresh press
            // on an item starts nothing.
            dragBoxFromMouseDown = Rectangle.Empty;
        }


        /// <summary>
        /// Switches to thumbnails and keeps the two view buttons exclusive.
        /// </summary>
        private void BtnThumbnailsView_Click(object sender, EventArgs e)
        {
            this.lvAssets.View = Manina.Windows.Forms.View.Thumbnails;
            this.BtnThumbnailsView.Checked = true;
            this.btnDetailsView.Checked = false;
        }

        /// <summary>
        /// Switches to the details columns built in the constructor and keeps the two view buttons
        /// exclusive.
        /// </summary>
        private void btnDetailsView_Click(object sender, EventArgs e)
        {
            this.lvAssets.View = Manina.Windows.Forms.View.Details;
            this.BtnThumbnailsView.Checked = false;
            this.btnDetailsView.Checked = true;
        }


        /// <summary>
        /// Each typed character jumps to the next item matching that character, with onlyStart
        /// true.
        /// </summary>
        private void lvAssets_KeyPress(object sender, KeyPressEventArgs e)
        {
            string str = e.KeyChar.ToString();
            findItemByString(str);
        }
        /// <summary>
        /// Searches from just after the first selected item. If nothing matches and the search did
        /// not start at 0, it tries once more from 0; a second miss leaves the selection unchanged.
        /// Example: with item 3 selected, the search starts at 4 and on a miss retries from 0.
        /// onlyStart is passed to FindString; typing passes true and the search box passes false.
        /// </summary>
        private void findItemByString(string s, bool onlyStart = true)
        {
            int startIndex = 0;
            if (this.lvAssets.SelectedItems.Count > 0)
            {
                startIndex = this.lvAssets.SelectedItems[0].Index + 1;
            }
            while (true)
            {
                int index = this.lvAssets.FindString(s, startIndex, onlyStart);
                if (index != -1)
                {
                    this.lvAssets.ClearSelection();
                    this.lvAssets.Items[index].Selected = true;
                    this.lvAssets.EnsureVisible(index);
                    break;
                }
                else
                {
                    if (startIndex > 0)
                    {
                        startIndex = 0;
                        continue;
                    }
                    break;
                }
            }
        }
        private void btnSearch_Click(object sender, EventArgs e)
        {
            string s = this.tbSearch.Text;
            // The button and the Return key in the search box run the same search.
            findItemByString(s, false);
        }
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                string s = this.tbSearch.Text;
                findItemByString(s, false);
            }
        }

        //Ctrl+A
        //Delete
        private void lvAssets_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A selects every item, and Delete goes through btnDelete_Click, which asks for
            // confirmation before removing anything.
            if (e.Control && e.KeyCode == Keys.A)
            {
                lvAssets.SelectAll();
            }
            if (e.KeyCode == Keys.Delete)
            {
                btnDelete_Click(null, null);
            }
        }
    }
}
