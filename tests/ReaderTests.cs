using System;
using System.IO;
using System.Linq;
using System.Threading;
using Quabera;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library's jobs through new Reader(...), over TCP to the stand-in or on the simulator
    /// file with the same data.
    /// </summary>
    [Collection("stand-in")]
    public class ReaderTests
    {
        private static Reader Simulator()
        {
            // Passing the data file path gives a simulated reader that answers from the file's
            // request and reply lines.
            return new Reader(StandInFixture.DataFile);
        }

        [Fact]
        public void ConnectsOverTcpAndReadsIdentity()
        {
            var reader = new Reader("127.0.0.1");
            Assert.Equal(ConnectionType.TcpIp, reader.ConnectionType);
            Assert.Equal("SIR5000", reader.Name);
            Assert.Equal("1.02", reader.Version);
            Assert.True(reader.Supports.SmartRead);
            // A raw request returns the reply data without its frame.
            Assert.Equal("10290006", reader.StxEtxRequest("102900"));
            reader.Close();
            Assert.False(reader.IsConnected);
        }

        [Fact]
        public void ReadWithNothingSentTimesOut()
        {
            var reader = new Reader("127.0.0.1") { ReadTimeout = 300 };
            // Nothing was sent, so no reply comes and the wait ends after 300 ms.
            Assert.Throws<TimeoutException>(() => reader.StxEtxWaitResponse(true));
            reader.Close();
        }

        [Fact]
        public void UnknownCommandIsRefusedWithItsErrorCode()
        {
            var reader = new Reader("127.0.0.1");
            var error = Assert.Throws<StxEtxException>(() => reader.StxEtxRequest("4711"));
            Assert.Equal(StxEtxError.FunctionNotSupported, error.Code);
            reader.Close();
        }

        [Fact]
        public void DiscoveryFindsTheStandInAndUsbSearchFindsNothingWithoutSysfs()
        {
            Assert.Equal("STANDIN-0001", StandInFixture.Discover().Name);
            Assert.Empty(Reader.GetUsbPorts());
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The TCP search waits close to its 2500 ms timeout; the assert allows 500 ms of
            // slack.
            Reader.GetPorts(ConnectionType.TcpIp, 2500);
            Assert.True(watch.ElapsedMilliseconds >= 2000);
        }

        [Fact]
        public void RealTimeInventoryRaisesTagsThenFinished()
        {
            var reader = new Reader("127.0.0.1");
            var tags = new System.Collections.Generic.List<Tag>();
            var finished = new ManualResetEvent(false);
            int total = -1;
            reader.RealTimeInventoryTag += tag => tags.Add(tag);
            reader.RealTimeInventoryFinished += count => { total = count; finished.Set(); };
            reader.Gen2.StartRealTimeInventory(false);
            // Bounded at 5 s, so a missing Finished event fails the test instead of hanging it.
            Assert.True(finished.WaitOne(5000));
            reader.Gen2.StopRealTimeInventory();
            Assert.Equal(1, total);
            Assert.Equal("3000E2003412B802011630001234", tags.Single().ToString());
            reader.Close();
        }

        [Fact]
        public void InventoriesParseTheirTags()
        {
            var reader = Simulator();
            Inventory gen2 = reader.Gen2.CreateAndGetInventory(false, true);
            Assert.Equal(new[] { "3000E2003412B802011630001234", "3000E2003412B802011630005678" }, gen2.ToStringArray());
            Inventory iso = reader.Iso15693.CreateAndGetInventory();
            Assert.All(iso.Tags, t => Assert.IsType<Iso15693Tag>(t));
            Assert.True(iso.Contains(new Uid("e004010087654321")));
            Assert.Equal(TagType.Mode3, new Mode3Tag(new Uid("3000"), reader).Type);
            // Creating a Pcf7930 tag from this UID gives null.
            Assert.Null(Tag.Create(new Uid("00"), TagType.Pcf7930, reader, 0, new MuxStep(), 0, 0));
        }

        [Fact]
        public void InventoryParsesAllModeRecords()
        {
            // counter 0003, mux, signal FFF6 (-10), special function 01, then the UID
            Inventory inv = Inventory.Parse(null, TagType.Iso15693, "0003" + "0000" + "FFF6" + "01" + "E004010012345678", InventoryGetMode.All);
            Tag tag = inv.Tags.Single();
            Assert.Equal(3, tag.Counter);
            Assert.Equal(-10, tag.Strength);
            Assert.Equal("E004010012345678", tag.Uid.ToString());
            // a tag type of unknown UID length takes the rest as one record
            Assert.Single(Inventory.Parse(null, TagType.Hitag2, "0123456789").Tags);
        }

        [Fact]
        public void ReaderInfoLeavesOutWhatABadReplyKeptFromIt()
        {
            // The 1019 reply holds an ETX and a stray byte. Rows the bad reply would fill are left
            // out, and only Name and SW-Version remain.
            var info = new Reader(StandInFixture.DataWith("1019\t1019\u0003x")).GetReaderInfo();
            Assert.Equal(new[] { "Name", "SW-Version" }, info.InfoAsNameValueStrings.Select(row => row[0]));
        }

        [Fact]
        public void SimulatorTakesAFrameWrittenInPieces()
        {
            var reader = Simulator();
            // STX goes alone; the simulator must keep it until the rest arrives.
            reader.TransmitRaw(new byte[] { 0x02 });
            string rest = "1019\u0003";
            // The checksum covers STX plus the rest, matching the frame that was split.
            reader.TransmitRaw(System.Text.Encoding.ASCII.GetBytes(rest + Reader.Checksum("\u0002" + rest)));
            Assert.Equal("101926150042", reader.StxEtxWaitResponse(true));
        }

        [Fact]
        public void DeviceListIsKeptAsXml()
        {
            var devices = new System.Collections.Generic.List<Device>
            {
                new Device { Type = ConnectionType.TcpIp, Address = System.Net.IPAddress.Loopback, Name = "A" },
                new Device { Type = ConnectionType.Serial, Port = "/dev/ttyS0", Name = "B" }
            };
            // The round trip needs Device to serialize with XmlSerializer, including its Port and
            // Name values.
            var serializer = new System.Xml.Serialization.XmlSerializer(devices.GetType());
            var xml = new StringWriter();
            serializer.Serialize(xml, devices);
            var read = (System.Collections.Generic.List<Device>)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal(new[] { "A", "B" }, read.Select(d => d.Name));
            Assert.Equal("/dev/ttyS0", read[1].Port);
        }

        [Fact]
        public void TagMemoryIsReadAndWriteStatusReported()
        {
            var reader = Simulator();
            // Blocks come back as nullable values, one per block read.
            Assert.Equal(new ushort?[] { 0x1234, 0x5678 }, reader.Gen2.ReadBlocks(Gen2Bank.Epc, 2, 2));
            // The write is refused, and the status reports it as Protected.
            Assert.Equal(ReturnStatus.Protected, reader.Gen2.WriteBlocks(Gen2Bank.Epc, 2, new ushort[] { 1, 2 }));
            Assert.Equal(new uint?[] { 0x11111111, 0x22222222 }, reader.ICode.ReadBlocks(0, 2));
            Assert.True(reader.Iso15693.EASAlarm());
            Assert.True(reader.Gen2.IsReadBlocksImplemented);
            Assert.False(reader.Hitag1.IsWriteBlocksImplemented);
            Assert.True(reader.Iso15693.IsReadBlocksImplemented);
            Assert.True(reader.Iso15693.IsWriteBlocksImplemented);
        }

        [Fact]
        public void LowFrequencyTagsGiveTheirUid()
        {
            var reader = Simulator();
            Assert.Equal("0A1B2C3D", reader.Hitag1.GetUid());
            Assert.Equal("0A1B2C3D", reader.TemicE555x.GetUid());
            Assert.Equal("AABBCCDD", reader.Titan.GetUid());
            Assert.Equal(0x12345678u, reader.Em4205.GetUid());
            Assert.Equal("0123456789", reader.Unique.GetUid());
        }

        [Fact]
        public void SystemControlAndPeriphery()
        {
            var reader = new Reader("127.0.0.1");
            // The serial is shown with dashes between its parts.
            Assert.Equal("26-15-0042", reader.SystemControl.ReadSerial().ToFormattedString());
            NetworkInterfaceConfig net = reader.SystemControl.GetNetworkInterfaceConfiguration();
            Assert.False(net.IsDhcp);
            Assert.Equal("192.168.1.50", net.IpAddress.ToString());
            Assert.Equal("255.255.255.0", net.NetworkMask.ToString());
            Assert.True(reader.SystemControl.IsSupportedFunction(0x9101));
            Assert.Equal(TagType.Gen2 | TagType.Iso15693, reader.SystemControl.GetSupportedTagTypes());
            reader.SystemControl.EditSystemSetting(0x60, 5);
            reader.SystemControl.FreezeCurrentSettings();
            // The simulator clock reply parses to a fixed date and time.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 30), reader.PeripheryControl.ReadClock());
            int celsius;
            Assert.True(reader.PeripheryControl.ReadSystemTemperature(out celsius));
            Assert.Equal(22, celsius);
            Assert.Equal(5, reader.PeripheryControl.ReadDigitalInputs());
            reader.PeripheryControl.LedControl(1);
            // Reader info includes a serial-number row with the short number.
            Assert.Contains(new[] { "Serial No", "42" }, reader.GetReaderInfo().InfoAsNameValueStrings);
        }

        [Fact]
        public void SmartReadTagBufferAndFifo()
        {
            var reader = Simulator();
            Assert.Equal(new[] { "Default" }, reader.SmartRead.GetConfigurations());
            Assert.Equal(2, reader.Tagbuffer.GetItemCount());
            Assert.Equal("A0E2003412B802011630005678", reader.Tagbuffer.ReadItem(1));
            Assert.Equal(16u, reader.Fifo.GetUsedSize());
            Assert.Equal("abcd", reader.Fifo.Read(4));
            Assert.Equal("abcd", reader.Fifo.Peek(4));
            reader.Linux.ConfigureUsbSerialDevice();
        }

        [Fact]
        public void ProtocolSettingsAndLinuxTunnels()
        {
            var reader = new Reader("127.0.0.1");
            Assert.Equal(-70, reader.Gen2.GetRssiFilter());
            reader.Gen2.SetSessionParameter(2);
            Em4205Config config = reader.Em4205.GetReaderConfiguration();
            Assert.Equal(Em4205Coding.Biphase, config.coding);
            Assert.Equal(Em4205DataRate.Rf64, config.datarate);
            reader.Linux.UsbSerial.Open();
            reader.Linux.UsbSerial.Write("ping", true);
            Assert.Equal("hello", reader.Linux.UsbSerial.Read());
            reader.Linux.UsbHid.Write("12345");
            reader.Close();
        }

        [Fact]
        public void ResetClosesTheLinkAndRediscoversTheReader()
        {
            var device = StandInFixture.Discover();
            var reader = new Reader(device);
            // Reset with a 1000 ms rediscovery window closes the link and returns a device equal
            // to the one discovered at the start.
            Device again = reader.SystemControl.ResetAndRediscoverDevice(0, 0, 1000);
            Assert.False(reader.IsConnected);
            Assert.Equal(device, again);
        }

        [Fact]
        public void BaseStationListsAndConnectsItsDevices()
        {
            // A temp data file in request, tab, reply form serves as a base station; requests led
            // by BBBB reach its connected devices.
            string data = Path.GetTempFileName();
            File.WriteAllLines(data, new[]
            {
                "0000\t0000", "102D\t102D/SBS2000/1.00/T/@Base", "1004\t1004103A", "102900\t10290006",
                "BBBB102D\t102D/SBS2000/1.00/T/@Base", "BBBB1019\t101926010007",
                "BBBB103A\t103A0011223344AASTK2720-0001;0011223344BBSTK2720-0002", "BBBB103B0011223344BB\t103B",
                "103EF\t103E01", "103D\t103D"
            });
            var station = new Reader(data);
            Assert.True(station.Bluetooth.IsBaseStation());
            Assert.Equal("26-01-0007", station.Bluetooth.BaseStationSerialNumber.ToFormattedString());
            var devices = BtDevice.GetBtDevices(station);
            Assert.Equal(new[] { "STK2720-0001 (0011223344AA)", "STK2720-0002 (0011223344BB)" }, devices.Select(d => d.ToString()));
            // Connects the second listed device, whose address matches the 103B line.
            devices[1].Connect();
            Assert.True(station.Bluetooth.IsConnected());
            station.Bluetooth.ConnectionRelease();
        }

        [Fact]
        public void LogWriterWritesOnlyIntoAnExistingLogFile()
        {
            // The log file lives on the desktop, and its folder is created in case it is missing.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "quabera.dll.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            // An empty file is created first, since LogWriter writes only into an existing log.
            File.WriteAllText(log, "");
            try
            {
                var writer = new LogWriter(new Device { Port = "test" });
                writer.Write("hello log");
                writer.Close();
                Assert.Contains("hello log", File.ReadAllText(log));
                Assert.Contains("Quabera v", File.ReadAllText(log));
            }
            finally
            {
                // Deleted in finally so that later writers find no log file.
                File.Delete(log);
            }
        }
    }
}
