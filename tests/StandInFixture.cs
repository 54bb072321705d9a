using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the device stand-in on 127.0.0.1 with the shipped reader data, and points network
    /// discovery at this machine.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reader.txt");
        private readonly StandIn _standIn = new StandIn(DataFile);

        public StandInFixture()
        {
            PointDiscoveryHere();
            _standIn.Start();
        }

        /// <summary>
        /// A copy of the stand-in's data in which each given line replaces the line of its
        /// command, and a command alone removes it.
        /// </summary>
        public static string DataWith(params string[] lines)
        {
            string data = Path.GetTempFileName();
            var commands = lines.Select(l => l.Split('\t')[0]).ToList();
            File.WriteAllLines(data, File.ReadAllLines(DataFile).Where(l => !commands.Contains(l.Split('\t')[0])).Concat(lines.Where(l => l.Contains('\t'))));
            return data;
        }

        /// <summary>
        /// Network discovery probes this machine instead of the multicast group.
        /// </summary>
        public static void PointDiscoveryHere()
        {
            Environment.SetEnvironmentVariable("QUABERA_DISCOVERY_ADDRESS", "127.0.0.1");
        }

        /// <summary>
        /// The stand-in as network discovery finds it; a search that another one running in this
        /// process answered first is repeated.
        /// </summary>
        public static Quabera.Device Discover()
        {
            for (int i = 0; ; i++)
            {
                foreach (Quabera.Device device in Quabera.Reader.GetTcpIpPorts())
                    if (System.Net.IPAddress.Loopback.Equals(device.Address)) return device;
                if (i == 4) return null;
            }
        }

        public void Dispose()
        {
            _standIn.Stop();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }
}
