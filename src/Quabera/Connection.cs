/*
 * Abstract transport to a reader over a serial port, TCP or a simulator file, with Create choosing
 * the concrete class.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using Microsoft.Win32;

namespace Quabera
{
	internal abstract class Connection
	{
		/// <summary>
		/// Tests in this order: a name starting with COM in any letter case on Windows, then
		/// /dev/tty or /dev/rfcomm on Unix, then any existing file path as a simulator, and
		/// anything else as a TCP target. Example: "com4" on Windows is serial, while
		/// "/dev/ttyUSB0" on Windows becomes a TCP target unless a file of that name exists.
		/// </summary>
		internal static Connection Create( string dst)
		{
			PlatformID platform = System.Environment.OSVersion.Platform;
            // Windows -> Serial or IpSocket
            if (dst.ToUpper().StartsWith("COM") && platform == PlatformID.Win32NT)
            {
                return new SerialConnection(dst);
            }
            // Linux -> Serial or IpSocket
            else if (dst.StartsWith("/dev/tty") && platform == PlatformID.Unix)    // uart or usb0
            {
                return new SerialConnection(dst);
            }
            else if (dst.StartsWith("/dev/rfcomm") && platform == PlatformID.Unix)  // bluetooth; no simulation mode
            {
                return new SerialConnection(dst);
            }
            else if (File.Exists(dst))
			{
				return new SimulatorConnection( dst);
			}
			else
			{
				return new TcpConnection( dst);
			}
		}

		internal static Connection Create( SerialPort port)
		{
			return new SerialConnection( port);
		}

		internal static Connection Create( IPAddress address)
		{
			return new TcpConnection( address);
		}

		public abstract ConnectionType Type { get; }

		public abstract bool IsOpen { get; }

		public abstract bool CanNegotiate { get; }

		public abstract int ReadTimeout { get; set; }

		public abstract int WriteTimeout { get; set; }

		public abstract EventHandler PortClosingEventHandler { get; set; }

		public abstract void Open();

		public abstract void Close();

		public abstract void Flush();

		public abstract void Write(string src);

		public abstract void Write( byte[] src);

		public abstract string ReadTo(string stop);

		public abstract char ReadChar();

		public abstract string ReadExisting();

		public abstract string Target { get; }

		public abstract int BaudRate { get; set; }

		public abstract int MaxBaudRate { get; }
		
	}
}
