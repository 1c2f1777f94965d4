/*
 * Lets the user choose where a primary disk is restored after a snapshot is rolled back, and then
 * starts that restore. The caller sets DiskKey and RollbackSnapshot before showing the form. On
 * Load, getRestoreDiskList fetches the eligible disks, isOriginalPrimary separates the original
 * disk and fills restoreListDisks, and updateListView shows the remaining disks.
 * restoreButton_Click asks for confirmation, rolls back the snapshot, waits in
 * checkRestoreFinished, calls restorePrimary, then shows RestoreStatus modally. policyName follows
 * whichever disk is chosen and is passed to that status form.
 */
#region Using #####
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using DemoUI;
#endregion


namespace DemoUI
{
	//Recovery data panel
	public class RestoreForm : System.Windows.Forms.Form 
	{
		#region Variables #####
		private System.Windows.Forms.RadioButton restoreOriginalRadio;
		private System.Windows.Forms.RadioButton restoreAnotherRadio;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView restoreDiskListView;
		private System.Windows.Forms.Button restoreButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Key of the disk being restored; it filters the eligible-disk query, identifies the
		/// original disk, and is passed to the rollback status and restorePrimary calls.
		/// </summary>
		private DemoUI.DsApiStructure.DSKEY_DISK primaryDiskKey;
		private DemoUI.DsApiStructure.DS_DISK[] restoreListDisks;
		/// <summary>
		/// Last disk picked in the list view; it is read only when restoreAnotherRadio is checked.
		/// </summary>
		private DemoUI.DsApiStructure.DS_DISK selectedDisk;
		/// <summary>
		/// Only its snapshotKey is used, and it is passed to rollbackToSnapshot.
		/// </summary>
		private DemoUI.DsApiStructure.DS_SNAPSHOT rollbackSnapshot;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Holds the list entry that matches primaryDiskKey; it stays a default struct when no
		/// entry matches.
		/// </summary>
		private DsApiStructure.DS_DISK originalPrimaryDisk;
		/// <summary>
		/// Name of the chosen target disk, handed to RestoreStatus as PolicyName.
		/// </summary>
		private string policyName;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
		#region Constructor #####
		/// <summary>
		/// updateUItext must follow InitializeComponent, because it writes text into controls
		/// created there.
		/// </summary>
		public RestoreForm()
		{
			InitializeComponent();
			updateUItext();
			this.selectedDisk = new DemoUI.DsApiStructure.DS_DISK();
			this.originalPrimaryDisk = new DsApiStructure.DS_DISK();
		}
		#endregion
		#region Properties #####
		/// <summary>
		/// Write-only; it must be set before the form loads, because RestoreForm_Load queries and
		/// matches disks with it.
		/// </summary>
		public DemoUI.DsApiStructure.DSKEY_DISK DiskKey
		{
			set
			{
				this.primaryDiskKey = value;
			}
		}
		public DemoUI.DsApiStructure.DS_SNAPSHOT RollbackSnapshot
		{
			set
			{
				this.rollbackSnapshot = value;
			}
		}

		#endregion
		#region Release resource #####
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// While the form is shown modally, message 0x11 is answered with a result of 1 before the
		/// base handler runs.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (base.Modal && m.Msg == 0x11)
			{
				m.Result = new System.IntPtr(1);
			}
			base.WndProc(ref m);
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DemoUI.RestoreForm));
			this.restoreOriginalRadio = new System.Windows.Forms.RadioButton();
			this.restoreAnotherRadio = new System.Windows.Forms.RadioButton();
			this.restoreButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.restoreDiskListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// restoreOriginalRadio
			// 
			this.restoreOriginalRadio.Checked = true;
			this.restoreOriginalRadio.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.restoreOriginalRadio.Location = new System.Drawing.Point(32, 56);
			this.restoreOriginalRadio.Name = "restoreOriginalRadio";
			this.restoreOriginalRadio.Size = new System.Drawing.Size(456, 24);
			this.restoreOriginalRadio.TabIndex = 1;
			this.restoreOriginalRadio.TabStop = true;
			this.restoreOriginalRadio.Click += new System.EventHandler(this.restoreOriginalRadio_Click);
			// 
			// restoreAnotherRadio
			// 
			this.restoreAnotherRadio.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.restoreAnotherRadio.Location = new System.Drawing.Point(32, 96);
			this.restoreAnotherRadio.Name = "restoreAnotherRadio";
			this.restoreAnotherRadio.Size = new System.Drawing.Size(448, 24);
			this.restoreAnotherRadio.TabIndex = 2;
			this.restoreAnotherRadio.Click += new System.EventHandler(this.restoreAnotherRadio_Click);
			// 
			// restoreButton
			// 
			this.restoreButton.Location = new System.Drawing.Point(280, 304);
			this.restoreButton.Name = "restoreButton";
			this.restoreButton.TabIndex = 3;
			this.restoreButton.Click += new System.EventHandler(this.restoreButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(416, 304);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// restoreDiskListView
			// 
			this.restoreDiskListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								   this.columnHeader1,
																								   this.columnHeader2});
			this.restoreDiskListView.FullRowSelect = true;
			this.restoreDiskListView.Location = new System.Drawing.Point(32, 144);
			this.restoreDiskListView.MultiSelect = false;
			this.restoreDiskListView.Name = "restoreDiskListView";
			this.restoreDiskListView.Size = new System.Drawing.Size(456, 136);
			this.restoreDiskListView.TabIndex = 5;
			this.restoreDiskListView.View = System.Windows.Forms.View.Details;
			this.restoreDiskListView.SelectedIndexChanged += new System.EventHandler(this.restoreDiskListView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 204;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Width = 246;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(32, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(456, 24);
			this.label1.TabIndex = 0;
			// 
			// RestoreForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(522, 336);
			this.Controls.Add(this.restoreDiskListView);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.restoreButton);
			this.Controls.Add(this.restoreAnotherRadio);
			this.Controls.Add(this.restoreOriginalRadio);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.RestoreForm_Load);
			this.ResumeLayout(false);

		}
		#endregion
		#region Events #####
		private void RestoreForm_Load(object sender, System.EventArgs e)
		{
			//refresh restore source list
			DsApiStructure.DS_DISK[] partnerDisk = getRestoreDiskList();
			//check
			bool isPrimaryFound = isOriginalPrimary(primaryDiskKey, partnerDisk);
			// When the original disk is eligible it becomes the default target, and the list stays
			// disabled until the other radio is clicked.
			if(isPrimaryFound)
			{
				restoreOriginalRadio.Enabled = true;
				restoreDiskListView.Enabled = false;
				restoreOriginalRadio.Checked = true;
				policyName = originalPrimaryDisk.diskName;
			}
			else
			{
				// Without the original disk only the other-disk path remains, and the list keeps
				// its enabled designer default.
				restoreOriginalRadio.Enabled = false;
				restoreAnotherRadio.Checked = true;
			}
			// This must run after isOriginalPrimary, which fills restoreListDisks. Rows keep that
			// array's order, so a row index is also an index into it.
			updateListView(restoreListDisks);
			// If both radios end up disabled, restoreAnotherRadio is still checked, so Restore
			// only shows the select-one prompt.
			if(this.restoreDiskListView.Items.Count == 0)
			{
				this.restoreAnotherRadio.Enabled = false;
			}
		}
		///<summary>
		/// Check if original primary disk is a current storage device or not
		///</summary>
		private bool isOriginalPrimary(DsApiStructure.DSKEY_DISK diskKey, DsApiStructure.DS_DISK[] allRestoreDisk)
		{
			// This also rebuilds restoreListDisks from every entry that is neither the original
			// disk nor an IPStor disk. A match needs both diskID and nPartitionNo to be equal, and
			// the matching entry is kept in originalPrimaryDisk.
			bool isFound = false;
			// An ArrayList gathers the kept entries because their count is known only after the
			// loop; they are copied into a typed array below.
			ArrayList disk = new ArrayList();
			foreach(DsApiStructure.DS_DISK item in allRestoreDisk)
			{
				//check if the disk is primary disk
				if(diskKey.diskID == item.diskKey.diskID && diskKey.nPartitionNo == item.diskKey.nPartitionNo)
				{
					// If several entries match, the last one wins.
					originalPrimaryDisk = item;
					isFound = true;
				}
				else
				{
					//skip IPStor disks
					if(item.isIPStorDisk == 0)
					{
						disk.Add(item);
					}				
				}
			}
			this.restoreListDisks = new DsApiStructure.DS_DISK[disk.Count];
			for(int i = 0; i < disk.Count; i++)
			{
				this.restoreListDisks[i] = (DsApiStructure.DS_DISK)disk[i];
			}
			return isFound;
		}
		/// <summary>
		/// Copies primaryDiskKey into an unmanaged buffer for getDiskInfo, which returns the disks
		/// eligible as restore targets for it. On success the returned list holds nCount DS_DISK
		/// structures back to back, and each is copied out in turn. On a non-zero code the error
		/// text is shown and the array is returned unfilled. The buffer is freed after the call in
		/// both cases.
		/// </summary>
		private DsApiStructure.DS_DISK[] getRestoreDiskList()
		{
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DsApiStructure.DSKEY_DISK)));
			Marshal.StructureToPtr(primaryDiskKey, ptr, false);
			
			//load all physical device
			DsApiStructure.DS_DISKLIST diskList = new DsApiStructure.DS_DISKLIST();
			int rtn = GlobalCaller.g_apiCaller.getDiskInfo(DsApiStructure.DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLERSTS, ptr, 0, 0, ref diskList);
			DsApiStructure.DS_DISK[] partners = new DsApiStructure.DS_DISK[diskList.nCount];
			if(rtn == 0)
			{
				IntPtr tempPtr = diskList.list;
				for(int i = 0; i < diskList.nCount; i++)
				{
					partners[i] = (DsApiStructure.DS_DISK)Marshal.PtrToStructure(tempPtr, typeof(DsApiStructure.DS_DISK));
					// Advances by one structure size; ToInt64 keeps the full address in 64-bit
					// processes.
					tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(partners[i]));
				}
			}
			else
			{
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(rtn, ref errMsg);
				MessageBox.Show(this,errMsg,GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			Marshal.FreeHGlobal(ptr);
			return partners;
		}
		private void updateUItext()
		{
			this.restoreOriginalRadio.Text = GlobalCaller.g_language.getValue("RestoreOriginal");
			this.restoreAnotherRadio.Text = GlobalCaller.g_language.getValue("RestoreNewDisk");
			this.restoreButton.Text = GlobalCaller.g_language.getValue("RestoreButton");
			this.cancelButton.Text = GlobalCaller.g_language.getValue("CancelButton");
			this.columnHeader1.Text = GlobalCaller.g_language.getValue("TargetDiskText");
			this.columnHeader2.Text = GlobalCaller.g_language.getValue("CapacityText");
			this.label1.Text = GlobalCaller.g_language.getValue("RestoreLabel1");
			// The window title reuses the Restore button text.
			this.Text = GlobalCaller.g_language.getValue("RestoreButton");
		}
		///<summary>
		/// update listview 
		///</summary>
		private void updateListView(DsApiStructure.DS_DISK[] restoreDisk)
		{
			string[] item;
			ListViewItem viewItem;
			foreach(DsApiStructure.DS_DISK disk in restoreDisk)
			{
				item = new string[2];
				item[0] = disk.diskName;
				string diskSize = "";
				// calDiskSize appends to the string, so the string starts empty for each row.
				calDiskSize(disk,ref diskSize);
				item[1] = diskSize;
				// Image index -1 means the row has no icon.
				viewItem = new ListViewItem(item, -1);
				this.restoreDiskListView.Items.Add(viewItem);
			}
		}
		///<summary>
		/// calculate the total capacity of device
		///</summary>
		public  void calDiskSize(DsApiStructure.DS_DISK disksInfo, ref string diskSize)
		{
			// Appends the size text and never replaces it: whole megabytes under 1 GiB, otherwise
			// gigabytes cut (not rounded) to one decimal. For 1,048,576 sectors of 512 bytes,
			// disSize is 0.5, so 536,870,912/1,048,576 gives "512MB".
			long sectors = disksInfo.diskSize.sectors;
			long bytesPerSector = disksInfo.diskSize.bytesPerSector;
			double disSize = (double)sectors*(double)bytesPerSector/(1024.0*1024.0*1024.0);
			if(disSize < 1.0)
			{
				disSize = sectors*bytesPerSector/(1024*1024);
				diskSize += disSize;
				diskSize += "MB";
			}
			else
			{
				// Invariant culture keeps '.' as the separator. A value of 2.75 splits into "2"
				// and "75", the fraction is cut to "7", and the result is "2.7GB"; exactly 2.0
				// prints "2" and gives "2GB".
				string[] intAndFra = disSize.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(new char[] {'.'},2);
				if(intAndFra.Length == 1)
				{
					diskSize += intAndFra[0];
				}
				else
				{
					if(intAndFra[1].Length > 1)
					{
						intAndFra[1] = intAndFra[1].Substring(0,1);
					}
					diskSize += intAndFra[0]+"."+intAndFra[1];
				}
				diskSize += "GB";
			}
		}
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// Picks the target and asks for confirmation, then rolls back, waits for the rollback and
		/// starts restorePrimary. Any failing code is formatted and shown, and success opens the
		/// status form.
		/// </summary>
		private void restoreButton_Click(object sender, System.EventArgs e)
		{
			string errMsg = "";
			int rtn = 0;
			// This local hides the selectedDisk field, which is copied in only when the other-disk
			// radio is checked.
			DsApiStructure.DS_DISK selectedDisk = new DsApiStructure.DS_DISK();
			int restoreType;
			if(this.restoreAnotherRadio.Checked)
			{
				// restoreType 0 restores to another disk, and 1 restores to the original disk.
				restoreType = 0;
				if(this.restoreDiskListView.SelectedItems.Count > 0)
				{
					selectedDisk = this.selectedDisk;
				}
				else
				{
					MessageBox.Show(this,GlobalCaller.g_language.getValue("SelectOneRestore"),GlobalCaller.g_language.getValue("RestoreButton"),MessageBoxButtons.OK);
					return;
				}
			}
			else
			{
				selectedDisk = this.originalPrimaryDisk;
				restoreType = 1;
			}
			string attentionMsg = GlobalCaller.g_language.getValue("RestoreDlgLabel1PXE");
			// Turns literal backslash-n pairs from the language text into real line breaks.
			attentionMsg = attentionMsg.Replace(@"\n\n", "\n\n");
			if(DialogResult.Yes	== MessageBox.Show(this,attentionMsg,GlobalCaller.g_language.getValue("RestoreInfoTitle"),MessageBoxButtons.YesNo,MessageBoxIcon.Warning))
			{
				//disable button and continue
				this.restoreButton.Enabled = false;
				// Repaints now so the disabled button shows before the blocking calls below.
				this.Update();
				//do Rollback
				rtn =  GlobalCaller.g_apiCaller.rollbackToSnapshot(this.rollbackSnapshot.snapshotKey);
				if(rtn == 0)
				{
					//Restore library frist
					rtn = checkRestoreFinished();

					// restorePrimary runs only once the rollback reports finished; a failed
					// status call is shown below instead.
					if(rtn == 0)
						rtn = GlobalCaller.g_apiCaller.restorePrimary(this.primaryDiskKey, restoreType, selectedDisk.diskKey);
					if(rtn != 0)
					{
						GlobalCaller.g_apiCaller.formatErrMsg(rtn, ref errMsg);
						MessageBox.Show(this,errMsg,GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
					}
					else
					{//show restore status form
						// ShowDialog blocks here until the status form closes.
						RestoreStatus rsForm = new RestoreStatus();
						rsForm.PolicyName = this.policyName;
						rsForm.PolicyDiskKey = this.primaryDiskKey;
						rsForm.ShowDialog();
					}//END if
				}
				else
				{
					GlobalCaller.g_apiCaller.formatErrMsg(rtn, ref errMsg);
					MessageBox.Show(this,errMsg,GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}//END if
				// The button is re-enabled after every outcome once the user has confirmed.
				this.restoreButton.Enabled = true;
			}//END  Attation
		}
		private void restoreDiskListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(this.restoreDiskListView.SelectedItems.Count > 0)
			{
				// The selected index maps straight into restoreListDisks because the rows were
				// added from it in order. The count check is needed because this event also fires
				// when the selection is cleared.
				this.selectedDisk = this.restoreListDisks[this.restoreDiskListView.SelectedIndices[0]];
				policyName = this.selectedDisk.diskName;
			}
		}
		#endregion

		#region Functions #####
		/// <summary>
		/// This blocks the calling thread, polling every 2 seconds until isRollbackFinished sets a
		/// non-zero flag. A failing status call ends the wait and its code is returned; 0 means
		/// the rollback finished.
		/// </summary>
		private int checkRestoreFinished()
		{
			//loop start doing rollback until finished
			int isFinished = 0;
			while(isFinished == 0)
			{
				//sleep 2 seconds 
				System.Threading.Thread.Sleep(2000);
				//check if the rollback finished
				int rtn = GlobalCaller.g_apiCaller.isRollbackFinished(this.primaryDiskKey, ref isFinished);
				if(rtn != 0)
				{
					// A failed status call ends the wait at once.
					return rtn;
				}
			}
			return 0;
		}
		/// <summary>
		/// Only enables the list; a disk must still be selected before Restore proceeds.
		/// </summary>
		private void restoreAnotherRadio_Click(object sender, System.EventArgs e)
		{
			this.restoreDiskListView.Enabled = true;
		}

		private void restoreOriginalRadio_Click(object sender, System.EventArgs e)
		{
			this.restoreDiskListView.Enabled = false;
			// Clearing the selection raises SelectedIndexChanged with no items, which that handler
			// ignores, so policyName is reset here.
			this.restoreDiskListView.SelectedItems.Clear();
			policyName = this.originalPrimaryDisk.diskName;
		}
		#endregion
	}
}
