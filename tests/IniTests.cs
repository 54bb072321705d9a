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
    /// SMART Read configurations as .ini files, with a stand-in whose reader lacks the .srp
    /// functions and sends the configuration in fragments.
    /// </summary>
    [Collection("ini stand-in")]
    public class IniTests
    {
        [Fact]
        public void IniConfigurationIsExportedAndImported()
        {
            string dir = Path.GetTempPath(), data = Path.GetTempFileName(), ini = Path.Combine(dir, Path.GetRandomFileName() + ".ini");
            var lines = File.ReadAllLines(StandInFixture.DataFile).Where(l => !l.StartsWith("1004\t")).ToList();
            lines.Add("1004\t1004107610771092109310941095");
            lines.Add("1092SMART/DEFAULT.INI\t1092");
            lines.Add("1093\t1093[ID] S_NAME=\"Default\" S_DEV_NAME=SIR5000" + string.Concat(Enumerable.Repeat("||1093", 11)));
            lines.Add("1094SMART/DEFAULT.INI\t1094");
            lines.Add("1095*\t1095");
            File.WriteAllLines(data, lines);
            var standIn = new StandIn(data);
            standIn.Start();
            var messages = new List<string>();
            try
            {
                var reader = new Reader("127.0.0.1");
                using (new Ui(form =>
                {
                    if (Ui.ChooseFile(form, ini)) return true;
                    if (Ui.MessageText(form) != null) messages.Add(Ui.MessageText(form));
                    form.DialogResult = form.Text == "Export Configuration" ? DialogResult.OK : DialogResult.Yes;
                    return true;
                }))
                {
                    ImExport.exportSmartReadConfig(reader, new ToolStripStatusLabel(), null);
                    Assert.Equal("[ID] S_NAME=\"Default\" S_DEV_NAME=SIR5000", File.ReadAllText(ini));
                    ImExport.importSmartReadConfig(reader, new ToolStripStatusLabel(), null);
                }
                Assert.Equal("New configuration loaded to device", messages.Last());
                reader.Close();
            }
            finally
            {
                standIn.Stop();
            }
        }
    }
}
