/*
 * Finds readers reachable over serial, USB, Bluetooth and TCP/IP. Get returns the discovery class
 * for the running OS. Search runs the searches selected by the type flags; it starts the network
 * probe first so it runs alongside the local searches, and collects its results last. Results are
 * combined with Merge, keyed on Target, so a device found again by a later search replaces the
 * earlier entry in place. On Linux, serial devices come from the port name list, USB devices from
 * sysfs, and the Bluetooth search returns an empty list.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Linq;

namespace Quabera
{
    #region DeviceDiscovery
    /// <summary>
    /// Represents the device discovery process
    /// </summary>
    abstract class DeviceDiscovery
	{
        /// <summary>
        /// Gets a device DeviceDiscovery instance for the given OS
        /// </summary>
        /// <returns></returns>
        public static DeviceDiscovery Get()
        {
            DeviceDiscovery deviceDiscovery;
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    deviceDiscovery = new DeviceDiscoveryWindows();
                    break;
                case PlatformID.Unix:
                    deviceDiscovery = new DeviceDiscoveryLinux();
                    break;
                default:
                    // Any platform other than Windows NT or Unix throws, with the OS version in
                    // the message.
                    throw new NotSupportedException(Environment.OSVersion.Version + " is not supported!");
            }
            return deviceDiscovery;

        }

        /// <summary>
        /// Searches all available devices
        /// </summary>
        /// <param name="type">the connection type to search for</param>
        /// <param name="timeout">the connection probing timeout</param>
        /// <returns></returns>
        public Device[] Search(ConnectionType type = ConnectionType.Outgoing, int timeout = 1000)
		{
            // The timeout is passed only to the network probe; the serial, USB and Bluetooth
            // searches do not use it.
            List<Device> devices = new List<Device>();
            List<NetworkDiscovery> networkDiscoveries = null;
			if( type.HasFlag(ConnectionType.TcpIp) ) 
			{
                networkDiscoveries = NetworkDiscovery.SearchNetworkStart(timeout);
				
				// TCP/IP is very slow...let's start this first
			}
			if( type.HasFlag(ConnectionType.Serial) )
			{
                Merge(devices, SearchSerial());
			}
			if( type.HasFlag(ConnectionType.Usb) )
			{
                Merge(devices, SearchUsb());
			}
			// Any of the three Bluetooth flags triggers a single Bluetooth search, which receives
			// the full flag set.
			if( type.HasFlag(ConnectionType.Bluetooth) || type.HasFlag(ConnectionType.BluetoothIn) ||  type.HasFlag(ConnectionType.BluetoothDefaultIn))
			{
                Merge(devices, SearchBluetooth(type));
			}
			if( type.HasFlag(ConnectionType.TcpIp) ) 
			{
                if (networkDiscoveries != null)
                {
                    Merge(devices, NetworkDiscovery.SearchNetworkEnd(networkDiscoveries));
                }
			}
            return devices.ToArray();
		}
		protected abstract List<Device> SearchSerial();
		protected abstract List<Device> SearchUsb();
		protected abstract List<Device> SearchBluetooth( ConnectionType type);

        /// <summary>
        /// This function should not be used anymore. It retuned the BT-MAC of the PC. 
        /// To limit BT-devices to appear in search result use the RestrictBtConnection function.
        /// </summary>
        public virtual System.Net.NetworkInformation.PhysicalAddress GetLocalBluetoothMac()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Merges two lists by updating or adding items from src on destination
        /// </summary>
        protected List<Device> Merge( List<Device> dst, List<Device> src)
		{
			Device d;
			int i;
			// For each source device, scans dst for an equal Target. On a hit, the old entry is
			// removed and the new one is inserted at the same index. Otherwise the loop ends with
			// i equal to the count, so the device is appended. Example: dst [COM1, COM2] merged
			// with [COM2', COM5] gives [COM1, COM2', COM5]. dst is changed in place and returned.
			foreach( Device sd in src)
			{
				d = null;
                for(i=0; i < dst.Count; i++)
				{
					Device dsd = dst[ i];
					if( dsd.Target == sd.Target)
					{
						d = dsd;
						break;
					}
				}
				if( d != null)
				{
					dst.Remove(d);
				}
				dst.Insert( i, sd);
			}
			return dst;
		}
	}

    /// <summary>
    /// Contains all Linux specific device discovery logic
    /// </summary>
    class DeviceDiscoveryLinux : DeviceDiscovery
    {
        protected override List<Device> SearchSerial()
        {
            List<Device> devices = new List<Device>();
            Device device;

            // Every port name is listed as a serial device without being opened or probed.
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                device = new Device();
                device.Port = port;
                device.Type = ConnectionType.Serial;
                devices.Add(device);
            }
            return devices;

        }

        /// <summary>
        /// Scans each USB entry in sysfs and keeps those with the vendor checked below and a serial
        /// file. The serial text is parsed into the device, and the port is taken from the tty
        /// folder of interface 1.0. If the sysfs folder is missing, the result is an empty list.
        /// </summary>
        protected override List<Device> SearchUsb()
        {
            List<Device> devices = new List<Device>();
            if (!Directory.Exists("/sys/bus/usb/devices")) return devices;

            var usbDeviceDirs = Directory.GetDirectories("/sys/bus/usb/devices");

            foreach (var usbDeviceDir in usbDeviceDirs)
            {
                if (usbDeviceDir.Contains(':')) continue; // partial match

                FileStream file;
                StreamReader reader;

                file = File.OpenRead(usbDeviceDir + "/idVendor");
                reader = new StreamReader(file);

                // Only vendor 0x198A devices are kept; closing the reader closes the file too.
                if (UInt16.Parse(reader.ReadLine(), System.Globalization.NumberStyles.HexNumber) != 0x198A)
                {
                    reader.Close();
                    continue; // other vendor
                }

                reader.Close();
                file.Close();
                if (!File.Exists(usbDeviceDir + "/serial")) continue;

                file = File.OpenRead(usbDeviceDir + "/serial");
                reader = new StreamReader(file);

                Device device = new Device();
                device.ParseSerialString(reader.ReadLine());

                reader.Close();
                file.Close();

                device.Type = ConnectionType.Usb;

                string baseDir = usbDeviceDir.Substring(usbDeviceDir.LastIndexOf(Path.DirectorySeparatorChar)+1);
                // The port name comes from the single folder under <entry>/<entry name>:1.0/tty.
                // Example: entry 1-2 with folder ttyACM0 gives port /dev/ttyACM0. If there are no
                // folders or several, the device is skipped.
                if (!Directory.Exists(usbDeviceDir + "/" + baseDir + ":1.0/tty")) continue;
                var ttydirs = Directory.GetDirectories(usbDeviceDir + "/" + baseDir + ":1.0/tty");
                if (ttydirs.Length != 1)
                    continue;

                device.Port = "/dev/" + ttydirs[0].Substring(ttydirs[0].LastIndexOf(Path.DirectorySeparatorChar) + 1);

                devices.Add(device);
            }
            return devices;
        }

        /// <summary>
        /// No Bluetooth search is made on Linux; the result is always an empty list.
        /// </summary>
        protected override List<Device> SearchBluetooth(ConnectionType type)
        {
            List<Device> devices = new List<Device>();

            return devices;
        }
    }
    #endregion DeviceDiscovery
}
