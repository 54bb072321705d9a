using System.Linq;

namespace Quabera
{
    /// <summary>
    /// Base of the transponder command classes: the reader they talk through and the replies
    /// they share.
    /// </summary>
    public abstract class TransponderProtocolBase : ITransponderProtocol
    {
        protected Reader _reader;

        protected TransponderProtocolBase(Reader reader)
        {
            _reader = reader;
        }

        public bool IsReadBlocksImplemented
        {
            get { return GetType().GetMethods().Any(m => m.Name == "ReadBlocks"); }
        }

        public bool IsWriteBlocksImplemented
        {
            get { return GetType().GetMethods().Any(m => m.Name == "WriteBlocks"); }
        }

        /// <summary>
        /// A write reply holds one status byte (two hex digits) per block after its function
        /// code; the first block that failed gives the result.
        /// </summary>
        protected ReturnStatus GetStatusFromWriteBlocksResponse(string resp, int blocks)
        {
            for (int i = 0; i < blocks; i++)
            {
                var status = (ReturnStatus)Util.GetByte(resp, 4 + 2 * i);
                if (status != ReturnStatus.OK)
                {
                    return status;
                }
            }
            return ReturnStatus.OK;
        }

        /// <summary>
        /// Sends the EAS command of the tag family; status 00 after the function code means the
        /// alarm is on.
        /// </summary>
        protected bool EASAlarm(string cmd)
        {
            return _reader.StxEtxRequest(cmd).Substring(4) == "00";
        }
    }
}
