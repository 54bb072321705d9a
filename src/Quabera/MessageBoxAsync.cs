using System.Threading;
using System.Windows.Forms;

namespace Quabera
{
    /// <summary>
    /// A message box that stays on screen, on a thread of its own, while the caller works on;
    /// Close may be called from any thread and more than once.
    /// </summary>
    public class MessageBoxAsync
    {
        private STTMessageBox _box;

        public MessageBoxAsync(string text, string caption, MessageBoxIcon icon, bool progress)
        {
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                _box = new STTMessageBox(text, "", caption, icon, progress) { StartPosition = FormStartPosition.CenterScreen };
                _box.Shown += (s, e) => shown.Set();
                Application.Run(_box);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.WaitOne();
        }

        public void Close()
        {
            try
            {
                _box.BeginInvoke((MethodInvoker)_box.Close);
            }
            catch (System.InvalidOperationException)
            {
                // already closed
            }
        }
    }
}
