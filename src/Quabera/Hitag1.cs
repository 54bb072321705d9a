namespace Quabera
{
    /// <summary>
    /// Transponder methods for Hitag1.
    /// </summary>
    public class Hitag1 : TransponderProtocolBase
    {
        internal Hitag1(Reader reader) : base(reader) { }

        /// <summary>
        /// Gets the UID of the current transponder.
        /// </summary>
        /// <returns>UID of current transponder</returns>
        public string GetUid()
        {
            // The UID is whatever follows the four-character reply prefix.
            string strResp = _reader.StxEtxRequest("6200").Substring(4);
            return strResp;
        }
    }
}
