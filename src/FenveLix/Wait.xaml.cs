/*
 * Shows a wait message in a window centered on a given point.
 */
namespace FenveLix
{
    using System.Windows;

    public partial class Wait : Window
  {
    public string WaitReason { get; private set; }

    public Wait(Point location, string reason)
    {
      WaitReason = reason;
      // Set before InitializeComponent, so bindings to WaitReason find their source.
      DataContext = this;

            InitializeComponent();

            this.Left = (location.X - this.Width / 2);
            this.Top = (location.Y - this.Height / 2);
        }
    }
}
