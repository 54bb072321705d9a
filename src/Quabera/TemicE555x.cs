namespace Quabera
{
    /// <summary>
    /// Transponder methods for Temic E555x.
    /// </summary>
    public class TemicE555x : TransponderProtocolBase
    {
        internal TemicE555x(Reader reader) : base(reader) { }

        /// <summary>
        /// Gets the UID of the current transponder
        /// </summary>
        /// <returns>UID of current transponder</returns>
        public string GetUid()
        {
            string cmd = "6200";
            string strResp = _reader.StxEtxRequest(cmd);
            // The first four characters of the reply are skipped; the rest is returned as the UID.
            string uid = strResp.Substring(4);
            return uid;
        }

        /// <summary>
        /// Attempts to recognize a Temic tag
        /// </summary>
        /// <returns>true if a Temic tag was recognized, otherwise false</returns>
        public bool Recognize()
        {
            string cmd = "3600S";
            // Only the code following the four-character reply prefix is compared; "01" means
            // recognized, any other code means not.
            string strResp = _reader.StxEtxRequest(cmd).Substring(4);
            return strResp == "01"; //ok if 01 , 03 otherwise
        }
    }

}
