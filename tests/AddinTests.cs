/*
 * Each test builds a fresh Connect, starts a deck through TestEnv.Start, selects slides or shapes,
 * and calls the ribbon callbacks (OnAdd, OnUseAsset, OnSettings, OnNet) directly. Ui.Run answers
 * the dialogs those callbacks raise with scripted fills or closes and returns what it saw. The
 * assertions then read back AppConfig, the SQLite database and the open presentations.
 * AppConfig.Instance and SQLiteHelper.Instance are shared by every test, so row counts are
 * compared with values read before acting, and settings that are changed are put back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PPTZSMain.Properties;
using Xunit;

namespace PPTZS.Tests
{
    public class AddinTests
    {
        /// <summary>
        /// Minimal IRibbonControl so gallery callbacks can be called outside the ribbon; only Id is
        /// ever set, and ManagerTests reuses this class.
        /// </summary>
        internal class Control : IRibbonControl
        {
            public string Id { get; set; }
            public string Tag { get; set; }
            public object Context { get; set; }
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own Connect.
        /// </summary>
        readonly Connect connect = new Connect();

        public AddinTests()
        {
            TestEnv.Init();
            // AppConfig keeps settings as strings, so booleans are written and compared through
            // ToString, here "False".
            AppConfig.Instance.AutoUpdate = false.ToString();
        }

        [Fact]
        public void StartCountsTheRunAndEveryRibbonCallbackExists()
        {
            // RunTime is empty before the first start and counts as 0, so "" must become "1" and
            // "4" must become "5".
            int runs = AppConfig.Instance.RunTime == "" ? 0 : int.Parse(AppConfig.Instance.RunTime);
            TestEnv.Start(connect, TestEnv.UniqueDeck());
            Assert.Equal((runs + 1).ToString(), AppConfig.Instance.RunTime);

            // Collects the value of every attribute starting with "on" or "get" in the ribbon XML;
            // each must name a public method of Connect, because GetMethod without binding flags
            // only finds public members. The count of 15 must change whenever the ribbon XML gains
            // or loses a callback.
            var callbacks = XDocument.Parse(connect.GetCustomUI("Microsoft.PowerPoint.Presentation")).Descendants()
                .SelectMany(e => e.Attributes()).Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).ToList();
            Assert.Equal(15, callbacks.Count);
            Assert.All(callbacks, name => Assert.NotNull(typeof(Connect).GetMethod(name)));
        }

        [Fact]
        public void SlidesAreAddedOnceAndUsedFromTheGallery()
        {
            ApplicationClass app = TestEnv.Start(connect, TestEnv.UniqueDeck());
            app.SelectSlides(1, 2);
            AppConfig.Instance.ShowAddSuccessMessage = true.ToString();
            // The first answer fills the title and note and presses OK. The second ticks cbNotShow
            // on the success message, which must switch ShowAddSuccessMessage off.
            var seen = Ui.Run(() => connect.OnAdd(null), Ui.Fill("btnOK", "tbTitle", "two slides", "tbNote", "a note"), Ui.Fill("btnOK", "cbNotShow", "True"));
            Assert.Equal(2, seen.Count);
            Assert.Equal(false.ToString(), AppConfig.Instance.ShowAddSuccessMessage);
            Asset asset = TestEnv.NewestAsset();
            Assert.Equal("two slides", asset.row.title);
            Assert.Equal("a note", asset.row.note);
            Assert.True(File.Exists(asset.ZipFile));
            Assert.All(asset.SlideThumbs.Concat(asset.RibbonThumbs), f => Assert.True(File.Exists(f)));

            // Adding the same two slides again must show only the sameAssets message, with no
            // form.
            seen = Ui.Run(() => connect.OnAdd(null), Ui.Close(DialogResult.OK));
            Assert.Equal(new[] { Resources.sameAssets }, seen);

            // Follows the ribbon's order, count before per-index ID and label, and expects index 0
            // to be the newest asset.
            connect.GetItemCount(new Control { Id = "galAssets" });
            Assert.Equal(asset.row.id.ToString(), connect.GetItemID(new Control { Id = "galAssets" }, 0));
            Assert.Equal("two slides", connect.GetItemLabel(new Control { Id = "galAssets" }, 0));
            // Using the asset appends its two slides, which keep their own designs: with 4 slides
            // in all, they sit at 3 and 4 as Ocean and Paper.
            connect.OnUseAsset(null, asset.row.id.ToString(), 0);
            Presentation p = app.ActivePresentation;
            Assert.Equal(4, p.Slides.Count);
            Assert.Equal("Ocean", p.Slides[3].Design.Name);
            Assert.Equal("Paper", p.Slides[4].Design.Name);

            // Opening the asset must create a separate presentation holding just its two slides.
            connect.OnOpenAsset(null, asset.row.id.ToString(), 0);
            Assert.NotSame(p, app.ActivePresentation);
            Assert.Equal(2, app.ActivePresentation.Slides.Count);
        }

        [Fact]
        public void AReadOnlyPresentationIsRefused()
        {
            ApplicationClass app = TestEnv.Start(connect, TestEnv.UniqueDeck());
            string file = Path.Combine(TestEnv.Dir, Path.GetRandomFileName() + ".pptx");
            File.WriteAllText(file, TestEnv.UniqueDeck());
            // Opens the file read-only and titled, with a window, so it becomes the active
            // presentation before OnAdd runs.
            app.Presentations.Open(file, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
            app.SelectSlides(1);
            int before = Convert.ToInt32(SQLiteHelper.Instance.ExecuteScalar("select count(*) from assets"));
            // A single dialog must appear and the assets table must not grow.
            var seen = Ui.Run(() => connect.OnAdd(null), Ui.Close(DialogResult.OK));
            Assert.Single(seen);
            Assert.Equal(before, Convert.ToInt32(SQLiteHelper.Instance.ExecuteScalar("select count(*) from assets")));
        }

        [Fact]
        public void AShapeIsAddedAndPastedIntoTheCurrentSlide()
        {
            ApplicationClass app = TestEnv.Start(connect, TestEnv.UniqueDeck());
            app.SelectShapes(1, false, 1);
            // With the success message off, the form is the only dialog, so one answer is enough.
            AppConfig.Instance.ShowAddSuccessMessage = false.ToString();
            Ui.Run(() => connect.OnAdd(null), Ui.Fill("btnOK", "tbTitle", "shape"));
            Asset asset = TestEnv.NewestAsset();
            Assert.IsType<ShapeAsset>(asset);
            Assert.Equal(MsoShapeType.msoTextBox.ToString(), asset.row.msoShapeType);

            app.SelectSlides(2);
            connect.OnUseAsset(null, asset.row.id.ToString(), 0);
            Slide slide = app.ActivePresentation.Slides[2];
            Assert.Equal(2, slide.Shapes.Count);
            Assert.Equal(app.ActivePresentation.Slides[1].Shapes[0].Text, slide.Shapes[1].Text);
        }

        [Fact]
        public void SettingsAreSavedOnOk()
        {
            TestEnv.Start(connect, TestEnv.UniqueDeck());
            string old = AppConfig.Instance.DownloadPath, path = Path.Combine(TestEnv.Dir, "library");
            Ui.Run(() => connect.OnSettings(null), Ui.Fill("btnOK", "tbDownloadPath", path, "tbServer", "127.0.0.1:1", "cbShowAddSuccess", "False"));
            Assert.Equal(path, AppConfig.Instance.DownloadPath);
            Assert.Equal("http://127.0.0.1:1/assets", ServerSelector.Instance.mainUrl);
            Assert.Equal(false.ToString(), AppConfig.Instance.ShowAddSuccessMessage);
            // Cancel must keep the server typed at the previous OK and ignore "elsewhere".
            Ui.Run(() => connect.OnSettings(null), Ui.Fill("btnCancel", "tbServer", "elsewhere"));
            Assert.Equal("127.0.0.1:1", AppConfig.Instance.DefaultServer);
            // DownloadPath lives in shared AppConfig, so it is put back for the other tests.
            AppConfig.Instance.DownloadPath = old;
        }

        [Fact]
        public void TheNetWindowHearsANavigationError()
        {
            TestEnv.Start(connect, TestEnv.UniqueDeck());
            connect.OnNet(null);
            var browser = (NavigateErrorWebBrowser)FrmNetAsset.instance.Controls.Find("browser", true)[0];
            WebBrowserNavigateErrorEventArgs heard = null;
            browser.NavigateError += (s, e) => heard = e;
            object url = "http://127.0.0.1:1/assets", frame = "", status = 404;
            bool cancel = false;
            // Calls the sink the way the browser's COM event would, with the arguments passed by
            // ref, and checks that the URL and status reach the managed NavigateError event.
            new NavigateErrorSink(browser).NavigateError(null, ref url, ref frame, ref status, ref cancel);
            Assert.Equal("http://127.0.0.1:1/assets", heard.Url);
            Assert.Equal(404, heard.StatusCode);
            FrmNetAsset.instance.Close();
            // Closing the window must clear the static instance.
            Assert.Null(FrmNetAsset.instance);
        }

        [Fact]
        public void ATemplateAssetAppliesItsDesign()
        {
            ApplicationClass app = TestEnv.Start(connect, TestEnv.UniqueDeck());
            string dir = Path.Combine(TestEnv.Dir, Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The Guid line makes the file's content, and so its SHA-1, different on every run.
            File.WriteAllText(Path.Combine(dir, "1.pptx"), "slide Sunset #FF8800\n# " + Guid.NewGuid() + "\n");
            Asset template = Asset.fromData(new AssetRow { ppSelectionType = "ppSelectionTemplate", pv = 12, slideCount = 1 });
            template.row.sha1 = CommonTool.GetSHA1Hash(Path.Combine(dir, "1.pptx"));
            CommonTool.zip(Path.Combine(dir, "1.pptx"), template.ZipFile, "");

            // Answering Yes to the question use asks must apply the Sunset design to every slide
            // of the active deck.
            Ui.Run(template.use, Ui.Close(DialogResult.Yes));
            Assert.All(app.ActivePresentation.Slides.Cast<Slide>(), s => Assert.Equal("Sunset", s.Design.Name));
        }
    }
}
