namespace Quabera
{
    /// <summary>
    /// The reader's SmartRead tag buffer (function 1070 and the commands after it).
    /// </summary>
    public class TagBuffer
    {
        private readonly Reader _reader;

        internal TagBuffer(Reader reader)
        {
            _reader = reader;
        }

        public ushort GetItemCount()
        {
            return Util.GetUShort(_reader.StxEtxRequest("1070"), 4);
        }

        /// <summary>
        /// An item starts with its tag type byte as two hex digits, followed by the tag data.
        /// </summary>
        public string ReadItem(ushort index)
        {
            return _reader.StxEtxRequest("1071" + index.ToString("X4")).Substring(4);
        }

        public void Clear()
        {
            _reader.StxEtxRequest("1072");
        }

        public void AddItem(byte tagType, string hex)
        {
            _reader.StxEtxRequest("1073" + tagType.ToString("X2") + hex);
        }

        /// <summary>
        /// Stores the buffer in the reader's non-volatile memory.
        /// </summary>
        public void Freeze()
        {
            _reader.StxEtxRequest("1075");
        }
    }
}
