namespace Quabera
{

    /// <summary>
    /// Exception occurs when response contains invalid framing characters.
    /// </summary>
    public class StxEtxFramingException : System.ApplicationException
    {
        private string _resp;

        internal StxEtxFramingException(string resp): base("Invalid framing character received.")
        {
            _resp = resp;
        }

        public string Response
        {
            get
            {
                return _resp;
            }
        }
    }
}
