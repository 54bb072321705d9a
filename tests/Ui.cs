using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the dialogs a handler opens: while a modal loop runs, a timer hands each open
    /// dialog to the given answer, which closes it or returns false to leave it for later.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly Func<Form, bool> _answer;

        public Ui(Func<Form, bool> answer)
        {
            _answer = answer;
            _timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Visible && form.Modal) _answer(form);
                }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        /// <summary>
        /// Closes every modal dialog with the given result.
        /// </summary>
        public static Ui Close(DialogResult result = DialogResult.OK)
        {
            return new Ui(form => { form.DialogResult = result; return true; });
        }

        /// <summary>
        /// The text of a message box, null for any other form.
        /// </summary>
        public static string MessageText(Form form)
        {
            var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return (string)field?.GetValue(form);
        }

        /// <summary>
        /// Types the path into a file dialog and presses its Save or Open button; false for any
        /// other form.
        /// </summary>
        public static bool ChooseFile(Form form, string path)
        {
            var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            if (name == null) return false;
            name.Text = path;
            form.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            return true;
        }

        /// <summary>
        /// Runs the message loop until the condition holds or the time passes.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public static T Get<T>(object target, string field)
        {
            object value = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(target);
            return value == null ? default(T) : (T)value;
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }
    }
}
