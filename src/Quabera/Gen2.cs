using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;

namespace Quabera
{
	/// <summary>
	/// Commands and parsing for UHF Gen2 tags.
	/// </summary>
	public class Gen2 : TransponderProtocolBase
	{

        #region Status-Byte Definition

		public enum InventoryTarget: int
		{
			TARGET_A = 0,
			TARGET_B = 1
		};

            /// <summary>
            /// Keys for the reader's Gen2 settings, used with RequestSetting and EditSetting.
            /// </summary>
            static readonly byte G2S_QVAL_START = 9;
            static readonly byte G2S_SESSION = 10;
            static readonly byte G2S_TARGET = 12;
            static readonly byte G2S_RSSI_FILTER = 36;

        #endregion

        #region Public Methods

			internal Gen2(Quabera.Reader reader) : base(reader) { }


			public ushort CreateInventory(bool cumulative = false)
			{
				string response = _reader.StxEtxRequest("6F3C" + Util.GetInventoryParam(cumulative, true));
				// The tag count is four hex digits at offset 6 of the reply.
				return ushort.Parse(response.Substring(6, 4), System.Globalization.NumberStyles.HexNumber);
			}

			public Inventory GetInventory(InventoryGetMode mode = InventoryGetMode.Uid)
			{
				string response = _reader.StxEtxRequest("6F3D" + (char)mode);
                return Inventory.Parse(_reader, TagType.Gen2, response.Substring(8), mode);
			}


			public ushort CreateTidInventory(bool cumulative = false, bool hfReset = false)
			{
				string response = _reader.StxEtxRequest("8F3A" + Util.GetInventoryParam(cumulative, hfReset));
				return ushort.Parse(response.Substring(6, 4), System.Globalization.NumberStyles.HexNumber);
			}

			public Inventory GetTidRange(ushort index, ushort count, InventoryGetMode mode = InventoryGetMode.Uid)
			{
				// The reader takes the index of the last entry, so count 0 wraps to "FFFF".
				string response = _reader.StxEtxRequest("8F3E" + index.ToString("X4") + (count - 1).ToString("X4") + (char)mode);
                return Inventory.Parse(_reader, TagType.Gen2, response.Substring(8), mode);
			}

			public Gen2Tag GetSingleId(ushort index)
			{
				string response = _reader.StxEtxRequest("6F3E" + index.ToString("X4"));

                return new Gen2Tag(new Uid(response.Substring(4)), _reader);
			}

			public Inventory GetIdRange(ushort index, ushort count, InventoryGetMode mode = InventoryGetMode.Uid)
			{
				string response = _reader.StxEtxRequest("6F3E" + index.ToString("X4") + (count - 1).ToString("X4") + (char)mode);
                return Inventory.Parse(_reader, TagType.Gen2, response.Substring(8), mode); ;
			}

			public Inventory CreateAndGetInventory(bool cumulative, bool pc)
			{
				string response = _reader.StxEtxRequest("6F3F" + Util.GetInventoryParam(cumulative, true));
                response = response.Substring(10);
				return ParseInventoryResponse(response, pc);
			}

			public void StartRealTimeInventory(bool loop = true)
			{
                  _reader.StartRealTimeInventory("8F3Cs", loop, ParseRealTimeInventory);
			}

			public void StopRealTimeInventory(bool force = false)
			{
				_reader.StopRealTimeInventory(force);
			}

			public void StartRealTimeTidInventory(bool loop = true)
			{
                  _reader.StartRealTimeInventory("8F3Bs", loop, ParseRealTimeInventory);
			}

			public void StopRealTimeTidInventory(bool force = false)
			{
				_reader.StopRealTimeInventory(force);
			}

			private Inventory ParseRealTimeInventory(string resp)
			{
				return ParseInventoryResponse(resp.Substring(10), true);
			}

			public Inventory ParseInventoryResponse(string src, bool pc = true)
			{
				Inventory result = new Inventory();

				// Each entry is a four-hex-digit PC word followed by 4 hex digits per EPC word,
				// e.g. PC "3000" gives 6 words, so the entry is 4 + 24 characters.
				while (src.Length > 0)
				{
					Gen2Tag t;
					int epclen = GetEpcLength(src);

					if (pc)
					{
						// With pc the UID keeps the PC word; without it only the EPC is used.
						t = new Gen2Tag(new Uid(src.Substring(0, 4 + 4 * epclen)), _reader);
					}
					else
					{
						t = new Gen2Tag(new Uid(src.Substring(4, 4 * epclen)), _reader);
					}

					// A reply cut short makes Substring throw instead of ending the loop.
					src = src.Substring(4 * (epclen + 1));

					result.Tags.Add(t);
				}
				return result;
			}
		#endregion

        #region Transponder Write/Read Data


            /// <exception cref="Quabera.StxEtxException">on error</exception>
            /// <remarks>will return null if block is empty</remarks>
			public ushort? ReadBlock(Gen2Bank bank, ushort block, Uid uid = null)
			{
				return ReadBlocks(bank, block, 1, uid)[0];
			}

            /// <summary>
            /// Reads upto 8 blocks from a transponder
            /// </summary>
            /// <param name="bank">the bank to read from</param>
            /// <param name="first">The 1st block of the range to read</param>
            /// <param name="length">the amount of blocks to read</param>
            /// <param name="uid">the target transponders UID or null for current transponder</param>
            /// <returns>the data as ushort-array or null if block is empty</returns>
            /// <exception cref="Quabera.StxEtxException">on error</exception>
            public ushort?[] ReadBlocks(Gen2Bank bank, ushort first, byte length, Uid uid = null)
			{
				// The length is sent minus one, so length 0 wraps to "FF".
				StxEtxDataResponse resp = (StxEtxDataResponse)_reader.StxEtxRequest("4F38m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (length - 1).ToString("X2") + Util.GetTagAdressParam(uid)).Substring(4);
				return (ushort?[])resp;
			}

            /// <summary>
            /// Writes the given block with the sepcified data on a transponder
            /// </summary>
            /// <param name="bank">the bank to write to</param>
            /// <param name="block">the block to write to</param>
            /// <param name="data">the data to write to the block</param>
            /// <param name="uid">the target transponders UID or null for current transponder</param>
            /// <exception cref="Quabera.StxEtxException">on error</exception>
			public ReturnStatus WriteBlock(Gen2Bank bank, ushort block, ushort data, Uid uid = null)
			{
				// Length field "00" means one word.
				string resp = _reader.StxEtxRequest("5F38m" + bank.ToString("X").Substring(1) + block.ToString("X4") + "00" + data.ToString("X4") + Util.GetTagAdressParam(uid));

				return GetStatusFromWriteBlocksResponse(resp, 1);
			}

            /// <summary>
            /// Writes the given data to a range of blocks on a transponders
            /// </summary>
            /// <param name="bank">the bank to write to</param>
            /// <param name="first">the first block to write to</param>
            /// <param name="data">the data to write to the block</param>
            /// <param name="uid">the target transponders UID or null for current transponder</param>
            /// <exception cref="Quabera.StxEtxException">on error</exception>
			public ReturnStatus WriteBlocks(Gen2Bank bank, ushort first, ushort[] data, Uid uid = null)
			{
				StringBuilder temp = new StringBuilder();

				// An empty data array makes the length field "-1".
				temp.Append("5F38m" + bank.ToString("X").Substring(1) + first.ToString("X4") + (data.Length - 1).ToString("X2"));

				foreach (ushort u in data)
				{
					temp.Append(u.ToString("X4"));
				}

				temp.Append(Util.GetTagAdressParam(uid));

				string resp = _reader.StxEtxRequest(temp.ToString());

				return GetStatusFromWriteBlocksResponse(resp, data.Length);
			}

        #endregion


        /// <param name="src">the string containing the EPC and maybe the PC</param>
        /// <returns>the EPC-length in words</returns>
        private int GetEpcLength(string src)
		{
			System.UInt16 pc = System.UInt16.Parse(src.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);

			//"The EPC length is stored in the most-significant five bits (bits 15-11)"
			return pc >> 11;
		}



        #region Reader Setting G2-Specific

        public short GetRssiFilter()
		{
            // The filter is stored as a positive number and given back negated, e.g. stored 70
            // reads -70.
            return (short)(RequestSetting(G2S_RSSI_FILTER) * -1);
		}
		public void SetRssiFilter(short value)
		{
            // A positive value wraps when cast, e.g. 5 is stored as 65531.
            EditSetting(G2S_RSSI_FILTER, (ushort)(-value));
		}




		public ushort GetSessionParameter()
		{
			return RequestSetting(G2S_SESSION);
		}
		public void SetSessionParameter(ushort value)
		{
			EditSetting(G2S_SESSION, value);
		}




		public InventoryTarget GetTarget()
		{
			return (InventoryTarget)RequestSetting(G2S_TARGET);
		}
		public void SetTarget(InventoryTarget target)
		{
			EditSetting(G2S_TARGET, (ushort)target);
		}




		public ushort GetQValueStart()
		{
			return RequestSetting(G2S_QVAL_START);
		}
		public void SetQValueStart(ushort value)
		{
			EditSetting(G2S_QVAL_START, value);
		}

            private ushort RequestSetting(byte key)
            {
                string resp = _reader.StxEtxRequest("1F30" + key.ToString("X2"));

                return ushort.Parse(resp.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
            }

            private void EditSetting(byte key, ushort value)
            {
                _reader.StxEtxRequest("1F31" + key.ToString("X2") + value.ToString("X4"));
            }

        #endregion

			#region Filtered Inventory (Selecting Tags)

			    public void Select(Gen2Bank memoryBank, ushort address, ushort[] blockMask)
			    {
                    // Eight words are at most 16 bytes, the limit of the byte overload.
                    if (blockMask.Length > 8) throw new ArgumentOutOfRangeException("blockMask.Length", blockMask.Length, "> 8");

				    Select(memoryBank, address, Util.GetBytes(blockMask));
			    }

			    public void Select(Gen2Bank memoryBank, ushort address, BitArray bitMask)
			    {
				    if (bitMask.Length > 128) throw new ArgumentOutOfRangeException("bitMask.Length", bitMask.Length, "> 128");

				    // Rounds up to whole bytes, e.g. 10 bits need 2.
				    int maskBytes = (bitMask.Length + 7) / 8;
				    byte[] bytes = new byte[maskBytes];

				    bitMask.CopyTo(bytes, 0);

                    // The real bit count is sent, so padding bits in the last byte are not part of
                    // the mask.
                    Select(memoryBank, address, (byte)bitMask.Count, bytes);
			    }

                public void Select(Gen2Bank memoryBank, ushort address, byte[] mask)
                {
                    // 16 bytes is 128 bits, which still fits in the one-byte length.
                    if (mask.Length > 16) throw new ArgumentOutOfRangeException("mask.Length", mask.Length, "> 16");

                    Select(memoryBank, address, (byte)(mask.Length * 8), mask);
                }

                private void Select(Gen2Bank bank, ushort address, byte bitMaskLen, byte[] bitMask)
                {
                    // The bank is sent as a decimal number with no padding.
                    _reader.StxEtxRequest("8F30i" + (byte)bank + address.ToString("X4") + bitMaskLen.ToString("X2") + StringUtil.ByteArrayToHexString(bitMask));
                }
            #endregion
	}
}
