using System;

namespace FenveLix.FlasherLib {
    /// <summary>
    /// Wraps the reader's service commands for firmware and resource updates. Most commands have an
    /// E01x form and an E02x form, and TalkToInterface picks between them.
    /// </summary>
    internal class FlashStxEtx {
        #region data types

        /// <summary>
        /// Parsed from two hex digits of each response. A cast never fails, so codes not listed
        /// here come back as unnamed values.
        /// </summary>
        public enum StatusCode : int {
            FL_STAT_OK = 0x00,
            FL_STAT_IGNORED = 0x01,
            FL_STAT_FINISHED = 0x02,
            FL_STAT_NOTCLEAR = 0x10,
            FL_STAT_VERIFY = 0x11,
            FL_STAT_ADDRESS = 0x20,
            FL_STAT_CHECKSUM = 0x21,
            FL_STAT_FORMAT = 0x22,
            FL_STAT_TOO_LONG = 0x23,
            FL_STAT_ERR_BL = 0x30,
            FL_STAT_ERR_CURR = 0x31,
            FL_STAT_ERR_BAK = 0x32,
            FL_STAT_BL_CURR = 0x33,
            FL_STAT_BL_BAK = 0x34,
            FL_STAT_ERR_PARTITION = 0x40,
            FL_STAT_ERR_READ = 0x41,
            FL_STAT_ERR_WRITE = 0x42,
            FL_STAT_ERR_FINALIZE = 0x43,
            FL_STAT_PGHD_NOT_FOUND = 0x44,
            FL_STAT_ERR_CREATE_FILE = 0x45,
            FL_STAT_ERR_WRITE_FILE = 0x46,
            FL_STAT_ERR_CLOSE_FILE = 0x47,
            FL_STAT_ERR_UNZIP = 0x48,
            FL_STAT_LOAD_FAILED = 0x83,
            FL_STAT_BACKUP_FAILED = 0x84,
            FL_STAT_RESTORE_FAILED = 0x85,
            FL_STAT_INVALIDATE_FAILED = 0x86,
            FL_STAT_ERASE_FAILED = 0x87,
            FL_STAT_INTEGRITY_TEST_FAILED = 0x8a,
            FL_STAT_FINALIZE_FAILED = 0x8b
        }

        #endregion

        // maximum number of HEX retries before an error is reported
        static readonly int MAX_RETRIES_LOAD_RECORD = 15;

        Quabera.Reader reader;
        bool isSimWithLf;
        bool isSimWithUhf;

        /// <summary>
        /// When true, invalidate, erase, load, finalize, integrity test and page header use E02x
        /// instead of E01x. Recovery, backup and resource archive commands are unaffected.
        /// </summary>
        public bool TalkToInterface { get; set; }

        public FlashStxEtx(Quabera.Reader reader) {
            InitReader(reader);
        }

        /// <summary>
        /// Service functions are re-enabled every time the reader is replaced.
        /// </summary>
        public void InitReader(Quabera.Reader reader) {
            this.reader = reader;
            EnableServiceFunctions();
        }

        /// <summary>
        /// Check whether or not our target device supports sinlge step FW updating.
        /// </summary>
        public bool IsSupported() {
            var supports = new Quabera.Supports(reader);
            // This is the same number as the E015 record-load command.
            return supports.Function(0xE015);
        }

        #region get station info

        /// <summary>
        /// used to figure out if we're dealing with SIM or IDBOX
        /// </summary>
        /// <returns>
        ///   1 -> single-mainprocessor
        ///   2 -> dual processor - LF or UHF only
        ///   3 -> dual processor - LF and UHF
        /// </returns>
        internal int GetMainFwCount() {
            // isSimWithLf and isSimWithUhf are only ever set to true here, never cleared, so a
            // second call keeps the flags from the first.
            int count = 1;

            // try to switch. If this does not work, we're single mainprocessor
            try {
                SwitchToPrimaryMainProcessor();
            } catch (Quabera.StxEtxException e) when (e.Code == Quabera.StxEtxError.InvalidParameterValue) {
                // Only InvalidParameterValue means a single processor. Other codes are swallowed
                // inside the switch or propagate.
                return 1;
            }

            // test IDBox functions
            reader.Supports = new Quabera.Supports(reader);
            // Decimal 48 is 0x30, the same number as the "0030" switch command.
            if (reader.Supports.Function(48)) {
                try {
                    // A processor counts only if both the switch and "1001" succeed. Any other
                    // error code propagates.
                    reader.StxEtxRequest("0030u");
                    reader.StxEtxRequest("1001");
                    isSimWithUhf = true;
                    count++;
                } catch (Quabera.StxEtxException e) when (e.Code == Quabera.StxEtxError.ErrorExecutingFunction || e.Code == Quabera.StxEtxError.InvalidParameterValue) {
                }
                // Returns to the primary processor so the LF probe starts from the same state as
                // the UHF probe.
                SwitchToPrimaryMainProcessor();

                try {
                    reader.StxEtxRequest("0030l");
                    reader.StxEtxRequest("1001");
                    isSimWithLf = true;
                    count++;
                } catch (Quabera.StxEtxException e) when (e.Code == Quabera.StxEtxError.ErrorExecutingFunction || e.Code == Quabera.StxEtxError.InvalidParameterValue) {
                }
                // The device is always left on the primary processor.
                SwitchToPrimaryMainProcessor();
            }

            return count;
        }

        /// <summary>
        /// These codes mean the device cannot switch, so they are ignored. A function mismatch gets
        /// exactly one retry, and a second mismatch propagates.
        /// </summary>
        void SwitchToPrimaryMainProcessor() {
            try {
                reader.StxEtxRequest("0030");
            }
            catch (Quabera.StxEtxException f) when (f.Code == Quabera.StxEtxError.SyntaxErrorInParameter || f.Code == Quabera.StxEtxError.InvalidFunctionNumber || f.Code == Quabera.StxEtxError.FunctionNotSupported || f.Code == Quabera.StxEtxError.StationNotConnectedToDevice) {
            }
            catch (Quabera.StxEtxFunctionMismatchException) {
                try {
                    reader.StxEtxRequest("0030");
                }
                catch (Quabera.StxEtxException ee) when (ee.Code == Quabera.StxEtxError.SyntaxErrorInParameter || ee.Code == Quabera.StxEtxError.InvalidFunctionNumber || ee.Code == Quabera.StxEtxError.FunctionNotSupported || ee.Code == Quabera.StxEtxError.StationNotConnectedToDevice) {
                }
            }
        }

        /// <summary>
        /// switches to a main processor: 1 selects LF ("0030l", or UHF if there is no LF), 2 selects UHF ("0030u")
        /// </summary>
        internal void SwitchToMainProcessor(int mainIx) {
            // Does nothing on a single processor, or when GetMainFwCount has detected nothing. A
            // mainIx other than 1 or 2 only returns to the primary processor.
            if (!isSimWithLf && !isSimWithUhf) {
                return;
            }

            SwitchToPrimaryMainProcessor();

            if (mainIx == 1) {
                if (isSimWithLf) {
                    reader.StxEtxRequest("0030l");
                } else if (isSimWithUhf) {
                    reader.StxEtxRequest("0030u");
                }
                // Service functions must be re-enabled after every processor switch.
                EnableServiceFunctions();
            } else if (mainIx == 2) {
                reader.StxEtxRequest("0030u");
                EnableServiceFunctions();
            }
        }

        /// <summary>
        /// Every exception is swallowed, so a failed reset is never reported.
        /// </summary>
        internal void Reboot() {
            try {
                reader.SystemControl.Reset(5000);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// service functions need to be enabled after every reset, power-cycle or frequency switch
        /// </summary>
        void EnableServiceFunctions() {
            // FunctionNotSupported is ignored for devices without this command. Other errors
            // propagate.
            try {
                reader.StxEtxRequest("0000");
            }
            catch (Quabera.StxEtxException e) when (e.Code == Quabera.StxEtxError.FunctionNotSupported) {
            }
        }

        #endregion

        #region public API: recovery

        public StatusCode RecoverPreviousOS() {
            try {
                reader.StxEtxRequest("E010");
                return StatusCode.FL_STAT_OK;
            }
            catch (Quabera.StxEtxException) {
                return StatusCode.FL_STAT_RESTORE_FAILED;
            }
        }

        public StatusCode BackupCurrentOS() {
            try {
                reader.StxEtxRequest("E011");
                return StatusCode.FL_STAT_OK;
            }
            catch (Quabera.StxEtxException) {
                return StatusCode.FL_STAT_BACKUP_FAILED;
            }
        }

        /// <summary>
        /// invalidates an area (OS partitions, resource partition or bootloader)
        /// </summary>
        public StatusCode InvalidateFlash(FlasherArea area) {
            // Returns the device status when the request succeeds. A request exception becomes a
            // failure code.
            string command = TalkToInterface ? "E023" : "E013";
            try {
                string resp = reader.StxEtxRequest(command + area.ToChar());
                StatusCode status = GetStatus(resp);
                return status;
            }
            catch (Quabera.StxEtxException) {
                return StatusCode.FL_STAT_INVALIDATE_FAILED;
            }
        }

        /// <summary>
        /// erases an area (OS partitions, resource partition or bootloader)
        /// </summary>
        public StatusCode EraseFlash(FlasherArea area) {
            string command = TalkToInterface ? "E024" : "E014";

            try {
                string resp = reader.StxEtxRequest(command + area.ToChar());
                StatusCode status = GetStatus(resp);
                return status;
            }
            catch (Quabera.StxEtxException) {
                return StatusCode.FL_STAT_ERASE_FAILED;
            }
        }

        /// <summary>
        /// sends a HEX record to be written to flash
        /// 
        /// Records need to be confirmed by the device. Records that were not sent with the right structure will 
        /// result in a checksum error (StatusCode = 0x21). In this case the device requires to transmit the record
        /// again.
        /// 
        /// StatusCode FL_STAT_PGHD_NOT_FOUND = 0x44: only relevant for InterfaceBootSW (Android) - ID-Box on target is different device ID
        /// 
        /// </summary>
        /// <param name="record"></param>
        public StatusCode LoadHexRecord(string record, int num) {
            string command = TalkToInterface ? "E025" : "E015";

            int retry = 0;
            string resp;
            StatusCode status;
            // Any status other than a checksum error is returned at once, including error codes.
            // Exceptions are retried like checksum errors. retry rises before the check, so with
            // 15 the loop sends at most 17 requests: 1 plus 16 retries.
            do {
                try {
                    resp = reader.StxEtxRequest(command + record);
                    status = GetStatus(resp);
                    if (status != StatusCode.FL_STAT_OK) {
                        Log("Record #" + num + ": load status " + status.ToString());
                    }

                    // The caller gets IGNORED and FINISHED back and has to treat them as success.
                    if (status == StatusCode.FL_STAT_IGNORED || status == StatusCode.FL_STAT_FINISHED) {
                        Log("Note on status " + status.ToString() + "h: Irrelevant record ignored. This is perfectly ok.");
                        return status;
                    }

                    if (status != StatusCode.FL_STAT_CHECKSUM) {
                        return status;
                    }
                }
                catch (Quabera.StxEtxException e) {
                    Log("Record #" + num + ": " + e.ToString());
                }

                // checksum error -> do retry
                retry++;
                Log("Record #" + num + ": Retry #" + retry + " initiated.");

            } while (retry <= MAX_RETRIES_LOAD_RECORD);

            // Reached only when every attempt ended in a checksum error or an exception.
            return StatusCode.FL_STAT_LOAD_FAILED;
        }

        /// <summary>
        /// finalizes the procedure that installs a new firmware
        /// </summary>
        /// <param name="userInitials">four letter user initials</param>
        public StatusCode FinalizeFlash(string userInitials, bool isFactoryProgrammed = false) {
            string command = TalkToInterface ? "E026" : "E016";

            // The initials are forced to exactly 4 characters: "AB" becomes "AB  " and "ABCDE"
            // becomes "ABCD".
            if (userInitials.Length > 4) {
                userInitials = userInitials.Substring(0, 4);
            } else if (userInitials.Length < 4) {
                userInitials += new string(' ', 4 - userInitials.Length);
            }

            string dateStamp = DateTime.Now.ToString("yyyyMMdd");
            string fwProgrammingStatus = isFactoryProgrammed ? "0002" : "0000";

            string resp;
            try {
                // The payload is 16 characters: an 8-digit local date, 4 initials, then "0002" or
                // "0000".
                resp = reader.StxEtxRequest(command + dateStamp + userInitials + fwProgrammingStatus);
                StatusCode status = GetStatus(resp);
                return status;
            }
            catch (Quabera.StxEtxException) {
                return StatusCode.FL_STAT_FINALIZE_FAILED;
            }
        }

        /// <summary>
        /// Runs some tests.
        /// 
        /// The integrity test is performed immediately, from within the API function, because the answer time would
        /// be too long for calling this function over the serial interface.
        /// 
        /// </summary>
        public StatusCode IntegrityTest() {
            string command = TalkToInterface ? "E027" : "E017";

            try {
                string resp = reader.StxEtxRequest(command);
                StatusCode status = GetStatus(resp);
                return status;
            }
            catch (Quabera.StxEtxException) {
                return StatusCode.FL_STAT_INTEGRITY_TEST_FAILED;
            }
        }

        /// <summary>
        /// retrieves the page header for the specfied target area (currently only PARTITION6 and PARTITION7)
        /// </summary>
        public FlashPageHeader GetPageHeader(FlasherArea area) {
            string command = TalkToInterface ? "E028" : "E018";

            try {
                string resp = reader.StxEtxRequest(command + area.ToChar());

                // The header starts at index 12. A response of 12 characters or fewer gives null,
                // the same result as a failed request.
                if (resp.Length > 12) {
                    // take the headerstring: starting from 13th char
                    return new FlashPageHeader(resp.Substring(12));
                }

                return null;
            }
            catch (Quabera.StxEtxException) {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// sends a chunk message to be written to flash
        /// 
        /// Records need to be confirmed by the device. Records that were not sent with the right structure will 
        /// result in a checksum error (StatusCode = 0x21). In this case the device requires to retransmit the chunk
        /// again.
        /// 
        /// </summary>
        /// <param name="chunk"></param>
        public StatusCode TxResourceArchiveChunk(string chunk, int num) {
            // Uses the same retry count as LoadHexRecord, with no E02x variant. IGNORED and
            // FINISHED get no special handling and return straight away.
            int retry = 0;
            string resp;
            StatusCode status;
            do {
                try {
                    resp = reader.StxEtxRequest("E032" + chunk);
                    status = GetStatus(resp);
                    if (status != StatusCode.FL_STAT_OK) {
                        Log("Chunk #" + num + ": load status " + status.ToString());
                    }

                    if (status != StatusCode.FL_STAT_CHECKSUM) {
                        return status;
                    }
                }
                catch (Quabera.StxEtxException e) {
                    Log("Chunk #" + num + ": " + e.ToString());
                }

                // checksum error -> do retry
                retry++;
                Log("Chunk #" + num + ": Retry #" + retry + " initiated.");

            } while (retry <= MAX_RETRIES_LOAD_RECORD);

            return StatusCode.FL_STAT_LOAD_FAILED;
        }

        #region sparely documented API calls: Recovery only

        /// <summary>
        /// Unlike RecoverPreviousOS, this has no catch, so errors reach the caller.
        /// </summary>
        public void RecoverPreviousMainFirmware() {
            reader.StxEtxRequest("E010");
        }

        /// <summary>
        /// reads the EEPROM header from the reader and parses it. Returns null when the reader does not
        /// support the function or the request fails.
        /// </summary>
        public FenveLix.FlasherWpf.Lib.EepromHeader RetrieveEepromHeader() {
            // Decimal 22 is 0x16, the same number as the "0016" request. The catch takes every
            // exception, parse errors included.
            if (reader.Supports.Function(22)) {
                try {
                    string resp = reader.StxEtxRequest("0016");

                    var header = FenveLix.FlasherWpf.Lib.EepromHeader.FromHeaderstring(resp.Substring(4));
                    return header;
                }
                catch (Exception) {
                    return null;
                }
            }
            return null;
        }

        #endregion

        #region resource archive upload

        /// <summary>
        /// returns the version information for a resource archive currently installed on the device
        /// 
        /// returns null when the device is not supporting this function (that's because the GUI needs to 
        /// take care of resource archives - for backwards compatibility)
        /// </summary>
        public ResourceArchive.VersionInfo GetResourceArchiveInfo() {
            // Only StxEtxException gives null. Errors from Substring or parsing propagate.
            try {
                string resp = reader.StxEtxRequest("E030");

                // extract resource archive information
                return ResourceArchive.VersionInfo.FromStxEtxResponse(resp.Substring(4));
            }
            catch (Quabera.StxEtxException) {
                return null;
            }
        }

        /// <summary>
        /// Request exceptions propagate to the caller.
        /// </summary>
        public StatusCode StartResourceArchiveUpload() {
            string resp = reader.StxEtxRequest("E031");
            return GetStatus(resp);
        }

        /// <summary>
        /// Request exceptions propagate to the caller.
        /// </summary>
        public StatusCode FinalizeResourceArchiveUpload() {
            string resp = reader.StxEtxRequest("E033");
            return GetStatus(resp);
        }

        #endregion

        #region helper functions

        private StatusCode GetStatus(string response) {
            // Skips the first four characters and reads the next two as hex, so "21" gives 0x21,
            // FL_STAT_CHECKSUM. A response shorter than 6 characters throws
            // ArgumentOutOfRangeException, and non-hex digits throw FormatException.
            return (StatusCode)Convert.ToInt32(response.Substring(4, 2), 16);
        }

        private void Log(string message) {
            // Debug.WriteLine is marked Conditional("DEBUG"), so these calls vanish in builds
            // without DEBUG.
            System.Diagnostics.Debug.WriteLine(message);
        }

        #endregion

    } // of class FlashStxEtx
} // of namespace
