/*
 * Loads a firmware resource package that is itself a ZIP archive, from a path or from an entry
 * nested in an outer ZIP. It reads the package's versioninfo.txt key=value lines into a
 * VersionInfo and keeps the package's raw bytes in Content. The device name comes from the file
 * name, not from the package contents. Callers then use GetInfo for display, IsCompatibleWith to
 * check the package against a main firmware page header, and IsIdenticalWith to compare it with a
 * VersionInfo built from a device response by FromStxEtxResponse.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace FenveLix.FlasherLib
{
    public class ResourceArchive
    {
        /// <summary>
        /// Holds the whole package file byte for byte, not just one entry, so it can be sent on
        /// as-is.
        /// </summary>
        public byte[] Content { get; private set; }
        /// <summary>
        /// Upper-cased file-name prefix; stays null when the name has no '-', which makes both
        /// compatibility checks return false.
        /// </summary>
        private string deviceInfo;
        private VersionInfo versionInfo;

        /// <summary>
        /// Shared setup for both public constructors; the int parameter only tells this overload
        /// apart from the public string constructor. For "abc-1.2.zip", deviceInfo becomes "ABC".
        /// </summary>
        private ResourceArchive(string fileName, int dummyParam)
        {
            versionInfo = new VersionInfo();

            if (!String.IsNullOrEmpty(fileName))
            {
                var index = fileName.IndexOf('-');
                if (index != -1)
                {
                    deviceInfo = fileName.Substring(0, index).ToUpper();
                }
            }
        }

        /// <summary>
        /// The entry must hold a ZIP archive itself. It is opened twice because the first stream is
        /// used up and disposed by the inner ZipArchive before the raw bytes can be copied.
        /// </summary>
        public ResourceArchive(ZipArchiveEntry entry)
            : this(entry.Name, 0)
        {
            using (Stream fstream = entry.Open())
            using (ZipArchive archive = new ZipArchive(fstream))
            {
                ReadVersionInfo(archive);
            }
            // A fresh stream starts at the entry's first byte, so Content gets the full package.
            using (Stream fstream = entry.Open())
            {
                ReadContent(fstream);
            }
        }

        /// <summary>
        /// Reads the file twice in the same way: first as a ZIP for the version text, then as plain
        /// bytes for Content.
        /// </summary>
        public ResourceArchive(string filePath)
            : this(Path.GetFileName(filePath), 0)
        {
            using (ZipArchive archive = ZipFile.OpenRead(filePath))
            {
                ReadVersionInfo(archive);
            }
            using (Stream fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                ReadContent(fstream);
            }
        }

        private void ReadVersionInfo(ZipArchive archive)
        {
            // The archive must contain versioninfo.txt at its root, because the returned entry is
            // opened with no null check.
            var versionEntry = archive.GetEntry("versioninfo.txt");

            using (Stream fstream = versionEntry.Open())
            using (StreamReader reader = new StreamReader(fstream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first two pieces are used, so "a=b=c" stores "b", and a line
                    // without '=' is skipped. Later lines with the same key overwrite earlier
                    // ones.
                    string[] info = line.Split('=');
                    if (info.Length > 1) versionInfo.UpdateInfo(info[0], info[1]);
                }
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end; both callers pass a newly opened
        /// stream.
        /// </summary>
        private void ReadContent(Stream stream)
        {
            using (MemoryStream source = new MemoryStream())
            {
                stream.CopyTo(source);
                Content = source.ToArray();
            }
        }

        /// <summary>
        /// The version text is flattened with VersionInfo.ToString, so the result only carries
        /// display strings.
        /// </summary>
        public FirmwareInfo GetInfo()
        {
            return new FirmwareInfo
            {
                DeviceInfo = deviceInfo,
                VersionInfo = versionInfo.ToString(),
            };
        }

        /// <summary>
        /// Needs an exact, case-sensitive device name match, then the header's major.minor must be
        /// at least the required version. With 2.5 required, a header of 2.4 fails, while 2.5 and
        /// 3.0 pass.
        /// </summary>
        public bool IsCompatibleWith(FlashPageHeader pghMainFw)
        {
            if (pghMainFw == null || deviceInfo == null || !deviceInfo.Equals(pghMainFw.DeviceName))
            {
                return false;
            }

            if (pghMainFw.MajorVersionNumber < versionInfo.ReqiredMainFwMajor)
            {
                return false;
            }
            else if (pghMainFw.MajorVersionNumber == versionInfo.ReqiredMainFwMajor &&
                     pghMainFw.MinorVersionNumber < versionInfo.ReqiredMainFwMinor)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares device name and build numbers, and treats any modified or mixed build on either
        /// side as not identical, even if the numbers match.
        /// </summary>
        internal bool IsIdenticalWith(VersionInfo otherArchiveVersion)
        {
            if (deviceInfo == null || !deviceInfo.Equals(otherArchiveVersion.SysName))
            {
                return false;
            }

            return versionInfo.Major == otherArchiveVersion.Major
                && versionInfo.Minor == otherArchiveVersion.Minor
                && versionInfo.Build == otherArchiveVersion.Build
                && !versionInfo.IsModified && !otherArchiveVersion.IsModified
                && !versionInfo.IsMixed && !otherArchiveVersion.IsMixed;
        }

        /// <summary>
        /// Values start at zero, false or null, and each is set either key by key through
        /// UpdateInfo or all at once by FromStxEtxResponse.
        /// </summary>
        public class VersionInfo
        {
            /// <summary>
            /// Shared all-default instance; UpdateInfo is public, so calling it on this object
            /// changes it for every user.
            /// </summary>
            public readonly static VersionInfo Unknown = new VersionInfo();

            public byte Major { get; private set; }
            public byte Minor { get; private set; }
            public int Build { get; private set; }
            public bool IsModified { get; private set; }
            public bool IsMixed { get; private set; }
            public String SoftwareStatus { get; private set; }
            public String SysName { get; private set; }
            public String Comment { get; private set; }
            public String BuildDate { get; private set; }
            public byte ReqiredMainFwMajor { get; private set; }
            public byte ReqiredMainFwMinor { get; private set; }

            /// <summary>
            /// Keys ignore spaces and case, so "Build Date" matches "builddate". Unknown keys and
            /// empty keys are ignored.
            /// </summary>
            public void UpdateInfo(string key, string value)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    key = key.Replace(" ", "").ToLower();
                    value = value.Trim();
                    switch (key)
                    {
                        case "version":
                            var version = ParseVersion(value);
                            Major = version.Item1;
                            Minor = version.Item2;
                            break;
                        case "build":
                            int build;
                            // A failed parse, such as text with no leading digits, leaves build at
                            // 0. "123mx" gives 123, with IsModified and IsMixed both true.
                            Int32.TryParse(GetNumberPart(value), out build);
                            Build = build;
                            value = value.ToLower();
                            // The whole value is searched, not just the text after the number, for
                            // the letters m and x.
                            IsModified = value.Contains("m");
                            IsMixed = value.Contains("x");
                            break;
                        case "softwarestatus":
                            SoftwareStatus = value;
                            break;
                        case "comment":
                            Comment = value;
                            break;
                        case "builddate":
                            BuildDate = value;
                            break;
                        case "reqmainfwversion":
                            var reqVersioin = ParseVersion(value);
                            ReqiredMainFwMajor = reqVersioin.Item1;
                            ReqiredMainFwMinor = reqVersioin.Item2;
                            break;
                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// Returns only the leading digits: "12a3" gives "12", and "a12" gives an empty string.
            /// </summary>
            private static string GetNumberPart(string str)
            {
                StringBuilder sb = new StringBuilder();
                var chars = str.ToCharArray();
                int i = 0;
                while (i < chars.Length && Char.IsDigit(chars[i]))
                {
                    sb.Append(chars[i]);
                    ++i;
                }
                return sb.ToString();
            }

            /// <summary>
            /// Produces multi-line text with "\n" separators, for example "Version: 1.2" then
            /// "Build number: 345 [mx]". Fields that were never set print as empty text.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Version: {0}.{1}\n", Major, Minor));
                sb.Append(string.Format("Build number: {0}", Build));
                if (IsModified || IsMixed)
                {
                    sb.Append(" [");
                    if (IsModified)
                    {
                        sb.Append("m");
                    }
                    if (IsMixed)
                    {
                        sb.Append("x");
                    }
                    sb.Append("]");
                }
                sb.Append("\n");
                sb.Append("Software status: " + SoftwareStatus + "\n");
                sb.Append("Comment: " + Comment + "\n");
                sb.Append("Build date: " + BuildDate);

                return sb.ToString();
            }

            /// <summary>
            /// Reads a string of fixed and length-prefixed fields, mostly in hex. Characters 12 to
            /// 15 are skipped. A response that is too short, or that holds non-hex text, throws
            /// from Substring or Convert.
            /// </summary>
            public static VersionInfo FromStxEtxResponse(String response)
            {
                // Getting Origin Version Number (Not changed)
                var versionInfo = new ResourceArchive.VersionInfo
                {
                    Major = Convert.ToByte(response.Substring(0, 2), 16),
                    Minor = Convert.ToByte(response.Substring(2, 2), 16),
                    Build = Convert.ToInt16(response.Substring(4, 4), 16)
                };

                // Getting Version Number (Changed)
                byte revisionStatus = Convert.ToByte(response.Substring(8, 2));
                // The status field is read in decimal, since no base is given. Bit 0 marks
                // modified and bit 1 marks mixed, so "03" sets both.
                versionInfo.IsModified = (revisionStatus & 1) == 1;
                versionInfo.IsMixed = (revisionStatus & 2) == 2;

                // Getting Software Status
                byte statusCode = Convert.ToByte(response.Substring(10, 2), 16);
                // Codes 0 to 3 map to names; any other code leaves SoftwareStatus null.
                switch (statusCode)
                {
                    case 3:
                        versionInfo.SoftwareStatus = "alpha";
                        break;
                    case 2:
                        versionInfo.SoftwareStatus = "beta";
                        break;
                    case 1:
                        versionInfo.SoftwareStatus = "public beta";
                        break;
                    case 0:
                        versionInfo.SoftwareStatus = "release";
                        break;
                    default:
                        break;
                }

                byte resultLength;
                // Fields from here on run in sequence, so curIndex is moved past each field as it
                // is read.
                int curIndex = 16;

                // Required main fw version
                versionInfo.ReqiredMainFwMajor = Convert.ToByte(response.Substring(curIndex, 2), 16); curIndex += 2;
                versionInfo.ReqiredMainFwMinor = Convert.ToByte(response.Substring(curIndex, 2), 16); curIndex += 2;

                // Getting SysName
                resultLength = Convert.ToByte(response.Substring(curIndex, 2), 16); curIndex += 2;
                // The two hex digits give a count of characters, so "05" takes the next five
                // characters as SysName.
                versionInfo.SysName = response.Substring(curIndex, resultLength); curIndex += (resultLength);

                // Getting Comment
                resultLength = Convert.ToByte(response.Substring(curIndex, 2), 16); curIndex += 2;
                versionInfo.Comment = response.Substring(curIndex, resultLength); curIndex += (resultLength);

                // Getting build date
                DateTime buildDate = DateTime.ParseExact(response.Substring(curIndex, 8), "ddMMyyyy", CultureInfo.InvariantCulture);
                // The 8-character ddMMyyyy date is turned into dd.MM.yyyy; an invalid date throws
                // FormatException.
                versionInfo.BuildDate = buildDate.ToString("dd.MM.yyyy");

                return versionInfo;
            }

            /// <summary>
            /// "2.5" gives (2,5), "3" gives (3,0), and "1.2.3" ignores the third part. A part that
            /// is not a number from 0 to 255 throws from Byte.Parse.
            /// </summary>
            private static Tuple<byte, byte> ParseVersion(string versionStr)
            {
                if (!String.IsNullOrEmpty(versionStr))
                {
                    byte major = 0, minor = 0;
                    var parts = versionStr.Split('.');
                    if (parts.Length > 0)
                    {
                        major = Byte.Parse(parts[0]);
                    }
                    if (parts.Length > 1)
                    {
                        minor = Byte.Parse(parts[1]);
                    }
                    return new Tuple<byte, byte>(major, minor);
                }
                else
                {
                    return new Tuple<byte, byte>(0, 0);
                }
            }
        }
    }
}
