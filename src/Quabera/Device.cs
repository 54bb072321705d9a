/*
 * Describes a reader reached over a serial port, an IP address or a MAC address, and identifies it
 * by Target, the first non-null of Port, Address and Mac. Equality, hash code and ordering all
 * compare Target, so two devices reached the same way are equal whatever their names. The type
 * writes itself to XML as flat child elements and reads them back until its closing Device tag.
 * ParseSerialString fills ReaderType, SerialNumber and Name from the serial string a reader
 * reports.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quabera
{
    [Serializable]
    public class Device : IComparable, IEquatable<Device>, IXmlSerializable
    {
        public ConnectionType Type;
        public PhysicalAddress Mac;
        public IPAddress Address;
        public string Port;
        public string Name;
        public ReaderType ReaderType;
        public SerialNumber SerialNumber;
        /// <summary>
        /// Returns a string to pass to OpenConnection()
        /// </summary>
        public string Target
        {
            get
            {
                // Port takes precedence over Address, and Address over Mac; a device with none of
                // these has a null Target.
                if(Port != null)
                {
                    return Port;
                }
                else if(Address != null)
                {
                    return Address.ToString();
                }
                else if (Mac != null)
                {
                    return Mac.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the same as ToString()
        /// </summary>
        public string Info
        {
            get
            {
                return ToString();
            }
        }

        public override string ToString()
        {
            // With a Name, parts are tab-separated, e.g. Name "R1", Type Serial and Port "COM3"
            // give "R1\t [Serial]\t (COM3)"; without a Name, address and port are joined with no
            // separator, and Mac is never shown.
            StringBuilder ret = new StringBuilder();

            if (Name != null)
            {
                ret.Append(Name + "\t");
                if (Type != ConnectionType.Unknown)
                {
                    ret.Append(" [" + Type.ToString() + "]\t");
                }

                if (Address != null)
                {
                    ret.Append(" (" + Address.ToString() + ")");
                }

                if (Port != null)
                {
                    ret.Append(" (" + Port + ")");
                }
            }
            else
            {
                if (Address != null)
                {
                    ret.Append(Address.ToString());
                }

                if (Port != null)
                {
                    ret.Append(Port);
                }
            }

            return ret.ToString();
        }

        public int CompareTo(object obj)
        {
            // A null argument sorts after this device; a non-Device argument throws
            // ArgumentException.
            if(obj == null)
            {
                return 1;
            }

            var other = obj as Device;
            if (other == null)
            {
                throw new ArgumentException("Object is no instance of the class Device");
            }
            // Orders by the Target text, so devices sort by port name, address or MAC string.
            return Target.CompareTo(other.Target);
        }


        #region IXMLSerializable Methods

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Moves off the Device start tag onto the first node inside it.
            reader.Read();
            while (!reader.EOF)
            {
                
                // Skips whitespace, text and other non-element nodes until the next child element.
                while (reader.NodeType != XmlNodeType.Element)
                {
                    // Stops at the closing "Device" tag and steps past it, so a list reads on.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Device")
                    {
                        reader.Read();
                        return;
                    }
                    reader.Read();
                }

                string name = reader.Name;
                // Reads the element text and moves past its end tag, so the loop continues at the
                // next sibling.
                string value = reader.ReadElementContentAsString();

                // Element names not listed here are read and ignored; parse errors from
                // Enum.Parse, PhysicalAddress.Parse or IPAddress.Parse reach the caller.
                switch (name)
                {
                    case "Type":
                        Type = (ConnectionType)Enum.Parse(typeof(ConnectionType), value);
                        break;
                    case "Mac":
                        Mac = PhysicalAddress.Parse(value);
                        break;
                    case "Address":
                        Address = IPAddress.Parse(value);
                        break;
                    case "Port":
                        Port = value;
                        break;
                    case "Name":
                        Name = value;
                        break;
                    case "ReaderType":
                        ReaderType = (ReaderType)Enum.Parse(typeof(ReaderType), value);
                        break;
                    case "SerialNumber":
                        SerialNumber = new SerialNumber(value);
                        break;
                }
            }
            
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Type and ReaderType are always written; other fields are written only when non-null,
            // so ReadXml leaves the missing ones at their defaults.
            writer.WriteElementString("Type", Type.ToString());
            if (Mac != null)
            {
                writer.WriteElementString("Mac", Mac.ToString());
            }
            if (Address != null)
            {
                writer.WriteElementString("Address", Address.ToString());
            }
            if (Port != null)
            {
                writer.WriteElementString("Port", Port);
            }
            if (Name != null)
            {
                writer.WriteElementString("Name", Name);
            }

            writer.WriteElementString("ReaderType", ReaderType.ToString());
            if (SerialNumber != null)
            {
                writer.WriteElementString("SerialNumber", SerialNumber.ToString());
            }
        }


        #endregion

        #region IEquatable<Device>

        public bool Equals(Device other)
        {
            if(other != null)
            {
                // Two devices whose Target is null count as equal.
                return other.Target == Target;
            }
            else
            {
                return false;
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            return Equals(obj as Device);
        }

        public override int GetHashCode()
        {
            // Hashes only Target, consistent with Equals.
            return Target.GetHashCode();
        }

        /// <summary>
        /// Parses the Serial-Number string from the reader and sets the ReaderType property.
        /// </summary>
        /// <param name="src">string to parse</param>
        /// <returns>True on success, false if string format isn't recognized.</returns>
        public bool ParseSerialString(string src)
        {
            string type = "";
            try
            {
                // The first four characters are parsed as hex and cast to ReaderType; a non-hex
                // prefix throws, and the outer catch returns false.
                ReaderType = (ReaderType)uint.Parse(src.Substring(0, 4), NumberStyles.HexNumber);
                // At exactly 16 characters the type text is the ReaderType name; when longer, it
                // is the text after position 16 up to the first '|', e.g. "XYZ|more" gives "XYZ".
                if (src.Length == 16)
                {
                    type = ReaderType.ToString();
                }
                else if (src.Length > 16)
                {
                    string[] additionalInfos = src.Substring(16).Split('|');
                    if (additionalInfos.Count() >= 1)
                    {
                        type = additionalInfos[0];
                    }
                }
                else
                {
                    // ReaderType is already set from the prefix when this returns false.
                    return false;
                }

                // A failed SerialNumber parse is ignored, so Name is still built.
                try
                {
                    SerialNumber = new SerialNumber(src.Substring(8, 8));
                }
                catch { }


                // Appends the four characters at positions 12-15, which also end the serial-number
                // slice, e.g. type "XYZ" with "0042" there gives "XYZ-0042".
                Name = type + "-" + src.Substring(12, 4);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
