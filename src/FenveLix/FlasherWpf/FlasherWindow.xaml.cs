/*
 * Drives a firmware update for a connected reader. On load it makes sure there is a reader whose
 * connection type the Flasher accepts, asking through a discovery dialog if needed. It then wraps
 * the reader in a Flasher, subscribes to its callbacks and shows the installed firmware. A package
 * file chosen by button or drag-and-drop is read, checked for compatibility and gated by a license
 * prompt before the update button is enabled. The update runs on a BackgroundWorker with the
 * user's initials as argument, and window closing is cancelled until it completes. Flasher
 * callbacks update the view models, and message boxes and status text are sent to the UI
 * dispatcher when the call comes from another thread.
 */
using Microsoft.Win32;
using Quabera;
using FenveLix.FlasherLib;
using FenveLix.FlasherWpf.Lib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.DirectoryServices.AccountManagement;
using FenveLix.FlasherWpf;

namespace FenveLix.FlasherWpf {
    /// <summary>
    /// Interaction logic for FlasherWindow.xaml
    /// </summary>
    public partial class FlasherWindow : Window {
        /// <summary>
        /// Status texts used in more than one place: the first when installed firmware or a chosen
        /// package is unusable, the second when the license is declined.
        /// </summary>
        private static readonly string FW_INSTALLATION_NOT_SUPPORTED_MSG = "Firmware installation not supported.";
        private static readonly string FW_INSTALLATION_ABORTED_MSG = "Firmware update aborted!";

        /// <summary>
        /// Shown where a part is absent: installed main firmware that is not present, and selected
        /// parts the package lacks although the device has them. VersionInfo is four newline
        /// characters rather than empty text.
        /// </summary>
        private static readonly FirmwareInfo PlaceholderForNotAvailableInfo = new FirmwareInfo {
            DeviceInfo = "n/a",
            VersionInfo = new string('\n', 4)
        };
        /// <summary>
        /// Substituted by FormatFirmwareInfo for the flasher's shared FirmwareInfo.NotAvailable
        /// instance.
        /// </summary>
        private static readonly FirmwareInfo PlaceholderForNoInfo = new FirmwareInfo {
            DeviceInfo = "No info available",
            VersionInfo = new string('\n', 4)
        };

        /// <summary>
        /// Holds MD5 hex strings of license texts the user already agreed to, so an identical text
        /// is not shown again.
        /// </summary>
        private readonly LicenseHashesStore acceptedLicenseHashes;

        /// <summary>
        /// May be set by whoever creates the window before it loads. It is replaced by SelectDevice
        /// on reconnect and taken from the flasher after an update.
        /// </summary>
        public Reader Reader { get; set; }
        /// <summary>
        /// Data context of StatusPanel; plain status messages and flash progress both go through
        /// its Update.
        /// </summary>
        private readonly ProgressViewModel progressViewModel;


        public DeviceInfoViewModel DeviceInfo { get; private set; }
        public FirmwareBundleViewModel InstalledFirmware { get; private set; }
        public FirmwareBundleViewModel SelectedFirmware { get; private set; }

        /// <summary>
        /// Created in MainWindow_Loaded only when a reader was obtained; the other handlers use it
        /// without a null check.
        /// </summary>
        private Flasher flasher;
        private readonly BackgroundWorker bgWorker;


        /// <summary>
        /// The view models exist before InitializeComponent, and the window is its own DataContext,
        /// so XAML bindings reach DeviceInfo and both firmware views. All device work waits for
        /// Loaded.
        /// </summary>
        public FlasherWindow() {
            InstalledFirmware = new FirmwareBundleViewModel("Installed");
            SelectedFirmware = new FirmwareBundleViewModel("Selected");
            progressViewModel = new ProgressViewModel();
            acceptedLicenseHashes = new LicenseHashesStore();
            DeviceInfo = new DeviceInfoViewModel { DeviceName = "n/a", SerialNumber = "n/a" };

            InitializeComponent();
            this.DataContext = this;
            StatusPanel.DataContext = progressViewModel;

            this.Loaded += MainWindow_Loaded;

            Closing += MainWindow_Closing;

            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += BgWorker_DoWork;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
        }


        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            bool ok = false;
            // A preset reader on an unsupported interface is closed and dropped, so the code below
            // falls back to the discovery dialog.
            if (Reader != null && !Flasher.IsAppropriateConnectionType(Reader.Device.Type)) {
                NotifyErrorHandler(this, "A firmware update is not supported via the interface connection you selected.\n\nPlease connect to the device using a different interface.");
                Reader.Close();
                Reader = null;
            }
            if (Reader == null)
                ok = SelectDevice(false);
            else
                ok = true;

            if (ok) {
                // Handlers are attached before any flasher call, so messages raised while the
                // installed firmware is evaluated are already shown.
                flasher = new Flasher(Reader);
                flasher.NotifyInfoHandler += NotifyInfoHandler;
                flasher.NotifyErrorHandler += NotifyErrorHandler;
                flasher.NotifyStatusMsgHandler += NotifyStatusHandler;
                flasher.NotifySoftwareInstallationStartHandler += Flasher_NotifySoftwareInstallationStartHandler;
                flasher.NotifySoftwareInstallationCompletedHandler += Flasher_NotifySoftwareInstallationCompletedHandler;
                flasher.ReselectReaderHandler += Flasher_ReselectReaderHandler;
                flasher.RefreshReaderInfoHandler += Flasher_RefreshReaderInfoHandler;
                flasher.YesNoQueryHandler += Flasher_YesNoQueryHandler;
                flasher.FlashProgressHandler += Flasher_FlashProgressHandler;

                // Device info comes first. The installed view reads the flasher's installed-part
                // flags and is filled after EvaluateInstalledFw has run.
                PopulateReaderInfo();

                if (flasher.EvaluateInstalledFw()) {
                    UpdateStatus("Select file with firmware package next.");
                }
                else {
                    SelectFileButton.IsEnabled = false;
                    UpdateStatus(FW_INSTALLATION_NOT_SUPPORTED_MSG);
                }
                PopulateInstalledFirmwareView();

                // Prefilled for convenience; UpdateButton_Click refuses to start while the box is
                // empty.
                UserInitialsTextBox.Text = RetrieveWindowsUserInitials();

                SelectFileButton.Focus();
            }
            else
                Close();
        }

        private void PopulateReaderInfo() {
            DeviceInfo.DeviceName = Reader.Device.Name;
            // A missing serial number shows as "n/a".
            DeviceInfo.SerialNumber = Reader.Device.SerialNumber?.ToFormattedString() ?? "n/a";
        }

        /// <summary>
        /// Only parts the flasher reports as installed are refreshed. A missing main firmware gets
        /// the n/a placeholder, while missing interface firmware or resource pack keep whatever the
        /// view held before.
        /// </summary>
        private void PopulateInstalledFirmwareView() {
            if (flasher.IsInterfaceFwInstalled) {
                InstalledFirmware.InterfaceFwInfo = FormatFirmwareInfo(flasher.GetCurrInterfaceFwInfo());
            }
            if (flasher.IsMainFwInstalled) {
                InstalledFirmware.UpdateMainFwInfo(FormatFirmwareInfo(flasher.GetCurrMainFwInfo()));
            }
            else {
                InstalledFirmware.MainFwInfo = PlaceholderForNotAvailableInfo;
            }
            if (flasher.IsResourcePackageInstalled) {
                InstalledFirmware.ResourcePackInfo = FormatFirmwareInfo(flasher.GetCurrResourcePackInfo());
            }

        }

        /// <summary>
        /// Rewrites the array in place and returns that same array.
        /// </summary>
        private static FirmwareInfo[] FormatFirmwareInfo(FirmwareInfo[] infos) {
            for (int i = 0; i < infos.Length; i++) {
                infos[i] = FormatFirmwareInfo(infos[i]);
            }
            return infos;
        }

        private static FirmwareInfo FormatFirmwareInfo(FirmwareInfo info) {
            // The object casts force a reference comparison. Only the exact NotAvailable instance
            // is replaced; another object with equal contents passes through unchanged.
            if ((object)info == (object)FirmwareInfo.NotAvailable)
                return PlaceholderForNoInfo;
            else
                return info;
        }

        /// <summary>
        /// Non-null only while the discovery dialog is open. SelectDevice returns false at once if
        /// called again meanwhile, for example by a reselect request.
        /// </summary>
        private Quabera.DiscoveryForm lookupForm = null;
        /// <summary>
        /// The inner loop re-shows the dialog until the user picks a supported connection or
        /// cancels. The outer loop retries the whole selection once after a timeout. Trace: first
        /// connect times out, the filtered catch sets retryOnError and the dialog opens again. If
        /// the second connect also times out, the filter no longer matches, the general catch
        /// clears retryOnError, and the method returns false.
        /// </summary>
        private bool SelectDevice(bool isReconnect = false) {
            bool deviceSelected = false;
            bool retryOnError = false;
            if (lookupForm != null) return false;

            do {
                lookupForm = new Quabera.DiscoveryForm { StartPosition = System.Windows.Forms.FormStartPosition.CenterParent };
                lookupForm.FormClosing += LookupForm_closing;
                lookupForm.Splash = !isReconnect && this.Owner == null; // don't show splash on reconnect and when used embedded
                lookupForm.ButtonOptions.Visible = true;
                lookupForm.DiscoverNetwork = false;
                lookupForm.DiscoverBluetooth = false;
                lookupForm.DiscoverBluetoothIn = false;
                do {
                    lookupForm.ShowDialog();
                    if (lookupForm.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        if (Flasher.IsAppropriateConnectionType(lookupForm.Device.Type))
                            deviceSelected = true;
                        else {
                            NotifyErrorHandler(this, "A firmware update is not supported via the connection you selected.");
                            // A re-shown dialog never shows the splash.
                            lookupForm.Splash = false;
                            lookupForm.DiscoverNetwork = false;
                            lookupForm.DiscoverBluetooth = false;
                            lookupForm.DiscoverBluetoothIn = false;
                        }
                    }
                } while (lookupForm.DialogResult == System.Windows.Forms.DialogResult.OK && !deviceSelected);

                if (lookupForm.DialogResult == System.Windows.Forms.DialogResult.OK) {
                    try {
                        // Connecting happens on the UI thread while the wait window opened by
                        // LookupForm_closing is visible.
                        Reader = new Reader(lookupForm.Device, InitStrategy.Auto, true, 9600) { ReadTimeout = 20000 };
                        Reader.SmartRead.Suspend();

                        TurnOffAutoscan();
                    }
                    catch (TimeoutException) when (!retryOnError) {
                        Reader?.Close();
                        Reader = null;
                        NotifyErrorHandler(this, "The reader is not responding. Please replug the the power supply and try to connect again.");
                        retryOnError = true;
                    }
                    catch (Exception e) {
                        Reader?.Close();
                        Reader = null;
                        NotifyErrorHandler(this, e.Message);
                        retryOnError = false;
                    }
                }
                else {
                    // Cancelling the dialog ends the outer loop with no reader.
                    Reader = null;
                    retryOnError = false;
                }
                // The form is disposed and the field cleared on every pass, so the guard above
                // lets the next pass or call open a fresh dialog.
                lookupForm.Dispose();
                lookupForm = null;
            } while (Reader == null & retryOnError);

            // Removes the "Connecting" or other status left from before.
            ClearStatus();

            return Reader != null;
        }
        /// <summary>
        /// A wait window opens when the dialog closes with OK, covering the connect that follows in
        /// SelectDevice.
        /// </summary>
        private void LookupForm_closing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            if (lookupForm.DialogResult == System.Windows.Forms.DialogResult.OK)
                OpenWaitWindow("Connecting");
        }

        private void TurnOffAutoscan() {
            // Applies only when the device name passes the model test in IsReaderWithAutoScan.
            if (Reader != null && Reader.Device != null && IsReaderWithAutoScan(Reader.Device)) {
                Reader.StxEtxRequest("107455AAs");
            }
        }

        /// <summary>
        /// The model is the part of the name before the first '-', or the whole name without one.
        /// Example: "9150-AB" gives "9150" and true; "1234-9150" gives "1234" and false. A null
        /// name gives false.
        /// </summary>
        private bool IsReaderWithAutoScan(Device device) {
            if (device.Name != null) {
                string model = device.Name.Split('-')[0];
                return model.Contains("9150") || model.Contains("9154");
            }
            return false;
        }

        private void SelectFileButton_Click(object sender, RoutedEventArgs e) {
            // Offers the same four package extensions that the drop handler accepts, plus all
            // files.
            OpenFileDialog openFileDialog = new OpenFileDialog {
                Filter = "Archives (*.zip;*.sfw), S-Record (*.srec;*.s28)|*.zip;*.sfw;*.srec;*.s28|Alle Dateien (*.*)|*.*"
            };
            if (openFileDialog.ShowDialog() == true) {
                InspectSelectedFileAndShowInfo(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Read selected file and inspect its content.
        /// Depending on the result the selected firmware infos are set
        /// and the update button is enabled or disabled.
        /// Finally it shows up the last read infos.
        /// </summary>
        /// <param name="fileName"></param>
        private void InspectSelectedFileAndShowInfo(string fileName) {
            // A failed read leaves SelectedFirmware with whatever an earlier file set, but
            // placeholders are still added below.
            bool ok = flasher.ReadFile(fileName);
            if (ok) {
                SelectedFirmware.InterfaceFwInfo = flasher.GetNewInterfaceFwInfo();
                SelectedFirmware.UpdateMainFwInfo(flasher.GetNewMainFwInfo());
                SelectedFirmware.ResourcePackInfo = flasher.GetNewResourcePackInfo();
            }

            AddSelectedFirmwarePlaceholdersWhereNeeded();

            if (ok) {
                // Compatibility is only checked once the file was read successfully.
                ok &= flasher.CheckFirmwareCompatibility();
            }

            if (ok) {
                // The license prompt appears only for a readable, compatible package; declining
                // disables the update.
                if (CheckLicenseAgreement()) {
                    UpdateStatus("Ready to perform update.");
                    UpdateButton.IsEnabled = true;
                    UpdateButton.Focus();
                }
                else {
                    UpdateStatus(FW_INSTALLATION_ABORTED_MSG);
                    UpdateButton.IsEnabled = false;
                }
            }
            else {
                UpdateStatus(FW_INSTALLATION_NOT_SUPPORTED_MSG);
                UpdateButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each part the device has but the selection lacks is marked n/a in the selected view.
        /// Parts absent on both sides are left as they are.
        /// </summary>
        private void AddSelectedFirmwarePlaceholdersWhereNeeded() {
            if (InstalledFirmware.HaveInterfaceFw && !SelectedFirmware.HaveInterfaceFw)
                SelectedFirmware.InterfaceFwInfo = PlaceholderForNotAvailableInfo;
            if (InstalledFirmware.HaveMainFw && !SelectedFirmware.HaveMainFw)
                SelectedFirmware.MainFwInfo = PlaceholderForNotAvailableInfo;
            if (InstalledFirmware.HaveMainFw1 && !SelectedFirmware.HaveMainFw1)
                SelectedFirmware.MainFwInfo1 = PlaceholderForNotAvailableInfo;
            if (InstalledFirmware.HaveMainFw2 && !SelectedFirmware.HaveMainFw2)
                SelectedFirmware.MainFwInfo2 = PlaceholderForNotAvailableInfo;
            if (InstalledFirmware.HaveMainFw3 && !SelectedFirmware.HaveMainFw3)
                SelectedFirmware.MainFwInfo3 = PlaceholderForNotAvailableInfo;
            if (InstalledFirmware.HaveResourcePack && !SelectedFirmware.HaveResourcePack)
                SelectedFirmware.ResourcePackInfo = PlaceholderForNotAvailableInfo;
        }

        private bool CheckLicenseAgreement() {
            string license = flasher.GetFwLicense();
            // No license text means no prompt and acceptance.
            if (string.IsNullOrEmpty(license)) {
                return true;
            }
            else {
                string licenseHashStr = CalcMd5HashStr(license);
                if (acceptedLicenseHashes.Contains(licenseHashStr)) {
                    return true;
                }
                else {
                    // True only when the agree button set DialogResult. Closing the window any
                    // other way yields null, which GetValueOrDefault turns into false.
                    bool result = new LicenseViewWindow(license).ShowDialog().GetValueOrDefault();
                    if (result) {
                        acceptedLicenseHashes.Add(licenseHashStr);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the MD5 of the text as 32 lowercase hex characters, two per hash byte. The text
        /// is ASCII-encoded first, so each non-ASCII character counts as '?'.
        /// </summary>
        private static string CalcMd5HashStr(string textInput) {
            using (MD5 md5 = MD5.Create()) {
                byte[] input = Encoding.ASCII.GetBytes(textInput);
                byte[] hash = md5.ComputeHash(input);
                var sb = new StringBuilder(hash.Length * 2);

                for (int i = 0; i < hash.Length; i++) {
                    sb.Append(hash[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e) {
            // Initials are required; the update does not start while the box is empty.
            if (string.IsNullOrEmpty(UserInitialsTextBox.Text)) {
                NotifyInfoHandler(this, "Please enter user inintials first!");
                UserInitialsTextBox.Focus();
            }
            else {
                ClearStatus();
                // Locks the UI until BgWorker_RunWorkerCompleted: both buttons disabled, close
                // button hidden, window closing cancelled. The initials go to the worker as its
                // argument.
                SelectFileButton.IsEnabled = false;
                UpdateButton.IsEnabled = false;
                CloseButton.Visibility = Visibility.Collapsed;
                preventWindowClosing = true;
                bgWorker.RunWorkerAsync(UserInitialsTextBox.Text);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Off the UI thread the box is shown through a blocking Invoke, so the calling flasher
        /// thread waits until the user dismisses it.
        /// </summary>
        private void NotifyInfoHandler(object sender, string message) {
            if (Application.Current.Dispatcher.CheckAccess()) {
                MessageBox.Show(message, "Flasher Information", MessageBoxButton.OK, MessageBoxImage.Information);                
            }
            else {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {                    
                    MessageBox.Show(message, "Flasher Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }));
            }
        }

        private void NotifyErrorHandler(object sender, string message) {
            if (Application.Current.Dispatcher.CheckAccess()) {
                MessageBox.Show(message, "Flasher Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {                    
                    MessageBox.Show(message, "Flasher Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
        }

        /// <summary>
        /// Always marshalled with a blocking Invoke, so the caller continues only after the status
        /// text was set.
        /// </summary>
        private void NotifyStatusHandler(object sender, string msg) {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                UpdateStatus(msg);
            }));
        }

        private void Flasher_NotifySoftwareInstallationStartHandler(object sender, SoftwarePart softwarePart) {
            // Both views mark the same part as being installed.
            InstalledFirmware.FlagInstallationInProgress(softwarePart);
            SelectedFirmware.FlagInstallationInProgress(softwarePart);
        }

        private void Flasher_NotifySoftwareInstallationCompletedHandler(object sender, FirmwareInfo updatedFwInfo) {
            // Only the installed view is updated, per part; parts not listed here are ignored.
            switch (updatedFwInfo.SoftwarePart) {
                case SoftwarePart.InterfaceFirmware:
                    InstalledFirmware.InterfaceFwInfo = updatedFwInfo;
                    break;
                case SoftwarePart.MainFirmware:
                    InstalledFirmware.MainFwInfo = updatedFwInfo;
                    // When the device name starts with this prefix, name and serial are read again
                    // from the reader after the main firmware install.
                    if (DeviceInfo.DeviceName.StartsWith("0-0000")) {
                        PopulateReaderInfo();
                    }
                    break;
                case SoftwarePart.MainFirmware_1:
                    InstalledFirmware.MainFwInfo1 = updatedFwInfo;
                    break;
                case SoftwarePart.MainFirmware_2:
                    InstalledFirmware.MainFwInfo2 = updatedFwInfo;
                    break;
                case SoftwarePart.MainFirmware_3:
                    InstalledFirmware.MainFwInfo3 = updatedFwInfo;
                    break;
                case SoftwarePart.ResourcePackage:
                    InstalledFirmware.ResourcePackInfo = updatedFwInfo;
                    break;
            }
        }

        private bool Flasher_YesNoQueryHandler(string question) {
            var dialogResult = System.Windows.MessageBox.Show(question, "Flasher", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Any answer other than Yes returns false.
            return dialogResult == MessageBoxResult.Yes;
        }

        private void Flasher_FlashProgressHandler(object sender, FlashProgress progress) {

            // WPF UI
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                UpdateProgress(progress);
            }));

            // UI model
            progressViewModel.Update(progress);

        }

        private void UpdateProgress(FlashProgress progress) {
            // A null progress is ignored here.
            if (progress != null) {
                progressViewModel.Update(progress);
            }
        }

        private Reader Flasher_ReselectReaderHandler() {
            // Reconnects without a splash. Returns null when no reader was obtained or the
            // discovery dialog was already open.
            return SelectDevice(true) ? Reader : null;
        }

        /// <summary>
        /// Refreshes device and installed info after the reader changed. The selected main firmware
        /// info is only reloaded when asked for, then placeholders are added again.
        /// </summary>
        private void Flasher_RefreshReaderInfoHandler(object sender, bool selectedFwNeedRefresh) {
            PopulateReaderInfo();
            PopulateInstalledFirmwareView();
            if (selectedFwNeedRefresh) {
                SelectedFirmware.UpdateMainFwInfo(flasher.GetNewMainFwInfo());
                AddSelectedFirmwarePlaceholdersWhereNeeded();
            }
        }

        private void ClearStatus() {
            UpdateStatus("");
        }

        private void UpdateStatus(string msg) {
            // A status message is a progress entry with the message and an empty second text.
            progressViewModel.Update(new FlashProgress(msg, ""));
        }

        /// <summary>
        /// Can be called from any thread; the window is always opened from the UI dispatcher.
        /// </summary>
        private void OpenWaitWindow(string waitReason) {
            if (Application.Current.Dispatcher.CheckAccess()) {
                OpenWaitWindowImpl(waitReason);
            }
            else {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                    OpenWaitWindowImpl(waitReason);
                }));
            }
        }

        private void OpenWaitWindowImpl(string waitReason) {
            // location of waiting window
            Point location = this.PointToScreen(new Point(this.Width / 2, this.Height / 2));
            // The wait window gets its own STA thread and dispatcher, so it keeps painting while
            // the UI thread is blocked connecting.
            var thread = new Thread(new ThreadStart(() => {
                var wait = new Wait(location, waitReason);
                wait.Show();
                // Closing the wait window shuts down its dispatcher, which ends Dispatcher.Run and
                // the thread.
                wait.Closed += new EventHandler((object sender2, EventArgs e2) => wait.Dispatcher.InvokeShutdown());
                // The shutdown is queued on this window's dispatcher. The wait window lasts until
                // the UI thread gets to it, which cannot happen while that thread is busy
                // connecting.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => wait.Dispatcher.InvokeShutdown()));
                System.Windows.Threading.Dispatcher.Run();
            }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Given-name initial plus surname initial if both exist. Otherwise up to two letters of
        /// the surname, the given name or the account name. Example: given "Gx", surname "Sy" gives
        /// "gs". Any exception, such as no directory context, leaves the empty string.
        /// </summary>
        private string RetrieveWindowsUserInitials() {
            string initials = "";

            try {
                var userGivenName = UserPrincipal.Current.GivenName;
                var userSurname = UserPrincipal.Current.Surname;
                if (!string.IsNullOrEmpty(userGivenName) && !string.IsNullOrEmpty(userSurname)) {
                    initials = userGivenName.Substring(0, 1).ToString()
                        + userSurname[0].ToString();
                }
                else if (!string.IsNullOrEmpty(userSurname)) {
                    initials = userSurname.Substring(0, Math.Min(2, userSurname.Length));
                }
                else if (!string.IsNullOrEmpty(userGivenName)) {
                    initials = userGivenName.Substring(0, Math.Min(2, userGivenName.Length));
                }
                else if (!string.IsNullOrEmpty(UserPrincipal.Current.SamAccountName)) {
                    var len = Math.Min(2, UserPrincipal.Current.SamAccountName.Length);
                    initials = UserPrincipal.Current.SamAccountName.Substring(0, len);
                }
            }
            catch (Exception) { }
            return initials.ToLower();
        }

        private void BgWorker_DoWork(object sender, DoWorkEventArgs e) {
            var arg = e.Argument as string;
            // Runs on the worker thread; the FlasherStatus result is read in
            // BgWorker_RunWorkerCompleted.
            e.Result = flasher.PerformUpdate(arg);
        }

        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // An update that threw counts as failed; reading Result would rethrow its exception.
            var result = e.Error == null ? (FlasherStatus)e.Result : FlasherStatus.FAILED;
            // SoftwarePart.None clears the in-progress mark in both views.
            InstalledFirmware.FlagInstallationInProgress(SoftwarePart.None);
            SelectedFirmware.FlagInstallationInProgress(SoftwarePart.None);
            switch (result) {
                case FlasherStatus.SUCCESSFUL:
                    // After success the installed main firmware info is read back from the
                    // flasher.
                    InstalledFirmware.UpdateMainFwInfo(flasher.GetCurrMainFwInfo());
                    UpdateStatus("Firmware update finished successfully.");
                    break;
                case FlasherStatus.ABORTED:
                case FlasherStatus.SKIPPED:
                    UpdateStatus("Firmware update aborted!");
                    break;
                case FlasherStatus.FINISHED_BUT_CONNECTION_LOST:
                    UpdateStatus("Installation finished, but connection to reader lost.");
                    break;
                case FlasherStatus.CONNECTION_LOST:
                    UpdateStatus("Connection to reader lost.");
                    break;
                default:
                    UpdateStatus("Firmware update failed.");
                    break;
            }
            // Undoes the lock from UpdateButton_Click. The update button stays disabled and the
            // close button shows instead.
            preventWindowClosing = false;
            CloseButton.Visibility = Visibility.Visible;
            CloseButton.Focus();

            // The flasher may have reconnected during the update, so the window takes over its
            // current reader.
            Reader = flasher.ConnectedReader;
        }


        /// <summary>
        /// True only while an update runs; MainWindow_Closing cancels every close attempt
        /// meanwhile.
        /// </summary>
        bool preventWindowClosing = false;
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            e.Cancel = preventWindowClosing;
        }

        private void SelectedFirmware_Drop(object sender, DragEventArgs e) {
            // Same extensions as the open dialog; only the first dropped file is checked, in any
            // case, so ".ZIP" is taken too.
            var fileExtentions = new List<string> { ".zip", ".sfw", ".srec", ".s28" };
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var paths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (paths != null && fileExtentions.Contains(Path.GetExtension(paths[0]).ToLower()))
                    InspectSelectedFileAndShowInfo(paths[0]);
            }
        }
    }
}
