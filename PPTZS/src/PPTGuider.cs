/*
 * Drives a PowerPoint application through one process-wide PPTGuider instance. Copy and paste run
 * the built-in command bar buttons found by control id. Window selection changes are stored and
 * passed on to subscribers, but only for an application assigned through the ppt setter.
 * ApplyTemplate2003 opens another presentation and clones its designs onto the active
 * presentation, matching slides by position, then closes that presentation again.
 */
using System;

using System.Collections.Generic;

using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Reflection;

namespace PPTZS
{
    public sealed class PPTGuider
    {
        public delegate void SelectChangeHandler(Selection Sel);

        /// <summary>
        /// Last selection reported by WindowSelectionChange; it stays null until the first such
        /// event arrives.
        /// </summary>
        Selection _sel;
        public static Application defaultApp;
        Application _app;
        SelectChangeHandler _selectChange;

        public Selection Selection
        {
            get { return _sel; }
        }

        public static PPTGuider Instance
        {
            get { return Nested.instance; }
        }

        public Application ppt
        {
            get
            {
                // Resolution order: an already chosen instance, then the static defaultApp, else a newly
                // started PowerPoint, which then stays cached.
                if (_app != null)
                    return _app;
                if (defaultApp != null)
                    _app = defaultApp;
                else
                    _app = new ApplicationClass();
                return _app;
            }
            set
            {
                _app = value;
                // Only this setter hooks the selection event, so an application picked up by the
                // getter never updates _sel or raises SelectChangeEvent.
                _app.WindowSelectionChange += app_WindowSelectionChange;
            }
        }

        public void Paste2CurrentPPT()
        {
            // Searches the command bars for a button with this id; if none is found, the call does
            // nothing.
            CommandBarControl pastebtn = ppt.CommandBars.FindControl(MsoControlType.msoControlButton, 22, Missing.Value, Missing.Value);
            if (pastebtn != null)
                pastebtn.Execute();
        }

        public void copyFromCurrentPPT()
        {
            CommandBarControl copybtn = ppt.CommandBars.FindControl(MsoControlType.msoControlButton, 19, Missing.Value, Missing.Value);
            if (copybtn != null)
                copybtn.Execute();
        }

        public void Paste2CurrentSlide()
        {
            // An empty presentation gets a text-layout slide at position 1, so the paste has a
            // slide to land on.
            if (ppt.ActivePresentation.Slides.Count == 0)
            {
                ppt.ActivePresentation.Slides.Add(1, PpSlideLayout.ppLayoutText);
            }
            this.Paste2CurrentPPT();
        }


        public event SelectChangeHandler SelectChangeEvent
        {
            // Delegates are immutable, so Combine and Remove return new lists that replace _selectChange.
            add { _selectChange = (SelectChangeHandler)Delegate.Combine(_selectChange, value); }
            remove { _selectChange = (SelectChangeHandler)Delegate.Remove(_selectChange, value); }
        }

        /// <summary>
        /// The selection is stored before subscribers run, so a handler that reads Selection
        /// already sees the new value.
        /// </summary>
        void app_WindowSelectionChange(Selection Sel)
        {
            _sel = Sel;
            if (_selectChange != null)
                _selectChange(Sel);
        }

        public void ApplyTemplate2003(string filename)
        {
            // Keyed by source design index, so each source design is cloned only once, however
            // many slides use it.
            Dictionary<Int32, Design> designMatch = new Dictionary<Int32, Design>();
            // Opened without a window; closed at the end, even if a step throws.
            Presentation p2003 = this.ppt.Presentations.Open(filename,MsoTriState.msoFalse,MsoTriState.msoFalse,MsoTriState.msoFalse);
            try
            {
                Presentation p = this.ppt.ActivePresentation;
                foreach (Slide s2003 in p2003.Slides)
                {
                    Design d;
                    if (!designMatch.TryGetValue(s2003.Design.Index, out d))
                    {
                        // Each clone is inserted at position 1, which pushes earlier designs of p
                        // toward the end of the collection.
                        d = p.Designs.Clone(s2003.Design, 1);
                        designMatch.Add(s2003.Design.Index, d);
                    }
                    Slide s = null;
                    // Source slides beyond the active presentation's slide count are skipped.
                    if (p.Slides.Count >= (s2003.SlideIndex))
                    {
                        s = p.Slides[s2003.SlideIndex];
                        s.Design = d;
                    }
                }

                Design last_design = null;
                // The loop picks the second design in the dictionary's enumeration order, or the
                // first if there is only one. For [A, B, C], A raises index to 2, then B raises it
                // to 3 and breaks, giving B.
                Int32 index = 1;

                foreach (Design d in designMatch.Values)
                {
                    last_design = d;
                    if (++index > 2)
                        break;
                }

                // The loop starts at the source's slide count, so that slide is overwritten as
                // well. With 3 source slides and 5 active slides, slides 3, 4 and 5 get
                // last_design.
                for (int i = p2003.Slides.Count; i <= p.Slides.Count; i++)
                {
                    p.Slides[i].Design = last_design;
                }
            
                // The clones sit at the front, so this deletes from the end until only the clones
                // remain. For example, 2 old designs plus 3 clones make 5, and designs 5 and 4 are
                // deleted.
                for(int i = p.Designs.Count; i > designMatch.Count; i--)
                {
                    p.Designs[i].Delete();
                }
            }
            finally
            {
                p2003.Close();
            }
        }

        public void demo()
        {
            ppt.Visible = MsoTriState.msoTrue;
        }

        class Nested
        {
            /// <summary>
            /// Built when Nested is first touched, which happens on the first read of Instance;
            /// static initialization of the type makes this a single creation.
            /// </summary>
            internal static readonly PPTGuider instance = new PPTGuider();
        }
    }
}
