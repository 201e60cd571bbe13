using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Common.NET;
using SyncServicesGateway.Controls;
using SyncServicesGateway.Properties;

namespace SyncServicesGateway
{
	/// <summary>
	/// Lists the gateways: the selected one shows in the settings panel, runs with the progress
	/// window on the window's thread, whose messages the gateways' waiting loops pump, and has its
	/// filter and database reader settings edited.
	/// </summary>
	public class MainForm : Form
	{
		private GatewayEngine m_engine;
		private SidexisDatabaseReaderBase m_databaseReader;
		private ProgressForm m_progressForm;
		private StandardGatewayUserControl panelGateway;
		private Panel panelRight;
		private ListBox listGateways;
		private Button btnApply;
		private RichTextBox richTextStatus;

		/// <param name="imageFilter">the licence's image filter, set on every gateway</param>
		public MainForm(GatewayEngine engine, SidexisDatabaseReaderBase databaseReader, string imageFilter)
		{
			InitializeComponent();

			m_engine = engine;
			m_databaseReader = databaseReader;
			foreach (Gateway gateway in engine.Gateways)
				gateway.ImageFilter = imageFilter;
			panelGateway.GatewayEngine = engine;
			panelGateway.HasDatabaseReader = databaseReader.HasDatabaseSupport();

			// The progress window's Invoke calls need its handle, on this thread too.
			IntPtr handle = m_progressForm.Handle;
			Reporter.getInstance().AddForm(richTextStatus);
			RefreshList(null, null);
		}

		private void RefreshList(object sender, EventArgs e)
		{
			// The index is taken before rebinding, because rebinding resets the list's selection.
			int index = m_engine.Gateways.IndexOf(panelGateway.SelectedGateway);
			// Assigning the same collection again would not rebind the list, so the source is
			// cleared first and the list re-reads the gateways.
			listGateways.DataSource = null;
			listGateways.DataSource = m_engine.Gateways;
			listGateways.DisplayMember = "Name";
			// Keeps the previous gateway selected if it is still listed, otherwise the first one,
			// and -1 on an empty list.
			listGateways.SelectedIndex = index >= 0 ? index : (m_engine.Gateways.Count > 0 ? 0 : -1);
		}

		private void OnGatewaySelected(object sender, EventArgs e)
		{
			panelGateway.SelectedGateway = listGateways.SelectedItem as Gateway;
			panelGateway.UpdateUI();
		}

		private void OnApply(object sender, EventArgs e)
		{
			panelGateway.Apply();
		}

		private void OnSyncNow(object sender, EventArgs e)
		{
			// The progress window is handed over before Contribute, which runs on this thread.
			panelGateway.SelectedGateway.SetProgressForm(m_progressForm);
			panelGateway.SelectedGateway.Contribute(true, m_engine, m_databaseReader);
		}

		private void OnFilter(object sender, EventArgs e)
		{
			EditGateway((Control)sender, new string[] { "Filter", "GatewayPrexix", "Ignore2DImageData" });
		}

		private void OnDatabaseReader(object sender, EventArgs e)
		{
			EditGateway((Control)sender, new string[] { "IncludeDatabase", "DateOfDBItems2Include", "DatabaseRead" });
		}

		/// <summary>
		/// Edits the selected gateway's properties whose names begin with one of the names in a
		/// plain dialog: a check box per flag, a number per int, a text box per string. OK saves.
		/// </summary>
		private void EditGateway(Control button, string[] names)
		{
			Gateway gateway = panelGateway.SelectedGateway;
			Form dialog = new Form();
			int y = 8;
			foreach (PropertyInfo property in typeof(Gateway).GetProperties())
			{
				// This is a prefix match, so "Filter" also picks every property whose name begins
				// with "Filter".
				if (!Array.Exists(names, property.Name.StartsWith))
					continue;
				// Types other than bool and int get a text box, and SetValue casts their value to
				// string, so each matched property must be bool, int or string.
				Control editor = new TextBox();
				if (property.PropertyType == typeof(bool))
					editor = new CheckBox();
				else if (property.PropertyType == typeof(int))
					editor = new NumericUpDown();
				SetValue(editor, property.GetValue(gateway));
				// The editor carries the property's name; the OK branch finds it by that name.
				editor.Name = property.Name;
				// Rows are 26 pixels apart. With three properties, y ends at 8 + 3 × 26 = 86 and
				// the dialog is 130 high.
				editor.SetBounds(240, y, 200, 22);
				Label label = new Label();
				label.Text = property.Name;
				label.SetBounds(8, y + 3, 230, 20);
				dialog.Controls.Add(label);
				dialog.Controls.Add(editor);
				y += 26;
			}
			Button btnOK = new Button();
			btnOK.Text = Resources.IDS_OK;
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(259, y + 8);
			Button btnCancel = new Button();
			btnCancel.Text = Resources.IDS_CANCEL;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(365, y + 8);
			dialog.Controls.Add(btnOK);
			dialog.Controls.Add(btnCancel);
			dialog.AcceptButton = btnOK;
			dialog.CancelButton = btnCancel;
			dialog.ClientSize = new Size(450, y + 44);
			// For example, a button text "Filter..." gives the title "Filter".
			dialog.Text = button.Text.TrimEnd('.');
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialog.MinimizeBox = false;
			dialog.MaximizeBox = false;
			dialog.StartPosition = FormStartPosition.CenterParent;

			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				// Only properties that got an editor are written back. Cancel writes nothing and
				// saves nothing.
				foreach (PropertyInfo property in typeof(Gateway).GetProperties())
				{
					if (dialog.Controls.ContainsKey(property.Name))
						property.SetValue(gateway, GetValue(dialog.Controls[property.Name]));
				}
				m_engine.Save();
			}
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			dialog.Dispose();
		}

		private static void SetValue(Control editor, object value)
		{
			if (editor is CheckBox)
				((CheckBox)editor).Checked = (bool)value;
			else if (editor is NumericUpDown)
				((NumericUpDown)editor).Value = (int)value;
			else
				editor.Text = (string)value ?? "";
		}

		private static object GetValue(Control editor)
		{
			if (editor is CheckBox)
				return ((CheckBox)editor).Checked;
			if (editor is NumericUpDown)
				return (int)((NumericUpDown)editor).Value;
			return editor.Text;
		}

		private void InitializeComponent()
		{
			this.m_progressForm = new ProgressForm();
			this.panelGateway = StandardGatewayUserControl.Instance;
			this.panelRight = new Panel();
			this.listGateways = new ListBox();
			this.btnApply = new Button();
			this.richTextStatus = new RichTextBox();
			this.panelGateway.OnSelectedGatewayHasChanged += new System.EventHandler(this.RefreshList);
			this.panelGateway.OnSyncNowButtonClicked += new System.EventHandler(this.OnSyncNow);
			this.panelGateway.OnFilterButtonClicked += new System.EventHandler(this.OnFilter);
			this.panelGateway.OnDatabaseReaderButtonClicked += new System.EventHandler(this.OnDatabaseReader);
			this.panelRight.AutoScroll = true;
			this.panelRight.Controls.Add(this.panelGateway);
			this.panelRight.Controls.Add(this.btnApply);
			this.panelRight.Dock = DockStyle.Fill;
			this.listGateways.DisplayMember = "Name";
			this.listGateways.Dock = DockStyle.Left;
			this.listGateways.Width = 200;
			this.listGateways.SelectedIndexChanged += new System.EventHandler(this.OnGatewaySelected);
			this.btnApply.Location = new Point(357, 336);
			this.btnApply.Size = new Size(100, 28);
			this.btnApply.Text = Resources.IDS_APPLY;
			this.btnApply.Click += new System.EventHandler(this.OnApply);
			this.richTextStatus.Dock = DockStyle.Bottom;
			this.richTextStatus.Height = 140;
			this.richTextStatus.ReadOnly = true;
			this.ClientSize = new Size(670, 520);
			this.Controls.Add(this.panelRight);
			this.Controls.Add(this.listGateways);
			this.Controls.Add(this.richTextStatus);
			this.Text = Resources.IDS_TITLE;
		}
	}
}
