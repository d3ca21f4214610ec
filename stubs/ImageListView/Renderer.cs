// Stands in for the ImageListView control's renderers: draws the thumbnail grid or the details table.
using System.Drawing;
using System.Windows.Forms;

namespace Manina.Windows.Forms.ImageListViewRenderers
{
    /// <summary>
    /// The library's renderer draws each part through its own overridable method; this one has only
    /// Render.
    /// </summary>
    public class DefaultRenderer
    {
        public virtual void Render(ImageListView view, Graphics g)
        {
            Rectangle clip = Rectangle.Round(g.ClipBounds);
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsTranslateTransform;
            int x = 0;
            if (view.View == View.Details)
            {
                foreach (ImageListView.ImageListViewColumnHeader c in view.Columns)
                {
                    if (c.Visible)
                    {
                        Rectangle r = new Rectangle(x, 0, c.Width, view.RowHeight);
                        g.FillRectangle(SystemBrushes.Control, r);
                        g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                        TextRenderer.DrawText(g, c.Text, view.HeaderFont, Rectangle.Inflate(r, -4, 0), SystemColors.ControlText, flags);
                        x += c.Width;
                    }
                }
            }
            for (int i = 0; i < view.Items.Count; i++)
            {
                ImageListViewItem item = view.Items[i];
                Rectangle r = view.ItemBounds(i);
                if (!r.IntersectsWith(clip))
                {
                    continue;
                }
                Color fore = item.Selected ? SystemColors.HighlightText : view.ForeColor;
                if (item.Selected)
                {
                    g.FillRectangle(SystemBrushes.Highlight, r);
                }
                if (view.View == View.Details)
                {
                    x = 0;
                    for (int j = 0; j < view.Columns.Count; j++)
                    {
                        if (view.Columns[j].Visible)
                        {
                            TextRenderer.DrawText(g, item.GetSubItemText(j), view.Font, new Rectangle(x + 4, r.Y, view.Columns[j].Width - 8, r.Height), fore, flags);
                            x += view.Columns[j].Width;
                        }
                    }
                    continue;
                }
                Image img = item.Thumbnail;
                if (img != null)
                {
                    g.DrawImage(img, r.X + (r.Width - img.Width) / 2, r.Y + 6 + (view.ThumbnailSize.Height - img.Height) / 2, img.Width, img.Height);
                }
                Rectangle t = new Rectangle(r.X + 2, r.Bottom - view.Font.Height - 6, r.Width - 4, view.Font.Height + 4);
                TextRenderer.DrawText(g, item.Text, view.Font, t, fore, flags | TextFormatFlags.HorizontalCenter);
            }
        }
    }
}
