/*
 * Shows a firmware's release notes in a window and extends the window's title with the device info
 * and a readable name for the software part. The suffix is built once in the constructor and
 * appended to whatever title InitializeComponent set.
 */
using System.Text;
using System.Windows;
using FenveLix.FlasherLib;

namespace FenveLix.FlasherWpf
{
    public partial class ReleaseNotesViewWindow
    {
        public ReleaseNotesViewWindow(FirmwareInfo fwInfo)
        {
            InitializeComponent();
            NotesTextBlock.Text = fwInfo.ReleaseNotes;
            Title += GetAdditionalTitleInfo(fwInfo);
        }

        private string GetAdditionalTitleInfo(FirmwareInfo fwInfo)
        {
            var res = new StringBuilder();
            // With no device info, the suffix is empty and the title stays unchanged, even when
            // the software part is known.
            if (!string.IsNullOrEmpty(fwInfo.DeviceInfo))
            {
                res.Append(" - ");
                res.Append(fwInfo.DeviceInfo);

                // The four main firmware values share one label; any other software part value
                // adds no label, so the suffix ends at the device info.
                switch (fwInfo.SoftwarePart)
                {
                    case SoftwarePart.Bootloader:
                        res.Append(" Boot Loader");
                        break;
                    case SoftwarePart.InterfaceFirmware:
                        res.Append(" Interface Firmware");
                        break;
                    case SoftwarePart.MainFirmware:
                    case SoftwarePart.MainFirmware_1:
                    case SoftwarePart.MainFirmware_2:
                    case SoftwarePart.MainFirmware_3:
                        res.Append(" Main Firmware");
                        break;
                    case SoftwarePart.ResourcePackage:
                        res.Append(" Web Interface");
                        break;
                }
            }

            return res.ToString();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
