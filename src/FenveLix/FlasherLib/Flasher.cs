using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using Quabera;


namespace FenveLix.FlasherLib
{
    /// <summary>
    /// Manager class for firmware updates.
    /// </summary>
	public class Flasher
	{
		private static readonly string NO_FW_INFO_MSG = 
			"Sorry, the target device does not provide any information about required firmware.\n\n" +
			"A firmware update is therefore not supported.";
		private static readonly string FW_NOT_COMPATIBLE_MSG =
			"Sorry, the chosen update file is NOT compatible with this device.";
		private static readonly string BOOTFW_NOT_SUPPORTED_MSG =
			"Sorry, flashing bootloader firmware is not supported.";
		private static readonly string BOOTLOADER_ACTIVATED_MSG =
			"Boot loader activated.";
		private static readonly string RESET_CONNECTION_MSG =
			"Connection will now be reset to avoid interface conflicts...";
		private static readonly string TRANSFER_HEXFILE_MSG =
			"Transfering hex file to target device";
		private static readonly string TRANSFER_ARCHIVE_MSG =
			"Transfering archive to target device";
		private static readonly string PLEASE_WAIT_MSG =
			"Please wait ...";
		private static readonly string CHECK_FW_COMPATIBILITY_QUESTION =
			"Sorry, the device could not be clearly indentified and therefore an automatic firmware " +
			"compatibility check is not possible.\nBefore continuing please doublecheck first " +
			"whether the selected firmware package is really intended for the connected device.\n\n" +
			"Continue with firmware installation?";

		private static readonly int READER_RX_TIMEOUT = 20000;

        // The "original device" is:
        // 1) used to determine the reader type when connecting to the reader for the first time.
        // 2) used when the bootloader takes over the communication (scan worked for bootloader after disconnect)
		private Quabera.Device originalDevice = null;
		private readonly FlashStxEtx targetReader;		// synchronous stxetx-reader subset for flasher

		private FirmwareFile firmwareFile;		// container for firmware image

		private bool isInterfaceBootFwRunning;	// true, if device just runs the boot firmware of the interface SOC
		private readonly bool isMainBootFwRunning;		// true, if device just runs the boot firmware of the main SOC
		private bool userConfirmedFwCompatibility;	// true, if user already confirmed dangerous firmware update 

		// No assignment of PageHeaders to Components: often match1="DeviceTypeId" does not 
		// suffice to distinguish different hexfiles. For some devices (eg. Sht9000IP) the 
		// installed firmware is even not identical with the target device type. I suggest 
		// the arrays to remain named just semantic to match own statements in the readers info.
		private FlashPageHeader pghdCurrInterfaceFw = null;	// page header of current interface firmware
		private FlashPageHeader pghdNewInterfaceFw = null;	// page header of new interface firmware
		//
		private FlashPageHeader[] pghdMainBootFw = null;	// page headers of current main boot firmware
		private FlashPageHeader[] pghdCurrMainFw = null;	// page headers of current main firmware
		private FlashPageHeader[] pghdNewMainFw = null;		// page headers of new main firmware

		private ResourceArchive.VersionInfo currResArchiveVersion;	// Current version info of res-archive, or null if not present.

		/// <summary>
		/// Delegate for indication that a different reader needs to be selected by the user. The lib can't do this 
		/// invisibly independendly (the GUI has not been started yet) and different applications have different 
		/// ways to handle this (to be determined by or prepared with the instance).
		/// If value of ConnectedReader is null the update is aborted.
		/// </summary>
		public delegate Quabera.Reader ReselectReader();
		public event EventHandler<string> NotifyInfoHandler;
		public event EventHandler<string> NotifyErrorHandler;
		public event EventHandler<string> NotifyStatusMsgHandler;
		public event EventHandler<SoftwarePart> NotifySoftwareInstallationStartHandler;
		public event EventHandler<FirmwareInfo> NotifySoftwareInstallationCompletedHandler;
		public event EventHandler<bool> RefreshReaderInfoHandler;
		public event EventHandler<FlashProgress> FlashProgressHandler;
		public event ReselectReader ReselectReaderHandler;
		public delegate bool YesNoQuery(string question);
		public event YesNoQuery YesNoQueryHandler;

		public bool IsInterfaceFwInstalled {
			get {
				return pghdCurrInterfaceFw != null || IsInterfaceBootFwRunning;
			}
		}
		public bool IsMainFwInstalled {
			get {
				return pghdCurrMainFw != null || IsMainBootFwRunning;
			}
		}
		public bool HaveMultipleMainFw {
			get {
				return pghdCurrMainFw != null && pghdCurrMainFw.Length > 1;
			}
		}
		public bool IsResourcePackageInstalled {
			get {
				return currResArchiveVersion != null;
			}
		}
		public bool IsInterfaceBootFwRunning {
			get {
				return isInterfaceBootFwRunning;
			}
		}
		public bool IsMainBootFwRunning {
			get {
				return isMainBootFwRunning;
			}
		}
		public Quabera.Reader ConnectedReader { get; private set; }

		public Flasher(Quabera.Reader reader)
		{
			// new connection (not adopting one) => reader init not performed, yet
			originalDevice = reader.Device;
			ConnectedReader = reader;
			targetReader = new FlashStxEtx(reader);
			reader.ReadTimeout = READER_RX_TIMEOUT;
			isInterfaceBootFwRunning = false;
			isMainBootFwRunning = false;
		}

		public bool EvaluateInstalledFw()
		{
			int nMainFw = targetReader.GetMainFwCount();
			pghdMainBootFw = new FlashPageHeader[nMainFw];
			pghdCurrMainFw = new FlashPageHeader[nMainFw];
			pghdNewMainFw = new FlashPageHeader[nMainFw];
			EvaluateInstalledInterfaceFw();
			// Main firmware and resources cannot be queried while only the interface boot firmware
			// runs.
			if (!IsInterfaceBootFwRunning) {
				if (!EvaluateInstalledMainFw()) return false;
				EvaluateInstalledResourcePackage();
			}
			return true;
		}

		private void EvaluateInstalledInterfaceFw()
		{
			targetReader.TalkToInterface = true;
			try {
				FlashPageHeader pghdRunningInterFw = targetReader.GetPageHeader(new FlasherArea(FlasherArea.AREA_RUNNING));
				isInterfaceBootFwRunning = pghdRunningInterFw != null && pghdRunningInterFw.IsBootSector;
				try {
					pghdCurrInterfaceFw = targetReader.GetPageHeader(new FlasherArea(FlasherArea.AREA_CURRENT));
				} catch (FlashPageHeaderException) {
					pghdCurrInterfaceFw = null;
				}
			} catch (FlashPageHeaderException) {
				// no further handling required
			}
			targetReader.TalkToInterface = false;
		}

		private bool EvaluateInstalledMainFw()
		{
			for (int m = 0; m < pghdCurrMainFw.Length; m++) { 
				if (!EvaluateInstalledMainFw(m)) { 
					return false;
				}
			}
			return true;
		}

		private bool EvaluateInstalledMainFw(int mainIx)
		{
			targetReader.TalkToInterface = false;

			// Switching is done only on multi-processor devices, and a failed switch ends the
			// evaluation as unsuccessful.
			if (HaveMultipleMainFw) {
				try {
					targetReader.SwitchToMainProcessor(mainIx);
				} catch (Exception) {
					return false;
				}
			}
			pghdMainBootFw[mainIx] = targetReader.GetPageHeader(new FlasherArea(FlasherArea.AREA_BOOT));

			try {
				FlashPageHeader pghdRunningMainFw = targetReader.GetPageHeader(new FlasherArea(FlasherArea.AREA_RUNNING));

				// When the bootloader is running, the current area is read as well; if that header
				// is unreadable the boot header stands in for it.
				if ((pghdRunningMainFw != null) && pghdRunningMainFw.IsBootSector) {
					try {
						pghdCurrMainFw[mainIx] = targetReader.GetPageHeader(new FlasherArea(FlasherArea.AREA_CURRENT));
					} catch (FlashPageHeaderException) {
						// except being a bootsector, there are no indications pghdRunningMainFw describes an invalidated page
						pghdCurrMainFw[mainIx] = pghdRunningMainFw;
					}
				} else {
					pghdCurrMainFw[mainIx] = pghdRunningMainFw;
				}
			} catch (FlashPageHeaderException) {
				// no further handling required
				pghdCurrMainFw[mainIx] = null;
				NotifyErrorHandler?.Invoke(this, NO_FW_INFO_MSG);
				return false;
			}

			// Evaluation always ends switched back to the first main processor.
			if (HaveMultipleMainFw) {
				targetReader.SwitchToMainProcessor(0);
			}
			
			return true;
		}

		private void EvaluateInstalledResourcePackage()
		{
			currResArchiveVersion = targetReader.GetResourceArchiveInfo();
			// Device type 50 without version info is treated as carrying an old archive of unknown
			// version, so a package upload is still offered.
			if (currResArchiveVersion == null && IsSht9000()) {
				// Not having manifesto version info (because the very first res-archive doesn't provide it)
				// is a strong indicator for the presence of an old res-archive on an SHT9000.
				currResArchiveVersion = ResourceArchive.VersionInfo.Unknown;
			}
		}

		/// <summary>
		/// Performs the firmware update(s)
		/// </summary>
		/// <param name="userInitials">Optional: Initials of the user</param>
		/// <returns></returns>
		public FlasherStatus PerformUpdate(string userInitials)
		{
			bool didUpdateMainFirmware = false;
			int nPartsInstalled = 0;
			FlasherStatus result = FlasherStatus.SKIPPED;

			if (IsInterfaceFwInstalled && firmwareFile.InterfaceFw != null) {
				NotifySoftwareInstallationStartHandler?.Invoke(this, SoftwarePart.InterfaceFirmware);
				result = PerformUpdate(firmwareFile.InterfaceFw.HexFile, pghdCurrInterfaceFw, userInitials);
				if (result == FlasherStatus.SUCCESSFUL) {
					nPartsInstalled++;
				} else if (result != FlasherStatus.SKIPPED) {
					// A lost connection before all parts are installed is reported as
					// CONNECTION_LOST, not as finished.
					return MapToFinalStatus(result, false);
				}
				if (RetrieveAnyMissingMainFwInfo() != FlasherStatus.SUCCESSFUL) {
					return FlasherStatus.ABORTED;
				}
				EvaluateInstalledInterfaceFw();
				NotifySoftwareInstallationCompletedHandler?.Invoke(this, GetCurrInterfaceFwInfo());
			}
			if (firmwareFile.MainFw.Any()) {
				int nMainFwInstalled = pghdCurrMainFw.Length;
				foreach (FirmwareComponent newOneOf in firmwareFile.MainFw) {
					if (newOneOf != null) {
						result = PerformMainFwUpdate(newOneOf, userInitials, ref nPartsInstalled);
						if (result != FlasherStatus.SUCCESSFUL && result != FlasherStatus.SKIPPED) {
							return result;
						}
						didUpdateMainFirmware |= (result == FlasherStatus.SUCCESSFUL);
					}
				}

				// The array may have grown inside RetrieveAnyMissingMainFwInfo; the new slots are
				// flashed in a second pass after reordering the new headers.
				if (nMainFwInstalled < pghdCurrMainFw.Length) {
					// New device types appeared the first time. Make sure main fw is installed in a cooperative order.
					pghdNewMainFw = firmwareFile.ReOrderMainFw(pghdCurrMainFw);	// don't override newOneOf
					RefreshReaderInfoHandler?.Invoke(this, true);		// get extra info for newly added main processor
					// This loop starts at the old count, so only images for newly reported
					// processors are installed here.
					for (int newIx = nMainFwInstalled; newIx < firmwareFile.MainFw.Count(); newIx++) {
						if (firmwareFile.MainFw[newIx] != null) {
							result = PerformMainFwUpdate(firmwareFile.MainFw[newIx], userInitials, ref nPartsInstalled);
							if (result != FlasherStatus.SUCCESSFUL && result != FlasherStatus.SKIPPED) {
								return result;
							}
						}
					}
				}
				// Leave the device talking to the first main processor, which later steps and the
				// resource upload assume.
				if (HaveMultipleMainFw) {
					targetReader.SwitchToMainProcessor(0);
				}
			}
			if (IsResourcePackageInstalled && firmwareFile.ResourcePack != null) {
				NotifySoftwareInstallationStartHandler?.Invoke(this, SoftwarePart.ResourcePackage);
				result = PerformUpdate(firmwareFile.ResourcePack.ResourceArchive);
				if (result == FlasherStatus.SUCCESSFUL) {
					nPartsInstalled++;
				} else if (result != FlasherStatus.SKIPPED) {
					// Main firmware updated in this run needs the matching resource package; on
					// failure the previous main firmware is restored and the device rebooted
					// before returning the failure.
					if (didUpdateMainFirmware) {
						// Rollback of updated firmware required, otherwise device would be defunct.
						string rollbackMsg =
							"Resource package for main firmware could not be installed.\n\n" +
							"Main firmware will be reverted to previous version now!";
						NotifyErrorHandler?.Invoke(this, rollbackMsg);
						NotifyStatusMsgHandler?.Invoke(this, "Recovering previous main firmware ...");
						try {
							targetReader.RecoverPreviousMainFirmware();
							RebootDevice();
							if (!ReconnectDevice(true, false)) {
								NotifyErrorHandler?.Invoke(this, "Reconnecting to device failed.");
								return FlasherStatus.FAILED;
							}
						} catch (Exception e) {
							NotifyErrorHandler?.Invoke(this, "Restoring previous main firmware failed: " + e.Message);
							return FlasherStatus.FAILED;
						}
						// Only slot 0 is re-read after rollback, so the reported info covers the
						// first main firmware.
						EvaluateInstalledMainFw(0);
						NotifySoftwareInstallationCompletedHandler?.Invoke(this, 
							GetFwInfo(pghdCurrMainFw[0], SoftwarePart.MainFirmware));	// reinstall MainFw1 Info
					}
					return result;
				}
				EvaluateInstalledResourcePackage();
				NotifySoftwareInstallationCompletedHandler?.Invoke(this, GetCurrResourcePackInfo());
			}

			// Skipped parts do not hide installed ones: any part installed turns an overall
			// SKIPPED into SUCCESSFUL.
			if (result == FlasherStatus.SKIPPED && nPartsInstalled > 0) {
				result = FlasherStatus.SUCCESSFUL;
			}
			return result;
		}

		private FlasherStatus PerformMainFwUpdate(FirmwareComponent newFirmware, string userInitials, ref int nPartsInstalled)
		{
			int mainFwIx = GetMainFwIx(newFirmware);
			SoftwarePart sp = MainFwIxToSoftwarePart(mainFwIx);

			NotifySoftwareInstallationStartHandler?.Invoke(this, sp);
			targetReader.SwitchToMainProcessor(mainFwIx);
			FlasherStatus result = PerformUpdate(newFirmware.HexFile, pghdCurrMainFw[mainFwIx], userInitials);

			if (result != FlasherStatus.SUCCESSFUL) {
				return MapToFinalStatus(result, false);
			}

			nPartsInstalled++;
			if (RetrieveAnyMissingMainFwInfo() != FlasherStatus.SUCCESSFUL) {
				return FlasherStatus.ABORTED;
			}
			EvaluateInstalledMainFw(mainFwIx);
			NotifySoftwareInstallationCompletedHandler?.Invoke(this, GetFwInfo(pghdCurrMainFw[mainFwIx], sp));
			return result;
		}

		private FlasherStatus RetrieveAnyMissingMainFwInfo()
		{
			// A missing or boot-sector header for the first main firmware means the device was
			// just running its bootloader, so the main firmware set, the resource archive and
			// compatibility must be read again now that the application runs.
			bool mainFwReinstalled = pghdCurrMainFw[0] == null || pghdCurrMainFw[0].IsBootSector;
			if (mainFwReinstalled) {
				int nMainFw = targetReader.GetMainFwCount();
				// When the device now reports a different number of main processors, all three
				// header arrays are resized together so their lengths stay equal; the old contents
				// are discarded.
				if (nMainFw != pghdCurrMainFw.Length) {
					// Device family has seen improvements. Blindly update the data structure (no special matching).
					pghdMainBootFw = new FlashPageHeader[nMainFw];
					pghdCurrMainFw = new FlashPageHeader[nMainFw];
					pghdNewMainFw = new FlashPageHeader[nMainFw];
				}

				EvaluateInstalledMainFw();
				EvaluateInstalledResourcePackage();
				RefreshReaderInfoHandler?.Invoke(this, false);

				if (!CheckFirmwareCompatibility()) {
					return FlasherStatus.ABORTED;
				}
			}
			return FlasherStatus.SUCCESSFUL;
		}

		private SoftwarePart MainFwIxToSoftwarePart(int mainFwIx)
		{
			switch (mainFwIx) {
				// Index 0 is reported as plain main firmware unless the device has more than one
				// main processor.
				case 0: return HaveMultipleMainFw ? SoftwarePart.MainFirmware_1 : SoftwarePart.MainFirmware;
				case 1: return SoftwarePart.MainFirmware_2;
				case 2: return SoftwarePart.MainFirmware_3;
				// Only up to three main processors are named; a higher index throws.
				default: throw new ArgumentException();
			}

		}

		/// <summary>
		/// Matches by device type first, then falls back to the first empty or boot-sector slot;
		/// throws when neither exists.
		/// </summary>
		private int GetMainFwIx(FirmwareComponent newMainFwItem)
		{
			// First: try DeviceTypeId, only. (Wedge BT2 has the same DeviceTypeId for 900150-2 and 900150-1).
			for (int i = 0; i < pghdCurrMainFw.Length; i++) {
				if (pghdCurrMainFw[i] != null && pghdCurrMainFw[i].DeviceTypeIdMatches(newMainFwItem.HexFile.Pghd)) {
					return i;
				}
			}
			// Second: try invalidated firmware.
			for (int i = 0; i < pghdCurrMainFw.Length; i++) {
				if (pghdCurrMainFw[i] == null || pghdCurrMainFw[i].IsBootSector) {
					return i;
				}
			}

			throw new ArgumentException();
		}

		private FlasherStatus PerformUpdate(FlasherHexFile newFwHexFile, FlashPageHeader pghdInstalledFw, string userInitials)
		{
			try {
				if (IsIdenticalFirmware(newFwHexFile.Pghd, pghdInstalledFw)) {
					string msg = "Identical firmware detected: " + pghdInstalledFw.DeviceName + " v" + pghdInstalledFw.VersionInfo;
					msg += "\n\nUpdate anyway?";
					// Only an explicit "no" skips; with no handler attached the update goes ahead.
					if (YesNoQueryHandler?.Invoke(msg) == false) {
						return FlasherStatus.SKIPPED;
					}
				}

				targetReader.TalkToInterface = newFwHexFile.Pghd.IsInterface;
				FlasherArea flashAreaCurrFw = new FlasherArea(FlasherArea.AREA_CURRENT);

				// Invalidation and a reboot into the bootloader are needed only once per image: a
				// header already marked invalidated skips this step.
				bool additionalBootloaderActivationRequired = pghdInstalledFw != null && !pghdInstalledFw.WasInvalidated && pghdInstalledFw.IsInvalidationRequired;
				// The index-0 main firmware is compared by reference, so only the header objects
				// of the other main processors and never an interface header ask for a USB
				// auto-reconnect after bootloader activation.
				bool additionalUsbReconnectRequired = pghdInstalledFw != null && !pghdInstalledFw.IsInterface && pghdInstalledFw != pghdCurrMainFw[0];

				if (additionalBootloaderActivationRequired) {
					if (!IsStatusOk(targetReader.InvalidateFlash(flashAreaCurrFw))) return FlasherStatus.FAILED;
					NotifyStatusMsgHandler?.Invoke(this, "Activating boot loader ...");
					RebootDevice();
					NotifyStatusMsgHandler?.Invoke(this, BOOTLOADER_ACTIVATED_MSG.Replace("\n", ""));
					if (!ReconnectDevice(additionalUsbReconnectRequired, true)) {
						return FlasherStatus.ABORTED;
					}
				}

				// With no installed header there is nothing to erase, so upload goes straight onto
				// the current area.
				if (pghdInstalledFw != null) {
					NotifyStatusMsgHandler?.Invoke(this, "Erasing flash area ...");
					if (!IsStatusOk(targetReader.EraseFlash(flashAreaCurrFw))) return FlasherStatus.FAILED;
				}

				if (!TxHexFile(newFwHexFile)) return FlasherStatus.FAILED;

				NotifyStatusMsgHandler?.Invoke(this, "Finalizing ...");
				if (!IsStatusOk(targetReader.FinalizeFlash(userInitials))) return FlasherStatus.FAILED;

				NotifyStatusMsgHandler?.Invoke(this, "Integrity test ...");
				if (!IsStatusOk(targetReader.IntegrityTest())) return FlasherStatus.FAILED;

				// The reboot comes after a passed integrity test, so a failure earlier leaves the
				// device unrebooted and the result is FAILED rather than a lost connection.
				RebootDevice();
				NotifyStatusMsgHandler?.Invoke(this, RESET_CONNECTION_MSG.Replace("\n", ""));
			} catch (Exception e) {
				NotifyErrorHandler?.Invoke(this, "An error has occured:\n\n" + e.Message);
				// No ConnectionLost result here, because device has not been finalized.
				return FlasherStatus.FAILED;
			}

			// Reconnect failure after a finished flash is reported separately, because the image
			// is already in place.
			if (!ReconnectDevice()) {
				return FlasherStatus.FINISHED_BUT_CONNECTION_LOST;
			}

			return FlasherStatus.SUCCESSFUL;
		}

		private FlasherStatus PerformUpdate(ResourceArchive newResourceArchive)
		{
			try {
				if (newResourceArchive.IsIdenticalWith(currResArchiveVersion)) {
					string msg = "Identical resource package detected: " + currResArchiveVersion.SysName + " ";
					msg += $"v{currResArchiveVersion.Major}.{currResArchiveVersion.Minor}.{currResArchiveVersion.Build}";
					msg += "\n\nUpdate anyway?";
					if (YesNoQueryHandler?.Invoke(msg) == false) {
						return FlasherStatus.SKIPPED;
					}
				}

				if (!IsStatusOk(targetReader.StartResourceArchiveUpload())) return FlasherStatus.FAILED;
				if (!TxResourceArchive(newResourceArchive)) return FlasherStatus.FAILED;
				NotifyStatusMsgHandler?.Invoke(this, "Extracting archive ...");
				if (!IsStatusOk(targetReader.FinalizeResourceArchiveUpload())) return FlasherStatus.FAILED;
			} catch (Exception e) {
				NotifyErrorHandler?.Invoke(this, "An error has occured:\n\n" + e.Message);
				// no ConnectionLost result here, because (of lack of valid status) device has not been finalized
				return FlasherStatus.FAILED;
			}

			return FlasherStatus.SUCCESSFUL;
		}

		private void RebootDevice()
		{
			NotifyStatusMsgHandler?.Invoke(this, "Rebooting system ...");
			targetReader.Reboot();
			NotifyStatusMsgHandler?.Invoke(this, "");
		}

		private static bool IsIdenticalFirmware(FlashPageHeader pghdNewFw, FlashPageHeader pghdInstalledFw)
		{
			// Modified images are never treated as identical, so they are always flashed without
			// asking.
			return (pghdNewFw != null && pghdNewFw.Equals(pghdInstalledFw) && !pghdNewFw.IsModified && !pghdInstalledFw.IsModified);
		}

		/// <summary>
		/// Closes and then reopens current connection. 
		/// </summary>
		/// <param name="tryAutoConnectForUsb">If true, an automatic reconnect to an USB port is tried.</param>
		/// <param name="isBootloaderRunning">Indicates whether a bootloader is currently running [with special device names].</param>
		/// <returns>True, if successful.</returns>
		private bool ReconnectDevice(bool tryAutoConnectForUsb = true, bool isBootloaderRunning = false)
		{
			ConnectedReader = null;
			NotifyStatusMsgHandler?.Invoke(this, "Reconnecting ...");

			// In bootloader mode over USB the device may come up under a different name; a
			// connection is made only when exactly one candidate is found, otherwise the user is
			// asked.
			if (isBootloaderRunning && originalDevice.Type == ConnectionType.Usb) {
				List<Device> usbDevicesInBlMode = GetUsbDevicesInBootloaderMode();
				if (usbDevicesInBlMode.Count() == 1) {
					ConnectedReader = new Reader(usbDevicesInBlMode.First(), InitStrategy.NoInit, true, 9600) {
						ReadTimeout = READER_RX_TIMEOUT
					};
				}
			} else if (!(!tryAutoConnectForUsb && originalDevice.Type != ConnectionType.Serial) || 
					    originalDevice.Type == ConnectionType.Usb && ReDiscoverDevice()) {

				bool tryAgain = false;
				// TimeoutException and IOException retry up to five attempts in all, pausing 5 s
				// and 2 s; any other exception stops at once.
				int maxTrials = 4;
				do {
					try {
						ConnectedReader = new Reader(originalDevice, InitStrategy.NoInit, true, 9600) {
							ReadTimeout = READER_RX_TIMEOUT
						};
					} catch (TimeoutException) {
						Debug.WriteLine("TimeoutException");
						// I don't know, what the underlying cause for this exception is, but for Sht9000I-UM 
						// it occurs during quick (local oem installer) connect and write after bootloader activation, 
						// presumably while the bootloader is accessing flash or eeprom. The exact same code works 
						// well during "regular" connect, which is significantly slower when entering the INIT state. 
						// Unfortunately the Sht9000I-UM .net driver (v1.0.5) doesn't expose the underlying cause of 
						// exceptions in the exception or stack trace.
						Thread.Sleep(5000);
						tryAgain = (maxTrials > 0);
						maxTrials--;
					} catch (System.IO.IOException e) {
						Debug.WriteLine("System.IO.IOException: " + e.Message);
						// A regular connect to a USB device still holding the bootloader name
						// cannot succeed, so no retry is made.
						if (!isBootloaderRunning && originalDevice.Type == ConnectionType.Usb &&
							originalDevice.Name.StartsWith("0-0000")) {
							tryAgain = false;		// wrong device name for regular connect => no need to maxTrials
						} else {
							// give an USB connected device time, to re-appear under its regular correct name after 
							// bootloader activation. For a firmware update supporting bootloader activation (all of 
							// its kind so far...) the device has been rebooted before, giving the OS plenty of time 
							// to prepare the re-connection. 
							Thread.Sleep(2000);
							tryAgain = (maxTrials > 0);
							maxTrials--;
						}
					} catch (Exception e) {
						Debug.WriteLine(e);
						tryAgain = false;
					}
				} while (ConnectedReader == null && tryAgain);
			}

			if (ConnectedReader == null) {
				if (isBootloaderRunning) {
					string bootloaderMsg = BOOTLOADER_ACTIVATED_MSG + "\nConnection will now be redirected to boot loader...";
					NotifyInfoHandler?.Invoke(this, bootloaderMsg);
				}

				ConnectedReader = ReselectReaderHandler?.Invoke();
				// Only serial and USB are accepted; any other choice is closed and the user is
				// asked again until a fitting one or null comes back.
				while (ConnectedReader != null && !IsAppropriateConnectionType(ConnectedReader.ConnectionType)) {
					ConnectedReader.Close();
					NotifyErrorHandler?.Invoke(this,
						"A firmware update is not supported via the interface connection you selected.\n\n" +
						"Please connect to the device using a different interface.");
					ConnectedReader = ReselectReaderHandler?.Invoke();
				}
			}

			if (ConnectedReader == null) {
				NotifyStatusMsgHandler?.Invoke(this, "Firmware update aborted!");
				return false;
			} else {
				// A bootloader name is replaced by the reconnected device so later reconnects use
				// a valid port.
				if (originalDevice.Name.StartsWith("0-0000")) {
					// that one is not very pretty and also not reliable, since a user may simply
					// reconnect to a different device of the same type, but at least we don't carry
					// an invalid port name around, so that auto-connect still works after an
					// invalid bootloader connect.
					originalDevice = ConnectedReader.Device;
				}
				// Every new connection must be handed to the transfer layer before further
				// commands.
				targetReader.InitReader(ConnectedReader);
				NotifyStatusMsgHandler?.Invoke(this, "");
				return true;
			}
		}

		private bool ReDiscoverDevice()
		{
			Device[] usbPorts = Quabera.Reader.GetPorts(ConnectionType.Usb);
			foreach (Device d in usbPorts) {
				if (d.Name == originalDevice.Name && d.Port == originalDevice.Port) {
					return true;
				}
			}
			return false;
		}

		private List<Device> GetUsbDevicesInBootloaderMode()
		{
			List<Device> usbDevices = new List<Device>();
			Device[] usbPorts = Quabera.Reader.GetPorts(ConnectionType.Usb);

			foreach (Device d in usbPorts) {
				// An exact name and port match is taken alone and ends the scan.
				if (d.Name == originalDevice.Name && d.Port == originalDevice.Port) {
					// Usually "0-0000" expected with matching port name, but the device may have different name 
					// or be a demo device.
					usbDevices.Clear();
					usbDevices.Add(d);
					break;
				}

				// Consider those only, which either are in bootloader mode (initial device port name) 
				// or provide the same reader type as originalDevice.
				if (d.Name == "0-0000" || d.ReaderType == ReaderType.FENVELIX_Bootloader) {
					usbDevices.Add(d);
				}
			}

			return usbDevices;
		}

		private bool TxHexFile(FlasherHexFile hexFile)
		{
			FlashStxEtx.StatusCode txStatus = FlashStxEtx.StatusCode.FL_STAT_OK;
			FlashProgress flashProgress;

			int lineNo = 0;
			flashProgress = new FlashProgress(TRANSFER_HEXFILE_MSG, PLEASE_WAIT_MSG, hexFile.Lines.Count);

			foreach (string hexLine in hexFile.Lines) {
				lineNo++;
				flashProgress.Update(lineNo);
				FlashProgressHandler?.Invoke(this, flashProgress);
				txStatus = targetReader.LoadHexRecord(hexLine, lineNo);
				if (!IsStatusOk(txStatus)) {
					FlashProgressHandler?.Invoke(this, null);
					return false;
				}
			}

			FlashProgressHandler?.Invoke(this, null);
			return true;
		}

		private bool TxResourceArchive(ResourceArchive archive)
		{
			FlashStxEtx.StatusCode txStatus = FlashStxEtx.StatusCode.FL_STAT_OK;
			FlashProgress flashProgress;

			int pos = 0;
			// The archive goes out in chunks of 240 bytes, each sent as Base64; a 1000-byte
			// archive gives 4 full chunks plus one of 40 bytes, so count is 5.
			int count = archive.Content.Length / 240;
			if ((archive.Content.Length % 240) > 0) {
				count++;
			}

			flashProgress = new FlashProgress(TRANSFER_ARCHIVE_MSG, PLEASE_WAIT_MSG, count);
			Stopwatch sw = new Stopwatch();
			sw.Start();

			for (int i = 0; i < count; i++) {
				flashProgress.Update(i+1);
				FlashProgressHandler?.Invoke(this, flashProgress);
				string base64;
				// The last chunk carries only the remaining bytes, so pos reaches Content.Length
				// exactly after the loop.
				int size = ((archive.Content.Length - pos) > 240) ? 240 : (archive.Content.Length - pos);
				base64 = Convert.ToBase64String(archive.Content, pos, size);
				// Chunk numbers start at 1, matching the progress position.
				txStatus = targetReader.TxResourceArchiveChunk(base64, i+1);
				if (!IsStatusOk(txStatus)) {
					FlashProgressHandler?.Invoke(this, null);
					return false;
				}
				pos += size;
			}

			sw.Stop();
			System.Diagnostics.Debug.WriteLine($"++++ TxResourceArchive ElapsedTime={sw.ElapsedMilliseconds} ms");

			FlashProgressHandler?.Invoke(this, null);
			return true;
		}

		private bool IsStatusOk(FlashStxEtx.StatusCode stat)
		{
			// Status codes below 16 count as success; any code of 16 or more ends the transfer
			// step as failed.
			return (int) stat < 16;
		}

		/// <summary>
		/// Call EvaluateInstalledFw() first, if flashed state changes to make sure current version information is up to date.
		/// </summary>
		/// <returns>An object holding current version information of interface firmware.</returns>
		public FirmwareInfo GetCurrInterfaceFwInfo()
		{
			return GetFwInfo(pghdCurrInterfaceFw, SoftwarePart.InterfaceFirmware, true);
		}

		/// <summary>
		/// Call EvaluateInstalledFw() first, if flashed state changes to make sure current version information is up to date.
		/// </summary>
		/// <returns>An object holding information about interface firmware to be installed.</returns>
		public FirmwareInfo GetNewInterfaceFwInfo()
		{
			if (IsInterfaceFwInstalled) {
				if (pghdNewInterfaceFw != null) {
					FirmwareInfo fi = GetFwInfo(pghdNewInterfaceFw, SoftwarePart.InterfaceFirmware, false);
					fi.ReleaseNotes = firmwareFile.InterfaceFw.ReleaseNotes;
					return fi;
				} else {
					return FirmwareInfo.NotAvailable;
				}
				
			} else {
				return null;
			}
		}

		/// <summary>
		/// Call EvaluateInstalledFw() first, if flashed state changes to make sure current version information is up to date.
		/// </summary>
		/// <returns>An object holding current version information of main firmware.</returns>
		public FirmwareInfo[] GetCurrMainFwInfo()
		{
			return GetFwInfo(pghdCurrMainFw, SoftwarePart.MainFirmware, true);
		}

		/// <summary>
		/// Call EvaluateInstalledFw() first, if flashed state changes to make sure current version information is up to date.
		/// </summary>
		/// <returns>An object holding information about main firmware to be installed.</returns>
		internal FirmwareInfo[] GetNewMainFwInfo()
		{
			FirmwareInfo[] fi = GetFwInfo(pghdNewMainFw, SoftwarePart.MainFirmware);
			// new firmwareFile could generally provide variable number of main firmware images
			for (int i = 0; i < fi.Length; i++) {
				if (fi[i] != FirmwareInfo.NotAvailable) {
					// Release notes are copied by index, so this relies on new headers being
					// ordered like the package's main images.
					fi[i].ReleaseNotes = firmwareFile.MainFw[i].ReleaseNotes;
				}
			}
			return fi;
		}

		/// <summary>
		/// Call EvaluateInstalledFw() first, if flashed state changes to make sure current version information is up to date.
		/// </summary>
		/// <returns>An object holding current version information of the resource package.</returns>
		internal FirmwareInfo GetCurrResourcePackInfo()
		{
			if (currResArchiveVersion != null && currResArchiveVersion != ResourceArchive.VersionInfo.Unknown) {
				return new FirmwareInfo() {
					DeviceInfo = currResArchiveVersion.SysName,
					VersionInfo = currResArchiveVersion.ToString(),
					SoftwarePart = SoftwarePart.ResourcePackage
				};
			}
			return FirmwareInfo.NotAvailable;
		}

		/// <summary>
		/// Call EvaluateInstalledFw() first, if flashed state changes to make sure current version information is up to date.
		/// </summary>
		/// <returns>An object holding information about the resource package to be installed.</returns>
		internal FirmwareInfo GetNewResourcePackInfo()
		{
			if (firmwareFile.ResourcePack != null && firmwareFile.ResourcePack.ResourceArchive != null) {
				FirmwareInfo fi = firmwareFile.ResourcePack.ResourceArchive.GetInfo();
				fi.ReleaseNotes = firmwareFile.ResourcePack.ReleaseNotes;
				return fi;
			}
			return FirmwareInfo.NotAvailable;
		}

		private static FirmwareInfo[] GetFwInfo(FlashPageHeader[] pghdArray, SoftwarePart softwarePart, bool hideBootloader = false)
		{
			FirmwareInfo[] fi = new FirmwareInfo[pghdArray.Length];
			for (int i = 0; i < pghdArray.Length; i++) {
				fi[i] = GetFwInfo(pghdArray[i], softwarePart, hideBootloader);
			}
			return fi;
		}

		private static FirmwareInfo GetFwInfo(FlashPageHeader pghd, SoftwarePart softwarePart, bool hideBootloader = false)
		{
			if (pghd != null && !(pghd.IsBootSector && hideBootloader)) {
				return new FirmwareInfo {
					DeviceInfo = pghd.GetFullDescDevice(),
					VersionInfo = pghd.GetFullDescVersion(),
					SoftwarePart = softwarePart
				};
			}
			return FirmwareInfo.NotAvailable;
		}

		
		internal bool ReadFile(string filePath)
		{
			// Confirmation from an earlier package is reset, so each file asks again.
			pghdNewInterfaceFw = null;
			userConfirmedFwCompatibility = false;

			try {
				firmwareFile = new FirmwareFile(filePath);
			} catch (Exception e) {
				NotifyErrorHandler?.Invoke(this, e.Message);
				firmwareFile = null;
				return false;
			}

			if (firmwareFile.IsBootloaderOnly) {
				NotifyErrorHandler?.Invoke(this, BOOTFW_NOT_SUPPORTED_MSG);
				return false;
			} else {
				if (IsInterfaceFwInstalled) {
					pghdNewInterfaceFw = firmwareFile.InterfaceFw?.HexFile.Pghd;
				}
				if (firmwareFile.MainFw.Any()) {
					pghdNewMainFw = firmwareFile.OrderMainFw(pghdCurrMainFw);
				} else {
					// With no main images in the package all new main slots are cleared so the
					// info shows nothing to install.
					for (int mainIx = 0; mainIx < pghdNewMainFw.Length; mainIx++) {
						pghdNewMainFw[mainIx] = null;
					}
				}
				return true;
			}
		}


		public bool CheckFirmwareCompatibility()
		{
			bool hasValidFirmwareUpdate = false;

			if (IsInterfaceFwInstalled && firmwareFile.InterfaceFw != null) { 
				// With only the interface boot firmware running there is no installed header to
				// compare; a boot-sector or non-interface image is refused, otherwise the user
				// must confirm.
				if (pghdCurrInterfaceFw == null && IsInterfaceBootFwRunning) {
					// Compatibility check has to work even if interface boot fw is running. In many cases 
					// an update is provided in both flavours (app and bootloader). But in some cases we 
					// only have an update for one of them (for e.g., the demo only provides the bootloader 
					// image, for the interface firmware it just informs the user about this fact).
					if (!pghdNewInterfaceFw.IsInterface || pghdNewInterfaceFw.IsBootSector) {
						NotifyErrorHandler?.Invoke(this, FW_NOT_COMPATIBLE_MSG);
						return false;
					} else {
						if(!UserConfirmedFwCompatibility()) {
							return false;
						}
					}
				} else if (!CheckFwCompatibility(pghdCurrInterfaceFw, pghdNewInterfaceFw)) {
					return false;
				}
				hasValidFirmwareUpdate = true;
			}

			if (firmwareFile.MainFw.Any()) { 
				for (int mainIx = 0; mainIx < pghdCurrMainFw.Length; mainIx++) {
					if (pghdNewMainFw[mainIx] != null && !CheckMainFwCompatibility(pghdCurrMainFw[mainIx], pghdNewMainFw[mainIx])) {
						return false;
					}
				}
				hasValidFirmwareUpdate = true;
			}

			if (IsResourcePackageInstalled && firmwareFile.ResourcePack != null) {
				// Resource compatibility is checked against the new first main firmware when one
				// is coming, else against the installed one.
				FlashPageHeader pghdMainFw = pghdNewMainFw[0] ?? pghdCurrMainFw[0]; 
				if (!firmwareFile.ResourcePack.ResourceArchive.IsCompatibleWith(pghdMainFw)) { 
					NotifyErrorHandler?.Invoke(this, FW_NOT_COMPATIBLE_MSG);
					return false;
				}
				hasValidFirmwareUpdate = true;
			}

			// A package giving nothing applicable to this device is rejected as incompatible.
			if (!hasValidFirmwareUpdate) {
				NotifyErrorHandler?.Invoke(this, FW_NOT_COMPATIBLE_MSG);
			}

			return hasValidFirmwareUpdate;
		}

		private bool CheckMainFwCompatibility(FlashPageHeader pghdInstalledFw, FlashPageHeader pghdNewFw)
		{
			if (pghdInstalledFw == null || pghdInstalledFw.IsBootSector) {
				// No indication on installed main firmware. Same as in case of interface boot fw running.
				// Compatibility check has to work even if interface or any main boot fw is running. In 
				// many cases an update is provided in both flavours (app and bootloader). But some cases 
				// occur where we only have an update for one of them (for e.g., the demo only provides 
				// the bootloader image, for the interface firmware it just informs the user about this fact).
				if(!UserConfirmedFwCompatibility()) {
					return false;
				}
			} else { 
				return CheckFwCompatibility(pghdInstalledFw, pghdNewFw);
			}
			return true;
		}

		private bool UserConfirmedFwCompatibility() {
			if (!userConfirmedFwCompatibility) { 
				// ask user only once, if firmware container provides bootloader images only
				userConfirmedFwCompatibility = YesNoQueryHandler?.Invoke(CHECK_FW_COMPATIBILITY_QUESTION) ?? false;
			}
			return userConfirmedFwCompatibility;
		}

		private bool CheckFwCompatibility(FlashPageHeader pghdInstalledFw , FlashPageHeader pghdNewFw)
		{
			if (pghdInstalledFw != null && pghdNewFw != null) {
				// Checks go in order: required version present, then matching device, then refusal
				// of boot firmware.
				if (!pghdNewFw.FitsOn(pghdInstalledFw)) {
					string reqMsg = $"Sorry, this update requires firmware v{pghdNewFw.RequiredMajorVersionNumber}.{pghdNewFw.RequiredMinorVersionNumber} to be present.";
					NotifyErrorHandler?.Invoke(this, reqMsg);
					return false;
				} else if (!pghdNewFw.Matches(pghdInstalledFw)) {
					NotifyErrorHandler?.Invoke(this, FW_NOT_COMPATIBLE_MSG);
					return false;
				} else if (pghdNewFw.IsBootSector) {
					NotifyErrorHandler?.Invoke(this, BOOTFW_NOT_SUPPORTED_MSG);
					return false;
				}
			} else {
				NotifyErrorHandler?.Invoke(this, NO_FW_INFO_MSG);
				return false;
			}

			return true;
		}

		private bool IsSht9000()
		{
			return (pghdCurrMainFw[0] != null && pghdCurrMainFw[0].DeviceTypeId == (int)ReaderType.SHT9000);
		}

		internal string GetFwLicense()
		{
			return firmwareFile.License;
		}

		internal static bool IsAppropriateConnectionType(ConnectionType connType)
		{
			return connType == ConnectionType.Serial || connType == ConnectionType.Usb;
		}

		private static FlasherStatus MapToFinalStatus(FlasherStatus status, bool allPartsInstalled)
		{
			// Lost connection counts as finished only when all parts were installed.
			if (status == FlasherStatus.FINISHED_BUT_CONNECTION_LOST && !allPartsInstalled) {
				status = FlasherStatus.CONNECTION_LOST;
			}
			return status;
		}

	}
}
