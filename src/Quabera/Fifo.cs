using System.Linq;

namespace Quabera
{
    /// <summary>
    /// Wraps the reader's FIFO buffer commands; every call is one request.
    /// </summary>
    public class Fifo
    {
        Reader _reader;

        internal Fifo(Reader reader) { _reader = reader; }

        /// <summary>
        /// Determine the fifo buffer total size
        /// </summary>
        public uint GetTotalSize()
        {
            // Sizes come back as hex after the four-character header.
            return uint.Parse(_reader.StxEtxRequest("1078").Substring(4), System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Determine the fifo buffer used size
        /// </summary>
        public uint GetUsedSize()
        {
            return uint.Parse(_reader.StxEtxRequest("1079").Substring(4), System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reads requested number of bytes from the fifo buffer.
        /// If the fifo buffer doesn't contain enough data the resulting string is shorter
        /// </summary>
        public string Read(ushort limit)
        {
            // The limit is sent as four hex digits, so a single read asks for at most 65535.
            return _reader.StxEtxRequest("107A" + limit.ToString("X4")).Substring(4);
        }
        /// <summary>
        /// Writes data to fifo buffer.
        /// </summary>
        public void Write(string src)
        {
            // The data is sent as given, with no encoding or escaping.
            _reader.StxEtxRequest("107B" + src);
        }
        /// <summary>
        /// Reads requested number of bytes from the beginning of the fifo buffer.
        /// If the fifo buffer doesn't contain enough data the resulting string is shorter
        /// Data can still be read, peek does NOT delete any data from the fifo.
        /// </summary>
        public string Peek(ushort limit)
        {
            return _reader.StxEtxRequest("107C" + limit.ToString("X4")).Substring(4);
        }

        /// <summary>
        /// Deletes the fifo's content.
        /// </summary>
        public void Discard()
        {
            // Clears all buffered data, including data that Peek has seen.
            _reader.StxEtxRequest("107D");
        }
    }
}
