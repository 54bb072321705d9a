namespace Quabera
{
    /// <summary>
    /// Transponder methods for Temic Titan.
    /// </summary>
    public class Titan : TransponderProtocolBase
    {
        internal Titan(Reader reader) : base(reader) { }

        /// <summary>
        /// Gets the UID of the current transponder.
        /// </summary>
        /// <returns>UID of current transponder</returns>
        public string GetUid()
        {
            string param1 = "20";
            string param2 = "21";
            // The two parameters are appended directly after "4400s"; the reply minus its
            // four-character prefix is the UID.
            string strResp = _reader.StxEtxRequest("4400s" + param1 + param2).Substring(4);
            return strResp;
        }
    }
}
