using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Quabera;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A peer on the readers' port that sends a crafted reply to each request, for the STX/ETX
    /// error paths.
    /// </summary>
    [Collection("raw peer")]
    public class FramingTests
    {
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps each byte 0 to 255 to the char of the same
        /// value, so replies go from string to bytes unchanged.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public FramingTests()
        {
            // Runs before each test, since xUnit makes a new instance for every test.
            StandInFixture.PointDiscoveryHere();
        }

        private static string Frame(string lead, string data)
        {
            // The lead character goes before STX, and the checksum below is computed over the
            // lead, STX, data and ETX together.
            string frame = lead + "\u0002" + data + "\u0003";
            return frame + Reader.Checksum(frame);
        }

        private sealed class Peer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 10001);

            public Peer(string reply)
            {
                _listener.Start();
                // Accepts clients until Dispose stops the listener, which makes AcceptTcpClient
                // throw SocketException and ends the loop.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = _listener.AcceptTcpClient();
                            // Each client is served on its own background thread, so a reader that
                            // reconnects is still answered.
                            new Thread(() => Serve(client, reply)) { IsBackground = true }.Start();
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
            }

            private static void Serve(TcpClient client, string reply)
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var buffer = new byte[256];
                    int n;
                    try
                    {
                        // Reads until the client closes (Read returns 0). An IOException on a
                        // broken link also ends serving.
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // The test is made per read chunk: a chunk holding STX gets the whole
                            // reply, and any other chunk gets zero bytes written.
                            byte[] bytes = Latin1.GetBytes(Latin1.GetString(buffer, 0, n).Contains("\u0002") ? reply : "");
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (System.IO.IOException) { }
                }
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }

        /// <summary>
        /// Opens a reader, without the init handshake, on a peer that answers with reply.
        /// </summary>
        private static Exception RequestWith(string reply)
        {
            using (new Peer(reply))
            {
                // The 1000 ms timeout keeps a silent or wrong reply from hanging the test.
                var reader = new Reader("127.0.0.1", InitStrategy.Default, false) { ReadTimeout = 1000 };
                // Record.Exception returns null when the request succeeds, so a missing error
                // shows up as a failed type check.
                Exception error = Record.Exception(() => reader.StxEtxRequest("1019"));
                // Closed inside the using block, so the reader disconnects before the listener
                // stops.
                reader.Close();
                return error;
            }
        }

        [Fact]
        public void ErrorsOfTheReplyAreTold()
        {
            // A lone NAK byte with no frame.
            Assert.IsType<StxEtxNakException>(RequestWith("\u0015"));
            // STX, data and ETX with no lead character and a stray trailing byte.
            Assert.IsType<StxEtxFramingException>(RequestWith("\u0002" + "1019" + "\u0003" + "x"));
            // A well-formed ACK frame that answers 1026 while 1019 was asked; Expected holds the
            // function that was requested.
            var mismatch = Assert.IsType<StxEtxFunctionMismatchException>(RequestWith(Frame("\u0006", "1026")));
            Assert.Equal(0x1019, mismatch.Expected);
            // A well-formed frame led by 0x16 maps to StxEtxException, and its data gives the
            // DeviceNotReady code.
            var error = Assert.IsType<StxEtxException>(RequestWith(Frame("\u0016", "101908")));
            Assert.Equal(StxEtxError.DeviceNotReady, error.Code);
        }

        [Fact]
        public void ChecksumErrorTellsTheChecksumExpected()
        {
            string good = Frame("\u0006", "101926150042");
            char expected = good[good.Length - 1];
            // XOR with 0x55 always changes the last character, so the checksum is wrong. The
            // exception reports the byte a correct frame would carry.
            var error = Assert.IsType<StxEtxChecksumException>(RequestWith(good.Substring(0, good.Length - 1) + (char)(expected ^ 0x55)));
            Assert.Equal((byte)expected, error.Expected);
        }

        [Fact]
        public void RealTimeInventoryGoesOnAfterABadFrame()
        {
            // One tag frame, which is made bad below, and then a finishing frame follow in a
            // single reply.
            string good = Frame("\u0006", "8F3C0000013000E2003412B802011630001234");
            string bad = good.Substring(0, good.Length - 1) + (char)(good[good.Length - 1] ^ 0x55);
            using (new Peer(bad + Frame("\u0006", "8F3C000000")))
            {
                var reader = new Reader("127.0.0.1", InitStrategy.Default, false) { ReadTimeout = 1000 };
                var finished = new ManualResetEvent(false);
                int total = -1;
                reader.RealTimeInventoryFinished += count => { total = count; finished.Set(); };
                reader.Gen2.StartRealTimeInventory(false);
                // Finishing is still raised after the bad frame; the 5 s wait bounds the test if
                // it is not.
                Assert.True(finished.WaitOne(5000));
                reader.Gen2.StopRealTimeInventory();
                // The bad frame's tag is not counted.
                Assert.Equal(0, total);
                reader.Close();
            }
        }

        [Fact]
        public void WlanTestWithoutAnswerIsToldAndTheTimeoutKept()
        {
            // An empty reply means the peer writes nothing, so the test request times out.
            using (new Peer(""))
            {
                var reader = new Reader("127.0.0.1", InitStrategy.Default, false) { ReadTimeout = 1000 };
                var wlan = new WlanForm(reader);
                Ui.Get<TextBox>(wlan, "SsidTextBox").Text = "lab";
                Ui.Get<TextBox>(wlan, "PasswordTextBox").Text = "secret";
                string asked = null;
                // Answers the retry question with No, so the test ends after one failed try.
                using (new Ui(form => { asked = Ui.MessageText(form); form.DialogResult = DialogResult.No; return true; }))
                    Ui.Call(wlan, "TestConnectionButton_Click", null, EventArgs.Empty);
                Assert.Equal("An error occured during connection test. Try again?", asked);
                // The reader's timeout is back at 1000 after the WLAN test.
                Assert.Equal(1000, reader.ReadTimeout);
                reader.Close();
            }
        }

        [Fact]
        public void ConnectorOpensAReaderThatIsNotReadyWithoutCommands()
        {
            var type = ConnectionType.Unknown;
            var settings = new GlobalSettings();
            Device device = new Device { Address = IPAddress.Loopback, Type = ConnectionType.TcpIp };
            var error = StxEtxError.None;
            var result = DialogResult.None;
            // Both requests the connector makes are answered with frames led by 0x16.
            using (new Peer(Frame("\u0016", "000008") + Frame("\u0016", "000008")))
            using (Ui.Close())
            {
                // The connector still returns an open reader, flagged NoInit, and reports
                // DeviceNotReady through error.
                Reader reader = UiUtil.DisplayConnector(ref type, ref settings, ref device, ref error, ref result, false, true, true, true, null);
                Assert.Equal(StxEtxError.DeviceNotReady, error);
                Assert.True(reader.NoInit && reader.IsConnected);
                reader.Close();
            }
        }
    }
}
