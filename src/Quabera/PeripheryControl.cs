/*
 * Controls a reader's peripherals by building hex-text commands and sending them through
 * Reader.StxEtxRequest. Each command is a four-character function code followed by fixed-width
 * fields. Each reply is read by skipping its first four characters and parsing fields at fixed
 * positions, mostly as hexadecimal. MuxStep holds multiplexer settings in the same
 * one-digit-per-field layout that the 200C reply and the 200D command use. PortConfiguration holds
 * the parsed 1026 reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabera
{
    /// <summary>
    /// Each field must fit in one hex digit (0 to 15), because the text constructor reads one digit
    /// per field and SetAntennaMux writes each field with X1.
    /// </summary>
    public struct MuxStep
    {
        public byte Power;
        public byte Phase;
        public byte PrimaryPort;
        public byte SecondaryPort;
        public byte PwrstepMax;
        public byte Splitter;
        public byte PrimaryCnt;
        public byte SecondaryCnt;

        public MuxStep(byte power, byte phase, byte primary, byte secondary, byte pwrstepmax, byte splitter, byte primarycnt, byte secondarycnt)
        {
            Power = power;
            Phase = phase;
            PrimaryPort = primary;
            SecondaryPort = secondary;
            PwrstepMax = pwrstepmax;
            Splitter = splitter;
            PrimaryCnt = primarycnt;
            SecondaryCnt = secondarycnt;
        }

        /// <summary>
        /// Fields are read in the order Power, Phase, SecondaryPort, PrimaryPort, then PwrstepMax,
        /// Splitter, SecondaryCnt, PrimaryCnt. For example "21030120" gives Power 2, Phase 1,
        /// SecondaryPort 0, PrimaryPort 3, Splitter 1 and SecondaryCnt 2. Fewer than four
        /// characters throws ArgumentOutOfRangeException, and a non-hex digit throws
        /// FormatException.
        /// </summary>
        public MuxStep(string src)
        {
            Power = byte.Parse(src.Substring(0, 1), System.Globalization.NumberStyles.HexNumber);
            Phase = byte.Parse(src.Substring(1, 1), System.Globalization.NumberStyles.HexNumber);
            SecondaryPort = byte.Parse(src.Substring(2, 1), System.Globalization.NumberStyles.HexNumber);
            PrimaryPort = byte.Parse(src.Substring(3, 1), System.Globalization.NumberStyles.HexNumber);
            // Text of four to seven characters carries only the first four fields, so the rest,
            // PrimaryCnt and SecondaryCnt included, read as 0.
            if (src.Length >= 8)
            {
                PwrstepMax = byte.Parse(src.Substring(4, 1), System.Globalization.NumberStyles.HexNumber);
                Splitter = byte.Parse(src.Substring(5, 1), System.Globalization.NumberStyles.HexNumber);
                SecondaryCnt = byte.Parse(src.Substring(6, 1), System.Globalization.NumberStyles.HexNumber);
                PrimaryCnt = byte.Parse(src.Substring(7, 1), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                PwrstepMax = 0;
                Splitter = 0;
                PrimaryCnt = 0;
                SecondaryCnt = 0;
            }
        }

        /// <summary>
        /// Fields go on CRLF-separated lines, and Phase and Splitter are not included.
        /// </summary>
        public override string ToString()
        {
            return " Power step: " + Power.ToString() + "\r\n" +
                    " Power step max: " + PwrstepMax.ToString() + "\r\n" +
                    " PrimaryPort: " + PrimaryPort.ToString() + "\r\n" +
                    " SecondaryPort: " + SecondaryPort.ToString() + "\r\n" +
                    " Primary muliplexer count: " + PrimaryCnt.ToString() + "\r\n" +
                    " Secondary muliplexer count: " + SecondaryCnt.ToString();
        }
    }

    /// <summary>
    /// Every method blocks on StxEtxRequest and lets its exceptions propagate unless the method
    /// catches them.
    /// </summary>
    public class PeripheryControl
    {
        private readonly Reader _reader;

        internal PeripheryControl(Reader reader)
        {
            _reader = reader;
        }

        public void LedControl(byte pattern)
        {
            // The pattern goes as two hex digits, so 5 sends "200305".
            _reader.StxEtxRequest("2003" + pattern.ToString("X2"));
        }

        public byte ReadDigitalInputs()
        {
            // Everything after the function code is parsed as one hex byte, so "200405" gives 5.
            return (byte.Parse(_reader.StxEtxRequest("2004").Substring(4), System.Globalization.NumberStyles.HexNumber));
        }

        public void DigitalOutputControl(ushort mask, ushort value)
        {
            // Mask and value go as four hex digits each, so mask 0x0003 with value 0x0001 sends
            // "200800030001".
            _reader.StxEtxRequest("2008" + mask.ToString("X4") + value.ToString("X4"));
        }

        public void RelayControl(ushort mask, ushort value)
        {
            // This uses the same mask and value layout as DigitalOutputControl, under function
            // 2009.
            _reader.StxEtxRequest("2009" + mask.ToString("X4") + value.ToString("X4"));
        }

        public DateTime ReadClock()
        {
            string resp = _reader.StxEtxRequest("200A");
            DateTime dt;
            try
            {
                // Fields are two decimal digits each: seconds at 4, minutes at 6, hours at 8, day
                // at 12, month at 14 and a year at 16 that is added to 2000. Positions 10 and 11
                // are skipped, which is where WriteClock puts the day of week. A non-digit field
                // throws FormatException, and that exception is not caught.
                dt = new DateTime(
                    2000 + int.Parse(resp.Substring(16, 2)),
                    int.Parse(resp.Substring(14, 2)),
                    int.Parse(resp.Substring(12, 2)),
                    int.Parse(resp.Substring(8, 2)),
                    int.Parse(resp.Substring(6, 2)),
                    int.Parse(resp.Substring(4, 2))
                );                
            }
            catch (ArgumentOutOfRangeException) //Device RTC not delivering meaningful dates :)
            {
                //Just return 01.01.0001
                dt = DateTime.MinValue;
            }
            return dt;
        }

        public void WriteClock()
        {
            WriteClock(
                DateTime.Now);
        }


        /// <summary>
        /// The time is sent as UTC in the layout ReadClock reads. Then the daylight flag is stored
        /// in system setting 17 and the offset in setting 69, and E002 is sent last.
        /// </summary>
        public void WriteClock(DateTime time)
        {
            TimeZone zone = TimeZone.CurrentTimeZone;
            DateTime gmTimeOfTimeParam = time.ToUniversalTime();

            // This is 1 when the given local time is in daylight saving time, otherwise 0. It is
            // stored in setting 17 and also subtracted from the stored offset.
            ushort daylightStartsInDays = (ushort)(time.IsDaylightSavingTime() ? 1 : 0);

            // Every field is two decimal digits: second, minute, hour, day of week (0 for Sunday),
            // day, month and year modulo 100.
            _reader.StxEtxRequest("200B" +
                gmTimeOfTimeParam.Second.ToString("D2") +
                gmTimeOfTimeParam.Minute.ToString("D2") +
                gmTimeOfTimeParam.Hour.ToString("D2") +
                ((int)gmTimeOfTimeParam.DayOfWeek).ToString("D2") +
                gmTimeOfTimeParam.Day.ToString("D2") +
                gmTimeOfTimeParam.Month.ToString("D2") +
                (gmTimeOfTimeParam.Year % 100).ToString("D2")
            );


            _reader.SystemControl.EditSystemSetting(17, daylightStartsInDays);
            // The UTC offset in hours is shifted by 128, minus the daylight flag, and the cast
            // drops any fraction. UTC+2 during daylight saving gives 2 + 128 - 1 = 129, UTC-5
            // outside it gives 123, and UTC+5:30 gives 133.
            _reader.SystemControl.EditSystemSetting(69, (ushort)((zone.GetUtcOffset(time).TotalHours + 128) - daylightStartsInDays)); //STCName: RTCTimeZoneOffset

            _reader.StxEtxRequest("E002");
        }

        public MuxStep GetAntennaMuxStatus()
        {
            // An empty range parameter sends the bare 200C command.
            return GetAntennaMuxStatus("");
        }

        public MuxStep GetAntennaMuxStatus(FrequencyRange frequencyRange)
        {
            return GetAntennaMuxStatus(FrequencyRangeToStxEtxParam(frequencyRange));
        }

        private MuxStep GetAntennaMuxStatus(string freqRangeParam)
        {
            // The reply after the function code must hold at least four hex digits for the MuxStep
            // text constructor.
            string resp = _reader.StxEtxRequest("200C" + freqRangeParam).Substring(4);
            return new MuxStep(resp);
        }

        public void SetAntennaMux(MuxStep step)
        {
            // The first four fields go in the same order the MuxStep text constructor reads them,
            // so a step from GetAntennaMuxStatus can be sent back unchanged. A field above 15
            // gives two digits and shifts every field after it.
            _reader.StxEtxRequest("200D" +
                step.Power.ToString("X1") +
                step.Phase.ToString("X1") +
                step.SecondaryPort.ToString("X1") +
                step.PrimaryPort.ToString("X1"));
        }

        public void SetAntennaMux(FrequencyRange frequencyRange, MuxStep step)
        {
            SetAntennaMux(step, FrequencyRangeToStxEtxParam(frequencyRange));
        }

        private void SetAntennaMux(MuxStep step, string freqRangeParam)
        {
            // The range letter goes between the function code and the fields. UHF with Power 2,
            // Phase 1, SecondaryPort 0 and PrimaryPort 3 sends "200Du2103".
            _reader.StxEtxRequest("200D" +
                freqRangeParam +
                step.Power.ToString("X1") +
                step.Phase.ToString("X1") +
                step.SecondaryPort.ToString("X1") +
                step.PrimaryPort.ToString("X1"));
        }

        public void SetAntennaMux(MuxStep step, int port, int powerStep = 0)
        {
            SetAntennaMux(step, "", port, powerStep);
        }

        public void SetAntennaMux(FrequencyRange frequencyRange, MuxStep step, int port, int powerStep = 0)
        {
            SetAntennaMux(step, FrequencyRangeToStxEtxParam(frequencyRange), port, powerStep);
        }

        /// <summary>
        /// Only PrimaryCnt is used from step. When it is above 0 the port fills the PrimaryPort
        /// digit, otherwise the SecondaryPort digit, with Phase and the other port set to 0. Port 5
        /// at power step 1 sends "200D1005" in the first case and "200D1050" in the second.
        /// </summary>
        private void SetAntennaMux(MuxStep step, string freqRangeParam, int port, int powerStep)
        {
            if (step.PrimaryCnt > 0)
                _reader.StxEtxRequest("200D" + freqRangeParam + powerStep.ToString("X1") + "00" + port.ToString("X1"));
            else
                _reader.StxEtxRequest("200D" + freqRangeParam + powerStep.ToString("X1") + "0" + port.ToString("X1") + "0");
        }

        /// <summary>
        /// Any value other than LF, HF or UHF gives an empty string, so the ranged overloads then
        /// send the same command as the range-less ones.
        /// </summary>
        private static string FrequencyRangeToStxEtxParam(FrequencyRange frequencyRange)
        {
            switch (frequencyRange)
            {
                case FrequencyRange.LF:
                    return "l";
                case FrequencyRange.HF:
                    return "h";
                case FrequencyRange.UHF:
                    return "u";
                default:
                    return "";
            }
        }

        public double MeasureSWR()
        {
            // When the reader is not connected, this returns 0.0 without sending anything.
            if (!_reader.IsConnected)
                return 0.0;
            // Four hex digits at position 12 are divided by 1000, so "05DC" (1500) gives 1.5.
            return Convert.ToInt32(_reader.StxEtxRequest("1014").Substring(12, 4), 16) / 1000.0;
        }

        public double MeasureSWR(MuxStep step, int port, int powerStep = 0)
        {
            // The multiplexer is set without a frequency range before measuring.
            SetAntennaMux(step, port, powerStep);
            return MeasureSWR();
        }

        public bool ReadSystemTemperature(out int temparature)
        {
            return ReadTemperatureSensor(0, out temparature);
        }

        public bool ReadSupplementalTemperature(out int temperature)
        {
            return ReadTemperatureSensor(1, out temperature);
        }

        private bool ReadTemperatureSensor(byte sensorIndex, out int temperature)
        {
            int temp;
            try
            {
                // The sensor index goes as two hex digits: 0 for the system sensor and 1 for the
                // supplemental one.
                string resp = _reader.StxEtxRequest("200E" + sensorIndex.ToString("X2"));
                Int32 er = Int32.Parse(resp.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
                // The four hex digits after the function code, minus 273, give the result, so
                // "0131" (305) gives 32.
                temp = (er - 273);
            }
            catch (StxEtxException ex) when(ex.Code == StxEtxError.InvalidParameterValue)
            {
                // Only an InvalidParameterValue error reports false with 0, and any other error
                // propagates.
                temperature = 0;
                return false;
            }

            temperature = temp;
            return true;
        }

        public void Buzzer(ushort time)
        {
            // The time goes as four hex digits, so 500 sends "200F01F4".
            _reader.StxEtxRequest("200F" + time.ToString("X4"));
        }

        public PortConfiguration GetPortConfiguration()
        {
            var resp = _reader.StxEtxRequest("1026");
            //Skip function and response codes

            //Copy receiver buffer into temporary string to temper with it.
            string responseBuffer = resp.Substring(4);            

            // Five two-digit hex counts follow the function code: inputs, OC outputs, relay
            // outputs, antennas and power steps.
            byte noInputs = byte.Parse(responseBuffer.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte noOCOut = byte.Parse(responseBuffer.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte noRelayOut = byte.Parse(responseBuffer.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            byte noAnt = byte.Parse(responseBuffer.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            byte noPWRStep = byte.Parse(responseBuffer.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);            
            
            List<string> milliwattPerPWRStep = new List<string>();
            
            for (byte p = 0; p < noPWRStep; p++)
            {
                // Each power step adds four hex digits from position 10, stored as decimal text.
                // With two steps, "0064" and "00C8" give "100" and "200". A reply shorter than 10
                // + 4 × steps characters throws ArgumentOutOfRangeException.
                string mw = int.Parse(responseBuffer.Substring((10 + (p * 4)), 4), System.Globalization.NumberStyles.HexNumber).ToString();                
                milliwattPerPWRStep.Add(mw);
            }
            return new PortConfiguration(noInputs, noOCOut, noRelayOut, noAnt, noPWRStep, milliwattPerPWRStep.ToArray());
        }
    }
    /// <summary>
    /// Holds the counts from the 1026 reply, plus one milliwatt value per power step as decimal
    /// text.
    /// </summary>
    public struct PortConfiguration
    {
        public byte NoInputs;
        public byte NoOcOutputs;
        public byte NoRelayOutputs;
        public byte NoAntennas;
        public byte NoPWRSteps;
        public string[] MilliwattPerPWRStep;

        public PortConfiguration(byte noInputs, byte noOcOutputs, byte noRelayOutputs, byte noAntennas, byte noPWRSteps, string[] milliwattPerPWRStep)
        {
            NoInputs = noInputs;
            NoOcOutputs = noOcOutputs;
            NoRelayOutputs = noRelayOutputs;
            NoAntennas = noAntennas;
            NoPWRSteps = noPWRSteps;
            MilliwattPerPWRStep = milliwattPerPWRStep;
        }

        /// <summary>
        /// This returns name/value pairs. The milliwatt values are joined with "; " after each one,
        /// so "100" and "200" give "100; 200; ".
        /// </summary>
        public List<string[]> ToList()
        {
            var maxmw="";
            var list = new List<string[]>();
            list.Add(new string[] { "NoInputs", NoInputs.ToString() });
            list.Add(new string[] { "NoOcOutputs", NoOcOutputs.ToString()});
            list.Add(new string[] { "NoRelayOutputs", NoRelayOutputs.ToString()});
            list.Add(new string[] { "NoAntennas", NoAntennas.ToString() });
            list.Add(new string[] { "NoPWRSteps", NoPWRSteps.ToString()});
            for (int i=0;i<MilliwattPerPWRStep.Length;i++)
                maxmw += MilliwattPerPWRStep[i] + "; ";
            list.Add(new string[] { "MilliwatPerPWRStep", maxmw });
            return list;
        }
    }
}
