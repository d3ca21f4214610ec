/*
 * Drives FrmAssetManager through its own controls. Each test makes fresh groups with random titles
 * and adds assets straight to the shared database, opens the form on a group, then finds the tree,
 * list and tool strips by name. Buttons are pressed with PerformClick, and protected event
 * handlers are called by reflection through Raise. Counts are checked per group, because other
 * tests share the database, and Dispose closes any opened form after each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Manina.Windows.Forms;
using PPTZSMain.Properties;
using Xunit;

namespace PPTZS.Tests
{
    public class ManagerTests : IDisposable
    {
        /// <summary>
        /// Set by Open; null when a test never opens the form.
        /// </summary>
        FrmAssetManager form;
        TreeView tree;
        ImageListView list;

        public ManagerTests()
        {
            TestEnv.Init();
        }

        public void Dispose()
        {
            form?.Close();
        }

        static Asset AddAsset(string title, int typeId)
        {
            // The title and a Guid go into the slide's text box, so no two assets share content
            // and each save stores a new asset; the result of save is ignored.
            TestEnv.OpenDeck("slide Ocean\nshape msoTextBox " + title + " " + Guid.NewGuid() + "\n").SelectSlides(1);
            Asset asset = Asset.fromPPT();
            asset.row.title = title;
            asset.row.type_id = typeId;
            asset.save();
            return asset;
        }

        /// <summary>
        /// Inserts a group with an 8-character random title and takes max(id) as its id.
        /// </summary>
        static int NewGroup()
        {
            SQLiteHelper.Instance.Insert("assetType", new Dictionary<string, string> { { "title", Guid.NewGuid().ToString("N").Substring(0, 8) } });
            return Count("select max(id) from assetType");
        }

        static int Count(string sql)
        {
            return Convert.ToInt32(SQLiteHelper.Instance.ExecuteScalar(sql));
        }

        /// <summary>
        /// Controls are looked up recursively by name; a missing name throws when [0] is read.
        /// </summary>
        void Open(int typeId)
        {
            form = new FrmAssetManager(typeId);
            form.Show();
            tree = (TreeView)form.Controls.Find("tvTypes", true)[0];
            list = (ImageListView)form.Controls.Find("lvAssets", true)[0];
        }

        /// <summary>
        /// Group nodes read "title(count)", for example "charts(2)", so the title plus "(" picks
        /// the node; null when none matches.
        /// </summary>
        TreeNode Node(int typeId)
        {
            return tree.Nodes[0].Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text.StartsWith(SQLiteHelper.Instance.ExecuteScalar("select title from assetType where id=" + typeId) + "("));
        }

        ToolStripItem Item(string strip, string name)
        {
            // "toolStrip1" is found on the form, "menuTypes" is the tree's context menu, and any
            // other name falls to the list's context menu.
            ToolStrip s = strip == "toolStrip1" ? (ToolStrip)form.Controls.Find(strip, true)[0] : strip == "menuTypes" ? tree.ContextMenuStrip : list.ContextMenuStrip;
            return s.Items[name];
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // Invokes the control's non-public OnXxx method as if the event had arrived; a
            // throwing handler surfaces as TargetInvocationException.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        [Fact]
        public void GroupsShowCountsAndListsAreSearchedJumpedAndSelected()
        {
            int a = NewGroup(), b = NewGroup();
            AddAsset("apple", a);
            AddAsset("banana", a);
            AddAsset("cherry", b);
            Open(a);
            // The root node counts every asset in the database, not only this test's assets.
            Assert.Equal(Resources.localAssets + "(" + Count("select count(*) from assets") + ")", tree.Nodes[0].Text);
            Assert.EndsWith("(2)", Node(a).Text);
            Assert.EndsWith("(1)", Node(b).Text);
            Assert.Equal(new[] { "apple", "banana" }, list.Items.Select(i => i.Text).OrderBy(t => t));

            // Typing 'b' must select "banana"; with one item selected Modify is on, and after
            // Ctrl+A selects both, Use is off while Export stays on.
            Raise(list, "OnKeyPress", new KeyPressEventArgs('b'));
            Assert.Equal("banana", list.SelectedItems[0].Text);
            Assert.True(Item("toolStrip1", "btnModify").Enabled);
            Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
            Assert.Equal(2, list.SelectedItems.Count);
            Assert.False(Item("toolStrip1", "btnUse").Enabled);
            Assert.True(Item("toolStrip1", "btnExport").Enabled);

            Item("toolStrip1", "btnDetailsView").PerformClick();
            Assert.Equal(Manina.Windows.Forms.View.Details, list.View);
            // With the root selected, the search must find "cherry" in the other group.
            tree.SelectedNode = tree.Nodes[0];
            Item("toolStrip1", "tbSearch").Text = "herr";
            Item("toolStrip1", "btnSearch").PerformClick();
            Assert.Equal("cherry", list.SelectedItems.Single().Text);

            form.ShowAD(true, 90);
            SplitContainer split = (SplitContainer)form.Controls.Find("splitContainer2", true)[0];
            Assert.False(split.Panel2Collapsed);
            // The ad panel must open with the splitter 5 pixels above the ad height, for example
            // 405 for a height of 500 and an ad height of 90.
            Assert.Equal(split.Height - 95, split.SplitterDistance);
        }

        [Fact]
        public void AssetsAreUsedModifiedAndDeletedFromTheList()
        {
            int a = NewGroup(), b = NewGroup();
            Asset used = AddAsset("used", a);
            AddAsset("deleted", a);
            AddAsset("deleted too", a);
            AddAsset("kept", a);
            var app = TestEnv.OpenDeck(TestEnv.UniqueDeck());
            Open(a);
            list.Items.First(i => i.Text == "used").Selected = true;
            Item("toolStrip1", "btnUse").PerformClick();
            Item("menuAssets", "AssetUsingMenuItem").PerformClick();
            ImageListView.HitInfo hit;
            list.HitTest(new Point(30, 30), out hit);
            list.ClearSelection();
            list.Items[hit.ItemIndex].Selected = true;
            string hitTitle = list.Items[hit.ItemIndex].Text;
            Raise(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 30, 30, 0));
            // The button, the context menu and the double-click each use a one-slide asset, so the
            // deck must reach 5 slides.
            Assert.Equal(5, app.ActivePresentation.Slides.Count);

            list.ClearSelection();
            list.Items.First(i => i.Text == "used").Selected = true;
            string group = (string)SQLiteHelper.Instance.ExecuteScalar("select title from assetType where id=" + b);
            // Choosing group b by its title in cbGroup moves the asset, so a must drop to 3 and b
            // rise to 1, and the list must show a's three assets.
            Ui.Run(() => Item("toolStrip1", "btnModify").PerformClick(), Ui.Fill("btnOK", "tbTitle", "moved", "tbNote", "n", "cbGroup", group));
            Assert.Equal(b, Asset.fromData(used.row.id).row.type_id);
            Assert.Equal("moved", Asset.fromData(used.row.id).row.title);
            Assert.EndsWith("(3)", Node(a).Text);
            Assert.EndsWith("(1)", Node(b).Text);
            Assert.Equal(3, list.Items.Count);

            list.Items.Where(i => i.Text.StartsWith("deleted")).ToList().ForEach(i => i.Selected = true);
            // Cancelling the confirmation must leave all three assets in group a.
            Ui.Run(() => Item("toolStrip1", "btnDelete").PerformClick(), Ui.Close(DialogResult.Cancel));
            Assert.Equal(3, Count("select count(*) from assets where type_id=" + a));
            var seen = Ui.Run(() => Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Delete)), Ui.Close(DialogResult.OK), Ui.Close(DialogResult.OK));
            // The confirmation text must carry the number of selected assets, 2.
            Assert.Equal(string.Format(Resources.deleteSure, 2), seen.Single());
            // Each list item's VirtualItemKey holds its Asset.
            Assert.Equal("kept", ((Asset)list.Items.Single().VirtualItemKey).row.title);
            Assert.EndsWith("(1)", Node(a).Text);
        }

        [Fact]
        public void GroupsAreCreatedRenamedFilledByDragAndDeleted()
        {
            int a = NewGroup();
            Asset dragged = AddAsset("dragged", a);
            AddAsset("dragged too", a);
            Open(a);
            TreeNode group = Node(a);
            tree.SelectedNode = group;
            // A single click on the already selected node must not start label editing.
            Raise(tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, group.Bounds.X + 3, group.Bounds.Y + 3, 0));
            Assert.False(group.IsEditing);
            Item("menuTypes", "newTypeMenu").PerformClick();
            int g = Count("select max(id) from assetType");
            TreeNode node = tree.Nodes[0].Nodes.Cast<TreeNode>().Last();
            // An empty label must keep the default newItem name; a real one must be saved to the
            // database.
            Raise(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, ""));
            Assert.Equal(Resources.newItem + "(0)", node.Text);
            Raise(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, "charts"));
            Assert.Equal("charts(0)", node.Text);
            Assert.Equal("charts", SQLiteHelper.Instance.ExecuteScalar("select title from assetType where id=" + g));

            list.SelectAll();
            Point target = tree.PointToScreen(new Point(node.Bounds.X + 5, node.Bounds.Y + 5));
            // Drops the selected items on the new node at screen coordinates, so both assets must
            // move there, giving "charts(2)" and a count of 0 for a.
            Raise(tree, "OnDragDrop", new DragEventArgs(new DataObject(list.SelectedItems), 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.Move));
            Assert.Equal(g, Asset.fromData(dragged.row.id).row.type_id);
            Assert.Equal("charts(2)", node.Text);
            Assert.EndsWith("(0)", Node(a).Text);

            int before = Count("select count(*) from assets where type_id=0");
            tree.SelectedNode = node;
            // Deleting a group must move its two assets to group 0, then remove both its row and
            // its node.
            var seen = Ui.Run(() => Item("menuTypes", "DeleteMenuItem").PerformClick(), Ui.Close(DialogResult.OK));
            Assert.Equal(string.Format(Resources.deleteGroupSure, "charts"), seen.Single());
            Assert.Equal(0, Asset.fromData(dragged.row.id).row.type_id);
            Assert.Equal(before + 2, Count("select count(*) from assets where type_id=0"));
            Assert.Equal(0, Count("select count(*) from assetType where id=" + g));
            Assert.DoesNotContain(node, tree.Nodes[0].Nodes.Cast<TreeNode>());
        }

        [Fact]
        public void ExportedAssetsAreImportedOnceIntoTheChosenGroup()
        {
            int a = NewGroup(), b = NewGroup();
            Asset one = AddAsset("one", a), two = AddAsset("two", a);
            Open(a);
            list.SelectAll();
            string file = Path.Combine(TestEnv.Dir, Path.GetRandomFileName() + ".sck");
            // Run returns the number exported; the originals are then deleted so that the import
            // has to restore their zips and thumbnails.
            Assert.Equal(2, new FrmExportImport(list, file).Run());
            one.delete();
            two.delete();

            var seen = Ui.Run(() => new FrmExportImport(file, b).ShowDialog(), Ui.Close(DialogResult.OK));
            Assert.Equal(string.Format(Resources.importedAssets, 2), seen.Single());
            Assert.Equal(new[] { "one", "two" }, ImportedTitles(b));
            Assert.True(File.Exists(one.ZipFile));
            Assert.True(File.Exists(one.RibbonThumb) && File.Exists(two.RibbonThumb));
            Connect connect = new Connect();
            foreach (string id in new[] { "galAssets", "galSlides" })
            {
                var gallery = new AddinTests.Control { Id = id };
                // Every gallery item, imported ones included, must yield an image.
                for (int i = connect.GetItemCount(gallery) - 1; i >= 0; i--)
                {
                    Assert.NotNull(connect.GetItemImage(gallery, i));
                }
            }
            // A second import of the same file must add nothing and return 0.
            Assert.Equal(0, new FrmExportImport(file, b).Run());
            Assert.Equal(2, ImportedTitles(b).Count);
        }

        static List<string> ImportedTitles(int typeId)
        {
            var titles = new List<string>();
            // The callback gets the reader and pulls all rows, already ordered by title.
            SQLiteHelper.Instance.ExecuteReader("select title from assets where type_id=" + typeId + " order by title", rs =>
            {
                while (rs.Read())
                {
                    titles.Add(rs.GetString(0));
                }
            });
            return titles;
        }

        [Fact]
        public void AnEmptyLibraryShowsHowToAddAssets()
        {
            // Empties the assets table, so the root must show 0 and the plMsg panel must be
            // visible.
            SQLiteHelper.Instance.ExecuteNonQuery("delete from assets");
            Open(-1);
            Assert.True(form.Controls.Find("plMsg", true)[0].Visible);
            Assert.Equal(Resources.localAssets + "(0)", tree.Nodes[0].Text);
        }
    }
}
