namespace Quabera
{
    /// <summary>
    /// Transponder methods for Unique.
    /// </summary>
    public class Unique : TransponderProtocolBase
    {
        internal Unique(Reader reader) : base(reader) { }

        /// <summary>
        /// Gets the UID of the current transponder.
        /// </summary>
        /// <returns>UID of current transponder</returns>
        public string GetUid()
        {
            return _reader.StxEtxRequest("6100").Substring(4);
        }
    }
}
