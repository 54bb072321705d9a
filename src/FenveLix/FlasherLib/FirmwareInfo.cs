/*
 * Holds the device name, version text and release notes of one firmware image as a bindable
 * view-model, plus the SoftwarePart it belongs to. Each setter stores the value and raises a
 * change notification only when the new value differs from the stored one. ReleaseNotes also
 * notifies the computed HaveReleaseNotes so that bindings to it refresh.
 */
using FenveLix;

namespace FenveLix.FlasherLib
{
    public class FirmwareInfo : ViewModelBase
    {
        /// <summary>
        /// One shared instance with DeviceInfo "n/a" and an empty VersionInfo, used where no
        /// firmware data exists.
        /// </summary>
        public static readonly FirmwareInfo NotAvailable = new FirmwareInfo { DeviceInfo = "n/a", VersionInfo = "" };

        #region bindable props

        private string deviceInfo;

        public string DeviceInfo
        {
            get
            {
                return deviceInfo;
            }
            set
            {
                if (value != deviceInfo)
                {
                    deviceInfo = value;
                    NotifyPropertyChanged("DeviceInfo");
                }
            }
        }


        private string versionInfo;

        public string VersionInfo
        {
            get
            {
                return versionInfo;
            }
            set
            {
                if (value != versionInfo)
                {
                    versionInfo = value;
                    NotifyPropertyChanged("VersionInfo");
                }
            }
        }

        private string releaseNotes;

        public string ReleaseNotes
        {
            get
            {
                return releaseNotes;
            }
            set
            {
                if (value != releaseNotes)
                {
                    releaseNotes = value;
                    NotifyPropertyChanged("ReleaseNotes");
                    // HaveReleaseNotes has no field of its own, so it must be announced here
                    // whenever the notes change.
                    NotifyPropertyChanged("HaveReleaseNotes");
                }
            }
        }

        public bool HaveReleaseNotes
        {
            get
            {
                // Both null and "" count as no release notes.
                return !string.IsNullOrEmpty(ReleaseNotes);
            }
        }       

        private bool isUpdateInProgress;

        public bool IsUpdateInProgress 
        {
            get
            {
                return isUpdateInProgress;
            }
            set
            {
                if (value != isUpdateInProgress)
                {
                    isUpdateInProgress = value;
                    NotifyPropertyChanged("IsUpdateInProgress");
                }
            }
        }

        #endregion

        #region internal data

        /// <summary>
        /// A plain auto-property, so changing it raises no notification.
        /// </summary>
        public SoftwarePart SoftwarePart { get; set; }

        #endregion
    }
}
