/*
 * Defines the tag, connection and EM4205 option types shared by the reader code, plus an interface
 * through which a transponder protocol reports whether block read and block write exist. The
 * [Flags] enums hold one bit per value, so several tag types, connections or protected words can
 * be OR-ed into one value and tested with bitwise AND.
 */
using System;

namespace Quabera
{
    [Flags]
    public enum TagType : uint
    {
        Pcf7930 = 0x00000001,
        Hitag1 = 0x00000002,
        Unique = 0x00000004,
        Titan = 0x00000008,

        TemicE555x = 0x00000020,

        Hitag2 = 0x00000080,

        ICode = 0x00000200,

        Iso15693 = 0x00000800,
        Iso11784 = 0x00001000,
        Gen2 = 0x00040000,
        Em4x05 = 0x01000000,
        Mode3 = 0x04000000,
    }

    [Flags]
    public enum ConnectionType : uint
    {
        Unknown = 0,
        Serial = 1,
        Usb = 2,
        TcpIp = 4,
        Bluetooth = 8,
        BluetoothIn = 16,
        BluetoothDefaultIn = 32,

        /// <summary>
        /// All sets every bit of the uint, so it contains any flag; Outgoing = 0x0F is
        /// Serial|Usb|TcpIp|Bluetooth (1+2+4+8) and leaves out BluetoothIn (16) and
        /// BluetoothDefaultIn (32).
        /// </summary>
        All = 0xFFFFFFFF,
        Outgoing = 0x0F
    }
    public enum Em4205Coding : byte
    {
        Manchester,
        Biphase
    }
    public enum Em4205DataRate : byte
    {
        Rf64 = 64,
        Rf32 = 32
    }

    public struct Em4205Config
    {
        public Em4205Coding coding;
        public Em4205DataRate datarate;
        public byte last;
    };

    [Flags]
    public enum Em4205Protection : ushort
    {
        /// <summary>
        /// Each WordNN is 1 &lt;&lt; NN, e.g. Word10 = 0x400; Protection at 0x4000 sits just above
        /// Word13, so all fifteen flags fit in the ushort without overlap.
        /// </summary>
        Word00 = 0x01,
        Word01 = 0x02,
        Word02 = 0x04,
        Word03 = 0x08,
        Word04 = 0x10,
        Word05 = 0x20,
        Word06 = 0x40,
        Word07 = 0x80,
        Word08 = 0x100,
        Word09 = 0x200,
        Word10 = 0x400,
        Word11 = 0x800,
        Word12 = 0x1000,
        Word13 = 0x2000,
        Protection = 0x4000
    };

    public enum Gen2Bank : byte
    {
        Reserved = 0,
        Epc = 1,
        Tid = 2,
        User = 3,
    }
    public enum UniqueDataRate : byte
    {
        Rf64 = 64,
        Rf32 = 32
    }

    public interface ITransponderProtocol
    {
        bool IsReadBlocksImplemented { get; }
        bool IsWriteBlocksImplemented { get; }
    }

}
