/*
 * Carries an STX/ETX error code and the raw response, and the response constructor reads the code
 * from the reply text.
 */
using System;

namespace Quabera
{    
    public class StxEtxException : ApplicationException
    {
        private StxEtxError _code;
        private string _resp;
        
        internal StxEtxException(string resp) : base(TryExtractErrorCode(resp).ToString())
        {
            _code = TryExtractErrorCode(resp);            
            _resp = resp;
        }

        /// <summary>
        /// Response stays null with this constructor.
        /// </summary>
        internal StxEtxException() : base(StxEtxError.UnspecifiedError.ToString())
        {
            _code = StxEtxError.UnspecifiedError;
        }

        internal StxEtxException(StxEtxError code) : base(code.ToString())
        {
            _code = code;
            _resp = code.ToString();
        }

        /// <summary>
        /// Two hex digits at position 6 give the code, so "xxxxxx03" gives 3. Non-hex text gives
        /// UnspecifiedError, and a response shorter than eight characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static StxEtxError TryExtractErrorCode(string resp)
        {
            byte _err;
            if(byte.TryParse(resp.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, null, out _err))
            {
                return (StxEtxError)_err;
            }
            return StxEtxError.UnspecifiedError;
        }

        public StxEtxError Code
        {
            get
            {
                return _code;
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
