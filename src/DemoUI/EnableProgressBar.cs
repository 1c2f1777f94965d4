/*
 * Shows a small dialog with a label and a progress bar while one background job runs, then reports
 * how it ended and closes itself. The caller sets ProgressCategory and whatever that job needs
 * (disablePxePro, MountSnapshotNum or an event handler) before the form loads, because Load reads
 * the category to choose the worker thread. Each worker reports its steps through setProgress and
 * ends by raising FinishedEvent, which finish carries onto the UI thread. On Closing, m_quitEvent
 * is set and the form waits for the refresh thread to stop.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using DemoUI.DsApiStructure;
using System.Threading;
using System.Windows.Forms;

namespace DemoUI
{
	public class EnableProgressBar : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label actionName;
		private Thread workThread;
		private Thread refreshThread;
		private ManualResetEvent m_quitEvent;
		public event FinishedProcess FinishedEvent;
		public event EnablePolicyProcess EnablePolicyEvent;
		public event UnmountSnapshotProgress UnmountSnapshotEvent;
		public DsApiStructure.DisablePxePro disablePxePro;
		private int progressCategory;
		private System.ComponentModel.IContainer components = null;
		public bool progressSuccess;
		public int mountSnapshotNum;

		public delegate void EnablePolicyProcess();
		public delegate void FinishedProcess(int result, bool isSuccess, bool isDiskSafeAPI);
		public delegate void UnmountSnapshotProgress(int num);
		
		public EnableProgressBar()
		{
			InitializeComponent();
			progressCategory = 0;
			progressSuccess = false;
		}

		/// <summary>
		/// Clean up any resources being used.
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
		/// When the form is shown modally, message 0x11 gets a result of 1 before the base class
		/// handles it.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if(this.Modal && m.Msg == 0x11)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EnableProgressBar));
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.actionName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(10, 32);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(340, 16);
			this.progressBar.TabIndex = 1;
			// 
			// actionName
			// 
			this.actionName.Location = new System.Drawing.Point(16, 0);
			this.actionName.Name = "actionName";
			this.actionName.Size = new System.Drawing.Size(336, 24);
			this.actionName.TabIndex = 2;
			this.actionName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// EnableProgressBar
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.ClientSize = new System.Drawing.Size(361, 54);
			this.ControlBox = false;
			this.Controls.Add(this.actionName);
			this.Controls.Add(this.progressBar);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnableProgressBar";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.EnableProgressBar_Closing);
			this.Load += new System.EventHandler(this.EnableProgressBar_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Write-only. Load and finish branch on it, and 0 starts no threads, so Closing then skips
		/// the quit signal and the wait.
		/// </summary>
		public int ProgressCategory
		{
			set
			{
				progressCategory = value;
			}
		}

		public bool ProgressFinish
		{
			get
			{
				return progressSuccess;
			}
		}

		public void setProgress(string action, int percent)
		{
			// Worker jobs call this from their own thread; the controls change on the UI thread.
			if(actionName.InvokeRequired)
			{
				actionName.Invoke(new MethodInvoker(delegate { setProgress(action, percent); }));
				return;
			}
			actionName.Text = action;
			progressBar.Value = percent;
		}


		/// <summary>
		/// setProgress later assigns ProgressBar.Value, which must lie between these bounds or the
		/// control throws. Before any call the range is 0 to 100.
		/// </summary>
		public void setProgressBarValue(int low, int end)
		{
			progressBar.Minimum = low;
			progressBar.Maximum = end;
		}


		public void setDlgTitle(string title)
		{
			Text = title;
		}
		public int MountSnapshotNum
		{
			set
			{
				mountSnapshotNum = value;
			}
		}
		private void EnableProgressBar_Load(object sender, System.EventArgs e)
		{
			m_quitEvent = new ManualResetEvent(false);
			m_quitEvent.Reset();
			// finish is raised on the worker thread and goes on on the UI thread, where it always
			// ends by closing the form.
			FinishedEvent += new FinishedProcess(finish);
			// Every case starts updateUI alongside its worker. DisplayCurrentDlg.ENABLE_DISK must
			// differ from 1, 2 and 3 for the switch to compile. Categories 3 and ENABLE_DISK
			// depend on UnmountSnapshotEvent or EnablePolicyEvent being subscribed before the form
			// loads.
			switch(progressCategory)
			{
				case 1:
					workThread = new Thread(new ThreadStart(disablePXEProcedure));
					workThread.Start();
					refreshThread = new Thread(new ThreadStart(updateUI));
					refreshThread.Start();
					break;
				case 2:
					workThread = new Thread(new ThreadStart(repairConnectionProgress));
					workThread.Start();
					refreshThread = new Thread(new ThreadStart(updateUI));
					refreshThread.Start();
					break;
				case 3:
					workThread = new Thread(new ThreadStart(closeMountSnapshot));
					workThread.Start();
					refreshThread = new Thread(new ThreadStart(updateUI));
					refreshThread.Start();
					break;
				case DisplayCurrentDlg.ENABLE_DISK:
					workThread = new Thread(new ThreadStart(EnablePolicyEvent));
					workThread.Start();
					refreshThread = new Thread(new ThreadStart(updateUI));
					refreshThread.Start();
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// The server step runs only when the mirror status reports neither not-found error. A
		/// failure there shows a warning and still moves on to the client step.
		/// </summary>
		private void disablePXEProcedure()
		{
			int errorNo = 0;
			string info = "";
			string action = GlobalCaller.g_language.getValue("DisableOnServer");
			setProgress(action, 50);
			DS_MIRRORSTAT mirrorStat = new DS_MIRRORSTAT();
			GlobalCaller.g_apiCaller.getMirrorStat(disablePxePro.remoteBootDiskKey,ref mirrorStat);
			if(mirrorStat.err != DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND &&
				mirrorStat.err != DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
			{
				errorNo = GlobalCaller.g_apiCaller.disablePXEBootOnServer();
				if(errorNo != 0)
				{
					GlobalCaller.g_apiCaller.formatErrMsg(errorNo,ref info);
					// Invoke is synchronous, so this worker waits until the user dismisses the
					// box.
					actionName.Invoke(new MethodInvoker(delegate { MessageBox.Show(this, info, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }));
				}
			}
			action = GlobalCaller.g_language.getValue("DisableOnClient");
			setProgress(action, 80);
			// errorNo is overwritten here, so FinishedEvent reports only the client result.
			// progressSuccess becomes true only when this call returns 0.
			errorNo = GlobalCaller.g_apiCaller.disablePXEBoot();
			if(errorNo != 0)
			{
				GlobalCaller.g_apiCaller.formatErrMsg(errorNo,ref info);
				actionName.Invoke(new MethodInvoker(delegate { MessageBox.Show(this, info, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }));
			}
			else
				progressSuccess = true;
			
			FinishedEvent(errorNo,progressSuccess,true);
		}

		private void updateUI()
		{
			// With a zero timeout this polls the event without blocking, asking the UI thread to
			// repaint once a second until Closing sets it. It does not wait for the repaint,
			// because Closing waits for this thread on the UI thread.
			while(!m_quitEvent.WaitOne(0,true))
			{
				BeginInvoke(new MethodInvoker(Update));
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// A result of -1 is checked first, so isDiskSafeAPI is ignored for it. Other nonzero codes
		/// are formatted by the API that produced them. Success shows a message only for category
		/// 2.
		/// </summary>
		private void finish(int result, bool isSuccess,bool isDiskSafeAPI)
		{
			if(actionName.InvokeRequired)
			{
				BeginInvoke(new FinishedProcess(finish), new object[] { result, isSuccess, isDiskSafeAPI });
				return;
			}
			string errorMsg = "";
			
			if(result != 0)
			{
				if(result == -1)//REPAIR CONNECTION FAIL
				{
					MessageBox.Show(this, GlobalCaller.g_language.getValue("RepairConnectionFail"), GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					if(isDiskSafeAPI)
						GlobalCaller.g_apiCaller.formatErrMsg(result,ref errorMsg);
					else
						errorMsg = GlobalCaller.g_apiCaller.formatIMAErrorMessage(result);
					MessageBox.Show(this,errorMsg, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else
			{
				switch(progressCategory)
				{
					case 2:
					MessageBox.Show(this, GlobalCaller.g_language.getValue("RepairConnection2"), GlobalCaller.g_language.getValue("RepairConnectionTitle"), MessageBoxButtons.OK);
					break;
				default:
					break;
				}
			}
			Close();
		}
		/// <summary>
		/// Either failure reports -1. For example, a nonzero repairConnection moves the bar to 80
		/// and raises FinishedEvent(-1, false, false), so finish shows RepairConnectionFail.
		/// </summary>
		private void repairConnectionProgress()
		{
			setProgress(GlobalCaller.g_language.getValue("RepairConnection1"),50);
			int result = GlobalCaller.g_apiCaller.repairConnection();
			if(result != 0)
			{
				setProgress(GlobalCaller.g_language.getValue("RepairConnection1"),80);
				FinishedEvent(-1,progressSuccess,false);
				return;
			}
			setProgress(GlobalCaller.g_language.getValue("RepairConnection1"),80);
			result = GlobalCaller.g_apiCaller.refreshDiskInfo();
			if(result != 0)
				FinishedEvent(-1,progressSuccess,true);
			else
			{
				progressSuccess = true;
				FinishedEvent(0,progressSuccess,true);
			}
		}

		/// <summary>
		/// No FinishedEvent is raised here, so any progress updates, the finish call and the close
		/// depend on the UnmountSnapshotEvent handler.
		/// </summary>
		private void closeMountSnapshot()
		{
			UnmountSnapshotEvent(mountSnapshotNum);
		}

		private void EnableProgressBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The UI thread blocks here until updateUI sees the signal, which can take up to its
			// one-second sleep.
			if(progressCategory != 0)
			{
				m_quitEvent.Set();
				while(refreshThread.IsAlive)
				{
					Thread.Sleep(500);
				}
			}
			m_quitEvent.Close();
		}
	}
}
