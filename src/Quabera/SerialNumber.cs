/*
 * Parses an eight-digit YYWWSSSS serial number into year, week and serial, and formats it back
 * with or without dashes.
 */
using System;

namespace Quabera
{
    public class SerialNumber
    {
        private byte _year;
        private byte _week;
        private UInt16 _serial;

        internal SerialNumber(string src)
        {
            if (src.Length != 8)
            {
            }

            // Each part is parsed as decimal, and a part that fails to parse stays 0. Only the
            // first eight characters are read, and fewer throw ArgumentOutOfRangeException.
            // "23150042" gives year 23, week 15 and serial 42, which format back as "23150042" and
            // "23-15-0042".
            byte.TryParse(src.Substring(0, 2), out _year);
            byte.TryParse(src.Substring(2, 2), out _week);
            UInt16.TryParse(src.Substring(4, 4), out _serial);
        }

        public byte Year { get { return _year; } }
        public byte Week { get { return _week; } }
        public UInt16 Serial { get { return _serial; } }

        /// <summary>
        /// Formats serial number to YYWWSSSS
        /// </summary>
        public override string ToString()
        {
            return _year.ToString("D2") + _week.ToString("D2") + _serial.ToString("D4");
        }

        /// <summary>
        /// Formats serial number to YY-WW-SSSS
        /// </summary>
        public string ToFormattedString()
        {
            return _year.ToString("D2") + "-" + _week.ToString("D2") + "-" + _serial.ToString("D4");
        }
    }
}
