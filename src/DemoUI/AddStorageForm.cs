/*
 * Lets the user pick a storage server, either from a list filled by network discovery or by typing
 * a name or IP. The scanner's arrival handler only queues hosts into m_filterIPList under a lock.
 * A background thread drains that queue one item at a time and posts each insertion to the UI
 * thread with BeginInvoke, skipping names already listed and keeping rows ordered by IP. On OK, a
 * server is resolved from the selection, a list match or a direct scan call, and checkLogin
 * decides whether the dialog closes; closing stops the thread before the scanner is closed.
 */
using System;


using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using LenaDiscovery;
using System.Net;
using System.Threading;
namespace DemoUI
{
	/// <summary>
	/// Summary description for AddStorageForm.
	/// </summary>
	public class AddStorageForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button cancelButton;
		private StorageServer selectedStorage;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ListView scanList;
		private System.Windows.Forms.ColumnHeader computerName;
		private string selectServerName;
		private string selectIPAddress;
		private System.Windows.Forms.ColumnHeader IPAdd;
		private System.Windows.Forms.TextBox storageServerText;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ImageList serverImageList;

		/// <summary>
		/// Queue of FilterIP items shared by the scanner's arrival handler, which adds, and the
		/// filter thread, which removes; both take a lock on the list itself.
		/// </summary>
		private ArrayList m_filterIPList;

		/// <summary>
		/// Stays unset while the dialog is open; AddStorageForm_Closed sets it to make the filter
		/// thread leave its loop.
		/// </summary>
		private ManualResetEvent m_filterEvent;
		private Thread m_filterThread;

		private LenaScan scanner;

		public AddStorageForm()
		{
			InitializeComponent();
			updateUIText();

			m_filterIPList = new ArrayList();
			m_filterEvent = new ManualResetEvent(false);
			m_filterEvent.Reset();
			// The thread starts before the window exists, but discovery only begins in
			// AddStorageForm_Load, so by the time items arrive the form has a handle for
			// BeginInvoke to post to.
			m_filterThread = new Thread(new ThreadStart(FilterIPThreadProc));
			m_filterThread.Start();

			scanner = new LenaScan();
			scanner.LenaBoxPacketArrival += new LenaScan.LenaBoxArrivalHandler(scanner_LenaBoxPacketArrival);
		}

		public delegate void Start();

		internal class FilterIP
		{
			private string ipAddress;
			private string svrName;

			public FilterIP()
			{
				ipAddress = null;
				svrName = null;
			}

			public string IPAddress
			{
				get
				{
					return ipAddress;
				}
				set
				{
					ipAddress = value;
				}
			}

			public string Name
			{
				get
				{
					return svrName;
				}
				set
				{
					svrName = value;
				}
			}
		}

		/// <summary>
		/// Keeps a section string and a counter starting at 1. Increment stops once the counter
		/// passes MAX_VALUE, so 254 becomes 255, isEnd turns true, and later calls leave it at 255.
		/// </summary>
		internal class IPSectionWrapper
		{
			private string section;
			private int current;

			public IPSectionWrapper(string section)
			{
				this.section = section;
				current = 1;
			}

			public string IPSection
			{
				get
				{
					return section;
				}
				set
				{
					section = value;
				}
			}

			public int CurrentIP
			{
				get
				{
					return current;
				}
				set
				{
					current = value;
				}
			}

			public void Increment()
			{
				if (current <= MAX_VALUE)
				{
					current++;
				}
			}

			public bool isEnd()
			{
				return current > MAX_VALUE;
			}

			private static int MAX_VALUE = 254;
		}

		/// <summary>
		/// Polls the stop event without blocking, sleeps 200 ms when the queue is empty, and
		/// otherwise takes exactly one item from the front per pass.
		/// </summary>
		private void FilterIPThreadProc()
		{
			while (m_filterEvent.WaitOne(0, true) == false)
			{
				FilterIP fip = null;
				// Flush all the arrived LenaBox
				if (m_filterIPList.Count == 0)
				{
					Thread.Sleep(200);
					continue;
				}

				lock(m_filterIPList) 
				{ 
					fip = (FilterIP)m_filterIPList[0]; 
					m_filterIPList.RemoveAt(0); 
				} 

				// The list is read and changed on the UI thread; this thread does not wait for it,
				// so the close handler below can wait for this thread.
				BeginInvoke(new MethodInvoker(delegate
				{
					lock (scanList)
					{
						// Duplicates are judged by host name only, so a known name arriving with a
						// different IP is dropped.
						if (!isExistingInList(fip.Name))
						{
							// Must run on the UI thread because it reads the current rows to
							// choose where the new row goes.
							int index = sortByIP(fip.IPAddress);

							ListViewItem it = new ListViewItem(new string[] { fip.Name, fip.IPAddress }, 0);
							StorageServer server = new StorageServer(fip.Name, fip.IPAddress);
							it.Tag = server;
							scanList.Items.Insert(index, it);
						}
					}
				}));
			}
		}

		/// <summary>
		/// The scanner is closed only after the filter thread has ended, polling every 500 ms.
		/// </summary>
		private void AddStorageForm_Closed(object sender, EventArgs e)
		{
			m_filterEvent.Set();
			while (m_filterThread.IsAlive)
			{
				Thread.Sleep(500);
			}

            if(scanner != null)
            {
			    scanner.Close();
            }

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

		protected override void WndProc(ref Message m)
		{
			if (this.Modal && (m.Msg == 17))
			{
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddStorageForm));
			this.OKButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.storageServerText = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.scanList = new System.Windows.Forms.ListView();
			this.computerName = new System.Windows.Forms.ColumnHeader();
			this.IPAdd = new System.Windows.Forms.ColumnHeader();
			this.serverImageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// OKButton
			// 
			this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OKButton.Location = new System.Drawing.Point(136, 288);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 3;
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(280, 288);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(24, 192);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(376, 23);
			this.label3.TabIndex = 6;
			// 
			// storageServerText
			// 
			this.storageServerText.Location = new System.Drawing.Point(16, 224);
			this.storageServerText.Name = "storageServerText";
			this.storageServerText.Size = new System.Drawing.Size(216, 20);
			this.storageServerText.TabIndex = 1;
			this.storageServerText.Text = "";
			this.storageServerText.Enter += new System.EventHandler(this.storageServerText_Enter);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(448, 48);
			this.label4.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(368, 23);
			this.label5.TabIndex = 9;
			// 
			// scanList
			// 
			this.scanList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.computerName,
																					   this.IPAdd});
			this.scanList.FullRowSelect = true;
			this.scanList.GridLines = true;
			this.scanList.Location = new System.Drawing.Point(16, 88);
			this.scanList.MultiSelect = false;
			this.scanList.Name = "scanList";
			this.scanList.Size = new System.Drawing.Size(448, 97);
			this.scanList.SmallImageList = this.serverImageList;
			this.scanList.TabIndex = 0;
			this.scanList.View = System.Windows.Forms.View.Details;
			this.scanList.SelectedIndexChanged += new System.EventHandler(this.scanList_SelectedIndexChanged);
			// 
			// computerName
			// 
			this.computerName.Width = 212;
			// 
			// IPAdd
			// 
			this.IPAdd.Width = 228;
			// 
			// serverImageList
			// 
			this.serverImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.serverImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("serverImageList.ImageStream")));
			this.serverImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// AddStorageForm
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(496, 327);
			this.ControlBox = false;
			this.Controls.Add(this.scanList);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.storageServerText);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.OKButton);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddStorageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.AddStorageForm_Load);
			this.Closed += new System.EventHandler(this.AddStorageForm_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		
		/// <summary>
		/// get or set the servername
		/// </summary>
		public StorageServer ServerInfo
		{
			get
			{
				return selectedStorage;
			}
			set
			{
				selectedStorage =  value;
			}
		}

		/// <summary>
		/// Leaves a default StorageServer rather than null or an earlier pick, so a caller reading
		/// ServerInfo after Cancel gets an empty server.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			selectedStorage = new StorageServer();
			Close();
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			Cursor = Cursors.WaitCursor;

			int iRet;
			// With no selection, the typed text is matched case-insensitively against each listed
			// server's name or IP before the scan API is asked.
			if (scanList.SelectedItems.Count == 0)
			{
				//Check to see if it is in the list
				bool bExists = false;
				foreach(ListViewItem item in scanList.Items)
				{
					StorageServer pickedServer = item.Tag as StorageServer;

					if((String.Compare(storageServerText.Text,pickedServer.ServerName,true)==0) || (String.Compare(storageServerText.Text,pickedServer.ServerIP,true)==0))
					{//Named server was found 
						bExists = true;
						selectedStorage = pickedServer;
						break;
					}
				}
			
				//If we need to get the info the hard way
				if(!bExists)
				{
					DsApiStructure.TDiscoveryServerInfo scanResult = new DsApiStructure.TDiscoveryServerInfo();

					// A nonzero result means the server could not be found; the message depends on
					// whether the text box was empty, and the dialog stays open.
					iRet = GlobalCaller.g_apiCaller.scanServerInfo(storageServerText.Text, ref scanResult);
					if (iRet != 0 )
					{
						if(storageServerText.Text.Length == 0)
						{
							MessageBox.Show(this,GlobalCaller.g_language.getValue("AddServerIP"), GlobalCaller.g_language.getValue("AddStorgeTitle"));
						}
						else
						{							
							MessageBox.Show(this,GlobalCaller.g_language.getValue("InvalidServer"), GlobalCaller.g_language.getValue("AddStorgeTitle"));
						}
						Cursor = Cursors.Default;
						return;
					}	

					selectedStorage = new StorageServer(scanResult.name);			
					// The scan result carries the IP in byte form, so it is converted to the
					// dotted string the rest of the form uses.
					selectedStorage.ServerIP = selectedStorage.convertIPByteToString(scanResult.ip);
				}
			}
			else
			{
				selectedStorage = scanList.SelectedItems[0].Tag as StorageServer;				
			}
			//进行链接
			iRet = selectedStorage.checkLogin();
			if (iRet == 0 )
			{
				Close();
			}
			else if (iRet == ErrorStatus.ERR_ISCMLIB_CONNECT_FAILED)
			{
				string szWarning = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ErrorStatus.ERR_ISCMLIB_CONNECT_FAILED);			
				MessageBox.Show(this,szWarning, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			else if(iRet == ErrorStatus.ERR_ISCMLIB_INVALID_PARAMETER)
			{

				string szError = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ErrorStatus.ERR_ISCMLIB_CONNECT_FAILED);			
				MessageBox.Show(this,szError, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			else 
			{
                string szError =  GlobalCaller.g_apiCaller.formatIMAErrorMessage(iRet);			
                MessageBox.Show(this,szError, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

			Cursor = Cursors.Default;
		}

		/// <summary>
		/// If opening or discovery throws, the warning is shown and the dialog remains usable for
		/// manual entry.
		/// </summary>
		private void AddStorageForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				scanner.Open();				
                scanner.DiscoverLenaBox();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		
		/// <summary>
		/// Does not touch any control; it only queues the host, and the filter thread later adds it
		/// to the list on the UI thread.
		/// </summary>
		void scanner_LenaBoxPacketArrival(object sender, LenaDiscoverPacket args)
		{
			lock (m_filterIPList)
			{
				FilterIP fip = new FilterIP();
				fip.IPAddress = args.IPAddress;
				fip.Name = args.HostName;
				m_filterIPList.Add(fip);
			}
		}
		/// <summary>
		/// On failure the message is shown and myHost keeps whatever value the caller passed in.
		/// </summary>
		private void getLocalIP(ref IPHostEntry myHost)
		{
			try
			{	
				string myName = Dns.GetHostName();
				myHost = Dns.GetHostByName(myName);
			}
			catch(Exception e)
			{
				MessageBox.Show(this, e.Message, GlobalCaller.g_language.getValue("Warning"), 
								MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Exact, case-sensitive comparison against the first column, the host name.
		/// </summary>
		private bool isExistingInList(string serverName)
		{
			foreach(ListViewItem item in scanList.Items)
			{
				if(item.SubItems[0].Text == serverName)
				{	

					return true;
				}
			}
			return false;
		}
		
		private void updateUIText()
		{
            computerName.Text = GlobalCaller.g_language.getValue("ProtectDlgListColumn1");
            IPAdd.Text = GlobalCaller.g_language.getValue("ProtectDlgListColumn2");
			Text = GlobalCaller.g_language.getValue("AddStorgeTitle");		
			label3.Text = GlobalCaller.g_language.getValue("AddStorgeServerLabel3");
			label4.Text = GlobalCaller.g_language.getValue("AddStorgeServerLabel4");
			label5.Text = GlobalCaller.g_language.getValue("AddStorgeServerLabel5");
			OKButton.Text = GlobalCaller.g_language.getValue("OKButton");
			cancelButton.Text = GlobalCaller.g_language.getValue("CancelButton");
		}

		private int sortByIP(string insertIP)
		{
			int itemCount = scanList.Items.Count;
			int index = 0;
			if ( itemCount > 0 )
			{
				for (int i = 0; i < itemCount; i++)
				{
					string tmpIp = scanList.Items[i].SubItems[1].Text;
					int tmpRet = compareIPAddress(insertIP,tmpIp);
					if(tmpRet == 1)
					{
						index = i + 1;
					}
					else
					{
						index = i;
						break;
					}
				}

			}
			return index;
		}

		private int compareIPAddress(string src ,string des)
		{
			string[] str1 = src.Split(new char[]{'.'},100);
			string[] str2 = des.Split(new char[]{'.'},100);
			for(int i = 0;i<4;i++)
			{
				if( System.Convert.ToInt32(str1[i])  >  System.Convert.ToInt32(str2[i]) )
				{
					return 1;
				}
				else if ( System.Convert.ToInt32(str1[i])  <  System.Convert.ToInt32(str2[i]) )
				{
					return 0;
				}
				
			}
			return 0;
		}

		/// <summary>
		/// Clearing the selection makes OKButton_Click take the typed-text path instead of the
		/// selected row.
		/// </summary>
		private void storageServerText_Enter(object sender, System.EventArgs e)
		{
			if ( scanList.SelectedItems.Count != 0 )
				scanList.SelectedItems[0].Selected = false;
		}

		/// <summary>
		/// Copies the selected host name into the text box so the typed field mirrors the choice.
		/// </summary>
		private void scanList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ( scanList.SelectedItems.Count > 0 )
			{
				selectServerName = scanList.SelectedItems[0].SubItems[0].Text;
				selectIPAddress = scanList.SelectedItems[0].SubItems[1].Text;
				storageServerText.Text = selectServerName;
			}
		}

	}
}
