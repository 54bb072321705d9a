/*
 * Builds a dialog that stacks an optional system icon beside the message text, an optional details
 * label and an optional progress bar. The dialog sizes itself to its content. ShowInfo shows it
 * without blocking so the caller can drive the bar, while Show falls back to the standard message
 * box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quabera
{
    /// <summary>
    /// A message box with details below the text and, while work goes on, a progress bar.
    /// </summary>
    public class STTMessageBox : Form
    {
        public ProgressBar progressBar1;

        internal STTMessageBox(string text, string details, string caption, MessageBoxIcon icon, bool progress)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Without a control box the user cannot close the dialog from its title bar; closing
            // is left to the code that opened it.
            MinimizeBox = MaximizeBox = ControlBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            var message = new FlowLayoutPanel { AutoSize = true };
            Icon systemIcon = GetIcon(icon);
            if (systemIcon != null)
            {
                message.Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), Size = systemIcon.Size });
            }
            // A maximum height of 0 means no height limit, so long text wraps at 400 pixels and
            // the label grows downward.
            message.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0) });
            panel.Controls.Add(message);
            if (details != "")
            {
                panel.Controls.Add(new Label { Text = details, AutoSize = true, MaximumSize = new Size(440, 0) });
            }
            // The bar is created even when not shown, so progressBar1 is never null; it is added
            // to the layout only when progress is true.
            progressBar1 = new ProgressBar { Width = 300, Step = 10, Visible = progress };
            if (progress)
            {
                panel.Controls.Add(progressBar1);
            }
            Controls.Add(panel);
        }

        /// <summary>
        /// Returns null for None and any other value, and then no picture is added.
        /// </summary>
        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                default: return null;
            }
        }

        /// <summary>
        /// Shows the box without waiting and returns it, so the caller can move its progress bar
        /// and close it when done.
        /// </summary>
        public static STTMessageBox ShowInfo(string text, string details, string caption, MessageBoxIcon icon, FormStartPosition position, bool progress, IWin32Window owner)
        {
            var box = new STTMessageBox(text, details, caption, icon, progress) { StartPosition = position };
            box.Show(owner);
            // Lets the new box paint before the caller goes on with blocking work on the same
            // thread.
            Application.DoEvents();
            return box;
        }

        public static DialogResult Show(string text, string details, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Details, when given, are appended after a blank line in the standard box.
            return MessageBox.Show(details == "" ? text : text + "\r\n\r\n" + details, caption, buttons, icon);
        }
    }
}
