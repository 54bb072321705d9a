/*
 * Wraps an STX/ETX response string and converts it implicitly to and from string and to arrays of
 * nullable integers. The text is split into fields: "0y" plus a fixed number of hex digits is a
 * value, and any other two characters are an empty entry.
 */
using System;
using System.Collections.Generic;

namespace Quabera
{
    /// <summary>
    /// StxEtx response classification. Implements receiving and storing of responses froming from STXxxxxxxxxxxxxxxxETX.
    /// </summary>
    class StxEtxDataResponse
    {
        private string _response;

        public StxEtxDataResponse(string response)
        {
            _response = response;
        }

        public static implicit operator string(StxEtxDataResponse response)
        {
            return response._response;
        }

        public static implicit operator StxEtxDataResponse(string response)
        {
            return new StxEtxDataResponse(response);
        }

        /// <summary>
        /// Each value takes 16 hex digits, which fit a UInt64.
        /// </summary>
        public static implicit operator UInt64?[](StxEtxDataResponse response)
        {
            return response.Parse(16);
        }

        public static implicit operator UInt32?[](StxEtxDataResponse response)
        {
            // Eight hex digits per value fit a UInt32, so the cast below cannot lose bits.
            UInt64?[] interim = response.Parse(8);
            UInt32?[] result = new UInt32?[interim.Length];
            for (int i = 0; i < interim.Length; i++)
            {
                if (interim[i] != null)
                    result[i] = (UInt32)interim[i];
                else
                    result[i] = null;
            }
            return result;
        }

        public static implicit operator UInt16?[](StxEtxDataResponse response)
        {
            // Four hex digits per value fit a UInt16, so the cast below cannot lose bits.
            UInt64?[] interim = response.Parse(4);
            UInt16?[] result = new UInt16?[interim.Length];
            for (int i = 0; i < interim.Length; i++)
            {
                if (interim[i] != null)
                    result[i] = (UInt16)interim[i];
                else
                    result[i] = null;
            }
            return result;
        }
        
        /// <summary>
        /// With size 4, "0y0012000y0034" gives [18, null, 52]. A truncated value field makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        UInt64?[] Parse(int size)
        {
            int pos = 0;
            List<UInt64?> result = new List<UInt64?>();

            while (_response.Length > pos)
            {
                if (_response.Substring(pos,2) == "0y")
                {
                    result.Add(UInt64.Parse(_response.Substring(pos + 2, size), System.Globalization.NumberStyles.HexNumber));
                    pos += 2 + size;
                }
                else
                {
                    result.Add(null);
                    pos += 2;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Walks the text as Parse does, but each value becomes a byte array from
        /// StringUtil.HexStrToByteArray. Here size counts hex characters, not bytes.
        /// </summary>
        internal IList<byte[]> ParseToListOfByteArray(int size)
        {
            List<byte[]> values = new List<byte[]>();

            int pos = 0;
            while (_response.Length > pos)
            {
                if (_response.Substring(pos, 2) == "0y")
                {
                    pos += 2;                    
                    byte[] value = StringUtil.HexStrToByteArray(_response.Substring(pos, size));
                    pos += size;

                    values.Add(value);
                }
                else
                {
                    values.Add(null);
                    pos += 2;
                }
            }

            return values;            
        }
    }
}
