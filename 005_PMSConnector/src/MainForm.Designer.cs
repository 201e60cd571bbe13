namespace PMSConnector
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            zalranexPMSConnector = new System.Windows.Forms.NotifyIcon(components);
            statusTimer = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // zalranexPMSConnector
            // 
            resources.ApplyResources(zalranexPMSConnector, "zalranexPMSConnector");
            // 
            // statusTimer
            // 
            statusTimer.Interval = 2000;
            statusTimer.Tick += statusTimer_Tick;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            ControlBox = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MainForm";
            ShowInTaskbar = false;
            WindowState = System.Windows.Forms.FormWindowState.Minimized;
            FormClosing += MainForm_FormClosing;
            Load += MainForm_Load;
            Resize += MainForm_Resize;
            ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer statusTimer;
        private System.Windows.Forms.NotifyIcon zalranexPMSConnector;





    }
}
