using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;

namespace Quabera
{
  /// <summary>
  /// Provides a textbox control with integrated button.
  /// </summary>
  public class ButtonTextBox : TextBox
  {
    #region Fields

    private readonly Button _button;

    #endregion

    #region methods
    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

    #endregion

    #region events
    /// <summary>
    /// Occurs when <see cref="Button"/> is clicked. Encapsulates <see cref="Button"/>-Click event.
    /// </summary>
    public event EventHandler ButtonClick
    {
      // Handlers are attached straight to the inner button, so removing one needs the same
      // delegate instance that was added.
      add
      {
        _button.Click += value;
      }
      remove
      {
        _button.Click -= value;
      }
    }
    #endregion
    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ButtonTextBox"/> class.
    /// </summary>
    public ButtonTextBox()
    {
      // The default cursor stops the text box's I-beam from showing over the button.
      _button = new Button { Cursor = Cursors.Default };

      _button.Dock = DockStyle.Right;
      _button.FlatStyle = FlatStyle.Flat;
      _button.BackColor = SystemColors.Control;
      _button.Width = 21;
      _button.Margin=new Padding(0,0,0,0);
      // A change in button width must reposition it and update the text margin, so it goes through
      // the same resize logic.
      _button.SizeChanged += (o, e) => OnResize(e);
      Controls.Add(_button);
    }

    
    #endregion
    #region properties

    /// <summary>
    /// Gets the button that is part of the <see cref="ButtonTextBox"/> control.
    /// </summary>
    /// <value>The button that is part of the <see cref="ButtonTextBox"/> control.</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Button Button
    {
      get
      {
        return _button;
      }
    }
    #endregion
    #region event handler overrides

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.Resize"/> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);

      // The button is two pixels taller than the client area and placed at -1 so it covers the
      // text box's inner border at top and bottom.
      _button.Size = new Size(_button.Width, ClientSize.Height + 2);
      _button.Location = new Point(ClientSize.Width - _button.Width, -1);
      // 0xd3 is EM_SETMARGINS and 0x2 is EC_RIGHTMARGIN; the high word sets the right margin to
      // the button width so typed text never runs under the button.
      SendMessage(Handle, 0xd3, (IntPtr)0x2, (IntPtr)(_button.Width << 0x10));
    }
    #endregion
  }
}
