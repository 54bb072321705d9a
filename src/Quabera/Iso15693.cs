using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Quabera
{
    /// <summary>
    /// Transponder methods for Iso15693.
    /// </summary>
    public class Iso15693 : TransponderProtocolBase
    {
        internal Iso15693(Reader reader) : base(reader) { }

        /// <summary>
        /// Create an inventory for the transponders within the antenna area
        /// </summary>
        /// <returns>number of transponders in the area</returns>
        public ushort CreateInventory(bool cumulative = false, bool hfreset = true)
        {
            string cmd = "6C20" + Util.GetInventoryParam(cumulative, hfreset);
            // The tag count is parsed as hex from the seventh character of the reply.
            var numTags = UInt16.Parse(_reader.StxEtxRequest(cmd).Substring(6), System.Globalization.NumberStyles.HexNumber);
            return numTags;
        }

        /// <summary>
        /// Gets actual transponder inventory already set by a CreateInventory call
        /// </summary>
        /// <returns>Inventory with the current active transponders</returns>
        public Inventory GetInventory(InventoryGetMode mode)
        {
            // The mode is sent as a single character after the command code.
            string cmd = "6C21" + ((char)mode);
            string resp = _reader.StxEtxRequest(cmd);
            return Inventory.Parse(_reader, TagType.Iso15693, resp.Substring(8), mode);
        }

        /// <summary>
        /// Gets the UID of a single transponder specified by a index
        /// </summary>
        /// <param name="index">The index of the desired tag (see CouldAbortException !!)</param>
        /// <returns>The UID of the specified tag</returns>
        public Iso15693Tag GetSingleId(ushort index)
        {
            var cmd = "6C22" + (index).ToString("X4");
            var uidstr = _reader.StxEtxRequest(cmd);
            // The UID is everything after the four-character reply prefix.
            return new Iso15693Tag(new Uid(uidstr.Substring(4)), _reader, 0);
        }

        /// <summary>
        /// Gets the UIDs of a range of transponders in the area of the antenna
        /// </summary>
        /// <remarks>Transponders must be present in the area of the antenna</remarks>
        /// <param name="start">Index of first transponder to read (see CouldAbortException !!)</param>
        /// <param name="length">Number of transponders to read</param>
        /// <returns>Inventory of the specified range</returns>
        public Inventory GetIdRange(ushort start, ushort length, InventoryGetMode mode = InventoryGetMode.Uid)
        {
            // The second field is the last offset: start 0, length 5 sends "0000" + "0004".
            var cmd = "6C22" + (start).ToString("X4") + (length - 1).ToString("X4") + ((char)mode);
            var hex = "";

            try
            {
                hex = _reader.StxEtxRequest(cmd);
            }
            // workaround to handle READ IDS mode filter problem of some readers (firmware version >= VRP_1.9)
            // -> now falls back to read UIDs if extended mode is not supported
            catch (StxEtxException ex)
            {
                // Only an invalid-parameter error retries, without the mode character and in UID
                // mode; the Parse call below then uses that mode. Other errors are rethrown as a
                // new exception carrying only the code.
                if (ex.Code == StxEtxError.InvalidParameterValue)
                {
                    mode = InventoryGetMode.Uid;
                    cmd = "6C22" + start.ToString("X4") + (length - 1).ToString("X4");
                    hex = _reader.StxEtxRequest(cmd);
                }
                else throw new StxEtxException(ex.Code);
            }
            return Inventory.Parse(_reader, TagType.Iso15693, hex.Substring(8), mode);
        }

        /// <summary>
        /// create an inventory for the transponders within the antenna area and return it
        /// </summary>
        /// <returns>a collection of the transponders/tags</returns>
        public Inventory CreateAndGetInventory(bool cumulative = false, bool hfreset = true, InventoryGetMode mode = InventoryGetMode.Uid)
        {

            var cmd = "6C24" + Util.GetInventoryParam(cumulative, hfreset) + ((char)mode);
            var hex = _reader.StxEtxRequest(cmd);
            // This reply carries ten characters before the records, two more than GetInventory.
            return Inventory.Parse(_reader, TagType.Iso15693, hex.Substring(10), mode);
        }

        public void StartRealTimeInventory(bool loop = true)
        {
            // The reader calls back with each reply, and the callback parses it in UID mode.
            _reader.StartRealTimeInventory("6c23si", loop, ParseRealTimeInventory);
        }

        public void StopRealTimeInventory(bool force = false)
        {
            _reader.StopRealTimeInventory(force);
        }

        private Inventory ParseRealTimeInventory(string resp)
        {
            return Inventory.Parse(_reader, TagType.Iso15693, resp.Substring(10), InventoryGetMode.Uid);
        }

        /// <summary>
        /// Gets the four bytes of a Iso15693 block
        /// </summary>
        /// <param name="block">the desired block</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>the contents of the block</returns>
        public uint? ReadBlock(int block, Uid uid = null)
        {
            var cmd = "4C20" + block.ToString("X2") + "n" + Util.GetTagAdressParam(uid);
            // The data response cast yields an array; only its first entry is the block.
            StxEtxDataResponse resp = (StxEtxDataResponse)_reader.StxEtxRequest(cmd).Substring(4);
            var respvalue = ((uint?[])resp)[0];
            return respvalue;
        }

        /// <summary>
        /// Gets the data of a range of Iso15693 blocks
        /// </summary>
        /// <param name="first">the first block</param>
        /// <param name="length">the amount of blocks</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>contents of the blocks</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
        Justification = "The parameter does not fit the method")]
        public uint?[] ReadBlocks(int first, int length, Uid uid = null)
        {
            // first and length-1 are two hex digits each, so first must stay at or below 0xFF and
            // length at or below 256.
            var cmd = "4C24" + first.ToString("X2") + (length - 1).ToString("X2") + "n" + Util.GetTagAdressParam(uid);
            StxEtxDataResponse resp = (StxEtxDataResponse)_reader.StxEtxRequest(cmd).Substring(4);
            var respValue = (uint?[])resp;
            return respValue;
        }

        /// <summary>
        /// Gets the data of a range of Iso15693 blocks
        /// </summary>
        /// <param name="first">the first block</param>
        /// <param name="length">the amount of blocks</param>
        /// <param name="blockSize">
        /// The defined block size (in bytes) for the selected tag. Note that this parameter 
        /// will be ignored if the tag doesn't support read multiple blocks.
        /// </param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>contents of the blocks</returns>
        public IList<byte[]> ReadBlocks(int first, int length, int blockSize, Uid uid = null)
        {
            var cmd = "4C24" + first.ToString("X2") + (length - 1).ToString("X2") + "n" + Util.GetTagAdressParam(uid);
            StxEtxDataResponse resp = (StxEtxDataResponse)_reader.StxEtxRequest(cmd).Substring(4);
            // blockSize is in bytes; each block spans twice that many hex characters.
            return resp.ParseToListOfByteArray(blockSize * 2);
        }

        /// <summary>
        /// Writes data to a Iso15693 block
        /// </summary>
        /// <param name="block">the desired block</param>
        /// <param name="data">the data to write</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>boolean indicating success</returns>
        public ReturnStatus WriteBlock(int block, uint data, Uid uid = null)
        {
            // The UID address goes before the data, and the data is 8 hex digits.
            var cmd = "5C20" + block.ToString("X2") + Util.GetTagAdressParam(uid) + data.ToString("X8");
            var resp = _reader.StxEtxRequest(cmd);

            // The expected block count is passed so the status can be checked against each block.
            return GetStatusFromWriteBlocksResponse(resp, 1);
        }
        /// <summary>
        /// Writes data to a range of Iso15693 blocks
        /// </summary>
        /// <param name="first">the first block</param>
        /// <param name="data">the data to write</param>
        /// <param name="uid">the tag to read from</param>
        /// <returns>boolean indicating success</returns>
        public ReturnStatus WriteBlocks(int first, uint[] data, Uid uid = null)
        {
            var cmd = new StringBuilder();
            // The block count is sent as count-1, so an empty array sends -1 and is not a valid
            // request.
            cmd.Append("5C24" + first.ToString("X2") + (data.Length - 1).ToString("X2") + Util.GetTagAdressParam(uid));
            foreach (uint b in data)
            {
                cmd.Append(b.ToString("X8"));
            }
            var resp = _reader.StxEtxRequest(cmd.ToString());
            return GetStatusFromWriteBlocksResponse(resp, data.Length);
        }

        public ReturnStatus WriteBlocks(int first, IList<byte[]> blocks, Uid uid = null)
        {
            var cmd = new StringBuilder();
            cmd.Append("5C24" + first.ToString("X2") + (blocks.Count - 1).ToString("X2") + Util.GetTagAdressParam(uid));
            foreach (var b in blocks)
            {
                // Each byte array is written as hex, in order, with no check of its length against
                // the tag's block size.
                StringUtil.AppendByteArrayAsHexString(cmd, b);
            }
            string resp = _reader.StxEtxRequest(cmd.ToString());
            return GetStatusFromWriteBlocksResponse(resp, blocks.Count);
        }

        /// <summary>
        /// Turns on EAS Alarm function of the reader
        /// </summary>
        /// <returns>true if the EAS Alarm has been turned on successfully, false otherwise</returns>
        public bool EASAlarm()
        {
            return base.EASAlarm("6CAB");
        }

        /// <summary>
        /// Gets a struct defining important system information of the desired transponder.
        /// </summary>
        /// <param name="uid">The transponder identificator. If empty, the function relates to the default transponder.</param>
        /// <returns>The desired struct with important system information of the desired transponder.</returns>
        public SystemInformation GetSystemInformation(Uid uid)
        {
            SystemInformation si = new SystemInformation();
            var cmd = "4C16" + Util.GetTagAdressParam(uid);
            var resp = _reader.StxEtxRequest(cmd).Substring(4);
            // Only a reply starting '0' and then 'y' carries data; otherwise every field stays
            // unset.
            if (resp[0] == '0')
            {
                bool dataValid = resp[1] == 'y';
                if (dataValid)
                {
                    int cmdStrPos = 2;
                    // 12 chars cover the flags and the 8-byte UID after the two status chars;
                    // optional fields beyond that are not length-checked.
                    if (resp.Length < 12)
                        throw new FormatException("The response contains invalid data.");
                    // Flag bits select the optional fields, which follow the UID in bit order: 1
                    // DSFID, 2 AFI, 4 block count and size, 8 IC reference.
                    byte infoFlags = ParseNextByte(resp, ref cmdStrPos);
                    cmdStrPos += 16; // skip the UID bytes (16 hex digits)
                    if ((infoFlags & 1) != 0)
                        si.DSFID = ParseNextByte(resp, ref cmdStrPos);
                    if ((infoFlags & 2) != 0)
                        si.AFI = ParseNextByte(resp, ref cmdStrPos);
                    if ((infoFlags & 4) != 0)
                    {
                        // The tag reports counts minus one: 0x1B means 28 blocks, and 0x03 means 4
                        // bytes per block.
                        si.AvailableBlocks = ParseNextByte(resp, ref cmdStrPos) + 1;
                        si.BytesPerBlock = ParseNextByte(resp, ref cmdStrPos) + 1;
                    }
                    if ((infoFlags & 8) != 0)
                        si.ICReference = ParseNextByte(resp, ref cmdStrPos);
                }
            }
            // So callers that divide or size buffers by BytesPerBlock never get 0.
            if (si.BytesPerBlock == 0) // if transponder doesn't support read multiple blocks or no
                si.BytesPerBlock = 4; // block size information could not be determined, default here to 4.
            return si;
        }

        private static byte ParseNextByte(string resp, ref int startPos)
        {
            // Reads two hex digits and advances the position past them.
            byte result = Byte.Parse(resp.Substring(startPos, 2), System.Globalization.NumberStyles.HexNumber);
            startPos += 2;
            return result;
        }

        public struct SystemInformation
        {
            public byte? DSFID { get; internal set; }
            public byte? AFI { get; internal set; }
            public int? AvailableBlocks { get; internal set; }
            public int BytesPerBlock { get; internal set; }
            public byte? ICReference { get; internal set; }
        }
    }

    /// <summary>
    /// An Iso15693 tag
    /// </summary>
    public class Iso15693Tag : Tag
    {
        public byte Dsfid = 0x00;

        /// <summary>
        /// creates an Iso15693 tag
        /// </summary>
        /// <param name="uid">the uid of the tag</param>
        /// <param name="reader">the reader</param>
        /// <param name="counter">the number of times this tag was read</param>
        /// <param name="mux">the multiplexer status</param>
        /// <param name="strength">the signal strength</param>
        /// <param name="sfr">special function response</param>
        public Iso15693Tag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = new MuxStep(), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Iso15693, reader, counter, mux, strength, sfr) { }

        /// <summary>
        /// reads one block from an Iso15693 transponder
        /// </summary>
        /// <param name="block">the address of the block to read</param>
        /// <returns>the contents of the block</returns>
        public uint? ReadBlock(byte block)
        {
            // The block reads and writes below address this tag by its UID.
            return _reader.Iso15693.ReadBlock(block, _uid);
        }

        /// <summary>
        ///Reads a multiple blocks from an Iso15693 transponder
        /// </summary>
        /// <param name="first">the first block to read</param>
        /// <param name="length">The number of blocks to read in ascending order</param>
        /// <returns>the contents of the blocks, starting at "first"</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
            Justification = "The parameter does not fit the method")]
        public uint?[] ReadBlocks(byte first, byte length)
        {
            return _reader.Iso15693.ReadBlocks(first, length, _uid);
        }


        /// <summary>
        /// Writes 4 bytes of data to the specified block of the Iso15693 transponder
        /// </summary>
        /// <param name="block">the address of the block to write to</param>
        /// <param name="data">the 4 bytes to write to the card</param>
        /// <returns>a boolean indicating success</returns>
        public ReturnStatus WriteBlock(byte block, uint data)
        {
            return _reader.Iso15693.WriteBlock(block, data, _uid);
        }


        /// <summary>
        /// Writes several blocks of data to the Iso15693 transponder
        /// </summary>
        /// <param name="first">the first block to write to</param>
        /// <param name="data">the data</param>
        /// <returns>a boolean indicating success</returns>
        public ReturnStatus WriteBlocks(byte first, uint[] data)
        {
            return _reader.Iso15693.WriteBlocks(first, data, _uid);
        }
    }
}
