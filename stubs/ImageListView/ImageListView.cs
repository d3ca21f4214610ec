// Stands in for the ImageListView control: a thumbnail or details list whose pictures and values come from an adaptor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Manina.Windows.Forms.ImageListViewRenderers;

namespace Manina.Windows.Forms
{
    public enum ColumnType { Name }
    public enum View { Thumbnails, Details }
    public enum UseEmbeddedThumbnails { Auto, Always, Never }

    public class ImageListView : ScrollableControl
    {
        public class ImageListViewColumnHeader
        {
            /// <summary>
            /// This stub drops type and displayIndex, while the library's column header keeps them
            /// as its Type and DisplayIndex.
            /// </summary>
            public ImageListViewColumnHeader(ColumnType type, string text, int width, int displayIndex, bool visible)
            {
                Text = text;
                Width = width;
                Visible = visible;
            }
            public string Text { get; set; }
            public int Width { get; set; }
            public bool Visible { get; set; }
        }

        public abstract class ImageListViewItemAdaptor
        {
            public abstract Image GetThumbnail(object key, Size size, UseEmbeddedThumbnails useEmbeddedThumbnails, bool useExifOrientation, bool useWIC);
            public abstract string GetSourceImage(object key);
            public abstract Utility.Tuple<ColumnType, string, object>[] GetDetails(object key, bool useWIC);
            public abstract void Dispose();
        }

        public class HitInfo
        {
            public bool ItemHit;
            public int ItemIndex = -1;
        }

        public class ImageListViewItemCollection : Collection<ImageListViewItem>
        {
            private ImageListView owner;
            internal ImageListViewItemCollection(ImageListView owner)
            {
                this.owner = owner;
            }
            public void Add(object key, string text, ImageListViewItemAdaptor adaptor)
            {
                Add(new ImageListViewItem(owner, key, text, adaptor));
            }
            protected override void InsertItem(int index, ImageListViewItem item)
            {
                base.InsertItem(index, item);
                owner.Changed(false);
            }
            protected override void RemoveItem(int index)
            {
                bool selected = this[index].Selected;
                base.RemoveItem(index);
                owner.Changed(selected);
            }
            protected override void ClearItems()
            {
                bool selected = this.Any(i => i.Selected);
                base.ClearItems();
                owner.Changed(selected);
            }
        }

        public class ImageListViewSelectedItemCollection : IEnumerable<ImageListViewItem>
        {
            private ImageListView owner;
            internal ImageListViewSelectedItemCollection(ImageListView owner)
            {
                this.owner = owner;
            }
            private List<ImageListViewItem> Snapshot()
            {
                return owner.Items.Where(i => i.Selected).ToList();
            }
            public int Count { get { return Snapshot().Count; } }
            public ImageListViewItem this[int index] { get { return Snapshot()[index]; } }
            // Like the control's, enumeration walks the items themselves, so removing one during it fails.
            public IEnumerator<ImageListViewItem> GetEnumerator()
            {
                return owner.Items.Where(i => i.Selected).GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private View view = View.Thumbnails;
        private DefaultRenderer renderer = new DefaultRenderer();
        private int anchor = -1;
        private int pending = -1;

        public ImageListView()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            AutoScroll = true;
            BackColor = SystemColors.Window;
            Items = new ImageListViewItemCollection(this);
            SelectedItems = new ImageListViewSelectedItemCollection(this);
        }

        public event EventHandler SelectionChanged;
        public List<ImageListViewColumnHeader> Columns { get; } = new List<ImageListViewColumnHeader>();
        public ImageListViewItemCollection Items { get; }
        public ImageListViewSelectedItemCollection SelectedItems { get; }
        public bool AllowColumnClick { get; set; }
        public Font ColumnHeaderFont { get; set; }
        public Font GroupHeaderFont { get; set; }
        /// <summary>
        /// In this stub, the persistent cache settings are only stored and never read, while the
        /// library uses them for its on-disk thumbnail cache.
        /// </summary>
        public string PersistentCacheFile { get; set; }
        public long PersistentCacheSize { get; set; }
        public Size ThumbnailSize { get; set; } = new Size(96, 96);
        public View View
        {
            get { return view; }
            set
            {
                view = value;
                Changed(false);
            }
        }

        internal Font HeaderFont { get { return ColumnHeaderFont ?? Font; } }
        internal int RowHeight { get { return Math.Max(Font.Height, HeaderFont.Height) + 6; } }
        internal Size CellSize { get { return new Size(ThumbnailSize.Width + 12, ThumbnailSize.Height + Font.Height + 14); } }
        internal int ColumnCount { get { return Math.Max(1, (ClientSize.Width - SystemInformation.VerticalScrollBarWidth) / CellSize.Width); } }

        // Item bounds in content coordinates; the details rows start below the header row.
        internal Rectangle ItemBounds(int index)
        {
            if (view == View.Details)
            {
                return new Rectangle(0, (index + 1) * RowHeight, Columns.Where(c => c.Visible).Sum(c => c.Width), RowHeight);
            }
            Size cell = CellSize;
            return new Rectangle(index % ColumnCount * cell.Width, index / ColumnCount * cell.Height, cell.Width, cell.Height);
        }

        internal void Changed(bool selection)
        {
            Rectangle last = Items.Count > 0 || view == View.Details ? ItemBounds(Items.Count - 1) : Rectangle.Empty;
            AutoScrollMinSize = new Size(view == View.Details ? last.Right : 0, last.Bottom);
            Invalidate();
            if (selection)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void HitTest(Point pt, out HitInfo hitInfo)
        {
            hitInfo = new HitInfo();
            pt.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            for (int i = 0; i < Items.Count; i++)
            {
                if (ItemBounds(i).Contains(pt))
                {
                    hitInfo.ItemHit = true;
                    hitInfo.ItemIndex = i;
                }
            }
        }

        public int FindString(string s, int startIndex, bool onlyStart)
        {
            for (int i = startIndex; i < Items.Count; i++)
            {
                int at = Items[i].Text.IndexOf(s, StringComparison.CurrentCultureIgnoreCase);
                if (onlyStart ? at == 0 : at >= 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public void ClearSelection()
        {
            SetSelection(i => false);
        }

        public void SelectAll()
        {
            SetSelection(i => true);
        }

        private void SetSelection(Func<int, bool> selected)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].selected = selected(i);
            }
            Changed(true);
        }

        public void EnsureVisible(int itemIndex)
        {
            Rectangle r = ItemBounds(itemIndex);
            int top = -AutoScrollPosition.Y, height = VerticalScroll.LargeChange;
            if (r.Top < top || r.Bottom > top + height)
            {
                AutoScrollPosition = new Point(-AutoScrollPosition.X, r.Top < top ? r.Top - (view == View.Details ? RowHeight : 0) : r.Bottom - height);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Changed(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            renderer.Render(this, e.Graphics);
        }

        // A plain press on a selected item waits for the release, so a multiple selection can be dragged.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            HitInfo hit;
            HitTest(e.Location, out hit);
            int i = hit.ItemIndex;
            pending = -1;
            if (hit.ItemHit && Items[i].Selected && (e.Button == MouseButtons.Right || (ModifierKeys & (Keys.Control | Keys.Shift)) == 0))
            {
                pending = e.Button == MouseButtons.Left ? i : -1;
            }
            else if (hit.ItemHit && (ModifierKeys & Keys.Control) != 0)
            {
                Items[i].Selected = !Items[i].Selected;
                anchor = i;
            }
            else if (hit.ItemHit && (ModifierKeys & Keys.Shift) != 0 && anchor >= 0 && anchor < Items.Count)
            {
                int a = anchor;
                SetSelection(j => j >= Math.Min(a, i) && j <= Math.Max(a, i));
            }
            else
            {
                anchor = i;
                SetSelection(j => j == i);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (pending >= 0 && pending < Items.Count)
            {
                int i = anchor = pending;
                SetSelection(j => j == i);
            }
            pending = -1;
            base.OnMouseUp(e);
        }
    }

    public class ImageListViewItem
    {
        private ImageListView owner;
        private string text;
        private Dictionary<int, string> subItems = new Dictionary<int, string>();
        private ImageListView.ImageListViewItemAdaptor adaptor;
        private Image thumbnail;
        private Utility.Tuple<ColumnType, string, object>[] details;
        internal bool selected;

        internal ImageListViewItem(ImageListView owner, object key, string text, ImageListView.ImageListViewItemAdaptor adaptor)
        {
            this.owner = owner;
            this.text = text;
            this.adaptor = adaptor;
            VirtualItemKey = key;
        }

        public object VirtualItemKey { get; }
        public int Index { get { return owner.Items.IndexOf(this); } }
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                owner.Invalidate();
            }
        }
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    owner.Changed(true);
                }
            }
        }

        public void SetSubItemText(int index, string text)
        {
            subItems[index] = text;
            owner.Invalidate();
        }

        internal Image Thumbnail
        {
            // The stub asks the adaptor for the thumbnail synchronously, on the first paint that
            // needs it, and keeps it, with embedded-thumbnail, orientation and WIC arguments
            // fixed. The library instead loads thumbnails on a background cache thread and passes
            // the control's own settings for these arguments.
            get { return thumbnail ?? (thumbnail = adaptor.GetThumbnail(VirtualItemKey, owner.ThumbnailSize, UseEmbeddedThumbnails.Auto, true, false)); }
        }

        internal string GetSubItemText(int index)
        {
            string s;
            if (subItems.TryGetValue(index, out s))
            {
                return s;
            }
            details = details ?? adaptor.GetDetails(VirtualItemKey, false);
            return index < details.Length ? Convert.ToString(details[index].Item3) : "";
        }
    }
}

namespace Manina.Windows.Forms.Utility
{
    public class Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
        public T1 Item1 { get; }
        public T2 Item2 { get; }
        public T3 Item3 { get; }
    }
}
