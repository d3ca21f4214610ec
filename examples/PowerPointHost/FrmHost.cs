// An example host that plays PowerPoint's part: it opens a deck, loads the registered add-ins and shows their ribbon.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;

namespace PowerPointHost
{
    public class FrmHost : Form
    {
        /// <summary>
        /// Passed to each add-in as the application object in OnConnection, and used for every deck
        /// and selection call.
        /// </summary>
        private ApplicationClass app = new ApplicationClass();
        /// <summary>
        /// The presentation the lists were last built for; it is compared with ActivePresentation
        /// to detect a switch.
        /// </summary>
        private Presentation shown;
        /// <summary>
        /// Stays true while RefreshLists rewrites the lists, so the SelectedIndexChanged handlers
        /// do not push that programmatic selection back to app.
        /// </summary>
        private bool refreshing;
        private ToolStrip ribbon;
        private ListBox lbSlides;
        private ListBox lbShapes;
        /// <summary>
        /// Ticks every second and calls RefreshLists, which picks up changes made outside the
        /// host's own clicks.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Windows Forms and COM interop both require a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new FrmHost(args));
        }

        public FrmHost(string[] args)
        {
            InitializeComponent();
            LoadAddins();
            // The deck named by the first command-line argument is opened; with no arguments, a
            // new presentation is created instead.
            if (args.Length > 0)
                app.OpenDeck(args[0]);
            else
                app.Presentations.Add(MsoTriState.msoTrue);
            // Called directly so the lists fill right away instead of a second later, at the first
            // tick.
            RefreshLists(null, null);
        }

        private void InitializeComponent()
        {
            this.ribbon = new ToolStrip();
            this.lbSlides = new ListBox();
            this.lbShapes = new ListBox();
            this.timer = new Timer();
            this.SuspendLayout();
            //
            // lbSlides
            //
            this.lbSlides.Dock = DockStyle.Left;
            this.lbSlides.SelectionMode = SelectionMode.MultiExtended;
            this.lbSlides.Width = 400;
            this.lbSlides.SelectedIndexChanged += new EventHandler(this.lbSlides_SelectedIndexChanged);
            //
            // lbShapes
            //
            this.lbShapes.Dock = DockStyle.Fill;
            this.lbShapes.SelectedIndexChanged += new EventHandler(this.lbShapes_SelectedIndexChanged);
            //
            // timer
            //
            this.timer.Enabled = true;
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.RefreshLists);
            //
            // FrmHost
            //
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.lbShapes);
            this.Controls.Add(this.lbSlides);
            this.Controls.Add(this.ribbon);
            this.Text = "PowerPointHost";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // As PowerPoint does: each add-in with LoadBehavior 3, through its ProgId's CLSID to the assembly and class.
        private void LoadAddins()
        {
            RegistryKey addins = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\PowerPoint\Addins");
            // A missing Addins key makes OpenSubKey return null, which this turns into an empty
            // loop.
            foreach (string progId in addins == null ? new string[0] : addins.GetSubKeyNames())
            {
                // A registry DWORD comes back as a boxed int, and Equals compares by value, so
                // only the number 3 passes; a missing value or the string "3" is skipped.
                if (!Equals(addins.OpenSubKey(progId).GetValue("LoadBehavior"), 3))
                    continue;
                string clsid = (string)Registry.ClassesRoot.OpenSubKey(progId + @"\CLSID").GetValue("");
                RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32");
                // InprocServer32's CodeBase value gives the assembly path and its Class value
                // gives the full type name to create.
                object addin = Assembly.LoadFrom((string)server.GetValue("CodeBase")).CreateInstance((string)server.GetValue("Class"));
                // One empty array serves as the custom argument for both connection calls.
                Array custom = new object[0];
                ((IDTExtensibility2)addin).OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                ((IDTExtensibility2)addin).OnStartupComplete(ref custom);
                // Add-ins that do not implement IRibbonExtensibility are still connected but add
                // nothing to the ribbon.
                if (addin is IRibbonExtensibility)
                    AddRibbon(addin, ((IRibbonExtensibility)addin).GetCustomUI("Microsoft.PowerPoint.Presentation"));
            }
        }

        private void AddRibbon(object addin, string xml)
        {
            // Descendants walks elements at every depth, so buttons and galleries nested in tabs
            // and groups become flat toolbar items in document order, and other elements add
            // nothing. Each iteration gets its own e, so every lambda below keeps its own element.
            foreach (XElement e in XElement.Parse(xml).Descendants())
            {
                // A missing id or tag attribute leaves that property null.
                RibbonControl control = new RibbonControl { Id = (string)e.Attribute("id"), Tag = (string)e.Attribute("tag") };
                if (e.Name.LocalName == "button")
                {
                    ribbon.Items.Add((string)e.Attribute("label"), null, (s, a) => Call(addin, e, "onAction", control));
                }
                else if (e.Name.LocalName == "gallery")
                {
                    ToolStripDropDownButton gallery = new ToolStripDropDownButton((string)e.Attribute("label"));
                    // Gallery pictures are shown at 48 by 48 pixels.
                    gallery.DropDown.ImageScalingSize = new Size(48, 48);
                    gallery.DropDownOpening += (s, a) => FillGallery(addin, e, control, gallery);
                    ribbon.Items.Add(gallery);
                }
            }
        }

        // A gallery's items are read again each time it opens.
        private void FillGallery(object addin, XElement e, RibbonControl control, ToolStripDropDownButton gallery)
        {
            // Clearing first stops items from piling up each time the gallery opens.
            gallery.DropDownItems.Clear();
            int count = (int)Call(addin, e, "getItemCount", control);
            for (int i = 0; i < count; i++)
            {
                string id = (string)Call(addin, e, "getItemID", control, i);
                // The for loop's i is shared by all iterations, so capturing it directly would
                // make every item's click receive the final count. The copy gives each click its
                // own index.
                int index = i;
                // A gallery click calls onAction with the control, the item's id and its index; a
                // button click passes only the control.
                gallery.DropDownItems.Add((string)Call(addin, e, "getItemLabel", control, i), (Image)Call(addin, e, "getItemImage", control, i), (s, a) => Call(addin, e, "onAction", control, id, index));
            }
        }

        // Calls the add-in's method that the control's attribute names, then shows what changed.
        private object Call(object addin, XElement e, string attribute, params object[] args)
        {
            // The method is looked up by the name in the element's attribute. Each call refreshes
            // the lists, so changes the add-in makes show up at once, even between the getItem
            // calls of one gallery.
            object result = addin.GetType().GetMethod((string)e.Attribute(attribute)).Invoke(addin, args);
            RefreshLists(null, null);
            return result;
        }

        /// <summary>
        /// This is a 1-based slide number taken from the first entry of SelectedIndices; with no
        /// selection, slide 1 is used.
        /// </summary>
        private int CurrentSlide => lbSlides.SelectedIndices.Count > 0 ? lbSlides.SelectedIndices[0] + 1 : 1;

        // A presentation that became active starts without a selection.
        private void RefreshLists(object sender, EventArgs e)
        {
            refreshing = true;
            // The two presentations are compared by reference.
            if (shown != app.ActivePresentation)
            {
                shown = app.ActivePresentation;
                lbSlides.Items.Clear();
                lbShapes.Items.Clear();
                app.SelectSlides();
            }
            // Each row shows the slide index, the design name and the shape texts joined by " | ",
            // for example "2. Blank: Hello | World".
            Fill(lbSlides, shown.Slides.Cast<Slide>().Select(s => s.SlideIndex + ". " + s.Design.Name + ": " + string.Join(" | ", s.Shapes.Select(p => p.Text))));
            // Slides is indexed from 1, which matches CurrentSlide; an empty deck gives an empty
            // shape list.
            Fill(lbShapes, shown.Slides.Count == 0 ? new string[0] : shown.Slides[CurrentSlide].Shapes.Select(p => p.Type + " " + p.Text));
            refreshing = false;
        }

        private void Fill(ListBox list, IEnumerable<string> texts)
        {
            string[] items = texts.ToArray();
            // When the texts are unchanged, the list is left alone, so each timer tick does not
            // reset its selection or scroll position.
            if (items.SequenceEqual(list.Items.Cast<string>()))
                return;
            // Selection is restored by position, not by text, and positions beyond the new length
            // are dropped. For example, a selected row 5 vanishes when only 4 rows remain.
            int[] selected = list.SelectedIndices.Cast<int>().Where(i => i < items.Length).ToArray();
            list.Items.Clear();
            list.Items.AddRange(items);
            // SetSelected raises SelectedIndexChanged, which the refreshing flag stops from
            // reaching app.
            foreach (int i in selected)
                list.SetSelected(i, true);
        }

        private void lbSlides_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (refreshing)
                return;
            // List rows count from 0, while slide numbers count from 1.
            app.SelectSlides(lbSlides.SelectedIndices.Cast<int>().Select(i => i + 1).ToArray());
            // The shape list is about to show a different slide, so its old selection would point
            // at the wrong shapes; the resulting event does nothing because SelectedIndex is -1.
            lbShapes.ClearSelected();
            // Rebuilds the shape list for the new current slide.
            RefreshLists(null, null);
        }

        private void lbShapes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!refreshing && lbShapes.SelectedIndex >= 0)
                app.SelectShapes(CurrentSlide, false, lbShapes.SelectedIndex + 1);
        }
    }

    /// <summary>
    /// Passed to add-in callbacks as the control that fired them; nothing sets Context, so it stays
    /// null.
    /// </summary>
    class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        public string Tag { get; set; }
        public object Context { get; set; }
    }
}
