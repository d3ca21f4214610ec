// Stands in for the PowerPoint interop types: an in-memory PowerPoint whose presentations are plain-text decks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSelectionType
    {
        ppSelectionNone = 0,
        ppSelectionSlides = 1,
        ppSelectionShapes = 2,
        ppSelectionText = 3
    }

    public enum PpSlideLayout
    {
        ppLayoutTitle = 1,
        ppLayoutText = 2
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11
    }

    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);

    public interface _Application
    {
        Presentation ActivePresentation { get; }
        Presentations Presentations { get; }
        string Version { get; }
        MsoTriState Visible { get; set; }
        CommandBars CommandBars { get; }
        void Activate();
    }

    public interface Application : _Application
    {
        event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    public class ApplicationClass : Application
    {
        internal Selection selection;

        public ApplicationClass()
        {
            Presentations = new Presentations(this);
            CommandBars = new CommandBars(this);
        }

        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        public Presentation ActivePresentation { get; internal set; }
        public Presentations Presentations { get; }
        public CommandBars CommandBars { get; }
        public MsoTriState Visible { get; set; }
        /// <summary>
        /// Comes from the POWERPOINT_VERSION environment variable, or 12.0 when it is unset, rather
        /// than from an installed PowerPoint.
        /// </summary>
        public string Version => Deck.Version;

        public void Activate()
        {
            // Only marks the application visible; no window is brought to the front as
            // PowerPoint's Activate does.
            Visible = MsoTriState.msoTrue;
        }

        // The members below are the stand-in's own: the host playing PowerPoint's window calls them.
        public Presentation OpenDeck(string file)
        {
            Presentations.Open(file, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
            SelectSlides();
            return ActivePresentation;
        }

        public void SelectSlides(params int[] slideIndexes)
        {
            Select(slideIndexes.Length == 0 ? PpSelectionType.ppSelectionNone : PpSelectionType.ppSelectionSlides, slideIndexes, null);
        }

        public void SelectShapes(int slideIndex, bool text, params int[] shapeIndexes)
        {
            Select(text ? PpSelectionType.ppSelectionText : PpSelectionType.ppSelectionShapes, new[] { slideIndex }, shapeIndexes);
        }

        void Select(PpSelectionType type, int[] slideIndexes, int[] shapeIndexes)
        {
            Slides slides = ActivePresentation.Slides;
            selection = new Selection
            {
                Type = type,
                SlideRange = new SlideRange(slideIndexes.Select(i => slides[i])),
                ShapeRange = shapeIndexes == null ? null : new ShapeRange(shapeIndexes.Select(i => slides[slideIndexes[0]].Shapes[i - 1]))
            };
            WindowSelectionChange?.Invoke(selection);
        }
    }

    public class Presentations
    {
        ApplicationClass app;
        internal List<Presentation> list = new List<Presentation>();

        internal Presentations(ApplicationClass app)
        {
            this.app = app;
        }

        public int Count => list.Count;

        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            Presentation p = Add(WithWindow);
            // The file is read as a plain-text deck, not as a PowerPoint file, and Untitled is
            // ignored.
            p.Slides.list.AddRange(Deck.Read(p, File.ReadAllText(FileName), null));
            // Mono reports a file without write bits as ReadOnly, even to root.
            bool locked = (File.GetAttributes(FileName) & FileAttributes.ReadOnly) != 0;
            p.ReadOnly = ReadOnly == MsoTriState.msoTrue || locked ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            return p;
        }

        public Presentation Add(MsoTriState WithWindow)
        {
            Presentation p = new Presentation(app);
            list.Add(p);
            if (WithWindow == MsoTriState.msoTrue)
                app.ActivePresentation = p;
            return p;
        }
    }

    public interface _Presentation
    {
        Slides Slides { get; }
    }

    public class Presentation : _Presentation
    {
        ApplicationClass app;

        internal Presentation(ApplicationClass app)
        {
            this.app = app;
            Slides = new Slides(this);
        }

        public MsoTriState ReadOnly { get; internal set; }
        public Slides Slides { get; }
        public Designs Designs { get; } = new Designs();
        public PageSetup PageSetup { get; } = new PageSetup();

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            // Writes the plain-text deck whatever FileFormat asks for; EmbedTrueTypeFonts is
            // ignored.
            File.WriteAllText(FileName, string.Concat(Slides.list));
        }

        public void Close()
        {
            app.Presentations.list.Remove(this);
            if (app.ActivePresentation == this)
                app.ActivePresentation = null;
        }

        // Every slide takes the design and background of the template's first slide.
        public void ApplyTemplate(string FileName)
        {
            Slide t = Deck.Read(new Presentation(app), File.ReadAllText(FileName), null)[0];
            Designs.list.Clear();
            foreach (Slide s in Slides.list)
            {
                s.Design = t.Design;
                s.FollowMasterBackground = t.FollowMasterBackground;
                s.Background.Fill.ForeColor = t.Background.Fill.ForeColor;
            }
        }
    }

    public class PageSetup
    {
        /// <summary>
        /// Every presentation starts at 720 by 540 points here, whereas PowerPoint takes the size
        /// from the file.
        /// </summary>
        public float SlideWidth { get; set; } = 720;
        public float SlideHeight { get; set; } = 540;
    }

    public class Designs
    {
        internal List<Design> list = new List<Design>();

        public int Count => list.Count;
        public Design this[int index] => list[index - 1];

        public Design Clone(Design pOriginal, int Index)
        {
            Design d = new Design { Name = pOriginal.Name, owner = this };
            list.Insert(Index - 1, d);
            return d;
        }

        internal Design Find(string name)
        {
            return list.Find(d => d.Name == name) ?? Clone(new Design { Name = name }, list.Count + 1);
        }
    }

    public class Design
    {
        internal Designs owner;

        public string Name { get; internal set; }
        public int Index => owner.list.IndexOf(this) + 1;

        public void Delete()
        {
            owner.list.Remove(this);
        }
    }

    public class Slides : IEnumerable
    {
        Presentation pres;
        internal List<Slide> list = new List<Slide>();

        internal Slides(Presentation pres)
        {
            this.pres = pres;
        }

        public int Count => list.Count;
        public Slide this[int index] => list[index - 1];

        public Slide Add(int index, PpSlideLayout layout)
        {
            // The layout is ignored and no placeholders are added, unlike PowerPoint; the slide
            // gets the first design's name, or Default when there is none.
            Slide s = new Slide(pres, pres.Designs.Count > 0 ? pres.Designs[1].Name : "Default");
            list.Insert(index - 1, s);
            return s;
        }

        // Index -1 pastes after the last slide.
        public SlideRange Paste(int index)
        {
            List<Slide> pasted = Deck.Read(pres, Deck.ClipText(Deck.SlidesFormat), null);
            list.InsertRange(index < 0 ? list.Count : index - 1, pasted);
            return new SlideRange(pasted);
        }

        // Only the whole deck is asked for (Type.Missing).
        public SlideRange Range(object index)
        {
            return new SlideRange(list);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Slide
    {
        internal Presentation pres;
        Design design;

        internal Slide(Presentation pres, string design)
        {
            this.pres = pres;
            this.design = pres.Designs.Find(design);
        }

        // A design of another presentation is taken in by name.
        public Design Design
        {
            get { return design; }
            set { design = value.owner == pres.Designs ? value : pres.Designs.Find(value.Name); }
        }

        public ColorScheme ColorScheme { get; set; } = new ColorScheme();
        public Background Background { get; } = new Background();
        public MsoTriState FollowMasterBackground { get; set; } = MsoTriState.msoTrue;
        public MsoTriState DisplayMasterShapes { get; set; } = MsoTriState.msoTrue;
        public Shapes Shapes { get; } = new Shapes();
        public int SlideIndex => pres.Slides.list.IndexOf(this) + 1;

        Color BackColor => FollowMasterBackground == MsoTriState.msoFalse && Background.Fill.Visible != MsoTriState.msoFalse ? ColorTranslator.FromOle(Background.Fill.ForeColor.RGB) : Color.White;

        public void Copy()
        {
            Deck.Copy(Deck.SlidesFormat, new[] { this }, null);
        }

        // Width and height 0 mean the slide's own size.
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            float w = pres.PageSetup.SlideWidth, h = pres.PageSetup.SlideHeight;
            int pw = ScaleWidth > 0 ? ScaleWidth : (int)w, ph = ScaleHeight > 0 ? ScaleHeight : (int)h;
            // The picture shows only the shapes' texts on the background; filter names not
            // starting with jp are saved as PNG, while PowerPoint also exports formats such as GIF
            // and BMP.
            using (Bitmap bmp = Deck.Draw(Shapes, BackColor, pw, ph, pw / w, ph / h))
                bmp.Save(FileName, FilterName.ToLower().StartsWith("jp") ? ImageFormat.Jpeg : ImageFormat.Png);
        }

        public override string ToString()
        {
            string back = FollowMasterBackground == MsoTriState.msoFalse ? " " + ColorTranslator.ToHtml(BackColor) : "";
            return "slide " + design.Name + back + "\n" + string.Concat(Shapes);
        }
    }

    // Setting a property sets it on every slide; a range's background is its first slide's, as the
    // add-in pastes one slide at a time.
    public class SlideRange : IEnumerable
    {
        internal List<Slide> list;

        internal SlideRange(IEnumerable<Slide> slides)
        {
            list = slides.ToList();
        }

        public Design Design { set { list.ForEach(s => s.Design = value); } }
        public ColorScheme ColorScheme { set { list.ForEach(s => s.ColorScheme = value); } }
        public MsoTriState FollowMasterBackground { set { list.ForEach(s => s.FollowMasterBackground = value); } }
        public Background Background => list[0].Background;

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// Empty in this stub; PowerPoint's ColorScheme holds the scheme's colours.
    /// </summary>
    public class ColorScheme
    {
    }

    public class Background
    {
        public FillFormat Fill { get; } = new FillFormat();
    }

    public class ColorFormat
    {
        public int RGB { get; set; }
    }

    public class FillFormat
    {
        ColorFormat fore = new ColorFormat { RGB = 0xFFFFFF }, back = new ColorFormat();

        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get { return fore; } set { fore.RGB = value.RGB; } }
        public ColorFormat BackColor { get { return back; } set { back.RGB = value.RGB; } }
        public float Transparency { get; set; }
        public MsoFillType Type { get; private set; } = MsoFillType.msoFillSolid;
        public MsoPatternType Pattern { get; private set; }
        public MsoGradientColorType GradientColorType { get; private set; }
        public MsoGradientStyle GradientStyle { get; private set; }
        public int GradientVariant { get; private set; }
        public float GradientDegree { get; private set; }
        public MsoPresetGradientType PresetGradientType { get; private set; }
        public MsoTextureType TextureType { get; private set; }
        public MsoPresetTexture PresetTexture { get; private set; }

        public void Solid()
        {
            Type = MsoFillType.msoFillSolid;
        }

        public void Patterned(MsoPatternType Pattern)
        {
            Type = MsoFillType.msoFillPatterned;
            this.Pattern = Pattern;
        }

        public void OneColorGradient(MsoGradientStyle Style, int Variant, float Degree)
        {
            Gradient(MsoGradientColorType.msoGradientOneColor, Style, Variant);
            GradientDegree = Degree;
        }

        public void TwoColorGradient(MsoGradientStyle Style, int Variant)
        {
            Gradient(MsoGradientColorType.msoGradientTwoColors, Style, Variant);
        }

        public void PresetGradient(MsoGradientStyle Style, int Variant, MsoPresetGradientType PresetGradientType)
        {
            Gradient(MsoGradientColorType.msoGradientPresetColors, Style, Variant);
            this.PresetGradientType = PresetGradientType;
        }

        void Gradient(MsoGradientColorType colorType, MsoGradientStyle style, int variant)
        {
            Type = MsoFillType.msoFillGradient;
            GradientColorType = colorType;
            GradientStyle = style;
            GradientVariant = variant;
        }

        public void PresetTextured(MsoPresetTexture PresetTexture)
        {
            Type = MsoFillType.msoFillTextured;
            TextureType = MsoTextureType.msoTexturePreset;
            this.PresetTexture = PresetTexture;
        }

        public void UserPicture(string PictureFile)
        {
            // PictureFile is ignored and only the fill type changes, whereas PowerPoint loads the
            // picture as the fill.
            Type = MsoFillType.msoFillPicture;
        }
    }

    // Range always covers every shape of the slide (callers pass Type.Missing).
    public class Shapes : List<Shape>
    {
        public ShapeRange Range(object Index)
        {
            return new ShapeRange(this);
        }
    }

    public class Shape
    {
        public MsoShapeType Type { get; set; }
        public string Text { get; set; }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public override string ToString()
        {
            return "shape " + Type + " " + Text + "\n";
        }
    }

    public class ShapeRange
    {
        List<Shape> list;

        internal ShapeRange(IEnumerable<Shape> shapes)
        {
            list = shapes.ToList();
        }

        public MsoShapeType Type => list.Select(s => s.Type).Distinct().Count() == 1 ? list[0].Type : MsoShapeType.msoShapeTypeMixed;
        public MsoTriState Visible { set { list.ForEach(s => s.Visible = value); } }

        public void Copy()
        {
            Deck.Copy(Deck.ShapeFormat, list, Deck.Draw(list, Color.White, 360, 36 * list.Count + 252, 1, 1));
        }
    }

    public class Selection
    {
        public PpSelectionType Type { get; internal set; }
        public SlideRange SlideRange { get; internal set; }
        public ShapeRange ShapeRange { get; internal set; }

        public void Copy()
        {
            // A text selection copies its whole shapes here, whereas PowerPoint copies only the
            // selected text.
            if (Type == PpSelectionType.ppSelectionSlides)
                Deck.Copy(Deck.SlidesFormat, SlideRange.list, null);
            else
                ShapeRange.Copy();
        }
    }
}
