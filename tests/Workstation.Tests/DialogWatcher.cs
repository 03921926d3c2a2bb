using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Enterprise.Tests
{
    /// <summary>
    /// Watches the forms the program opens while a test runs (a WinForms timer on the test's UI
    /// thread, so it also runs inside modal loops): message boxes are recorded and answered, other
    /// dialogs are handed to the test's handler.
    /// </summary>
    internal sealed class DialogWatcher : IDisposable
    {
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        private readonly Dictionary<Type, Action<Form>> _handlers = new Dictionary<Type, Action<Form>>();

        public DialogWatcher()
        {
            _timer.Tick += (s, e) => Look();
            _timer.Start();
        }

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// The button a message box is answered with (Yes for prompts).
        /// </summary>
        public DialogResult Answer { get; set; } = DialogResult.Yes;

        public void On<T>(Action<T> handler) where T : Form
        {
            _handlers[typeof(T)] = f => handler((T)f);
        }

        private void Look()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (_seen.Contains(form) || !form.Visible)
                    continue;
                if (form.GetType().Name == "MessageBoxForm")
                {
                    _seen.Add(form);
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                    var buttons = Controls(form).OfType<Button>().ToList();
                    var button = buttons.FirstOrDefault(b => b.DialogResult == Answer) ?? buttons.FirstOrDefault(b => b.DialogResult == DialogResult.OK) ?? buttons.First();
                    button.PerformClick();
                }
                else if (_handlers.TryGetValue(form.GetType(), out var handler))
                {
                    _seen.Add(form);
                    // after this tick: a handler may open a further dialog, whose own modal loop
                    // needs the timer again
                    form.BeginInvoke(new Action(() => handler(form)));
                }
            }
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
