using System;
using System.IO;
using System.Linq;
using Quabera;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class ReaderTests
    {
        [Fact]
        public void ConnectsOverTcpAndReadsIdentity()
        {
            var reader = new Reader("127.0.0.1");
            Assert.Equal(ConnectionType.TcpIp, reader.ConnectionType);
            Assert.Equal("SIR5000", reader.Name);
            Assert.Equal("1.02", reader.Version);
            Assert.True(reader.Supports.SmartRead);
            reader.Close();
            Assert.False(reader.IsConnected);
        }
    }
}
