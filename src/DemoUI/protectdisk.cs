/*
 * Runs a wizard that picks a local disk to protect, a backup server or an existing backup disk, a
 * schedule and a recovery password, then turns on mirroring through GlobalCaller.g_apiCaller.
 * currentStepPage holds the page. Next and Back call onNext or onBack to pick the following page,
 * then updatePanel or updateBackWardPanel to show its panel, then updateButtons to set the
 * buttons. Disk and server lists come from native calls, and their entries are copied into DS_DISK
 * and ISServerInfo arrays before the native memory is freed. Choices are shared through
 * selectedLocalDisk, selectedServer, selectedMirrorDisk and isMirrorDiskAvailable. Pressing Next
 * on the summary page reaches ENABLE_DISK, where updateButtons opens EnableProgressBar and its
 * event runs enablePolicyProgress, which does the server and mirror work and sets the result that
 * ClickCancel reports.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DemoUI.DsApiStructure;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
namespace DemoUI
{
	/// <summary>
	/// Wizard form: pick a local disk, choose a server or reuse a backup disk, set a schedule and
	/// recovery password, then enable mirroring. ClickCancel tells the caller whether it finished.
	/// </summary>
	public class protectdisk : System.Windows.Forms.Form
	{
		/// <summary>
		/// Sectors added to a partition's size when allocating its backup disk.
		/// </summary>
		private const int Alloc_Partition_Extrasectors=64;
		/// <summary>
		/// Back, Next and Cancel sit below every page. Next is the form's AcceptButton, so Enter
		/// acts as Next, and its caption changes to the finish text on the summary page.
		/// </summary>
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// The page the wizard is on. onNext and onBack change it, and updatePanel,
		/// updateBackWardPanel and updateButtons all switch on it. ENABLE_DISK has no panel and
		/// only tells updateButtons to start the finishing dialog.
		/// </summary>
		private Page_Step currentStepPage;
		/// <summary>
		/// The first page actually drawn, NONE until updatePanel shows a page. updateButtons hides
		/// Back on that page, and protectdisk_Load resets it to NONE before the first draw.
		/// </summary>
		private Page_Step startStepPage;
		/// <summary>
		/// True when the user chose to reuse an existing backup disk. It is copied from
		/// reuseDisk.Checked on the existing-mirror page and set to false whenever the location
		/// page is chosen instead.
		/// </summary>
		private bool isMirrorDiskAvailable = false;
		/// <summary>
		/// Set to true by getServerListInfo when the registry lists no servers. Nothing in this
		/// class sets it back to false, so while it is true every forward visit to the location
		/// page opens the add dialog.
		/// </summary>
		private bool isNoServerAvailable = false;
		private int localDiskCount;
		private bool isFirstLaunch;
		private System.Windows.Forms.Label titleName;
		private System.Windows.Forms.Panel backupLocationPage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label protectedDiskLabel;
		private System.Windows.Forms.ListView backupListView;
		private System.Windows.Forms.Panel backupSchedulePage;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label locationDiskLabel;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.ComboBox dayCombo;
		private System.Windows.Forms.CheckBox backupNowCheckBox;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox recoveryText;
		private System.Windows.Forms.TextBox reRecoveryText;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.ListBox summaryListBox;
		private System.Windows.Forms.Panel recoveryPage;
		private System.Windows.Forms.Panel summaryPage;
		/// <summary>
		/// Eligible local disks after the filtering in getAvailableLocalDisk, in the order the
		/// native list gave them. It is replaced each time getLocalDiskInfo receives a non-empty
		/// list.
		/// </summary>
		private DS_DISK[] disks;
		/// <summary>
		/// Reusable backup disks from chooseAvailableMirror. The leading entries, up to the number
		/// of usedMirrorDisk items, line up with the combo items, and the remaining slots hold
		/// default structs.
		/// </summary>
		private DS_DISK[] reUseDisks;
		private int selectedMirrorDiskNum;
		/// <summary>
		/// The backup disk that mirroring will target. The reuse combo handler sets it, or
		/// setMirrorDisk sets it after a new disk is allocated. populateEnablePara copies its
		/// diskKey into mirrorKey.
		/// </summary>
		private DS_DISK selectedMirrorDisk;
		/// <summary>
		/// The disk to protect. It comes from the list selection or from the only eligible disk, is
		/// reset to a default struct on Cancel, and is read by getProtectDiskKey, allocateDisk, the
		/// mirror queries and the summary.
		/// </summary>
		private DS_DISK selectedLocalDisk;
		private DateTimePicker dateTime;
		private ImageList diskImageList;
		private System.ComponentModel.IContainer components;

		private PictureBox protectDiskPicBox;
		private PictureBox backupLocationPicBox;
		private PictureBox backupLoginPicBox;
		private PictureBox schedulePicBox;
		private PictureBox recoverCDPicBox;
		private PictureBox summaryPicBox;
		private Label scanningLabel;
		private Label label18;
		private ColumnHeader computerNameColumn;
		private ColumnHeader IPColumn;
		private Button addButton;
		private Button removeButton;
		/// <summary>
		/// Copy of g_apiCaller.isNoConnection, refreshed by every checkService call.
		/// </summary>
		private bool isNoConnect = false;
		/// <summary>
		/// Servers read from the registry by getServerListInfo. chooseAvailableMirror accepts a
		/// reusable disk only if its server name appears here, and a null list matches no server.
		/// </summary>
		private ISServerInfo[] serverList;
		private bool cancelClick = true;
		private bool isKillSnapshot = false;
		private Label label4;
		private PictureBox pictureBox1;
		private RadioButton reuseDisk;
		private RadioButton createNewDisk;
		private ComboBox usedMirrorDisk;
		private GroupBox groupBox1;
		private Panel existingBackupPage;
		private Label label3;
		private ListView localDiskList;
		private ColumnHeader nameColumn;
		private ColumnHeader sizeColumn;
		private Panel diskSelectionPage;
		private Button refreshButton;
		/// <summary>
		/// Configuration path given to the constructor. protectdisk_Load passes it to loadConfig,
		/// and cancelButton_Click passes it to clearFirstLaunch.
		/// </summary>
		private string filePath;
		/// <summary>
		/// Server names passed by the caller. Servers with these names cannot be removed from the
		/// list.
		/// </summary>
		private string[] mirrorDiskName;
		private Label reUseDiskInfoLabel;
		private Label label5;
		private Label userNameLabel;
		private System.Collections.Hashtable serverAuthInfo = new System.Collections.Hashtable();
		/// <summary>
		/// Server the backup goes to. A selection change in backupListView sets it from the row's
		/// Tag, and the reuse combo handler replaces it with a new StorageServer built from the
		/// disk's server name. Its IsLogin and IsEnableProtocol flags decide both which pages are
		/// skipped and which finishing steps run.
		/// </summary>
		private StorageServer selectedServer;
		/// <summary>
		/// Progress dialog created anew on each ENABLE_DISK step. enablePolicyProgress runs while
		/// it is shown and closes it before each return inside its try block.
		/// </summary>
		private EnableProgressBar enableDisk;

		/// <summary>
		/// updateUIText must follow InitializeComponent because it writes to the controls and fills
		/// dayCombo. This constructor leaves mirrorDiskName null, so mirrorDiskInSelectServer
		/// returns false and removeButton_Click never refuses a server for that reason.
		/// </summary>
		public protectdisk(string path)
		{
			
			this.InitializeComponent();
			this.updateUIText();
			this.filePath=path;
		}

		/// <summary>
		/// True unless enablePolicyProgress finished every step.
		/// </summary>
		public bool ClickCancel
		{
			get
			{
				return cancelClick;
			}
		}
		/// <summary>
		/// Same setup as the first constructor, plus the server names that removeButton_Click
		/// refuses to remove.
		/// </summary>
		public protectdisk(string path,string[] activeServerName)
		{
			InitializeComponent();
			this.updateUIText();
			this.filePath=path;
			this.mirrorDiskName=activeServerName;			
		}
	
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
		/// While the form is shown modally, one window message gets its result set to 1, and the
		/// base handler still runs afterwards for every message.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if(this.Modal)
			{
				if(m.Msg == 0x0011)
				{
					m.Result = new System.IntPtr(1);
				}
			}
			base.WndProc (ref m);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(protectdisk));
			this.titleName = new System.Windows.Forms.Label();
			this.backButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.backupLocationPage = new System.Windows.Forms.Panel();
			this.removeButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.label18 = new System.Windows.Forms.Label();
			this.scanningLabel = new System.Windows.Forms.Label();
			this.backupListView = new System.Windows.Forms.ListView();
			this.computerNameColumn = new System.Windows.Forms.ColumnHeader();
			this.IPColumn = new System.Windows.Forms.ColumnHeader();
			this.diskImageList = new System.Windows.Forms.ImageList(this.components);
			this.protectedDiskLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.existingBackupPage = new System.Windows.Forms.Panel();
			this.reUseDiskInfoLabel = new System.Windows.Forms.Label();
			this.usedMirrorDisk = new System.Windows.Forms.ComboBox();
			this.createNewDisk = new System.Windows.Forms.RadioButton();
			this.reuseDisk = new System.Windows.Forms.RadioButton();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label4 = new System.Windows.Forms.Label();
			this.backupSchedulePage = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.dateTime = new System.Windows.Forms.DateTimePicker();
			this.dayCombo = new System.Windows.Forms.ComboBox();
			this.backupNowCheckBox = new System.Windows.Forms.CheckBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.serverLabel = new System.Windows.Forms.Label();
			this.locationDiskLabel = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.recoveryPage = new System.Windows.Forms.Panel();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.reRecoveryText = new System.Windows.Forms.TextBox();
			this.recoveryText = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.summaryPage = new System.Windows.Forms.Panel();
			this.summaryListBox = new System.Windows.Forms.ListBox();
			this.protectDiskPicBox = new System.Windows.Forms.PictureBox();
			this.backupLocationPicBox = new System.Windows.Forms.PictureBox();
			this.backupLoginPicBox = new System.Windows.Forms.PictureBox();
			this.schedulePicBox = new System.Windows.Forms.PictureBox();
			this.recoverCDPicBox = new System.Windows.Forms.PictureBox();
			this.summaryPicBox = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.localDiskList = new System.Windows.Forms.ListView();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.sizeColumn = new System.Windows.Forms.ColumnHeader();
			this.diskSelectionPage = new System.Windows.Forms.Panel();
			this.refreshButton = new System.Windows.Forms.Button();
			this.backupLocationPage.SuspendLayout();
			this.existingBackupPage.SuspendLayout();
			this.backupSchedulePage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.recoveryPage.SuspendLayout();
			this.summaryPage.SuspendLayout();
			this.diskSelectionPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// titleName
			// 
			this.titleName.Location = new System.Drawing.Point(64, 8);
			this.titleName.Name = "titleName";
			this.titleName.Size = new System.Drawing.Size(456, 48);
			this.titleName.TabIndex = 0;
			this.titleName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// backButton
			// 
			this.backButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.backButton.Location = new System.Drawing.Point(256, 384);
			this.backButton.Name = "backButton";
			this.backButton.TabIndex = 1;
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextButton.Location = new System.Drawing.Point(352, 384);
			this.nextButton.Name = "nextButton";
			this.nextButton.TabIndex = 2;
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(448, 384);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// backupLocationPage
			// 
			this.backupLocationPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.backupLocationPage.Controls.Add(this.removeButton);
			this.backupLocationPage.Controls.Add(this.addButton);
			this.backupLocationPage.Controls.Add(this.label18);
			this.backupLocationPage.Controls.Add(this.scanningLabel);
			this.backupLocationPage.Controls.Add(this.backupListView);
			this.backupLocationPage.Controls.Add(this.protectedDiskLabel);
			this.backupLocationPage.Controls.Add(this.label1);
			this.backupLocationPage.Controls.Add(this.label2);
			this.backupLocationPage.Location = new System.Drawing.Point(0, 64);
			this.backupLocationPage.Name = "backupLocationPage";
			this.backupLocationPage.Size = new System.Drawing.Size(544, 296);
			this.backupLocationPage.TabIndex = 4;
			// 
			// removeButton
			// 
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.removeButton.Location = new System.Drawing.Point(440, 200);
			this.removeButton.Name = "removeButton";
			this.removeButton.TabIndex = 8;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// addButton
			// 
			this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.addButton.Location = new System.Drawing.Point(440, 152);
			this.addButton.Name = "addButton";
			this.addButton.TabIndex = 7;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// label18
			// 
			this.label18.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label18.Location = new System.Drawing.Point(24, 16);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(496, 40);
			this.label18.TabIndex = 5;
			// 
			// scanningLabel
			// 
			this.scanningLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.scanningLabel.Location = new System.Drawing.Point(168, 104);
			this.scanningLabel.Name = "scanningLabel";
			this.scanningLabel.Size = new System.Drawing.Size(352, 23);
			this.scanningLabel.TabIndex = 4;
			// 
			// backupListView
			// 
			this.backupListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.computerNameColumn,
																							 this.IPColumn});
			this.backupListView.FullRowSelect = true;
			this.backupListView.GridLines = true;
			this.backupListView.HideSelection = false;
			this.backupListView.Location = new System.Drawing.Point(24, 128);
			this.backupListView.MultiSelect = false;
			this.backupListView.Name = "backupListView";
			this.backupListView.Size = new System.Drawing.Size(408, 136);
			this.backupListView.SmallImageList = this.diskImageList;
			this.backupListView.TabIndex = 5;
			this.backupListView.View = System.Windows.Forms.View.Details;
			this.backupListView.SelectedIndexChanged += new System.EventHandler(this.backupListView_SelectedIndexChanged);
			// 
			// computerNameColumn
			// 
			this.computerNameColumn.Width = 200;
			// 
			// IPColumn
			// 
			this.IPColumn.Width = 198;
			// 
			// diskImageList
			// 
			this.diskImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.diskImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("diskImageList.ImageStream")));
			this.diskImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// protectedDiskLabel
			// 
			this.protectedDiskLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.protectedDiskLabel.Location = new System.Drawing.Point(168, 72);
			this.protectedDiskLabel.Name = "protectedDiskLabel";
			this.protectedDiskLabel.Size = new System.Drawing.Size(352, 23);
			this.protectedDiskLabel.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(24, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 23);
			this.label1.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(24, 104);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 23);
			this.label2.TabIndex = 1;
			// 
			// existingBackupPage
			// 
			this.existingBackupPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.existingBackupPage.Controls.Add(this.reUseDiskInfoLabel);
			this.existingBackupPage.Controls.Add(this.usedMirrorDisk);
			this.existingBackupPage.Controls.Add(this.createNewDisk);
			this.existingBackupPage.Controls.Add(this.reuseDisk);
			this.existingBackupPage.Controls.Add(this.pictureBox1);
			this.existingBackupPage.Controls.Add(this.label4);
			this.existingBackupPage.Location = new System.Drawing.Point(0, 64);
			this.existingBackupPage.Name = "existingBackupPage";
			this.existingBackupPage.Size = new System.Drawing.Size(544, 296);
			this.existingBackupPage.TabIndex = 9;
			// 
			// reUseDiskInfoLabel
			// 
			this.reUseDiskInfoLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reUseDiskInfoLabel.Location = new System.Drawing.Point(248, 64);
			this.reUseDiskInfoLabel.Name = "reUseDiskInfoLabel";
			this.reUseDiskInfoLabel.Size = new System.Drawing.Size(240, 23);
			this.reUseDiskInfoLabel.TabIndex = 5;
			// 
			// usedMirrorDisk
			// 
			this.usedMirrorDisk.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.usedMirrorDisk.Location = new System.Drawing.Point(88, 64);
			this.usedMirrorDisk.Name = "usedMirrorDisk";
			this.usedMirrorDisk.Size = new System.Drawing.Size(121, 21);
			this.usedMirrorDisk.TabIndex = 4;
			this.usedMirrorDisk.SelectedIndexChanged += new System.EventHandler(this.usedMirrorDisk_SelectedIndexChanged);
			// 
			// createNewDisk
			// 
			this.createNewDisk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.createNewDisk.Location = new System.Drawing.Point(72, 112);
			this.createNewDisk.Name = "createNewDisk";
			this.createNewDisk.Size = new System.Drawing.Size(200, 24);
			this.createNewDisk.TabIndex = 3;
			this.createNewDisk.Click += new System.EventHandler(this.createNewDisk_Click);
			// 
			// reuseDisk
			// 
			this.reuseDisk.Checked = true;
			this.reuseDisk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reuseDisk.Location = new System.Drawing.Point(72, 32);
			this.reuseDisk.Name = "reuseDisk";
			this.reuseDisk.Size = new System.Drawing.Size(200, 24);
			this.reuseDisk.TabIndex = 2;
			this.reuseDisk.TabStop = true;
			this.reuseDisk.Click += new System.EventHandler(this.reuseDisk_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(32, 176);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Location = new System.Drawing.Point(80, 176);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(488, 32);
			this.label4.TabIndex = 0;
			// 
			// backupSchedulePage
			// 
			this.backupSchedulePage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.backupSchedulePage.Controls.Add(this.groupBox1);
			this.backupSchedulePage.Controls.Add(this.serverLabel);
			this.backupSchedulePage.Controls.Add(this.locationDiskLabel);
			this.backupSchedulePage.Controls.Add(this.label11);
			this.backupSchedulePage.Controls.Add(this.label10);
			this.backupSchedulePage.Location = new System.Drawing.Point(0, 64);
			this.backupSchedulePage.Name = "backupSchedulePage";
			this.backupSchedulePage.Size = new System.Drawing.Size(544, 296);
			this.backupSchedulePage.TabIndex = 13;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.dateTime);
			this.groupBox1.Controls.Add(this.dayCombo);
			this.groupBox1.Controls.Add(this.backupNowCheckBox);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Controls.Add(this.label15);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(40, 120);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(480, 144);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			// 
			// dateTime
			// 
			this.dateTime.CustomFormat = "hh:mm tt";
			this.dateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTime.Location = new System.Drawing.Point(176, 72);
			this.dateTime.Name = "dateTime";
			this.dateTime.ShowUpDown = true;
			this.dateTime.Size = new System.Drawing.Size(96, 20);
			this.dateTime.TabIndex = 15;
			this.dateTime.Value = new System.DateTime(2005, 11, 17, 0, 0, 0, 0);
			// 
			// dayCombo
			// 
			this.dayCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dayCombo.Location = new System.Drawing.Point(32, 72);
			this.dayCombo.Name = "dayCombo";
			this.dayCombo.Size = new System.Drawing.Size(104, 21);
			this.dayCombo.TabIndex = 14;
			this.dayCombo.SelectionChangeCommitted += new System.EventHandler(this.dayCombo_SelectionChangeCommitted);
			// 
			// backupNowCheckBox
			// 
			this.backupNowCheckBox.Checked = true;
			this.backupNowCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.backupNowCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.backupNowCheckBox.Location = new System.Drawing.Point(32, 104);
			this.backupNowCheckBox.Name = "backupNowCheckBox";
			this.backupNowCheckBox.TabIndex = 16;
			// 
			// label13
			// 
			this.label13.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label13.Location = new System.Drawing.Point(32, 40);
			this.label13.Name = "label13";
			this.label13.TabIndex = 3;
			// 
			// label15
			// 
			this.label15.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label15.Location = new System.Drawing.Point(176, 40);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(80, 23);
			this.label15.TabIndex = 5;
			// 
			// serverLabel
			// 
			this.serverLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.serverLabel.Location = new System.Drawing.Point(216, 80);
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size(240, 23);
			this.serverLabel.TabIndex = 4;
			// 
			// locationDiskLabel
			// 
			this.locationDiskLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.locationDiskLabel.Location = new System.Drawing.Point(216, 24);
			this.locationDiskLabel.Name = "locationDiskLabel";
			this.locationDiskLabel.Size = new System.Drawing.Size(240, 23);
			this.locationDiskLabel.TabIndex = 2;
			// 
			// label11
			// 
			this.label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label11.Location = new System.Drawing.Point(40, 80);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(112, 23);
			this.label11.TabIndex = 1;
			// 
			// label10
			// 
			this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label10.Location = new System.Drawing.Point(40, 24);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(120, 23);
			this.label10.TabIndex = 0;
			// 
			// recoveryPage
			// 
			this.recoveryPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.recoveryPage.Controls.Add(this.userNameLabel);
			this.recoveryPage.Controls.Add(this.label5);
			this.recoveryPage.Controls.Add(this.reRecoveryText);
			this.recoveryPage.Controls.Add(this.recoveryText);
			this.recoveryPage.Controls.Add(this.label16);
			this.recoveryPage.Controls.Add(this.label14);
			this.recoveryPage.Controls.Add(this.label12);
			this.recoveryPage.Location = new System.Drawing.Point(0, 64);
			this.recoveryPage.Name = "recoveryPage";
			this.recoveryPage.Size = new System.Drawing.Size(544, 296);
			this.recoveryPage.TabIndex = 17;
			this.recoveryPage.Visible = false;
			// 
			// userNameLabel
			// 
			this.userNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.userNameLabel.Location = new System.Drawing.Point(232, 112);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(224, 23);
			this.userNameLabel.TabIndex = 4;
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(56, 112);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(168, 23);
			this.label5.TabIndex = 3;
			// 
			// reRecoveryText
			// 
			this.reRecoveryText.Location = new System.Drawing.Point(232, 192);
			this.reRecoveryText.MaxLength = 16;
			this.reRecoveryText.Name = "reRecoveryText";
			this.reRecoveryText.PasswordChar = '*';
			this.reRecoveryText.Size = new System.Drawing.Size(224, 20);
			this.reRecoveryText.TabIndex = 1;
			this.reRecoveryText.Text = "";
			this.reRecoveryText.TextChanged += new System.EventHandler(this.reRecoveryText_TextChanged);
			// 
			// recoveryText
			// 
			this.recoveryText.Location = new System.Drawing.Point(232, 152);
			this.recoveryText.MaxLength = 16;
			this.recoveryText.Name = "recoveryText";
			this.recoveryText.PasswordChar = '*';
			this.recoveryText.Size = new System.Drawing.Size(224, 20);
			this.recoveryText.TabIndex = 0;
			this.recoveryText.Text = "";
			this.recoveryText.TextChanged += new System.EventHandler(this.recoveryText_TextChanged);
			// 
			// label16
			// 
			this.label16.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label16.Location = new System.Drawing.Point(56, 192);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(168, 23);
			this.label16.TabIndex = 2;
			// 
			// label14
			// 
			this.label14.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label14.Location = new System.Drawing.Point(56, 152);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(168, 23);
			this.label14.TabIndex = 1;
			// 
			// label12
			// 
			this.label12.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label12.Location = new System.Drawing.Point(56, 32);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(400, 64);
			this.label12.TabIndex = 0;
			// 
			// label17
			// 
			this.label17.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label17.Location = new System.Drawing.Point(40, 32);
			this.label17.Name = "label17";
			this.label17.TabIndex = 0;
			// 
			// summaryPage
			// 
			this.summaryPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.summaryPage.Controls.Add(this.summaryListBox);
			this.summaryPage.Controls.Add(this.label17);
			this.summaryPage.Location = new System.Drawing.Point(0, 64);
			this.summaryPage.Name = "summaryPage";
			this.summaryPage.Size = new System.Drawing.Size(544, 296);
			this.summaryPage.TabIndex = 20;
			// 
			// summaryListBox
			// 
			this.summaryListBox.Location = new System.Drawing.Point(40, 64);
			this.summaryListBox.Name = "summaryListBox";
			this.summaryListBox.Size = new System.Drawing.Size(448, 160);
			this.summaryListBox.TabIndex = 21;
			// 
			// protectDiskPicBox
			// 
			this.protectDiskPicBox.BackColor = System.Drawing.Color.Transparent;
			this.protectDiskPicBox.Image = ((System.Drawing.Image)(resources.GetObject("protectDiskPicBox.Image")));
			this.protectDiskPicBox.Location = new System.Drawing.Point(24, 16);
			this.protectDiskPicBox.Name = "protectDiskPicBox";
			this.protectDiskPicBox.Size = new System.Drawing.Size(32, 32);
			this.protectDiskPicBox.TabIndex = 12;
			this.protectDiskPicBox.TabStop = false;
			// 
			// backupLocationPicBox
			// 
			this.backupLocationPicBox.Image = ((System.Drawing.Image)(resources.GetObject("backupLocationPicBox.Image")));
			this.backupLocationPicBox.Location = new System.Drawing.Point(24, 16);
			this.backupLocationPicBox.Name = "backupLocationPicBox";
			this.backupLocationPicBox.Size = new System.Drawing.Size(32, 32);
			this.backupLocationPicBox.TabIndex = 13;
			this.backupLocationPicBox.TabStop = false;
			// 
			// backupLoginPicBox
			// 
			this.backupLoginPicBox.Image = ((System.Drawing.Image)(resources.GetObject("backupLoginPicBox.Image")));
			this.backupLoginPicBox.Location = new System.Drawing.Point(24, 16);
			this.backupLoginPicBox.Name = "backupLoginPicBox";
			this.backupLoginPicBox.Size = new System.Drawing.Size(32, 32);
			this.backupLoginPicBox.TabIndex = 14;
			this.backupLoginPicBox.TabStop = false;
			// 
			// schedulePicBox
			// 
			this.schedulePicBox.Image = ((System.Drawing.Image)(resources.GetObject("schedulePicBox.Image")));
			this.schedulePicBox.Location = new System.Drawing.Point(24, 16);
			this.schedulePicBox.Name = "schedulePicBox";
			this.schedulePicBox.Size = new System.Drawing.Size(32, 32);
			this.schedulePicBox.TabIndex = 15;
			this.schedulePicBox.TabStop = false;
			// 
			// recoverCDPicBox
			// 
			this.recoverCDPicBox.Image = ((System.Drawing.Image)(resources.GetObject("recoverCDPicBox.Image")));
			this.recoverCDPicBox.Location = new System.Drawing.Point(24, 16);
			this.recoverCDPicBox.Name = "recoverCDPicBox";
			this.recoverCDPicBox.Size = new System.Drawing.Size(32, 32);
			this.recoverCDPicBox.TabIndex = 16;
			this.recoverCDPicBox.TabStop = false;
			// 
			// summaryPicBox
			// 
			this.summaryPicBox.Image = ((System.Drawing.Image)(resources.GetObject("summaryPicBox.Image")));
			this.summaryPicBox.Location = new System.Drawing.Point(24, 16);
			this.summaryPicBox.Name = "summaryPicBox";
			this.summaryPicBox.Size = new System.Drawing.Size(32, 32);
			this.summaryPicBox.TabIndex = 17;
			this.summaryPicBox.TabStop = false;
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(16, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 23);
			this.label3.TabIndex = 0;
			// 
			// localDiskList
			// 
			this.localDiskList.Alignment = System.Windows.Forms.ListViewAlignment.Left;
			this.localDiskList.AutoArrange = false;
			this.localDiskList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.nameColumn,
																							 this.sizeColumn});
			this.localDiskList.FullRowSelect = true;
			this.localDiskList.HideSelection = false;
			this.localDiskList.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.localDiskList.Location = new System.Drawing.Point(16, 56);
			this.localDiskList.MultiSelect = false;
			this.localDiskList.Name = "localDiskList";
			this.localDiskList.Size = new System.Drawing.Size(504, 184);
			this.localDiskList.SmallImageList = this.diskImageList;
			this.localDiskList.TabIndex = 3;
			this.localDiskList.View = System.Windows.Forms.View.Details;
			this.localDiskList.Click += new System.EventHandler(this.localDiskList_Click);
			// 
			// nameColumn
			// 
			this.nameColumn.Width = 246;
			// 
			// sizeColumn
			// 
			this.sizeColumn.Width = 252;
			// 
			// diskSelectionPage
			// 
			this.diskSelectionPage.BackColor = System.Drawing.SystemColors.Control;
			this.diskSelectionPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.diskSelectionPage.Controls.Add(this.refreshButton);
			this.diskSelectionPage.Controls.Add(this.label3);
			this.diskSelectionPage.Controls.Add(this.localDiskList);
			this.diskSelectionPage.Location = new System.Drawing.Point(0, 64);
			this.diskSelectionPage.Name = "diskSelectionPage";
			this.diskSelectionPage.Size = new System.Drawing.Size(544, 296);
			this.diskSelectionPage.TabIndex = 0;
			// 
			// refreshButton
			// 
			this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.refreshButton.Location = new System.Drawing.Point(40, 248);
			this.refreshButton.Name = "refreshButton";
			this.refreshButton.Size = new System.Drawing.Size(88, 23);
			this.refreshButton.TabIndex = 4;
			this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
			// 
			// protectdisk
			// 
			this.AcceptButton = this.nextButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(546, 416);
			this.Controls.Add(this.summaryPicBox);
			this.Controls.Add(this.recoverCDPicBox);
			this.Controls.Add(this.schedulePicBox);
			this.Controls.Add(this.backupLoginPicBox);
			this.Controls.Add(this.protectDiskPicBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.backButton);
			this.Controls.Add(this.titleName);
			this.Controls.Add(this.diskSelectionPage);
			this.Controls.Add(this.backupLocationPage);
			this.Controls.Add(this.backupSchedulePage);
			this.Controls.Add(this.recoveryPage);
			this.Controls.Add(this.summaryPage);
			this.Controls.Add(this.backupLocationPicBox);
			this.Controls.Add(this.existingBackupPage);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "protectdisk";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.protectdisk_Load);
			this.backupLocationPage.ResumeLayout(false);
			this.existingBackupPage.ResumeLayout(false);
			this.backupSchedulePage.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.recoveryPage.ResumeLayout(false);
			this.summaryPage.ResumeLayout(false);
			this.diskSelectionPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Reads or writes currentStepPage without redrawing. A caller that sets it follows with
		/// updatePanel, as protectdisk_Load does.
		/// </summary>
		public Page_Step pageSet
		{
			get 
			{
				return currentStepPage;
			}
			set
			{
				currentStepPage = value;
			}
		}

		/// <summary>
		/// Draws the panel for currentStepPage when moving forward and loads the data a page needs
		/// on entry. The disk-selection and recovery cases can change currentStepPage and call this
		/// method again, so when it returns currentStepPage names the page actually shown.
		/// </summary>
		public void updatePanel()
		{
			switch (currentStepPage)
			{
				case Page_Step.DISK_SELECTION_PAGE:
					this.protectDiskPicBox.Visible =true;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					// Holds the number of eligible disks. 0 covers both an empty list and a failed
					// query.
					localDiskCount=getLocalDiskInfo(0);
					// With a single disk the selection page is skipped: the disk is taken and the
					// next page is chosen and drawn recursively.
					if(localDiskCount==1)
					{
						// Index 0 is the only entry here, because the count equals disks.Length.
						selectedLocalDisk=disks[0];
						getServerListInfo(ref isNoServerAvailable);
						bool hasMirrorDisk=false;
						chooseAvailableMirror(ref hasMirrorDisk);
						if(hasMirrorDisk)
						{
							this.currentStepPage = Page_Step.BACKUP_EXSITING_MIRROR;
						}
						else
						{
							isMirrorDiskAvailable=false;
							this.currentStepPage = Page_Step.BACKUP_LOCATION_PAGE;
						}
						// The recursive call draws the page chosen above. Because startStepPage is
						// still NONE on the first draw, that page becomes the start page and Back
						// is hidden on it.
						updatePanel();
						break;
					}
					else if(localDiskCount==0)
					{
						// No eligible disk: warn and close the wizard.
						MessageBox.Show(this,GlobalCaller.g_language.getValue("NoDiskProtect"),GlobalCaller.g_language.getValue("Warning"),
							MessageBoxButtons.OK,MessageBoxIcon.Warning);
						// cancelClick is still true at this point, so the caller sees the wizard
						// as cancelled.
						this.Close();
						break;
					}
					// Rows follow the order refreshDiskListView added them, so row 0 is either a
					// whole-disk entry or a "Disk N" header placed before its first partition.
					localDiskList.Items[0].Selected=true;
					// This is only a default. onNext replaces it through checkLocalDisk with the
					// disk whose name matches the selected row.
					selectedLocalDisk=disks[0];
					titleName.Text=GlobalCaller.g_language.getValue("DiskSelectionTitle");
					diskSelectionPage.Visible=true;
					backupSchedulePage.Visible=false;					
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;					
					// startStepPage records the first page actually shown; updateButtons hides
					// Back there.
					if (startStepPage == Page_Step.NONE)
					{
						startStepPage = Page_Step.DISK_SELECTION_PAGE;
					}
					break;

				case Page_Step.BACKUP_LOCATION_PAGE:
					// Preselecting the first row lets checkServer pass when the user accepts the
					// default. Selection changes update selectedServer through
					// backupListView_SelectedIndexChanged.
					if(backupListView.Items.Count>0)
					{
						backupListView.Items[0].Selected=true;
					}
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=true;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					titleName.Text=GlobalCaller.g_language.getValue("BackLocationTitle");
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=false;
					backupLocationPage.Visible=true;
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;
					protectedDiskLabel.Text=selectedLocalDisk.diskName;
					// With no registered server, the add dialog opens at once.
					if(isNoServerAvailable)
					{
						addButton_Click(this,EventArgs.Empty);
					}
					if (startStepPage == Page_Step.NONE)
					{
						startStepPage = Page_Step.BACKUP_LOCATION_PAGE;
					}
					break;
				case Page_Step.BACKUP_EXSITING_MIRROR:
					// Setting SelectedIndex raises usedMirrorDisk_SelectedIndexChanged, which sets
					// selectedMirrorDisk and selectedServer. This page is entered only when at
					// least one item exists.
					usedMirrorDisk.SelectedIndex=getPreferredDiskIndex();
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= true;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;

					titleName.Text=GlobalCaller.g_language.getValue("LoginTitle");
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=false;					
					backupLocationPage.Visible=false;
					existingBackupPage.Visible=true;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;
					if (startStepPage == Page_Step.NONE)
					{
						startStepPage = Page_Step.BACKUP_EXSITING_MIRROR;
					}
					break;
				case Page_Step.BACKUP_SCHEDULE_PAGE:
					DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
					DateTime dt	= System.DateTime.Now;
					// A 12-hour picker is used when the culture's long time pattern has an AM/PM
					// designator, otherwise a 24-hour picker.
					if(dtfi.LongTimePattern.ToString().IndexOf("tt")>=0)
					{
						dateTime.CustomFormat = "hh:mm tt";
					}
					else
					{
						dateTime.CustomFormat = "HH:mm";
					}
					// The picker shows only hours and minutes. The date part of Value is not used
					// later, because dsGetFirstDailySyncTime takes the date from the system clock.
					dateTime.Value = System.DateTime.Now;
					dateTime.Enabled=true;
					// Entering this page forward resets the time to now and the day to Daily.
					// Going back uses updateBackWardPanel, which keeps the user's choices.
					dayCombo.SelectedIndex=0;
					this.protectDiskPicBox.Visible=false;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=true;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					titleName.Text=GlobalCaller.g_language.getValue("ScheduleTitle");
					locationDiskLabel.Text=selectedLocalDisk.diskName;
					// Reads selectedServer, which was set before this page by either the location
					// list or the reuse combo.
					serverLabel.Text=selectedServer.ServerName;
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=true;					
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;					
					break;
				case Page_Step.RECOVERY_PAGE:
					// With a logged-in server or a reused disk no password is needed, so the page
					// is skipped forward to the summary.
					if((this.selectedServer.IsLogin||isMirrorDiskAvailable))
					{
						this.currentStepPage=Page_Step.SUMMARY_PAGE;
						updatePanel();
					}
					else
					{
                        // Shows this computer's host name, from Dns.GetHostName, in userNameLabel.
                        userNameLabel.Text = Dns.GetHostName();
						this.protectDiskPicBox.Visible =false;
						this.backupLoginPicBox.Visible=false;
						this.backupLoginPicBox.Visible= false;
						this.schedulePicBox.Visible=false;
						this.recoverCDPicBox.Visible=true;
						this.summaryPicBox.Visible=false;
						titleName.Text=GlobalCaller.g_language.getValue("RecoveryCDTitle");
						diskSelectionPage.Visible=false;
						backupSchedulePage.Visible=false;
						backupLocationPage.Visible=false;
						existingBackupPage.Visible=false;
						recoveryPage.Visible=true;
						summaryPage.Visible=false;
					}
					break;
				case Page_Step.SUMMARY_PAGE:
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=true;
					titleName.Text=GlobalCaller.g_language.getValue("SummaryTitle");
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=false;					
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=true;
					// The summary is rebuilt from the current selections on every forward visit.
					updateSummaryList();
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Key of the disk chosen for protection. After Cancel it is the key of a default DS_DISK.
		/// </summary>
		public DSKEY_DISK getProtectDiskKey()
		{
			return this.selectedLocalDisk.diskKey;
		}

		/// <summary>
		/// Checks the current page and chooses the next one, then redraws through updatePanel. A
		/// return inside the switch skips the redraw and leaves the page as it is, while a break
		/// redraws. On the summary page it moves to ENABLE_DISK, which updatePanel ignores and
		/// updateButtons turns into the finishing dialog.
		/// </summary>
		public void onNext()
		{
			switch (currentStepPage)
			{	
				case Page_Step.DISK_SELECTION_PAGE:
					// checkLocalDisk returns false only when no row is selected. In that case the
					// break below still redraws the disk page.
					if (checkLocalDisk())
					{
						bool hasMirrorDisk=false;
						// An empty size column marks a "Disk N" header row, which cannot be
						// protected.
						if(localDiskList.SelectedItems[0].SubItems[1].Text=="")
						{
							MessageBox.Show(this,GlobalCaller.g_language.getValue("CannotProtectDiskMsg"),
								GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
							break;
						}
						// The server list must be loaded before chooseAvailableMirror, which
						// filters mirrors by it.
						getServerListInfo(ref isNoServerAvailable);
						chooseAvailableMirror(ref hasMirrorDisk);
						if(hasMirrorDisk)
						{
							this.currentStepPage = Page_Step.BACKUP_EXSITING_MIRROR;
						}
						else
						{
							isMirrorDiskAvailable=false;
							currentStepPage = Page_Step.BACKUP_LOCATION_PAGE;
						}
					}
					break;

				case Page_Step.BACKUP_LOCATION_PAGE:
					if (checkServer() == false)
					{
						return;
					}
					// Only servers already logged in are tested. A failed test keeps the user on
					// this page.
					if(selectedServer.IsLogin)
					{
						if (checkConnected() == false)
						{
							// Staying here still goes through updatePanel for this page, which
							// selects the first row again.
							currentStepPage = Page_Step.BACKUP_LOCATION_PAGE;
						}
						else
						{
							currentStepPage = Page_Step.BACKUP_SCHEDULE_PAGE;
						}
					}
					else
					{
						currentStepPage = Page_Step.BACKUP_SCHEDULE_PAGE;
					}
					break;
				case Page_Step.BACKUP_EXSITING_MIRROR:
					// Reusing a disk that was not a previous mirror but has snapshots needs
					// confirmation. Declining keeps the user on this page. The snapshots are
					// cleared only when finishing, and only for the disk confirmed last.
					this.isKillSnapshot=false;
					if(selectedMirrorDisk.isPreviousMirror==0 && this.reuseDisk.Checked)
					{
						// The snapshot query is made against the key of the backup disk about to
						// be reused, not the local disk.
						bool hasSnapshot=GlobalCaller.g_apiCaller.isOriginalDiskHasSnapshots(selectedMirrorDisk.diskKey );
						if(hasSnapshot)
						{
							string message=GlobalCaller.g_language.getValue("ReuseDiskInfo");
							// The localized text holds line breaks as the two-character sequence
							// backslash-n. This turns the doubled sequence into a real blank line.
							message=message.Replace("\\n\\n","\n\n");
							if(DialogResult.Yes==MessageBox.Show(this,message,
								GlobalCaller.g_language.getValue("BackupDisk"),MessageBoxButtons.YesNo,
								MessageBoxIcon.Warning ))
							{
								this.isKillSnapshot=true;
							}
							else
							{
								this.isKillSnapshot=false;
								return;
							}
						}
					}
					// The reuse choice becomes isMirrorDiskAvailable, which decides both skipping
					// the recovery page and skipping server setup when finishing.
					this.isMirrorDiskAvailable=this.reuseDisk.Checked;
					nextButton.Enabled=true;
					if(this.createNewDisk.Checked)
					{
						currentStepPage = Page_Step.BACKUP_LOCATION_PAGE;
					}
					else
					{
						currentStepPage = Page_Step.BACKUP_SCHEDULE_PAGE;
					}
					break;
				case Page_Step.BACKUP_SCHEDULE_PAGE:
					if (dayCombo.SelectedIndex == -1)
					{
						MessageBox.Show(this, GlobalCaller.g_language.getValue("ChooseSchedule"), 
							GlobalCaller.g_language.getValue("BackSchedule"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
					// updatePanel may pass over the recovery page to the summary when no password
					// is needed.
					currentStepPage = Page_Step.RECOVERY_PAGE;
					break;
				case Page_Step.RECOVERY_PAGE:
					if (checkRecoveryPassword())
					{
						currentStepPage = Page_Step.SUMMARY_PAGE;
					}
					break;
				case Page_Step.SUMMARY_PAGE:
					// nextButton_Click calls updateButtons right after this, and that opens the
					// progress dialog for ENABLE_DISK.
					currentStepPage = Page_Step.ENABLE_DISK;
					break;
				default:
					break;
			}
			updatePanel();
		}

		/// <summary>
		/// Picks the previous page, following onNext's branches in reverse, then redraws with
		/// updateBackWardPanel so that entered values are kept. On the disk page and on ENABLE_DISK
		/// the page stays unchanged.
		/// </summary>
		public void onBack()
		{
			switch (currentStepPage)
			{	
				case Page_Step.BACKUP_LOCATION_PAGE:
					// createNewDisk can only be checked on the existing-mirror page, so a checked
					// box is read as coming from that page. Otherwise the disk page led here
					// directly.
					if(createNewDisk.Checked)
					{
						this.currentStepPage=Page_Step.BACKUP_EXSITING_MIRROR;
					}
					else
					{
						currentStepPage = Page_Step.DISK_SELECTION_PAGE;
					}
					break;

				case Page_Step.BACKUP_EXSITING_MIRROR:
					currentStepPage = Page_Step.DISK_SELECTION_PAGE;
					break;
				case Page_Step.BACKUP_SCHEDULE_PAGE:
					// Goes back to the existing-mirror page only when a disk is being reused. A
					// new disk came through the location page.
					if(this.isMirrorDiskAvailable&&!createNewDisk.Checked)
					{
						this.currentStepPage=Page_Step.BACKUP_EXSITING_MIRROR;
					}
					else
					{
						currentStepPage = Page_Step.BACKUP_LOCATION_PAGE;
					}
					break;
				case Page_Step.RECOVERY_PAGE:
					currentStepPage = Page_Step.BACKUP_SCHEDULE_PAGE;
					break;
				case Page_Step.SUMMARY_PAGE:
					currentStepPage = Page_Step.RECOVERY_PAGE;
					break;
				case Page_Step.DISK_SELECTION_PAGE:
					break;
				case Page_Step.ENABLE_DISK:
					break;
				default:
					break;
			}
			updateBackWardPanel();
		}

		/// <summary>
		/// Clears the snapshots of the reused backup disk. On a failure code it shows the formatted
		/// error and returns false, which makes enablePolicyProgress stop.
		/// </summary>
		private bool deleteMirrorDiskSnapshot()
		{
			int iRet= GlobalCaller.g_apiCaller.clearOriginalDiskSnapshots(selectedMirrorDisk.diskKey);
			if(iRet!=DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg="";
				GlobalCaller.g_apiCaller.formatErrMsg(iRet,ref errMsg);
				// Messages during finishing use enableDisk as owner so they appear above the
				// progress dialog.
				MessageBox.Show(enableDisk,errMsg,GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}
			else
				return true;
		}
		
		/// <summary>
		/// Sets Back and Next visibility, captions and enabled state for currentStepPage after each
		/// navigation. For ENABLE_DISK it opens the progress dialog modally instead, and the work
		/// runs inside enablePolicyProgress through the dialog's event.
		/// </summary>
		public void updateButtons()
		{
			switch (currentStepPage)
			{
				case Page_Step.DISK_SELECTION_PAGE:
					if (startStepPage == Page_Step.DISK_SELECTION_PAGE)
					{
						backButton.Visible = false;
					}
					else
					{
						backButton.Visible = true;
					}
					nextButton.Text = GlobalCaller.g_language.getValue("NextButton");
					nextButton.Enabled = true;
					// Back is hidden on the disk page whatever the check above decided.
					backButton.Visible = false;
					break;

				case Page_Step.BACKUP_LOCATION_PAGE:
					if (startStepPage == Page_Step.BACKUP_LOCATION_PAGE)
					{
						backButton.Visible = false;
					}
					else
					{
						backButton.Visible = true;
					}
					nextButton.Text = GlobalCaller.g_language.getValue("NextButton");
					nextButton.Enabled = true;
					backButton.Enabled = true;
					break;

				case Page_Step.BACKUP_EXSITING_MIRROR:
					if (startStepPage == Page_Step.BACKUP_EXSITING_MIRROR)
					{
						backButton.Visible = false;
					}
					else
					{
						backButton.Visible = true;
					}
					nextButton.Text = GlobalCaller.g_language.getValue("NextButton");
					nextButton.Enabled = true;
					backButton.Enabled = true;
					break;

				case Page_Step.BACKUP_SCHEDULE_PAGE:
					nextButton.Text = GlobalCaller.g_language.getValue("NextButton");
					nextButton.Enabled = true;
					backButton.Visible = true;					
					break;
				case Page_Step.RECOVERY_PAGE:
					recoveryText.Focus();
					nextButton.Text = GlobalCaller.g_language.getValue("NextButton");
					// Here only the first field's length is checked.
					if ( (recoveryText.Text.Length > 11) && (recoveryText.Text.Length < 17) )
					{
						nextButton.Enabled = true;
					}
					else
					{
						nextButton.Enabled = false;
					}
					backButton.Enabled = true;
					break;
				case Page_Step.SUMMARY_PAGE:
					// On the summary page Next shows the finish caption, and pressing it moves to
					// ENABLE_DISK.
					nextButton.Text = GlobalCaller.g_language.getValue("FinishButton");
					nextButton.Enabled=true;
					nextButton.Focus();
					backButton.Enabled = true;
					break;
				case Page_Step.ENABLE_DISK:
					// The handler is attached before ShowDialog because ShowDialog blocks until
					// the dialog closes.
					enableDisk = new EnableProgressBar();
					enableDisk.EnablePolicyEvent +=new EnableProgressBar.EnablePolicyProcess(enablePolicyProgress);
					string _title=GlobalCaller.g_language.getValue("CreateProtection");
					enableDisk.setDlgTitle(_title);
					enableDisk.setProgressBarValue(0,100);
					enableDisk.ProgressCategory=DisplayCurrentDlg.ENABLE_DISK;
					enableDisk.ShowDialog();
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Runs the finishing steps in order: log in, set the server flag, enable the protocol, set
		/// the recovery password, allocate, locate the new mirror, enable mirroring. Any failure
		/// closes both the progress dialog and this form with cancelClick left true.
		/// </summary>
		public void enablePolicyProgress()
		{
			try
			{
				enableDisk.setProgress(GlobalCaller.g_language.getValue("LoginServer"),10);
				// A new backup disk needs the full server setup. Reusing a disk skips it and at
				// most clears that disk's snapshots.
				if(!isMirrorDiskAvailable)
				{
					// Login and the server flag apply only to servers outside the registry.
					// Servers read from the registry, and the server holding a reused disk,
					// already have IsLogin set to true.
					if(!selectedServer.IsLogin)
					{
						if(!loginServer())
						{
							enableDisk.Close();
							this.cancelClick=true;
							this.Close();
							return ;
						}
						else
						{
							if(!setIPModeFlag())
							{
								enableDisk.Close();
								this.cancelClick=true;
								this.Close();
								return ;
							}
						}
					}
					enableDisk.setProgress(GlobalCaller.g_language.getValue("EnableProtocol"),20);
					if(!selectedServer.IsEnableProtocol)
					{
						if(enableProtocol()==false)
						{
							enableDisk.Close();
							this.Close();
							this.cancelClick=true;
							return ;
						}
						else
						{
							selectedServer.setISCSISetting(selectedServer.getISCSISetting());
						}
					}
					enableDisk.setProgress(GlobalCaller.g_language.getValue("SetRecoveryCD"),30);
					// The password is set only for servers that were not logged in. The recovery
					// page is shown only in that case too.
					if(!selectedServer.IsLogin)
					{
						
							if (setPassword() == false)
							{
								enableDisk.Close();
								this.Close();
								this.cancelClick=true;
								return ;
							}
					}
					enableDisk.setProgress(GlobalCaller.g_language.getValue("AllocateDisk"),30);
				
					if(allocateDisk()==false)
					{
						enableDisk.Close();
						this.Close();
						this.cancelClick=true;
						return ;
					}
					// This stays false unless setMirrorDisk finds the allocated disk. A failed or
					// skipped query inside setMirrorDisk also leaves it false, so every such case
					// ends in the AllocateFail message.
					bool isAllocateSucceed=false;
					enableDisk.setProgress(GlobalCaller.g_language.getValue("SetMirrorDisk"),60);
					// allocateDisk stored the new disk number in selectedMirrorDiskNum.
					// setMirrorDisk looks that number up among eligible mirrors to fill
					// selectedMirrorDisk.
					setMirrorDisk(selectedMirrorDiskNum,ref isAllocateSucceed);
					if (isAllocateSucceed == false)
					{
						MessageBox.Show(enableDisk, GlobalCaller.g_language.getValue("AllocateFail"), 
							GlobalCaller.g_language.getValue("AllocateFailTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						enableDisk.Close();
						this.cancelClick=true;
						this.Close();						
						return ;
					}
				}
				else if(isKillSnapshot)
				{
					// isKillSnapshot was set only after the user confirmed on the existing-mirror
					// page.
					enableDisk.setProgress(GlobalCaller.g_language.getValue("DeleteMirrorSnapshot"),50);
					if(!deleteMirrorDiskSnapshot())
					{
						enableDisk.Close();
						this.Close();
						this.cancelClick=true;
						return;
					}
				}
				enableDisk.setProgress(GlobalCaller.g_language.getValue("EnableDisk"),80);
				if (enableMirrorDisk() == false)
				{
					enableDisk.Close();
					this.Close();
					this.cancelClick=true;
					return ;
				}
				// cancelClick becomes false only here, after mirroring was enabled, so ClickCancel
				// reports success only on this path.
				cancelClick=false;
				enableDisk.setProgress(GlobalCaller.g_language.getValue("Finish"),100);
				enableDisk.Close();
				this.Close();
				return ;
			}
			catch(Exception except)
			{
				// An exception from any step shows its message here, and cancelClick stays true,
				// so ClickCancel reports that the wizard did not finish.
				MessageBox.Show(this, except.Message, GlobalCaller.g_language.getValue("Warning"), 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				cancelClick=true;
			}
		}

		/// <summary>
		/// Draws the panel for currentStepPage when moving back. Unlike updatePanel it reloads
		/// nothing and resets no input, so the disk list, server list, schedule and passwords keep
		/// what the user entered.
		/// </summary>
		private void updateBackWardPanel()
		{
			switch (currentStepPage)
			{
				case Page_Step.DISK_SELECTION_PAGE:
					// A single eligible disk means this page was skipped going forward, so the
					// panels are left as they are.
					if(this.localDiskCount==1)
					{
						break;
					}
					this.protectDiskPicBox.Visible =true;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					titleName.Text=GlobalCaller.g_language.getValue("DiskSelectionTitle");
					diskSelectionPage.Visible=true;
					backupSchedulePage.Visible=false;
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;
					break;
				// No row is preselected here, so the server row the user picked earlier stays
				// selected.
				case Page_Step.BACKUP_LOCATION_PAGE:
					
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=true;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					titleName.Text=GlobalCaller.g_language.getValue("BackLocationTitle");
					protectedDiskLabel.Text=selectedLocalDisk.diskName;
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=false;
					backupLocationPage.Visible=true;
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;
					break;
				case Page_Step.BACKUP_EXSITING_MIRROR:
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= true;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					titleName.Text=GlobalCaller.g_language.getValue("LoginTitle");
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=false;					
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=true;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;
					break;
				case Page_Step.BACKUP_SCHEDULE_PAGE:
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=true;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=false;
					titleName.Text=GlobalCaller.g_language.getValue("ScheduleTitle");
					locationDiskLabel.Text=selectedLocalDisk.diskName;
					serverLabel.Text=selectedServer.ServerName;
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=true;					
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=false;
					break;
				case Page_Step.RECOVERY_PAGE:
					// Matches the forward skip: going back from the summary passes over this page
					// to the schedule.
					if((selectedServer.IsLogin||isMirrorDiskAvailable))
					{
						this.currentStepPage=Page_Step.BACKUP_SCHEDULE_PAGE;
						updateBackWardPanel();
					}
					else
					{
						this.protectDiskPicBox.Visible =false;
						this.backupLoginPicBox.Visible=false;
						this.backupLoginPicBox.Visible= false;
						this.schedulePicBox.Visible=false;
						this.recoverCDPicBox.Visible=true;
						this.summaryPicBox.Visible=false;
						titleName.Text=GlobalCaller.g_language.getValue("RecoveryCDTitle");
						diskSelectionPage.Visible=false;
						backupSchedulePage.Visible=false;
						backupLocationPage.Visible=false;
						existingBackupPage.Visible=false;
						recoveryPage.Visible=true;
						summaryPage.Visible=false;
					}
					break;
				case Page_Step.SUMMARY_PAGE:
					this.protectDiskPicBox.Visible =false;
					this.backupLoginPicBox.Visible=false;
					this.backupLoginPicBox.Visible= false;
					this.schedulePicBox.Visible=false;
					this.recoverCDPicBox.Visible=false;
					this.summaryPicBox.Visible=true;
					titleName.Text=GlobalCaller.g_language.getValue("SummaryTitle");
					diskSelectionPage.Visible=false;
					backupSchedulePage.Visible=false;					
					backupLocationPage.Visible=false;	
					existingBackupPage.Visible=false;
					recoveryPage.Visible=false;
					summaryPage.Visible=true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Queries eligible local disks, fills disks and localDiskList, and returns the number of
		/// entries in disks. forceRefresh is passed through to getDiskInfo: updatePanel passes 0
		/// and the Refresh button passes 1. On a failed query or an empty native list it returns 0
		/// and leaves disks as it was.
		/// </summary>
		private int getLocalDiskInfo(int forceRefresh)
		{
			DS_DISKLIST diskList = new DS_DISKLIST();
			int ret = GlobalCaller.g_apiCaller.getDiskInfo(DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLE, 
				System.IntPtr.Zero, 0, forceRefresh, ref  diskList);
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
				return 0;
			}			
			if (diskList.nCount == 0)
			{
				return 0;
			}			
			refreshDiskListView(diskList);
			// freeDiskList must come after refreshDiskListView, which reads the native list.
			GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL);
			// If filtering removed every entry, disks is empty and the result is 0, the same as a
			// failed query, so updatePanel warns and closes.
			return checkLocalDiskNum(disks.Length);
		}

		/// <summary>
		/// Asks the API to set the iSCSI-enable flag for the selected server's address. Any code
		/// other than success makes it return false, and enablePolicyProgress then stops.
		/// </summary>
		private bool setIPModeFlag()
		{
			int iret=0;
			iret = GlobalCaller.g_apiCaller.setServerFlag(selectedServer.ServerIP,(int)ServerFlag.SERVER_FLAG_ENABLE_ISCSI );
			if(iret!=DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errorMessage=GlobalCaller.g_apiCaller.formatIMAErrorMessage(iret);
				return false;
			}
			return true;
		}
		private bool getIPModeFlag(ref int flag)
		{
			int  iret=0;
			iret=GlobalCaller.g_apiCaller.getServerFlag(selectedServer.ServerIP  ,ref flag);
			if(iret!=DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errorMessage=GlobalCaller.g_apiCaller.formatIMAErrorMessage(iret);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns the count unchanged. Callers treat 1 and 0 specially.
		/// </summary>
		private int checkLocalDiskNum(int count)
		{
			if (count == 1)
			{
				return 1;
			}
			else
			{			
				return count;
			}
		}
		/// <summary>
		/// Reads the server registry into serverList and adds each server to backupListView. A
		/// non-zero return code does not stop the method, so the conversion still runs on whatever
		/// the struct holds. With a count of 0 it only sets isNoServer.
		/// </summary>
		public void getServerListInfo(ref bool isNoServer)
		{
			TServerListRegistry servers = new TServerListRegistry();
			int ret = GlobalCaller.g_apiCaller.getServerlist(ref servers);
			if(ret !=0)
			{
				string errMsg=GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
			}		
			serverList=ByteToStructure(servers) ;
			if(serverList.Length ==0)
			{
				isNoServer=true;
				return ;
			}
			updateServerList(serverList);
			
		}
		/// <summary>
		/// The entries lie back to back in serverEntries, each Marshal.SizeOf(ISServerInfo) bytes.
		/// count must not exceed what the byte array holds.
		/// </summary>
		private ISServerInfo[] ByteToStructure(TServerListRegistry serverList)
		{
			// Example: with count 3, entries are read at offsets 0, S and 2S, where S is the
			// marshalled size of ISServerInfo. The bytes are first copied to unmanaged memory
			// because PtrToStructure reads from a pointer, and that block is freed once every
			// entry has been copied out.
			int len=serverList.count ;
			ISServerInfo[] serverInfo=new ISServerInfo[len];
			IntPtr list=Marshal.AllocHGlobal(serverList.serverEntries.Length );
			IntPtr block=list;
			Marshal.Copy(serverList.serverEntries,0,list,serverList.serverEntries.Length);
			for (int i = 0; i < len; i++)
			{	
				serverInfo[i] = (ISServerInfo) Marshal.PtrToStructure(list, typeof(ISServerInfo));
				list= new IntPtr(list.ToInt64() + Marshal.SizeOf(serverInfo[i]));
			}
			Marshal.FreeHGlobal(block);
			return serverInfo;
		}
		/// <summary>
		/// Returns where a new server goes so the list stays ordered by the fourth address byte
		/// only. Example: existing bytes 5, 20, 40 and a new 25 give position 2.
		/// </summary>
		private int  sortByIP(int currentIP)
		{
			// Every call parses the address column of every row again, so every row must hold an
			// address that IPAddress.Parse accepts.
			int itemsCount=this.backupListView.Items.Count;
			int pos=0;
			if(itemsCount!=0)
			{
				int[] ipByte=new int[itemsCount];
				for(int i=0;i<itemsCount;i++)
				{
					string ipAddress=this.backupListView.Items[i].SubItems[1].Text;
					IPAddress ip=IPAddress.Parse(ipAddress);
					byte[] addr=ip.GetAddressBytes();
					ipByte[i]=addr[3];
				}
				// Example: with existing bytes 5 and 20 and a new 20, the loop stops at index 1,
				// so the new row goes before the equal one.
				for(int j=0;j<itemsCount;j++)
				{
					// The position advances past every entry with a smaller byte and stops at the
					// first that is equal or larger.
					if(currentIP > ipByte[j])
					{
						pos=j+1;
					}
					else
					{
						pos=j;
						break;
					}
				}
			}
			else
			{
				pos=0;
			}
			return pos;
		}
		/// <summary>
		/// Servers from the registry count as logged in. The protocol counts as enabled only for
		/// ISCSI_OVER_TCP or ALL_PROTOCAL. Names already in the list are skipped.
		/// </summary>
		public void updateServerList(ISServerInfo[] serversInfo)
		{
		    foreach ( ISServerInfo server in  serversInfo)
			{
				string serverName=server.trueName;
				string serverIP=server.name;
				StorageServer tmpServer=new StorageServer(serverName,serverIP);
				try
				{
					if (isExistingInList(serverName) == false)
					{
						// IPAddress.Parse throws on a malformed address. The catch below shows the
						// message, and the loop goes on with the next server.
						System.Net.IPAddress ip=System.Net.IPAddress.Parse(serverIP);
						byte[] addr=ip.GetAddressBytes();
						int pos=sortByIP(addr[3]);
						// Image 2 of diskImageList is the icon used for server rows, both here and
						// in addButton_Click.
						ListViewItem diskInfo = new ListViewItem(new string[] {serverName, serverIP}, 2);
						tmpServer.IsLogin=true;
						if(server.enabledProtocol==(int)Protocol_Type.ISCSI_OVER_TCP||server.enabledProtocol==(int)Protocol_Type.ALL_PROTOCAL)
						{
							tmpServer.IsEnableProtocol=true;
						}
						else
						{
							tmpServer.IsEnableProtocol=false;
						}
					
						diskInfo.Tag=tmpServer;
						backupListView.Items.Insert(pos,diskInfo);
					}
				}
				catch(Exception except)
				{
					MessageBox.Show(this, except.Message, GlobalCaller.g_language.getValue("Warning"), 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}
		
		/// <summary>
		/// Row indexes do not match indexes in disks, because header rows are inserted between
		/// them. Code that maps a selection back to a disk has to go by name.
		/// </summary>
		public void refreshDiskListView(DS_DISKLIST diskList)
		{
			// Example: disks holding disk 0 as a whole disk and partitions 1 and 2 of disk 1
			// produce four rows: the disk 0 entry, a "Disk 1" header, then the two partitions,
			// each indented.
			getAvailableLocalDisk(diskList);
			localDiskList.Items.Clear();
			int intLastDiskNo = -1;
			
			for (int iCntDisk1 = 0; iCntDisk1 < disks.Length; ++iCntDisk1)
			{
				string[] localDiskInfo = new string[2];
				bool grayout = false;
				parseDisksInfo(disks[iCntDisk1], ref localDiskInfo, ref intLastDiskNo, ref grayout);
				ListViewItem diskInfo = new ListViewItem(localDiskInfo, -1);
				diskInfo.Tag = disks[iCntDisk1];
				localDiskList.Items.Add(diskInfo);
				// The second call reuses localDiskInfo, which the first call set to the header
				// text. Header rows get no Tag.
				if (grayout)
				{
					parseDisksInfo(disks[iCntDisk1], ref localDiskInfo, ref intLastDiskNo, ref grayout);
					// For a new disk's first partition, the row added first is the header and
					// carries the disk as its Tag. The indented partition row added here has no
					// Tag.
					ListViewItem diskInfo1 = new ListViewItem(localDiskInfo, -1);
					localDiskList.Items.Add(diskInfo1);
				}
			}
		}

		/// <summary>
		/// Keeps only disks not flagged as IPStor disks and not LDM volumes, then fills disks.
		/// Whole-disk entries (partition 0) get " All Volumes" added to their name.
		/// </summary>
		private void getAvailableLocalDisk(DS_DISKLIST diskList)
		{
			// All three working arrays are sized to nCount because no filter can keep more entries
			// than that.
			DS_DISK[] diskArr = new DS_DISK[diskList.nCount];
			DS_DISK[] ourDisks = new DS_DISK[diskList.nCount];
			IntPtr diskListPtr = diskList.list;
			DS_DISK[] disksFromDiskList = new DS_DISK[diskList.nCount];
			int ourDiskCount = 0;
			int tmpDiskCount = 0;
			for (int i = 0; i < diskList.nCount; i++)
			{	
					disksFromDiskList[i] = (DS_DISK) Marshal.PtrToStructure(diskListPtr, typeof(DS_DISK));
					if (disksFromDiskList[i].isIPStorDisk != DsApiWrapper.DS_TRUE)
					{
						ourDisks[ourDiskCount] = disksFromDiskList[i];
						ourDiskCount++;
					}
					// Entries lie back to back in native memory, so the pointer moves forward by
					// the marshalled size of DS_DISK.
					diskListPtr = new IntPtr(diskListPtr.ToInt64() + Marshal.SizeOf(disksFromDiskList[i]));
			}
			DS_DISK[] nonIPStorDisks = new DS_DISK[ourDiskCount];
			for (int j = 0; j < ourDiskCount; j++)
			{
				nonIPStorDisks[j] = ourDisks[j];
			}
			// Both branches apply the same LDM rule, so partition number does not change which
			// disks are kept.
			for (int k = 0; k < ourDiskCount; k++)
			{
				if (nonIPStorDisks[k].diskKey.nPartitionNo == 0)
				{
					if (nonIPStorDisks[k].diskSpec.volType != DS_ENUM_VOLUMETYPE.DS_VOLUME_LDM)
					{
						diskArr[tmpDiskCount++] = nonIPStorDisks[k];
					}
				}
				else
				{
					if (nonIPStorDisks[k].diskSpec.volType != DS_ENUM_VOLUMETYPE.DS_VOLUME_LDM)
					{
						diskArr[tmpDiskCount++] = nonIPStorDisks[k];
					}
				}
			}
			disks = new DS_DISK[tmpDiskCount];
			for (int m = 0; m < tmpDiskCount; m++)
			{
				if(diskArr[m].diskKey.nPartitionNo==0)
				{
					// The suffix becomes part of diskName, which checkLocalDisk compares against
					// the row text.
					diskArr[m].diskName+=" All Volumes";
				}
				disks[m] = diskArr[m];
			}
		}

		/// <summary>
		/// Compares only the name column, with an exact, case-sensitive match. Addresses are not
		/// compared.
		/// </summary>
		private bool isExistingInList(string serverName)
		{
			foreach (ListViewItem diskItem in backupListView.Items)
			{
				if (diskItem.SubItems[0].Text == serverName)
				{
					return true;
				}
			}
			return false;
		}

		private void parseDiskName(DS_DISK disksInfo, ref int diskNum, ref int DiskPartNum)
		{
			diskNum = disksInfo.diskNo;
			DiskPartNum = disksInfo.diskKey.nPartitionNo;
		}

		/// <summary>
		/// Builds one list row. A partition whose disk differs from the previous row first yields a
		/// "Disk N" header row with an empty size column and sets grayout. The caller then calls
		/// again: the disk number now matches, so the partition row comes out indented with four
		/// spaces.
		/// </summary>
		private void parseDisksInfo(DS_DISK disksInfo, ref string[] columnsInfo, ref int lastDiskNum, ref bool grayout)
		{
			int intThisDiskNum = -1;
			int intThisDiskPartNum = -1;
			parseDiskName(disksInfo, ref intThisDiskNum, ref intThisDiskPartNum);
			// A whole-disk entry (partition 0) takes neither branch. It is listed unindented under
			// its own name and updates lastDiskNum.
			if (lastDiskNum == intThisDiskNum && intThisDiskPartNum > 0)
			{
				columnsInfo[0] = "    ";
			}
			else if ( (lastDiskNum != intThisDiskNum) && (intThisDiskPartNum > 0))
			{
				// Header rows keep an empty size column. onNext uses that empty column to refuse
				// header rows.
				columnsInfo[0] = "Disk " + intThisDiskNum;
				columnsInfo[1] = "";
				lastDiskNum = intThisDiskNum;
				grayout = true;
				return;
			}
			lastDiskNum = intThisDiskNum;
			// On a fresh array columnsInfo[0] is null here, and concatenation yields just the
			// name.
			columnsInfo[0]+=disksInfo.diskName ;
			columnsInfo[1] = "    ";
			calDiskSize(disksInfo, ref columnsInfo[1]);
		}

		/// <summary>
		/// Size in GiB from sectors times bytes per sector. Below 1 GiB it is shown in whole MiB.
		/// Example: 2,097,152 sectors of 512 bytes give "1.0GB"; 1,048,576 give "512MB".
		/// </summary>
		public void calDiskSize(DS_DISK disksInfo,ref string diskSize)
		{
			// The product is computed in double, so large sector counts do not overflow.
			// Convert.ToInt32 rounds to the nearest whole number, so 1023.6 MiB, still below 1
			// GiB, shows as "1024MB". ToString("F1") uses the current culture's decimal separator.
			long sec = disksInfo.diskSize.sectors;
			long byteCount = disksInfo.diskSize.bytesPerSector;
			double GBytes = (double) sec * (double) byteCount / (1024.0 * 1024.0 * 1024.0);
			System.Text.StringBuilder strTmp = new System.Text.StringBuilder();
			if (GBytes < 1.0)
			{
				GBytes = GBytes * 1024;
				strTmp.Append(Convert.ToInt32(GBytes));
				strTmp.Append("MB");
			}
			else
			{
				strTmp.Append(GBytes.ToString("F1"));
				strTmp.Append("GB");
			}
			diskSize = strTmp.ToString();
		}

		/// <summary>
		/// Returns true when the API caller reports no connection. The mirror queries then return
		/// ErrorStatus.SERVICE_CRASH without querying.
		/// </summary>
		private bool checkService()
		{
			if (GlobalCaller.g_apiCaller.isNoConnection)
			{
				isNoConnect = true;
			}
			else
			{
				isNoConnect = false;
			}
			return isNoConnect;
		}

		/// <summary>
		/// Looks up the disk just allocated among mirrors eligible for the local disk.
		/// isAllocateSuccessfully stays as passed in when nothing matches.
		/// </summary>
		private int setMirrorDisk(int mirrorDiskNum,ref bool isAllocateSuccessfully)
		{
			DS_DISKLIST diskList = new DS_DISKLIST();
			// The key is copied into unmanaged memory because getDiskInfo takes it as a pointer.
			// Every return path below frees it.
			IntPtr diskKeyPtr =	Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSKEY_DISK)));
			Marshal.StructureToPtr(this.selectedLocalDisk.diskKey, diskKeyPtr, false);
			if (checkService())
			{
				Marshal.FreeHGlobal(diskKeyPtr);
				return ErrorStatus.SERVICE_CRASH;
			}
			// The 1 in the fourth position matches the argument getLocalDiskInfo fills from
			// forceRefresh.
			int ret = GlobalCaller.g_apiCaller.getDiskInfo(DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLEMIRSPART, diskKeyPtr, 1, 1, ref diskList);
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				Marshal.FreeHGlobal(diskKeyPtr);
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
				return ret;
			}			
			IntPtr ptr1 = diskList.list;
			DS_DISK[] disktemp = new DS_DISK[diskList.nCount];
			for (int i = 0; i < diskList.nCount; i++)
			{	
				disktemp[i] = (DS_DISK) Marshal.PtrToStructure(ptr1, typeof(DS_DISK));
				// The match requires the allocated disk number together with the same three flags
				// that chooseAvailableMirror requires of reusable disks.
				if (disktemp[i].diskNo == mirrorDiskNum && 
					disktemp[i].isIPStorDisk == DsApiWrapper.DS_TRUE && 
					disktemp[i].diskProp.vscSupported == DsApiWrapper.DS_TRUE && 
					disktemp[i].diskProp.snapshotEnabled == DsApiWrapper.DS_TRUE)
				{
					this.selectedMirrorDisk= disktemp[i];
					isAllocateSuccessfully = true;
					break;
				}
				ptr1 = new IntPtr(ptr1.ToInt64() + Marshal.SizeOf(disktemp[i]));
			}
			Marshal.FreeHGlobal(diskKeyPtr);
			// The structs were copied out with PtrToStructure before the native list is freed.
			GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL);
			return ret;
		}
		/// <summary>
		/// Writes localized texts from g_language into the captioned controls and fills dayCombo.
		/// Both constructors call it once, after InitializeComponent.
		/// </summary>
		public void updateUIText()
		{
			backButton.Text=GlobalCaller.g_language.getValue("BackButton");
			nextButton.Text=GlobalCaller.g_language.getValue("NextButton");
			cancelButton.Text=GlobalCaller.g_language.getValue("CancelButton");
			removeButton.Text=GlobalCaller.g_language.getValue("RemoveButton");
			addButton.Text=GlobalCaller.g_language.getValue("AddButton");
			label18.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel18");
			computerNameColumn.Text=GlobalCaller.g_language.getValue("ProtectDlgListColumn1");
			IPColumn.Text=GlobalCaller.g_language.getValue("ProtectDlgListColumn2");
			label1.Text=GlobalCaller.g_language.getValue("ProtectionLabel");
			label2.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel2");
			createNewDisk.Text=GlobalCaller.g_language.getValue("ProtectDlgratio2");
			reuseDisk.Text=GlobalCaller.g_language.getValue("ProtectDlgratio1");
			label4.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel4");

			groupBox1.Text=GlobalCaller.g_language.getValue("ProtectDlgGroupBox1");
			backupNowCheckBox.Text=GlobalCaller.g_language.getValue("ProtectDlgCheckBox1");
			label5.Text=GlobalCaller.g_language.getValue("UserNameLabel");
			label13.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel13");
			label15.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel15");
			label11.Text=GlobalCaller.g_language.getValue("ServerLocation");
			label10.Text=GlobalCaller.g_language.getValue("ProtectionLabel");
			label16.Text=GlobalCaller.g_language.getValue("RecCDLabel4");
			label14.Text=GlobalCaller.g_language.getValue("RecCDLabel3");
			label12.Text=GlobalCaller.g_language.getValue("RecCDLabel5");
			label17.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel17");
			label3.Text=GlobalCaller.g_language.getValue("ProtectDlgLabel3");
			nameColumn.Text=GlobalCaller.g_language.getValue("ProtectDlgListColumn3");
			sizeColumn.Text=GlobalCaller.g_language.getValue("ProtectDlgListColumn4");
			refreshButton.Text=GlobalCaller.g_language.getValue("RefreshButton");
			// Order matters: index 0 is Daily, 1..7 are Monday..Sunday to match calculateDays, and
			// the last (index 8) is no schedule. populateEnablePara and updateSummaryList test
			// these indexes.
			this.dayCombo.Items.AddRange(new object[]{GlobalCaller.g_language.getValue("Daily"),
														  GlobalCaller.g_language.getValue("Monday"),
														  GlobalCaller.g_language.getValue("Tuesday"),
														  GlobalCaller.g_language.getValue("Wednesday"),
														  GlobalCaller.g_language.getValue("Thursday"),
														  GlobalCaller.g_language.getValue("Friday"),
														  GlobalCaller.g_language.getValue("Saturday"),
														  GlobalCaller.g_language.getValue("Sunday"),
														  GlobalCaller.g_language.getValue("NoSchedule")});
		}

		/// <summary>
		/// Fills usedMirrorDisk and reUseDisks with reusable disks. A disk qualifies if it is an
		/// IPStor disk with VSC and snapshots enabled and lives on a server in serverList.
		/// hasMirrorDisk is only ever set to true, so callers start it at false.
		/// </summary>
		private int chooseAvailableMirror(ref bool hasMirrorDisk)
		{
			// Returns the getDiskInfo code or SERVICE_CRASH. Both callers ignore the return value
			// and rely on hasMirrorDisk.
			DS_DISKLIST diskList = new DS_DISKLIST();
			IntPtr diskKeyPtr =	Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSKEY_DISK)));
			Marshal.StructureToPtr(this.selectedLocalDisk.diskKey, diskKeyPtr, false);
			if (checkService())
			{
				Marshal.FreeHGlobal(diskKeyPtr);
				return ErrorStatus.SERVICE_CRASH;
			}
			int ret = GlobalCaller.g_apiCaller.getDiskInfo(DS_ENUM_DISKSFILTER.DS_DFILTER_ELIGIBLEMIRSPART, diskKeyPtr, 255, 0, ref diskList);
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
				Marshal.FreeHGlobal(diskKeyPtr);
				return ret;
			}			
			IntPtr ptr1 = diskList.list;
			DS_DISK[] disktemp = new DS_DISK[diskList.nCount];
			reUseDisks = new DS_DISK[diskList.nCount];
			// The combo is cleared on every call, so choosing another local disk replaces the list
			// of reusable disks.
			this.usedMirrorDisk.Items.Clear();
			int iCntWritableDisk=0;
			for (int i = 0; i < diskList.nCount; i++)
			{	
				disktemp[i] = (DS_DISK) Marshal.PtrToStructure(ptr1, typeof(DS_DISK));
				if (disktemp[i].isIPStorDisk == DsApiWrapper.DS_TRUE && 
					disktemp[i].diskProp.vscSupported == DsApiWrapper.DS_TRUE && 
					disktemp[i].diskProp.snapshotEnabled == DsApiWrapper.DS_TRUE)
				{
					string serverName=disktemp[i].svrProp.serverName;
					// serverList must already be loaded. Both callers run getServerListInfo first,
					// and a null list matches nothing.
					if(includeServer(serverName,serverList))
					{
						this.usedMirrorDisk.Items.Add(disktemp[i].diskName);
						// reUseDisks is sized to the full count, but only the first
						// iCntWritableDisk slots are filled. Those slots match usedMirrorDisk item
						// order.
						reUseDisks[iCntWritableDisk++] = disktemp[i];
						hasMirrorDisk = true;
					}
				}
				ptr1 = new IntPtr(ptr1.ToInt64() + Marshal.SizeOf(disktemp[i]));
			}
			
			Marshal.FreeHGlobal(diskKeyPtr);
			GlobalCaller.g_apiCaller.freeDiskList(diskList,(uint)DS_HEAP_FLAGS.DS_HEAP_FLAG_ALL);
			return ret;
		}
		
		/// <summary>
		/// Exact, case-sensitive comparison against each trueName in the list.
		/// </summary>
		private bool includeServer(string servername,ISServerInfo[]list)
		{
			if(list==null)
			{
				return false;
			}
			foreach(ISServerInfo server in list)
			{
				if(server.trueName ==servername)
				{
					return true;
				}
			}
			return false;
		}		

		/// <summary>
		/// Finds the selected disk by matching the row text against diskName, because row indexes
		/// do not line up with disks. With no match, selectedLocalDisk keeps its previous value and
		/// the method still returns true.
		/// </summary>
		private bool checkLocalDisk()
		{
			if (localDiskList.SelectedIndices.Count == 0)
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("DiskSelected"), 
					GlobalCaller.g_language.getValue("DiskTitle"), MessageBoxButtons.OK);
				return false;
			}
			else
			{
				foreach (DS_DISK diskOne in disks)
				{
					string tmpDiskStr = localDiskList.SelectedItems[0].SubItems[0].Text;
					// Partition rows start with the four-space indent from parseDisksInfo.
					// Substring(4) removes exactly that before comparing.
					if (localDiskList.SelectedItems[0].SubItems[0].Text[0] == ' ')
					{
						tmpDiskStr=tmpDiskStr.Substring(4);
					}
					if (tmpDiskStr == diskOne.diskName)
					{	
						selectedLocalDisk = diskOne;
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Checks only that a server row is selected. selectedServer was already taken from that
		/// row by the selection handler.
		/// </summary>
		private bool checkServer()
		{
			if (backupListView.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("ServerSelected"), 
					GlobalCaller.g_language.getValue("ServerTitle"), MessageBoxButtons.OK);
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// The iSCSI-service-not-running code gets its own localized text, and other codes go
		/// through formatIMAErrorMessage. enableProtocol and allocateDisk report errors the same
		/// way.
		/// </summary>
		private bool loginServer()
		{
			int ret = selectedServer.loginServer();
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg=string.Empty;
				if(ret==ErrorStatus.ERR_ISCMLIB_MS_ISCSI_SERVICE_IS_NOT_RUNNING)
				{
					errMsg=GlobalCaller.g_language.getValue("LOGIN_FAIL_INITIATOR_NOT_RUNNING");
				}
				else
				{
					errMsg=GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
				}
				MessageBox.Show(enableDisk, errMsg, GlobalCaller.g_language.getValue("Warning"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Index of the first disk marked as a previous mirror, else 0. Unfilled reUseDisks slots
		/// have isPreviousMirror 0, so they are never chosen.
		/// </summary>
		private int getPreferredDiskIndex()
		{
			int preferredDiskIndex=0;
			for(int i=0;i<this.reUseDisks.Length;i++)
			{
				if(reUseDisks[i].isPreviousMirror==1)
				{
					preferredDiskIndex=i;
					break;
				}
			}
			return preferredDiskIndex;
		}
		
		private bool enableProtocol()
		{
			int ret = selectedServer.enableProtocol();
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg = string.Empty;
				if(ret==ErrorStatus.ERR_ISCMLIB_MS_ISCSI_SERVICE_IS_NOT_RUNNING)
				{
					errMsg=GlobalCaller.g_language.getValue("LOGIN_FAIL_INITIATOR_NOT_RUNNING");
				}
				else
				{
					errMsg=GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
				}
				MessageBox.Show(enableDisk, errMsg, GlobalCaller.g_language.getValue("Warning"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		private bool allocateDisk()
		{ 
			// Requested size is the local disk's sector count. A partition gets
			// Alloc_Partition_Extrasectors more. Example: a partition of 1,000,000 sectors asks
			// for 1,000,064.
			int tempSectors = (int) this.selectedLocalDisk.diskSize.sectors;
			if(this.selectedLocalDisk.diskKey.nPartitionNo>0) 
				tempSectors += Alloc_Partition_Extrasectors;
			//get server ip
			string serverIP=selectedServer.ServerIP ;
			nextButton.Enabled=false;
			// On success the new disk's number is written into selectedMirrorDiskNum.
			// setMirrorDisk later matches that number against diskNo.
			int ret=selectedServer.allocateDisk(tempSectors,ref this.selectedMirrorDiskNum);
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg = string.Empty;
				if(ret==ErrorStatus.ERR_ISCMLIB_MS_ISCSI_SERVICE_IS_NOT_RUNNING)
				{
					errMsg=GlobalCaller.g_language.getValue("LOGIN_FAIL_INITIATOR_NOT_RUNNING");
				}
				else
				{
					errMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
				}
				MessageBox.Show(enableDisk, errMsg, GlobalCaller.g_language.getValue("Warning"),
							  MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		/// <summary>
		/// On mismatch both fields are cleared, so Next is disabled again through the TextChanged
		/// handlers.
		/// </summary>
		private bool checkRecoveryPassword()
		{
			// Exact comparison. The length rule was already enforced by the TextChanged handlers
			// before Next could be pressed.
			if (recoveryText.Text != reRecoveryText.Text)
			{
				MessageBox.Show(this, GlobalCaller.g_language.getValue("SamePassword"), 
					GlobalCaller.g_language.getValue("RecoveryCD"), MessageBoxButtons.OK);
				reRecoveryText.Text = "";
				recoveryText.Text = "";
				return false;
			}
			return true;

		}

		/// <summary>
		/// Returns true if the test succeeds, or if code 847 is followed by a login probe that does
		/// not return 923. In the second case the server is switched to not logged in, so finishing
		/// will log in, enable the protocol and ask for a recovery password.
		/// </summary>
		private bool checkConnected()
		{
			int ret=0;
			ret=selectedServer.testConnection();
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				// A code of -1 from testConnection gets its own message. Other codes are told
				// apart through ErrorStatus constants.
				if(ret==-1)
				{
					MessageBox.Show(this, GlobalCaller.g_language.getValue("IMAInvalid"), GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				if (ret == ErrorStatus.ERR_ISCMLIB_CONNECT_FAILED)
				{
					MessageBox.Show(this, GlobalCaller.g_language.getValue("ConnectionFail"), GlobalCaller.g_language.getValue("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				if(ErrorStatus.ERR_ISCMLIB_RPC_AUTHERROR==ret)
				{
					string serverName=selectedServer.ServerIP;
					TAuthInfo tmpAuthInfo=new TAuthInfo();
					tmpAuthInfo.userName="backupuser";
					tmpAuthInfo.password="YOUR_PASSWORD_HERE";
					// The probe result decides: only ERR_ISCMLIB_AUTH_CLIENT_FAILED stops here,
					// and success or any other code leads to the else branch.
					int iret=GlobalCaller.g_apiCaller.checkLogin(serverName,11576,tmpAuthInfo);
					if(iret != 0 && iret == ErrorStatus.ERR_ISCMLIB_AUTH_CLIENT_FAILED)
					{
						string errorMessage=GlobalCaller.g_apiCaller.formatIMAErrorMessage(iret);
						MessageBox.Show(this,errorMessage, GlobalCaller.g_language.getValue("Warning"),
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return false;
					}
					else
					{
						// Clearing these flags sends the wizard through the recovery page and the
						// full server setup.
						selectedServer.IsLogin=false;
						selectedServer.IsEnableProtocol =false;
					}
				}
				else
				{
					string errMsg=GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
					MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		private bool setPassword()
		{
			// Sends the first field's text. checkRecoveryPassword has already made both fields
			// equal.
			int ret=selectedServer.setRecoveryCDPassword(recoveryText.Text);
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(ret);
				MessageBox.Show(enableDisk, errMsg, GlobalCaller.g_language.getValue("Warning"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}
	
		/// <summary>
		/// Rebuilds the four summary lines from scratch. Example: Monday at 09:00 with Backup now
		/// checked gives a schedule line made of the BackupSchedule text, the Monday entry, the At
		/// text and the picker's text.
		/// </summary>
		private void updateSummaryList()
		{
			int length = this.summaryListBox.Items.Count;
			for(int i=length-1;i>=0;i--)
			{
				this.summaryListBox.Items.RemoveAt(i);
			}
			string protectDisk = GlobalCaller.g_language.getValue("ProtectedDisk");
			protectDisk = System.String.Format(protectDisk, this.selectedLocalDisk.diskName);
			string locationDisk = GlobalCaller.g_language.getValue("ServerLocationInSammary"); 
			locationDisk = System.String.Format(locationDisk, this.selectedServer.ServerName);

			string backupSchedule = GlobalCaller.g_language.getValue("BackupSchedule");
			backupSchedule = backupSchedule + this.dayCombo.Text;
			// Index 8, no schedule, shows no time.
			if(this.dayCombo.SelectedIndex != 8)
			{
				backupSchedule = backupSchedule + GlobalCaller.g_language.getValue("At");
				backupSchedule = backupSchedule + this.dateTime.Text;
			}
			string backupNow = GlobalCaller.g_language.getValue("BackupNow");
			if(this.backupNowCheckBox.Checked)
			{
				backupNow=System.String.Format(backupNow,GlobalCaller.g_language.getValue("YesText"));
			}
			else
			{
				backupNow=System.String.Format(backupNow,GlobalCaller.g_language.getValue("NoText"));
			}
			this.summaryListBox.Items.Add(protectDisk);
			this.summaryListBox.Items.Add(locationDisk);
			this.summaryListBox.Items.Add(backupSchedule);
			this.summaryListBox.Items.Add(backupNow);
		}

		/// <summary>
		/// Builds the enable-mirror request from fixed periodic-mode settings, the local and mirror
		/// disk keys, and a schedule taken from dayCombo, dateTime and backupNowCheckBox. Times are
		/// time_t values from getCurrentTime and dsGetFirstDailySyncTime.
		/// </summary>
		private DS_ENABLEMIRRORPARAM populateEnablePara()
		{
			DS_ENABLEMIRRORPARAM para = new DS_ENABLEMIRRORPARAM();
			para.copyDataByFileSystem = DsApiWrapper.DS_TRUE;
			para.scanDifference = DsApiWrapper.DS_FALSE;
			para.partitionAllowed = DsApiWrapper.DS_TRUE;
			para.mirrorConfig.diskKey = this.selectedLocalDisk.diskKey;
			para.mirrorConfig.mirrorKey = this.selectedMirrorDisk.diskKey;
			para.mirrorConfig.mode = DS_ENUM_MIRRORMODE.DS_MMODE_PERIODIC;
			para.mirrorConfig.throttleMax = 0;
			para.mirrorConfig.snapshotBeforeSync = DsApiWrapper.DS_FALSE;
			
			// An initial micro-sync is requested only when an existing disk is reused and that
			// disk was marked as a previous mirror.
			if(isMirrorDiskAvailable&&selectedMirrorDisk.isPreviousMirror==DsApiWrapper.DS_TRUE)
			{
				para.initialMicroSync=DsApiWrapper.DS_TRUE;
			}
			else
			{
				para.initialMicroSync=DsApiWrapper.DS_FALSE;
			}
			
			para.mirrorConfig.snapshotAfterSchedule=1;
			para.mirrorConfig.maxSnapshots=4;
			para.mirrorConfig.postInitialMicroSync=DsApiWrapper.DS_TRUE;
			para.mirrorConfig.microSyncBlock=4096;
			para.mirrorConfig.bothSyncInterval=0;
			para.mirrorConfig.umapPath=null;
			para.mirrorConfig.preScript=null;
			para.mirrorConfig.postScript=null;
			para.mirrorConfig.retryPeriod=180;
			para.mirrorConfig.snapshotAgent=DsApiWrapper.DS_FALSE;
			para.mirrorConfig.callDBAgentValve=DsApiWrapper.DS_TRUE;
			para.mirrorConfig.encryptKeyName=null;
			para.mirrorConfig.zpEnabled=0;
			para.mirrorConfig.zpNormalThroughput=0;
			para.mirrorConfig.zpDeterioration=0;
			para.mirrorConfig.zpMonitorInterval=0;
			para.mirrorConfig.zpRetryInterval=0;
			para.mirrorConfig.maxPendingIos=0;
			para.mirrorConfig.desiredSyncCmdsOut=0;
			
			#region schedule condition
			// With Backup now checked, the first sync is the current time whatever schedule was
			// chosen, including no schedule.
			if (backupNowCheckBox.Checked)
			{
				para.mirrorConfig.initSyncTime = this.getCurrentTime();
			}
			else
			{
				// Daily schedule with no immediate backup: the first run is today at the chosen
				// time if that is still ahead, otherwise the same time tomorrow. Example: at 14:00
				// with 09:00 chosen, 09:00 has passed, so 24*3600 seconds are added.
				if (dayCombo.SelectedIndex == 0)
				{
					int currentTime = getCurrentTime();
					int firstSyncTime=dsGetFirstDailySyncTime(this.dateTime.Value.Hour, 
						this.dateTime.Value.Minute );
					if(firstSyncTime>=currentTime)
					{
						para.mirrorConfig.initSyncTime = firstSyncTime;
					}
					else
					{
						para.mirrorConfig.initSyncTime = firstSyncTime+24*3600;
					}
				}
				else if (dayCombo.SelectedIndex == dayCombo.Items.Count - 1)
				{
					// The last entry means no schedule, so the first sync is set to int.MaxValue.
					para.mirrorConfig.initSyncTime=int.MaxValue;
				}
				else
				{
					// Weekly schedule with no immediate backup: daysToSync counts forward from
					// today to the chosen weekday and is added to today's chosen time.
					int daysToSync = this.calculateDays(this.dayCombo.SelectedIndex);
					// Example: it is Wednesday 10:00 and Friday 09:00 is chosen. daysToSync is 2,
					// and today's 09:00 has passed, so initSyncTime is today's 09:00 plus 2*86400
					// seconds, which is Friday at 09:00.
					int currentTime=getCurrentTime();
					int firstSyncTime=dsGetFirstDailySyncTime(this.dateTime.Value.Hour, 
						this.dateTime.Value.Minute );

					if (firstSyncTime >= currentTime)
					{
						para.mirrorConfig.initSyncTime = firstSyncTime + daysToSync * 24 * 3600;
					}
					else
					{
						// resync on the same day next week
						if(daysToSync==0)
						{
							// The chosen day is today but the time has passed, so the run moves a
							// full week ahead instead of landing in the past.
							daysToSync=7;
						}
						para.mirrorConfig.initSyncTime = firstSyncTime + daysToSync * 24 * 3600;
					}
				}
			}
			if (dayCombo.SelectedIndex == 0)
			{
				// Daily: actionTime is seconds after midnight. Example: 02:30 gives (2*60+30)*60 =
				// 9000.
				para.mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS;
				para.mirrorConfig.schedule.periodDays = 1;
				para.mirrorConfig.schedule.periodHours = this.dateTime.Value.Hour;
				para.mirrorConfig.schedule.periodMinutes = this.dateTime.Value.Minute;
				para.mirrorConfig.schedule.actionTime = ((this.dateTime.Value.Hour * 60 + this.dateTime.Value.Minute) * 60);
			}
			else if(dayCombo.SelectedIndex == 8)
			{
				// Index 8 is the last dayCombo entry, "NoSchedule"; int.MaxValue fills both the
				// period and the action time.
				para.mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS;
				para.mirrorConfig.schedule.periodDays = int.MaxValue;
				para.mirrorConfig.schedule.periodHours = 0;
				para.mirrorConfig.schedule.periodMinutes = 0;
				para.mirrorConfig.schedule.actionTime = int.MaxValue;
			}
			else
			{
				if(!backupNowCheckBox.Checked)
				{
					// Weekly: the period is 7*24*60 = 10080 minutes. With no immediate backup, the
					// first scheduled run is the initSyncTime computed above.
					para.mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
					para.mirrorConfig.schedule.periodDays = 0;
					para.mirrorConfig.schedule.periodHours = 0;
					para.mirrorConfig.schedule.periodMinutes = 7 * 24 * 60;
					// Here actionTime holds an absolute time_t, unlike the daily case, where it is
					// a count of seconds after midnight.
					para.mirrorConfig.schedule.actionTime = para.mirrorConfig.initSyncTime;
				}
				else
				{
					// With an immediate backup, initSyncTime is already "now", so the next weekly
					// slot is computed again here for actionTime only.
					para.mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
					para.mirrorConfig.schedule.periodDays = 0;
					para.mirrorConfig.schedule.periodHours = 0;
					para.mirrorConfig.schedule.periodMinutes = 7 * 24 * 60;
					// Example: Friday is chosen on a Friday at 15:00 with 09:00 picked. daysToSync
					// is 0 and 09:00 has passed, so actionTime becomes next Friday at 09:00.
					int daysToSync = this.calculateDays(this.dayCombo.SelectedIndex);
					int currentTime=getCurrentTime();
					int firstSyncTime=dsGetFirstDailySyncTime(this.dateTime.Value.Hour, 
						this.dateTime.Value.Minute );

					if(firstSyncTime >= currentTime)
					{	
						para.mirrorConfig.schedule.actionTime = firstSyncTime + daysToSync * 24 * 3600;
					}
					else
					{
						if(daysToSync==0)
						{
							daysToSync=7;
						}
						para.mirrorConfig.schedule.actionTime = firstSyncTime + daysToSync * 24 * 3600;
					}
				}
				
			}
			para.mirrorConfig.schedule.skipFrom = 0;
			para.mirrorConfig.schedule.skipTo = 0;
			#endregion

			return para;
		}

		/// <summary>
		/// Maps a dayCombo index to days ahead of today. Indexes 1..6 (Monday..Saturday) line up
		/// with SYSTEMTIME wDayOfWeek, where 0 is Sunday. Example: on a Wednesday (3), Friday (5)
		/// gives 2; on a Friday (5), Monday (1) gives -4+7=3. Sunday is index 7 and counts as 0, so
		/// on a Sunday it gives 0, today, as every other day does for itself.
		/// </summary>
		private int calculateDays(int dayOfWeek)
		{
			SYSTEMTIME st = new SYSTEMTIME();
			DsApiWrapper.GetLocalTime(ref st);
			// Example: Sunday, index 7, on a Wednesday gives 7%7-3 = -3, and adding 7 gives 4 days
			// ahead.
			int result = dayOfWeek % 7 - st.wDayOfWeek;
			if (result < 0)
			{
				result += 7;
			}
			return result;
		}

		/// <summary>
		/// Current local time as a time_t from mktime. The year is offset from 1900 and the month
		/// is zero-based, as struct tm requires. tm_isdst=-1 lets mktime decide whether daylight
		/// saving applies.
		/// </summary>
		private int getCurrentTime()
		{		
			TM lt=new TM();
			int t=0;
			SYSTEMTIME st = new SYSTEMTIME();
			DsApiWrapper.GetLocalTime(ref st);
			lt.tm_year=st.wYear - 1900;
			lt.tm_mon=st.wMonth-1;
			lt.tm_mday=st.wDay;
			lt.tm_wday=st.wDayOfWeek ;
			lt.tm_hour=st.wHour ;
			lt.tm_min=st.wMinute;
			lt.tm_sec = st.wSecond;
			lt.tm_isdst=-1;
			// C mktime ignores tm_wday on input, so the weekday set above does not change the
			// result.
			t=DsApiWrapper.mktime(ref lt);
			return t;
		}
		/// <summary>
		/// Today's date at the given hour and minute, with seconds at zero, as a time_t. The result
		/// may be earlier than getCurrentTime, and callers compare the two to decide whether to
		/// push the run to a later day.
		/// </summary>
		private int dsGetFirstDailySyncTime(int hours,int minute)
		{
			TM lt=new TM();
			int t=0;
			SYSTEMTIME st = new SYSTEMTIME();
			DsApiWrapper.GetLocalTime(ref st);
			lt.tm_year=st.wYear - 1900;
			lt.tm_mon=st.wMonth-1;
			lt.tm_mday=st.wDay;
			lt.tm_wday=st.wDayOfWeek ;
			lt.tm_hour=hours;
			lt.tm_min=minute;
			lt.tm_sec = 0;
			lt.tm_isdst=-1;
			t=DsApiWrapper.mktime(ref lt);
			return t;
		}
		/// <summary>
		/// The parameters are built only here, so the schedule is computed from the time finishing
		/// runs, not from when the schedule page was left.
		/// </summary>
		private bool enableMirrorDisk()
		{
			DS_ENABLEMIRRORPARAM param=populateEnablePara();
			int ret = GlobalCaller.g_apiCaller.enableMirrorDisk(ref param);
			if (ret != DsApiWrapper.DS_ERROR_SUCCESS)
			{
				string errMsg = "";
				GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMsg);
				MessageBox.Show(enableDisk,errMsg, GlobalCaller.g_language.getValue("Warning"), 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// An explicit snapshot is taken only for weekly (periodic) schedules that also asked
			// for an immediate backup. Daily and unscheduled runs rely on initSyncTime being set
			// to now.
			if(this.backupNowCheckBox.Checked&&param.mirrorConfig.schedule.type==DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD)
			{
				// The snapshot is requested for the local disk's key, which populateEnablePara
				// placed in mirrorConfig.diskKey.
				int takeRet=GlobalCaller.g_apiCaller.takeSnapshot(param.mirrorConfig.diskKey);
				if(takeRet!=DsApiWrapper.DS_ERROR_SUCCESS)
				{
					string errMsg = "";
					GlobalCaller.g_apiCaller.formatErrMsg(takeRet, ref errMsg);
					MessageBox.Show(enableDisk,errMsg, GlobalCaller.g_language.getValue("Warning"), 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		#region Button Event
		/// <summary>
		/// clearFirstLaunch runs after Close. An exception from either call is swallowed, and
		/// cancelClick stays true.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				cancelClick=true;
				// Resets the selected disk, so getProtectDiskKey returns a default key after a
				// cancel. Exceptions during close are ignored.
				selectedLocalDisk = new DS_DISK();
				this.Close();
				GlobalCaller.g_config.clearFirstLaunch(this.filePath);
			}
			catch(Exception)
			{
			}	
		}

		/// <summary>
		/// onNext must run before updateButtons, which reads the new currentStepPage. On
		/// ENABLE_DISK, updateButtons then blocks in the progress dialog until finishing returns.
		/// </summary>
		private void nextButton_Click(object sender, System.EventArgs e)
		{
			onNext();
			updateButtons();
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			onBack();
			updateButtons();
		}
		#endregion
		
		private void recoveryText_TextChanged(object sender, System.EventArgs e)
		{
			// Next is enabled only when both fields hold 12 to 16 characters and have equal
			// length. MaxLength is 16. Matching content is checked on Next.
			if ( (recoveryText.Text.Length > 11) && 
				(recoveryText.Text.Length < 17) &&
				(reRecoveryText.Text.Length > 11) &&
				(reRecoveryText.Text.Length < 17)&&
				(recoveryText.Text.Length==reRecoveryText.Text.Length) )
			{
				nextButton.Enabled = true;
				return;
			}
			nextButton.Enabled = false;
		}

		/// <summary>
		/// Checks the network before showing the add dialog. Added servers are marked not logged in
		/// with the protocol disabled, so finishing performs full setup on them.
		/// </summary>
		private void addButton_Click(object sender, System.EventArgs e)
		{
			LenaDiscovery.LenaScan scanner=new LenaDiscovery.LenaScan();
			if(scanner.NetworkAvailable==false)
			{
				MessageBox.Show(this,GlobalCaller.g_language.getValue("ScanServerNetworkLost"),
					GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			AddStorageForm addDlg=new AddStorageForm();
			addDlg.ShowDialog();
			StorageServer serverInfo=addDlg.ServerInfo;
			string serverName=serverInfo.ServerName ;
			// An empty name leaves the list unchanged.
			if(serverName!=String.Empty )
			{
				string ipAddress=serverInfo.ServerIP ;
				if(this.isExistingInList(serverName)==false)
				{
					ListViewItem  diskInfo =new ListViewItem(new string[] {serverName,ipAddress},2);
					serverInfo.IsEnableProtocol=false;
					serverInfo.IsLogin=false;
					diskInfo.Tag=serverInfo;
					// New rows are added at the end rather than at a sortByIP position, so they do
					// not follow the address order used for registry rows.
					backupListView.Items.Add(diskInfo);
					// Selecting the new row updates selectedServer through
					// backupListView_SelectedIndexChanged.
					diskInfo.Selected=true;
				}
			}	
			if(backupListView.Items.Count>0)
			{
				removeButton.Enabled=true;
			}
			else
			{
				removeButton.Enabled=false;
			}
			// The dialog is disposed only after its ServerInfo has been read.
			addDlg.Dispose();
		}

		/// <summary>
		/// Compares selectedServer.ServerName with each name the caller supplied. The false
		/// argument makes the comparison case-sensitive.
		/// </summary>
		private bool mirrorDiskInSelectServer()
		{
			if(mirrorDiskName==null)
			{
				return false;
			}
			foreach(String diskName in mirrorDiskName)
			{
				if(string.Compare(selectedServer.ServerName,diskName,false)==0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A server named in mirrorDiskName cannot be removed. A registered server (IsLogin) is
		/// removed from the registry first, and the row goes only if that succeeds. This relies on
		/// selectedServer following the selected row.
		/// </summary>
		private void removeButton_Click(object sender, System.EventArgs e)
		{
			if(backupListView.SelectedItems.Count==0)
			{
				MessageBox.Show(this,GlobalCaller.g_language.getValue("SelectServer"),
					GlobalCaller.g_language.getValue("RemoveServertitle"),MessageBoxButtons.OK);
				return;
			}
			else if(this.mirrorDiskInSelectServer())
			{
				MessageBox.Show(this,GlobalCaller.g_language.getValue("RemoveServer2"),
					GlobalCaller.g_language.getValue("RemoveServertitle"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			else
			{
				if(DialogResult.Yes==MessageBox.Show(this,GlobalCaller.g_language.getValue("RemoveServer1"),
					GlobalCaller.g_language.getValue("RemoveServertitle"),MessageBoxButtons.YesNo,MessageBoxIcon.Warning))
				{	
					if(selectedServer.IsLogin)
					{
						int iret=GlobalCaller.g_apiCaller.removeServer(selectedServer.ServerName);
						if(iret!=0)				
						{
							string errMsg=GlobalCaller.g_apiCaller.formatIMAErrorMessage(iret);
							MessageBox.Show(this,errMsg, GlobalCaller.g_language.getValue("Warning"),
								MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return;
						}
					}
					// A server that is not logged in is removed from the list only, without any
					// API call.
					backupListView.Items.Remove(backupListView.SelectedItems[0]);	
				}
			}
			if(backupListView.Items.Count>0)
			{
				removeButton.Enabled=true;
			}
			else
			{
				removeButton.Enabled=false;
			}
		}

		private void localDiskList_Click(object sender, System.EventArgs e)
		{
			
		}
		private void protectdisk_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Configuration must load before the first page is drawn. A failure warns and
				// closes the form.
				GlobalCaller.g_config.loadConfig(this.filePath);
				this.Text=String.Format(GlobalCaller.g_language.getValue("ProtectDisk"),GlobalCaller.g_config.ProductName );
				this.isFirstLaunch = GlobalCaller.g_config.IsFirstLaunch;
			}
			catch(Exception except)
			{
				MessageBox.Show(this, except.Message, GlobalCaller.g_language.getValue("Warning"), 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.Close();
				return;
			}
		
			// The first draw goes through updatePanel with startStepPage set to NONE, so whichever
			// page updatePanel ends on becomes the start page.
			pageSet = Page_Step.DISK_SELECTION_PAGE;
			startStepPage = Page_Step.NONE;
			updatePanel();
			updateButtons();
		}

		/// <summary>
		/// Matches by disk name. The server holding a reused disk is marked logged in with the
		/// protocol enabled, so finishing skips login and the recovery page.
		/// </summary>
		private void usedMirrorDisk_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The lookup takes the first reUseDisks entry with the same name. If none matches,
			// selectedMirrorDisk and selectedServer keep their earlier values, and the size label
			// is built from the earlier disk.
			string diskName=usedMirrorDisk.SelectedItem.ToString();
			foreach(DS_DISK disk in reUseDisks)
			{
				if(diskName==disk.diskName)
				{
					this.selectedMirrorDisk=disk;
					this.selectedServer=new StorageServer(disk.svrProp.serverName);
					this.selectedServer.IsLogin=true;
					this.selectedServer.IsEnableProtocol =true;
					break;
				}
			}
			string strBuf = "";
			this.calDiskSize(this.selectedMirrorDisk, ref strBuf);

			string tempStr = GlobalCaller.g_language.getValue("TotalSize");
			if(this.selectedMirrorDisk.isPreviousMirror==DsApiWrapper.DS_TRUE)
			{
				string tempStr1 = GlobalCaller.g_language.getValue("PreferrdDisk");
				this.reUseDiskInfoLabel.Text=tempStr1+String.Format(tempStr, strBuf);
			}
			else
			{
				this.reUseDiskInfoLabel.Text = String.Format(tempStr, strBuf);
			}
		}

		/// <summary>
		/// Disabling the combo keeps its selection, so selectedMirrorDisk still holds the last
		/// reusable disk chosen until setMirrorDisk replaces it.
		/// </summary>
		private void createNewDisk_Click(object sender, System.EventArgs e)
		{
			this.usedMirrorDisk.Enabled=false;
		}

		private void reuseDisk_Click(object sender, System.EventArgs e)
		{
			this.usedMirrorDisk.Enabled=true;
		}
		/// <summary>
		/// SelectionChangeCommitted fires only when the user picks an entry, so it does not fire
		/// for the reset to index 0 on page entry, and updatePanel enables the picker itself.
		/// </summary>
		private void  dayCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// The last entry means no schedule, so the time picker is disabled.
			if(dayCombo.SelectedIndex == dayCombo.Items.Count - 1)
			{
				this.dateTime.Enabled=false;
			}
			else
			{
				this.dateTime.Enabled=true;
			}
		}

		/// <summary>
		/// Forces a new query with forceRefresh 1. The returned count is not stored, so
		/// localDiskCount keeps the value from the first draw.
		/// </summary>
		private void refreshButton_Click(object sender, System.EventArgs e)
		{
			localDiskList.Items.Clear();
			getLocalDiskInfo(1);
		}

		/// <summary>
		/// Applies the same rule as recoveryText_TextChanged, so Next reflects both fields
		/// whichever one changed.
		/// </summary>
		private void reRecoveryText_TextChanged(object sender, System.EventArgs e)
		{
			if ( (recoveryText.Text.Length > 11) && 
				(recoveryText.Text.Length < 17) &&
				(reRecoveryText.Text.Length > 11) &&
				(reRecoveryText.Text.Length < 17)&&
				(recoveryText.Text.Length==reRecoveryText.Text.Length) )
			{
				nextButton.Enabled = true;
				return;
			}
			nextButton.Enabled = false;
		}

		/// <summary>
		/// When the selection is cleared, selectedServer keeps the server of the last selected row.
		/// </summary>
		private void backupListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(backupListView.SelectedItems.Count>0)
			{
				selectedServer=(StorageServer)backupListView.SelectedItems[0].Tag ;
			}
		}
	}
}
