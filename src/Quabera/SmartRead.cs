using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace Quabera
{
    /// <summary>
    /// Class for SmartRead commands.
    /// </summary>
    public class SmartRead
    {
        private readonly Reader _reader;

        internal SmartRead(Reader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Retrieves specific configuration from the reader
        /// </summary>
        /// <param name="cfgname">Configuration name may be empty for default.</param>
        /// <returns>Configuration string.</returns>
        public string GetConfiguration(string cfgname = "")
        {
            string fragbuf, config;
            int fcounter;


            // Prefers the single-request download. Otherwise the named SMART/<name>.ini file is
            // fetched fragment by fragment.
            if (_reader.Supports.Function(Supports.Fn_GetConfigB))
                return _reader.StxEtxRequest("1068").Substring(4); //return buffer for the rest
            else if (_reader.Supports.Function(Supports.Fn_GetConfig))
            {     
                _reader.StxEtxRequest("1092SMART/" + cfgname + ".ini");
                config = "";
                fcounter = 0;
                while (true)
                {
                    fragbuf = _reader.StxEtxRequest("1093");
                    if (fragbuf.Length > 4)
                    {
                        config += fragbuf.Substring(4);
                        fcounter = 0;
                    }
                    else
                    {
                        fcounter++;
                        // The download ends only after more than 10 empty fragments in a row; any
                        // data resets the count.
                        if (fcounter > 10)
                            break;
                    }
                }
                return config;
            }
            else
                return "";
        }

        /// <summary>
        /// Validates and stores the new configuration in the reader's
        /// non-volatile memory. Includes global configurations.
        /// </summary>
        /// <param name="src">Configuration string.</param>
        /// <returns>Success.</returns>
        public bool SetConfiguration(string src)
        {
            bool sent = false;
            // Sends 8 hex characters per request, with offset and length given in bytes, which is
            // half the character count. For example, offset 16 with 8 characters goes out as 0008
            // and 0004. Only the last reply decides success. An odd-length src sends a half byte.
            UInt16 offset = 0, blocksz = 8;
            string response = "";
            // offset is a UInt16, so src must be shorter than 65536 characters.
            while (offset < src.Length)
            {
                if ((offset + blocksz)>src.Length)
                    blocksz = (UInt16)(src.Length - offset);

                Thread.Sleep(1);
                response = _reader.StxEtxRequest("1069" +
                                            (offset / 2).ToString("X4") +
                                            (blocksz / 2).ToString("X4") +
                                            src.Substring(offset, blocksz));
                offset += blocksz;
            }

            if (response == "106900")
                sent = true;

            return sent;
        }

        /// <summary>
        /// Validates and stores the new configuration in the reader's
        /// non-volatile memory. Includes global configurations.
        /// </summary>
        /// <param name="src">List holding line by line configuration data.</param>
        /// <returns>Success.</returns>
        public bool SetConfiguration(List<string> src)
        {
            string response = "";

            bool sent = false;
            // The S_NAME line must exist and contain = followed by one character and a quoted
            // name; otherwise this throws.
            string filename =  src.Find(item => item.Contains("S_NAME"));            
            filename = filename.Substring(filename.IndexOf("=") + 2);
            filename = filename.Remove(filename.IndexOf("\""));
            
            response = _reader.StxEtxRequest("1094SMART/" + filename + ".ini");
            
            if (response == "1094")
            {
                sent = true;
                foreach (string item in src)
                {
                    // Lines are sent one at a time, each ended with a newline. The first reply
                    // other than 1095 stops the upload and returns false.
                    response = _reader.StxEtxRequest("1095" + item + "\n");
                    if (response != "1095")
                    {
                        sent = false;
                        break;
                    }
                }
            }
            return sent;
        }

        /// <summary>
        /// Temporarily suspends SMART READ functionality.
        /// </summary>
        public void Suspend()
        {
            _reader.StxEtxEsc(true);
        }

        /// <summary>
        /// Resumes suspended SMART READ funcionality.
        /// </summary>
        public void Resume()
        {
            _reader.StxEtxRequest("1074");
        }

        /// <summary>
        /// Queries name of active configuration.
        /// </summary>
        /// <returns>Name of active configuration.</returns>
        public string QueryConfiguration()
        {
            return _reader.StxEtxRequest("1076").Substring(4);
        }

        /// <summary>
        /// Switches active configuration to configuration of specified name.
        /// </summary>
        /// <param name="name">Name of target configuration.</param>
        /// <returns>Old active configuration name.</returns>
        public string SwitchConfiguration(string name = "")
        {
            return _reader.StxEtxRequest("1077" + name).Substring(4);
        }

        /// <summary>
        /// Cycles with an empty switch, collecting the names it leaves, until the first one is active
        /// again. This leaves the original configuration active, and the loop does not end if that
        /// name never returns.
        /// </summary>
        public string[] GetConfigurations()
        {
            string first, next;
            List<string> results = new List<string>();

            first = QueryConfiguration();

            do
            {
                next = SwitchConfiguration();
                results.Add(next);                
            }
            while (first != QueryConfiguration());

            return results.ToArray();
        }
    }
}
