/*
 * Finds connectable devices on Windows by reading the serial port list and the registry, and fills
 * Device records with port, connection type, name, serial data or Bluetooth address. SearchSerial,
 * SearchUsb and SearchBluetooth override the DeviceDiscovery search hooks, and each builds its own
 * list. Helpers such as GetPortName, GetMac and GetDeviceName resolve one registry entry at a
 * time. The USB and Bluetooth searches wrap their whole loop in a catch-all, so a failure on one
 * entry ends that search and returns the devices collected before it. No state is kept between
 * calls.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
namespace Quabera
{
    internal class DeviceDiscoveryWindows : DeviceDiscovery
    {
        protected override List<Device> SearchSerial()
        {
            var list = new List<Device>();
            Device dev;
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                dev = new Device();
                dev.Port = port;
                dev.Type = ConnectionType.Serial;
                // A port missing from SERIALCOMM gets no name from the lookup but still passes the
                // filter below and is listed.
                dev.Name = GetSerialComDeviceName(port);
                //Do not include bluetooth ports
                if (!dev.Name.StartsWith("BthModem", System.StringComparison.OrdinalIgnoreCase))
                    list.Add(dev);
            }
            return list;
        }

        string GetSerialComDeviceName(string portname)
        {
            // SERIALCOMM maps device paths (value names) to port names (value data), so the port
            // is found by a reverse search over the values.
            var reg = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            string name = "";
            try
            {
                // If the key is missing, reg is null and this call throws; the catch below then
                // leaves the initial name in place.
                string[] values = reg.GetValueNames();
                for (int i = 0; i < values.Count(); i++)
                {
                    if ((string)reg.GetValue(values[i]) == portname)
                    {
                        // The name is the last backslash-separated part of the value name, e.g. a
                        // value \Device\Serial0 holding COM1 yields Serial0 for port COM1.
                        name = values[i].Split('\\').Last();
                        break;
                    }
                }
            }
            catch { }
            reg?.Close();
            return name;
        }

        protected override List<Device> SearchUsb()
        {
            var list = new List<Device>();
            try
            {
                // usbser's Enum key lists instance ids in values named 0, 1, 2 and so on, with
                // their number in Count; a missing key means an empty result.
                var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\usbser\Enum");
                if (reg == null)
                    return list;
                ushort count = ushort.Parse(reg.GetValue("Count").ToString());
                for (uint i = 0; i < count; i++)
                {
                    string value = (string)reg.GetValue(i.ToString());
                    // Only instance ids with this vendor prefix become Devices; the comparison
                    // ignores case.
                    if (value.StartsWith(@"USB\Vid_197e&", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Device dev = GetUSBDeviceProperties(value);
                        if (dev != null)
                            list.Add(dev);
                    }
                }
            }
            catch { }
            // Also reached after any failure, returning the devices found up to that point.
            return list;
        }

        private Device GetUSBDeviceProperties(string key)
        {
            var dev = new Device();
            dev.Port = GetPortName(key);
            dev.Type = ConnectionType.Usb;
            // For a key of the form USB\vendor&product\instance, keys[2] is the instance id.
            string[] keys = key.Split('\\');
            if (key.StartsWith(@"USB\Vid_197e&PID_0001", System.StringComparison.OrdinalIgnoreCase))
            {
                dev.ParseSerialString(keys[2]);
            }
            // For interface 00 of a PID_0002 device the id belongs to the interface, so the parent
            // instance is found by matching its ParentIdPrefix against the start of that id.
            if (key.StartsWith(@"USB\Vid_197e&PID_0002&MI_00", System.StringComparison.OrdinalIgnoreCase))
            {
                var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\Vid_197e&Pid_0002");
                var names = reg.GetSubKeyNames();
                for (int i = 0; i < reg.SubKeyCount; i++)
                {
                    var regsub = reg.OpenSubKey(names[i]);
                    string prefix = (string)regsub.GetValue("ParentIdPrefix");
                    if (prefix != null)
                    {
                        if (keys[2].StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
                        {
                            var subKeyPath = regsub.Name.Split('\\');
                            // regsub.Name is the full path
                            // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\Vid_197e&Pid_0002\instance,
                            // so element 6 is the parent instance name.
                            dev.ParseSerialString(subKeyPath[6]);
                            break;
                        }
                    }
                }
            }
            return dev;
        }

        private string GetPortName(string usb)
        {
            string port = "";
            try
            {
                // The instance's Device Parameters key holds the assigned port name; a missing key
                // or value leaves the result empty.
                var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + usb + @"\Device Parameters");
                if (reg != null)
                {
                    port = reg.GetValue("PortName").ToString();
                }
            }
            catch { }
            return port;
        }

        protected override List<Device> SearchBluetooth(ConnectionType type)
        {
            var list = new List<Device>();
            try
            {
                Device dev;
                var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BTHMODEM\Enum");
                var reg2 = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BTHPORT\Parameters\Devices");
                int count = 0;
                // Without the BTHMODEM Enum key the count stays 0 and no Bluetooth devices are
                // returned.
                if (reg != null)
                    count = (int)reg.GetValue("Count");
                for (int i = 0; i < count; i++)
                {
                    string entry = (string)reg.GetValue(i.ToString());
                    var mac = GetMac(entry);
                    dev = new Device();
                    dev.Port = GetPortName(entry);
                    // Entries that carry a remote address are outgoing; the others are incoming
                    // ports whose partner address comes from the local service registration.
                    if (IsOutgoing(entry))
                    {
                        dev.Mac = new PhysicalAddress(mac);
                        dev.Type = ConnectionType.Bluetooth;
                        dev.Name = GetDeviceName(mac);
                    }
                    else
                    {
                        mac = GetAssocMac(entry);
                        var dummy = new byte[6];
                        //It's a default port if the Associated MAC is null
                        if (mac.SequenceEqual(dummy))
                        {
                            dev.Type = ConnectionType.BluetoothDefaultIn;
                            dev.Name = "Default In";
                        }
                        else
                        {
                            dev.Mac = new PhysicalAddress(mac);
                            dev.Type = ConnectionType.BluetoothIn;
                            dev.Name = GetDeviceName(mac);
                        }
                    }
                    // type may combine several flags, so a device is kept when its own type is
                    // among them.
                    if (type.HasFlag(dev.Type))
                    {
                        list.Add(dev);
                    }
                }
            }
            catch { }
            // An exception on any entry stops the scan and returns only the devices already added.
            return list;
        }

        private bool IsOutgoing(string pnpid)
        {
            var mac = GetMac(pnpid);
            var dummy = new byte[6];
            // A MAC equal to a freshly allocated six-byte array means the entry names no remote
            // device, so it counts as incoming.
            if (mac.SequenceEqual(dummy))
            {
                return false;
            }
            return true;
        }

        private byte[] GetMac(string pnpid)
        {
            var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + pnpid);
            var mac = new byte[6];
            // Throws when the instance, its Device Parameters key or the Bluetooth_UniqueID value
            // is missing; SearchBluetooth's catch then ends the scan.
            string uniqueid = reg.OpenSubKey("Device Parameters").GetValue("Bluetooth_UniqueID").ToString();
            // The MAC is the 12 hex digits right after the first '#', e.g. ab#0123456789ABcd gives
            // bytes 01 23 45 67 89 AB; with no '#', IndexOf returns -1 and parsing starts at index
            // 0.
            string umac = uniqueid.Substring(uniqueid.IndexOf('#') + 1, 12);
            for (int i = 0; i < 6; i++)
            {
                mac[i] = byte.Parse(umac.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return mac;
        }

        private byte[] GetAssocMac(string pnpid)
        {
            var mac = new byte[6];
            var regroot = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\LocalServices\{00001101-0000-1000-8000-00805f9b34fb}");
            // Subkeys are opened by the names 0 to SubKeyCount - 1; the loop does not stop at a
            // match, so the last matching entry wins.
            for (int i = 0; i < regroot.SubKeyCount; i++)
            {
                var reg = regroot.OpenSubKey(i.ToString());
                // PnpInstance is printed as eight uppercase hex digits, e.g. 0x1A2B becomes
                // 00001A2B, and compared without case to the last eight characters of the instance
                // id.
                var s = ((int)reg.GetValue("PnpInstance")).ToString("X8");
                if (s.Equals(pnpid.Substring(pnpid.Length - 8), System.StringComparison.OrdinalIgnoreCase))
                {
                    byte[] amac = (byte[])reg.GetValue("AssocBdAddr");
                    for (int j = 0; j < 6; j++)
                    {
                        // AssocBdAddr is stored in reverse byte order, so stored bytes 55 44 33 22
                        // 11 00 give the MAC 00 11 22 33 44 55.
                        mac[j] = amac[5 - j];
                    }
                }
            }
            // With no match the freshly allocated array is returned, which SearchBluetooth treats
            // as the default incoming port.
            return mac;
        }

        private string GetDeviceName(byte[] mac)
        {
            string key;
            var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BTHPORT\Parameters\Devices");
            key = "";
            for (int i = 0; i < 6; i++)
            {
                // The BTHPORT Devices subkey is named by the MAC as 12 uppercase hex digits, e.g.
                // 0011223344AA.
                key += mac[i].ToString("X2");
            }
            // Name is stored as bytes and decoded as ASCII; NUL characters at either end are
            // trimmed.
            string name = System.Text.Encoding.ASCII.GetString((byte[])reg.OpenSubKey(key).GetValue("Name")).Trim('\0');
            return name;
        }
    }
}
