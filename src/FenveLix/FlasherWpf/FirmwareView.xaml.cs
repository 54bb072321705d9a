/*
 * Code-behind for a firmware entry's view. Its release-notes button opens a modal
 * ReleaseNotesViewWindow for the FirmwareInfo bound as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FenveLix.FlasherLib;

namespace FenveLix.FlasherWpf
{
    /// <summary>
    /// Interaction logic for FirmwareView.xaml
    /// </summary>
    public partial class FirmwareView : UserControl
    {
        public FirmwareView()
        {
            InitializeComponent();
        }

        private void ReleaseNotesButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the DataContext is a FirmwareInfo whose release notes are
            // non-empty.
            FirmwareInfo firmwareInfo = DataContext as FirmwareInfo;
            if (firmwareInfo != null && !String.IsNullOrEmpty(firmwareInfo.ReleaseNotes))
            {
                (new ReleaseNotesViewWindow(firmwareInfo)).ShowDialog();
            }
        }
    }
}
