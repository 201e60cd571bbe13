using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Common.NET;
using SyncServicesGateway.Controls;
using SyncServicesGateway.Properties;

namespace SyncServicesGateway
{
    /// <summary>
    /// Lists the engine's gateways; the selected one shows in the settings panel, runs on a worker
    /// thread with the progress window attached, and gets its filter and database reader settings
    /// edited here. The Reporter's log shows below.
    /// </summary>
    public class MainForm : Form
    {
        private readonly GatewayEngine engine;
        private readonly SidexisDatabaseReaderBase databaseReader;
        private readonly StandardGatewayUserControl panel = StandardGatewayUserControl.Instance;
        private readonly ProgressForm progressForm = new ProgressForm();
        private readonly ListBox listGateways = new ListBox { Dock = DockStyle.Left, Width = 200, DisplayMember = "Name" };
        private readonly Button btnApply = new Button { Location = new Point(357, 336), Size = new Size(100, 28) };
        private readonly RichTextBox richTextStatus = new RichTextBox { Dock = DockStyle.Bottom, Height = 140, ReadOnly = true };

        /// <param name="imageFilter">the valid licence's restriction on image data, set on every gateway</param>
        public MainForm(GatewayEngine engine, SidexisDatabaseReaderBase databaseReader, string imageFilter)
        {
            this.engine = engine;
            this.databaseReader = databaseReader;
            foreach (Gateway gateway in engine.Gateways)
                gateway.ImageFilter = imageFilter;

            Text = Resources.IDS_TITLE;
            ClientSize = new Size(670, 520);
            btnApply.Text = Resources.IDS_APPLY;
            Panel right = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            right.Controls.Add(panel);
            right.Controls.Add(btnApply);
            Controls.Add(right);
            Controls.Add(listGateways);
            Controls.Add(richTextStatus);

            panel.GatewayEngine = engine;
            panel.HasDatabaseReader = databaseReader.HasDatabaseSupport();
            panel.OnSelectedGatewayHasChanged += (s, e) => RefreshList();
            panel.OnSyncNowButtonClicked += OnSyncNow;
            panel.OnFilterButtonClicked += (s, e) => EditGateway(TitleOf(s), name =>
                name.StartsWith("Filter") || name == "GatewayPrexix" || name == "Ignore2DImageData");
            panel.OnDatabaseReaderButtonClicked += (s, e) => EditGateway(TitleOf(s), name =>
                name.StartsWith("IncludeDatabase") || name.StartsWith("DateOfDBItems2Include") || name.StartsWith("DatabaseRead"));
            btnApply.Click += (s, e) => panel.Apply();
            listGateways.SelectedIndexChanged += OnGatewaySelected;

            // The handle must exist before a worker thread marshals onto it.
            IntPtr handle = progressForm.Handle;
            Reporter.getInstance().AddForm(richTextStatus);
            RefreshList();
        }

        private static string TitleOf(object sender)
        {
            return (sender as Control)?.Text.TrimEnd('.') ?? Resources.IDS_TITLE;
        }

        private void RefreshList()
        {
            string selected = panel.SelectedGateway?.Name;
            listGateways.DataSource = null;
            listGateways.DataSource = engine.Gateways;
            listGateways.DisplayMember = "Name";
            int index = engine.Gateways.FindIndex(gw => gw.Name == selected);
            listGateways.SelectedIndex = index >= 0 ? index : (engine.Gateways.Count > 0 ? 0 : -1);
        }

        private void OnGatewaySelected(object sender, EventArgs e)
        {
            panel.SelectedGateway = listGateways.SelectedItem as Gateway;
            panel.UpdateUI();
        }

        private void OnSyncNow(object sender, EventArgs e)
        {
            Gateway gateway = panel.SelectedGateway;
            gateway.SetProgressForm(progressForm);
            new Thread(() => gateway.Contribute(true, engine, databaseReader)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Edits the selected gateway's properties whose names pass the selection, in a plain
        /// dialog: a check box per flag, a number per int, a text box per string. OK saves through
        /// the engine.
        /// </summary>
        private void EditGateway(string title, Func<string, bool> selection)
        {
            Gateway gateway = panel.SelectedGateway;
            PropertyInfo[] properties = typeof(Gateway).GetProperties().Where(p => selection(p.Name)).ToArray();
            using (Form dialog = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent })
            {
                Control[] editors = new Control[properties.Length];
                int y = 8;
                for (int i = 0; i < properties.Length; i++, y += 26)
                {
                    object value = properties[i].GetValue(gateway);
                    if (properties[i].PropertyType == typeof(bool))
                        editors[i] = new CheckBox { Checked = (bool)value };
                    else if (properties[i].PropertyType == typeof(int))
                        editors[i] = new NumericUpDown { Value = (int)value };
                    else
                        editors[i] = new TextBox { Text = (string)value ?? "" };
                    editors[i].Name = properties[i].Name;
                    editors[i].SetBounds(240, y, 200, 22);
                    dialog.Controls.Add(new Label { Text = properties[i].Name, Location = new Point(8, y + 3), Size = new Size(230, 20) });
                    dialog.Controls.Add(editors[i]);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(259, y + 8) };
                Button cancel = new Button { Text = Resources.IDS_CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(365, y + 8) };
                dialog.Controls.AddRange(new Control[] { ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.ClientSize = new Size(450, y + 44);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                for (int i = 0; i < properties.Length; i++)
                {
                    if (editors[i] is CheckBox check)
                        properties[i].SetValue(gateway, check.Checked);
                    else if (editors[i] is NumericUpDown number)
                        properties[i].SetValue(gateway, (int)number.Value);
                    else
                        properties[i].SetValue(gateway, editors[i].Text);
                }
                engine.Save();
            }
        }
    }
}
