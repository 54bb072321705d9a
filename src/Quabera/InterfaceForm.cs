/*
 * Modal WinForms dialog that reads a reader's interface configuration through StxEtx requests,
 * lets the user edit the RS232, USB, network, RNDIS and wireless settings, and writes them back.
 * On load it queries hardware feature bitmasks and the current settings, and falls back to assumed
 * support when firmware rejects a query; it then shows, hides or disables groups to match. OK
 * validates the fields, copies them into a Settings value and hands that to a BackgroundWorker.
 * The worker writes each setting, freezes the settings on the reader, and can then reset,
 * rediscover and reconnect the device. The dialog may replace its Reader during a WiFi scan or
 * after a reset, and the static Show methods return the new Reader or Device through ref and out
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Quabera
{
    public partial class InterfaceForm : Form
    {
        #region -------- Helper Class Definitions --------

        /// <summary>
        /// Interface kinds with their bit in the HW_INTERFACES bitmask.
        /// </summary>
        private class HardwareInterface
        {
            /// <summary>
            /// Each instance pairs one HW_INTERFACE_* bit with a display name; each of these bits
            /// is a single distinct power of two, so membership in a mask is a plain bit test.
            /// </summary>
            public static readonly HardwareInterface RS232 = new HardwareInterface(HW_INTERFACE_RS232, "RS232");
            public static readonly HardwareInterface USB = new HardwareInterface(HW_INTERFACE_USB, "USB");
            public static readonly HardwareInterface Ethernet = new HardwareInterface(HW_INTERFACE_ETHERNET, "Ethernet");
            public static readonly HardwareInterface Bluetooth = new HardwareInterface(HW_INTERFACE_BT, "Bluetooth");
            public static readonly HardwareInterface WIFI = new HardwareInterface(HW_INTERFACE_WIFI, "WiFi");

            /// <summary>
            /// This order fixes the order that GetSupported and GetAllInterfaces yield, which makes
            /// WirelessOpMode.GetSupported list Bluetooth before WiFi Client.
            /// </summary>
            private static readonly HardwareInterface[] interfaces = new[] { RS232, USB, Ethernet, Bluetooth, WIFI };

            private readonly ushort _numValue;
            private readonly string _name;


            // ------------------ Constructor -------------------------

            private HardwareInterface(ushort numValue, String name)
            {
                this._numValue = numValue;
                this._name = name;
            }

            // ------------------ Methods -------------------------

            internal bool IsPartOfSupportedInterfaces(uint _supportedInterfaces)
            {
                // True only when every bit of this interface's value is set in the mask. For
                // example, a mask of 0x07 makes RS232 (0x01), USB (0x02) and Ethernet (0x04) true
                // and Bluetooth (0x08) false.
                return (this._numValue & _supportedInterfaces) == this._numValue;
            }

            public override string ToString()
            {
                return this._name;
            }

            // ----------- static helper methods -------------

            public static IEnumerable<HardwareInterface> GetAllInterfaces()
            {
                return interfaces.AsEnumerable();
            }

            /// <summary>
            /// Yields the interfaces whose bit is set in the given mask, in array order; the query
            /// is lazy and runs only when it is enumerated.
            /// </summary>
            public static IEnumerable<HardwareInterface> GetSupported(uint supportedInterfaces)
            {
                return interfaces.Where(i => (i.IsPartOfSupportedInterfaces(supportedInterfaces)));
            }

            internal static HardwareInterface FromNumValue(ushort value)
            {
                // Returns null when no interface has exactly this value, so a combined mask such
                // as 0x03 yields null rather than RS232 or USB.
                return interfaces.Where(i => i._numValue == value).FirstOrDefault();
            }

            /// <summary>
            /// Only serial, USB and TCP/IP connections map to an interface here; any other type,
            /// Bluetooth included, throws ArgumentException.
            /// </summary>
            internal static HardwareInterface FromConnectionType(ConnectionType connType)
            {
                switch (connType)
                {
                    case ConnectionType.Serial: return RS232;
                    case ConnectionType.Usb: return USB;
                    case ConnectionType.TcpIp: return Ethernet;
                    default: throw new ArgumentException();
                }
            }

            internal ConnectionType ToConnectionType()
            {
                // Casts the interface bit straight to ConnectionType, so the result is the enum
                // member whose numeric value equals that bit.
                return (ConnectionType)this._numValue;
            }


        }

        /**
         * Class that represents possible USB modes.
         * Structured as 2 lists of modes, one list per values used for 
         * - Hardware Features Supported Usb Interface Modes and 
         * - Usb Interface Mode user settings 
         */
        private class UsbMode
        {
            /// <summary>
            /// Array order matters: FromInterfaceSettingsValue indexes this array with the settings
            /// value minus one, so entry n must carry GLS_USB_MODE value n+1.
            /// </summary>
            private static readonly UsbMode[] usbModes = new UsbMode[] {
                new UsbMode(GLS_USB_MODE_CDC, "USB CDC"),
                new UsbMode(GLS_USB_MODE_CDC_HID, "USB CDC + HID"),
                new UsbMode(GLS_USB_MODE_HID, "USB HID"),
                new UsbMode(GLS_USB_MODE_CDC_MSD, "USB CDC + MSD"),
                new UsbMode(GLS_USB_MODE_RNDIS, "USB TCP/IP"),
                new UsbMode(GLS_USB_MODE_RNDIS_HID, "USB TCP/IP + HID"),
                new UsbMode(GLS_USB_MODE_RNDIS_MSD, "USB TCP/IP + MSD"),
                };

            /// <summary>
            /// Bit in the HW_USBMODES feature mask, derived from the settings value; for example
            /// GLS_USB_MODE_RNDIS (5) gives 0x10.
            /// </summary>
            private readonly byte _hardwareFeatureMode;
            private readonly byte _interfaceSettingMode;
            private readonly string _displayStr;

            public ushort InterfaceSettingsValue { get { return _interfaceSettingMode; } }
            /// <summary>
            /// HID and TCP/IP capability come from the display text, so renaming an entry changes
            /// which controls EnableControlsAccordingSelectedUsbMode enables and which settings
            /// WorkerCommitChanges writes.
            /// </summary>
            public bool IncludesHID { get { return _displayStr.Contains("HID"); } }
            public bool IncludesTcpIp { get { return _displayStr.Contains("TCP/IP"); } }

            private UsbMode(byte interfaceMode, string displayStr)
            {
                this._hardwareFeatureMode = InterfaceValue2HwValue(interfaceMode);
                this._interfaceSettingMode = interfaceMode;
                this._displayStr = displayStr;
            }

            public bool IsPartOfHardwareFeatures(uint supportedHardwareFeatures)
            {
                // Same all-bits test as for interfaces; with the single-bit values from
                // InterfaceValue2HwValue, a mode is offered only if its own bit is set in the
                // hardware mask.
                return (this._hardwareFeatureMode & supportedHardwareFeatures) == this._hardwareFeatureMode;
            }

            public override string ToString()
            {
                return this._displayStr;
            }

            // ----- static helper methods ------

            public static IEnumerable<UsbMode> GetAllModes()
            {
                return usbModes.AsEnumerable();
            }

            internal static byte InterfaceValue2HwValue(int settingsValue)
            {
                if (settingsValue > 0 && settingsValue <= 8)
                {
                    // Subtraction binds tighter than the shift, so this is 1 << (settingsValue -
                    // 1): 1 gives 0x01, 5 gives 0x10 and 7 gives 0x40, matching the HW_USB_MODE_*
                    // constants.
                    return (byte)(1<<settingsValue-1);
                }
                // Values outside 1..8, including 0, map to no bit.
                return 0;
            }

            internal static UsbMode FromInterfaceSettingsValue(int settingsValue)
            {
                // Settings value 3 reads usbModes[2], the USB HID entry. A value of 0, or one
                // above the array length, returns null, which callers treat as an unknown USB
                // mode.
                var i = settingsValue - 1;
                if (i >= 0 && i < usbModes.Count())
                {
                    var mode = usbModes[i];
                    // Guards the rule that each index equals its value minus one; reordering the
                    // array without renumbering makes every lookup of a shifted entry throw.
                    if (mode._interfaceSettingMode != settingsValue)
                    {
                        throw new ApplicationException("Invalid USB modes array definition.");
                    }
                    return mode;
                }
                return null;
            }

        }

        /// <summary>
        /// Keyboard layout choice for USB HID. Code is the value stored under GLS_USB_HID_CC, and
        /// it is compared with the read setting to preselect an item.
        /// </summary>
        private class HidCC
        {
            public ushort Code;
            public string Lang;
            public string Cc;
            public HidCC(ushort code, string lang, string cc)
            {
                this.Code = code;
                this.Lang = lang;
                this.Cc = cc;
            }
            public override string ToString()
            {
                // Text shown in the combo box, e.g. "Deutsch (de-DE)".
                return Lang + " (" + Cc + ")";
            }
        }

        /// <summary>
        /// Wireless operation modes keyed by the byte stored under KEY_WIRELESS_OP_MODE; the form
        /// compares the shared static instances by reference throughout.
        /// </summary>
        private class WirelessOpMode
        {
            public static readonly WirelessOpMode Off = new WirelessOpMode(0, "Off (Data output is done via USB)");
            public static readonly WirelessOpMode Bluetooth = new WirelessOpMode(1, "Bluetooth");
            public static readonly WirelessOpMode WifiClient = new WirelessOpMode(2, "WiFi Client");
            public static readonly WirelessOpMode WifiAccessPoint = new WirelessOpMode(3, "WiFi Access Point");

            /// <summary>
            /// Only these four values can be read back. FromNumValue throws for anything else.
            /// </summary>
            private static readonly Dictionary<byte, WirelessOpMode> allModes = new Dictionary<byte, WirelessOpMode>() {
                                                                                                { Off.NumValue, Off },
                                                                                                { Bluetooth.NumValue, Bluetooth },
                                                                                                { WifiClient.NumValue, WifiClient },
                                                                                                { WifiAccessPoint.NumValue, WifiAccessPoint } };


            private readonly string _displayStr;

            /// <summary>
            /// Off is always offered first. Bluetooth and WiFi Client follow only if their
            /// interface bit is set, in HardwareInterface order. The access point mode is never
            /// offered, so a reader already in that mode has no matching combo box item.
            /// </summary>
            public static IEnumerable<WirelessOpMode> GetSupported(uint supportedHardwareFeatures)
            {
                yield return Off;
                foreach (var i in HardwareInterface.GetSupported(supportedHardwareFeatures))
                {
                    if (i == HardwareInterface.Bluetooth)
                    {
                        yield return Bluetooth;
                    }
                    else if (i == HardwareInterface.WIFI)
                    {
                        yield return WifiClient;
                    }
                }

            }

            internal static WirelessOpMode FromNumValue(byte numValue)
            {
                if (allModes.ContainsKey(numValue))
                    return allModes[numValue];

                throw new ArgumentException("Invalid wireless op mode");
            }

            public byte NumValue { get; private set; }

            private WirelessOpMode(byte numValue, string name)
            {
                this.NumValue = numValue;
                this._displayStr = name;
            }


            public override string ToString()
            {
                return this._displayStr;
            }
        }

        #endregion -------- /Helper Class Definitions --------


        // ----- Interface Settings ----
        private uint _supportedInterfaces;   // bitmask of HwFeatures values hinting at supported interfaces, set by ReadSupportedInterfacesAndSettings()
        private uint _unknownInterfaceSupport; // bitmask of ConnectionType values hinting at interfaces whose support is unknown, e.g default-assumed, 0 if nothing unknown

        private uint _supportedHwUsbModes;  // bitmask of HwUsbModes values, set by ReadSupportedInterfacesAndSettings()

        /// <summary>
        /// USB mode values as stored under GLS_USB_MODE. Each equals its 1-based position in
        /// UsbMode.usbModes and the shift count plus one for its hardware bit.
        /// </summary>
        private const int GLS_USB_MODE_CDC = 1;
        private const int GLS_USB_MODE_CDC_HID = 2;
        private const int GLS_USB_MODE_HID = 3;
        private const int GLS_USB_MODE_CDC_MSD = 4;
        private const int GLS_USB_MODE_RNDIS = 5;
        private const int GLS_USB_MODE_RNDIS_HID = 6;
        private const int GLS_USB_MODE_RNDIS_MSD = 7;

        // ----- Hardware Features (ro) ----

        private const byte HW_USBMODES = 0x05;
        /// <summary>
        /// Key of the hardware feature bitmask that lists interfaces; its bits are the
        /// HW_INTERFACE_* values below.
        /// </summary>
        private const byte HW_INTERFACES = 0x06;
        private const byte HW_INTERFACE_RS232 = 0x01;
        private const byte HW_INTERFACE_USB = 0x02;
        private const byte HW_INTERFACE_ETHERNET = 0x04;
        private const byte HW_INTERFACE_BT = 0x08;
        private const byte HW_INTERFACE_WIFI = 0x10;
        /// <summary>
        /// HW_USBMODES bits that the form tests directly; each is 1 &lt;&lt; (GLS_USB_MODE_* - 1),
        /// so for example RNDIS_HID (6) gives 0x20.
        /// </summary>
        private const byte HW_USB_MODE_CDC = 0x01;
        private const byte HW_USB_MODE_TCPIP = 0x10;
        private const byte HW_USB_MODE_TCPIP_HID = 0x20;
        private const byte HW_USB_MODE_TCPIP_MSD = 0x40;

        // ----- Global Settings (rw) ----
        private const byte GLS_UARTH_BAUD = 0x01;
        /// <summary>
        /// Each IP setting spans two 16-bit keys: the key given here holds the first two octets and
        /// key + 1 holds the last two, as ReadSettingIp and WriteSettingIp assume.
        /// </summary>
        private const byte GLS_IPADDR_MSW = 0x0E;
        private const byte GLS_NETMASK_MSW = 0x10;
        private const byte GLS_GATEWAY_MSW = 0x12;
        private const byte GLS_TCP_PORT = 0x14;
        private const byte GLS_USB_MODE = 0x28;
        private const byte GLS_USB_HID_CC = 0x31;
        /// <summary>
        /// Holds only the third octet of the RNDIS network 192.168.x.0, matching the labels placed
        /// around RndisNetAddrSection3TextBox.
        /// </summary>
        private const byte GLS_RNDIS_NETADDR = 0x52;
        // 0: off, 1: USB_CDC, 2: USB_CDC+HID, 3: USB_HID, 4: USB_CDC+MSD (if SD card is inserted), 5: USB_RNDIS, 6: USB_RNDIS + HID, 7: USB_RNDIS + MSD
        private const byte KEY_WIFI_SSID = 0x01;
        /// <summary>
        /// Wireless keys go through their own 10A0/10a1 requests, not the 102a/102b global setting
        /// requests.
        /// </summary>
        private const byte KEY_WIFI_PASSWORD = 0x02;
        private const byte KEY_WIRELESS_OP_MODE = 0x03;

        private const uint MINIMUM_USB_MODE_SUPPORT = HW_USB_MODE_CDC;

        #region ----- Form fields

        /// <summary>
        /// Replaced whenever the device restarts: set to null after a reset and reassigned by
        /// ReconnectToReader. The public Show methods hand its final value back to the caller.
        /// </summary>
        private Reader _reader;
        /// <summary>
        /// Device found again after a reset with rediscovery; when it is set, ReconnectToReader
        /// opens it directly instead of asking the user to reconnect.
        /// </summary>
        private Device _restartedDevice;
        private Device _selectedDevice;
        private Settings _settings;   // read interface settings
        /// <summary>
        /// Live network configuration read from the reader, or the one returned by WlanForm after a
        /// scan; null when the firmware cannot report it.
        /// </summary>
        private NetworkInterfaceConfig _netConfig;

        private System.ComponentModel.BackgroundWorker _worker;
        /// <summary>
        /// Progress box reused for each stage. Each stage creates a new one and closes it, and
        /// WorkerFinished closes the last one on both success and error.
        /// </summary>
        private MessageBoxAsync _msgBox;
        private GlobalSettings _globalSettings;
        /// <summary>
        /// SSID to show when WiFi Client is selected again. A scan updates it, while
        /// _settings.wifiSsid keeps the value read from the reader.
        /// </summary>
        private string _currWifiSsid;
        /// <summary>
        /// Only a WlanForm scan sets this; without it, choosing a different SSID fails
        /// HaveValidSettings.
        /// </summary>
        private string _currWifiPassword;

        /// <summary>
        /// Read timeout captured at construction and applied again to a Reader rebuilt from a
        /// rediscovered device.
        /// </summary>
        private readonly int _readerUsualReadTimeout;
        private readonly bool _wantReset;
        private readonly bool _wantDeviceRediscovery;
        private readonly bool _wantReconnect;

        #endregion ---- /Form fields

        // ------ Form lifecycle handling ------

        /**
         * Constructor
         */
        private InterfaceForm(GlobalSettings globalSettings, Reader reader, Device selectedDevice, bool wantReset, bool wantDeviceRediscovery, bool wantReconnect)
        {
            // Must run first, because every later statement touches controls that it creates.
            InitializeComponent();
            this._globalSettings = globalSettings;
            this._reader = reader;
            this._readerUsualReadTimeout = this._reader.ReadTimeout;
            this._wantReset = wantReset;
            this._selectedDevice = selectedDevice;
            // Reconnecting only happens after a reset, so wantReconnect is ignored when wantReset
            // is false.
            if (this._wantReset)
                this._wantReconnect = wantReconnect;
            else
                this._wantReconnect = false;
            this._wantDeviceRediscovery = wantDeviceRediscovery;

            // These codes are compared with the GLS_USB_HID_CC value read from the reader; a code
            // not listed here leaves the layout unselected.
            HidCcComboBox.Items.Add(new HidCC(0x0000, "English (default)", "en-US"));
            HidCcComboBox.Items.Add(new HidCC(0x0021, "Français", "fr-FR"));
            HidCcComboBox.Items.Add(new HidCC(0x0031, "Deutsch", "de-DE"));

            // Scanning is blocked while the connection runs over Bluetooth;
            // WifiClientPanel_MouseMove shows the reason when the pointer hovers over the button.
            if (this._reader.Device.Type == ConnectionType.Bluetooth)
                this.SelectSsidButton.Enabled = false;
        }

        /**
         * Form Load Event Handler
         */
        private void InterfaceForm_Load(object sender, EventArgs e)
        {
            // Order matters. The reads set the support masks and _settings. The combo box must be
            // filled before FillUiWithReadSettings selects the read USB mode. Visibility and
            // enabling come after all values are in place, and the size is fitted last, once
            // hidden groups have collapsed the flow layout.
            ReadSupportedInterfacesAndSettings();

            FillComboBoxWithSupportedUsbModes();
            FillUiWithReadSettings();

            HideSettingsForInterfacesNotSupported();
            DisableSettingsForInterfacesWhereSupportIsUnknown();
            // Called explicitly because selecting the read mode above raises SelectedIndexChanged
            // only when the selection actually changes; for example, it does not fire when the
            // reader's USB mode is unknown.
            EnableControlsAccordingSelectedUsbMode();
            AdjustWindowSize();
        }

        private void WifiClientPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // A disabled button receives no mouse events, so the parent panel's MouseMove shows
            // the explanatory tooltip whenever the pointer is inside the button's bounds.
            if (!this.SelectSsidButton.Enabled)
            {
                if (this.SelectSsidButton.Bounds.Contains(e.Location))
                {
                    var panel = sender as Panel;
                    // Converts the panel-relative pointer position into button-relative
                    // coordinates by way of screen coordinates, because ToolTip.Show expects a
                    // point relative to the given control; half a cursor height is added so the
                    // tip sits below the pointer.
                    var tooltipLocation = this.SelectSsidButton.PointToClient(panel.PointToScreen(e.Location));
                    tooltipLocation.Y += Cursor.Current.Size.Height / 2;
                    this.SelectSsidButtonToolTip.Show("WiFi access point scanning is not possible, because the application is currently connected to the reader via Bluetooth.\r\n" +
                        "For WiFi access point selection please connect the reader using USB port instead.", this.SelectSsidButton, tooltipLocation);
                }
                else
                {
                    this.SelectSsidButtonToolTip.Hide(this.SelectSsidButton);
                }
            }
        }

       
        private void AdjustWindowSize()
        {
            // Fits the form to the auto-sized flow panel plus a 40-pixel margin, so groups hidden
            // at load make the dialog smaller.
            this.Height = this.flowLayoutPanel.Location.Y + this.flowLayoutPanel.Height + 40;
        }

        /// <summary>
        /// False as soon as HW_INTERFACES could not be read, because that sets all 32 bits, and
        /// AssumeInterfaceSupport clears only the bits of the types it is given.
        /// </summary>
        private bool AreSupportedInfacesKnown { get { return _unknownInterfaceSupport == 0; } }

        private bool IsRndisSupported {
            // True if the hardware offers any of the three TCP/IP (RNDIS) USB modes; each term
            // tests a single bit.
            get { return ((_supportedHwUsbModes & HW_USB_MODE_TCPIP) == HW_USB_MODE_TCPIP) || ((_supportedHwUsbModes & HW_USB_MODE_TCPIP_HID) == HW_USB_MODE_TCPIP_HID) || ((_supportedHwUsbModes & HW_USB_MODE_TCPIP_MSD) == HW_USB_MODE_TCPIP_MSD); }
        }

        /// <summary>
        /// Valid third octets are 0..255, and ReadSettingRndisNetAddr returns -1 when the firmware
        /// rejects the key. When RNDIS is unsupported the field is never read and keeps the struct
        /// default 0, so this property is then true as well.
        /// </summary>
        private bool HaveRndisNetAddrRetrieved { get { return _settings.rndisNetAddrSection3 >= 0 && _settings.rndisNetAddrSection3 < 256; } }

        /**
         * Queries the reader for supported interfaces (in normal mode) and current settings.
         */
        private void ReadSupportedInterfacesAndSettings()
        {
            // Suspends smart reading before the request sequence below is sent to the reader.
            _reader.SmartRead.Suspend();
            // try do read the supported interfaces
            try
            {
                _supportedInterfaces = ReadHardwareFeature(HW_INTERFACES);
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
            {
                // When the firmware rejects the key, every bit is marked unknown, and the
                // interface the application is currently connected through is assumed to be
                // supported.
                this._unknownInterfaceSupport = UInt32.MaxValue;
                AssumeInterfaceSupport(_reader.Device.Type);
            }

            // try to read the supported USB interface modes, if NOT recognized this might indicate the case when
            // supported interfaces are unknown, so we decide does reader supports USB based on retrieval of those info
            try
            {
                // A successful USB modes read shows that the reader has USB, which is recorded as
                // assumed support when interface support is otherwise unknown.
                _supportedHwUsbModes = ReadHardwareFeature(HW_USBMODES);
                if (!AreSupportedInfacesKnown)
                {
                    AssumeInterfaceSupport(ConnectionType.Usb);
                }
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
            {
                errorProvider.SetError(UsbInterfaceModeComboBox, "Current device firmware does not provide retrieving supported USB modes from device; a firmware update is required!\r\nOnly default modes are available for selection meanwhile.");
                // The fallback keeps CDC as the only offered mode, so the combo box is not left
                // empty; other error codes are not caught here.
                _supportedHwUsbModes = HW_USB_MODE_CDC;
            }

            // read current settings
            ReadSettings();
            // step: read network interface config
            ReadCurrNetworkInterfaceConfig();
        }

        /**
         * Adds given type to supported interface list although it was not actually listed as supported; assumes support
         */
        private void AssumeInterfaceSupport(ConnectionType type)
        {
            // unmark connTypes flag in _unknownInterfaceSupport where it was already set
            uint connTypes = (uint)type;
            // Clears the type's bits from the unknown mask and adds them to the supported mask.
            // ORing in the complement of the unknown mask only clears bits that are already clear,
            // so the net effect is unknown &= ~type.
            connTypes |= ~_unknownInterfaceSupport;
            _unknownInterfaceSupport &= ~connTypes;
            _supportedInterfaces |= (uint)type;

        }

        /**
         * Queries the connected reader for a particular hardware feature.
         */
        private ushort ReadHardwareFeature(byte key)
        {
            string result;
            ushort value = 0;

            // The request is "1029" followed by the key as two hex digits, e.g. "102906" for
            // HW_INTERFACES. A reply of exactly 8 characters carries the value in its last four
            // hex digits; any other reply yields 0.
            result = this._reader.StxEtxRequest("1029" + key.ToString("X2"));
            // value always 4 chars if no error
            if (result.Length == 8)
            {
                value = UInt16.Parse(result.Substring(4), System.Globalization.NumberStyles.HexNumber);
            }
            return value;
        }

        /**
         * Queries the connected reader for interface settings (in normal mode).
         */
        private void ReadSettings()
        {

            // A new struct is built on each load; fields not read below keep their defaults, e.g.
            // rndisNetAddrSection3 stays 0 and wirelessOpMode stays null.
            _settings = new Settings()
            {
                baud = ReadSettingBaudRate(),
                usbMode = UsbMode.FromInterfaceSettingsValue(ReadSetting(GLS_USB_MODE))
            };

            // A recognised USB mode implies USB support when the interface mask could not be read.
            if (_settings.usbMode != null && !AreSupportedInfacesKnown)
            {
                AssumeInterfaceSupport(ConnectionType.Usb);
            }

            _settings.hidcc = ReadSetting(GLS_USB_HID_CC);

            _settings.ipaddress = ReadSettingIpAsIPAddress(GLS_IPADDR_MSW);
            _settings.netmask = ReadSettingIpAsIPAddress(GLS_NETMASK_MSW);
            _settings.gateway = ReadSettingIpAsIPAddress(GLS_GATEWAY_MSW);
            _settings.port = ReadSetting(GLS_TCP_PORT);

            // Read only when the hardware lists an RNDIS mode; otherwise the default 0 stays in
            // place.
            if (IsRndisSupported)
            {
                _settings.rndisNetAddrSection3 = ReadSettingRndisNetAddr();
            }

            if (_settings.ipaddress != null && !_settings.ipaddress.ToString().Equals("0.0.0.0"))
            {
                _settings.haveStaticIpAddress = true;
                if (!AreSupportedInfacesKnown)
                {
                    AssumeInterfaceSupport(ConnectionType.TcpIp);
                }
            }

            // Wireless settings are read only when Bluetooth or WiFi is listed, and the SSID only
            // for WiFi; _currWifiSsid starts out as the stored SSID.
            if (IsSupportedInterface(HardwareInterface.Bluetooth) || IsSupportedInterface(HardwareInterface.WIFI))
            {
                _settings.wirelessOpMode = ReadSettingWirelessOpMode();

                if (IsSupportedInterface(HardwareInterface.WIFI))
                {
                    _currWifiSsid = _settings.wifiSsid = ReadWifiSetting(KEY_WIFI_SSID);
                }
            }

        }

        /**
         * Reads a 16 bit value of a given device setting from reader.
         */
        private ushort ReadSetting(int key)
        {
            string result;
            ushort value = 0;

            // Same reply layout as ReadHardwareFeature but with request "102a"; for example key
            // 0x14 sends "102a14".
            result = this._reader.StxEtxRequest("102a" + key.ToString("X2"));
            // value always 4 chars if no error
            if (result.Length == 8)
            {
                value = UInt16.Parse(result.Substring(4), System.Globalization.NumberStyles.HexNumber);
            }
            return value;
        }

        /**
         * Reads the baud rate setting from reader and returns corresponding value.
         * BEWARE Magic interface setting value decoding.
         */
        private int ReadSettingBaudRate()
        {
            ushort result = ReadSetting(GLS_UARTH_BAUD);

            // The 16-bit setting cannot hold rates above 65535, so two marker values stand for
            // 115200 and 230400. Lower rates are stored as they are, so 0x2580 reads as 9600.
            switch (result)
            {
                case 0xFFFF: return 115200; // vproc 65535
                case 0xFFFE: return 230400; // vproc 65534
            }
            return result;
        }

        private short ReadSettingRndisNetAddr()
        {
            short value;
            try
            {
                // The cast turns raw values above 32767 into negatives, which
                // HaveRndisNetAddrRetrieved then rejects just like the -1 returned for a rejected
                // key.
                value = (short)ReadSetting(GLS_RNDIS_NETADDR);
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.InvalidParameterValue)
            {
                value = -1;
            }
            return value;
        }

        /**
         * Reads an IPAddress from interface settings
         */
        private IPAddress ReadSettingIpAsIPAddress(int key)
        {
            long ip = ReadSettingIp(key);
            try
            {
                return new IPAddress(ip);
            }
            catch (Exception)
            {
                return new IPAddress(0);
            }

        }

        /**
         * Reads an IP Address from interface settings, typically returns an signed long integer (32 bit effective)
         */
        private long ReadSettingIp(int key)
        {
            long ip = 0L;
            // Combines the high word (key) and the low word (key + 1), then reverses the four
            // bytes so the first octet lands in the lowest byte, the order IPAddress(long) reads.
            // Example: words 0xC0A8 and 0x0101 give 0xC0A80101, which reverses to 0x0101A8C0 and
            // is shown as 192.168.1.1.
            long values = (ReadSetting(key) << 16) | (ReadSetting(key + 1));
            for (int i = 0; i < 4; ++i)
            {
                ip = (ip << 8) | ((values >> (8 * i)) & 0xff);
            }
            return ip;
        }


        /**
         * Updates _netConfig with current values
         */
        private bool ReadCurrNetworkInterfaceConfig()
        {
            try
            {
                // Firmware without this function leaves _netConfig null and flags the DHCP option;
                // the DHCP handler then shows 0.0.0.0.
                _netConfig = _reader.SystemControl.GetNetworkInterfaceConfiguration();
            }
            catch (StxEtxException ex) when (ex.Code == StxEtxError.FunctionNotSupported)
            {
                this.errorProvider.SetError(DhcpRadioButton, "A firmware update is required in order to retrieve DHCP network configuration.");
                _netConfig = null;
            }
            return _netConfig != null;
        }

        private WirelessOpMode ReadSettingWirelessOpMode()
        {
                string result;
                byte value = 0;
            result = ReadWifiSetting(KEY_WIRELESS_OP_MODE);

                // A reply of two hex digits is parsed; anything else counts as 0 (Off), and a
                // value above 3 makes FromNumValue throw.
                if (result.Length == 2)
                {
                    value = Byte.Parse(result, System.Globalization.NumberStyles.HexNumber);
                }
                return WirelessOpMode.FromNumValue(value);
        }


        private string ReadWifiSetting(byte key)
        {
            var result = this._reader.StxEtxRequest("10A0" + key.ToString("X2"));
            return result.Substring(4); // skip stx, atn and data length 
        }


        /**
         * Fills the USB interface mode combo box with modes supported by device
         */
        private void FillComboBoxWithSupportedUsbModes()
        {
            // Adds modes in array order when their hardware bit is set. A single offered mode is
            // preselected, which also happens with the CDC-only fallback.
            foreach (UsbMode mode in UsbMode.GetAllModes())
            {
                if (mode.IsPartOfHardwareFeatures(_supportedHwUsbModes))
                {
                    UsbInterfaceModeComboBox.Items.Add(mode);
                }
            }
            // if only one item, select it
            if (UsbInterfaceModeComboBox.Items.Count == 1)
            {
                UsbInterfaceModeComboBox.SelectedIndex = 0;
            }
        }

        private void HideSettingsForInterfacesNotSupported()
        {
            // While interface support is unknown, only the RNDIS group's visibility is set here;
            // DisableSettingsForInterfacesWhereSupportIsUnknown disables the uncertain groups
            // instead.
            if (!AreSupportedInfacesKnown)
            {
                RndisGroupBox.Visible = IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
                return;
            }

            // hide settings for unsupported interfaces
            if (!IsSupportedInterface(HardwareInterface.RS232))
            {
                this.Rs232GroupBox.Visible = false;
            }

            if (!IsSupportedInterface(HardwareInterface.USB))
            {
                this.UsbGroupBox.Visible = false;
            }

            // The network group also serves WiFi Client mode, so it stays visible when the reader
            // has Ethernet or any RNDIS mode, or is set to WiFi Client.
            if (!IsSupportedInterface(HardwareInterface.Ethernet) && !IsRndisSupported && _settings.wirelessOpMode != WirelessOpMode.WifiClient)
            {
                NetworkGroupBox.Visible = false;
            }
            else
            {
                EthernetGroupBox.Visible = IsSupportedInterface(HardwareInterface.Ethernet) || (_settings.wirelessOpMode == WirelessOpMode.WifiClient);
                RndisGroupBox.Visible = IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
            }

            if (!IsSupportedInterface(HardwareInterface.Bluetooth) && !IsSupportedInterface(HardwareInterface.WIFI))
            {
                WirelessGroupBox.Visible = false;
            }
        }

        private void AdjustNetworkGroupBoxHeight()
        {
            // Sets the group height to the inner flow panel's height plus 25 pixels, so hiding the
            // Ethernet or RNDIS group makes the network section smaller.
            NetworkGroupBox.Height = NetworkFlowLayoutPanel.Height + 25;
        }

        private void DisableSettingsForInterfacesWhereSupportIsUnknown()
        {
            // dis- possibly update for old inconsistency of FW; newer version retrieves supported USB interface modes but for older FW we have to derive info from existing info
            if (!HaveRndisNetAddrRetrieved)
            {
                // This runs even when support is known: a reader with RNDIS whose firmware
                // rejected GLS_RNDIS_NETADDR has the RNDIS group disabled and flagged.
                this.RndisGroupBox.Enabled = false;
                this.errorProvider.SetError(this.RndisNetAddrPanel, "A firmware update is required in order to retrieve RNDIS network address.");
            }
            if (AreSupportedInfacesKnown)
                return;

            // at this point supported interface retrieval is unsuccessful for some reason, so we check if it at all implies modification of UI
            // disable interface settings that are unknown in terms of interface usage
            if (IsInterfaceSupportUnknown(ConnectionType.Serial))
            {
                // RS232 is only flagged, not disabled, so its baud rate stays editable.
                this.errorProvider.SetError(this.Rs232GroupBox, "A firmware update is required in order to detect whether device supports connection via RS232. ");
            }

            if (IsInterfaceSupportUnknown(ConnectionType.Usb))
            {
                // The USB and TCP/IP groups are disabled as well as flagged.
                this.UsbGroupBox.Enabled = false;
                this.errorProvider.SetError(this.UsbGroupBox, "A firmware update is required in order to detect whether device supports connection via USB. ");
            }

            if (IsInterfaceSupportUnknown(ConnectionType.TcpIp))
            {
                this.EthernetGroupBox.Enabled = false;
                this.errorProvider.SetError(this.NetworkGroupBox, "A firmware update is required in order to detect whether device supports connection via TCP/IP. ");
            }
        }

        private void StaticRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both check and uncheck, so this call also disables the
            // address fields when DHCP takes over. When the reader's live configuration is static,
            // its values replace the ones from the stored settings.
            ToggleEthernetControls(true);
            if (_netConfig != null && !_netConfig.IsDhcp)
            {
                this.IPTextBox.Text = _netConfig.IpAddress.ToString();
                this.NetmaskTextBox.Text = _netConfig.NetworkMask.ToString();
                this.GatewayTextBox.Text = _netConfig.DefaultGateway.ToString();
            }
        }

        /**
         * Prepares form for presenting current settings and device's supported interfaces.
         */
        private void FillUiWithReadSettings()
        {
            // select radiobutton for current baud rate
            if (IsSupportedInterface(HardwareInterface.RS232))
            {
                // Items are strings, so the read integer is matched by its text; a rate not in the
                // list, such as 230400, matches no item.
                this.BaudRateComboBox.SelectedItem = _settings.baud.ToString();
            }

            // do only if we are able to detect UsbModes
            if (_settings.usbMode != null)
            {
                // Selecting a new item raises SelectedIndexChanged, which updates the HID and
                // TCP/IP controls before the rest of the UI is filled.
                this.UsbInterfaceModeComboBox.SelectedItem = _settings.usbMode;
                if (IsRndisSupported)
                {
                    if (HaveRndisNetAddrRetrieved)
                    {
                        this.RndisNetAddrSection3TextBox.Text = _settings.rndisNetAddrSection3.ToString();
                    }
                    // The port is shown for RNDIS as well; FillUiWithNetworkSettings sets it again
                    // when Ethernet or wireless applies.
                    this.PortTextBox.Text = _settings.port.ToString();
                }
            }

            // Network settings
            if (IsSupportedInterface(HardwareInterface.Ethernet))
            {
                FillUiWithNetworkSettings("Ethernet");
            }

            // Wireless settings
            if (IsSupportedInterface(HardwareInterface.Bluetooth) || IsSupportedInterface(HardwareInterface.WIFI))
            {
                // Selecting the stored mode raises WirelessOpModeComboBox_SelectedIndexChanged,
                // which adjusts the network section; when Ethernet is present too, the call below
                // still leaves the group labelled "WiFi".
                foreach (var opMode in WirelessOpMode.GetSupported(_supportedInterfaces))
                    WirelessOpModeComboBox.Items.Add(opMode);
                WirelessOpModeComboBox.SelectedItem = _settings.wirelessOpMode;
                FillUiWithNetworkSettings("WiFi");

                if (_settings.wirelessOpMode == WirelessOpMode.WifiClient)
                {
                    this.WifiSsidTextBox.Text = _settings.wifiSsid;
                    this.WifiClientPanel.Visible = true;
                }
                else
                {
                    this.WifiClientPanel.Visible = false;
                }
            }
        }

        private void FillUiWithNetworkSettings(string groupBoxText)
        {
            this.EthernetGroupBox.Text = groupBoxText;
            // haveStaticIpAddress comes from a non-zero stored address. Otherwise DHCP is
            // selected, and the address boxes keep their current text.
            if (_settings.haveStaticIpAddress)
            {
                this.StaticRadioButton.Select();
                this.IPTextBox.Text = _settings.ipaddress.ToString();
                this.NetmaskTextBox.Text = _settings.netmask.ToString();
                this.GatewayTextBox.Text = _settings.gateway.ToString();
            }
            else
            {
                this.DhcpRadioButton.Select();
            }
            this.PortTextBox.Text = _settings.port.ToString();
            // Recomputes the enabled states after the radio choice, so the address boxes are
            // editable only when Static is chosen.
            ToggleEthernetControls(true);
        }

        private void FillUiWithNetworkSettings(NetworkInterfaceConfig netConfig)
        {
            // Used after a WiFi scan: a missing configuration counts as static, and if any address
            // is missing all three boxes show 0.0.0.0.
            if (netConfig != null && netConfig.IsDhcp)
            {
                this.DhcpRadioButton.Select();
            }
            else
            {
                this.StaticRadioButton.Select();
            }

            if (netConfig != null &&
                netConfig.IpAddress != null &&
                netConfig.NetworkMask != null &&
                netConfig.DefaultGateway != null)
            {

                this.IPTextBox.Text = netConfig.IpAddress.ToString();
                this.NetmaskTextBox.Text = netConfig.NetworkMask.ToString();
                this.GatewayTextBox.Text = netConfig.DefaultGateway.ToString();
            }
            else
            {
                this.IPTextBox.Text = "0.0.0.0";
                this.NetmaskTextBox.Text = "0.0.0.0";
                this.GatewayTextBox.Text = "0.0.0.0";
            }
        }

        /**
         * Determines whether given interface is supported by reader based on current sate.
         */
        private bool IsSupportedInterface(HardwareInterface hwInterface)
        {
            return hwInterface.IsPartOfSupportedInterfaces(_supportedInterfaces);
        }

        /**
         * Determines whether given connection type is part of _unknownInterfaceSupport.
         */
        private bool IsInterfaceSupportUnknown(ConnectionType connType)
        {
            // All bits of the type must still be flagged; after a failed interface read, every
            // type starts flagged until AssumeInterfaceSupport clears it.
            return (_unknownInterfaceSupport & (uint)connType) == (uint)connType;
        }

        private void UsbInterfaceModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableControlsAccordingSelectedUsbMode();
        }

        private void EnableControlsAccordingSelectedUsbMode()
        {
            UsbMode selectedMode = (UsbMode)UsbInterfaceModeComboBox.SelectedItem;
            if (selectedMode != null)
            {
                // The layout combo box is active only for modes whose name contains "HID". It then
                // selects again the layout read from the reader, and it is cleared otherwise.
                HidCcComboBox.Enabled = selectedMode.IncludesHID;
                if (HidCcComboBox.Enabled)
                {
                    foreach (var o in HidCcComboBox.Items)
                    {
                        var hidcc = o as HidCC;
                        // Keeps the current selection when no listed code equals the read value.
                        if (hidcc.Code == _settings.hidcc)
                        {
                            this.HidCcComboBox.SelectedItem = hidcc;
                            break;
                        }
                    }
                }
                else
                {
                    HidCcComboBox.SelectedIndex = -1;
                }

                Boolean tcpIpSupported = selectedMode.IncludesTcpIp;
                // The network group stays enabled for Ethernet or WiFi readers even when the USB
                // mode has no TCP/IP; the RNDIS part also needs the third octet to have been read.
                Boolean groupStateTcpIp = tcpIpSupported || IsSupportedInterface(HardwareInterface.Ethernet) || IsSupportedInterface(HardwareInterface.WIFI); 

                this.RndisGroupBox.Enabled = tcpIpSupported && HaveRndisNetAddrRetrieved;

                NetworkGroupBox.Enabled = groupStateTcpIp;
            }
        }

        /* Toggles whether Ethernet and Wifi StationIP configuration input fields can be interacted with. */
        private void ToggleEthernetControls(bool enable)
        {
            EthernetGroupBox.Enabled = enable;
            // The address boxes can be edited only while Static is checked; under DHCP they stay
            // disabled and show the reader's values or zeros.
            IPTextBox.Enabled = enable && StaticRadioButton.Checked;
            NetmaskTextBox.Enabled = enable && StaticRadioButton.Checked;
            GatewayTextBox.Enabled = enable && StaticRadioButton.Checked;
            // The port panel follows the group state, not the radio choice.
            PortPanel.Enabled = enable;
        }

        private void DhcpRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (DhcpRadioButton.Checked)
            {
                if (_netConfig != null && _netConfig.IsDhcp)
                {
                    this.IPTextBox.Text = _netConfig.IpAddress.ToString();
                    this.NetmaskTextBox.Text = _netConfig.NetworkMask.ToString();
                    this.GatewayTextBox.Text = _netConfig.DefaultGateway.ToString();
                } else
                {
                    this.IPTextBox.Text = "0.0.0.0";
                    this.NetmaskTextBox.Text = "0.0.0.0";
                    this.GatewayTextBox.Text = "0.0.0.0";
                }
            }
        }

        private void PortTextBox_TextChanged(object sender, EventArgs e)
        {
        }

        private void PortTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var textBox = sender as TextBox;
            // Blocks any key that is neither a control character nor a digit, and once five
            // characters are present blocks everything except backspace; 65535 is the longest
            // port, and CheckPortTextBox checks the range.
            if (!(char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar)) || textBox.Text.Length >= 5 && !IsBackspace(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void IPTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var textBox = sender as TextBox;


            // Control keys and backspace always pass, and any other key must be a digit or a dot.
            // When the box is not empty, the text as it would look after the key is checked
            // against the partial-IP patterns; e.g. typing "5" after "192.16" gives "192.165",
            // which passes.
            if (char.IsControl(e.KeyChar) || IsBackspace(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (!IsDigitOrDot(e.KeyChar))
            {
                e.Handled = true;
            }
            else if (!string.IsNullOrEmpty(textBox.Text))
            {
                String newText;
                if (textBox.SelectionLength == 0)
                {
                    //no text is selected, insert key press char in the text
                    newText = textBox.Text.Insert(textBox.SelectionStart, e.KeyChar.ToString());
                } else
                {
                    //text is selected, remove the text and place the key press char instead
                    newText = textBox.Text.Substring(0, textBox.SelectionStart);
                    newText += e.KeyChar.ToString();
                    newText += textBox.Text.Substring(textBox.SelectionStart+textBox.SelectionLength);
               }
                // A rejected keystroke is swallowed by setting Handled; for example, a "6" typed
                // after "25" would form "256", which no pattern accepts.
                if (!IsIncompleteIpPattern(newText))
                {
                    e.Handled = true;
                }
            }
        }


        /**
         * Checks whether given input string is valid as partially complete input for an IPv4 adress.
         * See https://www.regextester.com/24 for regex pattern checks.
         */
        private static Boolean IsIncompleteIpPattern(string text)
        {
            // Patterns for one, two, three and four octets typed so far. The first three allow a
            // trailing dot, and the last requires a complete fourth octet. Each octet must be
            // 0..199 or fit [0-2][0-4][0-9] or [0-2][0-5][0-5].
            var tests = new string[] { "(^[0-1]?[0-9]?[0-9]\\.?$)|(^[0-2][0-4][0-9]\\.?$)|(^[0-2][0-5][0-5]\\.?$)",
                                        "((^[0-1]?[0-9]?[0-9]\\.)|(^[0-2][0-4][0-9]\\.)|(^[0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.?$)|([0-2][0-4][0-9]\\.?$)|([0-2][0-5][0-5]\\.?$))",
                                        "((^[0-1]?[0-9]?[0-9]\\.)|(^[0-2][0-4][0-9]\\.)|(^[0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.)|([0-2][0-4][0-9]\\.)|([0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.?$)|([0-2][0-4][0-9]\\.?$)|([0-2][0-5][0-5]\\.?$))",
                                        "((^[0-1]?[0-9]?[0-9]\\.)|(^[0-2][0-4][0-9]\\.)|(^[0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.)|([0-2][0-4][0-9]\\.)|([0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]\\.)|([0-2][0-4][0-9]\\.)|([0-2][0-5][0-5]\\.))(([0-1]?[0-9]?[0-9]$)|([0-2][0-4][0-9]$)|([0-2][0-5][0-5]$))"};
            // The text is accepted if any one pattern matches it.
            foreach (var pattern in tests)
            {
                if (Regex.IsMatch(text, pattern))
                {
                    return true;
                }
            }
            return false;
        }


        private void IPTextBox_TextChanged(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            // Colours the box live while the user types; a partial address such as "10.0" shows
            // red until all four octets are present.
            if (IsValidIp(textBox.Text))
            {
                textBox.BackColor = Color.LightGreen;
            }
            else
            {
                textBox.BackColor = Color.LightCoral;
            }
        }

        private void IPAddrSectionTextBox_TextChanged(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            if (IsValidIpAddrSection(textBox.Text))
            {
                textBox.BackColor = Color.LightGreen;
            }
            else
            {
                textBox.BackColor = Color.LightCoral;
            }
        }

        private void IPTextBox_Validating(object sender, CancelEventArgs e)
        {
            // The gateway box also uses this handler, so it reports the IP address message.
            ValidateOnIpValue(sender as TextBox, "Invalid IP address value");
        }

        private void NetmaskTextBox_Validating(object sender, CancelEventArgs e)
        {
            ValidateOnIpValue(sender as TextBox, "Invalid netmask value");
        }

        private void ValidateOnIpValue(TextBox textBox, String errorMsg)
        {
            if (textBox != null)
            {
                if (!IsValidIp(textBox.Text))
                {
                    this.errorProvider.SetError(textBox, errorMsg);
                    textBox.BackColor = Color.LightCoral;
                }
                else
                {
                    // An empty message clears the error icon.
                    this.errorProvider.SetError(textBox, "");
                    textBox.BackColor = Color.LightGreen;
                }
            }
        }


        public static Boolean IsValidIp(string src)
        {
            int valid = 0;
            // valid IP pattern 1.2.3.4
            string[] tocken = src.Split('.');
            if (tocken.Count() == 4)
            {
                foreach (var item in tocken)
                {
                    if (item.Length > 0)
                    {
                        int val;
                        if (int.TryParse(item, out val))
                        {
                            if (val < 0 || val > 255)
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                        valid++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // The check for validity
            return valid == 4;
        }

        private void IPAddrSectionTextBox_Validating(object sender, CancelEventArgs e)
        {
            var textBox = sender as TextBox;
            // Errors are attached to the panel around the octet box rather than to the box itself.
            if (IsValidIpAddrSection(textBox.Text))
            {
                this.errorProvider.SetError(this.RndisNetAddrPanel, "");
                textBox.BackColor = Color.LightGreen;
            }
            else
            {
                this.errorProvider.SetError(this.RndisNetAddrPanel, "Invalid IP address section value.");
                textBox.BackColor = Color.LightCoral;
            }
        }

        private void IPAddrSectionTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var textBox = sender as TextBox;


            // Same scheme as IPTextBox_KeyPress but for digits only, with the text as it would
            // become checked against 0..255; for example, "25" followed by "6" forms "256" and is
            // blocked.
            if (char.IsControl(e.KeyChar) || IsBackspace(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (!char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
            else if (!string.IsNullOrEmpty(textBox.Text))
            {
                String newText;
                if (textBox.SelectionLength == 0)
                {
                    //no text is selected, insert key press char in the text
                    newText = textBox.Text.Insert(textBox.SelectionStart, e.KeyChar.ToString());
                }
                else
                {
                    //text is selected, remove the text and place the key press char instead
                    newText = textBox.Text.Substring(0, textBox.SelectionStart);
                    newText += e.KeyChar.ToString();
                    newText += textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
                }
                if (!IsValidIpAddrSection(newText))
                {
                    e.Handled = true;
                }
            }
        }

        private bool IsValidIpAddrSection(string text)
        {
           int val;
            // Empty text is invalid; otherwise the text must parse as an integer in 0..255.
            return !string.IsNullOrEmpty(text) && int.TryParse(text, out val) && val >= 0 && val < 256;
        }

        private Boolean CheckPortTextBox()
        {
            int val;
            // Empty or non-numeric text fails. Port 0 passes this check, but WorkerCommitChanges
            // does not write a port of 0.
            if (int.TryParse(this.PortTextBox.Text, out val))
            {
                if (val >= 0 && val <= 65535)
                {
                    return true;
                }
            }
            return false;
        }


        private static Boolean IsBackspace(char ch)
        {
            // Backspace is character code 8.
            return ch == (char)8;
        }

        private static Boolean IsDigitOrDot(char ch)
        {
            return char.IsDigit(ch) || ch == '.';
        }

        /**
         * Pressed Cancel button handler
         */
        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            // If a WiFi scan switched the reader to wireless Off, the stored mode is written back
            // and the device restarted before the dialog closes.
            if (this._rollbackToWirelessOpMode != null)
                RestartDeviceInOtherWirelessOpMode(this._rollbackToWirelessOpMode);
            Close();
        }

        /**
         * Pressed OK button handler
         * 
         * Changes state of form to "busy" and invokes CommitChanges, which is actually the
         * OK processing routine.
         */
        private void OkButton_Click(object sender, EventArgs e)
        {
            // Validation runs first. On success the form is locked and the write runs on a
            // background worker, and WorkerFinished unlocks the form.
            if (HaveValidSettings())
            {
                SetBusy(true);
                CommitChanges();
            }
            else
            {
                MessageBox.Show("At least one field contains an invalid value!", "Error", MessageBoxButtons.OK);
            }

        }

        private bool HaveValidSettings()
        {
            if (IsSupportedInterface(HardwareInterface.Ethernet) || ((WirelessOpMode)WirelessOpModeComboBox.SelectedItem == WirelessOpMode.WifiClient && StaticRadioButton.Checked))
            {
                if (!(IsValidIp(this.IPTextBox.Text) && IsValidIp(this.NetmaskTextBox.Text) && IsValidIp(this.GatewayTextBox.Text))
                    || !CheckPortTextBox())
                {
                    return false;
                }
            }

        
            // The RNDIS octet is checked only if its text box is enabled; the port is checked
            // again here because the port applies to RNDIS too.
            if (this.RndisNetAddrSection3TextBox.Enabled && (!IsValidIpAddrSection(this.RndisNetAddrSection3TextBox.Text) || !CheckPortTextBox()))
            {
                return false;
            }

            // WiFi Client needs an SSID, and a changed SSID also needs the password from a scan.
            // The error is attached to the scan button and cleared when WiFi Client is selected
            // again.
            if ((WirelessOpMode)WirelessOpModeComboBox.SelectedItem == WirelessOpMode.WifiClient && (String.IsNullOrEmpty(WifiSsidTextBox.Text) ||
                    (!WifiSsidTextBox.Text.Equals(_settings.wifiSsid) && String.IsNullOrEmpty(_currWifiPassword))))
            {
                errorProvider.SetError(SelectSsidButton, "A WiFi access point needs to be chosen.");
                return false;
            }

            return true;
        }

        private void SetBusy(bool busy)
        {
            // Disabling the outer flow panel locks every input and both buttons while the worker
            // runs.
            flowLayoutPanel.Enabled = !busy;
        }

        /**
         * Initialize background worker to commit changes.
         */
        private void CommitChanges()
        {
            // Copies the UI into a new Settings on the UI thread, so the worker never touches
            // controls. Fields that do not apply keep their defaults, and WorkerCommitChanges
            // skips them: baud 0, a null usbMode, null addresses, port 0, and a null wireless mode
            // or SSID.
            Settings newSettings = new Settings();

            if (IsSupportedInterface(HardwareInterface.RS232))
            {
                if (BaudRateComboBox.SelectedItem != null)
                {
                    // Items are strings, so a selected item parses as an integer.
                    newSettings.baud = Int32.Parse(BaudRateComboBox.SelectedItem as String);
                }
            }

            if (IsSupportedInterface(HardwareInterface.USB))
            {
                newSettings.usbMode = (UsbMode)UsbInterfaceModeComboBox.SelectedItem;
                if (newSettings.usbMode != null)
                {
                    if (newSettings.usbMode.IncludesHID && HidCcComboBox.SelectedItem != null)
                    {
                        newSettings.hidcc = (HidCcComboBox.SelectedItem as HidCC).Code;
                    }
                }

                if (newSettings.usbMode != null && newSettings.usbMode.IncludesTcpIp && HaveRndisNetAddrRetrieved)
                {
                    // The octet is taken only for a TCP/IP USB mode, and only when the reader
                    // returned a valid octet at load.
                    newSettings.rndisNetAddrSection3 = Int16.Parse(this.RndisNetAddrSection3TextBox.Text);
                }
            }

            if (IsSupportedInterface(HardwareInterface.Bluetooth) || IsSupportedInterface(HardwareInterface.WIFI))
            {
                newSettings.wirelessOpMode = WirelessOpModeComboBox.SelectedItem as WirelessOpMode;
                if (newSettings.wirelessOpMode == WirelessOpMode.WifiClient)
                {
                    // The SSID and password are sent only when the SSID differs from the one read
                    // at load; a scan sets _settings.wifiSsid to null, so any scanned SSID counts
                    // as changed.
                    if (!WifiSsidTextBox.Text.Equals(_settings.wifiSsid))
                    {
                        newSettings.wifiSsid = WifiSsidTextBox.Text;
                        newSettings.wifiPassword = _currWifiPassword;
                    }
                }
            }

            // step: network settings apply to Ethernet (S909) and to WiFi STA (S922)
            if (IsSupportedInterface(HardwareInterface.Ethernet) || newSettings.wirelessOpMode == WirelessOpMode.WifiClient)
            {
                // DHCP is stored as an all-zero address, netmask and gateway, which is how
                // ReadSettings recognises it.
                if (DhcpRadioButton.Checked)
                {
                    newSettings.ipaddress = IPAddress.Parse("0.0.0.0");
                    newSettings.netmask = IPAddress.Parse("0.0.0.0");
                    newSettings.gateway = IPAddress.Parse("0.0.0.0");
                }
                else if (StaticRadioButton.Checked)
                {
                    newSettings.ipaddress = IPAddress.Parse(IPTextBox.Text);
                    newSettings.netmask = IPAddress.Parse(NetmaskTextBox.Text);
                    newSettings.gateway = IPAddress.Parse(GatewayTextBox.Text);
                }
                if (PortTextBox.Text != "") newSettings.port = UInt16.Parse(PortTextBox.Text);
            }
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(WorkerCommitChanges);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerFinished);
            // The Settings value is boxed as the worker argument, and exceptions thrown in DoWork
            // reach WorkerFinished through e.Error.
            _worker.RunWorkerAsync(newSettings);
        }

        /**
         * Worker finished commit changes, dismiss.
         */
        private void WorkerFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure the dialog stays open and unlocked so the user can retry or cancel; on
            // success it closes with OK.
            SetBusy(false);
            if (e.Error != null)
            {
                this._msgBox.Close();
                MessageBox.Show("Saving settings failed: " + e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
            this._msgBox.Close();
            Close();
        }


        /**
         * Method for worker to commit state to device.
         * 
         * Also resets and reconnects (if option was active).
         */
        private void WorkerCommitChanges(object sender, DoWorkEventArgs e)
        {
            Settings aSettings = (Settings)e.Argument;

            // Created here on the worker thread; it is closed after the writes and replaced for
            // the reset and reconnect stages.
            _msgBox = new MessageBoxAsync("Saving settings, please wait ...", "", MessageBoxIcon.Information, true);

            // Default fields from CommitChanges are skipped, so a baud of 0 and a null USB mode
            // write nothing.
            if (aSettings.baud > 0)
            {
                WriteSettingBaudRate(aSettings.baud);
            }
            if (aSettings.usbMode != null)
            {
                WriteSetting(GLS_USB_MODE, aSettings.usbMode.InterfaceSettingsValue);
                if (aSettings.usbMode.IncludesHID)
                {
                    WriteSetting(GLS_USB_HID_CC, aSettings.hidcc);
                }
                // This condition checks the octet read at load, not the new value;
                // HaveValidSettings checked the new value when its box was enabled.
                if (aSettings.usbMode.IncludesTcpIp && HaveRndisNetAddrRetrieved)
                {
                    WriteSetting(GLS_RNDIS_NETADDR, (ushort)aSettings.rndisNetAddrSection3);
                }
            }
            // WriteSettingIp ignores null addresses, so these calls write only when CommitChanges
            // filled in the network fields.
            WriteSettingIp(GLS_IPADDR_MSW, aSettings.ipaddress);
            WriteSettingIp(GLS_NETMASK_MSW, aSettings.netmask);
            WriteSettingIp(GLS_GATEWAY_MSW, aSettings.gateway);
            if (aSettings.port > 0) WriteSetting(GLS_TCP_PORT, aSettings.port);
            if (aSettings.wirelessOpMode != null)
            {
                WriteSettingWirelessOpMode(aSettings.wirelessOpMode);

                // The SSID and password are written only when CommitChanges found the SSID
                // changed.
                if (aSettings.wifiSsid != null)
                    WriteWifiSetting(KEY_WIFI_SSID, aSettings.wifiSsid);

                if (aSettings.wifiPassword != null)
                    WriteWifiSetting(KEY_WIFI_PASSWORD, aSettings.wifiPassword);
            }

            // Freezing happens after every write and before any reset.
            _reader.SystemControl.FreezeCurrentSettings();
            this._msgBox.Close();

            // -- reset --
            if (_wantReset)
            {
                if (_wantDeviceRediscovery)
                {
                    _msgBox = new MessageBoxAsync("Resetting and relocating device, please wait...", "", MessageBoxIcon.Information, true);
                    // Rediscovery returns the restarted device, which ReconnectToReader opens
                    // directly. The plain reset does not set _restartedDevice, so reconnecting
                    // then depends on any earlier value.
                    _restartedDevice = _reader.SystemControl.ResetAndRediscoverDevice(2000, 0, 1000);
                }
                else
                {
                    _msgBox = new MessageBoxAsync("Resetting, please wait ...", "", MessageBoxIcon.Information, true);
                    _reader.SystemControl.Reset(2000);
                }
                // The old Reader is dropped after a reset; without a reconnect the caller receives
                // null.
                _reader = null;
                this._msgBox.Close();
            }

            // -- reconnect --
            if (_wantReconnect)
            {
                _msgBox = new MessageBoxAsync("Reconnecting, please wait ...", "", MessageBoxIcon.Information, true);

                ReconnectToReader();

                this._msgBox.Close();
            }
        }

        private void ReconnectToReader()
        {
            // Without a rediscovered device, the user picks the connection again through
            // UiUtil.DisplayConnector; if that yields no Reader, the application is told to exit.
            if (_restartedDevice == null)
            {
                _msgBox.Close();
                var currConnType = ConnectionType.Unknown;
                StxEtxError startupError = StxEtxError.None;
                DialogResult dialogResult = DialogResult.None;
                this._reader = UiUtil.DisplayConnector(ref currConnType, ref _globalSettings, ref _selectedDevice, ref startupError, ref dialogResult, true, true, false, false, null);
                if (this._reader == null)
                {
                    MessageBox.Show("Failed to reopen the connection! Please restart the application!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
            }
            else
            {

                // Opens the rediscovered device and restores the read timeout captured at
                // construction, replacing the value the constructor arguments set.
                _reader = new Reader(_restartedDevice, 20000, InitStrategy.DeviceDefaultImplClassBased, true, 9600);
                _reader.ReadTimeout = _readerUsualReadTimeout; // reset to original 
            }
        }

        /**
         * Writes the given baud rate to a reader
         * 
         * BEWARE magic interface setting value encoding.
         */
        private void WriteSettingBaudRate(int baud)
        {
            // Reverses ReadSettingBaudRate for 115200, which does not fit in 16 bits; other listed
            // rates up to 57600 are written as they are, e.g. 9600 as 0x2580.
            if (baud == 115200)
                baud = 0xffff;

            WriteSetting(GLS_UARTH_BAUD, (ushort)baud);
        }

        private void WriteSettingIp(byte keyForIpMsw, IPAddress addr)
        {
            if (addr != null)
            {
                long IP = BitConverter.ToUInt32(addr.GetAddressBytes(), 0);
                long e = ((IP >> 8) & 0xFF) | ((IP & 0xFF) << 8);
                this._reader.StxEtxRequest("102b" + keyForIpMsw.ToString("X2") + e.ToString("X4"));
                e = ((IP >> 24) & 0xFF) | ((IP & 0xFF0000) >> 8);
                this._reader.StxEtxRequest("102b" + (keyForIpMsw + 1).ToString("X2") + e.ToString("X4"));
            }
        }

        private void WriteSetting(byte key, ushort value)
        {
            // The request is "102b", then the key as two hex digits and the value as four; for
            // example port 10001 under key 0x14 gives "102b142711".
            this._reader.StxEtxRequest("102b" + key.ToString("X2") + value.ToString("X4"));
        }
        private void WriteSettingWirelessOpMode(WirelessOpMode wirelessOpMode)
        {
            WriteWifiSetting(KEY_WIRELESS_OP_MODE, wirelessOpMode.NumValue);
        }

        private void WriteWifiSetting(byte key, byte value)
        {
            // Byte values go out as two hex digits, e.g. WiFi Client as "02".
            WriteWifiSetting(key, value.ToString("X2"));
        }

        private void WriteWifiSetting(byte key, string value)
        {
            // Wireless settings use request "10a1" with the key and the raw value text appended;
            // for example an SSID is sent as typed.
            this._reader.StxEtxRequest("10a1" + key.ToString("X2") + value );
        }


        // ------ public interface ------

        // Show dialog
        public static DialogResult ShowDialogAndUpdateReader(ref GlobalSettings globalsettings, ref Reader reader, ref Device _selectedDevice, bool wantReset = true, bool wantReconnect = true)
        {
            // The reconnect flag also drives rediscovery. The Reader the dialog ends with, which
            // may have been replaced after a reset or a WiFi scan, is returned through reader.
            var dialog = new InterfaceForm(globalsettings, reader, _selectedDevice, wantReset, wantReconnect: wantReconnect, wantDeviceRediscovery: wantReconnect) // currently we assume that upon settings change we also want to restart device itself (with device re-discovery)
            {
                StartPosition = FormStartPosition.CenterParent
            };
            dialog.ShowDialog();
            reader = dialog._reader; // returns reference in case of reconnect logic

            return dialog.DialogResult;
        }

        // Show dialog with wait for reset thus updating of device
        public static DialogResult ShowDialogAndUpdateDevice(ref GlobalSettings globalsettings, ref Reader reader, ref Device selectedDevice, out Device restartedDevice)
        {
            // Reset with rediscovery but no reconnect: after a successful OK the returned reader
            // is null, and restartedDevice holds the rediscovered device for the caller to open.
            var dialog = new InterfaceForm(globalsettings, reader, selectedDevice, true, true, false);

            dialog.ShowDialog();

            // returns references in case of reset (and reconnect if set)
            reader = dialog._reader;
            restartedDevice = dialog._restartedDevice; // after reset is issued and device restarted
            selectedDevice = dialog._selectedDevice;

            return dialog.DialogResult;
        }
        
        private void WirelessOpModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedWlanMode = this.WirelessOpModeComboBox.SelectedItem as WirelessOpMode;
            // In WiFi Client mode the network section becomes the WiFi station configuration. Any
            // other mode leaves it to Ethernet and RNDIS, where the reader has them.
            if (selectedWlanMode != null && selectedWlanMode == WirelessOpMode.WifiClient)
            {
                this.errorProvider.SetError(SelectSsidButton, "");
                // The SSID shown comes from _currWifiSsid, so switching away and back keeps a
                // scanned SSID.
                this.WifiSsidTextBox.Text = _currWifiSsid;
                this.WifiClientPanel.Visible = true;
                this.EthernetGroupBox.Text = "WiFi";
                this.EthernetGroupBox.Visible = true;
                this.NetworkGroupBox.Visible = true;
                this.RndisGroupBox.Visible = IsRndisSupported;
                AdjustNetworkGroupBoxHeight();
            }
            else
            {
                this.WifiClientPanel.Visible = false;
                // The group keeps its "WiFi" caption when WiFi Client is left; only visibility
                // changes.
                this.EthernetGroupBox.Visible = IsSupportedInterface(HardwareInterface.Ethernet);
                this.NetworkGroupBox.Visible = IsSupportedInterface(HardwareInterface.Ethernet) || IsRndisSupported;
            }
        }

        /// <summary>
        /// Wireless mode to restore on Cancel; set by the first scan that found the reader in a
        /// mode other than Off.
        /// </summary>
        private WirelessOpMode _rollbackToWirelessOpMode = null;

        private void SelectWlanButton_Click(object sender, EventArgs e)
        {
            // System cannot do wireless operation while scanning for wifi access points.
            var currWirelessOpMode = ReadSettingWirelessOpMode();
            // A second scan reads Off, since the first one left the reader in that mode, so the
            // mode stored first is kept.
            if (currWirelessOpMode != WirelessOpMode.Off)
            {
                this._rollbackToWirelessOpMode = currWirelessOpMode; //  on canceling - roll back to old value as we currently are scanning wifi
                RestartDeviceInOtherWirelessOpMode(WirelessOpMode.Off);
            }

            // After a restart this is the newly connected Reader.
            if (this._reader != null)
            {
                var dialog = new WlanForm(this._reader);

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this._currWifiSsid = WifiSsidTextBox.Text = dialog.SelectedWlanSsid;
                    this._currWifiPassword = dialog.WlanPassword;
                    this._netConfig = dialog.NetworkInterfaceConfig;
                    // Clearing the read SSID makes CommitChanges and HaveValidSettings treat the
                    // chosen SSID as changed, so the SSID and password are written on OK.
                    this._settings.wifiSsid = null; // so wifi ssid gets updated to be sent to reader later
                    FillUiWithNetworkSettings(dialog.NetworkInterfaceConfig);
                }
            }
        }


        /**
 * Restart reader in wireless operation mode.
 */
        private void RestartDeviceInOtherWirelessOpMode(WirelessOpMode newMode)
        {
            // Runs on the UI thread: writes the mode, resets with rediscovery, then reconnects to
            // the rediscovered device, dropping the old Reader after the reset.
            WriteSettingWirelessOpMode(newMode);
            // reset and discover device and reconnect
            _msgBox = new MessageBoxAsync(String.Format("Restarting in wireless operation mode \"{0}\"...", newMode), "",
                                            MessageBoxIcon.Information, true);
            _restartedDevice = this._reader.SystemControl.ResetAndRediscoverDevice(2000, 0, 1000);

            this._reader = null;
            this._msgBox.Close();

            _msgBox = new MessageBoxAsync("Reconnecting, please wait ...", "", MessageBoxIcon.Information, true);

            ReconnectToReader();

            this._msgBox.Close();
        }


        // Helper class for collecting the settings that we need to write
        // to the reader
        private struct Settings
        {
            /// <summary>
            /// Value struct shared between load and commit: _settings holds what was read,
            /// CommitChanges fills a new one for the worker, and a field left at its default means
            /// the setting is not written.
            /// </summary>
            public int baud;                // current baud rate
            public UsbMode usbMode;         // current usb interface mode
            public UInt16 hidcc;            // current keyboard layout for USB-HID
            public Boolean haveStaticIpAddress;// false for detect DHCP && ipaddress = 0.0.0.0
            public IPAddress ipaddress;     // static ip for network interface
            public IPAddress netmask;       // netmask for network interface
            public IPAddress gateway;       // default gateway for network interface
            public UInt16 port;             // tcp port for network interface -> maybe tcp and udp ports ?!
            public Int16 rndisNetAddrSection3; // -1 for unsupported, else [0; 255] for the third section of the RNDIS network address 192.168.x.0
            public WirelessOpMode wirelessOpMode;
            public String wifiSsid;
            public String wifiPassword;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container, which was passed to the error provider
            // and the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
