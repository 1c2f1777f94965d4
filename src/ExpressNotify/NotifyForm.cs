/*
 * Callers set Title, NotificationType and Notification, then call ScrollShow, which places the
 * form just below the primary working area and starts a 30 ms timer. Each tick first raises the
 * form and then counts display ticks, so one timer drives both the slide and the close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ExpressNotify;

namespace DemoUI.Controls
{
	/// <summary>
	/// Pop-up that scrolls up from the bottom right corner of the screen, shows one notification
	/// with an error, warning or information look, and closes itself a few seconds later.
	/// </summary>
	public class NotifyForm : System.Windows.Forms.Form
	{
		private const int SCROLL_STEP = 10;
		/// <summary>
		/// At 30 ms per tick, 100 ticks keep the pop-up fully shown for about 3 seconds.
		/// </summary>
		private const int SHOW_TICKS = 100;

		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label textLabel;
		private System.Windows.Forms.PictureBox iconBox;
		private System.Windows.Forms.Timer scrollTimer;
		private NotificationType notificationType;
		private int shownTicks = 0;

		public NotifyForm()
		{
			titleLabel = new System.Windows.Forms.Label();
			textLabel = new System.Windows.Forms.Label();
			iconBox = new System.Windows.Forms.PictureBox();
			scrollTimer = new System.Windows.Forms.Timer();

			iconBox.Location = new Point(8, 8);
			iconBox.Size = new Size(32, 32);
			titleLabel.Font = new Font(Font, FontStyle.Bold);
			titleLabel.Location = new Point(48, 8);
			titleLabel.Size = new Size(212, 18);
			textLabel.Location = new Point(48, 30);
			textLabel.Size = new Size(212, 66);
			scrollTimer.Interval = 30;
			scrollTimer.Tick += new EventHandler(scrollTimer_Tick);

			ClientSize = new Size(270, 104);
			Controls.AddRange(new Control[] { iconBox, titleLabel, textLabel });
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
		}

		public string Title
		{
			get { return titleLabel.Text; }
			// The title also becomes the caption of the tool-window border.
			set { titleLabel.Text = value; Text = value; }
		}

		public NotificationType NotificationType
		{
			get { return notificationType; }
			set
			{
				// The icon follows the first check that matches, error before warning before
				// information; a type matching none clears it.
				notificationType = value;
				if (value.IsErrorMsg())
					iconBox.Image = SystemIcons.Error.ToBitmap();
				else if (value.IsWarningMsg())
					iconBox.Image = SystemIcons.Warning.ToBitmap();
				else if (value.IsInformationMsg())
					iconBox.Image = SystemIcons.Information.ToBitmap();
				else
					iconBox.Image = null;
			}
		}

		public string Notification
		{
			get { return textLabel.Text; }
			set { textLabel.Text = value; }
		}

		/// <summary>
		/// Shows the pop-up below the working area and scrolls it into view.
		/// </summary>
		public void ScrollShow()
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(area.Right - Width, area.Bottom);
			Show();
			scrollTimer.Start();
		}

		private void scrollTimer_Tick(object sender, EventArgs e)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			// Example: a working-area bottom of 1040 and a form Height of 130 give a target Top of
			// 910. Starting at 1040, the form rises 10 px per tick and arrives after 13 ticks,
			// with Math.Max keeping the last step from overshooting. The area is read again on
			// each tick.
			if (Top > area.Bottom - Height)
				Top = Math.Max(area.Bottom - Height, Top - SCROLL_STEP);
			else if (++shownTicks >= SHOW_TICKS)
			{
				scrollTimer.Stop();
				Close();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The timer is not in a components container, so it is disposed here.
			if (disposing)
				scrollTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
