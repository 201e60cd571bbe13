using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Media;
using Common.NET;
using CSDetectWindowsSessionState;
using Microsoft.Win32;
using System.Configuration;
using System.Globalization;
using System.Xml.Serialization;

namespace SyncServicesControl
{
    public class MainForm : System.Windows.Forms.Form
    {
        #region Constants
        public enum ERROR_CODE : int
        {
            S_OK = 0,
            E_UNKNOW_GATEWAY = 1,
            E_PROCESS_ALREADY_RUNNING = 2,
            E_IMVALID_LICENSE = 3,
            E_DESKTOP_LOCKED = 4,
            E_UNKNOWN = -9,
            E_INVALID_SIDEXIS_CONFIGURATION = -10,
        };

        public enum APPSTATE : int
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2,
            IMPORT2D = 3,
            IMPORT3D = 4,
        };

        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        private delegate void StatusHandler(string strStatus, APPSTATE nState);

        [DllImport("user32.dll", EntryPoint = "GetLastInputInfo")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        #endregion

        #region Members

        Common.NET.Reporter m_reporter;
        ISidexisApplication m_app;
        SidexisImportBase m_import;
        LicenseManager m_License;
        int m_nLanguage;
        bool m_IsSingleRun;
        int m_nCount;
        bool m_isRunning;
        string m_strCustomDICOMDIR;
        bool m_useCustomDicomdir;
        bool m_isNotifyActive;
        long m_nLastInputInfo;
        long m_nNotificationDuration;
        SoundPlayer m_playNotification;
        WindowsSession CSDetectWindowsSessionState;
        string m_strDB;
        private int m_nPollingDelay = 3000;
        private int m_nRet;
        #endregion

        #region Properties
        public bool IsSingleRun
        {
            set
            {
                m_IsSingleRun = value;
                if (!m_isRunning)
                {
                    // update controls
                    SetRunningState();
                }
            }
            get { return m_IsSingleRun; }
        }

        public int ExitCode
        {
            get { return m_nRet; }
        }
        #endregion

        #region Constructor
        public MainForm()
        {
            InitializeComponent();

         
            m_reporter = Common.NET.Reporter.getInstance();
            m_reporter.AddForm(richTextStatus);
            this.LoadConfiguration();
            m_reporter.Diagnose(this.GetSystemInformation());
            txtSysInfo.Text = this.GetSystemInformation();
            this.SetCurrentDirectory();
            // initialize memeber
            // create instance for selected gateway, the type of gateway is defined in the app.config
            if (m_strDB == "XG")
            {
                m_app = new SidexisXG();
                m_import = new SidexisXGImport();
            }
            else if (m_strDB == "SIDEXIS4")
            {
                m_app = new Sidexis4();
                m_import = new Sidexis4Import();
            }
            m_playNotification = new SoundPlayer(global::SyncServicesControl.Properties.Resources.notify);
            // PollingDelay from the config replaces the designer interval of 2000 ms. When the
            // setting is absent, the default of 3000 ms applies.
            timerProc.Interval = m_nPollingDelay;
            timerProc.Enabled = false;
            m_IsSingleRun = false;
            m_nCount = 0;
            m_License = new LicenseManager("SSG", 5);
            Common.NET.LanguageCollector oLangCol = new Common.NET.LanguageCollector();
            int nDefaultIndex;
            // nDefaultIndex is an index into lng. "English" is inserted at position 0 ahead of it,
            // so the index is shifted by one, and -1 (no match) falls back to English.
            Common.NET.CultureInfoDisplayItem[] lng = oLangCol.GetLanguages(Common.NET.LanguageCollector.LanguageNameDisplay.NativeName, out nDefaultIndex);
            comboBoxLanguage.Items.Add("English");
            comboBoxLanguage.Items.AddRange(lng);
            if (nDefaultIndex == -1)
            {
                nDefaultIndex = 0;
            }
            else
            {
                nDefaultIndex += 1;
            }

            m_nLanguage = nDefaultIndex;
            // Setting SelectedIndex raises LanguageChangeHandler. m_nLanguage is assigned first,
            // so this initial selection does not count as a change.
            this.comboBoxLanguage.SelectedIndex = m_nLanguage;

            // set checkbox "auto start" UI
            this.checkBoxAuto.Checked = this.m_isNotifyActive;

            CSDetectWindowsSessionState = new WindowsSession();
            // The saved IsRunning value decides whether the form opens in the running or the
            // paused state.
            if (m_isRunning)
            {
                // update controls
                SetRunningState();
            }
            else
            {
                SetPausedState();
            }
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Loads the application.
        /// Checks the license.
        /// Add listener to session events that might lock sidexis
        ///  SessionLock, SessionUnlock, SessionLogon, SessionLogoff
        ///  
        ///  Note: SessionLogon and SessionLogoff events are not supported.Registered event handlers will never raise the events(  http://msdn.microsoft.com/en-us/library/microsoft.win32.sessionswitchreason.aspx)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // On the first check, the license dialog is offered once. If the license is still
            // invalid, the application exits.
            if (!CheckLicenseStatus(true))
            {
                m_nRet = (int)ERROR_CODE.E_IMVALID_LICENSE;
                // Returns at once: the status line below runs DoEvents, which under Mono takes
                // the quit message that Shutdown posted, and the program would not end.
                Shutdown();
                return;
            }
            if (!InitializeSidexisDatabase())
            {
                this.SetStatusMessage(Properties.Resources.ERR_WRONG_CONFIGURATION, APPSTATE.ERROR);
                m_reporter.Error(Properties.Resources.ERR_WRONG_CONFIGURATION);
                // A single run ends here, with the exit code InitializeSidexisDatabase set.
                if (m_IsSingleRun)
                {
                    Shutdown();
                    return;
                }
            }
            // The session handler is added after the licence and database checks, and it only logs
            // lock and unlock. Whether polling continues is decided by IsValidState on each tick.
            CSDetectWindowsSessionState.StateChanged += new EventHandler<SessionSwitchEventArgs>(WindowsSessionState_StateChanged);
        }

        void WindowsSessionState_StateChanged(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                m_reporter.Information(Properties.Resources.INFO_DESKTOP_LOCKED);
            }
            if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                m_reporter.Information(Properties.Resources.INFO_DESKTOP_UNLOCKED);
            }
        }

        /// <summary>
        /// Gets the xG database object and the system properties from your configuration
        /// </summary>
        private bool InitializeSidexisDatabase()
        {
            /*create a sidexis instance*/
            var init = false;
            if (m_app != null)
            {
                init = m_app.Init();
                if (init)
                {
                    m_import.SetSIOMINFile(m_app.FromStation);
                }
            }

            // Without a valid configuration no timer is armed, and a single run fails.
            if (!init)
            {
                m_nRet = (int)ERROR_CODE.E_INVALID_SIDEXIS_CONFIGURATION;
                return false;
            }
            // Single-run mode arms only the one-shot start timer, normal mode the polling timer.
            if (m_IsSingleRun)
            {
                this.timerStart.Enabled = true;
                return init;
            }
            this.timerProc.Enabled = true;
            SetStatusMessage(Properties.Resources.INFO_FOR_DATA, APPSTATE.OK);

            return init;
        }


        /// <summary>
        /// close application by clicking OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Clicked(object sender, System.EventArgs e)
        {
            this.Hide();
            Shutdown();
        }


        /// <summary>
        /// Invokes Shutdown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Handler(object sender, System.EventArgs e)
        {
            this.Hide();
            Shutdown();
        }


        /// <summary>
        /// store configuration to app.config and exit the application
        /// </summary>
        private void Shutdown()
        {
           
            
            /*Stop the Timer*/
            this.timerProc.Stop();
            this.timerProc.Enabled = false;
            /*free memory*/
            if (m_reporter != null)
            {
                // The pauses before and after stopping the reporter give pending log output time
                // to be written.
                System.Threading.Thread.Sleep(1000);
                m_reporter.Stop();
                System.Threading.Thread.Sleep(200);
            }
            /*store the config*/
            this.SaveConfiguration();
            Application.Exit();
        }

        /// <summary>
        /// If workstation is locked then no update will be perfomed
        /// </summary>
        /// <returns></returns>
        private bool IsValidState()
        {
            /*Avoid work in clients sesssion
             * there is no problem in multi-desktop machines,
             * since sidexis is running in client sessions*/
            if (CSDetectWindowsSessionState.IsLocked())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executes singlerun. 
        /// </summary>
        public int SingleRun()
        {
            // This is the headless variant of timerStart_Tick. It runs synchronously and returns
            // an ERROR_CODE value instead of closing the form. It does not handle the custom
            // DICOMDIR mode.
            m_IsSingleRun = true;
            m_reporter.Information("Singlerun...");
            if (!InitializeSidexisDatabase())
            {
                m_reporter.Error(Properties.Resources.ERR_WRONG_CONFIGURATION);
                return (int)MainForm.ERROR_CODE.E_INVALID_SIDEXIS_CONFIGURATION;
            }
            // This run is the single run: the start timer armed above must not start another.
            this.timerStart.Enabled = false;

            // A locked desktop skips the whole run, with a distinct return code.
            if (!IsValidState())
            {
                return (int)MainForm.ERROR_CODE.E_DESKTOP_LOCKED;
            }

            if (IsReadyForImport())
            {
                m_reporter.Information(Properties.Resources.INFO_IMPORT_DATA);
                int nVal = 0;
                String strMessage = string.Empty;
                if (!m_import.SupportMultipleFoldersImport)
                {
                    String strNextDataSet = string.Empty;
                    // iterate as long as there is at least one data set to transfer/import
                    while (true) // don't use m_import.Count count because not decremented by each trasfer
                    {
                        strNextDataSet = m_import.GetNextDataSetName();
                        // if GetNextDataSetName() returns an empty string there is no new data set to transfer
                        if (strNextDataSet.Length == 0)
                            break;
                        // feedback user of new current data set to transfer 
                        strMessage = String.Format(Properties.Resources.STATUS_IMPORT_DATASET, Path.GetFileName(strNextDataSet));
                        m_reporter.Information(strMessage);
                        // DoEvents keeps the log display painting between synchronous transfers.
                        System.Windows.Forms.Application.DoEvents();
                        // trigger new transfer of current data set
                        nVal = m_import.ImportNextDataSet(strNextDataSet, false);
                        if (nVal <= 0)
                            break; // avoid infinite looping
                    }
                }
                else
                {
                    int nCount = m_import.Count;
                    if (nCount > 0)
                    {
                        strMessage = String.Format(Properties.Resources.STATUS_IMPORT_NUMBER_OF_DATASETS, nCount);
                        SetStatusMessage(strMessage, APPSTATE.OK);
                        nVal = m_import.ImportNextDataSet(String.Empty, false);
                    }
                }
                m_reporter.Information("finished.");
            }
            return (int)MainForm.ERROR_CODE.S_OK;
        }


        /// <summary>
        /// Changes the text at application status line. Writes it to buffer and displays it 
        /// as long as the size of buffer does not reach its maximum value.
        /// </summary>
        /// <param name="strStatus"></param>
        /// <param name="nState"></param>
        private void SetStatusMessage(string strStatus, APPSTATE nState)
        {
            if (this.textBoxStatus.InvokeRequired)
            {
                StatusHandler handler = new StatusHandler(this.SetStatusMessage);
                // Calls from other threads are marshalled to the UI thread, because controls may
                // only be touched there.
                this.Invoke(handler, new object[] { strStatus, nState });
            }
            else
            {
                this.textBoxStatus.Text = strStatus;
                if (nState == APPSTATE.OK)
                {
                    this.pictureBoxStatus.Image = global::SyncServicesControl.Properties.Resources.accepted_48;
                    m_reporter.Information(strStatus);
                }

                if (nState == APPSTATE.WARNING)
                {
                    this.pictureBoxStatus.Image = global::SyncServicesControl.Properties.Resources.warning_48;
                    m_reporter.Warning(strStatus);
                }

                if (nState == APPSTATE.ERROR)
                {
                    this.pictureBoxStatus.Image = global::SyncServicesControl.Properties.Resources.cancel_48;
                    m_reporter.Error(strStatus);
                }

                if (nState == APPSTATE.IMPORT2D)
                {
                    this.pictureBoxStatus.Image = global::SyncServicesControl.Properties.Resources.Import_2D_48;
                    m_reporter.Information(strStatus);
                }

                if (nState == APPSTATE.IMPORT3D)
                {
                    this.pictureBoxStatus.Image = global::SyncServicesControl.Properties.Resources.Import_3D_48;
                    m_reporter.Information(strStatus);
                }
               
                // Repainting and DoEvents here let status changes show up during long blocking
                // steps in the timer handlers.
                this.Update();
                Application.DoEvents();
            }
        }


        /// <summary>
        /// Called in fix time interval, if application is running.
        /// look for data sets to import
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerFunc_Tick(object sender, System.EventArgs e)
        {
            try
            {
                Application.DoEvents();
                // The timer is stopped while a tick runs, because imports and the Sleep calls in
                // IsReadyForImport can take longer than the interval. Without this, ticks would
                // pile up and re-enter through DoEvents. It is turned on again only at the end of
                // a tick that completes normally.
                this.timerProc.Enabled = false;
                string strMessage = string.Empty;

                if (m_isRunning)
                {
                    // do not update sidexis, if the workstion is locked.
                    if (IsValidState())
                    {
                        if (m_useCustomDicomdir)
                        {
                            // check if DICOMDIR was updated and is available
                            if (IsReadyForDicomdirImport())
                            {
                                this.SetStatusMessage(Properties.Resources.INFO_IMPORT_DATA, APPSTATE.IMPORT3D);
                                string strDataSetName = m_import.GetNextDataSetName();
                                if (!string.IsNullOrEmpty(strDataSetName))
                                {
                                    strMessage = String.Format(Properties.Resources.STATUS_IMPORT_DATASET, strDataSetName);
                                    SetStatusMessage(strMessage, APPSTATE.IMPORT3D);
                                    // The true argument selects the custom DICOMDIR import path.
                                    // Only one data set is imported per tick in this mode.
                                    m_import.ImportNextDataSet(strDataSetName, true); // change to private DICOMDIR
                                }
                                SetStatusMessage(Properties.Resources.INFO_FOR_DATA, APPSTATE.OK);
                            }
                        }
                        else if (IsReadyForImport())
                        {
                            this.SetStatusMessage(Properties.Resources.INFO_IMPORT_DATA, APPSTATE.IMPORT3D);
                            int nVal = 0;
                            if (!m_import.SupportMultipleFoldersImport)
                            {
                                String strNextDataSet = string.Empty;
                                // iterate as long as there is at least one data set to transfer/import
                                while (true) // don't use m_import.Count count because not decremented by each trasfer
                                {
                                    strNextDataSet = m_import.GetNextDataSetName();
                                    // The info is read before the empty-name check. It is used
                                    // only when a name was returned.
                                    String strNextDataSetInfo = m_import.GetNextDataSetInfos();
                                    // if GetNextDataSetName() returns an empty string there is no new data set to transfer
                                    if (strNextDataSet.Length == 0)
                                        break;
                                    // feedback user of new current data set to transfer 
                                    var patientInfo = strNextDataSetInfo.Split(',');
                                    strMessage = string.Format(Properties.Resources.INFO_PATIENT_SET, patientInfo[0], patientInfo[1], patientInfo[2], patientInfo[3], patientInfo[4]);
                                    SetStatusMessage(strMessage, APPSTATE.IMPORT3D);

                                    // trigger new transfer of current data set
                                    nVal = m_import.ImportNextDataSet(strNextDataSet, false);
                                    // A result of zero or less ends the loop, so a data set that
                                    // keeps failing is not retried forever within one tick.
                                    if (nVal <= 0)
                                        break; // avoid infinite looping
                                }
                            }
                            else
                            {
                                // Importers that handle several folders take the whole batch in
                                // one call with an empty name, instead of one set at a time.
                                int nCount = m_import.Count;
                                if (nCount > 0)
                                {
                                    strMessage = String.Format(Properties.Resources.STATUS_IMPORT_NUMBER_OF_DATASETS, nCount);
                                    SetStatusMessage(strMessage, APPSTATE.IMPORT3D);
                                    m_import.ImportNextDataSet(String.Empty, false);
                                }
                            }
                            SetStatusMessage(Properties.Resources.INFO_FOR_DATA, APPSTATE.OK);
                        }

                    }
                    // A full collection is forced after each running tick, while nothing else is
                    // happening.
                    GC.Collect();
                }
                // not running, but feedback to SIDEXIS status
                else
                {
                    if (m_useCustomDicomdir)
                    {
                        if (m_import.ReadExistingDICOMDIRSets() == true)
                        {
                            // m_nCount is the number of data sets already announced while paused.
                            // Only the difference is reported and plays a sound, so the same sets
                            // are not announced on every tick. For example, Count 5 with 3 already
                            // announced reports 2.
                            int nCount = m_import.Count - m_nCount;
                            if (nCount > 0)
                            {
                                m_nCount = m_import.Count;
                                StringBuilder strBuilder = new StringBuilder();
                                strBuilder.AppendLine(nCount.ToString() + Properties.Resources.IDS_INFO_PATIENTLIST);
                                m_reporter.Information(strBuilder.ToString().TrimEnd(new char[] { '\r', '\n' }));
                                this.m_playNotification.Play();
                            }
                        }
                    }
                    else
                    {
                        if (m_import.ReadExistingdataSets() == true)
                        {
                            int nCount = m_import.Count - m_nCount;
                            if (nCount > 0)
                            {
                                m_nCount = m_import.Count;
                                StringBuilder strBuilder = new StringBuilder();
                                strBuilder.AppendLine(nCount.ToString() + Properties.Resources.IDS_INFO_PATIENTLIST);
                                strBuilder.Append(m_import.GetPatientList(nCount));
                                m_reporter.Information(strBuilder.ToString().TrimEnd(new char[] { '\r', '\n' }));
                                m_playNotification.Play();
                            }
                        }
                    }
                    // Sets that have left the folder no longer count as announced, so that new
                    // ones are announced again.
                    m_nCount = Math.Min(m_nCount, m_import.Count);
                }
                CheckLastUserActivity();
                // The timer restarts only here. An exception leaves it stopped and shuts the
                // application down.
                this.timerProc.Enabled = true;

            }

            catch (Exception exc)
            {
                // Any failure during polling pauses the system, tells the user, and exits the
                // application instead of retrying.
                this.timerProc.Enabled = false;
                m_isRunning = false;
                SetPausedState();
                m_reporter.Exception("Timerfunc exception", exc);
                MessageBox.Show(Properties.Resources.IDS_ERR_OPERATION + exc.Message, Properties.Resources.IDS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Shutdown();
            }
        }


        /// <summary>
        /// check elapsed time since last kb/mmc intervention
        /// changes mode auto pause -> on the fly
        /// </summary>
        private void CheckLastUserActivity()
        {
            // Idle detection is off, so the running state is changed only by the start/stop
            // button.
            if (!this.m_isNotifyActive)
            {
                return;
            }
            // count the tick's since startup
            int nTickCount = System.Environment.TickCount;
            // time of last user input as tickCount
            int lastInputTickCount = 0;
            // calculated elapsed time since as tickCount
            int diffTickCount = 0;
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;
            // get last user input from the windows api
            if (GetLastInputInfo(ref lastInputInfo))
            {
                // GetLastInputInfo reports time in the same millisecond tick base as
                // Environment.TickCount. Both are cast to int so the subtraction below keeps
                // working after the tick counter wraps.
                lastInputTickCount = (int)lastInputInfo.dwTime;
                // Zero means no reference input time has been taken since the last start or the
                // last enabling of idle detection. The first reading becomes the reference, so
                // that input made before now does not count as new activity.
                if (this.m_nLastInputInfo == 0)
                {
                    m_nLastInputInfo = lastInputTickCount;
                }
                // calc the elapsed time since last user input
                diffTickCount = nTickCount - lastInputTickCount;
                // if system is running and there is a new user input -> change mode to auto pause
                if (lastInputTickCount > m_nLastInputInfo && m_isRunning)
                {
                    m_isRunning = false;
                    SetPausedState();
                    this.SaveConfiguration();
                    // change to the default idle detection state
                    lastInputTickCount = 0;
                    return;
                }
                // if system is not running and elapsed time since last user input is more than the configured timeout -> run
                if (diffTickCount > m_nNotificationDuration && !m_isRunning)
                {
                    m_isRunning = true;
                    m_nLastInputInfo = 0;
                    SetRunningState();
                    this.SaveConfiguration();
                    // notify user
                    this.m_playNotification.Play();
                }
            }

        }


        /// <summary>
        /// Returns true is a data set is found that has to be imported/transferred to the Sidexis import location
        /// Checks the SIDEXIS user state and asks if there is a new dataset to import or if SIDEXIS is running in a
        /// state where else in queue or import in progress.
        /// 
        /// </summary>
        private bool IsReadyForDicomdirImport()
        {
            // check if new data set is stored in configurable input folder
            bool bResult = m_import.ReadExistingDICOMDIRSets();
            if (!bResult)
            {
                return false;
            }
            // and wait for sidexis app to be synchronized/idling (e.g. returned from fusion session or device activation and still loading and showing patient)
            if (!m_import.IsSidexisIdle(false)) // IsSidexisIdle() examines opened windows of main sidexis application and of started sessions as well
            {
                return false;
            }
            //
            // if a "new" dicomdir data set is found then sidexis should be ready to import data
            m_reporter.Information(m_import.Count + " custom DICOMDIR data sets found ready for import.");
            return bResult;
        }


        /// <summary>
        /// Similar to IsReadyForDicomdirImport above but with checks for "x-ray device import" status (jobs in sidexis transfer Queue)
        /// </summary>
        /// <returns></returns>
        private bool IsReadyForImport()
        {
            // first check if SIDEXIS target mailslot is locked or accessible (maybe a locked transfer process is running)
            // if we wait too long here we ran the risk of overwriting the data files in the input folder if the timeout is expired
            // and sidexis has not yet discovered them... ... 2000ms is the default value set in sidexis
            long nJobCount = 0;
            // Step one: the target mailslot must be accessible within 2000 ms. If it is not, the
            // tick ends and is retried on the next one, instead of waiting longer while files in
            // the input folder may still be waiting to be picked up.
            if (!m_app.IsTargetMailslotAccessible(2000))
            {
                this.Update();
                Application.DoEvents();
                return false;
            }
            // second test: check sidexis queue for transferring and oher jobs (2D queue)... 
            bool bIsQueueIdle = m_app.IsIdleForSlidaImportJobs(ref nJobCount);
            if (!bIsQueueIdle)
            {
                // The queue is busy, but the imaging application itself is idle. The mailslots can
                // then be cleared before importing.
                if (m_import.IsSidexisIdle(false)) // so, if sidexis (and noone else) has an opened session we can flush the target mailslots and proceed
                {
                    // For this application type, the flush call blocks for up to 3600000 ms (one
                    // hour) while the import status is shown. After it returns, the checks
                    // continue without a second queue check.
                    if (m_app.SidexisType == "SIDEXIS4")
                    {
                        // hold up sidexis to properly clear target mailslots for Sidexis 4 (since mailslots feedback IDs are unused)
                        // at least the application instance forces a SIDEXIS TRANSFER window...
                        this.SetStatusMessage(Properties.Resources.STATUS_IMPORT_2D_DATA, APPSTATE.IMPORT2D);
                        m_app.FlushTargetMailslot(3600000);
                        this.SetStatusMessage(Properties.Resources.INFO_FOR_DATA, APPSTATE.OK);
                    }
                    else
                    {
                        // just check if target mailslot is locked or accessible (maybe a locked transfer process is running)
                        if (m_app.IsTargetMailslotAccessible(1000))
                        {
                            // Otherwise the application window is brought forward and given 5 s to
                            // finish its queue before the queue is checked again. If activation
                            // fails, or the queue is still busy, the method returns false after a
                            // further 1 s pause.
                            if (m_app.ActivateWindow())
                            {
                                // wait (SIDEXIS time to export all exported images to xg database and/or the user to get aware of the SIDEXIS window...
                                // (since there may be the case of import window overlapping and blocking sidexis queue)
                                Thread.Sleep(5000);
                                // re-check if there is still a queue state/transfer in progress
                                if (!m_app.IsIdleForSlidaImportJobs(ref nJobCount))
                                {
                                    m_reporter.Diagnose("###SIDEXIS not idle");
                                    Application.DoEvents();
                                    Thread.Sleep(1000);
                                    return false;
                                }
                            }
                            else
                            {
                                Application.DoEvents();
                                Thread.Sleep(1000);
                                return false;
                            }
                        }
                        else
                        {
                            m_reporter.Diagnose("###SIDEXIS not idle because input mailslot file is locked prior activation.");
                            Application.DoEvents();
                            Thread.Sleep(1000);
                            return false;

                        }
                    }
                
                }
                else
                {
                    this.m_reporter.Warning("Patient still selected in SIDEXIS or SIDEXIS is not idle. Cannot import data!");
                    Application.DoEvents();
                    Thread.Sleep(1000);
                    return false;
                }
            }
            // Data sets are looked for only after the queue checks pass, so an empty input folder
            // costs only the mailslot and queue checks.
            bool bResult = m_import.ReadExistingdataSets();
            if (!bResult)
            {
                return false;
            }
            m_reporter.Information(m_import.Count + " data sets found ready for import. (" + nJobCount + ")");
            // third (last) test but very sensitive: check for DENTALLAB JOBS (from PlanScan Software (.LabCase))
            if (!m_import.IsSidexisIdle(true))
            {
                m_reporter.Diagnose("###SIDEXIS not in idle state, e.g. Patient still selected");
                return false;
            }
            return bResult;
        }


        /// <summary>
        /// Invokes Shutdown when the form is closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Shutdown's own Application.Exit closes the form again; Mono, unlike .NET, does not
            // ignore that nested call, so it would start Shutdown once more, without end.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
                this.Shutdown();
        }


        /// <summary>
        /// the initial thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerStart_Tick(object sender, System.EventArgs e)
        {
            // This is a one-shot timer: it turns itself off first, so single-run work is done once
            // even if a later step throws.
            this.timerStart.Enabled = false;
            SetStatusMessage(Properties.Resources.INFO_FOR_DATA, APPSTATE.OK);
            m_reporter.Information("Singlerun...");
            Application.DoEvents();

            // With a locked desktop the run ends at once, with a distinct exit code.
            if (!IsValidState())
            {
                m_reporter.Information("No operation due to locked desktop.");
                m_nRet = (int)MainForm.ERROR_CODE.E_DESKTOP_LOCKED;
                Close();
                return;
            }

            if (m_useCustomDicomdir)
            {
                if (IsReadyForDicomdirImport())
                {
                    this.SetStatusMessage(Properties.Resources.INFO_IMPORT_DATA, APPSTATE.IMPORT3D);
                    Application.DoEvents();
                    string strDataSetName = m_import.GetNextDataSetName();
                    if (!string.IsNullOrEmpty(strDataSetName))
                    {
                        string strMessage = String.Format(Properties.Resources.STATUS_IMPORT_DATASET, strDataSetName);
                        SetStatusMessage(strMessage, APPSTATE.IMPORT3D);
                        m_import.ImportNextDataSet(strDataSetName, true); // change to private DICOMDIR
                    }
                    SetStatusMessage(Properties.Resources.INFO_FOR_DATA, APPSTATE.OK);
                }
            }
            else if (IsReadyForImport())
            {
                this.SetStatusMessage(Properties.Resources.INFO_IMPORT_DATA, APPSTATE.IMPORT3D);
                Application.DoEvents();

                int nVal = 0;
                String strMessage = string.Empty;
                if (m_import.SupportMultipleFoldersImport)
                {
                    int nCount = m_import.Count;
                    if (nCount > 0)
                    {
                        strMessage = String.Format(Properties.Resources.STATUS_IMPORT_NUMBER_OF_DATASETS, nCount);
                        SetStatusMessage(strMessage, APPSTATE.IMPORT3D);
                        m_import.ImportNextDataSet(String.Empty, false);
                    }
                }
                else
                {
                    String strNextDataSet = String.Empty;
                    // iterate as long as there is at least one data set to transfer/import
                    while (true) // don't use m_import.Count count because not decremented by each trasfer
                    {
                        strNextDataSet = m_import.GetNextDataSetName();
                        // if GetNextDataSetName() returns an empty string there is no new data set to transfer
                        if (strNextDataSet.Length == 0)
                        {
                            m_reporter.Diagnose("Could not access next 3D data set.");
                            break;
                        }
                        // feedback user of new current data set to transfer 
                        var patientInfo = m_import.GetNextDataSetInfos().Split(',');

                        strMessage = string.Format(Properties.Resources.INFO_PATIENT_SET, patientInfo[0], patientInfo[1], patientInfo[2], patientInfo[3], patientInfo[4]);
                        SetStatusMessage(strMessage, APPSTATE.IMPORT3D);

                        strMessage = String.Format(Properties.Resources.STATUS_IMPORT_DATASET, Path.GetFileName(strNextDataSet));
                        m_reporter.Information(strMessage);
                        Application.DoEvents();
                        // trigger new transfer of current data set
                        nVal = m_import.ImportNextDataSet(strNextDataSet, false);
                        if (nVal <= 0)
                            break; // avoid infinite looping
                    }
                }
            }
            m_reporter.Information("finished.");
            // The exit code is set to success before the form closes, whatever the import loop
            // returned.
            m_nRet = (int)MainForm.ERROR_CODE.S_OK;
            Application.DoEvents();
            // Closing raises FormClosing, which runs Shutdown and saves the configuration.
            Close();
        }

        #endregion


        #region Methods
        /// <summary>
        /// get the version of the application
        /// </summary>
        /// <returns></returns>
        public string GetSystemInformation()
        {
            Version v = Assembly.GetEntryAssembly().GetName().Version;
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SyncServicesControl by NORMEBEX Version:{0}.{1}.{2}.{3} - {4}", new object[] { v.Major, v.Minor, v.Build, v.Revision, m_strDB });
            return builder.ToString();
        }


        /// <summary>
        /// Sets the current directory to the folder of the application.
        /// </summary>
        private void SetCurrentDirectory()
        {
            // Working directory is the executable's folder, so relative paths resolve next to it
            // and not to the launch directory.
            var path = System.Reflection.Assembly.GetEntryAssembly().Location;
            Environment.CurrentDirectory = Path.GetDirectoryName(path);
        }


        /// <summary>
        /// opens the license form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLicense_Click(object sender, EventArgs e)
        {
            LicenseForm form = new LicenseForm(this.m_License);
            form.ShowDialog();
            CheckLicenseStatus(false);
        }

        /// <summary>
        /// validates the license
        /// </summary>
        /// <param name="bInitial"></param>
        /// <returns></returns>
        private bool CheckLicenseStatus(bool bInitial)
        {
            if (!this.m_License.Validate())
            {
                if (bInitial)
                {
                    LicenseForm form = new LicenseForm(this.m_License);
                    form.ShowDialog();
                    if (!this.m_License.Validate())
                    {
                        m_reporter.Warning("Invalid, missing license.");
                        return false;
                    }
                }
                else
                {
                    m_reporter.Warning("Invalid, missing license.");
                    return false;

                }

            }
            ShowLicensedModules();
            return true;
        }

        /// <summary>
        /// shows the controls of the valid license's modules
        /// </summary>
        private void ShowLicensedModules()
        {
            // The custom DICOMDIR controls are shown only when the license has that module.
            // Without it they are hidden and unchecked, and m_useCustomDicomdir is cleared, since
            // the checkbox handler runs only when the box was checked.
            uint nCount = this.m_License.m_nCountItems;
            if (this.m_License.m_pModules["custom dicomdir"] != null)
            {
                checkBoxDICOMDIR.Visible = true;
                btnBrowseDICOMDIR.Visible = true;
                textBoxDICOMDIR.Visible = true;
                textBoxDICOMDIR.Text = m_strCustomDICOMDIR;
                checkBoxDICOMDIR.Checked = m_useCustomDicomdir;
                if (m_useCustomDicomdir)
                {
                    btnBrowseDICOMDIR.Enabled = true;
                    textBoxDICOMDIR.Enabled = true;
                    // The licensed path is pushed to the importer only when the option is active.
                    m_import.CustomDicomDir = m_strCustomDICOMDIR;
                }
                else
                {
                    btnBrowseDICOMDIR.Enabled = false;
                    textBoxDICOMDIR.Enabled = false;
                }

            }
            else
            {
                checkBoxDICOMDIR.Visible = false;
                btnBrowseDICOMDIR.Visible = false;
                textBoxDICOMDIR.Visible = false;
                checkBoxDICOMDIR.Checked = false;
                m_useCustomDicomdir = false;
                textBoxDICOMDIR.Text = string.Empty;
            }
            m_reporter.Diagnose(this.m_License.GetModuleLicenseNames());
        }

        /// <summary>
        ///  Triggered, when the selection in the combobox has changed -> new language choosen 
        ///  set the new language and restart the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanguageChangeHandler(object sender, System.EventArgs e)
        {
            CultureInfo lang;
            // The "English" entry is the plain string added in the constructor. Every other entry
            // is a CultureInfoDisplayItem.
            if (comboBoxLanguage.SelectedItem.ToString().CompareTo("English") == 0)
            {
                lang = new CultureInfo("");
            }
            else
            {
                lang = ((Common.NET.CultureInfoDisplayItem)comboBoxLanguage.SelectedItem).CultureInfo;
            }
            if (lang != null)
            {
                System.Globalization.FormLanguageSwitchSingleton.Instance.ChangeCurrentThreadUICulture(lang);
                System.Globalization.FormLanguageSwitchSingleton.Instance.ChangeLanguage(this);
                int nIndex = comboBoxLanguage.SelectedIndex;
                // when language changes, restart application
                if (nIndex != this.m_nLanguage)
                {
                    string strLCID;
                    // Invariant culture has LCID 127. It is stored as 1033 (English, United
                    // States), so the saved setting names a concrete culture.
                    if (lang.TextInfo.LCID == 127)
                    {
                        strLCID = "1033";
                    }
                    else
                    {
                        strLCID = lang.TextInfo.LCID.ToString();
                    }
                    Common.NET.ConfigSettings.WriteSetting("Language", strLCID);

                    Restart();
                }
            }
        }


        /// <summary>
        /// simulate Restart
        /// </summary>
        private void Restart()
        {
            // Only the current form is repainted here. The saved language is read from the
            // configuration at the next start.
            this.Update();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// start or stops the system
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartstop_Click(object sender, EventArgs e)
        {
            if (m_isRunning)
            {
                m_isRunning = false;
                SetPausedState();
            }
            else
            {
                m_isRunning = true;
                SetRunningState();
            }
            SaveConfiguration();

        }


        /// <summary>
        /// change the controls to app is running 
        /// </summary>
        private void SetRunningState()
        {
            // Clearing the reference input time makes idle detection take a fresh reading after
            // every start, whether manual or automatic.
            this.m_nLastInputInfo = 0;
            this.btnStartStop.Image = global::SyncServicesControl.Properties.Resources.media_playback_pause;
            // All top-level controls are disabled while running, except the start/stop button,
            // which is enabled again below. Child controls of the panels follow their panel's
            // Enabled state.
            this.EnabledeControl(false);
            m_reporter.Information("System state: started.");
            
        }


        /// <summary>
        /// change the controls to app is not running 
        /// </summary>
        private void SetPausedState()
        {
            this.btnStartStop.Image = global::SyncServicesControl.Properties.Resources.media_playback_start;
            // The announced count is cleared on pause, so the first paused tick reports every
            // waiting data set again.
            m_nCount = 0;
            this.EnabledeControl(true);
            m_reporter.Information("System state: paused.");
            Application.DoEvents();

        }


        /// <summary>
        /// store critical application config settings to app.config
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                Common.NET.ConfigSettings.WriteSetting("IsRunning", this.m_isRunning.ToString());
                Common.NET.ConfigSettings.WriteSetting("IdleDetect", this.m_isNotifyActive.ToString());
                Common.NET.ConfigSettings.WriteSetting("IdleDetectTimeout", this.m_nNotificationDuration.ToString());
                // MaxImportTime is read from m_import, so saving throws NullReferenceException
                // when no gateway was created. The error is logged and nothing more is saved.
                Common.NET.ConfigSettings.WriteSetting("MaxImportTime", this.m_import.Timeout.ToString());
                Common.NET.ConfigSettings.WriteSetting("CustomDicomdir", this.m_strCustomDICOMDIR);
                Common.NET.ConfigSettings.WriteSetting("UseCustomDicomdir", this.m_useCustomDicomdir.ToString());
            }
            catch (Exception e)
            {
                m_reporter.Exception(e);
            }
        }


        /// <summary>
        /// read critical application config settings from app.config
        /// </summary>
        public void LoadConfiguration()
        {
            try
            {
                this.m_isRunning = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings.Get("IsRunning"));
                this.m_isNotifyActive = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings.Get("IdleDetect"));
                this.m_nNotificationDuration = Convert.ToInt64(System.Configuration.ConfigurationManager.AppSettings.Get("IdleDetectTimeout"));
                this.m_strCustomDICOMDIR = System.Configuration.ConfigurationManager.AppSettings.Get("CustomDicomdir");
                this.m_useCustomDicomdir = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings.Get("UseCustomDicomdir"));
                this.m_strDB = System.Configuration.ConfigurationManager.AppSettings.Get("DB");
                // PollingDelay is optional. An empty or missing value keeps the field's default.
                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings.Get("PollingDelay")))
                    m_nPollingDelay = (int)Convert.ToInt64(System.Configuration.ConfigurationManager.AppSettings.Get("PollingDelay"));
            }
            catch
            {
                m_isRunning = false;
            }
        }


        private void checkBoxAuto_CheckedChanged(object sender, EventArgs e)
        {
            // The value is compared first, so setting Checked from the constructor to the saved
            // value does not save the configuration again.
            if (this.m_isNotifyActive != this.checkBoxAuto.Checked)
            {
                this.m_isNotifyActive = this.checkBoxAuto.Checked;
                SaveConfiguration();
                if (this.m_isNotifyActive)
                {
                    // Turning idle detection on resets the reference input time, so earlier input
                    // is not treated as new activity.
                    this.m_nLastInputInfo = 0;
                }
            }
        }

        /// <summary>
        /// control logic .. enables/disables control's when the app is started
        /// </summary>
        /// <param name="bEnable"></param>
        private void EnabledeControl(bool bEnable)
        {
            foreach (Control control in this.Controls)
            {
                control.Enabled = bEnable;
            }
            this.btnStartStop.Enabled = true;
            Update();
        }


        /// <summary>
        /// opens a folder browser dialog 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonBrowseDICOMDIR_Click(object sender, EventArgs e)
        {
            this.folderBrowserDialog.Description = Properties.Resources.IDS_DICOMDIR_BROWSE_DESCRIPTION;
            this.folderBrowserDialog.SelectedPath = m_strCustomDICOMDIR;
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxDICOMDIR.Text = folderBrowserDialog.SelectedPath;
                m_strCustomDICOMDIR = folderBrowserDialog.SelectedPath;
                // The chosen folder is applied to the importer and saved at once. Setting the text
                // box above also raises its TextChanged handler.
                m_import.CustomDicomDir = m_strCustomDICOMDIR;
                this.SaveConfiguration();
            }

        }


        /// <summary>
        /// enables or disables the custom DICOMDIR controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBoxDICOMDIR_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxDICOMDIR.Checked)
            {
                textBoxDICOMDIR.Enabled = true;
                btnBrowseDICOMDIR.Enabled = true;
            }
            else
            {
                textBoxDICOMDIR.Enabled = false;
                btnBrowseDICOMDIR.Enabled = false;
            }
            // The checkbox updates only the field. The new value is saved on the next
            // SaveConfiguration call from elsewhere.
            this.m_useCustomDicomdir = this.checkBoxDICOMDIR.Checked;
        }


        /// <summary>
        /// stores the custom DICOMDIR path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxDICOMDIR_TextChanged(object sender, EventArgs e)
        {
            // Every keystroke updates the importer and writes the configuration.
            this.m_strCustomDICOMDIR = this.textBoxDICOMDIR.Text;
            m_import.CustomDicomDir = m_strCustomDICOMDIR;
            this.SaveConfiguration();
        }
        #endregion

        #region Designer

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.RichTextBox richTextStatus;
        private System.Windows.Forms.PictureBox pictureBoxStatus;
        private System.Windows.Forms.TextBox textBoxStatus;
        private System.Windows.Forms.Timer timerProc;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Timer timerStart;
        private System.Windows.Forms.TextBox txtSysInfo;
        private System.Windows.Forms.Button btnLicense;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.Button btnStartStop;
        private System.Windows.Forms.CheckBox checkBoxAuto;
        private System.Windows.Forms.Button btnBrowseDICOMDIR;
        private System.Windows.Forms.TextBox textBoxDICOMDIR;
        private System.Windows.Forms.CheckBox checkBoxDICOMDIR;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnBrowseDICOMDIR = new System.Windows.Forms.Button();
            this.textBoxDICOMDIR = new System.Windows.Forms.TextBox();
            this.checkBoxDICOMDIR = new System.Windows.Forms.CheckBox();
            this.checkBoxAuto = new System.Windows.Forms.CheckBox();
            this.btnLicense = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtSysInfo = new System.Windows.Forms.TextBox();
            this.richTextStatus = new System.Windows.Forms.RichTextBox();
            this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
            this.textBoxStatus = new System.Windows.Forms.TextBox();
            this.timerProc = new System.Windows.Forms.Timer(this.components);
            this.timerStart = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnStartStop = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.panel1.Controls.Add(this.comboBoxLanguage);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Name = "panel1";
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.BackColor = System.Drawing.SystemColors.Info;
            this.comboBoxLanguage.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxLanguage, "comboBoxLanguage");
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.TabStop = false;
            this.toolTip.SetToolTip(this.comboBoxLanguage, resources.GetString("comboBoxLanguage.ToolTip"));
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.LanguageChangeHandler);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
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
            // pictureBox2
            // 
            this.pictureBox2.Image = global::SyncServicesControl.Properties.Resources.applications_system;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::SyncServicesControl.Properties.Resources.SyncServices;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.panel2.Controls.Add(this.btnBrowseDICOMDIR);
            this.panel2.Controls.Add(this.textBoxDICOMDIR);
            this.panel2.Controls.Add(this.checkBoxDICOMDIR);
            this.panel2.Controls.Add(this.checkBoxAuto);
            this.panel2.Controls.Add(this.btnLicense);
            this.panel2.Controls.Add(this.btnOK);
            this.panel2.Controls.Add(this.txtSysInfo);
            this.panel2.Name = "panel2";
            // 
            // btnBrowseDICOMDIR
            // 
            resources.ApplyResources(this.btnBrowseDICOMDIR, "btnBrowseDICOMDIR");
            this.btnBrowseDICOMDIR.Name = "btnBrowseDICOMDIR";
            this.btnBrowseDICOMDIR.UseVisualStyleBackColor = true;
            this.btnBrowseDICOMDIR.Click += new System.EventHandler(this.buttonBrowseDICOMDIR_Click);
            // 
            // textBoxDICOMDIR
            // 
            resources.ApplyResources(this.textBoxDICOMDIR, "textBoxDICOMDIR");
            this.textBoxDICOMDIR.Name = "textBoxDICOMDIR";
            this.textBoxDICOMDIR.TextChanged += new System.EventHandler(this.textBoxDICOMDIR_TextChanged);
            // 
            // checkBoxDICOMDIR
            // 
            resources.ApplyResources(this.checkBoxDICOMDIR, "checkBoxDICOMDIR");
            this.checkBoxDICOMDIR.ForeColor = System.Drawing.Color.Silver;
            this.checkBoxDICOMDIR.Name = "checkBoxDICOMDIR";
            this.toolTip.SetToolTip(this.checkBoxDICOMDIR, resources.GetString("checkBoxDICOMDIR.ToolTip"));
            this.checkBoxDICOMDIR.UseVisualStyleBackColor = true;
            this.checkBoxDICOMDIR.CheckedChanged += new System.EventHandler(this.checkBoxDICOMDIR_CheckedChanged);
            // 
            // checkBoxAuto
            // 
            resources.ApplyResources(this.checkBoxAuto, "checkBoxAuto");
            this.checkBoxAuto.ForeColor = System.Drawing.Color.Silver;
            this.checkBoxAuto.Name = "checkBoxAuto";
            this.checkBoxAuto.UseVisualStyleBackColor = true;
            this.checkBoxAuto.CheckedChanged += new System.EventHandler(this.checkBoxAuto_CheckedChanged);
            // 
            // btnLicense
            // 
            resources.ApplyResources(this.btnLicense, "btnLicense");
            this.btnLicense.Image = global::SyncServicesControl.Properties.Resources.application_certificate;
            this.btnLicense.Name = "btnLicense";
            this.toolTip.SetToolTip(this.btnLicense, resources.GetString("btnLicense.ToolTip"));
            this.btnLicense.UseVisualStyleBackColor = true;
            this.btnLicense.Click += new System.EventHandler(this.buttonLicense_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.toolTip.SetToolTip(this.btnOK, resources.GetString("btnOK.ToolTip"));
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OK_Clicked);
            // 
            // txtSysInfo
            // 
            this.txtSysInfo.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.txtSysInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtSysInfo, "txtSysInfo");
            this.txtSysInfo.ForeColor = System.Drawing.Color.Silver;
            this.txtSysInfo.Name = "txtSysInfo";
            // 
            // richTextStatus
            // 
            resources.ApplyResources(this.richTextStatus, "richTextStatus");
            this.richTextStatus.BackColor = System.Drawing.SystemColors.Info;
            this.richTextStatus.Name = "richTextStatus";
            this.toolTip.SetToolTip(this.richTextStatus, resources.GetString("richTextStatus.ToolTip"));
            // 
            // pictureBoxStatus
            // 
            this.pictureBoxStatus.Image = global::SyncServicesControl.Properties.Resources.accepted_48;
            resources.ApplyResources(this.pictureBoxStatus, "pictureBoxStatus");
            this.pictureBoxStatus.Name = "pictureBoxStatus";
            this.pictureBoxStatus.TabStop = false;
            // 
            // textBoxStatus
            // 
            resources.ApplyResources(this.textBoxStatus, "textBoxStatus");
            this.textBoxStatus.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxStatus.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.textBoxStatus.Name = "textBoxStatus";
            // 
            // timerProc
            // 
            this.timerProc.Interval = 2000;
            this.timerProc.Tick += new System.EventHandler(this.timerFunc_Tick);
            // 
            // timerStart
            // 
            this.timerStart.Interval = 2000;
            this.timerStart.Tick += new System.EventHandler(this.timerStart_Tick);
            // 
            // btnStartStop
            // 
            this.btnStartStop.Image = global::SyncServicesControl.Properties.Resources.media_playback_start;
            resources.ApplyResources(this.btnStartStop, "btnStartStop");
            this.btnStartStop.Name = "btnStartStop";
            this.toolTip.SetToolTip(this.btnStartStop, resources.GetString("btnStartStop.ToolTip"));
            this.btnStartStop.UseVisualStyleBackColor = true;
            this.btnStartStop.Click += new System.EventHandler(this.btnStartstop_Click);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnStartStop);
            this.Controls.Add(this.textBoxStatus);
            this.Controls.Add(this.pictureBoxStatus);
            this.Controls.Add(this.richTextStatus);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }


}
