/*
 * Builds a dialog where interfaces are ticked in one checked list. Ticking the first entry enables
 * a second list of init strategies, and unticking it disables them. The strategy list acts like a
 * radio group, so a new tick clears the earlier one. Both lists are public so their checked items
 * can be read after OK or Cancel sets the DialogResult.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quabera
{
	public class OptionsForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        public System.Windows.Forms.CheckedListBox InterfacesCheckedListBox;
        private System.Windows.Forms.GroupBox groupBox_InitStrategy;
        private System.Windows.Forms.Panel panel2;
        public System.Windows.Forms.CheckedListBox cListBox_InitStrategy;
        private System.ComponentModel.IContainer components = null;

        public OptionsForm()
		{
			//
			// Windows Form Designer support
			//
			InitializeComponent();
        }
		/// <summary>
		/// ItemCheck fires before the state changes, so e.NewValue rather than the list's checked
		/// items tells what the first entry is becoming.
		/// </summary>
		private void InterfacesCheckedListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            if (e.Index == 0)
            {
                if (e.NewValue == CheckState.Checked)
                {
                    groupBox_InitStrategy.Enabled = true;
                }
                else
                {
                    groupBox_InitStrategy.Enabled = false;
                }
            }

        }
        private void cListBox_InitStrategy_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Since the new tick is not yet applied, CheckedItems still holds only the earlier
            // choice, and clearing it leaves at most one strategy checked.
            if (e.NewValue == CheckState.Checked && cListBox_InitStrategy.CheckedItems.Count > 0)
            {
                // The handler is detached so the programmatic untick does not raise this method
                // again.
                cListBox_InitStrategy.ItemCheck -= new ItemCheckEventHandler(cListBox_InitStrategy_ItemCheck);
                cListBox_InitStrategy.SetItemChecked(cListBox_InitStrategy.CheckedIndices[0], false);
                cListBox_InitStrategy.ItemCheck += new ItemCheckEventHandler(cListBox_InitStrategy_ItemCheck);
            }
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.InterfacesCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.groupBox_InitStrategy = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cListBox_InitStrategy = new System.Windows.Forms.CheckedListBox();
            this.panel1.SuspendLayout();
            this.groupBox_InitStrategy.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // InterfacesCheckedListBox
            // 
            this.InterfacesCheckedListBox.CheckOnClick = true;
            this.InterfacesCheckedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InterfacesCheckedListBox.FormattingEnabled = true;
            this.InterfacesCheckedListBox.Items.AddRange(new object[] {
            "Serial",
            "USB",
            "Bluetooth Out",
            "Bluetooth In",
            "Network"});
            this.InterfacesCheckedListBox.Location = new System.Drawing.Point(0, 0);
            this.InterfacesCheckedListBox.Name = "InterfacesCheckedListBox";
            this.InterfacesCheckedListBox.Size = new System.Drawing.Size(224, 88);
            this.InterfacesCheckedListBox.TabIndex = 0;
            this.InterfacesCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.InterfacesCheckedListBox_ItemCheck);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 156);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(224, 33);
            this.panel1.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(84, 6);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(3, 6);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // groupBox_InitStrategy
            // 
            this.groupBox_InitStrategy.BackColor = System.Drawing.Color.Gainsboro;
            this.groupBox_InitStrategy.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.groupBox_InitStrategy.Controls.Add(this.cListBox_InitStrategy);
            this.groupBox_InitStrategy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox_InitStrategy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox_InitStrategy.Location = new System.Drawing.Point(0, 0);
            this.groupBox_InitStrategy.Margin = new System.Windows.Forms.Padding(5);
            this.groupBox_InitStrategy.Name = "groupBox_InitStrategy";
            this.groupBox_InitStrategy.Size = new System.Drawing.Size(220, 64);
            this.groupBox_InitStrategy.TabIndex = 2;
            this.groupBox_InitStrategy.TabStop = false;
            this.groupBox_InitStrategy.Text = "Init Strategy for RS232";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Controls.Add(this.groupBox_InitStrategy);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 88);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(224, 68);
            this.panel2.TabIndex = 2;
            // 
            // cListBox_InitStrategy
            // 
            this.cListBox_InitStrategy.BackColor = System.Drawing.Color.Gainsboro;
            this.cListBox_InitStrategy.CheckOnClick = true;
            this.cListBox_InitStrategy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cListBox_InitStrategy.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.cListBox_InitStrategy.FormattingEnabled = true;
            this.cListBox_InitStrategy.Items.AddRange(new object[] {
            "Find Fastest",
            "Detect Current",
            "Assume Selected"});
            this.cListBox_InitStrategy.Location = new System.Drawing.Point(3, 16);
            this.cListBox_InitStrategy.Name = "cListBox_InitStrategy";
            this.cListBox_InitStrategy.Size = new System.Drawing.Size(214, 45);
            this.cListBox_InitStrategy.TabIndex = 2;
            this.cListBox_InitStrategy.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.cListBox_InitStrategy_ItemCheck);
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 189);
            this.Controls.Add(this.InterfacesCheckedListBox);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(240, 190);
            this.Name = "OptionsForm";
            this.Text = "Options";
            this.panel1.ResumeLayout(false);
            this.groupBox_InitStrategy.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
