/*
 * A base dialog builds one numeric field per setting key, reading each value from the reader while
 * it is constructed and, on OK, writing every field back and freezing the result. The two
 * subclasses supply only the title, the labels and the key bytes.
 */
using System.Windows.Forms;
using Quabera;

namespace SMan
{
    /// <summary>
    /// Edits a few 16-bit settings of the reader: read with 102a when the dialog opens, written
    /// with 102b and frozen on OK.
    /// </summary>
    public class SettingsDialog : Form
    {
        private readonly Reader _reader;
        private readonly byte[] _keys;
        private readonly NumericUpDown[] _values;

        /// <summary>
        /// labels must hold at least as many entries as keys, label i naming key i; constructing
        /// the dialog sends one request to the reader per key.
        /// </summary>
        protected SettingsDialog(Reader reader, string title, string[] labels, byte[] keys)
        {
            _reader = reader;
            _keys = keys;
            _values = new NumericUpDown[keys.Length];
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            for (int i = 0; i < keys.Length; i++)
            {
                // The request is 102a plus the key in two hex digits, e.g. key 0x61 gives 102a61;
                // the value is read as four hex digits after the four-character function code.
                string resp = _reader.StxEtxRequest("102a" + keys[i].ToString("X2"));
                // Maximum is set before Value because the default NumericUpDown maximum is 100,
                // and a larger Value would throw.
                _values[i] = new NumericUpDown { Maximum = ushort.MaxValue, Value = Util.GetUShort(resp, 4) };
                table.Controls.Add(new Label { Text = labels[i], AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(_values[i]);
            }
            // OK has no DialogResult of its own, so Save sets it only after every write and the
            // freeze have returned.
            var ok = new Button { Text = "OK" };
            ok.Click += (s, e) => Save();
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            table.Controls.Add(ok);
            table.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }

        private void Save()
        {
            for (int i = 0; i < _keys.Length; i++)
            {
                _reader.SystemControl.EditSystemSetting(_keys[i], (ushort)_values[i].Value);
            }
            _reader.SystemControl.FreezeCurrentSettings();
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// Reader Settings of SHT9000 readers.
    /// </summary>
    public class Sht9000Config : SettingsDialog
    {
        public Sht9000Config(Reader reader)
            : base(reader, "Reader Settings", new[] { "Buzzer volume", "Scan time (s)", "Auto power off (min)" }, new byte[] { 0x60, 0x61, 0x62 }) { }
    }

    /// <summary>
    /// AutoScan Settings of STK915x readers.
    /// </summary>
    public class Stk9150Config : SettingsDialog
    {
        public Stk9150Config(Reader reader)
            : base(reader, "AutoScan Settings", new[] { "AutoScan (1 on, 0 off)", "Scan interval (ms)", "Repeat delay (ms)" }, new byte[] { 0x70, 0x71, 0x72 }) { }
    }
}
