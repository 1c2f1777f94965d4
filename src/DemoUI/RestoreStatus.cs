/*
 * Shows the progress of a primary disk restore and ends with a success or failure report. The
 * caller sets PolicyName and PolicyDiskKey before ShowDialog. Load subscribes finish and starts
 * m_statusThread, which polls getMirrorStat and posts progress bar and label updates back to the
 * UI thread with BeginInvoke. A finished or error state raises restoreFinished, so finish runs on
 * the UI thread. Closing the form sets m_quitEvent and waits for the thread to end.
 */
#region Using #####
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using DemoUI;
#endregion

namespace DemoUI
{
	/// <summary>
	/// Summary description for RestoreStatus.
	/// </summary>
	public class RestoreStatus : System.Windows.Forms.Form
	{
		#region Variables #####
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// A maximum of 103 leaves 3 steps for the initialize state on top of 0 to 100 percent.
		/// </summary>
		private System.Windows.Forms.ProgressBar restoreProgressBar;
		private System.Windows.Forms.Button stopButton;
		/// <summary>
		/// Key of the restored disk, used for the status, result and cancel calls.
		/// </summary>
		private DemoUI.DsApiStructure.DSKEY_DISK diskKey;
		/// <summary>
		/// Created in Load, then set and closed in RestoreStatus_Closed; the polling loop exits
		/// once it is set.
		/// </summary>
		private System.Threading.ManualResetEvent m_quitEvent;
		private System.Threading.Thread m_statusThread;
		/// <summary>
		/// Delegate behind RestoreFinishedEvent; in the code shown only finish subscribes.
		/// </summary>
		private RestoreStatus.RestoreFinished restoreFinished;
		public string policyName;
		private System.ComponentModel.Container components = null;
		public delegate void RestoreFinished(bool isSuccess);
		/// <summary>
		/// The synchronized accessors lock on this instance while they change the delegate.
		/// </summary>
		public event RestoreFinished RestoreFinishedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add	{restoreFinished += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove	{restoreFinished -= value;}
		}
		#endregion
		#region Constructor #####
		public RestoreStatus()
		{
			InitializeComponent();
			this.diskKey = new DemoUI.DsApiStructure.DSKEY_DISK();
		}
		#endregion
		#region Properties #####
		public string PolicyName
		{
			set
			{
				this.policyName = value;
			}
		}
		public DemoUI.DsApiStructure.DSKEY_DISK PolicyDiskKey
		{
			set
			{
				this.diskKey = value;
			}
 
		}
		///<Summary> 
		///Release resource
		///</Summary>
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreStatus));
			this.label1 = new System.Windows.Forms.Label();
			this.restoreProgressBar = new System.Windows.Forms.ProgressBar();
			this.stopButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(368, 16);
			this.label1.TabIndex = 1;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// restoreProgressBar
			// 
			this.restoreProgressBar.Location = new System.Drawing.Point(10, 24);
			this.restoreProgressBar.Maximum = 103;
			this.restoreProgressBar.Name = "restoreProgressBar";
			this.restoreProgressBar.Size = new System.Drawing.Size(344, 16);
			this.restoreProgressBar.TabIndex = 2;
			// 
			// stopButton
			// 
			this.stopButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.stopButton.Location = new System.Drawing.Point(144, 48);
			this.stopButton.Name = "stopButton";
			this.stopButton.Size = new System.Drawing.Size(64, 24);
			this.stopButton.TabIndex = 3;
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			// 
			// RestoreStatus
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 78);
			this.ControlBox = false;
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.restoreProgressBar);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreStatus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.RestoreStatus_Load);
			this.Closed += new System.EventHandler(this.RestoreStatus_Closed);
			this.ResumeLayout(false);

		}
		#endregion
		#region Events #####
		private void RestoreStatus_Load(object sender, System.EventArgs e)
		{
			this.stopButton.Text = GlobalCaller.g_language.getValue("StopText");
			this.label1.Text = GlobalCaller.g_language.getValue("RestoreDiskText");
			this.Text = GlobalCaller.g_language.getValue("RestoreButton");
			//binding event, before the thread that raises it starts
			this.RestoreFinishedEvent +=new RestoreFinished(finish);
			//start thread to check status
			m_quitEvent = new ManualResetEvent(false);
			m_quitEvent.Reset();
			m_statusThread = new Thread(new ThreadStart(checkRestoreStatus));
			m_statusThread.Start();
		}
		/// <summary>
		/// This runs on m_statusThread, polling about every 3 seconds until the restore finishes,
		/// fails, or m_quitEvent is set. The controls change, and finish runs, on the UI thread.
		/// </summary>
		private void checkRestoreStatus()
		{
			// lastIO is taken from the first in-progress poll, so that poll shows no speed.
			uint lastIO = 0;
			// WaitOne(0, true) only tests the event without waiting. Because of the 3-second
			// sleeps, a quit request can take about 3 seconds to be noticed.
			while(!m_quitEvent.WaitOne(0,true))
			{
				DsApiStructure.DS_MIRRORSTAT mirrorState = new DsApiStructure.DS_MIRRORSTAT();
				int rtn = GlobalCaller.g_apiCaller.getMirrorStat(this.diskKey, ref mirrorState);
				// A failed status call is retried after 3 seconds.
				if(rtn == 0)
				{
					//test status if finished
					if(mirrorState.curProgress.progress.restoreProgress.dirtyData == 0
						&& mirrorState.curProgress.progress.restoreProgress.state == 
						DsApiStructure.DS_ENUM_RESTOREPROGRESS.DS_RESTORE_FINISHED)
					{
						// Both zero dirty data and the finished state are required. BeginInvoke
						// runs finish on the UI thread, and returning ends this thread.
						BeginInvoke(restoreFinished, new object[] { true });
						return;
					}
					else if(mirrorState.curProgress.progress.restoreProgress.state ==
						DsApiStructure.DS_ENUM_RESTOREPROGRESS.DS_RESTORE_INITIALIZE)
					{
						BeginInvoke(new MethodInvoker(delegate { this.restoreProgressBar.Value = 3; }));
						Thread.Sleep(3000);
					}
					else if(mirrorState.curProgress.progress.restoreProgress.state ==
						DsApiStructure.DS_ENUM_RESTOREPROGRESS.DS_RESTORE_INPROGRESS)
					{
						// With startDone 0, totalDone 300 and dirtyData 100, the result is
						// 30000/400 = 75.
						uint percentage = getCurrentPercentage(0, 
							mirrorState.curProgress.progress.rollbackProgress.totalDone,
							mirrorState.curProgress.progress.rollbackProgress.dirtyData);
						// Capping at 100 keeps the bar value at most 103.
						if(percentage < 0) percentage = 0;
						else if(percentage > 100) percentage = 100;
						//Calculation LeftTime And CurrentSpeed
						if(lastIO == 0) lastIO = mirrorState.totalDone;
						// On the first in-progress poll, totalDone is compared with itself, so the
						// speed is 0.
						double currentSpeed = getCurrentSpeed(mirrorState, lastIO);
						lastIO = mirrorState.totalDone;
						string strSpeed;
						if(currentSpeed < 0)
						{
							strSpeed = "0";
						}
						else
						{
							strSpeed = currentSpeed.ToString();
							if(strSpeed.Length>4)
							{
								// Four characters are kept, or the whole number when it is longer:
								// 1234.567 becomes "1234", 12.3456 "12.3" and 12345.6 "12345".
								strSpeed = strSpeed.Substring(0, Math.Max(4, ((long)currentSpeed).ToString().Length));
							}
						}
						// Returns null when the speed rounds to zero; the shorter ActivityInfo2
						// format then leaves out the time.
						string strRemainTime = calculateLeftTime(currentSpeed, mirrorState.dirtyData);
						string tempStr = null;
						if(strRemainTime == null)
						{
							tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo2"),
								percentage, strSpeed);
						}
						else
						{
							tempStr = string.Format(GlobalCaller.g_language.getValue("ActivityInfo1"),
								percentage, strSpeed, strRemainTime);
						}
						BeginInvoke(new MethodInvoker(delegate
						{
							// The 3 added here is the initialize step, so 100 percent fills the
							// bar.
							this.restoreProgressBar.Value = (int)percentage + 3;
							this.label1.Text = GlobalCaller.g_language.getValue("RestoreDiskText") + tempStr;
						}));
						Thread.Sleep(3000);
					}
					else if(mirrorState.curProgress.progress.restoreProgress.state
						== DsApiStructure.DS_ENUM_RESTOREPROGRESS.DS_RESTORE_ERREXIT)
					{
						BeginInvoke(restoreFinished, new object[] { false });
						return;
					}
				}
				else
				{
					Thread.Sleep(3000);
				}
			}//END while
		}
		///<summary>
		/// calculate the percentage according startDone, totalDone and dirtyData, include startDone
		///</summary>
		private uint getCurrentPercentage(uint startDone, uint currentDone, uint dirtyData)
		{
			//calulate percentage
			float totalDone = currentDone - startDone;
			// Done plus dirty is the whole amount; when both are zero the method returns 100
			// instead of dividing by zero.
			totalDone += dirtyData;
			float currentPercentage = currentDone-startDone;
			currentPercentage*=100;
			if(totalDone == 0)
			{
				return 100;
			}
			float percentage = currentPercentage/totalDone;
			// Convert.ToUInt32 rounds to the nearest whole number.
			return Convert.ToUInt32(percentage);
		}
		/// <summary>
		/// Runs on the UI thread. On success it shows the message, closes the form and then calls
		/// rebootMachine. On failure it fetches the restore result and shows the text for its code,
		/// or closes without a message when that lookup fails.
		/// </summary>
		private void finish(bool isSuccess)
		{
			string msg = "";
			if(isSuccess)
			{
				msg = string.Format(GlobalCaller.g_language.getValue("RestorePXESuccessful"), policyName, GlobalCaller.g_config.ProductName);
				msg = msg.Replace(@"\n\n", "\n\n");
				MessageBox.Show(this,msg, GlobalCaller.g_language.getValue("RestoreInfoTitle"),MessageBoxButtons.OK);
				this.Close();
				GlobalCaller.g_apiCaller.rebootMachine();
			}
			else
			{
				DsApiStructure.DS_RESTOREPROGRESS restore = new DsApiStructure.DS_RESTOREPROGRESS();
				int rtn = GlobalCaller.g_apiCaller.retRestoreResult(this.diskKey, ref restore);
				if(rtn == 0)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(restore.iReturn, ref msg);
					MessageBox.Show(this, msg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				this.Close();
			}
		}
		///<summary>
		/// calculate the current speed
		///</summary>
		private double getCurrentSpeed(DsApiStructure.DS_MIRRORSTAT mirrorState, uint lastIO)
		{
			if(mirrorState.totalDone < lastIO)
			{
				return 0;
			}
			// Dividing by 3.0 matches the 3-second poll interval; a counter lower than lastIO
			// gives 0 above.
			return (mirrorState.totalDone - lastIO)/3.0/1024.0;
		}

		private void RestoreStatus_Closed(object sender, System.EventArgs e)
		{
			// The status thread posts to the UI thread only through BeginInvoke, so waiting here
			// does not hold it up. The event is closed only after the thread has ended.
			m_quitEvent.Set();
			while(m_statusThread.IsAlive)
			{
				Thread.Sleep(500);
			}
			m_quitEvent.Close();
		}
		///<summary>
		/// return	Time Format HH_MM_SS
		///</summary>
		private string calculateLeftTime(double speed, uint dirtyData)
		{
			string retTime = null;
			// The speed is multiplied back by 1024 to give units per second. A speed of 2.0 gives
			// 2048, and dirtyData of 7,372,800 then gives 3600 seconds, shown as "1" followed by
			// HoursLeft.
			uint currentSpeed = (uint)(speed*1024);
			if(currentSpeed == 0)
			{
				retTime = null;
			}
			else
			{
				StringBuilder strB = new StringBuilder();
				uint totalSeconds = dirtyData/currentSpeed;
				uint hours = totalSeconds/3600;
				uint minutes = (totalSeconds%3600)/60;
				uint seconds = (totalSeconds%3600)%60;
				if(hours>0)
				{
					// Hours round up when more than 30 minutes remain: 5700 seconds is 1 hour 35
					// minutes, shown as 2 hours.
					if(minutes>30)
					{
						hours++;
					}
					strB.Append(hours.ToString()).Append(GlobalCaller.g_language.getValue("HoursLeft"));
				}
				else if(minutes>0)
				{
					strB.Append(minutes.ToString()).Append(GlobalCaller.g_language.getValue("MinutesLeft"));
				}
				else
				{
					strB.Append(seconds.ToString()).Append(GlobalCaller.g_language.getValue("SecondLeft"));
				}
				retTime = strB.ToString();
			}
			return(retTime);
		}

		private void stopButton_Click(object sender, System.EventArgs e)
		{
			// Cancel is the default button. After OK, cancelRestore runs, any error is shown, and
			// the form closes whatever the result.
			if(DialogResult.OK	== MessageBox.Show(this,GlobalCaller.g_language.getValue("StopRollBackActivity"),
				GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OKCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2))
			{
				string errMsg = "";
				int rtn = GlobalCaller.g_apiCaller.cancelRestore(this.diskKey);
				if(rtn != 0)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(rtn,ref errMsg);
					MessageBox.Show(this,errMsg,GlobalCaller.g_language.getValue("Warning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
				this.Close();
			}
		}
		#endregion
	}
}
