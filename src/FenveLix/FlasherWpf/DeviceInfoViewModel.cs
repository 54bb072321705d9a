/*
 * View model exposing a device's name and serial number for binding, calling NotifyPropertyChanged
 * only when a string value actually changes.
 */
namespace FenveLix.FlasherWpf
{
    public class DeviceInfoViewModel : ViewModelBase
    {
        private string name;
        private string serialNumber;

        public string DeviceName 
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    NotifyPropertyChanged("DeviceName");
                }
            }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                if (value != serialNumber)
                {
                    serialNumber = value;
                    NotifyPropertyChanged("SerialNumber");
                }
            }
        }
    }
}
