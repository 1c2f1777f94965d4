/*
 * A dialog where the user picks a network adapter and turns on PXE remote boot for a mirrored
 * disk, with each step's result shown as a node in a tree. On load, if the API caller reports a
 * connection, PXEBoot lists the adapters and the list view shows each one's MAC address and
 * description. Selecting a row passes its MAC text to PXEBoot. The Enable button checks for
 * administrator rights and asks for confirmation, then runs setRemoteBootProcess on the UI thread.
 * That method enables PXE on the server and then the client, repairs the connection, waits for the
 * mirror to come online and takes a snapshot. Both process methods write into tree nodes by fixed
 * index, so the order in which nodes are added is a contract between them.
 */
using System;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace DemoUI
{	
	public class RemoteBootDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader MacColumn;
		private System.Windows.Forms.ColumnHeader NICcolumn;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button EnableButton;
		private System.Windows.Forms.Button ExitButton;

        /// <summary>
        /// Holds the adapter list, the selected adapter, the VID and the EnableFinished flag that
        /// the process steps and the selection handler share.
        /// </summary>
        private PXEBoot remoteBoot;

        /// <summary>
        /// Set by checkService; true means the API caller reported no connection, so the adapter
        /// list is never filled.
        /// </summary>
        private bool isNoConnect;
		private System.Windows.Forms.ListView NICListView;
		private System.Windows.Forms.TreeView processTreeView;

        private string serverName;

        /// <summary>
        /// Key of the disk that is polled and snapshotted by waitForMirrorOnline; supplied through
        /// RebootKey before Enable is clicked.
        /// </summary>
        private DsApiStructure.DSKEY_DISK remoteBootDiskKey;
        /// <summary>
        /// Key whose diskID goes into PXEConfig.xml when that file is first created; supplied
        /// through MirrorKey.
        /// </summary>
        private DsApiStructure.DSKEY_DISK mirrorDiskKey;

        /// <summary>
        /// True only while setRemoteBootProcess runs, so a selection change during the run keeps
        /// both buttons disabled.
        /// </summary>
        private bool processStart;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RemoteBootDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Control captions come from the language table, so this must run after
            // InitializeComponent has created the controls.
            this.updateUIText();
            this.remoteBoot = new PXEBoot();
            isNoConnect = false;
            serverName = null;
            processStart = false;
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
            // While shown modally, the form answers window message 17 with a result of 1, then
            // still passes the message to the base handler.
            if (this.Modal && (m.Msg == 17))
            {
                m.Result = new System.IntPtr(1);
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RemoteBootDlg));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.NICListView = new System.Windows.Forms.ListView();
            this.MacColumn = new System.Windows.Forms.ColumnHeader();
            this.NICcolumn = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.processTreeView = new System.Windows.Forms.TreeView();
            this.EnableButton = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.NICListView);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(16, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(464, 176);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // NICListView
            // 
            this.NICListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.MacColumn,
            this.NICcolumn});
            this.NICListView.FullRowSelect = true;
            this.NICListView.GridLines = true;
            this.NICListView.Location = new System.Drawing.Point(16, 72);
            this.NICListView.MultiSelect = false;
            this.NICListView.Name = "NICListView";
            this.NICListView.Size = new System.Drawing.Size(432, 88);
            this.NICListView.TabIndex = 1;
            this.NICListView.View = System.Windows.Forms.View.Details;
            this.NICListView.SelectedIndexChanged += new System.EventHandler(this.NICListView_SelectedIndexChanged);
            // 
            // MacColumn
            // 
            this.MacColumn.Width = 177;
            // 
            // NICcolumn
            // 
            this.NICcolumn.Width = 251;
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(24, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(424, 32);
            this.label1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.processTreeView);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Location = new System.Drawing.Point(16, 208);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(464, 144);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // processTreeView
            // 
            this.processTreeView.ImageIndex = -1;
            this.processTreeView.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.processTreeView.Location = new System.Drawing.Point(16, 24);
            this.processTreeView.Name = "processTreeView";
            this.processTreeView.SelectedImageIndex = -1;
            this.processTreeView.Size = new System.Drawing.Size(432, 104);
            this.processTreeView.TabIndex = 0;
            // 
            // EnableButton
            // 
            this.EnableButton.Enabled = false;
            this.EnableButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.EnableButton.Location = new System.Drawing.Point(304, 360);
            this.EnableButton.Name = "EnableButton";
            this.EnableButton.TabIndex = 2;
            this.EnableButton.Click += new System.EventHandler(this.EnableButton_Click);
            // 
            // ExitButton
            // 
            this.ExitButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ExitButton.Location = new System.Drawing.Point(400, 360);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.TabIndex = 3;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            // 
            // RemoteBootDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(498, 392);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.EnableButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteBootDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ControlBox = false;
            this.Load += new System.EventHandler(this.RemoteBootDlg_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Write-only; the value is read by getMirrorStat and takeSnapshot in waitForMirrorOnline.
        /// </summary>
        public DsApiStructure.DSKEY_DISK RebootKey
        {
            set
            {
                this.remoteBootDiskKey = value;
            }
        }

        public DsApiStructure.DSKEY_DISK MirrorKey
        {
            set
            {
                this.mirrorDiskKey = value;
            }
        }

        /// <summary>
        /// The VID goes straight to PXEBoot; the server name is only stored on the form.
        /// </summary>
        public void setMirrordiskInfo(UInt32 VID, string mirrorServerName)
        {
            this.remoteBoot.setVID(VID);
            this.serverName = mirrorServerName;
        }

        private void RemoteBootDlg_Load(object sender, System.EventArgs e)
        {
            // checkService returns true when there is no connection, so adapters are listed only
            // when connected.
            if (!this.checkService())
            {
                remoteBoot.getNICList();

                // With no adapters the list stays empty, and Enable keeps its designer default of
                // disabled, because only a row selection turns it on.
                if (remoteBoot.NICInfoProp.Count == 0)
                {
                    MessageBox.Show(null, GlobalCaller.g_language.getValue("NoSupportNic"),
                        GlobalCaller.g_language.getValue("PXEDlgTitle"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                this.updateListView(remoteBoot.NICInfoProp);
            }
        }

        /// <summary>
        /// Mirrors the API caller's isNoConnection flag into isNoConnect and returns it, so true
        /// means no connection.
        /// </summary>
        private bool checkService()
        {
            if (GlobalCaller.g_apiCaller.isNoConnection)
            {
                this.isNoConnect = true;
            }
            else
            {
                this.isNoConnect = false;
            }
            return isNoConnect;
        }

        private void ExitButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds one row per NIC_INFO: column 0 holds the MAC address as dash-separated two-digit
        /// uppercase hex, and column 1 holds the description.
        /// </summary>
        private void updateListView(ArrayList NICInfo)
        {
            StringBuilder tmpMsg = new StringBuilder();

            foreach (DsApiStructure.NIC_INFO info in NICInfo)
            {
                string[] StrArray = new string[2];
                tmpMsg = new StringBuilder();
                for (int i = 0; i < info.address.mac.Length; i++)
                {
                    // Pads with "00" and keeps the last two characters, so a byte of 10 gives
                    // "00A" and then "0A", and 255 gives "00FF" and then "FF".
                    string tmp = "00" + info.address.mac[i].ToString("X");
                    tmpMsg.Append(tmp.Substring(tmp.Length - 2));
                    // Adds a dash after every byte except the last, so six bytes give a string
                    // such as "00-1A-2B-3C-4D-5E".
                    if (i != (info.address.mac.Length - 1))
                    {
                        tmpMsg.Append("-");
                    }
                }
                StrArray[0] = tmpMsg.ToString();
                StrArray[1] = info.description;
                System.Windows.Forms.ListViewItem Item = new System.Windows.Forms.ListViewItem(StrArray);
                this.NICListView.Items.Add(Item);
            }

        }

        /// <summary>
        /// Runs every step on the UI thread and records each step in the tree in a fixed order. The
        /// top-level node indexes are 0 start, 1 adapter enable, 2 server, 3 client, 4 overall
        /// result, 5 repair, 6 waiting and 7 snapshot. The indexes below depend on this order and
        /// on the tree being cleared beforehand.
        /// </summary>
        private void setRemoteBootProcess()
        {
            string msg = "";
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            // start process
            System.Windows.Forms.TreeNode tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("StartRemoteBoot"));

            this.processTreeView.Nodes.Add(tNode);

            tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("PXEnabled"));

            this.processTreeView.Nodes.Add(tNode);

            // set NIC Enable
            remoteBoot.setIsEnableProp();
            // setIsEnableProp returns nothing, so this step is always marked as a success.
            this.processTreeView.Nodes[1].Text = this.processTreeView.Nodes[1].Text + GlobalCaller.g_language.getValue("SuccessText");
            tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("EnablePXEServer"));

            this.processTreeView.Nodes.Add(tNode);
            // Update forces a repaint before the blocking server call, so the user sees the
            // pending step.
            this.processTreeView.Update();

            int err = this.remoteBoot.enablePXEOnServer();

            if (err != 0)
            {
                // On server failure, node 2 gets the fail text and the formatted error as a child,
                // and a failure node is added at index 3. Enable is turned back on so the user can
                // retry.
                this.processTreeView.Nodes[2].Text = this.processTreeView.Nodes[2].Text + GlobalCaller.g_language.getValue("FailText");
                GlobalCaller.g_apiCaller.formatErrMsg(err, ref msg);
                tNode = new System.Windows.Forms.TreeNode(msg);
                this.processTreeView.Nodes[2].Nodes.Add(tNode);
                this.processTreeView.Nodes[2].ExpandAll();

                tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("RemoteBootFail"));

                this.processTreeView.Nodes.Add(tNode);
                this.processTreeView.Update();
                this.EnableButton.Enabled = true;
            }
            else
            {
                this.processTreeView.Nodes[2].Text = this.processTreeView.Nodes[2].Text + GlobalCaller.g_language.getValue("SuccessText");
                tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("EnablePXECLient"));

                this.processTreeView.Nodes.Add(tNode);
                this.processTreeView.Update();
                err = this.remoteBoot.enablePXEOnClient();

                if (err != 0)
                {
                    // On client failure, node 3 gets the fail text and error, a failure node is
                    // added at index 4, and PXE is turned off on the server again. The failed
                    // attempt does not leave the server enabled while the client is not.
                    this.processTreeView.Nodes[3].Text = this.processTreeView.Nodes[3].Text + GlobalCaller.g_language.getValue("FailText");
                    GlobalCaller.g_apiCaller.formatErrMsg(err, ref msg);
                    tNode = new System.Windows.Forms.TreeNode(msg);
                    this.processTreeView.Nodes[3].Nodes.Add(tNode);
                    this.processTreeView.Nodes[3].ExpandAll();

                    tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("RemoteBootFail"));

                    this.processTreeView.Nodes.Add(tNode);
                    this.processTreeView.Update();
                    this.remoteBoot.disablePXEOnServer();
                    this.EnableButton.Enabled = true;
                }
                else
                {
                    this.processTreeView.Nodes[3].Text = this.processTreeView.Nodes[3].Text + GlobalCaller.g_language.getValue("SuccessText");
                    tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("RemoteBootSuccess"));

                    this.processTreeView.Nodes.Add(tNode);

                   
                    // Once set, the selection handler no longer enables the Enable button.
                    this.remoteBoot.EnableFinished = true;

                    string fileFullPath = Path.Combine(Application.StartupPath, "PXEConfig.xml");
                    // The config file in the startup folder is created only if absent; an existing
                    // file is left as is, even if it was made for a different mirror disk key.
                    if (!File.Exists(fileFullPath))
                    {
                        GlobalCaller.g_config.createPXEconfigFile(this.mirrorDiskKey.diskID,Application.StartupPath,
                            "SystemMirrorID");
                    }


                    //add PXE repair connection
                    tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("RepairConnection1"));

                    this.processTreeView.Nodes.Add(tNode);

                    this.Update();
                    this.processTreeView.Update();

                    // repairConnection reports through isDiskSafeApi which API produced the error,
                    // and that choice picks between the two message formatters below.
                    bool isDiskSafeApi = false;
                    err = this.remoteBoot.repairConnection(ref isDiskSafeApi);

                    if (err != 0)
                    {
                        if (isDiskSafeApi)
                        {
                            GlobalCaller.g_apiCaller.formatErrMsg(err, ref msg);
                        }
                        else
                        {
                            msg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(err);
                        }

                        // A repair failure does not stop the process; it is recorded on node 5 and
                        // the wait and snapshot steps still follow.
                        this.processTreeView.Nodes[5].Text = this.processTreeView.Nodes[5].Text + GlobalCaller.g_language.getValue("FailText");
                        tNode = new System.Windows.Forms.TreeNode(msg);
                        this.processTreeView.Nodes[5].Nodes.Add(tNode);
                    }
                    else
                    {
                        this.processTreeView.Nodes[5].Text = this.processTreeView.Nodes[5].Text + GlobalCaller.g_language.getValue("SuccessText");
                    }

                    this.processTreeView.Nodes[5].ExpandAll();
                    this.processTreeView.Update();

                    //wait for remoteboot server online
                    tNode = new System.Windows.Forms.TreeNode(GlobalCaller.g_language.getValue("WaitingOnline"));
                    this.processTreeView.Nodes.Add(tNode);
                    this.processTreeView.Update();

                    this.waitForMirrorOnline();
                    // Enable stays disabled after a full run, whatever the wait and snapshot steps
                    // reported.
                    this.EnableButton.Enabled = false;
                }
            }

            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// wait for remote server online, and take snapshot
        /// </summary>
        private void waitForMirrorOnline()
        {
            // A new status struct is polled until its err is no longer the not-found value. The
            // result goes on node 6, and the snapshot result goes on node 7.
            DsApiStructure.DS_MIRRORSTAT mirrorStat = new DsApiStructure.DS_MIRRORSTAT();
            long startTick = System.Environment.TickCount;
            long endTick = System.Environment.TickCount;

            System.Windows.Forms.TreeNode tNode = new System.Windows.Forms.TreeNode();
            while (mirrorStat.err == DsApiStructure.DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND)
            {
                // TickCount is in milliseconds, so the limit is 40 ms. The first pass starts at 0
                // elapsed, so it sleeps 2000 ms and polls. If the next check still sees not-found,
                // about 2000 ms have passed, which is over 40, so node 6 is marked as failed.
                if ((endTick - startTick) < (10 * 4))
                {
                    Thread.Sleep(2000);
                    GlobalCaller.g_apiCaller.getMirrorStat(remoteBootDiskKey, ref mirrorStat);
                    endTick = System.Environment.TickCount;
                }
                else
                {
                    this.processTreeView.Nodes[6].Text = this.processTreeView.Nodes[6].Text + GlobalCaller.g_language.getValue("FailText");
                    return;
                }
            }
            this.processTreeView.Nodes[6].Text = this.processTreeView.Nodes[6].Text + GlobalCaller.g_language.getValue("SuccessText");

            //if remote boot server is online, can take snapshot now

            Thread.Sleep(5000);
            string msg = GlobalCaller.g_language.getValue("TakeBackupView");
            tNode = new System.Windows.Forms.TreeNode(msg);
            this.processTreeView.Nodes.Add(tNode);
            this.processTreeView.Update();
            //first get the ImageMirror state
            //if the image is sysncing then showing the view of process

            GlobalCaller.g_apiCaller.getMirrorStat(this.remoteBootDiskKey, ref mirrorStat);
            
			// While the mirror is syncing or snapshotting, no snapshot is requested and node 7 is
			// marked as skipped.
			if (mirrorStat.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SYNCING ||
                mirrorStat.state == DsApiStructure.DS_ENUM_MIRRORSTATE.DS_MSTATE_SNAPSHOTING)
            {
                this.processTreeView.Nodes[7].Text = this.processTreeView.Nodes[7].Text + GlobalCaller.g_language.getValue("SkipText");
                return;
            }
            else
            {
                int err = GlobalCaller.g_apiCaller.takeSnapshot(remoteBootDiskKey);

                if (err != 0)
                {
                    this.processTreeView.Nodes[7].Text = this.processTreeView.Nodes[7].Text + GlobalCaller.g_language.getValue("FailText");
                    // The tree shows a generic error text, not the code returned by takeSnapshot.
                    msg = GlobalCaller.g_language.getValue("GenericError");
                    tNode = new System.Windows.Forms.TreeNode(msg);
                    this.processTreeView.Nodes[7].Nodes.Add(tNode);
                    this.processTreeView.Nodes[7].ExpandAll();
                    this.processTreeView.Update();
                    return;
                }
                else
                {
                    this.processTreeView.Nodes[7].Text = this.processTreeView.Nodes[7].Text + GlobalCaller.g_language.getValue("SuccessText");
                }
            }
        }

        private void NICListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.NICListView.SelectedItems.Count > 0)
            {
                // The first sub-item is the formatted MAC string built in updateListView; PXEBoot
                // receives that text, not an index.
                this.remoteBoot.setSelectedNIC(this.NICListView.SelectedItems[0].SubItems[0].Text);
                if (this.processStart)
                {
                    this.EnableButton.Enabled = false;
                    this.ExitButton.Enabled = false;
                }
                else
                {
                    if (this.remoteBoot.EnableFinished)
                    {
                        this.EnableButton.Enabled = false;
                    }
                    else
                    {
                        this.EnableButton.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected row and a Windows identity in the built-in Administrators role. It
        /// shows an information box and then a Yes/No confirmation before anything changes.
        /// </summary>
        private void EnableButton_Click(object sender, System.EventArgs e)
        {
            if (this.NICListView.SelectedItems.Count > 0)
            {
               
                WindowsPrincipal myPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool isAdmin = myPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
                if (isAdmin)
                {
                    string message = String.Format(GlobalCaller.g_language.getValue("EnablePXEInfo"), GlobalCaller.g_config.ProductName);
                    // The language text holds a literal backslash-n pair, and this turns each
                    // doubled pair into two real line breaks.
                    message = message.Replace("\\n\\n", "\n\n");
                    MessageBox.Show(this, message, GlobalCaller.g_language.getValue("PXEDlgTitle"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
                    if (System.Windows.Forms.DialogResult.Yes ==
                        MessageBox.Show(this, GlobalCaller.g_language.getValue("EnablePXEconfirm"), GlobalCaller.g_language.getValue("PXEDlgTitle"),
						MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                    {
                        // Clearing the tree is required because setRemoteBootProcess addresses its
                        // nodes by index from 0.
                        this.processTreeView.Nodes.Clear();
                        this.EnableButton.Enabled = false;
                        this.ExitButton.Enabled = false;
                        // Repaints the cleared tree and disabled buttons before the long
                        // synchronous run blocks the message loop.
                        this.Update();
                        this.processStart = true;
                        this.setRemoteBootProcess();
                        this.processStart = false;
                        // Only Exit is re-enabled here; whether Enable is on is decided inside
                        // setRemoteBootProcess.
                        this.ExitButton.Enabled = true;
                    }
                }
                else
                {
                    MessageBox.Show(this, GlobalCaller.g_language.getValue("AdminCheck"), GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
			else
			{
                MessageBox.Show(this, GlobalCaller.g_language.getValue("SelectNic"), GlobalCaller.g_language.getValue("PXEDlgTitle"), MessageBoxButtons.OK);
			} 
        }

        /// <summary>
        /// Sets the captions for the form, the groups, the list columns, the label and the buttons
        /// from the shared language table.
        /// </summary>
        private void updateUIText()
        {
            this.Text = GlobalCaller.g_language.getValue("PXEDlgTitle");
            this.groupBox1.Text = GlobalCaller.g_language.getValue("NetInteface");
            this.MacColumn.Text = GlobalCaller.g_language.getValue("MacAddressText");
            this.NICcolumn.Text = GlobalCaller.g_language.getValue("NicDescText");
            this.label1.Text = GlobalCaller.g_language.getValue("PXEDlgLabel1");
            this.groupBox2.Text = GlobalCaller.g_language.getValue("DetailText");
            this.EnableButton.Text = GlobalCaller.g_language.getValue("EnableButtonText");
            this.ExitButton.Text = GlobalCaller.g_language.getValue("ClosedText");
        }
    }
}
