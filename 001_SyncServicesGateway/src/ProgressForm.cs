/*
 * Shows a borderless progress window that worker threads can drive. Each public method moves its
 * control work onto the form's UI thread through Invoke. ActivateProgress shows the form and
 * brings it to the front, UpdateProgress sets the bar value and the title and detail text, and
 * DeactivateProgress hides it. m_bVisible records whether the form is shown, and
 * DeactivateProgress hides it only while that flag is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SyncServicesGateway.Properties;
using Common.NET;

namespace SyncServicesGateway
{
	public class ProgressForm : Form
	{
		private bool m_bVisible;
		private Reporter m_rReporter;
		private IContainer components;
		private ProgressBar progressBar;
		private TextBox textTitle;
		private TextBox textDetails;
		private Button btnClose;
		private Label label1;
		private PictureBox pictureBox1;

		private delegate void ActivateCallback();
		private delegate void SetDetailsCallback(string strValue);
		private delegate void SetValueCallback(int nValue);
		private delegate void SetTitleCallback(string strValue);
		private delegate void RefreshCallback();

		public ProgressForm()
		{
			InitializeComponent();

			m_rReporter = Reporter.getInstance();
			m_bVisible = false;
		}

		public ProgressBar GetProgressbar()
		{
			return progressBar;
		}

		/// <summary>
		/// Called off the UI thread, it re-invokes itself there; Invoke waits, so the form is shown
		/// by the time the call returns.
		/// </summary>
		public void ActivateProgress()
		{
			if (InvokeRequired)
			{
				ActivateCallback dlgMethod = ActivateProgress;
				Invoke(dlgMethod);
				return;
			}

			// Pumping messages before and after showing lets pending paint and layout run, so the
			// window is drawn before this returns.
			Application.DoEvents();
			Activate();
			Show();
			BringToFront();
			Application.DoEvents();
			m_bVisible = true;
		}

		/// <summary>
		/// Does nothing unless ActivateProgress has run since the last hide.
		/// </summary>
		public void DeactivateProgress()
		{
			if (m_bVisible)
			{
				Invoke(new RefreshCallback(CallbackHidingProgress));
			}
		}

		private void CallbackHidingProgress()
		{
			m_bVisible = false;
			Hide();
		}

		/// <summary>
		/// Values above Maximum are clamped, so 150 with a Maximum of 100 shows 100. If the form
		/// has no handle yet it waits 200 ms once, and any control that still has no handle skips
		/// its update.
		/// </summary>
		public void UpdateProgress(int nValue, string strTitle, string strDescription)
		{
			int nValueNormalized = nValue;
			if (nValue > progressBar.Maximum)
			{
				nValueNormalized = progressBar.Maximum;
			}

			if (!IsHandleCreated)
				System.Threading.Thread.Sleep(200);

			if (progressBar.IsHandleCreated)
				progressBar.Invoke(new SetValueCallback(InvokeProgress), new object[] { nValueNormalized });
			
			if (textTitle.IsHandleCreated)
				textTitle.Invoke(new SetTitleCallback(InvokeTextTitle), new object[] { strTitle });
			
			if (textDetails.IsHandleCreated)
				textDetails.Invoke(new SetDetailsCallback(InvokeTextDetails), new object[] { strDescription });

			if (IsHandleCreated)
				Invoke(new RefreshCallback(DoEvents));
		}

		private void InvokeProgress(int nValue)
		{
			progressBar.Value = nValue;
			progressBar.Update();
		}

		private void InvokeTextTitle(String strValue)
		{
			textTitle.Text = strValue;
			textTitle.Update();
		}

		private void InvokeTextDetails(String strValue)
		{
			textDetails.Text = strValue;
			textDetails.Update();
		}

		private void DoEvents()
		{
			Update();
			Application.DoEvents();
		}

		/// <summary>
		/// Clearing m_bVisible makes a later DeactivateProgress do nothing.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e)
		{
			Hide();
			m_bVisible = false;
		}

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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressForm));
			this.progressBar = new ProgressBar();
			this.textTitle = new TextBox();
			this.textDetails = new TextBox();
			this.btnClose = new Button();
			this.label1 = new Label();
			this.pictureBox1 = new PictureBox();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.AccessibleDescription = null;
			this.progressBar.AccessibleName = null;
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.BackColor = SystemColors.ControlDark;
			this.progressBar.BackgroundImage = null;
			this.progressBar.Font = null;
			this.progressBar.Name = "progressBar";
			this.progressBar.Value = 20;
			// 
			// textTitle
			// 
			this.textTitle.AccessibleDescription = null;
			this.textTitle.AccessibleName = null;
			resources.ApplyResources(this.textTitle, "textTitle");
			this.textTitle.BackColor = SystemColors.ControlDarkDark;
			this.textTitle.BackgroundImage = null;
			this.textTitle.BorderStyle = BorderStyle.None;
			this.textTitle.ForeColor = Color.White;
			this.textTitle.Name = "textTitle";
			this.textTitle.ReadOnly = true;
			// 
			// textDetails
			// 
			this.textDetails.AccessibleDescription = null;
			this.textDetails.AccessibleName = null;
			resources.ApplyResources(this.textDetails, "textDetails");
			this.textDetails.BackColor = SystemColors.ControlDarkDark;
			this.textDetails.BackgroundImage = null;
			this.textDetails.BorderStyle = BorderStyle.None;
			this.textDetails.Cursor = Cursors.Default;
			this.textDetails.ForeColor = Color.White;
			this.textDetails.Name = "textDetails";
			this.textDetails.ReadOnly = true;
			// 
			// btnClose
			// 
			this.btnClose.AccessibleDescription = null;
			this.btnClose.AccessibleName = null;
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.BackgroundImage = null;
			this.btnClose.ForeColor = SystemColors.Control;
			this.btnClose.Name = "btnClose";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.ForeColor = SystemColors.ButtonFace;
			this.label1.Name = "label1";
			// 
			// pictureBox1
			// 
			this.pictureBox1.AccessibleDescription = null;
			this.pictureBox1.AccessibleName = null;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.BackgroundImage = null;
			this.pictureBox1.Font = null;
			this.pictureBox1.ImageLocation = null;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// ProgressForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.ControlDarkDark;
			this.BackgroundImage = null;
			this.ControlBox = false;
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.textDetails);
			this.Controls.Add(this.textTitle);
			this.Controls.Add(this.progressBar);
			this.Font = null;
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = null;
			this.Name = "ProgressForm";
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
