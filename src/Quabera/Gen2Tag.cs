using System;
using System.Diagnostics.CodeAnalysis;

namespace Quabera
{
    /// <summary>
    /// A Gen2Tag tag
    /// </summary>
    public class Gen2Tag : Tag
    {
        /// <summary>
        /// Creates a Gen2 tag
        /// </summary>
        /// <param name="uid">the uid of the tag</param>
        /// <param name="reader">the reader</param>
        /// <param name="counter">the number of times this tag was read</param>
        /// <param name="mux">the multiplexer status</param>
        /// <param name="strength">the signal strength</param>
        /// <param name="sfr">special function response</param>
        public Gen2Tag(Uid uid, Reader reader, ushort counter = 0, MuxStep mux = new MuxStep(), short strength = 0, byte sfr = 0)
            : base(uid, TagType.Gen2, reader, counter, mux, strength, sfr) { }

        /// <summary>
        /// Reads one or more blocks from a specified bank.
        /// </summary>
        /// <param name="bank">Memory bank to read from</param>
        /// <param name="block">Adress of first block to read</param>
        /// <returns>Contents of requested block</returns>
        public ushort? ReadBlock(Gen2Bank bank, byte block)
        {
            // All block operations go through the reader's Gen2 protocol object, addressed to this
            // tag's UID.
            return _reader.Gen2.ReadBlock(bank, block, _uid);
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
            // Each entry is null where the reader returned no valid data for that block.
            return _reader.Gen2.ReadBlocks(bank, first, length, _uid);
        }

        public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, ushort data)
        {
            // The result comes from the reader's own status for the write, not from a read-back
            // here.
            return _reader.Gen2.WriteBlock(bank, block, data, _uid);
        }

        public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, ushort[] data)
        {
            // The number of blocks written is data.Length.
            return _reader.Gen2.WriteBlocks(bank, first, data, _uid);
        }
    }
}
