/*
 * Shows the reader selection dialog, opens the reader chosen there, and keeps the dialog's
 * settings between runs in the current user's registry. DisplayConnector uses its ref arguments in
 * both directions: device and globalsettings fill the form, and after OK or Yes they take the
 * form's choices back before a Reader is built. LoadGlobalSettings and SaveGlobalSettings share
 * the same three values under one key per application.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Quabera
{
    /// <summary>
    /// The connector dialog and the settings it keeps, for the applications that use the
    /// library.
    /// </summary>
    public class UiUtil
    {
        /// <summary>
        /// Each strategy maps to the exact text of its item in the form's strategy list;
        /// DisplayConnector removes items by this text, so it has to match the item.
        /// </summary>
        private static readonly Dictionary<InitStrategy, string> InitStrategyNames = new Dictionary<InitStrategy, string>
        {
            { InitStrategy.FindFastest, "Find Fastest" },
            { InitStrategy.DetectCurrent, "Detect Current" },
            { InitStrategy.AssumeSelected, "Assume Selected" }
        };

        /// <summary>
        /// Shows the DiscoveryForm and opens the reader chosen there: Connect initialises it,
        /// Terminal only opens the link. A reader that is not ready for STX/ETX commands is opened
        /// without them and reported as DeviceNotReady. Returns null when nothing was opened;
        /// result tells the button that closed the dialog.
        /// </summary>
        public static Reader DisplayConnector(ref ConnectionType connectiontype, ref GlobalSettings globalsettings, ref Device device,
            ref StxEtxError error, ref DialogResult result, bool wantSplash, bool showTerminal, bool showExit, bool showOptions,
            InitStrategy[] initStrategies)
        {
            var form = new DiscoveryForm
            {
                Splash = wantSplash,
                Device = device,
                initstrategy = globalsettings.initStrategy,
                DiscoverSerial = globalsettings.DiscoverSerial
            };
            form.ButtonTerminal.Visible = showTerminal;
            form.ButtonAbort.Visible = showExit;
            form.ButtonOptions.Visible = showOptions;
            // Null keeps every strategy; otherwise each strategy missing from the array loses its
            // item, e.g. { FindFastest } leaves only "Find Fastest".
            if (initStrategies != null)
            {
                foreach (var name in InitStrategyNames)
                {
                    if (Array.IndexOf(initStrategies, name.Key) < 0)
                        form.checkedListBoxInitStrategy.Items.Remove(name.Value);
                }
            }
            form.ComboBoxBaudrate.SelectedItem = globalsettings.Baudrate.ToString();

            result = form.ShowDialog();
            // OK comes from Connect and Yes from Terminal; any other result returns null and
            // leaves every ref argument except result as it was.
            if (result != DialogResult.OK && result != DialogResult.Yes)
            {
                return null;
            }
            // The choices are written back before connecting, so the caller keeps them even when
            // opening the reader fails below.
            device = form.Device;
            connectiontype = device.Type;
            globalsettings.initStrategy = form.initstrategy;
            globalsettings.Baudrate = int.Parse(form.ComboBoxBaudrate.SelectedItem.ToString());
            globalsettings.DiscoverSerial = form.DiscoverSerial;

            Reader reader = null;
            error = StxEtxError.None;
            var wait = new MessageBoxAsync("Connecting reader\r\nPlease wait...", Application.ProductName, MessageBoxIcon.Information, true);
            try
            {
                // Only Connect tries an initialised open (third argument true). DeviceNotReady is
                // recorded and leaves reader null, so the plain open below runs; any other
                // exception goes to the outer catch.
                if (result == DialogResult.OK)
                {
                    try
                    {
                        reader = new Reader(device, globalsettings.initStrategy, true, globalsettings.Baudrate);
                    }
                    catch (StxEtxException ex) when (ex.Code == StxEtxError.DeviceNotReady)
                    {
                        error = StxEtxError.DeviceNotReady;
                    }
                }
                // Reached for Terminal and for a Connect that hit DeviceNotReady; NoInit marks the
                // reader as opened without initialisation.
                if (reader == null)
                {
                    reader = new Reader(device, globalsettings.initStrategy, false, globalsettings.Baudrate) { NoInit = true };
                }
            }
            catch (Exception ex)
            {
                // The wait box is closed before the error box opens; the caller gets null and
                // Cancel, though device, connectiontype and globalsettings already hold the new
                // choice.
                wait.Close();
                STTMessageBox.Show("Error connecting device", "Details:\r\n" + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                result = DialogResult.Cancel;
                return null;
            }
            wait.Close();
            return reader;
        }

        /// <summary>
        /// Settings are kept per application under HKCU\Software\Quabera; the arguments are the
        /// defaults for a first run.
        /// </summary>
        public static GlobalSettings LoadGlobalSettings(string app, InitStrategy initStrategy, bool discoverSerial)
        {
            var settings = new GlobalSettings { initStrategy = initStrategy, DiscoverSerial = discoverSerial };
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Quabera\" + app))
            {
                // OpenSubKey returns null when the application has never saved settings, and then
                // the argument defaults are returned unchanged.
                if (key != null)
                {
                    // Each value is read as an integer and falls back to its default when absent;
                    // DiscoverSerial is true for any nonzero value.
                    settings.initStrategy = (InitStrategy)(int)key.GetValue("InitStrategy", (int)initStrategy);
                    settings.Baudrate = (int)key.GetValue("Baudrate", settings.Baudrate);
                    settings.DiscoverSerial = (int)key.GetValue("DiscoverSerial", discoverSerial ? 1 : 0) != 0;
                }
            }
            return settings;
        }

        public static void SaveGlobalSettings(GlobalSettings settings, string app)
        {
            // CreateSubKey opens the key or creates it on the first save; the enum and the bool
            // are stored as integers, the bool as 1 or 0, which is what LoadGlobalSettings reads
            // back.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Quabera\" + app))
            {
                key.SetValue("InitStrategy", (int)settings.initStrategy);
                key.SetValue("Baudrate", settings.Baudrate);
                key.SetValue("DiscoverSerial", settings.DiscoverSerial ? 1 : 0);
            }
        }
    }
}
