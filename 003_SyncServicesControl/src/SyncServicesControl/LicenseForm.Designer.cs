using System;
using System.Windows.Forms;

namespace SyncServicesControl
{
    public class LicenseForm : Form
    {

        private LicenseManager licenseUtil;

        DialogResult cancelOption;

        private System.Windows.Forms.TextBox txtDesignArea;
        private System.Windows.Forms.PictureBox DesignArea;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btnLoadLicense;
        private System.Windows.Forms.Button btnSendMail;
        private System.Windows.Forms.OpenFileDialog openFileDialogLicense;
        private System.Windows.Forms.ListView listViewKeys;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.TextBox textMessage;
        private System.Windows.Forms.PictureBox pictureBoxCheckmark;

        public LicenseForm(LicenseManager lic)
        {
            InitializeComponent();
            licenseUtil = lic;
            cancelOption = DialogResult.Cancel;

            UpdateDisplayedInfo();
        }

        void UpdateDisplayedInfo()
        {
            if(licenseUtil == null)
            {
                return;
            }

            textMessage.AppendText(licenseUtil.Message);
            listViewKeys.Items.Clear();
            String[] keys = licenseUtil.Values.AllKeys;
            for (int i=0; i<keys.Length; i++) 
            {
                String key = keys[i];
                String value = licenseUtil.Values[key];
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(key);
                item.SubItems.Add(value);
                listViewKeys.Items.Add(item);
            }

            if (licenseUtil.Validate())
            {
                pictureBoxCheckmark.Visible = true;
            }
            else
            {
                pictureBoxCheckmark.Visible = false;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = cancelOption;

        }

        private void btnSendMail_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Properties.Resources.IDS_MAILTO);
        }

        private void btnLoadLicense_Click(object sender, EventArgs e)
        {
            textMessage.Clear();
            DialogResult res = openFileDialogLicense.ShowDialog();
            openFileDialogLicense.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if(res == DialogResult.OK)
            {
                if(licenseUtil.ImportLicense(openFileDialogLicense.FileName))
                {
                    cancelOption = DialogResult.OK;
                }
                else
                {
                    cancelOption = DialogResult.Cancel;
                }
                UpdateDisplayedInfo();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.txtDesignArea = new System.Windows.Forms.TextBox();
            this.DesignArea = new System.Windows.Forms.PictureBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.textMessage = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pictureBoxCheckmark = new System.Windows.Forms.PictureBox();
            this.listViewKeys = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnSendMail = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnLoadLicense = new System.Windows.Forms.Button();
            this.openFileDialogLicense = new System.Windows.Forms.OpenFileDialog();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.DesignArea)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheckmark)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtDesignArea
            // 
            this.txtDesignArea.AccessibleDescription = null;
            this.txtDesignArea.AccessibleName = null;
            resources.ApplyResources(this.txtDesignArea, "txtDesignArea");
            this.txtDesignArea.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.txtDesignArea.BackgroundImage = null;
            this.txtDesignArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDesignArea.Font = null;
            this.txtDesignArea.ForeColor = System.Drawing.Color.Silver;
            this.txtDesignArea.Name = "txtDesignArea";
            this.txtDesignArea.ReadOnly = true;
            // 
            // DesignArea
            // 
            this.DesignArea.AccessibleDescription = null;
            this.DesignArea.AccessibleName = null;
            resources.ApplyResources(this.DesignArea, "DesignArea");
            this.DesignArea.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.DesignArea.BackgroundImage = null;
            this.DesignArea.Font = null;
            this.DesignArea.ImageLocation = null;
            this.DesignArea.Name = "DesignArea";
            this.DesignArea.TabStop = false;
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleDescription = null;
            this.buttonOK.AccessibleName = null;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackgroundImage = null;
            this.buttonOK.Font = null;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // textMessage
            // 
            this.textMessage.AccessibleDescription = null;
            this.textMessage.AccessibleName = null;
            resources.ApplyResources(this.textMessage, "textMessage");
            this.textMessage.BackColor = System.Drawing.SystemColors.Info;
            this.textMessage.BackgroundImage = null;
            this.textMessage.Font = null;
            this.textMessage.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.textMessage.Name = "textMessage";
            this.textMessage.ReadOnly = true;
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.pictureBoxCheckmark);
            this.groupBox1.Controls.Add(this.listViewKeys);
            this.groupBox1.Controls.Add(this.textMessage);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // pictureBoxCheckmark
            // 
            this.pictureBoxCheckmark.AccessibleDescription = null;
            this.pictureBoxCheckmark.AccessibleName = null;
            resources.ApplyResources(this.pictureBoxCheckmark, "pictureBoxCheckmark");
            this.pictureBoxCheckmark.BackgroundImage = null;
            this.pictureBoxCheckmark.Font = null;
            this.pictureBoxCheckmark.Image = global::SyncServicesControl.Properties.Resources.tick;
            this.pictureBoxCheckmark.ImageLocation = null;
            this.pictureBoxCheckmark.Name = "pictureBoxCheckmark";
            this.pictureBoxCheckmark.TabStop = false;
            // 
            // listViewKeys
            // 
            this.listViewKeys.AccessibleDescription = null;
            this.listViewKeys.AccessibleName = null;
            resources.ApplyResources(this.listViewKeys, "listViewKeys");
            this.listViewKeys.BackColor = System.Drawing.SystemColors.Info;
            this.listViewKeys.BackgroundImage = null;
            this.listViewKeys.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewKeys.Font = null;
            this.listViewKeys.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.listViewKeys.GridLines = true;
            this.listViewKeys.Name = "listViewKeys";
            this.listViewKeys.UseCompatibleStateImageBehavior = false;
            this.listViewKeys.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "Key");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "Wert");
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = null;
            this.groupBox2.AccessibleName = null;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackgroundImage = null;
            this.groupBox2.Controls.Add(this.btnSendMail);
            this.groupBox2.Font = null;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // btnSendMail
            // 
            this.btnSendMail.AccessibleDescription = null;
            this.btnSendMail.AccessibleName = null;
            resources.ApplyResources(this.btnSendMail, "btnSendMail");
            this.btnSendMail.BackgroundImage = null;
            this.btnSendMail.Font = null;
            this.btnSendMail.Image = global::SyncServicesControl.Properties.Resources.mail_message_new;
            this.btnSendMail.Name = "btnSendMail";
            this.btnSendMail.UseVisualStyleBackColor = true;
            this.btnSendMail.Click += new System.EventHandler(this.btnSendMail_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.AccessibleDescription = null;
            this.groupBox3.AccessibleName = null;
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.BackgroundImage = null;
            this.groupBox3.Controls.Add(this.btnLoadLicense);
            this.groupBox3.Font = null;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // btnLoadLicense
            // 
            this.btnLoadLicense.AccessibleDescription = null;
            this.btnLoadLicense.AccessibleName = null;
            resources.ApplyResources(this.btnLoadLicense, "btnLoadLicense");
            this.btnLoadLicense.BackgroundImage = null;
            this.btnLoadLicense.Font = null;
            this.btnLoadLicense.Image = global::SyncServicesControl.Properties.Resources.folder_open;
            this.btnLoadLicense.Name = "btnLoadLicense";
            this.btnLoadLicense.UseVisualStyleBackColor = true;
            this.btnLoadLicense.Click += new System.EventHandler(this.btnLoadLicense_Click);
            // 
            // openFileDialogLicense
            // 
            this.openFileDialogLicense.DefaultExt = "lic";
            resources.ApplyResources(this.openFileDialogLicense, "openFileDialogLicense");
            // 
            // textBox1
            // 
            this.textBox1.AccessibleDescription = null;
            this.textBox1.AccessibleName = null;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.textBox1.BackgroundImage = null;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Font = null;
            this.textBox1.ForeColor = System.Drawing.Color.Silver;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // textBox2
            // 
            this.textBox2.AccessibleDescription = null;
            this.textBox2.AccessibleName = null;
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.textBox2.BackgroundImage = null;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Font = null;
            this.textBox2.ForeColor = System.Drawing.Color.Silver;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            // 
            // LicenseForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.txtDesignArea);
            this.Controls.Add(this.DesignArea);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.Name = "LicenseForm";
            ((System.ComponentModel.ISupportInitialize)(this.DesignArea)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheckmark)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
