/*
 * Parses a flash page header, which StringUtil.HexStrToString turns into one character per header
 * byte, into version, hardware, status and text fields, and compares headers to decide whether two
 * images are compatible. The constructor checks for the PGHD tag, and ParseHexHeader then reads
 * fixed offsets up to position 127. It swaps 16-bit words when the flags mark the other byte
 * order, and turns any read failure into FlashPageHeaderException. Matches, FitsOn and
 * DeviceTypeIdMatches apply the version and hardware rules, and Equals adds the text and status
 * fields on top of Matches. The GetFullDesc methods build display text through AppendToInfo.
 */
using Quabera;
using System;
using System.Linq;
using System.Text;

namespace FenveLix.FlasherLib
{
    public class FlashPageHeader
    {
        /// <summary>
        /// Holds the tag from positions 0–3 when present; it stays empty for an invalidated header.
        /// </summary>
        private string pghd;
        private int _hdver;
        private int _bytecount;
        private int _flags;
        private int _majver;
        private int _minver;
        private int _build;
        private int _majreq;
        private int _minreq;
        private int _bootmajreq;
        private int _bootminreq;
        private int _hwrev;
        private int _hwflags;
        /// <summary>
        /// Low byte of the hardware word at positions 18–19; after parsing, _hwflags keeps only
        /// that word's high byte.
        /// </summary>
        private int _hwid;
        private int _swstatus;
        private int _swvariant;
        private string _device;
        private string _comment;
        private string _bdate;
        private string _author;
        private string _fdate;
        private string _fname;
        private int _jitflags;
        private int _pagecrc;

        public static readonly int MAX_VERSION = 3;
        public static readonly int MAX_SIZE = 1024;

        /// <summary>
        /// Set when the PGHD tag is missing; parsing still goes on for non-blank data, leaving
        /// _hdver, _bytecount and _flags at zero.
        /// </summary>
        public bool WasInvalidated { get; private set; }

        /// <summary>
        /// HWFLAG_NOCHECK is tested after _hwflags was shifted right by 8, so it is bit 15 of the
        /// raw hardware word; a zero device id also turns the check off.
        /// </summary>
        public bool IgnoreDeviceId { get { return ((_hwflags & HWFLAG_NOCHECK) != 0) || _hwid==0; } }
        /// <summary>
        /// A revision with bit 15 set, or a zero revision, acts as a wildcard in Matches.
        /// </summary>
        public bool IgnoreHardwareRevision { get { return ((_hwrev & 0x8000) != 0) || _hwrev == 0; } }
        public bool IsBootSector { get { return ((_flags & HDRFLAG_BOOT) != 0); } }
        public bool IsInterface { get { return ((_flags & HDRFLAG_IFBRD) != 0); } }
        public bool IsInvalidationRequired { get { return ((_flags & HDRFLAG_INVUPD) != 0); } }
        public bool IsModified { get { return ((_flags & HDRFLAG_MODIFIED) != 0); } }
        public bool IsMixed { get { return ((_flags & HDRFLAG_MIXED) != 0); } }

        public string DeviceName { get { return _device.Trim(); } }
        public int DeviceTypeId { get { return _hwid; } }

        public string VersionInfo { get { return string.Format("{0}.{1}.{2}", _majver, _minver ,_build); } }
        public int MajorVersionNumber { get { return _majver; } }
        public int MinorVersionNumber { get { return _minver; } }

        public int RequiredMajorVersionNumber { get { return _majreq; } }
        public int RequiredMinorVersionNumber { get { return _minreq; } }

        public int HardwareRevIndex { get { return _hwrev; } }
        public string Comment { get { return _comment.Trim(); } }

        private static readonly int HDRFLAG_BOOT = 0x0001;
        private static readonly int HDRFLAG_STR16 = 0x0002;
        private static readonly int HDRFLAG_IFBRD = 0x0008;
        private static readonly int HDRFLAG_INVUPD = 0x0020;
        /// <summary>
        /// The test in ParseHexHeader succeeds when bit 7 of either flag byte is set.
        /// </summary>
        private static readonly int HDRFLAG_BENDIAN = 0x8080;
        private static readonly int HDRFLAG_MODIFIED = 0x0200;
        private static readonly int HDRFLAG_MIXED = 0x0400;

        private static readonly int HWFLAG_NOCHECK = 0x80;

        public FlashPageHeader(string src)
        {
            pghd = "";
            // Substring(0, 4) throws ArgumentOutOfRangeException when aux has fewer than four
            // characters, and that exception is not wrapped.
            string aux = StringUtil.HexStrToString(src);

            //check if PGHD exists
            if (!HexStringToRealString(aux.Substring(0, 4), 4, true).Equals("PGHD"))
            {
                // mark as non existing
                WasInvalidated = true;
            }

            ParseHexHeader(aux);
        }

        private void ParseHexHeader(string src)
        {
            bool isBdnMisMatch;
            bool isStr;

            // Without the tag, data made of one repeated 0x00 or 0xFF character counts as an empty
            // page and is rejected. Other data is parsed assuming swapped byte order and packed
            // strings, because there is no flag word to tell.
            if (WasInvalidated)
            {
                if (ContainsAnyData(src))
                {
                    isBdnMisMatch = true;
                    isStr = true;
                }
                else
                {
                    throw new FlashPageHeaderException("PGHD not found");
                }
            }
            else
            {
                pghd = HexStringToRealString(src.Substring(0, 4), 4, true);
                // Only header version 3 is accepted; for it, the byte count at position 5 must not
                // exceed the string length.
                _hdver = src.ElementAt(4);
                switch (_hdver)
                {
                    case 3:
                        try
                        {
                            _bytecount = src.ElementAt(5);
                            if (src.Length < _bytecount)
                            {
                                throw new FlashPageHeaderException("Invalid PGHD length (expected " + _bytecount + "; found " + src.Length + ")");
                            }
                            // For example, flag bytes 0x01, 0x80 give 0x0180; 0x0180 & 0x8080 is
                            // nonzero, so the word becomes 0x8001, and its clear STR16 bit makes
                            // strings packed.
                            _flags = (src.ElementAt(6) << 8) | src.ElementAt(7);
                            isBdnMisMatch = (_flags & HDRFLAG_BENDIAN) != 0;
                            if (isBdnMisMatch)
                            {
                                _flags = SwapBytes(_flags);
                            }
                            isStr = (_flags & HDRFLAG_STR16) == 0;
                        }
                        catch (Exception)
                        {
                            throw new FlashPageHeaderException("Format Error in Header Data");
                        }
                        break;

                    default:
                        throw new FlashPageHeaderException("Unrecognized Header Version");
                }
            }

            // A header shorter than 128 characters makes an index below fail; that failure
            // surfaces as "Format Error in Header Data".
            try
            {
                _majver = src.ElementAt(8);
                _minver = src.ElementAt(9);
                _build = (src.ElementAt(10) << 8) | src.ElementAt(11);
                if (isBdnMisMatch)
                {
                    _build = SwapBytes(_build);
                }
                _majreq = src.ElementAt(12);
                _minreq = src.ElementAt(13);
                _bootmajreq = src.ElementAt(14);
                _bootminreq = src.ElementAt(15);
                _hwrev = (src.ElementAt(16) << 8) | src.ElementAt(17);
                _hwflags = (src.ElementAt(18) << 8) | src.ElementAt(19);
                if (isBdnMisMatch)
                {
                    _hwrev = SwapBytes(_hwrev);
                    _hwflags = SwapBytes(_hwflags);
                }
                // For example, a raw word 0x8005 gives _hwid 0x05 and _hwflags 0x80, so
                // IgnoreDeviceId is true.
                _hwid = _hwflags & 0xFF;
                _hwflags >>= 8;
                _swstatus = src.ElementAt(21);
                _swvariant = (src.ElementAt(22) << 8) | src.ElementAt(23);
                if (isBdnMisMatch)
                {
                    _swvariant = SwapBytes(_swvariant);
                }
                // Each text field spans twice its character count so that both string layouts fit;
                // the 16 positions from 24 yield at most 8 device characters.
                _device = HexStringToRealString(src.Substring(24, 16), 8, isStr);
                _comment = HexStringToRealString(src.Substring(40, 36), 18, isStr);
                _bdate = HexStringToRealString(src.Substring(76, 16), 8, isStr);
                _author = HexStringToRealString(src.Substring(92, 8), 4, isStr);
                _fdate = HexStringToRealString(src.Substring(100, 16), 8, isStr);
                _fname = HexStringToRealString(src.Substring(116, 8), 4, isStr);
                _jitflags = (src.ElementAt(124) << 8) | src.ElementAt(125);
                _pagecrc = (src.ElementAt(126) << 8) | src.ElementAt(127);
                if (isBdnMisMatch)
                {
                    _jitflags = SwapBytes(_jitflags);
                    _pagecrc = SwapBytes(_pagecrc);
                }
            }
            catch (Exception)
            {
                throw new FlashPageHeaderException("Format Error in Header Data");
            }
        }
        /// <summary>
        /// Data counts as blank only when every character is the same and that character is 0 or
        /// 0xFF; an empty string has no distinct characters and counts as data.
        /// </summary>
        private bool ContainsAnyData(string src)
        {
            var allDistinctChars = src.Distinct();
            return allDistinctChars.Count() != 1 || (allDistinctChars.ElementAt(0) != 0 && allDistinctChars.ElementAt(0) != 0xFF);
        }

        public string GetFullDescDevice()
        {
            var desc = new StringBuilder();
            desc.Append(DeviceName);
            return desc.ToString();
        }

        internal string GetFullDescStatus()
        {
            return "";
        }

        internal string GetFullDescStorage()
        {
            var desc = new StringBuilder();
            AppendToInfo(desc, "Location", "Flash");
            AppendToInfo(desc, "Flash was programmed on", GetFormattedDate(_fdate));
            AppendToInfo(desc, "Performed by", _fname);
            return desc.ToString();
        }

        internal string GetFullDescVersion()
        {
            var desc = new StringBuilder();

            // The build line gets no newline so that the " [m]", " [x]" or " [mx]" marker can
            // follow it, e.g. " Build number: 42 [mx]" and then a newline.
            AppendToInfo(desc, "Version", string.Format("{0}.{1}", _majver, _minver));

            AppendToInfo(desc, "Build number", string.Format("{0}", _build), false);

            if (IsModified || IsMixed) {
                desc.Append(" [");
                if (IsModified)
                {
                    desc.Append("m");
                }
                if (IsMixed)
                {
                    desc.Append("x");
                }
                desc.Append("]");
            }
            desc.Append('\n');

            // An unknown status code gives "", so AppendToInfo leaves the line out.
            AppendToInfo(desc, "Software status", GetSwStatusStr());
            AppendToInfo(desc, "Comment", _comment);
            AppendToInfo(desc, "Build date", GetFormattedDate(_bdate), false);

            return desc.ToString();
        }

        private string GetSwStatusStr()
        {
            switch (_swstatus)
            {
                case 0x03: return "alpha";
                case 0x02: return "beta";
                case 0x01: return "public beta";
                case 0x00: return "release";
                default: return "";
            }
        }

        /// <summary>
        /// Expects eight characters in year, month, day order: "12345678" becomes "78.56.1234". Any
        /// other length gives "", which drops the line.
        /// </summary>
        private string GetFormattedDate(string srcDate)
        {
            if (srcDate.Length == 8)
            {
                return srcDate.Substring(6, 2) + "." + srcDate.Substring(4, 2) + "." + srcDate.Substring(0, 4);
            } else
            {
                return "";
            }
        }

        internal string GetFullDescServiceFlags()
        {
            return "";
        }

        internal string GetFullDescService()
        {
            return "";
        }

        /// <summary>
        /// Each entry is written as a leading space, then prefix, ": " and details. Null or empty
        /// details add nothing, so absent fields leave no empty label.
        /// </summary>
        private void AppendToInfo(StringBuilder info, string prefix, string details, bool addCarriageReturn = true)
        {
            if (!string.IsNullOrEmpty(details))
            {
                info.Append(" ");
                info.Append(prefix);
                info.Append(": ");
                info.Append(details);
                if (addCarriageReturn)
                    info.Append("\n");
            }
        }

        /// <summary>
        /// Packed strings (k = 1) are read at positions 0 to count-1; unpacked ones (k = 2) at 1,
        /// 3, 5 and so on. Characters outside 32–223 are dropped, so the result can be shorter than
        /// count.
        /// </summary>
        private string HexStringToRealString(string src, int count, bool packed)
        {
            var aux = new StringBuilder();
            var ch = new char();
            int k = packed ? 1 : 2;

            for (var i = 0; i < count; i++)
            {
                ch = src.ElementAt((i + 1) * k - 1);
                if (ch >= 32 && ch < 224)
                {
                    aux.Append(ch);
                }
            }
            return aux.ToString();
        }

        /// <summary>
        /// For example, 0x1234 becomes 0x3412.
        /// </summary>
        private int SwapBytes(int value)
        {
            return (value & 0xFF) << 8 | value >> 8;
        }

        /// <summary>
        /// Built from fields that Equals always compares, so equal headers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _device.GetHashCode() ^ (_majver << 16) ^ (_minver << 8) ^ _build;
        }

        /// <summary>
        /// Two headers are equal only if Matches holds, the device, comment, build date and author
        /// texts agree, and software status, variant, version triple and modified flag are all the
        /// same.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                var otherPageHdr = obj as FlashPageHeader;
                if (otherPageHdr == null || !Matches(otherPageHdr))
                {
                    return false;
                }
                if (!_device.Equals(otherPageHdr._device) ||
                    !_comment.Equals(otherPageHdr._comment) ||
                    !_bdate.Equals(otherPageHdr._bdate) ||
                    !_author.Equals(otherPageHdr._author))
                {
                    return false;
                }
                if (_swvariant != otherPageHdr._swvariant ||
                    _swstatus != otherPageHdr._swstatus)
                {
                    return false;
                }
                if (_majver != otherPageHdr._majver ||
                    _minver != otherPageHdr._minver ||
                    _build != otherPageHdr._build ||
                    IsModified != otherPageHdr.IsModified)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tag, header version and byte count are compared only when other is not invalidated.
        /// Hardware revision and device id are compared only when neither side treats them as
        /// wildcards. Two boot sectors never match.
        /// </summary>
        public bool Matches(FlashPageHeader other)
        {
            if (!other.WasInvalidated)
            {
                if (!pghd.Equals(other.pghd) || _hdver != other._hdver ||
                    _bytecount != other._bytecount)
                {
                    return false;
                }
            }

            if (!IgnoreHardwareRevision && !other.IgnoreHardwareRevision)
            {
                if (_hwrev != other._hwrev)
                {
                    return false;
                }
            }

            if (!IgnoreDeviceId && !other.IgnoreDeviceId && DeviceTypeId != other.DeviceTypeId)
            {
                return false;
            }

            if (IsBootSector)
            {
                if (other.IsBootSector)
                {
                    return false;
                }
                // Versions compare as (major << 8 | minor): a boot sector at 2.5 (0x0205) fails
                // against another header that requires boot 2.6 (0x0206).
                if ((_majver << 8 | _minver) < (other._bootmajreq << 8 | other._bootminreq))
                {
                    return false;
                }
            }
            else if (other.IsBootSector)
            {
                // Mirror of the case above: this header's boot requirement must not exceed the
                // boot sector's version.
                if ((_bootmajreq << 8 | _bootminreq) > (other._majver << 8 | other._minver))
                {
                    return false;
                }
            }
            return true;
        }

        public bool DeviceTypeIdMatches(FlashPageHeader other)
        {
            // A zero device id never matches, not even another zero.
            return DeviceTypeId != 0 && (DeviceTypeId == other.DeviceTypeId);
        }

        public bool FitsOn(FlashPageHeader old)
        {
            // For example, a header requiring 1.2 (0x0102) does not fit on an old one at 1.1
            // (0x0101).
            if ((_majreq << 8 | _minreq) > (old._majver << 8 | old._minver))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Thrown by parsing for a blank page without the tag, an unknown header version, or unreadable
    /// header data.
    /// </summary>
    public class FlashPageHeaderException : Exception
    {
        public FlashPageHeaderException(string msg) : base(msg)
        {
        }
    }
}
