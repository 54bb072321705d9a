/*
 * Builds firmware files on disk (page headers, S-record files and zip bundles) and checks how
 * FirmwareFile, ResourceArchive and LicenseHashesStore read them. It then drives a Flasher against
 * a simulator reader. PageHeader feeds Srec, and Write saves each result into the per-instance
 * _dir. FlashableReader turns the same S-record lines into the request and reply pairs the
 * simulator answers, so PerformUpdate gets a reply for each record it sends. The Flasher tests
 * call EvaluateInstalledFw, ReadFile and CheckFirmwareCompatibility in that order before anything
 * else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FenveLix.FlasherLib;
using FenveLix.FlasherWpf.Lib;
using Quabera;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FlasherLib on firmware files made here, and flashing over STX/ETX on the simulator.
    /// </summary>
    public class FlasherTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory, named by
        /// a fresh GUID under the temp path. Nothing here deletes it afterwards.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// A version 3 page header of 128 bytes (hardware revision 1).
        /// </summary>
        internal static byte[] PageHeader(string device, int major, int minor, int build, int deviceId)
        {
            var header = new byte[128];
            // The ASCII magic "PGHD" fills bytes 0 to 3. All unset bytes stay zero.
            Encoding.ASCII.GetBytes("PGHD").CopyTo(header, 0);
            header[4] = 3;
            // Byte 5 holds 128, the same value as the array length.
            header[5] = 128;
            header[8] = (byte)major;
            header[9] = (byte)minor;
            // Only the low byte of build is stored, so a build above 255 wraps; 256 would be
            // written as 0.
            header[11] = (byte)build;
            // Byte 17 is the hardware revision; CompatibilityCheckRefusesFirmwareOfAnotherDevice
            // sets it to 0 to get the any-revision case.
            header[17] = 1;
            // Byte 19 is the device id; a test passes 0 to waive the device check.
            header[19] = (byte)deviceId;
            // The name starts at offset 24, which leaves 104 bytes; a longer name makes CopyTo
            // throw.
            Encoding.ASCII.GetBytes(device).CopyTo(header, 24);
            return header;
        }

        /// <summary>
        /// Builds one S-record line: a count byte (data length + 3 for two address bytes and the
        /// checksum), a big-endian 16-bit address, the data, and a ones' complement checksum.
        /// Example: Record("S9", 0, empty) gives bytes 03 00 00, sum 3, checksum 0xFC, so the line
        /// is "S9030000FC".
        /// </summary>
        private static string Record(string type, int address, byte[] data)
        {
            var bytes = new List<byte> { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address };
            bytes.AddRange(data);
            // Sum yields an int, and casting its complement to byte keeps the low 8 bits. The type
            // prefix is copied as given, which is how the non-standard "X1" line is made.
            return type + string.Concat(bytes.Select(b => b.ToString("X2"))) + ((byte)~bytes.Sum(b => b)).ToString("X2");
        }

        /// <summary>
        /// S-records with an X line and a data line before the header, and an S5 count record.
        /// </summary>
        internal static string[] Srec(byte[] header)
        {
            // Puts an S0 record, an X1 record and an S1 data record at 0x0010 ahead of the header,
            // so a reader must find the page header among other records.
            var lines = new List<string> { Record("S0", 0, Encoding.ASCII.GetBytes("test")), Record("X1", 0x0000, new byte[] { 1, 2 }), Record("S1", 0x0010, new byte[] { 0xAA, 0x55 }) };
            // A 128-byte header becomes four 32-byte S1 records, at 0x0100, 0x0120, 0x0140 and
            // 0x0160.
            for (int i = 0; i < header.Length; i += 32)
                lines.Add(Record("S1", 0x0100 + i, header.Skip(i).Take(32).ToArray()));
            // With a 128-byte header the list holds 3 + 4 = 7 lines, so the count record carries
            // 6, which leaves out the S0 line.
            lines.Add(Record("S5", lines.Count - 1, new byte[0]));
            lines.Add(Record("S9", 0, new byte[0]));
            return lines.ToArray();
        }

        private string Write(string name, string[] lines)
        {
            // Writes into this test's own directory and returns the full path. A file of the same
            // name is overwritten.
            string path = Path.Combine(_dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void ReadsSrecWithItsPageHeader()
        {
            var file = new FirmwareFile(Write("sir5000-main1-1.3.0.srec", Srec(PageHeader("SIR5000", 1, 3, 0, 5))));
            // The header is recovered from the S1 records at 0x0100 even though the X1 line and
            // the 0x0010 record come first.
            FlashPageHeader pghd = file.MainFw.Single().HexFile.Pghd;
            Assert.Equal("SIR5000", pghd.DeviceName);
            // Major, minor and build 1, 3, 0 are read back as "1.3.0".
            Assert.Equal("1.3.0", pghd.VersionInfo);

            // the extension in any case; a kept record with a wrong checksum refuses the file
            Assert.Single(new FirmwareFile(Write("SIR5000-MAIN1-1.3.0.SREC", Srec(PageHeader("SIR5000", 1, 3, 0, 5)))).MainFw);
            string[] corrupt = Srec(PageHeader("SIR5000", 1, 3, 0, 5));
            // corrupt[2] is the 0x0010 record "S105" "0010" "AA55" plus checksum. Character 8 is
            // the first digit of AA, so the data becomes 0A55 and the stored checksum no longer
            // matches.
            corrupt[2] = corrupt[2].Substring(0, 8) + "0" + corrupt[2].Substring(9);
            Assert.Throws<FlashPageHeaderException>(() => new FirmwareFile(Write("sir5000-main1-1.3.1.srec", corrupt)));
        }

        [Fact]
        public void MainFirmwareIsOrderedAgainForMoreSlotsThanParts()
        {
            var file = new FirmwareFile(Write("sir5000-main1-1.3.0.srec", Srec(PageHeader("SIR5000", 1, 3, 0, 5))));
            // The second installed header is built from the hex string of an "OTHER" page header,
            // so it matches no part in the file.
            var installed = new[] { file.MainFw[0].HexFile.Pghd, new FlashPageHeader(StringUtil.ByteArrayToHexString(PageHeader("OTHER", 1, 0, 0, 9))) };
            // OrderMainFw is called before ReOrderMainFw, which the test relies on.
            file.OrderMainFw(installed);
            FlashPageHeader[] ordered = file.ReOrderMainFw(installed);
            Assert.Equal("SIR5000", ordered[0].DeviceName);
            // The slot with no matching part in the file comes back null rather than being
            // dropped.
            Assert.Null(ordered[1]);
        }

        [Fact]
        public void ReadsBundleWithReleaseNotesAndLicence()
        {
            string path = Path.Combine(_dir, "sir5000-1.3.0.sfw");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The bundle entry's lines are joined with CRLF, unlike the file written by Write.
                Add(zip, "sir5000-main1-1.3.0.srec", string.Join("\r\n", Srec(PageHeader("SIR5000", 1, 3, 0, 5))));
                // notes and version files under the same part or device name
                Add(zip, "sir5000-main1-version.txt", "1.3.0");
                Add(zip, "sir5000-version.txt", "1.3");
                Add(zip, "ReleaseNotes.txt", "All parts.");
                // Both a general ReleaseNotes.txt and a part-named notes file exist. The assert
                // below shows that the part takes the part-named text.
                Add(zip, "sir5000-main1-ReleaseNotes.txt", "Faster inventory.");
                Add(zip, "license.txt", "Terms of use.");
            }
            var file = new FirmwareFile(path);
            Assert.Equal("Terms of use.", file.License);
            Assert.Equal("Faster inventory.", file.MainFw.Single().ReleaseNotes);
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream, which finishes that entry before the
            // next CreateEntry.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }

        [Fact]
        public void ReadsResourceArchiveThatOthersHoldOpen()
        {
            string path = Path.Combine(_dir, "SIR5000-mres-1.0.zip");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                Add(zip, "versioninfo.txt", "Version=1.0\n\nBuild=3\nReqMainFwVersion=1.2\n");
            // The test keeps the archive open read-only with read sharing while FirmwareFile and
            // ResourceArchive read it.
            using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var file = new FirmwareFile(path);
                ResourceArchive archive = file.ResourcePack.ResourceArchive;
                // GetInfo turns the key=value lines into labelled text, for example "Version: 1.0"
                // followed by "Build number: 3".
                Assert.StartsWith("Version: 1.0\nBuild number: 3", archive.GetInfo().VersionInfo);
                // Installed 1.2 equals the required main firmware version and passes; 1.1 below
                // fails, and a different device name fails even at 1.2.
                Assert.True(archive.IsCompatibleWith(new FlashPageHeader(StringUtil.ByteArrayToHexString(PageHeader("SIR5000", 1, 2, 0, 5)))));
                Assert.False(archive.IsCompatibleWith(new FlashPageHeader(StringUtil.ByteArrayToHexString(PageHeader("SIR5000", 1, 1, 0, 5)))));
                Assert.False(archive.IsCompatibleWith(new FlashPageHeader(StringUtil.ByteArrayToHexString(PageHeader("OTHER", 1, 2, 0, 5)))));
            }
            // a name without a dash names no device
            string unnamed = Path.Combine(_dir, "resources.zip");
            // The copy is made after the sharing handle above has been closed.
            File.Copy(path, unnamed);
            var archiveOfNoDevice = new ResourceArchive(unnamed);
            Assert.False(archiveOfNoDevice.IsCompatibleWith(new FlashPageHeader(StringUtil.ByteArrayToHexString(PageHeader("SIR5000", 1, 2, 0, 5)))));
            // An archive of no named device is not identical with VersionInfo.Unknown either.
            Assert.False(archiveOfNoDevice.IsIdenticalWith(ResourceArchive.VersionInfo.Unknown));
        }

        [Fact]
        public void LicenceAcceptedOnceIsKept()
        {
            // A new GUID per run means that no earlier run can already have stored this hash. The
            // hash is never removed.
            string hash = Guid.NewGuid().ToString("N");
            Assert.False(new LicenseHashesStore().Contains(hash));
            // Separate instances are used for Add and Contains, so the accepted hash must be kept
            // outside the object that added it.
            new LicenseHashesStore().Add(hash);
            Assert.True(new LicenseHashesStore().Contains(hash));
        }

        /// <summary>
        /// A serial reader on the simulator with SIR5000 1.2.16 installed, which accepts every
        /// record of the given file.
        /// </summary>
        private Reader FlashableReader(string[] srec, string initials)
        {
            var data = File.ReadAllLines(StandInFixture.DataFile).Where(l => l.StartsWith("0000\t") || l.StartsWith("102D\t") || l.StartsWith("102900\t") || l.StartsWith("1000\t") || l.StartsWith("E018")).ToList();
            // Appended after the filtered lines, this gives the 1004 request a reply of its own.
            data.Add("1004\t1004E015");
            data.Add("E014C\tE01400");
            // One E015 request per S-record line, carrying the line itself, each answered with
            // E01500. The flasher must send every record text exactly as given.
            data.AddRange(srec.Select(line => "E015" + line + "\tE01500"));
            // The expected request holds today's date as yyyyMMdd, the initials padded to four
            // characters and upper-cased ("ab" becomes "AB  "), then "0000". The date is taken
            // when the data is built.
            data.Add("E016" + DateTime.Now.ToString("yyyyMMdd") + initials.PadRight(4).ToUpper() + "0000\tE01600");
            data.Add("E017\tE01700");
            // Port is the path of the data file just written, and Type is Serial.
            return new Reader(new Device { Port = Write("reader.txt", data.ToArray()), Type = ConnectionType.Serial, Name = "SIR5000-0042" });
        }

        [Fact]
        public void CompatibilityCheckRefusesFirmwareOfAnotherDevice()
        {
            // No S-records are needed because this test never calls PerformUpdate.
            var flasher = new Flasher(FlashableReader(new string[0], "ab"));
            string error = null;
            // Captures the last error message the flasher reports, so each refusal can be checked
            // for a message.
            flasher.NotifyErrorHandler += (s, message) => error = message;
            Assert.True(flasher.EvaluateInstalledFw());
            Assert.True(flasher.ReadFile(Write("other-main1-1.3.0.srec", Srec(PageHeader("OTHER", 1, 3, 0, 9)))));
            Assert.False(flasher.CheckFirmwareCompatibility());
            Assert.NotNull(error);
            // hardware revision 0 fits any revision, but not another device
            byte[] anyRevision = PageHeader("OTHER", 1, 3, 0, 9);
            // Byte 17 is the hardware revision; 0 here still fails because the name and device id
            // differ from the installed SIR5000.
            anyRevision[17] = 0;
            error = null;
            Assert.True(flasher.ReadFile(Write("other-main1-1.3.1.srec", Srec(anyRevision))));
            Assert.False(flasher.CheckFirmwareCompatibility());
            Assert.NotNull(error);
            // device id 0 waives the device check, whatever the hardware revision
            Assert.True(flasher.ReadFile(Write("sir5000-main1-1.3.2.srec", Srec(PageHeader("SIR5000", 1, 3, 2, 0)))));
            Assert.True(flasher.CheckFirmwareCompatibility());
        }

        [Fact]
        public void PerformUpdateFlashesEveryRecordWithProgress()
        {
            string[] srec = Srec(PageHeader("SIR5000", 1, 3, 0, 5));
            Reader reader = FlashableReader(srec, "ab");
            var flasher = new Flasher(reader);
            var progress = new List<int>();
            // Progress can be raised with null; only non-null reports are recorded, by their
            // Current value.
            flasher.FlashProgressHandler += (s, p) => { if (p != null) progress.Add(p.Current); };
            Assert.True(flasher.EvaluateInstalledFw());
            Assert.True(flasher.ReadFile(Write("sir5000-main1-1.3.0.srec", srec)));
            Assert.True(flasher.CheckFirmwareCompatibility());
            Assert.Contains("Version: 1.2", flasher.GetCurrMainFwInfo()[0].VersionInfo);
            Assert.Contains("Version: 1.3", flasher.GetNewMainFwInfo()[0].VersionInfo);
            Assert.Same(reader, flasher.ConnectedReader);
            Assert.Equal(FlasherStatus.SUCCESSFUL, flasher.PerformUpdate("ab"));
            // Srec gives 9 lines here (S0, X1, one S1, four header S1, S5, S9), so progress runs 1
            // to 8.
            Assert.Equal(Enumerable.Range(1, srec.Length - 1), progress); // all but the S5 count record
            Assert.True(flasher.ConnectedReader.IsConnected);
        }
    }
}
