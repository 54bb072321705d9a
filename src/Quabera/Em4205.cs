using System.Globalization;

namespace Quabera
{
    public class Em4205 : TransponderProtocolBase
    {
        internal Em4205(Reader reader) : base(reader) { }

        /// <summary>
        /// gets the UID of the tag
        /// </summary>
        public uint GetUid()
        {
            // The UID is read as block 1.
            return Read(1);
        }

        /// <summary>
        /// reads one or more Blocks
        /// </summary>
        /// <param name="start">start index</param>
        /// <param name="count">number of blocks</param>
        public uint[] Read(byte start, byte count = 1)
        {
            string resp;
            // Each block comes back as 8 hex digits, so block i starts at character 4 + 8*i of the
            // reply.
            uint[] data = new uint[count];

            // The range end is inclusive, e.g. start 3 and count 2 send "0304"; count 0 gives an
            // empty array, but the end becomes start - 1.
            resp = _reader.StxEtxRequest("4410s" + start.ToString("X2") + (start + count - 1).ToString("X2")).Substring(4);
            for (int i = 0; i < count; i++)
            {
                data[i] = uint.Parse(resp.Substring(i * 8, 8), NumberStyles.HexNumber);
            }
            return data;
        }


        /// <summary>
        /// reads a single Block
        /// </summary>
        /// <param name="block">index of the block</param>
        public uint Read(byte block)
        {
            return Read(block, 1)[0];
        }

        /// <summary>
        /// writes a specified block with given data
        /// </summary>
        /// <param name="block">the index of the block to write</param>
        public void Write(byte block, uint data)
        {
            _reader.StxEtxRequest("5410" + block.ToString("X2") + data.ToString("X8"));
        }

        /// <summary>
        /// De-protects a tag with the given password
        /// </summary>
        public void Login(uint password)
        {
            _reader.StxEtxRequest("6412" + password.ToString("X8"));
        }

        /// <summary>
        /// Protects the tag
        /// </summary>
        /// <param name="protection">the type of protection</param>
        public void Protect(Em4205Protection protection)
        {
            // The protection value is sent as hex with no padding.
            _reader.StxEtxRequest("6413" + protection.ToString("X"));
        }

        /// <summary>
        /// configures the values of a reader
        /// </summary>
        /// <param name="coding">Data encoding method to use in tag/reader communication.</param>
        /// <param name="datarate">Speed for tag/reader communication in kbit</param>
        /// <param name="last">total number of data groups</param>
        public void ConfigureReader(Em4205Coding coding, Em4205DataRate datarate, byte last = 0)
        {
            // Substring(1) drops the first hex digit of the coding value, so only its last digit
            // is sent.
            _reader.StxEtxRequest("6416" + coding.ToString("X").Substring(1) + datarate.ToString("X") + last.ToString("X2"));
        }
        
        /// <summary>
        /// Configures the values of a reader
        /// </summary>
        public void ConfigureReader(Em4205Config config)
        {
            ConfigureReader(config.coding, config.datarate, config.last);
        }
        /// <summary>
        /// reads the configuration of a Reader
        /// </summary>
        public Em4205Config GetReaderConfiguration()
        {
            // Reply layout after the header: coding in one hex digit, data rate in two, and last
            // in two.
            string config = _reader.StxEtxRequest("6417").Substring(4);
            return new Em4205Config
            {
                coding = (Em4205Coding)byte.Parse(config.Substring(0, 1), NumberStyles.HexNumber),
                datarate = (Em4205DataRate)byte.Parse(config.Substring(1, 2), NumberStyles.HexNumber),
                last = byte.Parse(config.Substring(3, 2), NumberStyles.HexNumber)
            };

        }

        /// <summary>
        /// Configures the values of the Tag, the TagReader or both
        /// </summary>
        /// <param name="coding">Data encoding method to use in tag/reader communication.</param>
        /// <param name="datarate">Speed for tag/reader communication in kbit</param>
        /// <param name="last">total number of data groups</param>
        /// <param name="reader">configures the protocol server to use the specified values</param>
        /// <param name="tag">configures the tags on next tag access to use the specified values</param>
        public void Configure(Em4205Coding coding, Em4205DataRate datarate, byte last, bool reader = true, bool tag = false)
        {
            // Target bits: 1 = reader, 2 = tag, so both gives 3 and neither gives 0.
            int val = (reader ? 1 : 0) + (tag ? 2 : 0);

            _reader.StxEtxRequest("6418" + val.ToString("X1") + coding.ToString("X").Substring(1) + datarate.ToString("X") + last.ToString("X2"));
        }


        /// <summary>
        /// Configures the values of the Tag, the TagReader or both
        /// </summary>
        /// <param name="config">Configuration-Object containing the values to set</param>
        /// <param name="reader">configures the protocol server to use the specified values</param>
        /// <param name="tag">configures the tags on next tag access to use the specified values</param>
        public void ConfigureReader(Em4205Config config, bool reader = true, bool tag = false)
        {
            Configure(config.coding, config.datarate, config.last, reader, tag);
        }

    }
}
