/*
 * A modal Yes/No dialog that lists conflicting items and records the user's answer in ClickOK. The
 * caller adds lines with setConflictBox before showing the dialog, then reads ClickOK after it
 * closes. Each button sets the flag, empties the list and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DemoUI
{
	public class RestoreConfliction : System.Windows.Forms.Form
	{
	
		/// <summary>
		/// Disabled in the designer, so the items are for reading only and cannot be selected.
		/// </summary>
		private System.Windows.Forms.ListBox conflictionListBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button yesButton;
		private System.Windows.Forms.Button noButton;
		private System.Windows.Forms.Label label1;
        /// <summary>
        /// Starts false, so ClickOK reads false unless Yes was pressed.
        /// </summary>
        private bool isOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RestoreConfliction()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.updateUIText();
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
            // While shown modally, the form answers window message 17 with a result of 1 before
            // the base handler runs.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreConfliction));
			this.conflictionListBox = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.yesButton = new System.Windows.Forms.Button();
			this.noButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// conflictionListBox
			// 
			this.conflictionListBox.Enabled = false;
			this.conflictionListBox.Location = new System.Drawing.Point(24, 112);
			this.conflictionListBox.Name = "conflictionListBox";
			this.conflictionListBox.Size = new System.Drawing.Size(320, 82);
			this.conflictionListBox.TabIndex = 5;
			//
			// label2
			//
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(24, 216);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(320, 23);
			this.label2.TabIndex = 2;
			// 
			// yesButton
			// 
            this.yesButton.Location = new System.Drawing.Point(88, 264);
			this.yesButton.Name = "yesButton";
			this.yesButton.TabIndex = 3;
			this.yesButton.Click += new System.EventHandler(this.yesButton_Click);
			// 
			// noButton
			// 
			this.noButton.Location = new System.Drawing.Point(200, 264);
			this.noButton.Name = "noButton";
			this.noButton.TabIndex = 4;
			this.noButton.Click += new System.EventHandler(this.noButton_Click);
			// 
			// label1
			// 
            this.label1.Location = new System.Drawing.Point(24, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(320, 64);
			this.label1.TabIndex = 1;
			// 
			// RestoreConfliction
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 312);
            this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.noButton);
			this.Controls.Add(this.yesButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.conflictionListBox);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
			this.Name = "RestoreConfliction";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion

        public bool ClickOK
        {
            get
            {
                return this.isOK;
            }
            set
            {
                this.isOK = value;
            }
        }


        /// <summary>
        /// Items build up across calls and are cleared only by the Yes or No handlers.
        /// </summary>
        public void setConflictBox(string item)
        {
            this.conflictionListBox.Items.Add(item);
        }
 
        private void yesButton_Click(object sender, System.EventArgs e)
        {
            this.isOK = true;
            // Emptying the list means a reused instance shows only the items added for its next
            // showing.
            this.conflictionListBox.Items.Clear();
            this.Close();
        }

        private void noButton_Click(object sender, System.EventArgs e)
        {
            this.isOK = false;
            this.conflictionListBox.Items.Clear();
            this.Close();
        }

        private void updateUIText()
        {
            this.Text = GlobalCaller.g_language.getValue("Warning");
            this.label1.Text = GlobalCaller.g_language.getValue("ConflictDlgLabel1");
            this.label2.Text = GlobalCaller.g_language.getValue("ConflictDlgLabel2");
            this.yesButton.Text = GlobalCaller.g_language.getValue("YesText");
            this.noButton.Text = GlobalCaller.g_language.getValue("NoText");
        }
    }
}
