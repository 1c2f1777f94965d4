/*
 * Shows the product's About dialog. On each load it fills every caption from the shared language
 * table, the product details from the shared config, and the IMA version from the API caller. The
 * link label gets a clickable area only when a product link is configured. Clicking that link
 * opens the configured link, and the button closes the dialog.
 */
using System;


using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace DemoUI
{
    /// <summary>
    /// About Dlg.
    /// 主要提供关于服务器信息，IMA信息
    /// </summary>
    public class AboutBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label aboutProductName;
        private System.Windows.Forms.Label aboutCopyright;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkLabel;

        /// <summary>
        /// InitializeComponent never assigns this field, so it stays null and Dispose skips it
        /// through the null check.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AboutBox()
        {
            // The designer code leaves every caption empty; they are filled in AboutBox_Load,
            // which runs after this.
            InitializeComponent();
        }

        // Clean up any resources being used.
        protected override void Dispose( bool disposing )
        {
            if( disposing && null != components )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// While shown modally, message 17 is answered with result 1 before default processing
        /// runs. When the dialog is used modeless, the message passes through untouched.
        /// </summary>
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutBox));
            this.aboutProductName = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.aboutCopyright = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // aboutProductName
            // 
            this.aboutProductName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.aboutProductName.Location = new System.Drawing.Point(96, 24);
            this.aboutProductName.Name = "aboutProductName";
            this.aboutProductName.Size = new System.Drawing.Size(280, 32);
            this.aboutProductName.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(16, 24);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 48);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // aboutCopyright
            // 
            this.aboutCopyright.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.aboutCopyright.Location = new System.Drawing.Point(96, 128);
            this.aboutCopyright.Name = "aboutCopyright";
            this.aboutCopyright.Size = new System.Drawing.Size(296, 32);
            this.aboutCopyright.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button1.Location = new System.Drawing.Point(152, 272);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(96, 23);
            this.button1.TabIndex = 4;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(96, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(280, 32);
            this.label2.TabIndex = 6;
            // 
            // linkLabel
            // 
            this.linkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.linkLabel.LinkArea = new System.Windows.Forms.LinkArea(172, 182);
            this.linkLabel.Location = new System.Drawing.Point(88, 176);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(304, 96);
            this.linkLabel.TabIndex = 7;
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // AboutBox
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(418, 304);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.aboutCopyright);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.aboutProductName);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.AboutBox_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private void button1_Click(object sender, System.EventArgs e)
        {
            // When the dialog was opened with ShowDialog, closing it ends the modal loop and
            // returns control to the caller.
            Close();
        }

        /// <summary>
        /// All text is read from the language table at load time, so the dialog shows the current
        /// language each time it opens.
        /// </summary>
        private void AboutBox_Load(object sender, System.EventArgs e)
        {
            button1.Text = GlobalCaller.g_language.getValue("OKButton") ;
            string szTemp=string.Empty;
            // A null or empty ProductLink gives plain text with a zero-length link area, so
            // nothing is clickable.
            if(GlobalCaller.g_config.ProductLink == "" || GlobalCaller.g_config.ProductLink == null)
            {
                szTemp = GlobalCaller.g_language.getValue("NoLinkText");
                linkLabel.Text = szTemp;
                linkLabel.LinkArea = new LinkArea(szTemp.Length-1,0);
            }
            else
            {
                // The template puts the click text at {0}, and the link covers its first
                // occurrence. For example, "Visit {0}" with "here" gives "Visit here" and a link
                // area starting at 6 with length 4.
                szTemp = GlobalCaller.g_language.getValue("aboutDlgLabel") ;
                string clickText = GlobalCaller.g_language.getValue("clickText") ;
                szTemp = string.Format(szTemp,clickText);

                linkLabel.Text = szTemp;
                linkLabel.LinkArea = new LinkArea(szTemp.IndexOf(clickText), clickText.Length);
            }
            
            int Major = 0;
            int Minor = 0;
            int Beta = 0;
            // The three values start at zero and are passed by reference. If the call fails, a
            // warning is shown but loading still continues, and the version label is formatted
            // from whatever the variables then hold.
            int iRet = GlobalCaller.g_apiCaller.IMABuildVersion(ref Major, ref Minor, ref Beta);
            if (iRet != 0)
            {
                string szError = GlobalCaller.g_apiCaller.formatIMAErrorMessage(iRet);
                MessageBox.Show(this, szError, GlobalCaller.g_language.getValue("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The build number comes from the config, not from the API call, and only the product
            // line uses it.
            string build = GlobalCaller.g_config.BuildNum;

            szTemp = GlobalCaller.g_language.getValue("IMAVersion") ;
            // Language strings store line breaks as the two characters backslash and n. They
            // become real breaks here, before formatting.
            szTemp = szTemp.Replace("\\n", "\n");
            // The template takes Major, Minor and Beta at {0}, {1} and {2}. For example, "IMA
            // {0}.{1}.{2}" with 3, 1 and 0 gives "IMA 3.1.0".
            szTemp = String.Format(szTemp, Major, Minor, Beta);
            label2.Text = szTemp ;

            szTemp = GlobalCaller.g_language.getValue("ProductVersion") ;
            szTemp = szTemp.Replace("\\n", "\n");
            // The product name goes to {0}, the configured major version to {1} and the build
            // number to {2}. A template that uses a higher index than {2} makes String.Format
            // throw.
            szTemp = String.Format(szTemp, GlobalCaller.g_config.ProductName, GlobalCaller.g_config.MajorVersion, build);
            aboutProductName.Text = szTemp ;  

            szTemp = GlobalCaller.g_language.getValue("AboutBoxLabel");
            szTemp = szTemp.Replace("\\n", "\n");
            szTemp = String.Format(szTemp, GlobalCaller.g_config.ProductName);
            // The window caption is set last, from its own template with the product name at {0}.
            Text = szTemp ;

           aboutCopyright.Text = GlobalCaller.g_language.getValue("CopyRightReserved");
           aboutCopyright.Text = aboutCopyright.Text.Replace("\\n", "\n");
        }

        private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {   
            // A failed launch is ignored and the dialog stays open.
            try
            {
                // Process.Start hands the link string to the shell, which opens it with the
                // associated program.
                Process.Start(GlobalCaller.g_config.ProductLink);
            }
            catch(Exception)
            {
            }
        }
    }
}
