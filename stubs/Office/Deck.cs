// Stands in for PowerPoint's file, clipboard and picture work: plain-text decks, clipboard formats and slide pictures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    static class Deck
    {
        internal const string SlidesFormat = "Deck Slides";

        internal static string Version => Environment.GetEnvironmentVariable("POWERPOINT_VERSION") ?? "12.0";

        internal static string ShapeFormat => double.Parse(Version, CultureInfo.InvariantCulture) > 11 ? "Art::GVML ClipFormat" : "Office Drawing Shape Format";

        // Reads "slide <design> [<colour>]" and "shape <MsoShapeType> <text>" lines; shape lines before
        // any slide line go to s. Other lines are ignored.
        internal static List<Slide> Read(Presentation p, string text, Slide s)
        {
            List<Slide> slides = new List<Slide>();
            foreach (string line in text.Split('\n'))
            {
                string[] w = line.Trim().Split(new[] { ' ' }, 3);
                if (w[0] == "slide")
                {
                    slides.Add(s = new Slide(p, w.Length > 1 ? w[1] : "Default"));
                    if (w.Length > 2)
                    {
                        s.FollowMasterBackground = MsoTriState.msoFalse;
                        s.Background.Fill.ForeColor.RGB = ColorTranslator.ToOle(ColorTranslator.FromHtml(w[2]));
                    }
                }
                else if (w[0] == "shape")
                {
                    s.Shapes.Add(new Shape { Type = (MsoShapeType)Enum.Parse(typeof(MsoShapeType), w[1], true), Text = w.Length > 2 ? w[2] : "" });
                }
            }
            return slides;
        }

        internal static void Copy(string format, IEnumerable<object> items, Bitmap picture)
        {
            DataObject data = new DataObject();
            data.SetData(format, new MemoryStream(Encoding.UTF8.GetBytes(string.Concat(items))));
            using (picture)
            {
                if (picture != null)
                {
                    MemoryStream png = new MemoryStream();
                    picture.Save(png, ImageFormat.Png);
                    data.SetData("PNG", png);
                }
            }
            Clipboard.SetDataObject(data);
        }

        // Mono hands back a MemoryStream, on any thread, also for streams put back after serialization.
        internal static string ClipText(string format)
        {
            MemoryStream ms = (MemoryStream)Clipboard.GetData(format);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        // Draws the visible shapes' texts one under the other; scale maps slide points to pixels.
        internal static Bitmap Draw(IEnumerable<Shape> shapes, Color back, int width, int height, float scaleX, float scaleY)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 24, GraphicsUnit.Pixel))
            {
                g.Clear(back);
                g.ScaleTransform(scaleX, scaleY);
                float y = 36;
                foreach (Shape s in shapes)
                {
                    if (s.Visible != MsoTriState.msoFalse)
                    {
                        g.DrawString(s.Text, font, Brushes.Black, 36, y);
                        y += 36;
                    }
                }
            }
            return bmp;
        }
    }
}
