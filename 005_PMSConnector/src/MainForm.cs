/*
 * Runs a tray-resident window that, in server mode, polls a configured input file, parses it into
 * patient data, inserts that data as tokens into a configured target, and then can switch to a
 * configured application. Settings are read once from the application config into a Settings
 * object at construction and written back, every key at once, whenever a setting control changes.
 * A one-second timer drives the polling only while m_bIsRunning is set. The load handler and the
 * start/stop button move between server mode, which starts the timer and locks the settings
 * controls, and edit mode, which stops it and unlocks them. A license check gates the load, and
 * status messages go to a shared reporter that is given the form's rich text box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Common.NET;
using PMSConnector.Properties;
using PMSConnector.Server;
using System.Globalization;
using System.Diagnostics.Contracts;
using SyncServicesControl;

namespace PMSConnector
{
    /// <summary>
    /// All of this form's events are wired in InitializeComponent. Its ControlBox is off, so the
    /// window is hidden through the OK button and the program is ended through the tray menu's exit
    /// item.
    /// </summary>
    public class MainForm : Form
    {
        // only-server switch
        private bool _bIsServerMode;

        /// <summary>
        /// Read only in onFormLoad: when true, the form starts in server mode even if the saved
        /// ServerMode setting is false.
        /// </summary>
        public bool IsServerMode { get => _bIsServerMode; set => _bIsServerMode = value; }

        /// <summary>
        /// Read only in onFormLoad, after the license check has passed, to start the window
        /// minimized.
        /// </summary>
        public bool RunMinimized { get => _bRunMinimized; set => _bRunMinimized = value; }

        private bool _bRunMinimized;

        /// <summary>
        /// Shared reporter instance. The constructor gives it the status box, and closeService
        /// stops it.
        /// </summary>
        private Reporter m_oReporter;

        /// <summary>
        /// Created with fixed arguments in the constructor. checkLicense validates it, the license
        /// dialog receives it, and GetSystemInformation reads its pmstype value.
        /// </summary>
        private LicenseManager m_oLicensing;

        /// <summary>
        /// True in server mode, false in edit mode, so that the start/stop button switches to the
        /// other mode.
        /// </summary>
        private bool m_bIsRunning = false;

        /// <summary>
        /// In-memory copy of the config values. getSettings fills it, updateSettings changes it,
        /// and refreshGUI and every timer tick read it.
        /// </summary>
        private Settings m_Settings = null;

        /// <summary>
        /// Combo index of the saved language. A selection change persists the language only when
        /// the new index differs from this one.
        /// </summary>
        private int mi_Language = 0;

        /// <summary>
        /// Success is zero; the configuration and unknown failures are negative and the others
        /// positive.
        /// </summary>
        public enum ERROR_CODE
        {
            // returned when everything is OK
            S_OK = 0,

            // returned when the gateway was not found
            E_UNKNOW_GATEWAY = 1,

            // returned when another process is running
            E_PROCESS_ALREADY_RUNNING = 2,

            // returned when there is no ValidInstance
            E_IMVALID_LICENSE = 3,

            // returned when the Windows desktop is locked
            E_DESKTOP_LOCKED = 4,

            // Invalid sidexis application configuration
            E_INVALID_SIDEXIS_CONFIGURATION = -10,

            // returned when an uncaught exception is caught
            E_UNKNOWN = -9
        }

        /// <summary>
        /// The order matters: the designer controls must exist before the status box goes to the
        /// reporter and before the tray icon, timer and language combo are set up.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            m_oReporter = Reporter.getInstance();
            m_oReporter.AddForm(richTextStatus);

            m_oLicensing = new LicenseManager("SSG", 5);
            // getSettings returns null if reading the config throws. Every later use of m_Settings
            // would then fail with a null reference. A boolean value it cannot read is no such
            // failure: it reads as false.
            m_Settings = getSettings();

            // The tray icon carries the settings and exit menu and stays visible while the form is
            // hidden, so the hidden program stays reachable.
            this.notifyIconServer.ContextMenuStrip = this.contextMenuServer;
            this.notifyIconServer.Visible = true;

            // The timer starts disabled, and only doServerMode starts it, so no polling happens
            // before the load handler has chosen the mode.
            liveTimer.Interval = 1000;
            liveTimer.Enabled = false;

            int iCurrentLanguageIndex;
            // Returns the available cultures and the position of the current one in that array, or
            // -1 when it is not found.
            CultureInfoDisplayItem[] languages = new LanguageCollector().GetLanguages(LanguageCollector.LanguageNameDisplay.LocalName, out iCurrentLanguageIndex);
            // English is always combo item 0, so every array index shifts by one. For example, a
            // current-language index of 2 becomes combo index 3, and -1 falls back to 0 (English).
            comboBoxLanguage.Items.Add("English");

            comboBoxLanguage.Items.AddRange(languages);

            // not found
            if (iCurrentLanguageIndex == -1)
                iCurrentLanguageIndex = 0;
            else
                iCurrentLanguageIndex += 1;

            mi_Language = iCurrentLanguageIndex;
            // Setting SelectedIndex raises SelectedIndexChanged, which applies the culture to the
            // form. Because the index equals mi_Language, nothing is written to the config.
            comboBoxLanguage.SelectedIndex = mi_Language;
        }

        #region Events

        /// <summary>
        /// The license dialog can be shown up to three times here: twice through checkLicense(true)
        /// and once more inside it. If the license is still invalid, closeService closes the form
        /// and the handler stops there.
        /// </summary>
        private void onFormLoad(object sender, EventArgs e)
        {
            if (!checkLicense(true))
            {
                if (!checkLicense(true))
                {
                    closeService();
                    return;
                }
            }

            // write system information to status window
            m_oReporter.Diagnose(GetSystemInformation());

            // refresh UI
            refreshGUI();

            // maximize or minimize window
            if (RunMinimized)
                WindowState = FormWindowState.Minimized;

            // check server mode switch, if true then we are not in edit mode.
            if (m_Settings.ServerMode || IsServerMode)
                doServerMode();
            else
                doEditMode();
        }

        /// <summary>
        /// Tray settings item: Show undoes the Hide done by the OK button, and Normal undoes a
        /// minimized start.
        /// </summary>
        private void onShowSettings(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        private void onExitServiceCommand(object sender, EventArgs e)
        {
            closeService();
        }

        /// <summary>
        /// OK button: only hides the window, so the timer and the tray icon keep running.
        /// </summary>
        private void onCloseCommand(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Shuts down in a fixed order. It stops the timer so no tick starts during shutdown, waits
        /// a second, stops the reporter and waits 200 ms more, then removes and disposes the tray
        /// icon, pumps pending messages and closes the form. Setting notifyIconServer to null makes
        /// a second call skip the icon step.
        /// </summary>
        private void closeService()
        {
            liveTimer.Stop();
            liveTimer.Enabled = false;

            // proper closing of the service 
            if (m_oReporter != null)
            {
                System.Threading.Thread.Sleep(1000);

                m_oReporter.Stop();

                System.Threading.Thread.Sleep(200);
            }
            if (notifyIconServer != null)
            {
                notifyIconServer.Visible = false;
                notifyIconServer.Dispose();
                notifyIconServer = null;
            }

            // Give the Windows GUI system some processing time to finish previously executed jobs
            Application.DoEvents();

            Close();
        }

        /// <summary>
        /// License button: the dialog is modal. The re-check afterwards only logs a warning or the
        /// license report; it never closes the form or changes the mode.
        /// </summary>
        private void onShowLicense(object sender, EventArgs e)
        {
            LicenseForm f = new LicenseForm(m_oLicensing);
            f.ShowDialog();
            checkLicense(false);
        }

        /// <summary>
        /// Returns true when the license validates, either at once or, when the dialog is allowed,
        /// after the user has seen it once. Each false result logs a warning and each true result
        /// logs the license report. With the flag false, no dialog appears.
        /// </summary>
        private bool checkLicense(bool iShowLicensingDialogForm)
        {
            bool bRet = m_oLicensing.Validate();

            // we don't have a valid license for the reporter instance...
            if (!bRet)
            {
                // if we are supposed to show the license dialog...
                if (iShowLicensingDialogForm)
                {
                    LicenseForm f = new LicenseForm(m_oLicensing);
                    f.ShowDialog();

                    // Validates again because the dialog was given m_oLicensing and may have
                    // changed it.
                    if (!m_oLicensing.Validate())
                    {
                        m_oReporter.Warning("Invalid, missing license.");
                        return false;
                    }
                }
                else
                {
                    m_oReporter.Warning("Invalid, missing license.");
                    return false;
                }
            }

            // log some diagnosis for futher debugging purposes
            m_oReporter.Diagnose(m_oLicensing.GetReport());

            return true;
        }

        /// <summary>
        /// Toggles on m_bIsRunning. Both target methods also set the flag themselves, so the
        /// assignments here match what they set.
        /// </summary>
        private void onStartStop(object sender, EventArgs e)
        {
            if (m_bIsRunning)
            {
                m_bIsRunning = false;
                doEditMode();
            }
            else
            {
                m_bIsRunning = true;
                doServerMode();
            }
        }

        // server mode starts the file scanner to bridge 
        // from exam legacy file exchange to connector
        private void doServerMode()
        {
            // The flag is set before the timer starts because each tick re-enables the timer only
            // while the flag is true.
            m_bIsRunning = true;
            liveTimer.Start();
            btnStartStop.Image = Resources.media_playback_pause;
            labelStatus.Text = Resources.IDS_MSG_RUNNINGMODE;
            // Locks the settings controls while ticks read m_Settings.
            enableSettings(false);
            m_oReporter.Information("System state: started.");
        }

        // this is just for setup and testing purposes
        private void doEditMode()
        {
            // Clearing the flag also keeps a tick in progress from re-enabling the timer when it
            // ends. This can happen because a tick pumps messages and may process this click.
            m_bIsRunning = false;
            liveTimer.Stop();
            btnStartStop.Image = Resources.media_playback_start;
            labelStatus.Text = Resources.IDS_MSG_EDITMODE;
            enableSettings(true);
            m_oReporter.Information("System state: paused.");
        }

        // use delegate for thread-safe call
        private delegate void setEnabledCallback(bool IsEnabled);

        // update controls
        private void enableSettings(bool IsEnabled)
        {
            // When called off the UI thread, the method re-enters itself through Invoke, so the
            // control changes always run on the thread that owns the controls.
            if (buttonOK.InvokeRequired)
            {
                setEnabledCallback d = new setEnabledCallback(enableSettings);
                this.Invoke(d, new object[] { IsEnabled });
            }
            else
            {
                // Only direct children of the form are toggled. The two panels (header, and the
                // bar with the license and OK buttons) are skipped. Disabling groupBox1 disables
                // every setting inside it.
                foreach (Control c in Controls)
                {
                    if (!(c is Panel))
                        c.Enabled = IsEnabled;
                }
                // The loop above also disabled the start/stop button, so it is re-enabled here and
                // the mode can always be switched back.
                btnStartStop.Enabled = true;
                buttonOK.Enabled = true;
                this.Update();
            }
        }

        /// <summary>
        /// Copies m_Settings into the controls. Assigning Checked and Text does not raise the Click
        /// or Leave handlers, so nothing is written back to the config here.
        /// </summary>
        private void refreshGUI()
        {
            textBoxInputFile.Text = m_Settings.InputFile;
            textBoxSidexisPath.Text = m_Settings.SidexisApplicationPath;
            textBoxSiominFile.Text = m_Settings.SiominFile;
            checkBoxInsertSpaces.Checked = m_Settings.InsertSpaceBeforeCardId;
            checkBoxInsertXToken.Checked = m_Settings.InsertXToken;
            checkBoxServerMode.Checked = m_Settings.ServerMode;
            txtBirthdateFormat.Text = m_Settings.BirthdateFormat;

            labelLicensedPMS.Text = GetSystemInformation();

            // force the user interface to refresh
            Update();
            // Lets pending paint messages run before onFormLoad continues.
            Application.DoEvents();
        }

        /// <summary>
        /// Refreshes only the version and license-type label; the settings controls are left as the
        /// user edited them.
        /// </summary>
        private void refreshSystemInformation()
        {
            labelLicensedPMS.Text = GetSystemInformation();

            // force the user interface to refresh
            Update();
            Application.DoEvents();
        }


        // read info
        private Settings getSettings()
        {
            // A boolean key that is missing, or whose value is not "True" or "False", reads as
            // false.
            try
            {
                Settings s = new Settings();
                bool bValue;

                s.InputFile = System.Configuration.ConfigurationManager.AppSettings.Get("InputFile");
                bool.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("ServerMode"), out bValue);
                s.ServerMode = bValue;
                s.SidexisApplicationPath = System.Configuration.ConfigurationManager.AppSettings.Get("SidexisApplicationPath");
                s.SiominFile = System.Configuration.ConfigurationManager.AppSettings.Get("SiominFile");
                bool.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("InsertSpacesBeforeCardId"), out bValue);
                s.InsertSpaceBeforeCardId = bValue;
                bool.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("CreateXrayImageOrder"), out bValue);
                s.InsertXToken = bValue;
                s.BirthdateFormat = System.Configuration.ConfigurationManager.AppSettings.Get("BirthdateFormat");

                // An empty or missing format falls back to day.month.year, under which a birthdate
                // reads as, for example, 07.03.1985.
                if (string.IsNullOrEmpty(s.BirthdateFormat))
                    s.BirthdateFormat = "dd.MM.yyyy";

                return s;
            }
            catch
            {
                return null;
            }
        }


        // save info
        private void updateSettings()
        {
            // Every change rewrites all seven keys, not only the one that changed. The key names
            // match those read by getSettings: the X token box is stored as CreateXrayImageOrder
            // and the spaces box as InsertSpacesBeforeCardId. m_Settings is updated before the
            // writes, so a failing write still leaves it matching the controls.
            try
            {
                m_Settings.InputFile = textBoxInputFile.Text;
                m_Settings.ServerMode = checkBoxServerMode.Checked;
                m_Settings.SidexisApplicationPath = textBoxSidexisPath.Text;
                m_Settings.SiominFile = textBoxSiominFile.Text;
                m_Settings.InsertSpaceBeforeCardId = checkBoxInsertSpaces.Checked;
                m_Settings.InsertXToken = checkBoxInsertXToken.Checked;
                m_Settings.BirthdateFormat = txtBirthdateFormat.Text;

                ConfigSettings.WriteSetting("InputFile", textBoxInputFile.Text);
                // bool.ToString gives True or False, which bool.TryParse in getSettings reads
                // back.
                ConfigSettings.WriteSetting("ServerMode", checkBoxServerMode.Checked.ToString());
                ConfigSettings.WriteSetting("SidexisApplicationPath", textBoxSidexisPath.Text);
                ConfigSettings.WriteSetting("SiominFile", textBoxSiominFile.Text);
                ConfigSettings.WriteSetting("InsertSpacesBeforeCardId", checkBoxInsertSpaces.Checked.ToString());
                ConfigSettings.WriteSetting("CreateXrayImageOrder", checkBoxInsertXToken.Checked.ToString());
                ConfigSettings.WriteSetting("BirthdateFormat", m_Settings.BirthdateFormat);
            }
            catch (Exception ex)
            {
                // A failure is only reported to the status window; the keys after the failing one
                // are not written.
                m_oReporter.Exception(ex);
            }
        }

        /// <summary>
        /// The three browse handlers share openFileDialog1. Each seeds the dialog with the current
        /// path and its folder, and only an OK result copies the choice back, saves all settings
        /// and refreshes the label.
        /// </summary>
        private void onOpenFileDialog(object sender, EventArgs e)
        {
            openFileDialog1.FileName = textBoxInputFile.Text;

            if (!String.IsNullOrEmpty(openFileDialog1.FileName))
            {
                openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
            }
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxInputFile.Text = openFileDialog1.FileName;
                updateSettings();
                refreshSystemInformation();
            }
        }

        /// <summary>
        /// Same flow as onOpenFileDialog, for the target file setting.
        /// </summary>
        private void onOpenFileDialogForSiominFile(object sender, EventArgs e)
        {
            openFileDialog1.FileName = textBoxSiominFile.Text;

            if (!String.IsNullOrEmpty(openFileDialog1.FileName))
            {
                openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
            }
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxSiominFile.Text = openFileDialog1.FileName;
                updateSettings();
                refreshSystemInformation();
            }
        }

        /// <summary>
        /// Same flow, for the application path used in the task switch after each parsed file.
        /// </summary>
        private void onOpenFileDialogForSidexisPath(object sender, EventArgs e)
        {
            openFileDialog1.FileName = textBoxSidexisPath.Text;

            if (!String.IsNullOrEmpty(openFileDialog1.FileName))
            {
                openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
            }
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxSidexisPath.Text = openFileDialog1.FileName;
                updateSettings();
                refreshSystemInformation();
            }
        }

        #endregion

        // retrieve system and calculator information
        public string GetSystemInformation()
        {
            Version ver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            StringBuilder s = new StringBuilder();

            s.AppendFormat("SyncServices PMS Connector by NORMEBEX Version:{0}.{1}.{2}.{3} - {4}",
                ver.Major, ver.Minor, ver.Build, ver.Revision, m_oLicensing.Values.Get("pmstype"));

            return s.ToString();
        }

        /// <summary>
        /// The timer is disabled while a tick runs, so a slow file or mailbox wait (up to 5 s plus
        /// 15 s) cannot cause overlapping ticks. It is re-enabled at the end only while the form is
        /// still open and in server mode, as a pause or exit during the tick leaves it stopped.
        /// </summary>
        private void liveTimer_Tick(object sender, EventArgs e)
        {
            // stop
            liveTimer.Enabled = false;

            // give some time for processing
            Application.DoEvents();

            //\: check for input file
            bool bContinue = true;
            // A missing file just re-arms the timer. An existing file is processed only when it is
            // non-empty and FileIsLocked reports it free; otherwise it is left for a later tick.
            if (System.IO.File.Exists(m_Settings.InputFile))
            {
                //\: read file size
                System.IO.FileInfo fi = new System.IO.FileInfo(m_Settings.InputFile);

                //\: check for file content (length == 0)
                if (fi.Length == 0)
                {
                    // skip since there is no content in the file
                    bContinue = false;
                    // An empty file counts as not yet written and is checked again on the next
                    // tick.
                    m_oReporter.Diagnose("Input file contains no data (yet), skip");
                }

                //\: continue when processing
                if (bContinue)
                {
                    // check if input file is locked
                    if (!Common.NET.Util.FileIsLocked(m_Settings.InputFile, 5000))
                        processInputFile(m_Settings.InputFile);
                    else
                        m_oReporter.Diagnose("Input file locked, try again...");
                }
            }

            // restart
            liveTimer.Enabled = m_bIsRunning && !IsDisposed;
        }

        /// <summary>
        /// Detects the encoding and parses the patient. If the target passes the accessibility
        /// check with 15000, it inserts the N and A tokens, plus the X token when enabled, and logs
        /// the record. The task switch runs whenever parsing succeeded and a path is set, even if
        /// the target was not accessible. Any exception is logged and swallowed, so the tick still
        /// re-arms the timer.
        /// </summary>
        private void processInputFile(string strPathToExchangeFile)
        {
            try
            {
                bool IsXTokenEnabled = m_Settings.InsertXToken;
                bool IsBlankCardIdEnabled = m_Settings.InsertSpaceBeforeCardId;
                string strSiominFile = m_Settings.SiominFile;
                string strSidexisApplicationPath = m_Settings.SidexisApplicationPath;
                string strBirthdateFormat = m_Settings.BirthdateFormat;

                // get file encoding
                System.Text.Encoding encoding =
                    Helper.GetFileEncoding(strPathToExchangeFile);

                // Logged before parsing, so the encoding is on record even when Parse fails.
                m_oReporter.Diagnose("Input file encoding: " + encoding.ToString());


                // parse patient data
                PatientData objPatientData =
                    InputFile.Parse(
                    strPathToExchangeFile,
                    encoding, 
                    IsBlankCardIdEnabled, 
                    true,
                    strBirthdateFormat);

                // process patient data
                if (objPatientData != null)
                {
                    // update siomin
                    SLIDAFile slidaFile = new SLIDAFile();
                    slidaFile.FileName = strSiominFile;

                    if (PMSConnector.Server.Util.IsTargetMailslotAccessible(strSiominFile,
                        15000))
                    {
                        slidaFile.InsertNToken(objPatientData);
                        slidaFile.InsertAToken(objPatientData);

                        // add x token
                        if (IsXTokenEnabled)
                        {
                            slidaFile.InsertXToken(objPatientData);
                        }


                        // log
                        m_oReporter.Diagnose(
                                String.Format(
                                    "RX {0}, {1}, {2}, {3}, {4}, {5}, X={6}",
                                    objPatientData.Name,
                                    objPatientData.FirstName,
                                    objPatientData.DateOfBirth,
                                    objPatientData.ExtCardIndex,
                                    objPatientData.PermanentDentist,
                                    objPatientData.Sex,
                                    IsXTokenEnabled)
                                        );
                    }

                    // update sidexis context
                    if (!String.IsNullOrEmpty(strSidexisApplicationPath))
                        PMSConnector.Server.Util.TaskSwitch(strSidexisApplicationPath);
                }
                else
                {
                    // A null parse result gives a warning and skips both the token insertion and
                    // the task switch.
                    m_oReporter.Warning("Could not parse patient data in "
                        + strPathToExchangeFile);
                }
            }
            catch (Exception ex)
            {
                m_oReporter.Exception("Could not process input data.", ex);
            }
        }

        /// <summary>
        /// X token checkbox: like the other checkbox handlers, it saves every setting and refreshes
        /// only the info label.
        /// </summary>
        private void settingsChanged(object sender, EventArgs e)
        {
            updateSettings();
            refreshSystemInformation();
        }

        #region Language Handling
        /// <summary>
        /// The English entry is a plain string and every other item is a CultureInfoDisplayItem, so
        /// the string compare must come first; the cast would fail on the English entry. English
        /// maps to the invariant culture.
        /// </summary>
        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            CultureInfo cc;

            if (comboBoxLanguage.SelectedItem.ToString().CompareTo("English") == 0)
                cc = new CultureInfo("");
            else
            {
                CultureInfoDisplayItem di = (CultureInfoDisplayItem)comboBoxLanguage.SelectedItem;
                cc = di.CultureInfo;
            }
            if (cc != null)
            {
                FormLanguageSwitchSingleton.Instance.ChangeCurrentThreadUICulture(cc);
                FormLanguageSwitchSingleton.Instance.ChangeLanguage(this);

                if (comboBoxLanguage.SelectedIndex.CompareTo(mi_Language) != 0)
                {
                    String str;

                    // 127 is the invariant culture's LCID, so English is stored as 1033 (en-US).
                    // For example, choosing English writes 1033 and choosing de-DE writes 1031.
                    if (cc.TextInfo.LCID == 127)
                        str = "1033";
                    else
                        str = cc.TextInfo.LCID.ToString();

                    ConfigSettings.WriteSetting("Language", str);
                    // Updated only after the write, so selecting the same item again writes
                    // nothing.
                    mi_Language = comboBoxLanguage.SelectedIndex;
                    refreshSystemInformation();
                }
            }
        }
        #endregion

        /// <summary>
        /// Spaces checkbox: the same save-and-refresh as the other settings handlers.
        /// </summary>
        private void onInsertSpacesChanged(object sender, EventArgs e)
        {
            updateSettings();
            refreshSystemInformation();
        }

        /// <summary>
        /// Server mode checkbox: this only changes the stored start mode. The current mode stays
        /// until the next load or a start/stop click.
        /// </summary>
        private void onSettingsChanged(object sender, EventArgs e)
        {
            updateSettings();
            refreshSystemInformation();
        }

        /// <summary>
        /// Runs on Leave, so the format is saved once when focus leaves the box. An empty entry is
        /// saved as empty, and the dd.MM.yyyy default is applied only by getSettings on the next
        /// start.
        /// </summary>
        private void onBirthdateFormatChanged(object sender, EventArgs e)
        {
            updateSettings();
            refreshSystemInformation();
            m_oReporter.Information("Saved new patient birthdate format: " + txtBirthdateFormat.Text);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Holds the context menu, tray icon and timer created with it, so that Dispose releases
        /// them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenuServer;
        private System.Windows.Forms.NotifyIcon notifyIconServer;
        private System.Windows.Forms.ToolStripMenuItem einstellungenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem beendenToolStripMenuItem;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnLicense;
        /// <summary>
        /// Its resource key and control Name are btnOK, not the field name.
        /// </summary>
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox txtSysInfo;
        private System.Windows.Forms.Button btnStartStop;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonSelectInputFile;
        private System.Windows.Forms.TextBox textBoxInputFile;
        private System.Windows.Forms.CheckBox checkBoxInsertSpaces;
        private System.Windows.Forms.CheckBox checkBoxInsertXToken;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonSelectSidexisPath;
        private System.Windows.Forms.TextBox textBoxSidexisPath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonSelectSiominFile;
        private System.Windows.Forms.TextBox textBoxSiominFile;
        private System.Windows.Forms.CheckBox checkBoxServerMode;
        private System.Windows.Forms.Label labelLicensedPMS;
        /// <summary>
        /// The constructor hands this box to the reporter as its output.
        /// </summary>
        private System.Windows.Forms.RichTextBox richTextStatus;
        private System.Windows.Forms.Timer liveTimer;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtBirthdateFormat;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblDefault;

        /// <summary>
        /// Disposes the container's components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: most texts, sizes and positions come from the form's resources through
        /// ApplyResources. Every event of this form is wired here: Load, the timer Tick, the tray
        /// items, the buttons, the checkbox Click events and the birthdate box's Leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.contextMenuServer = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.einstellungenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.beendenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIconServer = new System.Windows.Forms.NotifyIcon(this.components);
            this.panelTop = new System.Windows.Forms.Panel();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labelLicensedPMS = new System.Windows.Forms.Label();
            this.btnLicense = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.txtSysInfo = new System.Windows.Forms.TextBox();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtBirthdateFormat = new System.Windows.Forms.TextBox();
            this.checkBoxServerMode = new System.Windows.Forms.CheckBox();
            this.checkBoxInsertSpaces = new System.Windows.Forms.CheckBox();
            this.checkBoxInsertXToken = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonSelectSidexisPath = new System.Windows.Forms.Button();
            this.textBoxSidexisPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonSelectSiominFile = new System.Windows.Forms.Button();
            this.textBoxSiominFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonSelectInputFile = new System.Windows.Forms.Button();
            this.textBoxInputFile = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.richTextStatus = new System.Windows.Forms.RichTextBox();
            this.liveTimer = new System.Windows.Forms.Timer(this.components);
            this.lblDefault = new System.Windows.Forms.Label();
            this.contextMenuServer.SuspendLayout();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuServer
            // 
            this.contextMenuServer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.einstellungenToolStripMenuItem,
            this.beendenToolStripMenuItem});
            this.contextMenuServer.Name = "contextMenuServer";
            resources.ApplyResources(this.contextMenuServer, "contextMenuServer");
            // 
            // einstellungenToolStripMenuItem
            // 
            this.einstellungenToolStripMenuItem.Name = "einstellungenToolStripMenuItem";
            resources.ApplyResources(this.einstellungenToolStripMenuItem, "einstellungenToolStripMenuItem");
            this.einstellungenToolStripMenuItem.Click += new System.EventHandler(this.onShowSettings);
            // 
            // beendenToolStripMenuItem
            // 
            this.beendenToolStripMenuItem.Name = "beendenToolStripMenuItem";
            resources.ApplyResources(this.beendenToolStripMenuItem, "beendenToolStripMenuItem");
            this.beendenToolStripMenuItem.Click += new System.EventHandler(this.onExitServiceCommand);
            // 
            // notifyIconServer
            // 
            resources.ApplyResources(this.notifyIconServer, "notifyIconServer");
            // 
            // panelTop
            // 
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.panelTop.Controls.Add(this.comboBoxLanguage);
            this.panelTop.Controls.Add(this.textBox1);
            this.panelTop.Controls.Add(this.label2);
            this.panelTop.Controls.Add(this.pictureBox1);
            this.panelTop.Name = "panelTop";
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.BackColor = System.Drawing.SystemColors.Info;
            this.comboBoxLanguage.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxLanguage, "comboBoxLanguage");
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.TabStop = false;
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.ForeColor = System.Drawing.Color.Silver;
            this.textBox1.Name = "textBox1";
            this.textBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.Silver;
            this.label2.Name = "label2";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.panel2.Controls.Add(this.labelLicensedPMS);
            this.panel2.Controls.Add(this.btnLicense);
            this.panel2.Controls.Add(this.buttonOK);
            this.panel2.Controls.Add(this.txtSysInfo);
            this.panel2.Name = "panel2";
            // 
            // labelLicensedPMS
            // 
            resources.ApplyResources(this.labelLicensedPMS, "labelLicensedPMS");
            this.labelLicensedPMS.ForeColor = System.Drawing.Color.Silver;
            this.labelLicensedPMS.Name = "labelLicensedPMS";
            // 
            // btnLicense
            // 
            resources.ApplyResources(this.btnLicense, "btnLicense");
            this.btnLicense.Name = "btnLicense";
            this.btnLicense.UseVisualStyleBackColor = true;
            this.btnLicense.Click += new System.EventHandler(this.onShowLicense);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "btnOK");
            this.buttonOK.Name = "btnOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.onCloseCommand);
            // 
            // txtSysInfo
            // 
            this.txtSysInfo.BackColor = System.Drawing.SystemColors.ControlDark;
            this.txtSysInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtSysInfo, "txtSysInfo");
            this.txtSysInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.txtSysInfo.Name = "txtSysInfo";
            // 
            // btnStartStop
            // 
            this.btnStartStop.Image = global::PMSConnector.Properties.Resources.media_playback_start;
            resources.ApplyResources(this.btnStartStop, "btnStartStop");
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.UseVisualStyleBackColor = true;
            this.btnStartStop.Click += new System.EventHandler(this.onStartStop);
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.checkBoxServerMode);
            this.groupBox1.Controls.Add(this.checkBoxInsertSpaces);
            this.groupBox1.Controls.Add(this.checkBoxInsertXToken);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.buttonSelectSidexisPath);
            this.groupBox1.Controls.Add(this.textBoxSidexisPath);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.buttonSelectSiominFile);
            this.groupBox1.Controls.Add(this.textBoxSiominFile);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.buttonSelectInputFile);
            this.groupBox1.Controls.Add(this.textBoxInputFile);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblDefault);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.txtBirthdateFormat);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // txtBirthdateFormat
            // 
            resources.ApplyResources(this.txtBirthdateFormat, "txtBirthdateFormat");
            this.txtBirthdateFormat.Name = "txtBirthdateFormat";
            this.txtBirthdateFormat.Leave += new System.EventHandler(this.onBirthdateFormatChanged);
            // 
            // checkBoxServerMode
            // 
            resources.ApplyResources(this.checkBoxServerMode, "checkBoxServerMode");
            this.checkBoxServerMode.Name = "checkBoxServerMode";
            this.checkBoxServerMode.UseVisualStyleBackColor = true;
            this.checkBoxServerMode.Click += new System.EventHandler(this.onSettingsChanged);
            // 
            // checkBoxInsertSpaces
            // 
            resources.ApplyResources(this.checkBoxInsertSpaces, "checkBoxInsertSpaces");
            this.checkBoxInsertSpaces.Name = "checkBoxInsertSpaces";
            this.checkBoxInsertSpaces.UseVisualStyleBackColor = true;
            this.checkBoxInsertSpaces.Click += new System.EventHandler(this.onInsertSpacesChanged);
            // 
            // checkBoxInsertXToken
            // 
            resources.ApplyResources(this.checkBoxInsertXToken, "checkBoxInsertXToken");
            this.checkBoxInsertXToken.Name = "checkBoxInsertXToken";
            this.checkBoxInsertXToken.UseVisualStyleBackColor = true;
            this.checkBoxInsertXToken.Click += new System.EventHandler(this.settingsChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // buttonSelectSidexisPath
            // 
            resources.ApplyResources(this.buttonSelectSidexisPath, "buttonSelectSidexisPath");
            this.buttonSelectSidexisPath.Name = "buttonSelectSidexisPath";
            this.buttonSelectSidexisPath.UseVisualStyleBackColor = true;
            this.buttonSelectSidexisPath.Click += new System.EventHandler(this.onOpenFileDialogForSidexisPath);
            // 
            // textBoxSidexisPath
            // 
            resources.ApplyResources(this.textBoxSidexisPath, "textBoxSidexisPath");
            this.textBoxSidexisPath.Name = "textBoxSidexisPath";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // buttonSelectSiominFile
            // 
            resources.ApplyResources(this.buttonSelectSiominFile, "buttonSelectSiominFile");
            this.buttonSelectSiominFile.Name = "buttonSelectSiominFile";
            this.buttonSelectSiominFile.UseVisualStyleBackColor = true;
            this.buttonSelectSiominFile.Click += new System.EventHandler(this.onOpenFileDialogForSiominFile);
            // 
            // textBoxSiominFile
            // 
            resources.ApplyResources(this.textBoxSiominFile, "textBoxSiominFile");
            this.textBoxSiominFile.Name = "textBoxSiominFile";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonSelectInputFile
            // 
            resources.ApplyResources(this.buttonSelectInputFile, "buttonSelectInputFile");
            this.buttonSelectInputFile.Name = "buttonSelectInputFile";
            this.buttonSelectInputFile.UseVisualStyleBackColor = true;
            this.buttonSelectInputFile.Click += new System.EventHandler(this.onOpenFileDialog);
            // 
            // textBoxInputFile
            // 
            resources.ApplyResources(this.textBoxInputFile, "textBoxInputFile");
            this.textBoxInputFile.Name = "textBoxInputFile";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // richTextStatus
            // 
            resources.ApplyResources(this.richTextStatus, "richTextStatus");
            this.richTextStatus.BackColor = System.Drawing.SystemColors.Info;
            this.richTextStatus.Name = "richTextStatus";
            // 
            // liveTimer
            // 
            this.liveTimer.Tick += new System.EventHandler(this.liveTimer_Tick);
            // 
            // lblDefault
            // 
            resources.ApplyResources(this.lblDefault, "lblDefault");
            this.lblDefault.Name = "lblDefault";
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.richTextStatus);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.btnStartStop);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panelTop);
            this.Name = "MainForm";
            this.Load += new System.EventHandler(this.onFormLoad);
            this.contextMenuServer.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
