/*
 * Reads a Motorola-S record file, from a stream or a path, into its record lines and then extracts
 * a FlashPageHeader from the data. Read passes each line to validateSrecLine, which checks length,
 * byte count and checksum and throws FlashPageHeaderException on a malformed line. It fixes the
 * address width in _sx from the first S1-S3 record and keeps only S0-S3 and S7-S9 lines. After
 * reading, Validate calls FindPghdStart to find the first S line whose data starts with the header
 * marker, and ExtractHeader joins the data of that line and the following lines into the header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FenveLix.FlasherLib
{
    public class FlasherHexFile
    {
        public FlashPageHeader Pghd { get; private set; }
        public List<string> Lines { get; private set; }

        /// <summary>
        /// Address type of the data records (1-3), set by the first S1-S3 line and 0 until then; it
        /// decides where the address ends and the data begins.
        /// </summary>
        private int _sx;
        /// <summary>
        /// Largest data byte count seen in any non-S0 record.
        /// </summary>
        private int _width;

        private FlasherHexFile()
        {
            Lines = new List<string>();
        }

        public FlasherHexFile(Stream stream) : this()
        {

            // The reader, and with it the stream, is disposed before Validate runs, so Validate
            // works only on Lines.
            using (StreamReader reader = new StreamReader(stream))
            {
                Read(reader);
            }
            Validate();
        }

        public FlasherHexFile(string filePath) : this()
        {

            using (StreamReader reader = new StreamReader(filePath))
            {
                Read(reader);
            }
            Validate();
        }

        private void Read(StreamReader streamReader)
        {
            string line;
            while ((line = streamReader.ReadLine()) != null)
            {
                if (validateSrecLine(line))
                    Lines.Add(line);
            }
        }

        private void Validate()
        {
            int hdrStart = FindPghdStart(_sx, 0L);
            Pghd = ExtractHeader(_sx, hdrStart);
        }

        private bool validateSrecLine(string srec)
        {
            // A line shorter than 4 chars, one not starting with S or X, or one whose second char
            // is not a digit falls through to the throw at the end, so even a blank line rejects
            // the whole file.
            if (srec.Length >= 4 && (srec.StartsWith("S") || srec.StartsWith("X")))
            {
                if (Char.IsDigit(srec.ElementAt(1)))
                {
                    int sx = getSxFromSrec(srec);
                    // The byte count in chars 2-3 must equal the number of hex pairs after the
                    // 4-char prefix; a 42-char line needs a count of 0x13 (19).
                    if (getByteCountFromSrec(srec) != (srec.Length - 4) / 2)
                    {
                        throw new FlashPageHeaderException("Record size mismatch in Motorola-S file");
                    }
                    if (calcSrecCheck(srec) != 0)
                    {
                        throw new FlashPageHeaderException("Checksum error in Motorola-S file");
                    }
                    // Every record is checked; S0-S3 and S7-S9 are kept, any other type, such as
                    // S5 or S6, is dropped.
                    if ((sx >= 0 && sx < 4) || (sx > 6 && sx < 10))
                    {
                        if (sx > 0 && sx < 4)
                        {
                            // Mixing S1, S2 and S3 data records throws, because one address width
                            // is used for the whole file.
                            if (_sx > 0 && _sx != sx)
                            {
                                throw new FlashPageHeaderException("Ambiguous Motorola-S file");
                            }
                            _sx = sx;
                        }
                        // Data bytes are the line length minus type (2), count (2), address
                        // (2+2*_sx) and checksum (2); an S1 line of 42 chars gives (42-10)/2 = 16.
                        int width = (srec.Length - (6 + _sx * 2 + 2)) / 2;
                        if (sx != 0 && width > _width)
                        {
                            _width = width;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            throw new FlashPageHeaderException("Not a valid Motorola-S file");
        }

        private int getSxFromSrec(string srec)
        {
            return (int)Char.GetNumericValue(srec.ElementAt(1));
        }

        private int getByteCountFromSrec(string srec)
        {
            return int.Parse(srec.Substring(2, 2), NumberStyles.HexNumber);
        }

        private int calcSrecCheck(string record)
        {
            int sum = 0;
            // Sums each byte from the count through the trailing checksum, modulo 256, and returns
            // the complement. A valid record sums to 0xFF, so the result is 0. Example:
            // "S1030000FC" gives 03+00+00+FC = FF.
            for (int i = 1; i < record.Length / 2; i++)
            {
                sum += int.Parse(record.Substring(i * 2, 2), NumberStyles.HexNumber);
                sum &= 0xFF;
            }
            return (~sum) & 0xFF;
        }

        /// <summary>
        /// Returns the index of the header's line in Lines, X lines included.
        /// </summary>
        private int FindPghdStart(int sx, long hdraddr)
        {
            int lineNum = 0;
            foreach (string thisLine in Lines)
            {
                if (thisLine.ElementAt(0) == 'S')
                {
                    // Skipping 6+sx*2 chars passes type, count and address, so the marker is
                    // tested at the start of the data field.
                    if (thisLine.Substring(6 + sx * 2).StartsWith("50474844"))
                    {
                        // A nonzero hdraddr must also match the address field, formatted to 2+sx*2
                        // uppercase digits; Validate passes 0, so the first marker line wins.
                        if ((hdraddr == 0) || (thisLine.Substring(4).StartsWith(hexToStringL(hdraddr, 2 + sx * 2))))
                        {
                            return lineNum;
                        }
                    }
                }
                lineNum++;
            }
            throw new FlashPageHeaderException("Page Header not found");
        }

        private FlashPageHeader ExtractHeader(int sx, int hdrstart)
        {
            string thisLine = Lines[hdrstart].Substring(4, 2 + sx * 2);
            thisLine = "0000" + thisLine;
            thisLine = thisLine.Substring(thisLine.Length - 8, 8);

            int lineNum = 0;
            string data = "";
            // Collects data hex from the header line onward until it holds at least MAX_SIZE chars
            // or Lines runs out; a whole line's data is appended each time, so the result can
            // overshoot.
            while ((data.Length < FlashPageHeader.MAX_SIZE) && (hdrstart + lineNum < Lines.Count))
            {
                string srec = Lines[hdrstart + lineNum];
                // S0, S7-S9 and X lines add no data but still advance lineNum.
                if (srec.StartsWith("S" + sx))
                {
                    int nStart = 6 + sx * 2;
                    // Takes the data field and leaves out the 2-char checksum at the end.
                    data += srec.Substring(nStart, srec.Length - 2 - nStart);
                }
                lineNum++;
            }
            return new FlashPageHeader(data);
        }

        private static string hexToStringL(long value, int digits)
        {
            // The X format pads to at least the given number of digits, so 0x1000 with 6 digits
            // gives "001000".
            return value.ToString("X" + digits);
        }
    }
}
