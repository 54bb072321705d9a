using System;
using System.Diagnostics.CodeAnalysis;

namespace Quabera
{
    /// <summary>
    /// Transponder methods for ICode1.
    /// </summary>
    public class ICode : TransponderProtocolBase
    {
        internal ICode(Reader reader) : base(reader) { }

        /// <summary>
        /// create an inventory witch contains all ICode Tags
        /// </summary>
        /// <returns>number of transponders in the area</returns>
        public ushort CreateInventory(bool cumulative = false, bool hfreset = true)
        {
            // The tag count is read as hex from the seventh character of the reply on.
            string cmd = "6A20" + Util.GetInventoryParam(cumulative, hfreset);
            var numTags = UInt16.Parse(_reader.StxEtxRequest(cmd).Substring(6), System.Globalization.NumberStyles.HexNumber);
            return numTags;
        }

        /// <summary>
        /// gibt die im Saf stehenden Tags wieder (ohne Inv. vorgheriger Mux-Schritt)
        /// </summary>
        /// <returns>Inventar der gefundenen Tags</returns>
        public Inventory GetIdRange(ushort start, ushort length, InventoryGetMode mode = (InventoryGetMode.Uid))
        {
            // The protocol takes the last index as an offset: start 0, length 3 sends "0000" +
            // "0002". A length of 0 sends -1, which formats as "FFFF".
            var cmd = "6A22" + start.ToString("X4") + ((ushort)(length - 1)).ToString("X4") + ((char)mode);
            string hex = _reader.StxEtxRequest(cmd);
            // The first eight characters of the reply precede the tag records.
            return Inventory.Parse(_reader, TagType.ICode, hex.Substring(8), mode);
        }

        /// <summary>
        /// Gets the data of a ICode block
        /// </summary>
        /// <param name="block">the desired block</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>the contents of the block</returns>
        public uint? ReadBlock(int block, Uid uid = null)
        {
            // The block number is two hex digits, so blocks above 0xFF do not fit the command
            // field.
            var cmd = "4A20" + block.ToString("X2") + "n" + Util.GetTagAdressParam(uid);
            StxEtxDataResponse resp = (StxEtxDataResponse)_reader.StxEtxRequest(cmd).Substring(4);
            var respvalue = ((uint?[])resp)[0];
            return respvalue;
        }

        /// <summary>
        /// Gets the data of a range of ICode blocks
        /// </summary>
        /// <param name="first">the first block</param>
        /// <param name="length">the amount of blocks</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>contents of the blocks</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
Justification = "This behavior is used by well-known API")]
        public uint?[] ReadBlocks(int first, int length, Uid uid = null)
        {
            // This first request selects the tag by UID; a null uid reads the tag selected already.
            if (uid != null) _reader.StxEtxRequest("6A26" + uid.ToString());
            StxEtxDataResponse resp;
            // First and length-1 are one hex digit each, so they only fit while both stay below
            // 16.
            resp = (StxEtxDataResponse)_reader.StxEtxRequest("4A10" + first.ToString("X1") + (length - 1).ToString("X1"));
            string hex = (string)resp;

            var results = new uint?[length];

            // Block data starts after the "0y" marker; if it is absent, every entry stays null.
            int start = hex.IndexOf("0y");
            if (start != -1)
            {
                // start Marker found: Cut out GetResult
                hex = hex.Substring(start + 2, length * 8);

                for (int i = 0; i < length; i++)
                {
                    // Each block is 8 hex digits (32 bits).
                    results[i] = UInt32.Parse(hex.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber);
                }
            }
            return results;
        }

        /// <summary>
        /// Turns on EAS Alarm function of the reader
        /// </summary>
        /// <returns>true if the EAS Alarm has been turned on successfully, false otherwise</returns>
        public bool EASAlarm()
        {
            // Only the command code differs between tag families.
            return base.EASAlarm("6A29");
        }
    }

    /// <summary>
    /// An ICode1 tag
    /// </summary>
    public class ICodeTag : Tag
    {
        /// <summary>
        /// creates a ICode1 tag
        /// </summary>
        /// <param name="uid">the uid of the tag</param>
        /// <param name="reader">the reader</param>
        /// <param name="counter">the number of times this tag was read</param>
        /// <param name="mux">the multiplexer status</param>
        /// <param name="strength">the signal strength</param>
        /// <param name="sfr">special function response</param>
        public ICodeTag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = new MuxStep(), short strength = 0, byte sfr = 0)
            : base(uid, TagType.ICode, reader, counter, mux, strength, sfr) { }
    }
}
