/*
 * Moves PowerPoint slides between the running application and a stored asset file, and renders PNG
 * previews for each slide. Slides travel one by one through the clipboard in
 * CopyWithSourceFormatting, which then rebuilds the destination slide's design, colour scheme and
 * background from the source. initAssetFromPPT builds a new asset from the current selection,
 * while use pastes an existing asset into the active presentation. Open and use both stop quietly,
 * with no message, when verify returns false or throws.
 */
namespace PPTZS
{
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using PPTZSMain.Properties;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class SlideAsset : Asset
    {
        /// <summary>
        /// Opens the asset for editing in a window, not read-only and keeping its own title.
        /// </summary>
        public void Open()
        {
            try
            {
                if (!this.verify())
                {
                    return;
                }
            }
            catch
            {
                return;
            }
            this.ppt.Presentations.Open(this.MainFile, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
        }

        /// <summary>
        /// Copies each source slide in turn and returns false as soon as a paste fails; slides
        /// pasted before the failure stay in destPPT.
        /// </summary>
        private bool CopyWithSourceFormatting(SlideRange srcSlides, Presentation destPPT)
        {
            foreach (Slide slide in srcSlides)
            {
                SlideRange range = null;
                try
                {
                    // Copy and Paste go through the system clipboard, so any other program reading
                    // or writing it between the two calls can make the paste fail.
                    slide.Copy();
                    range = destPPT.Slides.Paste(-1);
                }
                catch (Exception exception)
                {
                    // Tells the user to close screen word-capture dictionary tools before trying
                    // again.
                    MessageBox.Show("异常:" + exception.Message + "\r\n请您确定是否开启了有道词典、金山词霸等屏幕取词工具，请先暂时关闭该类软件后再继续使用PPT助手，避免该异常发生！");
                    return false;
                }
                range.Design = slide.Design;
                range.ColorScheme = slide.ColorScheme;
                // Only a slide with its own background has its fill visibility and colours copied;
                // the others keep following the destination master.
                if (slide.FollowMasterBackground == MsoTriState.msoFalse)
                {
                    range.FollowMasterBackground = slide.FollowMasterBackground;
                    range.Background.Fill.Visible = slide.Background.Fill.Visible;
                    range.Background.Fill.ForeColor = slide.Background.Fill.ForeColor;
                    range.Background.Fill.BackColor = slide.Background.Fill.BackColor;
                }
                // This switch runs for every slide and re-applies the pattern, gradient or preset
                // texture settings of the source fill; a user-defined texture is left as pasted.
                switch (slide.Background.Fill.Type)
                {
                    case MsoFillType.msoFillPatterned:
                        range.Background.Fill.Patterned(slide.Background.Fill.Pattern);
                        break;

                    case MsoFillType.msoFillGradient:
                        switch (slide.Background.Fill.GradientColorType)
                        {
                            case MsoGradientColorType.msoGradientTwoColors:
                                range.Background.Fill.TwoColorGradient(slide.Background.Fill.GradientStyle, slide.Background.Fill.GradientVariant);
                                break;

                            case MsoGradientColorType.msoGradientPresetColors:
                                range.Background.Fill.PresetGradient(slide.Background.Fill.GradientStyle, slide.Background.Fill.GradientVariant, slide.Background.Fill.PresetGradientType);
                                break;

                            case MsoGradientColorType.msoGradientOneColor:
                                range.Background.Fill.OneColorGradient(slide.Background.Fill.GradientStyle, slide.Background.Fill.GradientVariant, slide.Background.Fill.GradientDegree);
                                break;
                        }
                        break;

                    case MsoFillType.msoFillSolid:
                        // Transparency is reset before Solid so the pasted fill is fully opaque.
                        range.Background.Fill.Transparency = 0f;
                        range.Background.Fill.Solid();
                        break;

                    case MsoFillType.msoFillTextured:
                        switch (slide.Background.Fill.TextureType)
                        {
                            case MsoTextureType.msoTexturePreset:
                                range.Background.Fill.PresetTextured(slide.Background.Fill.PresetTexture);
                                break;

                            case MsoTextureType.msoTextureUserDefined:
                                break;
                        }
                        break;

                    case MsoFillType.msoFillPicture:
                        // Shapes and master shapes are hidden so the export captures only the
                        // background image, then restored before that image is applied.
                        if (slide.Shapes.Count > 0)
                        {
                            slide.Shapes.Range(Type.Missing).Visible = MsoTriState.msoFalse;
                        }
                        MsoTriState displayMasterShapes = slide.DisplayMasterShapes;
                        slide.DisplayMasterShapes = MsoTriState.msoFalse;
                        // The picture goes to a PNG with a GUID name under the Temp folder, so
                        // separate copies do not collide, and it is deleted once UserPicture has
                        // read it.
                        string tempPath = Environment.GetEnvironmentVariable("Temp");
                        string imagepath = Path.Combine(tempPath, Guid.NewGuid().ToString("D") + ".png");
                        slide.Export(imagepath, "PNG", 0, 0);
                        slide.DisplayMasterShapes = displayMasterShapes;
                        if (slide.Shapes.Count > 0)
                        {
                            slide.Shapes.Range(Type.Missing).Visible = MsoTriState.msoTrue;
                        }
                        range.Background.Fill.UserPicture(imagepath);
                        if (File.Exists(imagepath))
                        {
                            File.Delete(imagepath);
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a new folder with a GUID name under BaseDir, copies the selected slides into a
        /// new hidden presentation saved there under getMainFilename, then exports previews and
        /// packs the result.
        /// </summary>
        public override void initAssetFromPPT()
        {
            string folder = Path.Combine(BaseDir, Guid.NewGuid().ToString("D"));
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, getMainFilename());
            Presentation presentation = this.ppt.Presentations.Add(MsoTriState.msoFalse);
            this.CopyWithSourceFormatting(PPTGuider.Instance.Selection.SlideRange, presentation);
            // The deck is saved to fileName before previews are made, and that saved file is what
            // CalSha1AndCreateThumbAndZip receives.
            presentation.SaveAs(fileName, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
            int intThumbWidth = 600;
            // Height keeps the new deck's aspect ratio, for example 540/720 gives 450 at width 600.
            int intThumbHeight = (int)((intThumbWidth * presentation.PageSetup.SlideHeight) / presentation.PageSetup.SlideWidth);
            string format = "PNG";
            // Slide collections are 1-based. Each slide i yields i.PNG at 600 pixels wide and
            // ribbon{i}.PNG resized to 150 by 150, and adds one to row.slideCount, which is not
            // reset here.
            for (int i = 1; i <= presentation.Slides.Count; i++)
            {
                Slide slide = presentation.Slides[i];
                string imagepath = Path.Combine(folder, i + "." + format);
                slide.Export(imagepath, format, intThumbWidth, intThumbHeight);
                string path = Path.Combine(folder, "ribbon" + i.ToString() + ".PNG");
                CommonTool.ResizeImage(imagepath, path, 150, 150);
                this.row.slideCount++;
            }
            presentation.Close();
            this.CalSha1AndCreateThumbAndZip(fileName, null);
        }

        /// <summary>
        /// Opens the asset hidden and read-only, appends all its slides to the active presentation
        /// with their formatting, then closes it and brings PowerPoint to the front.
        /// </summary>
        public override void use()
        {
            try
            {
                if (!this.verify())
                {
                    return;
                }
            }
            catch
            {
                return;
            }
            Presentation presentation = this.ppt.Presentations.Open(this.MainFile, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            this.CopyWithSourceFormatting(presentation.Slides.Range(Type.Missing), this.ppt.ActivePresentation);
            presentation.Close();
            this.ppt.Activate();
        }

        /// <summary>
        /// Regenerates the preview images in UnpackDir from MainFile. Returns false when any
        /// slide's export leaves no file, and true otherwise, including for a deck with no slides.
        /// </summary>
        protected override bool RebuildThumbs()
        {
            // Version "11.0" is PowerPoint 2003; with row.pv above 11 the asset is refused with a
            // message saying it needs PowerPoint 2007 or later.
            if ((this.ppt.Version == "11.0") && (this.row.pv > 11))
            {
                throw new Exception("素材要求PPT2007或以上版本");
            }
            Presentation presentation = this.ppt.Presentations.Open(this.MainFile, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            int intThumbWidth = 600;
            // The cast truncates, so a 405 by 720 slide gives 600 * 405 / 720 = 337.5 and a height
            // of 337.
            int intThumbHeight = (int)((intThumbWidth * presentation.PageSetup.SlideHeight) / presentation.PageSetup.SlideWidth);
            for (int i = 1; i <= presentation.Slides.Count; i++)
            {
                Slide slide = presentation.Slides[i];
                string format = "PNG";
                string imagepath = Path.Combine(this.UnpackDir, i + "." + format);
                slide.Export(imagepath, format, intThumbWidth, intThumbHeight);
                if (!File.Exists(imagepath))
                {
                    // The presentation is closed before returning false so the hidden read-only
                    // copy is not left open.
                    presentation.Close();
                    return false;
                }
                string path = Path.Combine(this.UnpackDir, "ribbon" + i.ToString() + ".PNG");
                CommonTool.ResizeImage(imagepath, path, 150, 150);
            }
            presentation.Close();
            return true;
        }
    }
}
