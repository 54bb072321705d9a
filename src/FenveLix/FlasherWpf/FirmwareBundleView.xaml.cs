/*
 * Code-behind for FirmwareBundleView that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenveLix.FlasherWpf
{
    /// <summary>
    /// Interaction logic for FirmwareBundleView.xaml
    /// </summary>
    public partial class FirmwareBundleView : UserControl
    {
        public FirmwareBundleView()
        {
            InitializeComponent();
        }
    }
}
