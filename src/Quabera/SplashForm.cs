/*
 * Shows a borderless, centred logo, starts the worker once the logo is visible, and closes after
 * at least the given time once the worker has finished.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Quabera
{
    /// <summary>
    /// Shows the logo while the given worker runs, for at least the given time.
    /// </summary>
    public class SplashForm : Form
    {
        private readonly Thread _worker;
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

        public SplashForm(int ms, Thread worker)
        {
            _worker = worker;
            Image logo = Logo.Splash();
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = logo.Size;
            Controls.Add(new PictureBox { Image = logo, Dock = DockStyle.Fill });
            _timer.Interval = ms;
            _timer.Tick += (s, e) =>
            {
                // The first tick comes after ms, which sets the minimum display time; after that
                // the timer checks every 100 ms until the worker ends.
                _timer.Interval = 100;
                if (!_worker.IsAlive)
                {
                    _timer.Stop();
                    Close();
                }
            };
            Shown += (s, e) =>
            {
                // Starting the worker here keeps it from running before the logo is on screen. The
                // worker must not have been started already, because Thread.Start on a started
                // thread throws.
                _worker.Start();
                _timer.Start();
            };
        }
    }
}
