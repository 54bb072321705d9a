// Device stand-in: a plain stand-in for an RFID reader, which can't be had on these machines.
// It holds no logic of the Quabera library; the library computes every result from what this
// program sends.
//  - TCP 127.0.0.1:10001 (the readers' port): each STX/ETX request gets ACK STX reply ETX and
//    the XOR checksum, the reply taken from a data file in the simulator's format
//    (COMMAND<TAB>REPLY, keys in upper case). A key ending in "*" answers every command that
//    starts with the rest of it. A reply of several frames separates them by "~~"; replies
//    separated by "||" answer the command's repeated requests in turn.
//    An unknown command gets SYN STX, its code and error 03, as the SimulatorConnection answers.
//    Bytes outside a frame are keys of the reader's text menu: Ctrl-X sends the menu, ESC is
//    ignored, any other key gets a plain page.
//  - UDP 127.0.0.1:2362: the network discovery probe ("SCEM", command 2) gets a type 1 record.
// Start: mono DeviceStandIn.exe DATAFILE [NAME]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public class StandIn
    {
        public const int TcpPort = 10001;
        public const int DiscoveryPort = 2362;
        const char STX = (char)0x02, ETX = (char)0x03, ACK = (char)0x06, SYN = (char)0x16, ESC = (char)0x1b, CTRLX = (char)24;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        const string Menu = "\u001b[2J\u001b[H\u001b[1;34mSmartRead v1.0 Stand-in\u001b[0m\r\n" +
                            "[1] Wakeup....................(X)\r\n" +
                            "[2] Buzzer....................<X>\r\n" +
                            "[3] Name......................{STANDIN}\r\n" +
                            "\u001b[31m[Q] Exit & Save\u001b[0m\r\n" +
                            "\r\n>";

        readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
        readonly Dictionary<string, int> _turns = new Dictionary<string, int>();
        readonly string _name;
        TcpListener _listener;
        UdpClient _udp;

        public StandIn(string dataFile, string name = "STANDIN")
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] parts = line.Split('\t');
                if (parts.Length >= 2)
                    _replies[parts[0]] = parts[1];
            }
            _name = name;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, TcpPort);
            _listener.Start();
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(DiscoveryLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            _udp.Close();
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var frame = new StringBuilder();
                bool inFrame = false, awaitChecksum = false;
                var buffer = new byte[4096];
                int count;
                try
                {
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        foreach (char c in Latin1.GetString(buffer, 0, count))
                        {
                            if (awaitChecksum)
                            {
                                awaitChecksum = false;
                                Send(stream, Answer(frame.ToString()));
                                frame.Clear();
                            }
                            else if (inFrame)
                            {
                                if (c == ETX) { inFrame = false; awaitChecksum = true; }
                                else frame.Append(c);
                            }
                            else if (c == STX) inFrame = true;
                            else if (c == CTRLX) Send(stream, Menu);
                            else if (c != ESC) Send(stream, "\r\nKey '" + c + "'\r\n>");
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// The framed reply (or replies) to one request.
        /// </summary>
        public string Answer(string request)
        {
            string key = request.ToUpperInvariant();
            string reply;
            if (!_replies.TryGetValue(key, out reply))
            {
                foreach (var pair in _replies)
                {
                    if (pair.Key.EndsWith("*") && key.StartsWith(pair.Key.TrimEnd('*')))
                        reply = pair.Value;
                }
            }
            if (reply == null)
                return Frame(SYN, key.Substring(0, Math.Min(4, key.Length)) + "03");
            string[] turns = reply.Split(new[] { "||" }, StringSplitOptions.None);
            int turn;
            _turns.TryGetValue(key, out turn);
            _turns[key] = turn + 1;
            reply = turns[turn % turns.Length];
            var result = new StringBuilder();
            foreach (string part in reply.Split(new[] { "~~" }, StringSplitOptions.None))
                result.Append(Frame(ACK, part));
            return result.ToString();
        }

        static string Frame(char lead, string data)
        {
            string frame = lead.ToString() + STX + data + ETX;
            char checksum = (char)0;
            foreach (char c in frame) checksum ^= c;
            return frame + checksum;
        }

        static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        void DiscoveryLoop()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] probe = _udp.Receive(ref from);
                    if (probe.Length >= 5 && Encoding.ASCII.GetString(probe, 0, 4) == "SCEM" && probe[4] == 2)
                    {
                        var record = new byte[32];
                        new byte[] { 0x02, 0x00, 0x00, 0x00, 0x00, 0x01 }.CopyTo(record, 0);
                        record[7] = 1;
                        Encoding.ASCII.GetBytes(_name.PadRight(7).Substring(0, 7)).CopyTo(record, 8);
                        record[18] = 0x00;
                        record[19] = 0x01;
                        _udp.Send(record, record.Length, from);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static void Main(string[] args)
        {
            var standIn = new StandIn(args[0], args.Length > 1 ? args[1] : "STANDIN");
            standIn.Start();
            Console.WriteLine("Device stand-in on 127.0.0.1:" + TcpPort + " (TCP) and :" + DiscoveryPort + " (UDP)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
