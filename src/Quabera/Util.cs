using System.Globalization;
using System.Reflection;

namespace Quabera
{
    /// <summary>
    /// Parameter and hex helpers shared by the command classes.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// Inventory flags as two hex digits: bit 0 keeps the tags of earlier inventories
        /// (cumulative), bit 1 resets the RF field first.
        /// </summary>
        internal static string GetInventoryParam(bool cumulative, bool hfreset)
        {
            return ((cumulative ? 1 : 0) | (hfreset ? 2 : 0)).ToString("X2");
        }

        /// <summary>
        /// Addresses a tag by its UID; null addresses the tag that is selected already.
        /// </summary>
        internal static string GetTagAdressParam(Uid uid)
        {
            return uid == null ? "" : "a" + uid.ToString();
        }

        /// <summary>
        /// Each word becomes two bytes, high byte first.
        /// </summary>
        internal static byte[] GetBytes(ushort[] words)
        {
            byte[] result = new byte[words.Length * 2];
            for (int i = 0; i < words.Length; i++)
            {
                result[2 * i] = (byte)(words[i] >> 8);
                result[2 * i + 1] = (byte)words[i];
            }
            return result;
        }

        internal static ushort GetUShort(string src, int pos)
        {
            return ushort.Parse(src.Substring(pos, 4), NumberStyles.HexNumber);
        }

        internal static short GetShort(string src, int pos)
        {
            return (short)GetUShort(src, pos);
        }

        internal static byte GetByte(string src, int pos)
        {
            return byte.Parse(src.Substring(pos, 2), NumberStyles.HexNumber);
        }

        internal static string GetLibraryInfo()
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            return name.Name + " v" + name.Version;
        }
    }
}
