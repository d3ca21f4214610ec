// Stands in for the Office core interop types: tri-state, shape and fill enums, ribbon interfaces and command bars.
using Microsoft.Office.Interop.PowerPoint;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2
    }

    public enum MsoShapeType
    {
        msoShapeTypeMixed = -2,
        msoAutoShape = 1,
        msoCallout = 2,
        msoChart = 3,
        msoFreeform = 5,
        msoGroup = 6,
        msoLine = 9,
        msoPicture = 13,
        msoPlaceholder = 14,
        msoTextEffect = 15,
        msoTextBox = 17,
        msoTable = 19,
        msoSmartArt = 24
    }

    public enum MsoControlType
    {
        msoControlButton = 1
    }

    public enum MsoFillType
    {
        msoFillSolid = 1,
        msoFillPatterned = 2,
        msoFillGradient = 3,
        msoFillTextured = 4,
        msoFillBackground = 5,
        msoFillPicture = 6
    }

    public enum MsoGradientColorType
    {
        msoGradientOneColor = 1,
        msoGradientTwoColors = 2,
        msoGradientPresetColors = 3
    }

    public enum MsoTextureType
    {
        msoTexturePreset = 1,
        msoTextureUserDefined = 2
    }

    /// <summary>
    /// Only the mixed value is defined in this stub; the Office enum also names each gradient
    /// style.
    /// </summary>
    public enum MsoGradientStyle
    {
        msoGradientMixed = -2
    }

    public enum MsoPatternType
    {
        msoPatternMixed = -2
    }

    public enum MsoPresetGradientType
    {
        msoPresetGradientMixed = -2
    }

    public enum MsoPresetTexture
    {
        msoPresetTextureMixed = -2
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }

    public class CommandBars
    {
        ApplicationClass app;

        internal CommandBars(ApplicationClass app)
        {
            this.app = app;
        }

        // Only the built-in Copy (19) and Paste (22) buttons exist.
        public CommandBarControl FindControl(MsoControlType Type, int Id, object Tag, object Visible)
        {
            // Type, Tag and Visible are ignored here, whereas Office uses them to narrow the
            // search.
            return Id == 19 || Id == 22 ? new CommandBarControl(app, Id) : null;
        }
    }

    public class CommandBarControl
    {
        ApplicationClass app;
        int id;

        internal CommandBarControl(ApplicationClass app, int id)
        {
            this.app = app;
            this.id = id;
        }

        public void Execute()
        {
            Selection sel = app.selection;
            if (id == 19)
            {
                sel.Copy();
                return;
            }
            // Paste puts the clipboard's shapes on the selected slide, else on the first slide.
            Slide slide = sel != null && sel.SlideRange.list.Count > 0 ? sel.SlideRange.list[0] : app.ActivePresentation.Slides[1];
            Deck.Read(slide.pres, Deck.ClipText(Deck.ShapeFormat), slide);
        }
    }
}
