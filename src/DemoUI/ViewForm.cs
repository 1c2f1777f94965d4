/*
 * The main window's fields hold the designer-built panels, labels, buttons and menus beside the
 * disk, mirror, snapshot and policy state the window keeps. The constructor builds the controls
 * first. It then runs a chain of load steps: a startup-entry check, an IMA path check, loading the
 * config from the startup folder, and setting up the language. Each failed step warns the user and
 * sets isLoadConfigFail, and loading goes on. Any exception stops the chain. Dispose frees the
 * designer components and the base form, then releases the shared API caller and the instance
 * section, and ignores any error.
 */
#region Using Directives

using System;
using System.IO;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;


using DemoUI.DsApiStructure;
using LenaDiscovery;

#endregion


namespace DemoUI
{
    /// <summary>
    /// Main window of the backup application.
    /// </summary>
    public partial class ViewForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel statusPanel;
        private System.Windows.Forms.Panel schedulePanel;
        private System.Windows.Forms.Panel restorePanel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button backupNowButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Label serverNameLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label activityLabel;
        private System.Windows.Forms.Label lastBackupLabel;
        private System.Windows.Forms.Label nextBackupLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button scheduleButton;
        private System.Windows.Forms.Button restoreButton;
        private System.Windows.Forms.Label lastBackLabel;
        private System.Windows.Forms.Label nextBackLabel;
        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox dayCombo;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ListView backupsList;
        private System.Windows.Forms.Button viewBackupButton;
        private System.Windows.Forms.Button closeViewButton;
        private System.Windows.Forms.Button restoreDiskButton;
        private System.Windows.Forms.ColumnHeader backupDateColumn;
        private System.Windows.Forms.ColumnHeader viewColumn;
        private Tab_Panel currentTabPanel;
        private System.Windows.Forms.Button statusButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox protectedDiskCombo;
        private DS_MIRRORCONFIG[] configMirrors;
        private System.Windows.Forms.Label protectDiskLabel;
        private System.Windows.Forms.Label label2;
        private DS_DISK[] protectedDisks;
        private DS_DISK m_currentDisk;
        private System.Windows.Forms.Button protectedButton;
        private System.Windows.Forms.DateTimePicker timePicker;
        private DS_MIRRORCONFIG m_currentConfig;
        private DS_MIRRORSTAT m_currentState;
        private bool m_RestoreDlgShow = false;
        private DS_ENUM_MIRRORSTATE m_lastState = DS_ENUM_MIRRORSTATE.DS_MSTATE_INITIALIZING;
        private UInt32 m_lastIO = 0;
        private DS_SNAPSHOT[] currentSnapShots;
        private SafeSystemInfo m_systemInfo;
        private System.Windows.Forms.Button recoveryPasswordButton;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem protectDiskMenu;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.MenuItem menuItem15;
        private System.Windows.Forms.MenuItem exitMenuItem;
        private System.Windows.Forms.MenuItem statusMenuItem;
        private System.Windows.Forms.MenuItem scheduleMenuItem;
        private System.Windows.Forms.MenuItem restoreMenuItem;
        private System.Windows.Forms.Timer statusTimer;
        private DS_SNAPSHOT m_selectedSnapShot;
        private DS_SNAPSHOT latestSnapShot;
        private System.Windows.Forms.MenuItem aboutMenuItem;
        private System.Windows.Forms.MenuItem backUpNowMenu;
        private System.Windows.Forms.MenuItem stopCurrentActivityMenu;
        private DS_SNAPSHOTLIST m_snapshotList;
        /// <summary>
        /// Copied from the loaded config near the end of the constructor. If any earlier step
        /// throws, it keeps its initial false.
        /// </summary>
        private bool firstLaunch = false;
        private bool isNoConnect = false;
        private System.Windows.Forms.MenuItem helpMenu;
        private int selectedDiskIndex = 0;
        /// <summary>
        /// The constructor sets this to true when removeStartupEntry returns 1, when the IMA path
        /// check returns 1, when the saved language cannot be set, or when any exception is caught.
        /// The constructor never clears it, so one failure is enough to leave it true.
        /// </summary>
        private bool isLoadConfigFail = false;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem takeXrayMenu;
        private System.Windows.Forms.MenuItem stopAllBackupsMenu;
        private System.Windows.Forms.SaveFileDialog saveXrayFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label sizeText;
        private System.Windows.Forms.Panel panel;
        private IntPtr g_hIMACallSection;
        private int m_lastTime = 0;
        private bool[] restoringFlags;
        private int m_currentLatestSync;
        private System.Windows.Forms.ToolTip policyToolTip;
        private string[] allMirrorServerName;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem addLicenseMenuItem;
        private System.Windows.Forms.MenuItem activationMenuItem;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label StorageIDLabel;
        private bool isUSTimeFormat = false;
        /// <summary>
        /// Created only after the config and language steps finish, so it stays null if one of them
        /// throws.
        /// </summary>
        private LenaDiscovery.LenaScan scanner;
        private UInt32[] startTotalDone;
        private MenuItem menuItem8;
        private MenuItem repairConnectionMenu;
        private MenuItem remoteBootMenu;
        private MenuItem menuItem11;
        private DS_ENUM_MIRRORSTATE[] lastPolicyStatus;
        private UInt32 systemPolicyVID;
        private string systemPolicyServerName;
        /// <summary>
        /// Like scanner, it is created late in the constructor and stays null if an earlier step
        /// throws.
        /// </summary>
        private BOOT_PROPERTIES remoteProp;
        private MenuItem menuItem10;
        private bool isPXEbootEnabled = false;
        private MenuItem menuItem12;
        private MenuItem menuItem14;
        private MenuItem LanguageMenuItem;
        private MenuItem menuItem16;
        private EnableProgressBar enableProgress;

        #region Constructor & Disposer
        /// <summary>
        /// InitializeComponent runs first so the controls exist before any message box uses this
        /// form as its owner and before updateUIText is called.
        /// </summary>
        public ViewForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Load the config file..
            try
            {
                //
                // for check db failed
                //
                int result = removeStartupEntry();
                // A return of 1 from removeStartupEntry marks a failed load. It shows no
                // message here, unlike the IMA and language checks below.
                if (result == 1)
                {
                    isLoadConfigFail = true;                    
                }
                
                // Reuses result for the IMA path check. A return of 1 warns the user and marks
                // the load as failed, but loading carries on.
                result = DsApiWrapper.getIMAPath();
                if (result == 1)
                {
                    // The warning title is looked up through g_language before initSTHandle and
                    // setLanguage run further down. It therefore comes from whatever state
                    // g_language holds at this point.
                    MessageBox.Show(this, GlobalCaller.g_language.getValue("IMADll"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    isLoadConfigFail = true;
                }
                
                // The config must load before the language setup, because the product name and
                // saved language used below are read from it.
                GlobalCaller.g_config.loadConfig(Application.StartupPath);
                

                // Points the language handle at the Languages folder beside the executable,
                // passing the configured product name and the extension "txt".
                GlobalCaller.g_language.initSTHandle(Path.Combine(Application.StartupPath,"Languages"),GlobalCaller.g_config.ProductName,"txt");
                string languageName = GlobalCaller.g_config.SaveLanguage;
                // When the saved language cannot be set, the message body is built from a fixed
                // English format, and only the title goes through g_language. For example, a
                // SaveLanguage of "Deutsch" gives "Language Deutsch is not exist."
                if (false == GlobalCaller.g_language.setLanguage(languageName))
                {
                    string errMsg = "Language {0} is not exist.";
                    errMsg = String.Format(errMsg, GlobalCaller.g_config.SaveLanguage);
                    MessageBox.Show(this, errMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    isLoadConfigFail = true;
                }

                // Reached even when the language step failed, because that failure only sets the
                // flag and does not throw.
                firstLaunch = GlobalCaller.g_config.IsFirstLaunch;
                // Update UI text
                updateUIText();

                //
                // initial disk scanner
                scanner = new LenaDiscovery.LenaScan();

                //
                // init REMOTE_BOOT_PROPERTIES
                //
                remoteProp = new BOOT_PROPERTIES();
                // Both policy fields are set back to their empty values here, so later code starts
                // with no server name and an id of zero.
                systemPolicyServerName = null;
                systemPolicyVID = 0;
                
            }
            catch (Exception ex)
            {
                // Catches an exception from any step above. Every step after the one that threw is
                // skipped, so UI text, the scanner and remoteProp may be left unset, while the
                // form is still built.
                MessageBox.Show(this, ex.Message, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                isLoadConfigFail = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The whole disposal sits in a try with an empty catch, so an exception from any step
            // is dropped. That also means every step after the failing one is skipped.
            try
            {
                // The designer components are released only on an explicit dispose, where
                // disposing is true, and not when disposing is false.
                if( disposing )
                {
                    if( components != null )
                        components.Dispose();
                }
                // The base form is disposed before the API caller is released.
                // GlobalCaller.g_apiCaller.Dispose and uninitInstanceSection run whether disposing
                // is true or false.
                base.Dispose( disposing );
                // MUST release all object which using DLL API
                GlobalCaller.g_apiCaller.Dispose();

                // Runs last, after the shared API caller is released. If base.Dispose or the API
                // caller's Dispose throws, this call is skipped.
                uninitInstanceSection();
            }
            catch (System.Exception)
            {
            }
        }
        #endregion        
    }
}
