using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceStandIn;
using FenveLix;
using Quabera;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Stand-ins with other reader data: SMART Read configurations as .ini files, from a reader
    /// that lacks the .srp functions and sends the configuration in fragments; and the flasher's
    /// connector on a reader that cannot list its functions.
    /// </summary>
    [Collection("ini stand-in")]
    public class IniTests
    {
        [Fact]
        public void IniConfigurationIsExportedAndImported()
        {
            string ini = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            // The 1004 reply lists the functions the reader offers, a list with no .srp functions.
            var standIn = new StandIn(StandInFixture.DataWith(
                "1004\t1004107610771092109310941095",
                "1092SMART/DEFAULT.INI\t1092",
                "1093\t1093[ID] S_NAME=\"Default\" S_DEV_NAME=SIR5000" + string.Concat(Enumerable.Repeat("||1093", 11)),
                "1094SMART/DEFAULT.INI\t1094",
                "1095*\t1095",
                // two configurations: a switch answers the one it leaves
                "1076\t1076Default||1076Lab||1076Default",
                "1077\t1077Default||1077Lab"));
            // Started before the Reader connects, and stopped in finally.
            standIn.Start();
            var messages = new List<string>();
            var configurations = new List<string>();
            try
            {
                var reader = new Reader("127.0.0.1");
                using (new Ui(form =>
                {
                    // File dialogs are given the .ini path; the handler returns at once for them.
                    if (Ui.ChooseFile(form, ini)) return true;
                    if (Ui.MessageText(form) != null) messages.Add(Ui.MessageText(form));
                    // Collects the configuration names the export dialog lists.
                    if (form.Text == "Export Configuration") configurations.AddRange(form.Controls.OfType<ListBox>().Single().Items.Cast<string>());
                    // The export list dialog is confirmed with OK, and every other message box is
                    // answered Yes.
                    form.DialogResult = form.Text == "Export Configuration" ? DialogResult.OK : DialogResult.Yes;
                    return true;
                }))
                {
                    ImExport.exportSmartReadConfig(reader, new ToolStripStatusLabel(), null);
                    // The file holds only the configuration text, although the 1093 reply is
                    // followed by eleven more 1093 parts with no text.
                    Assert.Equal("[ID] S_NAME=\"Default\" S_DEV_NAME=SIR5000", File.ReadAllText(ini));
                    Assert.Equal(new[] { "Default", "Lab" }, configurations);
                    ImExport.importSmartReadConfig(reader, new ToolStripStatusLabel(), null);
                }
                // Import ends with the load message as the last box shown.
                Assert.Equal("New configuration loaded to device", messages.Last());
                reader.Close();
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void FlasherConnectorClosesAReaderItCannotUse()
        {
            // The data gives 1004 and nothing else.
            var standIn = new StandIn(StandInFixture.DataWith("1004"));
            standIn.Start();
            try
            {
                var discover = new Discover();
                var type = ConnectionType.Unknown;
                Reader reader;
                using (new Ui(form =>
                {
                    // Forms on another thread and the splash are left to run; returning false does
                    // not handle them.
                    if (form.InvokeRequired || form is SplashForm) return false;
                    var address = Ui.Get<ButtonTextBox>(form, "ButtonTextBoxIpAdr");
                    // A form without the address box is confirmed with OK.
                    if (address == null)
                    {
                        form.DialogResult = DialogResult.OK;
                        return true;
                    }
                    // On the first pass, manual entry is opened and the loopback address filled
                    // in; each pass then presses connect.
                    if (address.Text == "")
                    {
                        Ui.Call(form, "ShowManualEnterIpAdr_Click", Ui.Get<Label>(form, "ShowManualEnterIpAdr"), System.EventArgs.Empty);
                        address.Text = "127.0.0.1";
                    }
                    Ui.Get<Button>(form, "ButtonConnect").PerformClick();
                    return true;
                }))
                {
                    reader = DeviceUtil.DisplayConnector(ref discover, ref type);
                }
                // The connector closes the reader it cannot use and returns null.
                Assert.Null(reader);
            }
            finally
            {
                standIn.Stop();
            }
        }
    }
}
