/*
 * Reports a reply whose function code differs from the command's, keeping both strings and both
 * codes.
 */
using System;

namespace Quabera
{
    public class StxEtxFunctionMismatchException : ApplicationException
    {
        private ushort _expected;
        private ushort _received;
        private string _cmd;
        private string _resp;

        internal StxEtxFunctionMismatchException(string cmd, string resp) : base("The response does not match the command.")
        {
            _resp = resp;
            _cmd = cmd;
            // Both codes are the first four characters read as hex, so command "200C" with reply
            // "200D..." gives 0x200C and 0x200D. Non-hex text makes the constructor throw
            // FormatException.
            _expected = ushort.Parse(_cmd.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
            _received = ushort.Parse(_resp.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
        }

        public ushort Expected
        {
            get
            {
                return _expected;
            }
        }
        public ushort Received
        {
            get
            {
                return _received;
            }
        }
        public string Command
        {
            get
            {
                return _cmd;
            }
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
