/*
 * Shows a dialog for choosing a WiFi access point for a reader and entering its password. On load,
 * and again on Refresh, it sends request "10A2" through the reader and parses the hex
 * length-prefixed reply into the SSID list. Picking a list entry copies it into the SSID box,
 * though the user can also type an SSID there. Text-change handlers then enable the password box,
 * OK and Test Connection. Test sends "10A3" with the SSID and password and replaces
 * NetworkInterfaceConfig from the reply. OK stores both strings in the public properties and
 * closes with DialogResult.OK.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;

using Quabera;

namespace Quabera
{
  /// <summary>
  /// Providing form for selection of a WiFi access point of a Quabera reader.
  /// </summary>
  public class WlanForm : Form
  {
    #region fields

    /// <summary>
    /// Used for every request; TestConnectionButton_Click temporarily raises its ReadTimeout and
    /// restores it.
    /// </summary>
    private Reader _reader;
    private Button IForm_CancelButton;
    private Button OkButton;
    private ListBox SsidListBox;
    private Button RefreshButton;
    private Label label4;
    private TextBox PasswordTextBox;
    private GroupBox groupBox1;
    private Button TestConnectionButton;
    private ToolTip RefreshButtonToolTip;
    private ToolTip TestConnectionButtonToolTip;
    private TextBox SsidTextBox;
    private Label label1;
    private ToolTip SsidTextBoxToolTip;
    private System.ComponentModel.IContainer components = null;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="WlanForm"/> class.
    /// </summary>
    /// <param name="reader">Reader object.</param>
    public WlanForm(Reader reader)
    {
      InitializeComponent();

      _reader = reader;

      // The config built with true stays in place until a connection test replaces it, either with
      // parsed reply data or with a config built with false.
      NetworkInterfaceConfig = new NetworkInterfaceConfig(true);

      // A disabled button raises no mouse events, so hover over the Test button is tracked on its
      // parent group box and hit-tested against the button's bounds.
      groupBox1.MouseMove += new MouseEventHandler(GroupBox1_MouseMove);
    }
    #region properties

    /// <summary>
    /// Gets the SSID of the selected access point.
    /// </summary>
    public string SelectedWlanSsid { get; private set; }

    /// <summary>
    /// Gets the entered password.
    /// </summary>
    public string WlanPassword { get; private set; }

    /// <summary>
    /// Gets an instance of <see cref="NetworkInterfaceConfig"/> containing configuration data from reader.
    /// </summary>
    public NetworkInterfaceConfig NetworkInterfaceConfig { get; private set; }

    #endregion
    #region methods
    private void WlanForm_Load(object sender, EventArgs e)
    {
      ScanForAccessPoints();      
    }

    private void GroupBox1_MouseMove(object sender, MouseEventArgs e)
    {
      // This is exactly the case where PasswordTextBox_TextChanged keeps Test disabled only
      // because of the TcpIp connection, so the tooltip explains why.
      if (_reader.Device.Type == ConnectionType.TcpIp && OkButton.Enabled)
      {
        if (TestConnectionButton.Bounds.Contains(e.Location))
        {
          //adjust location of tool tip so that it appears below the mouse 
          //cursor and not below the middle of the control. 
          GroupBox box = sender as GroupBox;
          // e.Location is in group-box client coordinates, and so are the button's Bounds. The
          // point is mapped through screen coordinates into the button's client space, which Show
          // expects.
          Point pt = TestConnectionButton.PointToClient(box.PointToScreen(e.Location));
          pt.Y += Cursor.Current.Size.Height / 2;

          TestConnectionButtonToolTip.Show("Performing WiFi access point connection test is not possible, because the application is currently connected to the reader via WiFi.\r\n" +
                                           "Please connect to the reader via USB port instead in order to use this function.", TestConnectionButton, pt);
        }
        else
        {
          TestConnectionButtonToolTip.Hide(TestConnectionButton);
        }
      }
    }

    /// <summary>
    /// Scans for access points and fills the ssid list.
    /// </summary>
    private void ScanForAccessPoints()
    {
      // Clears the list and disables every control that depends on it until the new scan result
      // arrives.
      SsidListBox.Items.Clear();
      OkButton.Enabled = false;
      PasswordTextBox.Enabled = false;
      TestConnectionButton.Enabled = false;
      
      MessageBoxAsync mBox = new MessageBoxAsync("Scanning for WiFi access points ...", "", MessageBoxIcon.Asterisk, true);

      try
      {

        //send request command and get respective data
        string sReceived = _reader.StxEtxRequest("10A2");

        // The progress box is closed on every path, including each catch. The first four
        // characters of the reply are dropped before parsing.
        mBox.Close();

        //parse data and add it to the ssid list
        SsidListBox.Items.AddRange(ParseAccessPointList(sReceived.Substring(4)));
      }
      catch (StxEtxException)
      {
        mBox.Close();
        MessageBox.Show("Scanning failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      catch (TimeoutException)
      {
        mBox.Close();
        MessageBox.Show("Scanning failed - Timeout", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      catch (Exception ex)
      {
        mBox.Close();
        // Any other exception, including a parse failure from a malformed reply, propagates after
        // the progress box is closed.
        throw ex;
      }
    }

    /// <summary>
    /// parses the data and returns a list of access points.
    /// </summary>
    /// <param name="data">data received from reader.</param>
    /// <returns>List of access points.</returns>
    private static string[] ParseAccessPointList(string data)
    {
      string[] list;
      int pos = 0;
      // Reply layout: two hex digits give the count, then each entry is two hex digits of length
      // followed by that many SSID characters and six more characters. For example,
      // "0204Home______03Lab______" yields ["Home", "Lab"].
      byte entryCount = Byte.Parse(data.Substring(0, 2), NumberStyles.HexNumber);
      pos += 2;
      list = new string[entryCount];
      for (int i = 0; i < entryCount; i++)
      {
        byte entryLength = Byte.Parse(data.Substring(pos, 2), NumberStyles.HexNumber);
        pos += 2;
        list[i] = data.Substring(pos, entryLength);
        // Skips the six characters that follow each SSID. A shorter reply makes Substring throw.
        pos += entryLength + 6;
      }
      return list;
    }


    private void SsidListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      PasswordTextBox.Text = "";
      // Clearing the password raises PasswordTextBox_TextChanged, which disables OK until a new
      // password is typed.
      PasswordTextBox.Enabled = SsidListBox.SelectedItem != null;
      if (SsidListBox.SelectedItem != null)
      {
        SsidTextBox.Text = SsidListBox.SelectedItem as string;
        PasswordTextBox.Focus();
      }
    }

    private void SsidTextBox_TextChanged(object sender, EventArgs e)
    {
      PasswordTextBox.Enabled = !String.IsNullOrEmpty(SsidTextBox.Text);
      // OK and Test depend on both fields, so their state is re-evaluated here too.
      PasswordTextBox_TextChanged(sender, e);
    }

    private void PasswordTextBox_TextChanged(object sender, EventArgs e)
    {
      OkButton.Enabled = !String.IsNullOrEmpty(PasswordTextBox.Text) && !String.IsNullOrEmpty(SsidTextBox.Text);
      TestConnectionButton.Enabled = _reader.Device.Type != ConnectionType.TcpIp && OkButton.Enabled;
    }

    private void RefreshButton_Click(object sender, EventArgs e)
    {
      ScanForAccessPoints();
    }

    private void TestConnectionButton_Click(object sender, EventArgs e)
    {
      MessageBoxAsync mBox;
      string sReceived;
      string ssid, password;
      int timeout;
      bool retry = false;

      ssid = SsidTextBox.Text;
      password = PasswordTextBox.Text;

      timeout = _reader.ReadTimeout;
      // Allows 30 seconds for the connection attempt. The previous value is restored after the
      // loop, or before any unexpected exception is rethrown.
      _reader.ReadTimeout = 30000;

      do
      {
        retry = false;
        mBox = new MessageBoxAsync("Connecting to " + ssid + ", please wait ...", "", MessageBoxIcon.Asterisk, true);

        // Command is "10A3" plus a two-hex-digit SSID length, the SSID, a two-hex-digit password
        // length and the password. For example, "Lab" and "secret1" give "10A303Lab07secret1".
        try
        {
          //send request command and get respective data
          sReceived = _reader.StxEtxRequest("10A3" + ssid.Length.ToString("X2") + ssid + password.Length.ToString("X2") + password);

          mBox.Close();

          // The character at index 4 is "0" on success, and the text from index 5 on is handed to
          // the config parser.
          if (sReceived.Substring(4,1).Equals("0"))
          {
            MessageBox.Show("Successfull!", "Connection Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
            NetworkInterfaceConfig = Quabera.NetworkInterfaceConfig.CreateFromStxEtxRespData(sReceived.Substring(5));
          }
          else
          {
            MessageBox.Show("Failed to connect!", "Connection Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
            NetworkInterfaceConfig = new NetworkInterfaceConfig(false);
          }
        }
        catch (Exception ex) when (ex is StxEtxException || ex is TimeoutException)
        {
          mBox.Close();
          DialogResult diares = MessageBox.Show("An error occured during connection test. Try again?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
          // Only StxEtx and timeout errors can repeat the attempt, and only when the user answers
          // Yes.
          retry = diares == DialogResult.Yes;
          NetworkInterfaceConfig = new NetworkInterfaceConfig(false);
        }
        catch (Exception ex)
        {
          mBox.Close();
          _reader.ReadTimeout = timeout;
          throw ex;
        }
      } while (retry);

      _reader.ReadTimeout = timeout;
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      // Cancel leaves SelectedWlanSsid and WlanPassword unset.
      DialogResult = DialogResult.Cancel;
      Close();
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
      // Takes the text boxes rather than the list selection, so a typed SSID that is absent from
      // the scan is accepted.
      SelectedWlanSsid = SsidTextBox.Text;
      WlanPassword = PasswordTextBox.Text;
      DialogResult = DialogResult.OK;
      Close();
    }
    #endregion

    #region designer generated methods
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // components owns the three tooltips created in InitializeComponent.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new global::System.ComponentModel.Container();
      this.IForm_CancelButton = new global::System.Windows.Forms.Button();
      this.OkButton = new global::System.Windows.Forms.Button();
      this.SsidListBox = new global::System.Windows.Forms.ListBox();
      this.RefreshButton = new global::System.Windows.Forms.Button();
      this.label4 = new global::System.Windows.Forms.Label();
      this.PasswordTextBox = new global::System.Windows.Forms.TextBox();
      this.groupBox1 = new global::System.Windows.Forms.GroupBox();
      this.SsidTextBox = new global::System.Windows.Forms.TextBox();
      this.label1 = new global::System.Windows.Forms.Label();
      this.TestConnectionButton = new global::System.Windows.Forms.Button();
      this.RefreshButtonToolTip = new global::System.Windows.Forms.ToolTip(this.components);
      this.TestConnectionButtonToolTip = new global::System.Windows.Forms.ToolTip(this.components);
      this.SsidTextBoxToolTip = new global::System.Windows.Forms.ToolTip(this.components);
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // IForm_CancelButton
      // 
      this.IForm_CancelButton.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right)));
      this.IForm_CancelButton.Location = new global::System.Drawing.Point(214, 358);
      this.IForm_CancelButton.Name = "IForm_CancelButton";
      this.IForm_CancelButton.Size = new global::System.Drawing.Size(85, 23);
      this.IForm_CancelButton.TabIndex = 1;
      this.IForm_CancelButton.Text = "Cancel";
      this.IForm_CancelButton.UseVisualStyleBackColor = true;
      this.IForm_CancelButton.Click += new global::System.EventHandler(this.CancelButton_Click);
      // 
      // OkButton
      // 
      this.OkButton.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right)));
      this.OkButton.Location = new global::System.Drawing.Point(309, 358);
      this.OkButton.Name = "OkButton";
      this.OkButton.Size = new global::System.Drawing.Size(85, 23);
      this.OkButton.TabIndex = 0;
      this.OkButton.Text = "OK";
      this.OkButton.UseVisualStyleBackColor = true;
      this.OkButton.Click += new global::System.EventHandler(this.OkButton_Click);
      // 
      // SsidListBox
      // 
      this.SsidListBox.FormattingEnabled = true;
      this.SsidListBox.Location = new global::System.Drawing.Point(6, 13);
      this.SsidListBox.Name = "SsidListBox";
      this.SsidListBox.Size = new global::System.Drawing.Size(331, 225);
      this.SsidListBox.TabIndex = 0;
      this.SsidListBox.SelectedIndexChanged += new global::System.EventHandler(this.SsidListBox_SelectedIndexChanged);
      // 
      // RefreshButton
      // 
      this.RefreshButton.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right)));
      this.RefreshButton.Font = new global::System.Drawing.Font("Segoe UI Symbol", 8.25F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.RefreshButton.Location = new global::System.Drawing.Point(343, 13);
      this.RefreshButton.Name = "RefreshButton";
      this.RefreshButton.Size = new global::System.Drawing.Size(30, 31);
      this.RefreshButton.TabIndex = 1;
      this.RefreshButton.Text = "\uE117";
      this.RefreshButtonToolTip.SetToolTip(this.RefreshButton, "Scan again for available access points and update list accordingly.");
      this.RefreshButton.UseVisualStyleBackColor = true;
      this.RefreshButton.Click += new global::System.EventHandler(this.RefreshButton_Click);
      // 
      // label4
      // 
      this.label4.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right)));
      this.label4.AutoSize = true;
      this.label4.Location = new global::System.Drawing.Point(3, 275);
      this.label4.Name = "label4";
      this.label4.Padding = new global::System.Windows.Forms.Padding(3);
      this.label4.Size = new global::System.Drawing.Size(62, 19);
      this.label4.TabIndex = 3;
      this.label4.Text = "Password:";
      // 
      // PasswordTextBox
      // 
      this.PasswordTextBox.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right)));
      this.PasswordTextBox.Location = new global::System.Drawing.Point(71, 275);
      this.PasswordTextBox.Margin = new global::System.Windows.Forms.Padding(0, 3, 15, 3);
      this.PasswordTextBox.Name = "PasswordTextBox";
      this.PasswordTextBox.Size = new global::System.Drawing.Size(302, 20);
      this.PasswordTextBox.TabIndex = 3;
      this.PasswordTextBox.TextChanged += new global::System.EventHandler(this.PasswordTextBox_TextChanged);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.SsidTextBox);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.TestConnectionButton);
      this.groupBox1.Controls.Add(this.RefreshButton);
      this.groupBox1.Controls.Add(this.PasswordTextBox);
      this.groupBox1.Controls.Add(this.label4);
      this.groupBox1.Controls.Add(this.SsidListBox);
      this.groupBox1.Location = new global::System.Drawing.Point(12, 2);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new global::System.Drawing.Size(379, 339);
      this.groupBox1.TabIndex = 29;
      this.groupBox1.TabStop = false;
      // 
      // SsidTextBox
      // 
      this.SsidTextBox.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right)));
      this.SsidTextBox.Location = new global::System.Drawing.Point(71, 248);
      this.SsidTextBox.Margin = new global::System.Windows.Forms.Padding(0, 3, 15, 3);
      this.SsidTextBox.Name = "SsidTextBox";
      this.SsidTextBox.Size = new global::System.Drawing.Size(302, 20);
      this.SsidTextBox.TabIndex = 2;
      this.SsidTextBoxToolTip.SetToolTip(this.SsidTextBox, "Take over the SSID value by selecting an entry in above list or enter a SSID stri" +
        "ng directly here.");
      this.SsidTextBox.TextChanged += new global::System.EventHandler(this.SsidTextBox_TextChanged);
      // 
      // label1
      // 
      this.label1.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right)));
      this.label1.AutoSize = true;
      this.label1.Location = new global::System.Drawing.Point(3, 248);
      this.label1.Name = "label1";
      this.label1.Padding = new global::System.Windows.Forms.Padding(3);
      this.label1.Size = new global::System.Drawing.Size(41, 19);
      this.label1.TabIndex = 4;
      this.label1.Text = "SSID:";
      // 
      // TestConnectionButton
      // 
      this.TestConnectionButton.Location = new global::System.Drawing.Point(6, 304);
      this.TestConnectionButton.Name = "TestConnectionButton";
      this.TestConnectionButton.Size = new global::System.Drawing.Size(367, 23);
      this.TestConnectionButton.TabIndex = 4;
      this.TestConnectionButton.Text = "Test Connection";
      this.RefreshButtonToolTip.SetToolTip(this.TestConnectionButton, "Try to establish a connection using the selected SSID and entered password in ord" +
        "er to verify the password. A connection will be closed right after a successful" +
        " test. ");
      this.TestConnectionButton.UseVisualStyleBackColor = true;
      this.TestConnectionButton.Click += new global::System.EventHandler(this.TestConnectionButton_Click);
      // 
      // WlanForm
      // 
      this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new global::System.Drawing.Size(404, 393);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.IForm_CancelButton);
      this.Controls.Add(this.OkButton);
      this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "WlanForm";
      this.ShowIcon = false;
      this.Text = "Select WiFi-AccessPoint";
      this.Load += new global::System.EventHandler(this.WlanForm_Load);

      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion
    #endregion
  }

}
