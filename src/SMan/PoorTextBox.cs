/*
 * Extends RichTextBox with helpers that append styled text, replace or clear content and toggle
 * read-only; each checks InvokeRequired and, from another thread, runs the change on the control's
 * thread through Invoke. AppendLine splits input at ANSI escape sequences: plain text goes through
 * BoxAppendText in the given style, and the part from the escape onward goes to the handleESCseq
 * delegate, which returns what is left to process.
 */
using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

namespace SMan
{
    public class PoorTextBox : RichTextBox
    {
        public LinkLabelLinkClickedEventHandler evLinkLabelLinkClickedHandler;
        public delegate string handleESCseqPointer(string text);
        public handleESCseqPointer handleESCseq;

        /// <summary>
        /// When true, the private BoxAppendText appends at the end; when false, it rebuilds Text by
        /// concatenation.
        /// </summary>
        public bool scrolltext=true;

        public PoorTextBox()
        {
            initialize();
        }

        private void initialize() { }

        /// <summary>
        /// The selection is moved to the end with zero length before the styles are set, so colour
        /// and font apply to the appended text, not to existing content.
        /// </summary>
        public void BoxAppendText(string text, Color Textcolor, Color bkColor, FontStyle tfontstyle)
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.SelectionStart = this.TextLength; }));
                this.Invoke(new MethodInvoker(() => { this.SelectionLength = 0; }));
                this.Invoke(new MethodInvoker(() => { SelectionColor = Textcolor; }));
                this.Invoke(new MethodInvoker(() => { SelectionBackColor = bkColor; }));
                // The font keeps the control's own family and size and changes only the style.
                this.Invoke(new MethodInvoker(() => { SelectionFont = new Font(Font, tfontstyle); }));
                this.Invoke(new MethodInvoker(() => { this.AppendText(text); }));
            }
            else
            {
                this.SelectionStart = this.TextLength;
                this.SelectionLength = 0;
                SelectionColor = Textcolor;
                SelectionBackColor = bkColor;
                SelectionFont = new Font(Font, tfontstyle);
                this.AppendText(text);
            }
        }

        private void BoxAppendText(string str)
        {
            if (InvokeRequired)
            {
                if(scrolltext) this.Invoke(new MethodInvoker(() => { this.AppendText(str); }) );
                else this.Invoke(new MethodInvoker(() => { this.Text = this.Text + str; }));
            }
            else
            {
                if (scrolltext)
                {
                    // Only on this path is a string that is exactly "\r" dropped; the Invoke path
                    // appends it.
                    if (str != "\r") this.AppendText(str);
                }
                else this.Text = this.Text + str;
            }
        }

        /// <summary>
        /// Example: "ab" + ESC + "[31mcd" gives pos = 2, so "ab" is written in the current style
        /// and handleESCseq receives the rest. The ref parameters are only read here, never
        /// reassigned.
        /// </summary>
        public string AppendLine(string text, ref Color Textcolor, ref Color bkColor, ref FontStyle tfontstyle)
        {
            while (text.Count() > 0)
            {
                // ESC (27) followed by '[' is the ANSI control sequence introducer.
                int pos = text.IndexOf((char)27 + "[");
                if (pos != -1)
                {
                    BoxAppendText(text.Substring(0, pos), Textcolor, bkColor, tfontstyle);
                    // handleESCseq must be assigned before any escape is seen and must shorten the
                    // text, or the loop never ends.
                    text = handleESCseq(text.Substring(pos));
                }
                else
                {
                    BoxAppendText(text, Textcolor, bkColor, tfontstyle);
                    text = "";
                }
            }
            // The loop exits only when text is empty, so this is always "".
            return text;
        }

        private void BoxTextReplace(string strold, string strnew)
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.Text = this.Text.Replace(strold,strnew); }));
            }
            else
            {
                this.Text = this.Text.Replace(strold, strnew);
            }
        }

        public void BoxClear()
        {
            if (InvokeRequired)
            {
                // Child controls hosted inside the box are removed first, then the text is
                // cleared.
                this.Invoke(new MethodInvoker(() => { this.Controls.Clear(); }));
                this.Invoke(new MethodInvoker(() => { this.Clear(); }));
            }
            else
            {
                this.Controls.Clear();
                this.Clear();
            }
        }

        public void SetReadOnly(bool action)
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.ReadOnly=action; }));
            }
            else
            {
                this.ReadOnly = action;
            }
        }

    }
}
