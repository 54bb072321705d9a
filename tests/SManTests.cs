using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Quabera;
using SMan;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class SManTests
    {
        /// <summary>
        /// The connector lists the stand-in found by discovery; Connect opens it.
        /// </summary>
        private static MainForm Connect()
        {
            var main = new MainForm();
            using (new Ui(form =>
            {
                var list = Ui.Get<ListBox>(form, "ReaderList");
                var standIn = list?.Items.Cast<Device>().FirstOrDefault(d => IPAddress.Loopback.Equals(d.Address));
                if (standIn == null || !Ui.Get<Button>(form, "ButtonConnect").Parent.Enabled) return false;
                list.SelectedItem = standIn;
                Ui.Get<Button>(form, "ButtonConnect").PerformClick();
                return true;
            }))
            {
                Ui.Call(main, "SelectReader", false);
            }
            return main;
        }

        [Fact]
        public void ConnectorOpensTheReaderFoundByDiscovery()
        {
            using (MainForm main = Connect())
            {
                Assert.True(main.reader.IsConnected);
                Assert.Equal("connected to: SIR5000 (v1.02)", Ui.Get<ToolStripStatusLabel>(main, "SL1").Text);
                Ui.Call(main, "ConnectionClose", false);
            }
        }
    }
}
