/*
 * Offline license activation dialog. It shows localized texts, and its buttons export the
 * installed keycode to a file, import an activation file, open the License dialog, or close. An
 * import runs importSignatureEx, then removeOldKeycode, then checkLicenseExpired, and reports
 * success and closes only when the check passes. All license calls go through
 * GlobalCaller.g_apiCaller and all texts through GlobalCaller.g_language, so both must be ready
 * before the form is constructed. ClickCancel lets the caller tell a cancel close from a
 * successful one.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;


namespace DemoUI
{
	/// <summary>
	/// Summary description for OfflineActivation.
	/// </summary>
	public class OfflineActivation : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button exportButton;
		private System.Windows.Forms.Button ImportButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.Button addLicenseButton;

		/// <summary>
		/// Set only by cancelButton_Click. It stays false when the form closes after a successful
		/// import or registration.
		/// </summary>
		private bool isCancelClick = false;

		public OfflineActivation()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent because it writes into the controls created there.
			updateUIText();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		[ SecurityPermission( SecurityAction.Demand, UnmanagedCode = true ) ]
		protected override void WndProc(ref Message m)
		{
			// listen for operating system messages
			if      (this.Modal && m.Msg == 0x0011 /*WM_QUERYENDSESSION*/)
			{
				// While the form is shown modally, the query-end-session message is answered with
				// 1, which agrees to let the session end. The message still goes on to the base
				// handler afterwards.
				m.Result = new IntPtr(1);
			}
			base.WndProc(ref m);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DemoUI.OfflineActivation));
			this.label1 = new System.Windows.Forms.Label();
			this.exportButton = new System.Windows.Forms.Button();
			this.ImportButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.addLicenseButton = new System.Windows.Forms.Button();

			this.SuspendLayout();

			// label1
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(24, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(544, 104);
			this.label1.TabIndex = 0;
			// exportButton
			this.exportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.exportButton.Location = new System.Drawing.Point(16, 136);
			this.exportButton.Name = "exportButton";
			this.exportButton.Size = new System.Drawing.Size(152, 23);
			this.exportButton.TabIndex = 1;
			this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
			// ImportButton
			this.ImportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ImportButton.Location = new System.Drawing.Point(176, 136);
			this.ImportButton.Name = "ImportButton";
			this.ImportButton.Size = new System.Drawing.Size(168, 23);
			this.ImportButton.TabIndex = 2;
			this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
			// cancelButton
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(496, 136);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);

			this.addLicenseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.addLicenseButton.Location = new System.Drawing.Point(352, 136);
			this.addLicenseButton.Name = "addLicenseButton";
			this.addLicenseButton.Size = new System.Drawing.Size(136, 23);
			this.addLicenseButton.TabIndex = 4;
			this.addLicenseButton.Click += new System.EventHandler(this.addLicenseButton_Click);
			// OfflineActivation
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(594, 183);
			this.ControlBox = false;
			this.Controls.Add(this.addLicenseButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.ImportButton);
			this.Controls.Add(this.exportButton);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OfflineActivation";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Read by the caller after the dialog closes. It is true only when the Exit/cancel button
		/// closed the form.
		/// </summary>
		public bool ClickCancel
		{
			get { return isCancelClick; }
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			isCancelClick = true;
			this.Close();
		}

		private void updateUIText()
		{
			this.Text = GlobalCaller.g_language.getValue("OfflineActivityTitle");
			label1.Text = GlobalCaller.g_language.getValue("OfflineActivityLabel1");
			exportButton.Text = GlobalCaller.g_language.getValue("ExportButtonText");
			ImportButton.Text = GlobalCaller.g_language.getValue("ImportButtonText");
			addLicenseButton.Text = GlobalCaller.g_language.getValue("AddLicenseButtonText");
			cancelButton.Text = GlobalCaller.g_language.getValue("ExitButtonText");
		}

		private unsafe void exportButton_Click(object sender, System.EventArgs e)
		{
			// Get keycode for activation.
			DsApiStructure.TLicenseEx_ProductKeycode licenseKeycode = new DsApiStructure.TLicenseEx_ProductKeycode();
			// Fills licenseKeycode with unmanaged data owned by the API. Any nonzero return code
			// is treated as failure and shown as a formatted warning.
			int retCode = GlobalCaller.g_apiCaller.getLicenseEx(ref licenseKeycode);
			if(retCode != 0)
			{
				string errMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(retCode);
				MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// keycodes points to an array of pointers to UTF-16 strings, and only the first entry
			// is exported. Pointers are read at the process's pointer size.
			string keyCode = Marshal.PtrToStringUni(*((IntPtr *)licenseKeycode.keycodes));

			// Suggested file name and filter for the save dialog. If the user cancels, nothing is
			// exported, but the structure is still freed below.
			saveFileDialog.FileName = "License.dat";
			saveFileDialog.Filter = "License Files (*.dat)|*.dat|All (*.*)|*.*";
			if(DialogResult.OK == saveFileDialog.ShowDialog())
			{
				// Export activation file
				string filePath = saveFileDialog.FileName;
				retCode = GlobalCaller.g_apiCaller.exportRegistrat(keyCode, filePath);
				if(retCode != 0)
				{
					string errMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(retCode);
					MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}

			// Releases what getLicenseEx allocated. This is safe here because keyCode was already
			// copied into a managed string.
			GlobalCaller.g_apiCaller.freeLicenseStructure(licenseKeycode);
		}

		private void ImportButton_Click(object sender, System.EventArgs e)
		{
			openFileDialog.Filter = "All Files All (*.*)|*.*";
			if(DialogResult.OK == openFileDialog.ShowDialog())
			{
				// Import activation file
				string keyCodeFilePath = openFileDialog.FileName;
				string activeKeycode = "";
				// On success, activeKeycode receives the keycode carried by the imported file.
				int retCode = GlobalCaller.g_apiCaller.importSignatureEx(keyCodeFilePath, ref activeKeycode);
				if(retCode != 0)
				{
					string errMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(retCode);
					MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				
				// Every installed keycode except the imported one is removed, so only the newly
				// activated key remains.
				removeOldKeycode(activeKeycode);

				// On false, checkLicenseExpired has already shown its own warning, and the form
				// stays open for another attempt.
				if(this.checkLicenseExpired())
				{
					MessageBox.Show(this, GlobalCaller.g_language.getValue("ImportActivationSuccessfully"), GlobalCaller.g_language.getValue("ImportActivationTitle"),MessageBoxButtons.OK);
					this.Close();
				}
			}
		}

		private unsafe void removeOldKeycode(string activeKeycode)
		{
			DsApiStructure.TLicenseEx_ProductKeycode licenseKeycode = new DsApiStructure.TLicenseEx_ProductKeycode();
			// The return code is not checked here, so a failure leaves whatever count and keycodes
			// the struct holds.
			GlobalCaller.g_apiCaller.getLicenseEx(ref licenseKeycode);
			// There are count entries, each a pointer to a UTF-16 string, stored IntPtr.Size bytes apart.
			string[] oldKeyCodeList = new string[licenseKeycode.count];
			// keyCodePtr walks the pointer array, and keyAddress holds the string pointer of the
			// current entry.
			long keyCodePtr = (long)licenseKeycode.keycodes;
			IntPtr keyAddress = *((IntPtr *)keyCodePtr);

			for(int i = 0; i < licenseKeycode.count; ++i)
			{
				oldKeyCodeList[i] = Marshal.PtrToStringUni(keyAddress);
				// C# compares the strings by value, so only entries whose text differs from the
				// imported keycode are removed.
				if(activeKeycode != oldKeyCodeList[i])
				{
					GlobalCaller.g_apiCaller.removeLicense(oldKeyCodeList[i]);
				}
				keyAddress += IntPtr.Size;
				keyCodePtr += IntPtr.Size;
				// Loads the pointer for the next entry. In a 64-bit process, entry i sits at
				// keycodes + 8*i, so i = 2 is read 16 bytes past the start.
				keyAddress = Marshal.ReadIntPtr(new IntPtr(keyCodePtr));
			}
			GlobalCaller.g_apiCaller.freeLicenseStructure(licenseKeycode);
		}

		/// <summary>
		/// To add license for gpd registration
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void addLicenseButton_Click(object sender, System.EventArgs e)
		{
			License licenseDlg = new License();
			licenseDlg.ShowDialog();
			// A successful registration in the License dialog also closes this dialog, and
			// ClickCancel stays false.
			if(licenseDlg.IsRegistrator)
			{
				licenseDlg.Dispose();
				this.Close();
			}
			else
			{  
				licenseDlg.Dispose();  
			}
		}


		///<summary>
		///check the license is expired or not
		///</summary>
		///<returns>
		///expired is false
		///not expired is true
		///</returns>
		private bool checkLicenseExpired()
		{

			DsApiStructure.TLicenseEx_IsLicenseRes result = new DsApiStructure.TLicenseEx_IsLicenseRes();
			DsApiStructure.TLicenseEx_Qualifier qualifier = DsApiStructure.TLicenseEx_Qualifier.License_Desktop;
			// Asks about the desktop qualifier. Only result.result is inspected, not the call's
			// own return value.
			GlobalCaller.g_apiCaller.checkLicense(qualifier, ref result);
			UInt32 retCode = result.result;

			string msg;
			bool checkstatus = false;
			// The result is reduced modulo 429490 before matching, so for example 1 and 429491
			// both fall into case 1 and return true.
			switch(retCode % 429490)
			{
				case 0:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("InvalidKeyCode"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 1:
					// Only cases 1, 5 and 21 yield true, and they show no message. Every other
					// value yields false.
					checkstatus = true;
					break;
				case 3:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("UnactiveNotExpired"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 4:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("UnactiveExpired"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 5:
					checkstatus = true;
					break;
				case 6:
					checkstatus = false;
					msg = GlobalCaller.g_language.getValue("TrialLicenseExpire");
					msg = String.Format(msg, GlobalCaller.g_config.ProductName);
					MessageBox.Show(this, msg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 8:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("UnactiveNotExpired"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 9:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("UnactiveExpired"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 21:
					checkstatus = true;
					break;
				case 23:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("UnactiveNotExpired"), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				case 24:
					checkstatus = false;
					MessageBox.Show(this, GlobalCaller.g_language.getValue("UnactiveExpired"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				// These three codes share one message, which is formatted with the configured
				// product name.
				case 10:
				case 11:
				case 25:
					checkstatus = false;

					msg = GlobalCaller.g_language.getValue("LicenseNoNic");
					msg = String.Format(msg, GlobalCaller.g_config.ProductName);
					MessageBox.Show(this, msg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				// Unlisted values fail silently with no message, so the import handler neither
				// confirms nor closes.
				default:
					checkstatus = false;
					break;
			}
			return checkstatus;
		}
	}
}
