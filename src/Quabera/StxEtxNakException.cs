using System;

namespace Quabera
{
    /// <summary>
    /// Exception for immediate STX/ETX NAK bytes ('!') received while reading response.
    /// </summary>
    public class StxEtxNakException : ApplicationException
    {
        private string _resp;

        internal StxEtxNakException(string resp)
            : base("NAK character received.")
        {
            // May be partial or empty; it holds what was read before the NAK, not including the
            // NAK itself.
            _resp = resp;

        }

        /// <summary>
        /// Gets the response, currently contained in buffer.
        /// NOTE: The contained response is not complete, but rather the
        /// part of it, which was already read - if any. If not empty, it
        /// contains everything except of the terminating NAK.
        /// </summary>
        public string Response
        {
            get { return _resp; }
        }
    }
}
