/*
 * Modal dialog that sends the typed key code to the licence API. On success it records the fact
 * and closes; on failure it shows the formatted error and stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DemoUI
{
	/// <summary>
	/// Registers a licence key code through the licence library. IsRegistrator tells whether the
	/// registration succeeded.
	/// </summary>
	public class License : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox keyCodeText;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button cancelButton;
		private bool isRegistrator = false;

		public License()
		{
			InitializeComponent();
			// Runs after InitializeComponent because it writes to the buttons that method creates.
			updateUIText();
		}

		private void InitializeComponent()
		{
			this.keyCodeText = new System.Windows.Forms.TextBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// keyCodeText
			// 
			this.keyCodeText.Location = new System.Drawing.Point(16, 16);
			this.keyCodeText.Name = "keyCodeText";
			this.keyCodeText.Size = new System.Drawing.Size(320, 20);
			this.keyCodeText.TabIndex = 0;
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(176, 52);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 1;
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(261, 52);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			// 
			// License
			// 
			this.AcceptButton = this.OKButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 88);
			this.Controls.Add(this.keyCodeText);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "License";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void updateUIText()
		{
			this.Text = GlobalCaller.g_language.getValue("AddLicenseButtonText");
			OKButton.Text = GlobalCaller.g_language.getValue("OKButton");
			cancelButton.Text = GlobalCaller.g_language.getValue("CancelButton");
		}

		public bool IsRegistrator
		{
			get
			{
				return isRegistrator;
			}
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			int retCode = GlobalCaller.g_apiCaller.registerKeycode(keyCodeText.Text);
			// A non-zero code leaves IsRegistrator false and the dialog open for another try.
			if (retCode != 0)
			{
				MessageBox.Show(this, GlobalCaller.g_apiCaller.formatIMAErrorMessage(retCode), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			isRegistrator = true;
			Close();
		}
	}
}
