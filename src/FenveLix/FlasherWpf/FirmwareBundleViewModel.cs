/*
 * View model for one bundle of installable parts: interface firmware, one main firmware or up to
 * three numbered ones, and a resource pack. Each part has three states. A null info hides it,
 * FirmwareInfo.NotAvailable shows it as missing, and any other info shows it as available. Each
 * info setter therefore raises its own change, then its Show flag's change, and then updates the
 * matching private Have flag. UpdateMainFwInfo decides between the single and numbered main slots,
 * and FlagInstallationInProgress marks the one part being installed.
 */
using System.Windows;
using FenveLix.FlasherLib;

namespace FenveLix.FlasherWpf
{
    public class FirmwareBundleViewModel : ViewModelBase
    {
        private string label = null;
        private bool haveInterfaceFw = false;
        private FirmwareInfo interfaceFwInfo = null;

        private bool haveMainFw = false;
        private bool haveMainFw1 = false;
        private bool haveMainFw2 = false;
        private bool haveMainFw3 = false;
        private FirmwareInfo mainFwInfo = null;
        private FirmwareInfo mainFwInfo1 = null;
        private FirmwareInfo mainFwInfo2 = null;
        private FirmwareInfo mainFwInfo3 = null;

        private bool haveResourcePack = false;
        private FirmwareInfo resourcePackInfo = null;

        public string Label
        {
            get { return label; }
            set
            {
                if (value != label)
                {
                    label = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }

        public bool HaveInterfaceFw
        {
            get { return haveInterfaceFw; }
            private set
            {
                if (value != haveInterfaceFw)
                {
                    haveInterfaceFw = value;
                    NotifyPropertyChanged("HaveInterfaceFw");
                }
            }
        }

        /// <summary>
        /// Computed from InterfaceFwInfo, so the setter below must raise this name too or the view
        /// would not refresh.
        /// </summary>
        public bool ShowInterfaceFw { get { return InterfaceFwInfo != null; } }

        public FirmwareInfo InterfaceFwInfo
        {
            get { return interfaceFwInfo; }
            set
            {
                if (value != interfaceFwInfo)
                {
                    interfaceFwInfo = value;
                    NotifyPropertyChanged("InterfaceFwInfo");
                    NotifyPropertyChanged("ShowInterfaceFw");
                    // The NotAvailable placeholder still counts as shown but not as present.
                    HaveInterfaceFw = (value != null && value != FirmwareInfo.NotAvailable);
                }
            }
        }

        public bool HaveMainFw
        {
            get { return haveMainFw; }
            private set
            {
                if (value != haveMainFw)
                {
                    haveMainFw = value;
                    NotifyPropertyChanged("HaveMainFw");
                }
            }
        }

        public bool HaveMainFw1
        {
            get { return haveMainFw1; }
            private set
            {
                if (value != haveMainFw1)
                {
                    haveMainFw1 = value;
                    NotifyPropertyChanged("HaveMainFw1");
                }
            }
        }


        public bool HaveMainFw2
        {
            get { return haveMainFw2; }
            private set
            {
                if (value != haveMainFw2)
                {
                    haveMainFw2 = value;
                    NotifyPropertyChanged("HaveMainFw2");
                }
            }
        }


        public bool HaveMainFw3
        {
            get { return haveMainFw3; }
            private set
            {
                if (value != haveMainFw3)
                {
                    haveMainFw3 = value;
                    NotifyPropertyChanged("HaveMainFw3");
                }
            }
        }

        /// <summary>
        /// ShowMainFw and the numbered flags below have no backing fields; their info setters raise
        /// their change notifications.
        /// </summary>
        public bool ShowMainFw { get { return MainFwInfo != null; } }

        public bool ShowMainFw1 { get { return MainFwInfo1 != null; } }

        public bool ShowMainFw2 { get { return MainFwInfo2 != null; } }

        public bool ShowMainFw3 { get { return MainFwInfo3 != null; } }

        public FirmwareInfo MainFwInfo
        {
            get { return mainFwInfo; }
            set
            {
                if (value != mainFwInfo)
                {
                    mainFwInfo = value;
                    NotifyPropertyChanged("MainFwInfo");
                    NotifyPropertyChanged("ShowMainFw");
                    HaveMainFw = (value != null && value != FirmwareInfo.NotAvailable);
                }
            }
        }


        public FirmwareInfo MainFwInfo1
        {
            get { return mainFwInfo1; }
            set
            {
                if (value != mainFwInfo1)
                {
                    mainFwInfo1 = value;
                    NotifyPropertyChanged("MainFwInfo1");
                    NotifyPropertyChanged("ShowMainFw1");
                    HaveMainFw1 = (value != null && value != FirmwareInfo.NotAvailable);
                }
            }
        }

        public FirmwareInfo MainFwInfo2
        {
            get { return mainFwInfo2; }
            set
            {
                if (value != mainFwInfo2)
                {
                    mainFwInfo2 = value;
                    NotifyPropertyChanged("MainFwInfo2");
                    NotifyPropertyChanged("ShowMainFw2");
                    HaveMainFw2 = (value != null && value != FirmwareInfo.NotAvailable);
                }
            }
        }

        public FirmwareInfo MainFwInfo3
        {
            get { return mainFwInfo3; }
            set
            {
                if (value != mainFwInfo3)
                {
                    mainFwInfo3 = value;
                    NotifyPropertyChanged("MainFwInfo3");
                    NotifyPropertyChanged("ShowMainFw3");
                    HaveMainFw3 = (value != null && value != FirmwareInfo.NotAvailable);
                }
            }

        }

        public bool HaveResourcePack
        {
            get { return haveResourcePack; }
            private set
            {
                if (value != haveResourcePack)
                {
                    haveResourcePack = value;
                    NotifyPropertyChanged("HaveResourcePack");
                }
            }
        }

        /// <summary>
        /// Unlike the other parts there is no Show property, so this setter only updates
        /// HaveResourcePack.
        /// </summary>
        public FirmwareInfo ResourcePackInfo
        {
            get { return resourcePackInfo; }
            set
            {
                if (value != resourcePackInfo)
                {
                    resourcePackInfo = value;
                    NotifyPropertyChanged("ResourcePackInfo");
                    HaveResourcePack = (value != null && value != FirmwareInfo.NotAvailable);
                }
            }
        }

        /// <summary>
        /// The fields are already null, so the null assignments change nothing and raise no
        /// notifications; only Label can notify here.
        /// </summary>
        public FirmwareBundleViewModel(string label)
        {
            Label = label;
            MainFwInfo = null;
            InterfaceFwInfo = null;
            ResourcePackInfo = null;
        }

        /// <summary>
        /// The array must not be null. One entry fills the single main slot and clears the numbered
        /// ones. Any other count clears the single slot and fills numbered slots in order.
        /// </summary>
        internal void UpdateMainFwInfo(FirmwareInfo[] firmwareInfos)
        {
            if (firmwareInfos.Length == 1)
            {
                MainFwInfo = firmwareInfos[0];
                MainFwInfo1 = null;
                MainFwInfo2 = null;
                MainFwInfo3 = null;
            }
            else
            {
                MainFwInfo = null;
                // With 2 entries slots 1 and 2 are filled and slot 3 is cleared. With 0 entries
                // all slots are cleared.
                if (firmwareInfos.Length > 1)
                {
                    MainFwInfo1 = firmwareInfos[0];
                    MainFwInfo2 = firmwareInfos[1];
                }
                else
                {
                    MainFwInfo1 = null;
                    MainFwInfo2 = null;
                }
                // Entries after the third are ignored.
                if (firmwareInfos.Length > 2)
                {
                    MainFwInfo3 = firmwareInfos[2];
                }
                else
                {
                    MainFwInfo3 = null;
                }
            }
        }

        /// <summary>
        /// Sets IsUpdateInProgress to true on the part that matches and false on every other
        /// non-null part, so at most one slot is marked. Empty slots are skipped.
        /// </summary>
        public void FlagInstallationInProgress(SoftwarePart softwarePart)
        {
            if (InterfaceFwInfo != null)
            {
                InterfaceFwInfo.IsUpdateInProgress = (softwarePart == SoftwarePart.InterfaceFirmware);
            }
            if (MainFwInfo != null)
            {
                MainFwInfo.IsUpdateInProgress = (softwarePart == SoftwarePart.MainFirmware);
            }
            if (MainFwInfo1 != null)
            {
                MainFwInfo1.IsUpdateInProgress = (softwarePart == SoftwarePart.MainFirmware_1);
            }
            if (MainFwInfo2 != null)
            {
                MainFwInfo2.IsUpdateInProgress = (softwarePart == SoftwarePart.MainFirmware_2);
            }
            if (MainFwInfo3 != null)
            {
                MainFwInfo3.IsUpdateInProgress = (softwarePart == SoftwarePart.MainFirmware_3);
            }
            if (ResourcePackInfo != null)
            {
                ResourcePackInfo.IsUpdateInProgress = (softwarePart == SoftwarePart.ResourcePackage);
            }
        }
    }
}
