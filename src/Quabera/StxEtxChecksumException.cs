using System;

namespace Quabera
{
    /// <summary>
    /// Exception occurs when response contains invalid checksum.
    /// </summary>
    public class StxEtxChecksumException : ApplicationException
    {
        private string _resp;
        private byte _expected;
        private byte _received;

        internal StxEtxChecksumException(string resp): base("Checksum mismatch.")
        {
            _resp = resp;
            // The received checksum is taken as the response's last character, and the expected
            // one is recomputed over the characters before it.
            _received = ((byte)resp.ToCharArray()[resp.Length - 1]);
            _expected = (byte)Reader.Checksum(resp.Substring(0, resp.Length - 1));
        }

        public string Response
        {
            get
            {
                return _resp;
            }
        }
        public byte Expected
        {
            get
            {
                return _expected;
            }
        }
        public byte Received
        {
            get
            {
                return _received;
            }
        }
    }
}
