/*
 * Turns a string of hex pairs into text, one char per pair.
 */
namespace FenveLix.Lib
{
	using System;
	using FenveLix;

    internal class StringUtil
    {
		/// <summary>
		/// Converts Hex dump to string
		/// </summary>
		/// <param name="src">HEX string</param>
		/// <returns>decoded string</returns>
		public static string HexDumpToString(string src)
		{
			// Uses half the length, so the last char of an odd-length input is ignored.
			return HexDumpToString(src, src.Length / 2);
		}

		public static string HexDumpToString(string src, int count)
		{
			System.Text.StringBuilder hex_str = new System.Text.StringBuilder();
			for (int i = 0; i < count; i++)
			{
				string hex_word = src.Substring(i * 2, 2);
				try
				{
					// A pair that is not hex is skipped, so the result can be shorter than count.
					char val = (char)UInt16.Parse(hex_word, System.Globalization.NumberStyles.HexNumber);
					hex_str.Append(val);
				}
				catch (FormatException)
				{
				}
			}
			return hex_str.ToString();
		}
    }
}
