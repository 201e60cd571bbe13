/*
 * Lets a user edit one gateway's source path, destination path and bandwidth, and passes its
 * button clicks on to whoever subscribes to its events. A host sets SelectedGateway and
 * GatewayEngine, then calls UpdateUI to fill the fields from that gateway. The browse buttons and
 * the bandwidth box then change the fields or the gateway directly. Apply validates the fields,
 * copies them into the engine's stored gateway with the same name, saves and raises
 * OnSelectedGatewayHasChanged. The gateway type decides whether the paths are folders or files and
 * which buttons are shown.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SyncServicesGateway.Properties;

namespace SyncServicesGateway.Controls
{
	public class StandardGatewayUserControl : UserControl
	{
		public event EventHandler OnSyncNowButtonClicked;
		public event EventHandler OnFilterButtonClicked;
		public event EventHandler OnDatabaseReaderButtonClicked;
		public event EventHandler OnSelectedGatewayHasChanged;
		/// <summary>
		/// Backing field for Instance, created on first read and then shared; it is separate from
		/// any control made with the public constructor.
		/// </summary>
		private static StandardGatewayUserControl _Instance;

		private IContainer components;
		private GroupBox groupBoxDescription;
		private TextBox textBoxHelpGateway;
		private GroupBox groupBox2;
		private Button btnBrowseSource;
		private TextBox textSource;
		private Button btnDBReader;
		private Button btnFilter;
		private Label label1;
		private GroupBox groupBox3;
		private Button btnBrowseDestination;
		private TextBox textDestination;
		private Button btnSyncNow;
		private GroupBox groupBox5;
		private TextBox textBoxHelpBandwith;
		private ComboBox comboBoxBandwith;
		private ToolTip toolTip1;
		private FolderBrowserDialog folderBrowserDialog1;
		private OpenFileDialog openFileDialog1;
		private PictureBox pictureBox1;
		private PictureBox pictureBoxDbReaderState;

		public Gateway SelectedGateway { get; set; }
		public GatewayEngine GatewayEngine { get; set; }
		/// <summary>
		/// Read only by UpdateUI to enable the database reader button, so changing it shows nothing
		/// until UpdateUI runs again.
		/// </summary>
		public bool HasDatabaseReader { get; set; }

		public static StandardGatewayUserControl Instance
		{
			get
			{
				if (_Instance == null)
					_Instance = new StandardGatewayUserControl();

				return _Instance;
			}
		}

		public StandardGatewayUserControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// With no gateway selected it returns without touching the fields, so earlier values stay
		/// on screen; ClearFields blanks the paths.
		/// </summary>
		public void UpdateUI()
		{
			if (SelectedGateway == null)
				return;
			
			textDestination.Text = SelectedGateway.TargetFolder;
			textSource.Text = SelectedGateway.SourceFolder;
			// The combo box takes this selection only if one of its items equals the stored value.
			comboBoxBandwith.SelectedItem = SelectedGateway.BytesPerSecond;

			// Only SLIDA and broadcast gateways show filter and database reader buttons; the
			// database reader button stays disabled unless HasDatabaseReader is set.
			if (SelectedGateway.Type == Gateway.TYPE.SLIDA || SelectedGateway.Type == Gateway.TYPE.BROADCAST)
			{
				textBoxHelpGateway.Text = Resources.IDS_HELP_SLIDA_GW;
				btnFilter.Visible = true;
				btnDBReader.Visible = true;
				btnFilter.Enabled = true;
				btnDBReader.Enabled = HasDatabaseReader;
				
				pictureBoxDbReaderState.Visible = SelectedGateway.IncludeDatabaseReaderData;
			}

			// STANDARD hides both buttons and the state icon, undoing what an earlier SLIDA or
			// broadcast gateway showed.
			if (SelectedGateway.Type == Gateway.TYPE.STANDARD)
			{
				textBoxHelpGateway.Text = Resources.IDS_HELP_STANDARD_GW;
				btnFilter.Visible = false;
				btnDBReader.Visible = false;
				pictureBoxDbReaderState.Visible = false;
			}

			// The gateway name fills the placeholder of the resource string that captions the
			// description group; Update then repaints at once.
			String strDescription = String.Format(Resources.IDS_DESCRIPTION_FOR, SelectedGateway.Name);
			groupBoxDescription.Text = strDescription;
			Update();
		}

		public void ClearFields()
		{
			textDestination.Text = "";
			textSource.Text = "";
		}
		
		/// <summary>
		/// Nothing is saved when CheckInput rejects the fields. If the engine holds no gateway with
		/// this name, the field values are copied nowhere, yet Save still runs and the change event
		/// still fires.
		/// </summary>
		public void Apply()
		{
			if (!CheckInput())
			{
				return;
			}

			if (SelectedGateway == null)
				return;
			
			if (GatewayEngine.Contains(SelectedGateway.Name))
			{
				Gateway gw = GatewayEngine.Get(SelectedGateway.Name);
				if (gw == null)
					return;
				
				gw.SourceFolder = textSource.Text;
				gw.TargetFolder = textDestination.Text;
				gw.BytesPerSecond = comboBoxBandwith.SelectedItem.ToString();

				GatewayEngine.Update(SelectedGateway);
			}

			GatewayEngine.Save();

			// Raised with a null sender and null arguments, so handlers cannot read either.
			OnSelectedGatewayHasChanged?.Invoke(null, null);
		}

		private void OnSyncNowButton(object sender, EventArgs e)
		{
			if (CheckInput())
			{
				OnSyncNowButtonClicked?.Invoke(sender, e);
			}
		}

		private void OnFilterButton(object sender, EventArgs e)
		{
			OnFilterButtonClicked?.Invoke(sender, e);
		}

		private void OnDatabaseReaderButton(object sender, EventArgs e)
		{
			OnDatabaseReaderButtonClicked?.Invoke(sender, e);
			// Handlers run synchronously before this refresh, so a change they make to
			// IncludeDatabaseReaderData shows at once in the state icon.
			UpdateUI();
		}

		private void OnBrowseSourceFolderOrFile(object sender, EventArgs e)
		{
			if (SelectedGateway == null)
				return;

			Gateway.TYPE type = SelectedGateway.Type;
			switch (type)
			{
				case Gateway.TYPE.STANDARD:
				{
					if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
						return;
					textSource.Text = folderBrowserDialog1.SelectedPath;
					break;
				}
				// SLIDA and broadcast sources are single files, STANDARD sources are folders.
				case Gateway.TYPE.SLIDA:
				case Gateway.TYPE.BROADCAST:
				{
					if (openFileDialog1.ShowDialog() != DialogResult.OK)
						return;
					textSource.Text = openFileDialog1.FileName;
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Works like the source browse, except that a chosen file that does not exist yet is
		/// created empty. openFileDialog1 has CheckFileExists off, so a new name can be typed.
		/// </summary>
		private void OnBrowseDestinationFolderOrFile(object sender, EventArgs e)
		{
			if (SelectedGateway == null)
				return;
			
			Gateway.TYPE type = SelectedGateway.Type;
			switch (type)
			{
				case Gateway.TYPE.STANDARD:
				{
					if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
						return;
					textDestination.Text = folderBrowserDialog1.SelectedPath;
					break;
				}
				case Gateway.TYPE.SLIDA:
				case Gateway.TYPE.BROADCAST:
				{
					if (openFileDialog1.ShowDialog() != DialogResult.OK)
						return;
					textDestination.Text = openFileDialog1.FileName;

					if (File.Exists(openFileDialog1.FileName))
						return;

					// The new empty file is closed right away so the handle is not kept open.
					FileStream fs = File.Create(openFileDialog1.FileName);
					fs.Close();
					fs.Dispose();
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		/// <summary>
		/// Writes straight into the selected gateway, so the new bandwidth is on it even before
		/// Apply runs.
		/// </summary>
		private void OnComboboxBandwithChanged(object sender, EventArgs e)
		{
			String strBytesPerSecond = comboBoxBandwith.SelectedItem.ToString();
			if (SelectedGateway != null)
				SelectedGateway.BytesPerSecond = strBytesPerSecond;
		}

		/// <summary>
		/// Only SLIDA and STANDARD gateways need both paths, so a broadcast gateway passes with
		/// either one empty. On failure it shows a message box and returns false, which stops both
		/// Apply and Sync now.
		/// </summary>
		public bool CheckInput()
		{
			if (SelectedGateway.Type == Gateway.TYPE.SLIDA || SelectedGateway.Type == Gateway.TYPE.STANDARD)
			{
				if (String.IsNullOrEmpty(textSource.Text) || String.IsNullOrEmpty(textDestination.Text))
				{
					MessageBox.Show(Resources.IDS_ERR_WRANG_GW_DATA, Resources.IDS_TITLE);
					return false;
				}
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(StandardGatewayUserControl));
			this.groupBoxDescription = new GroupBox();
			this.pictureBox1 = new PictureBox();
			this.textBoxHelpGateway = new TextBox();
			this.groupBox2 = new GroupBox();
			this.btnBrowseSource = new Button();
			this.textSource = new TextBox();
			this.btnDBReader = new Button();
			this.btnFilter = new Button();
			this.label1 = new Label();
			this.groupBox3 = new GroupBox();
			this.btnBrowseDestination = new Button();
			this.textDestination = new TextBox();
			this.btnSyncNow = new Button();
			this.groupBox5 = new GroupBox();
			this.textBoxHelpBandwith = new TextBox();
			this.comboBoxBandwith = new ComboBox();
			this.toolTip1 = new ToolTip(this.components);
			this.pictureBoxDbReaderState = new PictureBox();
			this.folderBrowserDialog1 = new FolderBrowserDialog();
			this.openFileDialog1 = new OpenFileDialog();
			this.groupBoxDescription.SuspendLayout();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox5.SuspendLayout();
			((ISupportInitialize)(this.pictureBoxDbReaderState)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBoxDescription
			// 
			this.groupBoxDescription.BackColor = SystemColors.Control;
			this.groupBoxDescription.Controls.Add(this.pictureBox1);
			this.groupBoxDescription.Controls.Add(this.textBoxHelpGateway);
			resources.ApplyResources(this.groupBoxDescription, "groupBoxDescription");
			this.groupBoxDescription.Name = "groupBoxDescription";
			this.groupBoxDescription.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = Resources.Gateway_SLIDA_48;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// textBoxHelpGateway
			// 
			this.textBoxHelpGateway.BackColor = SystemColors.Control;
			this.textBoxHelpGateway.BorderStyle = BorderStyle.None;
			resources.ApplyResources(this.textBoxHelpGateway, "textBoxHelpGateway");
			this.textBoxHelpGateway.ForeColor = SystemColors.GrayText;
			this.textBoxHelpGateway.Name = "textBoxHelpGateway";
			this.textBoxHelpGateway.ReadOnly = true;
			// 
			// groupBox2
			// 
			this.groupBox2.BackColor = SystemColors.Control;
			this.groupBox2.Controls.Add(this.btnBrowseSource);
			this.groupBox2.Controls.Add(this.textSource);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// btnBrowseSource
			// 
			resources.ApplyResources(this.btnBrowseSource, "btnBrowseSource");
			this.btnBrowseSource.Name = "btnBrowseSource";
			this.toolTip1.SetToolTip(this.btnBrowseSource, resources.GetString("btnBrowseSource.ToolTip"));
			this.btnBrowseSource.UseVisualStyleBackColor = true;
			this.btnBrowseSource.Click += new System.EventHandler(this.OnBrowseSourceFolderOrFile);
			// 
			// textSource
			// 
			resources.ApplyResources(this.textSource, "textSource");
			this.textSource.Name = "textSource";
			// 
			// btnDBReader
			// 
			resources.ApplyResources(this.btnDBReader, "btnDBReader");
			this.btnDBReader.Name = "btnDBReader";
			this.toolTip1.SetToolTip(this.btnDBReader, resources.GetString("btnDBReader.ToolTip"));
			this.btnDBReader.UseVisualStyleBackColor = true;
			this.btnDBReader.Click += new System.EventHandler(this.OnDatabaseReaderButton);
			// 
			// btnFilter
			// 
			resources.ApplyResources(this.btnFilter, "btnFilter");
			this.btnFilter.Name = "btnFilter";
			this.toolTip1.SetToolTip(this.btnFilter, resources.GetString("btnFilter.ToolTip"));
			this.btnFilter.UseVisualStyleBackColor = true;
			this.btnFilter.Click += new System.EventHandler(this.OnFilterButton);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnBrowseDestination);
			this.groupBox3.Controls.Add(this.textDestination);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// btnBrowseDestination
			// 
			resources.ApplyResources(this.btnBrowseDestination, "btnBrowseDestination");
			this.btnBrowseDestination.Name = "btnBrowseDestination";
			this.toolTip1.SetToolTip(this.btnBrowseDestination, resources.GetString("btnBrowseDestination.ToolTip"));
			this.btnBrowseDestination.UseVisualStyleBackColor = true;
			this.btnBrowseDestination.Click += new System.EventHandler(this.OnBrowseDestinationFolderOrFile);
			// 
			// textDestination
			// 
			resources.ApplyResources(this.textDestination, "textDestination");
			this.textDestination.Name = "textDestination";
			// 
			// btnSyncNow
			// 
			this.btnSyncNow.Image = Resources.go_down1;
			resources.ApplyResources(this.btnSyncNow, "btnSyncNow");
			this.btnSyncNow.Name = "btnSyncNow";
			this.toolTip1.SetToolTip(this.btnSyncNow, resources.GetString("btnSyncNow.ToolTip"));
			this.btnSyncNow.UseVisualStyleBackColor = true;
			this.btnSyncNow.Click += new System.EventHandler(this.OnSyncNowButton);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.textBoxHelpBandwith);
			this.groupBox5.Controls.Add(this.comboBoxBandwith);
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// textBoxHelpBandwith
			// 
			this.textBoxHelpBandwith.BorderStyle = BorderStyle.None;
			resources.ApplyResources(this.textBoxHelpBandwith, "textBoxHelpBandwith");
			this.textBoxHelpBandwith.ForeColor = SystemColors.GrayText;
			this.textBoxHelpBandwith.Name = "textBoxHelpBandwith";
			this.textBoxHelpBandwith.ReadOnly = true;
			// 
			// comboBoxBandwith
			// 
			this.comboBoxBandwith.DropDownHeight = 130;
			this.comboBoxBandwith.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxBandwith, "comboBoxBandwith");
			this.comboBoxBandwith.Items.AddRange(new object[] {
				resources.GetString("comboBoxBandwith.Items"),
				resources.GetString("comboBoxBandwith.Items1"),
				resources.GetString("comboBoxBandwith.Items2"),
				resources.GetString("comboBoxBandwith.Items3"),
				resources.GetString("comboBoxBandwith.Items4"),
				resources.GetString("comboBoxBandwith.Items5"),
				resources.GetString("comboBoxBandwith.Items6"),
				resources.GetString("comboBoxBandwith.Items7"),
				resources.GetString("comboBoxBandwith.Items8"),
				resources.GetString("comboBoxBandwith.Items9")});
			this.comboBoxBandwith.Name = "comboBoxBandwith";
			this.comboBoxBandwith.SelectedIndexChanged += new System.EventHandler(this.OnComboboxBandwithChanged);
			// 
			// pictureBoxDbReaderState
			// 
			this.pictureBoxDbReaderState.Image = Resources.valid;
			resources.ApplyResources(this.pictureBoxDbReaderState, "pictureBoxDbReaderState");
			this.pictureBoxDbReaderState.Name = "pictureBoxDbReaderState";
			this.pictureBoxDbReaderState.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBoxDbReaderState, resources.GetString("pictureBoxDbReaderState.ToolTip"));
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.CheckFileExists = false;
			// 
			// StandardGatewayUserControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.pictureBoxDbReaderState);
			this.Controls.Add(this.groupBoxDescription);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.btnDBReader);
			this.Controls.Add(this.btnFilter);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.btnSyncNow);
			this.Controls.Add(this.groupBox5);
			this.Name = "StandardGatewayUserControl";
			this.groupBoxDescription.ResumeLayout(false);
			this.groupBoxDescription.PerformLayout();
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			((ISupportInitialize)(this.pictureBoxDbReaderState)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
