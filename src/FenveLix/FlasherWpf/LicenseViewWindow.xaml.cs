/*
 * Shows a license text; only the agree button sets DialogResult to true, and any other close
 * leaves it unset, which the caller treats as refusal.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenveLix.FlasherWpf {
    /// <summary>
    /// Interaction logic for LicenseViewWindow.xaml
    /// </summary>
    public partial class LicenseViewWindow : Window {
        public LicenseViewWindow(string licenseText) {
            InitializeComponent();
            LicenseTextBlock.Text = licenseText;
        }

        private void AgreeButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }
    }
}
