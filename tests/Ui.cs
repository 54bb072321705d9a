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
        public int Answered;

        public Ui(Func<Form, bool> answer)
        {
            _answer = answer;
            _timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Visible && form.Modal && _answer(form)) Answered++;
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

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }
    }
}
