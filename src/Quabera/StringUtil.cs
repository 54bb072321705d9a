using System;
using System.Text;
// Needed to suppress/justify code analysis warnings
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Quabera
{
    /// <summary>
    /// A collection of utility functions to handle strings
    /// </summary>
    public class StringUtil
    {
        /// <summary>
        /// Helper for binary to hex conversion.
        /// </summary>
        /// <param name="byteArr">Binary array</param>
        /// <returns>Hex string</returns>
        public static string ByteArrayToHexString(byte[] byteArr)
        {
            // Two hex digits per byte, so the final length is known in advance.
            StringBuilder sb = new StringBuilder(byteArr.Length * 2);
            AppendByteArrayAsHexString(sb, byteArr);
            return sb.ToString();
        }

        /// <summary>
        /// Helper for binary to hex conversion.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
            Justification = "Behaviour wouldn't be well discoverable")]
        internal static void AppendByteArrayAsHexString(StringBuilder strBuilder, byte[] byteArr)
        {
            foreach (byte b in byteArr)
                strBuilder.AppendFormat("{0:X2}", b);
        }

        /// <summary>
        /// Converts an ASCII string to a HEX string representing the ASCII chars
        /// </summary>
        /// <param name="inputStr">the ASCII string</param>
        /// <returns>the HEX string</returns>
        ///
        public static string StringToHexStr(string inputStr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char next in inputStr)
                sb.Append(((int)next).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Converts a HEX string to a byte array
        /// </summary>
        /// <param name="hexStr">the HEX string</param>
        /// <returns>the byte array</returns>
        public static byte[] HexStrToByteArray(string hexStr)
        {
            // An odd-length input drops its last digit; a non-hex pair throws FormatException.
            int cnt = hexStr.Length / 2;
            byte[] b = new byte[cnt];

            int i = 0;
            for (int j = 0; j < cnt; j++)
            {
                b[j] = System.Byte.Parse(hexStr.Substring(i, 2), NumberStyles.HexNumber);
                i += 2;
            }
            return b;
        }

        /// <summary>
        /// Converts Hex to a ASCII string
        /// </summary>
        /// <param name="src">the string which contains the hex values</param>
        /// <returns>the ASCII string</returns>
        ///
        public static string HexStrToString(string src)
        {
            // Decodes every complete pair; a trailing odd digit is ignored.
            return HexStrToString(src, src.Length/2);
        }

        /// <summary>
        /// Pairs that fail to parse are skipped rather than failing the whole string, so the result
        /// can be shorter than count.
        /// </summary>
        public static string HexStrToString(string src, int count)
        {
            StringBuilder sb = new StringBuilder();
            // count is in characters, i.e. pairs; reading past the end of src throws from
            // Substring, which is also swallowed, leaving that char out.
            for (int i = 0; i < count; i++)
            {
                string hex = src.Substring(i * 2, 2);
                try
                {
                    char c = (char)UInt16.Parse(hex, NumberStyles.HexNumber);
                    sb.Append(c);
                }
                catch (System.FormatException)
                {
                    // Caused by (probably) occupied memory banks. Keep hopping...
                }
                catch (Exception)
                {
                    // Keep hopping...
                }
            }
            return sb.ToString();
        }

        public static string UShortArrayToHexString(ushort[] values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ushort val in values)
            {
                // Four uppercase hex digits per value: 0x1F gives "001F".
                sb.AppendFormat("{0:X4}", val);
            }
            return sb.ToString();
        }
    }
}
