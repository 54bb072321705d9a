using System.Globalization;


namespace FenveLix.FlasherLib {
    public class NumberUtil {
        /// <summary>
        /// Parses characters 2–3 as hex, so "E01A" gives 26. Input shorter than 4 characters
        /// throws.
        /// </summary>
        public static int StringToHex(string src) {
            return int.Parse(src.Substring(2, 2), NumberStyles.HexNumber);
        }

        /// <summary>
        /// converts a decimal into BCD (this terms is a bit misleading, but for historical reasons the name sticks)
        /// </summary>
        /// <param name="value">The value to convert</param>
        public static string BcdToString(int value, int digits) {
            // Only pads the decimal value; no BCD encoding happens. BcdToString(37, 4) gives
            // "0037".
            return DecToString(value, digits);
        }

        /// <summary>
        /// converts a decimal into a string
        /// 
        /// Example:    hex2dec(24510, 5) -> "24510"
        /// Example:    hex2dec(2451, 5) -> "02451"
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="digits">
        /// Sets the number of digits (before the comma!). If the value is shorter than the set number
        /// of digits, it gets filled with leading zeros.
        /// </param>
        public static string DecToString(int value, int digits) {
            // The sign is added after padding, so digits counts only digits: DecToString(-42, 4)
            // gives "-0042".
            bool isNeg = false;
            if (value < 0) {
                isNeg = true;
                value *= -1;
            }

            // convert to string and add zo the left
            string res = value.ToString();
            // Longer values are never cut: DecToString(123456, 4) gives "123456".
            while (res.Length < digits) {
                res = "0" + res;
            }

            return (isNeg ? "-" : "") + res;
        }
    }
}
