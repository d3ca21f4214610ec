/*
 * Applies a stored design template in PowerPoint, either onto the active presentation or as a
 * fresh untitled copy. use asks the user which way to go when a presentation is open. It falls
 * back to NewPPTUseTemplate when none is open, when the user declines, or when the first attempt
 * throws.
 */
namespace PPTZS
{
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using PPTZSMain.Properties;
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class TemplateAsset : SlideAsset
    {
        /// <summary>
        /// Copies the template file to the internet cache folder and opens that copy untitled, so the
        /// stored file is never opened directly and saving asks where to. A failed copy is ignored,
        /// and the open then uses whatever file already exists at that path.
        /// </summary>
        public Presentation NewPPTUseTemplate()
        {
            string fileName = Path.GetFileName(this.MainFile);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), fileName);
            try
            {
                File.Copy(this.MainFile, path, true);
            }
            catch
            {
            }
            return this.ppt.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoTrue, MsoTriState.msoTrue);
        }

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
            // num allows two passes. A first failure drops it to 0, so the retry takes the
            // new-presentation branch; a second failure drops it to -1, shows the error and leaves
            // the loop.
            int num = 1;
            while (num >= 0)
            {
                try
                {
                    if ((num == 0) || (this.ppt.Presentations.Count == 0))
                    {
                        this.NewPPTUseTemplate();
                        this.ppt.Activate();
                        return;
                    }
                    Presentation presentation = this.ppt.ActivePresentation;
                    // The language is set up before the localised prompt and title resources are
                    // read.
                    AppConfig.Instance.InitLanguage();
                    string prompt = Resources.useMobanConfirmMsg;
                    if (MessageBox.Show(prompt, Resources.useMobanConfirmTitle, MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        this.NewPPTUseTemplate();
                        this.ppt.Activate();
                        return;
                    }
                    // Adds a title-layout first slide and a text-layout second slide when they are
                    // missing, so the deck has at least two slides when the template is applied.
                    if (presentation.Slides.Count < 1)
                    {
                        presentation.Slides.Add(1, PpSlideLayout.ppLayoutTitle);
                    }
                    if (presentation.Slides.Count < 2)
                    {
                        presentation.Slides.Add(2, PpSlideLayout.ppLayoutText);
                    }
                    // On PowerPoint 2003 the template is applied through the PPTGuider helper
                    // instead of Presentation.ApplyTemplate.
                    if (this.ppt.Version == "11.0")
                    {
                        PPTGuider.Instance.ApplyTemplate2003(this.MainFile);
                    }
                    else
                    {
                        presentation.ApplyTemplate(this.MainFile);
                    }
                    this.ppt.Activate();
                    return;
                }
                catch (Exception exception)
                {
                    if (--num < 0)
                    {
                        MessageBox.Show(exception.Message);
                    }
                }
            }
        }
    }
}
