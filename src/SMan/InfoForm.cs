/*
 * A dialog listing name and value pairs in a two-column details list; AddData appends one row per
 * array, its first element under Name and the second under Value, and OK or Escape closes it with
 * OK.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SMan
{
    /// <summary>
    /// Shows label/value rows about the connected reader.
    /// </summary>
    public class InfoForm : Form
    {
        private readonly ListView _list = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };

        public InfoForm()
        {
            Text = "Device Info";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(480, 320);
            _list.Columns.Add("Name", 200);
            _list.Columns.Add("Value", 260);
            var close = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            CancelButton = close;
            Controls.Add(_list);
            Controls.Add(close);
        }

        /// <summary>
        /// Rows are appended after any already shown, never replaced.
        /// </summary>
        public void AddData(List<string[]> rows)
        {
            foreach (string[] row in rows)
            {
                _list.Items.Add(new ListViewItem(row));
            }
        }
    }
}
