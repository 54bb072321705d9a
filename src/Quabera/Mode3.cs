using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
namespace Quabera
{
    /// <summary>
    /// Transponder methods for Mode3.
    /// </summary>
    public class Mode3 : TransponderProtocolBase
    {
        internal Mode3(Reader reader) : base(reader) { }

        /// <summary>
        /// create an inventory witch contains all Gen2 Tags
        /// </summary>
        /// <returns>number of transponders in the area</returns>
        public ushort CreateInventory(bool cumulative = false, bool hfreset = true)
        {
            string cmd = "6F8C" + Util.GetInventoryParam(cumulative, hfreset);
            // The tag count is parsed as hex from the seventh character of the reply.
            var numTags = UInt16.Parse(_reader.StxEtxRequest(cmd).Substring(6), System.Globalization.NumberStyles.HexNumber);
            return numTags;
        }

        /// <summary>
        /// Gibt Anzahl der Tags wieder
        /// </summary>
        /// <remarks>Es müssen Tags im Feld sein</remarks>
        /// <returns>Inventar der gefundenen Tags</returns>
        public Inventory GetInventory(bool pc = true)
        {
            string cmd = "6F8D";
            var hex = _reader.StxEtxRequest(cmd);
            // pc chooses whether each UID keeps its leading four-character PC word.
            return ParseInventoryResponse(hex.Substring(8), pc);
        }

        /// <summary>
        /// Bestimmt einen gefundener Tag anhand ses indexes
        /// </summary>
        /// <param name="index">Index des Tags</param>
        /// <remarks>s.Hinweise GetInventory</remarks>
        /// <returns>UID des Tags</returns>
        public Mode3Tag GetSingleId(ushort index)
        {
            string cmd = "6F8E" + (index).ToString("X4");
            var uidstr = _reader.StxEtxRequest(cmd);
            return new Mode3Tag(new Uid(uidstr.Substring(4)), _reader, 0);
        }

        /// <summary>
        /// gibt die im Saf stehenden Tags wieder (ohne Inv. vorgheriger Mux-Schritt)
        /// </summary>
        /// <returns>Inventar der gefundenen Tags</returns>
        public Inventory GetIdRange(ushort start, ushort length, InventoryGetMode mode = (InventoryGetMode.Uid))
        {
            // The second field is the last offset, count minus one.
            var cmd = "6F8E" + start.ToString("X4") + (length - 1).ToString("X4") + ((char)mode);
            string hex = _reader.StxEtxRequest(cmd);
            return Inventory.Parse(_reader, TagType.Mode3, hex.Substring(8), mode);
        }

        /// <summary>
        /// create an inventory for the transponders within the antenna area and return it
        /// </summary>
        /// <returns>a collection of the transponders/tags</returns>
        public Inventory CreateAndGetInventory(bool cumulative = false, bool hfreset = true, bool pc = false)
        {
            string cmd = "6F8F";
            cmd += Util.GetInventoryParam(cumulative, hfreset);
            string hex = _reader.StxEtxRequest(cmd);
            return ParseInventoryResponse(hex.Substring(10), pc);
        }

        /// <summary>
        /// start real time reading
        /// </summary>
        public void StartRealTimeInventory(bool loop = true)
        {
            _reader.StartRealTimeInventory("8F8Cs", loop, ParseRealTimeInventory);
        }

        /// <summary>
        /// stop real time reading
        /// </summary>
        public void StopRealTimeInventory(bool force = false)
        {
            _reader.StopRealTimeInventory(force);
        }

        private Inventory ParseRealTimeInventory(string resp)
        {
            return ParseInventoryResponse(resp.Substring(10), false);
        }


        private Inventory ParseInventoryResponse(string src, bool pc = false)
        {
            var result = new Inventory();
            while (src.Length > 0)
            {
                Mode3Tag tag;
                int epclength = GetEpcLength(src);
                if (pc)
                {
                    // With pc the UID includes the PC word (4 hex chars) ahead of the EPC; without
                    // it, only the EPC words.
                    tag = new Mode3Tag(new Uid(src.Substring(0, 4 + (4 * epclength))), _reader);
                }
                else
                {
                    tag = new Mode3Tag(new Uid(src.Substring(4, 4 * epclength)), _reader);
                }
                // The record is the PC word plus the EPC words, 4 hex chars each: PC 0x3000 gives
                // a 28-char record.
                src = src.Substring(4 * (epclength + 1));
                result.Tags.Add(tag);
            }
            return result;
        }

        /// <summary>
        /// Reads a block from a Gen2 transponder
        /// </summary>
        /// <param name="bank">the bank of the block</param>
        /// <param name="block">the block to read</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>the contents of the block (a ushort)</returns>
        public ushort? ReadBlock(Gen2Bank bank, ushort block, Uid uid = null)
        {
            var temp = ReadBlocks(bank, block, 1, uid);
            // Reads a range of one block and returns that single entry.
            return temp[0];
        }

        /// <summary>
        /// Reads an array of blocks from the Gen2 transponder.
        /// Data is returned as an array of nullable ushorts.
        /// A null value indicates that the transponder data in the memory bank in this block is not 
        /// valid and could not be read.
        /// 
        /// Action of the Gen2 protocol is initiated automatically if required
        /// </summary>
        /// <param name="bank">the memory bank</param>
        /// <param name="first">the starting block to read</param>
        /// <param name="length">the number of blocks to read from the block</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>the array of nullable ushorts</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
Justification = "The parameter does not fit the method")]
        public ushort?[] ReadBlocks(Gen2Bank bank, ushort first, byte length, Uid uid = null)
        {
            // Substring(1) drops the leading digit of the bank's hex form, leaving the bank code.
            // first is four hex digits and length-1 two, so length must be at least 1.
            string cmd = "4F88m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (length - 1).ToString("X2") + Util.GetTagAdressParam(uid);

            StxEtxDataResponse resp = (StxEtxDataResponse)_reader.StxEtxRequest(cmd).Substring(4);
            var values = (ushort?[])resp;
            return values;
        }


        /// <summary>
        /// Writes a block to the Gen2 transponder
        /// Write is verified by the function.
        /// 
        /// Action of the Gen2 protocol is initiated automatically if required
        /// </summary>
        /// <param name="bank">the memory bank</param>
        /// <param name="block">the block to be written</param>
        /// <param name="data">the 16bit value wo be written</param>
        /// <returns>boolean indicating success</returns>
        public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, ushort data, Uid uid = null)
        {
            // The "00" count field means one block, i.e. count-1; the UID address comes after the
            // data.
            string cmd = "5F88m" + bank.ToString("X").Substring(1) + block.ToString("X4") + "00" + data.ToString("X4") + Util.GetTagAdressParam(uid);
            string resp = _reader.StxEtxRequest(cmd);

            return GetStatusFromWriteBlocksResponse(resp, 1);
        }

        /// <summary>
        /// Writes an array of blocks to the Gen2 transponder
        /// Write is verified by the function.
        /// 
        /// Action of the Gen2 protocol is initiated automatically if required
        /// </summary>
        /// <param name="bank">the memory bank</param>
        /// <param name="first">the first block to be written</param>
        /// <param name="data">array of 16bit values</param>
        /// <returns>boolean indicating success</returns>
        public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, ushort[] data, Uid uid = null)
        {
            var cmd = new StringBuilder();
            // Sends data.Length-1 as the count, so an empty array sends -1 and is not a valid
            // request.
            cmd.Append("5F88m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (data.Length - 1).ToString("X2"));
            foreach (var b in data)
            {
                cmd.Append(b.ToString("X4"));
            }
            // For Mode3 the tag address goes after the data, as in WriteBlock.
            cmd.Append(Util.GetTagAdressParam(uid));
            string resp = _reader.StxEtxRequest(cmd.ToString());
            return GetStatusFromWriteBlocksResponse(resp, data.Length);
        }

        private int GetEpcLength(string src)
        {
            var pc = UInt16.Parse(src.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
            // The top 5 bits of the PC give the EPC length in 16-bit words.
            return (pc >> 11);
        }

        /// <summary>
        /// Turns on EAS Alarm function of the reader
        /// </summary>
        /// <returns>true if the EAS Alarm has been turned on successfully, false otherwise</returns>
        internal bool EASAlarm()
        {
            return base.EASAlarm("6F86");
        }
    }

    /// <summary>
    /// A Gen2 Tag
    /// </summary>
    public class Mode3Tag : Tag
    {
        /// <summary>
        /// Creates a Mode3 tag
        /// </summary>
        public Mode3Tag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = new MuxStep(), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Mode3, reader, counter, mux, strength, sfr) { }

        /// <summary>
        /// Reads one or more blocks from a specified bank.
        /// </summary>
        /// <param name="bank">Memory bank to read from</param>
        /// <param name="block">Adress of first block to read</param>
        /// <returns>Contents of requested block</returns>
        public ushort? ReadBlock(Gen2Bank bank, byte block)
        {
            return _reader.Mode3.ReadBlock(bank, block, _uid);
        }

        /// <summary>
        /// Reads one or more blocks from a specified bank.
        /// </summary>
        /// <param name="bank">Memory bank to read from</param>
        /// <param name="first">Adress of first block to read</param>
        /// <param name="length">Number of blocks to read</param>
        /// <returns>Contents of requested blocks</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
Justification = "The parameter does not fit the method")]
        public ushort?[] ReadBlocks(Gen2Bank bank, byte first, byte length)
        {
            return _reader.Mode3.ReadBlocks(bank, first, length, _uid);
        }

        public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, ushort data)
        {
            return _reader.Mode3.WriteBlock(bank, block, data, _uid);
        }

        public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, ushort[] data)
        {
            return _reader.Mode3.WriteBlocks(bank, first, data, _uid);
        }
    }
}
