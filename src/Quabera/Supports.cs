using System;
using System.Linq;

namespace Quabera
{
    public class Supports
    {
        private Reader _reader;
        private UInt16[] _functions;

        internal const ushort Fn_SmartRead = 0x1076;
        internal const ushort Fn_GetConfig = 0x1093;
        internal const ushort Fn_GetConfigB = 0x1068;
        internal const ushort Fn_GetFIFO = 0x1078;
        internal const ushort Fn_LEDControl = 0x2003;
        internal const ushort Fn_ReadClock = 0x200A;
        internal const ushort Fn_ReadMux = 0x200C;
        internal const ushort Fn_ReadBuzzer = 0x200f;

        /// <summary>
        /// A protocol error while querying leaves an empty function list, so every Function check
        /// returns false. Other exceptions still reach the caller.
        /// </summary>
        internal Supports(Reader r)
        {
            _reader = r;
            try
            {
                Init();
            }
            catch(StxEtxException)
            {
                _functions = new UInt16[]{};
            }
        }

        /// <summary>
        /// Returns true if the reader suppors the SmartRead function. This includes
        /// uploading and downloading SmartRead profiles as well as querying their
        /// names and switching profiles.
        /// <returns>True if SmartRead is supported, otherwise false.</returns>
        /// </summary>
        public bool SmartRead
        {
            get
            {
                return Function(Fn_SmartRead);
            }
        }

        /// <summary>
        /// Returns true if the SmartRead tagbuffer function is supported. This includes
        /// query, serialnumber, unique tag and raw tag lists.
        /// </summary>
        public bool Tagbuffer
        {
            get
            {
                return Function(0x1070);
            }
        }

        /// <summary>
        /// Returns true if the reader supports the SmartRead fifo extension. This
        /// extras the fifo behind tagdata from the reader. Tagdata and fifo must both
        /// be extracted using special commands.
        /// </summary>
        public bool Fifo
        {
            get
            { return Function(Fn_GetFIFO); }
        }

        /// <summary>
        /// Returns true if the reader supports LED control.
        /// </summary>        
        public bool LedControl
        {
            get { return Function(Fn_LEDControl); }
        }
        /// <summary>
        /// Returns true if the reader supports real time clock control.
        /// </summary>        
        public bool RealTimeClock
        {
            get { return Function(Fn_ReadClock); }
        }
        /// <summary>
        /// Returns true if the reader supports antenna multiplexing.
        /// </summary>        
        public bool Multiplexer
        {
            get
            {
                var mux = false;
                //Check if antenna switching is supported
                if (Function(Fn_ReadMux))
                {
                    //Check mux expansion count
                    MuxStep conf = _reader.PeripheryControl.GetAntennaMuxStatus();
                    if ((conf.PrimaryCnt > 0) || (conf.SecondaryCnt > 0))
                        mux = true;
                }
                return mux;
            }
        }

        /// <summary>
        /// Returns true if the reader supports acquisition of supported interfaces via scanmat.
        /// </summary>
        public bool GetSupInterfaces
        {
            get
            {
                return _getsupportedInterfaces;
            }
        }
        bool _getsupportedInterfaces;
        /// <summary>
        /// Returns true if the reader supports buzzer control.
        /// </summary>        
        public bool Buzzer
        {
            get { return Function(Fn_ReadBuzzer); }
        }
        /// <summary>
        /// Returns true if the reader supports display control.
        /// </summary>
        public bool Display
        {
            // 8208 is 0x2010.
            get { return Function(8208); }
        }
        /// <summary>
        /// Returns true if the reader supports the passed function, specified in hex.
        /// </summary>        
        public bool Function(UInt16 fn)
        {
            return _functions.Contains(fn);
        }

        #region Private

        /// <summary>
        /// Synchronizes with the device to obtain functions and additional skus                
        /// </summary>        
        void Init()
        {
            if (_functions == null)
            {             
                _functions = _reader.SystemControl.GetSupportedFunctionNumbers();
                //SDI version 5 and lower does not support the interface commands
                if (Convert.ToInt32(_reader.StxEtxRequest("102900").Substring(6, 2), 16) < 6)
                    _getsupportedInterfaces = false;
                else
                    _getsupportedInterfaces = true;                    
            }   
        }
        #endregion
    }
}
