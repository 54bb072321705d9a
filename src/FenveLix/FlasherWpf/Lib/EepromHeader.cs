/*
 * Parses an EEPROM header string into a device type id, choosing between two fixed layouts by the
 * string's length.
 */
using System;

namespace FenveLix.FlasherWpf.Lib
{
    public class EepromHeader
    {
        public int DeviceTypeId { get; private set; }

        private EepromHeader()
        {
        }

        public static EepromHeader FromHeaderstring(string hdr)
        {
            // Only a length of exactly 36 selects the old layout; any other length goes to the new
            // layout, where a string shorter than 12 characters makes Substring throw.
            return hdr.Length == 36 ? FromOldHeader(hdr) : FromNewHeader(hdr);
        }

        private static EepromHeader FromOldHeader(string hdr)
        {
            return new EepromHeader
                {
                    DeviceTypeId = Convert.ToInt32(hdr.Substring(16, 4), 16)
                };
        }

        private static EepromHeader FromNewHeader(string hdr)
        {
            return new EepromHeader
            {
                DeviceTypeId = Convert.ToInt32(hdr.Substring(8, 4), 16)
            };
        }
    }
}
