/*
 * A modal dialog that sets a recovery-disc password on one backup server, identified by the name
 * passed to the constructor. The user types the password twice, and OK is enabled only while both
 * entries have valid, equal lengths. On OK, the dialog fetches the server list through the global
 * API caller and decodes the raw entries into server records. It then finds the record whose
 * trueName matches and reads that server's flag to decide which name to pass to setRecoveryPwd.
 * The caller reads IsSuccessfully after the dialog closes.
 */
using System;
using System.ComponentModel; 
using System.Drawing;
using System.Runtime.InteropServices;	
using System.Windows.Forms;
using DemoUI;

namespace DemoUI
{
	/// <summary>
	/// Modal dialog that sets the recovery-disc password for one backup server, chosen by its true
	/// name.
	/// </summary>
	public class RecoveryCDPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label backupLocationName;
		private System.Windows.Forms.TextBox pwdText;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Set once by the constructor. It is compared with each listed server's trueName and
		/// passed to getServerFlag.
		/// </summary>
		private System.String serverName;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TextBox rePwdText;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Only OKButton_Click sets this to true, after setRecoveryPwd returns NSE_OK.
		/// </summary>
		private bool isSetSuccessfully;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RecoveryCDPassword(System.String mirrorServerName)
		{
			// This must run first, because updateUIText and the label assignments below write to
			// controls that InitializeComponent creates, and those fields are null until then.
			InitializeComponent();
			
			updateUIText();
			// Stays false until the server accepts the password.
			isSetSuccessfully = false;
			this.serverName = mirrorServerName;
			this.backupLocationName.Text = this.serverName;
			// Shows the local machine's host name, not the server's.
			this.userNameLabel.Text = System.Net.Dns.GetHostName();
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
		
		 protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Listen for operating system messages.
			if (base.Modal)
			{
				switch (m.Msg)
				{
					// Sets the end-session reply to 1 only while the dialog is modal. The base
					// handler still runs afterwards.
					case 0x0011: // WM_QUERYENDSESSION
						m.Result = new System.IntPtr(1);
						break;
				}

			}

			// Pass the message to the default message handler.
			base.WndProc(ref m);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RecoveryCDPassword));
			this.label1 = new System.Windows.Forms.Label();
			this.backupLocationName = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.OKButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.pwdText = new System.Windows.Forms.TextBox();
			this.rePwdText = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(40, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 0;
			// 
			// backupLocationName
			// 
			this.backupLocationName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.backupLocationName.Location = new System.Drawing.Point(224, 16);
			this.backupLocationName.Name = "backupLocationName";
			this.backupLocationName.Size = new System.Drawing.Size(224, 23);
			this.backupLocationName.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(40, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(160, 23);
			this.label3.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Location = new System.Drawing.Point(40, 112);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(160, 23);
			this.label4.TabIndex = 3;
			// 
			// OKButton
			// 
			this.OKButton.Enabled = false;
			this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OKButton.Location = new System.Drawing.Point(128, 248);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 3;
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(272, 248);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// pwdText
			// 
			this.pwdText.Location = new System.Drawing.Point(224, 80);
			this.pwdText.MaxLength = 16;
			this.pwdText.Name = "pwdText";
			this.pwdText.PasswordChar = '*';
			this.pwdText.Size = new System.Drawing.Size(224, 20);
			this.pwdText.TabIndex = 1;
			this.pwdText.Text = "";
			this.pwdText.TextChanged += new System.EventHandler(this.pwdText_TextChanged);
			// 
			// rePwdText
			// 
			this.rePwdText.Location = new System.Drawing.Point(224, 112);
			this.rePwdText.MaxLength = 16;
			this.rePwdText.Name = "rePwdText";
			this.rePwdText.PasswordChar = '*';
			this.rePwdText.Size = new System.Drawing.Size(224, 20);
			this.rePwdText.TabIndex = 2;
			this.rePwdText.Text = "";
			this.rePwdText.TextChanged += new System.EventHandler(this.rePwdText_TextChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(32, 152);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 9;
			this.pictureBox1.TabStop = false;
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(40, 48);
			this.label2.Name = "label2";
			this.label2.TabIndex = 10;
			// 
			// userNameLabel
			// 
			this.userNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.userNameLabel.Location = new System.Drawing.Point(224, 48);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(224, 23);
			this.userNameLabel.TabIndex = 11;
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(104, 152);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(352, 88);
			this.label5.TabIndex = 12;
			// 
			// RecoveryCDPassword
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 280);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.userNameLabel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.rePwdText);
			this.Controls.Add(this.pwdText);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.backupLocationName);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RecoveryCDPassword";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Read this after the dialog closes. It is false if the dialog was cancelled, closed from
		/// the title bar or closed with no matching server.
		/// </summary>
		public bool IsSuccessfully
		{
			get
			{
				return isSetSuccessfully;
			}
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			if(checkRecoveryPassword())
			{
					DsApiStructure.TServerListRegistry struServerList = new DsApiStructure.TServerListRegistry();
					// getServerlist fills the struct by ref. A nonzero code is shown as text, and
					// the dialog stays open with the typed passwords kept.
					int errorCode = GlobalCaller.g_apiCaller.getServerlist(ref struServerList);
					if(errorCode != 0)
					{
						string errMsg = "";
						GlobalCaller.g_apiCaller.formatErrMsg(errorCode, ref errMsg);
						MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
					// Close does not return, so execution continues. A count of 0 yields an empty
					// array and the dialog closes again at the end.
					if(struServerList.count == 0)
					{
						MessageBox.Show(this, GlobalCaller.g_language.getValue("NotFoundServer"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						this.Close();
					}
					// Decodes exactly count records from the raw entry bytes.
					DsApiStructure.ISServerInfo[] serverList = ByteToStructure(struServerList);
					foreach(DsApiStructure.ISServerInfo server in serverList)
					{
						// String == is ordinal and case-sensitive, so a name that differs only in
						// case finds no match.
						if(this.serverName == server.trueName)
						{
							int IPFlag = 0;
							int ret = 0;
							// If the server flag cannot be read, the reason is shown and the dialog
							// stays open.
							if(!getIPModeFlag(ref IPFlag))
							{
								return;
							}
							// Flag 1 addresses the server by name, and flag 0 by its true name.
							if(IPFlag == (int)ServerFlag.SERVER_FLAG_ENABLE_ISCSI)
							{
								ret = GlobalCaller.g_apiCaller.setRecoveryPwd(server.name, this.pwdText.Text);
							}
							else if(IPFlag == 0)
							{
								ret = GlobalCaller.g_apiCaller.setRecoveryPwd(server.trueName, this.pwdText.Text);
							}
							
							if( ret == NSException.NSE_OK )
							{
								isSetSuccessfully = true;
								this.Close();
							}
							else
							{
								string message = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
								MessageBox.Show(this, message, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

						}

					}
				
					// Reached when no listed server matches serverName. The dialog then closes
					// with IsSuccessfully false.
					this.Close();
			}
		}

		/// <summary>
		/// Every caption comes from the global language table by key. This runs only from the
		/// constructor, so captions are not refreshed while the dialog is open.
		/// </summary>
		private void updateUIText()
		{
			this.Text = GlobalCaller.g_language.getValue("RecCDTitle");
			this.OKButton.Text = GlobalCaller.g_language.getValue("OKButton");
			this.cancelButton.Text = GlobalCaller.g_language.getValue("CancelButton");
			this.label3.Text = GlobalCaller.g_language.getValue("RecCDLabel3");
			this.label1.Text = GlobalCaller.g_language.getValue("ServerLocation");
			this.label4.Text = GlobalCaller.g_language.getValue("RecCDLabel4");
			this.label5.Text = GlobalCaller.g_language.getValue("RecCDLabel5");
			this.label2.Text = GlobalCaller.g_language.getValue("UserNameLabel");
		}

		/// <summary>
		/// Resetting the flag here keeps IsSuccessfully false for a cancelled dialog.
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			isSetSuccessfully = false;
			this.Close();
		}
		
		/// <summary>
		/// Returns true only when getServerFlag reports NSE_OK. Otherwise it shows the formatted
		/// error and returns false, so OKButton_Click stops without closing.
		/// </summary>
		private bool getIPModeFlag(ref int flag)
		{
			int ret;
			ret = GlobalCaller.g_apiCaller.getServerFlag(this.serverName, ref flag);
			if(ret != NSException.NSE_OK)
			{
				string message = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
				MessageBox.Show(this, message, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Turns the flat serverEntries byte array into count records. For example, with a record
		/// size of S bytes, record i is read at offset i*S, so a count of 3 reads the first 3*S
		/// bytes.
		/// </summary>
		private DsApiStructure.ISServerInfo[] ByteToStructure(DsApiStructure.TServerListRegistry serverList)
		{
			//获得serverEntries 元素的个数。
			int serverCount = serverList.count;
			DemoUI.DsApiStructure.ISServerInfo[] tempServerList = new DemoUI.DsApiStructure.ISServerInfo[serverCount];
			// Copies the byte buffer to unmanaged memory so it can be read as consecutive
			// ISServerInfo records. count records must fit within serverEntries.
			IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(serverList.serverEntries.Length);
			// block keeps the start address because ptr moves through the loop, and FreeHGlobal
			// needs the address that AllocHGlobal returned.
			IntPtr block = ptr;
			System.Runtime.InteropServices.Marshal.Copy(serverList.serverEntries, 0, ptr, serverList.serverEntries.Length);
			for(int i=0;i<serverCount;i++)
			{
				tempServerList[i] = (DemoUI.DsApiStructure.ISServerInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr,typeof(DemoUI.DsApiStructure.ISServerInfo));
				// Steps by the marshalled size of the record type, which is the same on every
				// pass, so the records are read back to back with no gaps.
				ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(tempServerList[i]));
			}
			// The records were copied into managed structs by PtrToStructure, so the buffer can be
			// freed before they are returned.
			Marshal.FreeHGlobal(block);
			return tempServerList;
		}

		private void pwdText_TextChanged(object sender, EventArgs e)
		{
			// OK is enabled only when both fields hold 12 to 16 characters of equal length.
			// MaxLength 16 already caps typed input, and checkRecoveryPassword compares the
			// contents on click. rePwdText_TextChanged applies the same rule, so the two handlers
			// must stay in step.
			if(this.pwdText.Text.Length > 11 && 
				this.pwdText.Text.Length < 17 &&
				this.rePwdText.Text.Length > 11 && 
				this.rePwdText.Text.Length < 17 &&
				this.pwdText.Text.Length == this.rePwdText.Text.Length)
			{
				this.OKButton.Enabled = true;  
			}
			else
			{
				this.OKButton.Enabled = false;
			}   
		}

		private bool checkRecoveryPassword()
		{
			// Lengths already match whenever OK is enabled, so this catches entries of equal
			// length with different characters, compared ordinally.
			if(this.pwdText.Text != this.rePwdText.Text)
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("SamePassword"), GlobalCaller.g_language.getValue("RecoveryCD"), MessageBoxButtons.OK);
				// Clearing both fields fires TextChanged, which disables OK again.
				this.pwdText.Text = "";
				this.rePwdText.Text = "";
				return false;
			}
			return true;
		}

		private void rePwdText_TextChanged(object sender, EventArgs e)
		{
			// The same rule as in pwdText_TextChanged. For example, lengths 12 and 12 enable OK,
			// while 12 and 13, or 11 and 11, disable it.
			if(this.pwdText.Text.Length > 11 && 
				this.pwdText.Text.Length < 17 &&
				this.rePwdText.Text.Length > 11 && 
				this.rePwdText.Text.Length < 17 &&
				this.pwdText.Text.Length == this.rePwdText.Text.Length)
			{
				this.OKButton.Enabled = true;  
			}			
			else
			{
				this.OKButton.Enabled = false;
			}  

		}
	}
}
