using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PPTZS.Tests
{
    /// <summary>
    /// Answers the modal windows a job opens that have a button to press, in the order they show,
    /// as a user would; returns the text of each (for a message box: its message).
    /// </summary>
    static class Ui
    {
        public static List<string> Run(Action job, params Action<Form>[] answers)
        {
            var seen = new List<string>();
            var answered = new HashSet<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !answered.Contains(f) && f.Controls.OfType<Button>().Any());
                    if (form == null || answered.Count == answers.Length)
                    {
                        return;
                    }
                    answered.Add(form);
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(message != null ? (string)message.GetValue(form) : form.Text);
                    answers[answered.Count - 1](form);
                };
                timer.Start();
                job();
            }
            return seen;
        }

        /// <summary>Closes the window with that result.</summary>
        public static Action<Form> Close(DialogResult result)
        {
            return f => f.DialogResult = result;
        }

        /// <summary>Sets a control's Text (or a check box), then presses the window's button of that name.</summary>
        public static Action<Form> Fill(string button, params string[] nameValues)
        {
            return f =>
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    Control c = f.Controls.Find(nameValues[i], true)[0];
                    if (c is CheckBox)
                    {
                        ((CheckBox)c).Checked = bool.Parse(nameValues[i + 1]);
                    }
                    else
                    {
                        c.Text = nameValues[i + 1];
                    }
                }
                ((Button)f.Controls.Find(button, true)[0]).PerformClick();
            };
        }
    }
}
