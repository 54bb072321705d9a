/*
 * Shows a ProgressViewModel in a window centered on a given screen point.
 */
namespace FenveLix
{
    #region using directives

    using System.Windows;

    #endregion

    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow(Point location, ProgressViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;

            // Centers the window on location using its width and height from the XAML.
            this.Left = (location.X - this.Width / 2);
            this.Top = (location.Y - this.Height / 2);
        }
    }
}
