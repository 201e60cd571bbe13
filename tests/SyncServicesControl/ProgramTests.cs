using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common.NET;
using Microsoft.Win32;
using SyncServicesControl;
using Xunit;

namespace Tests.SyncServicesControl
{
    /// <summary>
    /// The program started as a user starts it, without a licence, in an AppDomain of its own
    /// (its configuration written by the test). Its instance mutex allows one start per test run,
    /// so the tests share it; after it, MainForm runs in that domain behind the licence.
    /// </summary>
    public class ProgramTests : IClassFixture<ProgramTests.Started>
    {
        public class Host : MarshalByRefObject
        {
            /// <summary>
            /// MainForm's handlers and fields are private instance members, so the host reaches
            /// them by reflection.
            /// </summary>
            private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

            private static object Call(MainForm form, string method, params object[] args)
            {
                // A renamed method makes GetMethod return null, and Invoke then throws
                // NullReferenceException.
                return typeof(MainForm).GetMethod(method, Private).Invoke(form, args);
            }

            private static string Saved(string key)
            {
                // Opens the configuration anew, so a value the form has just saved is seen. A
                // missing key throws NullReferenceException.
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key].Value;
            }

            /// <summary>Runs the action; returns the licence dialog's message, after closing the dialog.</summary>
            private static string ClosingTheLicenceDialog(Action run)
            {
                string message = null;
                // A Forms timer ticks only while this thread pumps messages, which here means
                // inside the dialog's modal loop. It checks every 500 ms.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form is LicenseForm)
                        {
                            // LicenseForm must hold a control named textMessage, or [0] throws.
                            message = form.Controls.Find("textMessage", true)[0].Text;
                            form.Close();
                            // Closing changes Application.OpenForms, so the enumeration stops
                            // here.
                            break;
                        }
                    }
                };
                timer.Start();
                // run blocks until the dialog is closed; message stays null if no dialog appeared.
                run();
                timer.Dispose();
                return message;
            }

            public string StartWithoutLicence()
            {
                // ExecuteAssembly runs Main in this domain. The program therefore reads the test's
                // configuration and takes its instance mutex in this process.
                return ClosingTheLicenceDialog(() => AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncServicesControl.exe")));
            }

            /// <summary>A /singlerun start's Load handler without a licence; returns the exit code.</summary>
            public int SingleRunWithoutLicence()
            {
                MainForm form = new MainForm();
                form.IsSingleRun = true;
                ClosingTheLicenceDialog(() => Call(form, "MainForm_Load", null, EventArgs.Empty));
                return form.ExitCode;
            }

            /// <summary>
            /// The window as its Load handler leaves it behind the licence check, for a licence
            /// without modules: the modules' controls set, the imaging application set up.
            /// </summary>
            private static MainForm Loaded(bool singleRun)
            {
                MainForm form = new MainForm();
                form.IsSingleRun = singleRun;
                // Same order as the Load handler behind the licence check: the modules' controls
                // are set before the imaging application is set up.
                Call(form, "ShowLicensedModules");
                Call(form, "InitializeSidexisDatabase");
                return form;
            }

            private static bool Armed(MainForm form, string timer)
            {
                return ((System.Windows.Forms.Timer)typeof(MainForm).GetField(timer, Private).GetValue(form)).Enabled;
            }

            /// <summary>A /singlerun start behind the licence: the start timer's tick when it is armed; returns the exit code.</summary>
            public int SingleRun()
            {
                using (MainForm form = Loaded(true))
                {
                    // When Load left the timer off, as with no mailslot, the exit code comes from
                    // the setup alone.
                    if (Armed(form, "timerStart"))
                        Call(form, "timerStart_Tick", null, EventArgs.Empty);
                    return form.ExitCode;
                }
            }

            /// <summary>The start timer's tick of a /singlerun start while the desktop is locked; returns the exit code and whether the window closed.</summary>
            public string SingleRunLocked()
            {
                using (MainForm form = Loaded(true))
                {
                    object session = typeof(MainForm).GetField("CSDetectWindowsSessionState", Private).GetValue(form);
                    // Raises a lock directly on the session detector, so the tick sees a locked
                    // desktop. It ends with code 4 and a disposed window.
                    session.GetType().GetMethod("OnSessionSwitch", Private).Invoke(session, new object[] { null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock) });
                    Call(form, "timerStart_Tick", null, EventArgs.Empty);
                    return form.ExitCode + " " + form.IsDisposed;
                }
            }

            /// <summary>The headless single run (SingleRun); returns its result and whether the start timer is left armed.</summary>
            public string HeadlessSingleRun()
            {
                using (MainForm form = new MainForm())
                {
                    Call(form, "ShowLicensedModules");
                    // SingleRun imports without the start timer, which must stay off so no second
                    // run follows.
                    return form.SingleRun() + " " + Armed(form, "timerStart");
                }
            }

            public bool PollingArmed()
            {
                using (MainForm form = Loaded(false))
                    return Armed(form, "timerProc");
            }

            /// <summary>One tick of the polling timer, after a click on start when asked; returns the log.</summary>
            public string Tick(bool start)
            {
                using (MainForm form = Loaded(false))
                {
                    RichTextBox log = (RichTextBox)form.Controls.Find("richTextStatus", true)[0];
                    // Reading Handle creates the log control's window before the tick writes to
                    // it.
                    IntPtr handle = log.Handle;
                    if (start)
                        Call(form, "btnStartstop_Click", null, EventArgs.Empty);
                    Call(form, "timerFunc_Tick", null, EventArgs.Empty);
                    // Lets messages queued by the tick run before the text is read.
                    Application.DoEvents();
                    return log.Text;
                }
            }

            /// <summary>Clicks start/stop; returns the saved IsRunning.</summary>
            private string StartStop(MainForm form)
            {
                Call(form, "btnStartstop_Click", null, EventArgs.Empty);
                return Saved("IsRunning");
            }

            public string ToggleStartStopTwice()
            {
                MainForm form = new MainForm();
                // The clicks run left to right: the first saves True, the second False.
                return StartStop(form) + " " + StartStop(form);
            }

            /// <summary>Idle checks while paused, right after an input on the display and past the timeout; whether the settings are unlocked (paused) after each.</summary>
            public string IdleChecks()
            {
                using (MainForm form = new MainForm())
                {
                    Control settings = form.Controls.Find("checkBoxAuto", true)[0];
                    // Moving the pointer one pixel makes a fresh input on the display. This needs
                    // xdotool and an X display.
                    Process.Start("xdotool", "mousemove_relative 1 1").WaitForExit();
                    Call(form, "CheckLastUserActivity");
                    string paused = settings.Enabled.ToString();
                    // 2500 ms is past the IdleDetectTimeout of 2000 in the fixture's
                    // configuration.
                    Thread.Sleep(2500);
                    Call(form, "CheckLastUserActivity");
                    return paused + " " + settings.Enabled;
                }
            }

            /// <summary>Chooses German in the language list; returns the saved Language and the close button's text.</summary>
            public string ChooseGerman()
            {
                // Choosing a language changes this thread's UI culture. It is restored afterwards
                // so later tests in the shared domain keep theirs.
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                MainForm form = new MainForm();
                ComboBox languages = (ComboBox)form.Controls.Find("comboBoxLanguage", true)[0];
                // Setting SelectedItem raises the list's change handler, which saves the choice
                // and relabels the window.
                languages.SelectedItem = languages.Items.OfType<CultureInfoDisplayItem>().First(item => item.CultureInfo.Name == "de");
                Thread.CurrentThread.CurrentUICulture = culture;
                return Saved("Language") + " " + form.Controls.Find("btnOK", true)[0].Text;
            }
        }

        public class Started : IDisposable
        {
            /// <summary>
            /// One folder serves every test of the class, since the fixture is shared.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "ssc_" + Guid.NewGuid().ToString("N"));
            public readonly Host Program;
            public readonly string LicenceMessage;

            public Started()
            {
                string mailslot = Path.Combine(Dir, "PDATA", "siomin.dat");
                Directory.CreateDirectory(Path.Combine(Dir, "PDATA", "SSGData"));
                // Only the ini file is written; the mailslot file it names is not created.
                File.WriteAllText(Path.Combine(Dir, "sifiledb.ini"), "[FromStation0]\nFile=" + mailslot + "\n");
                string config = Path.Combine(Dir, "SyncServicesControl.exe.config");
                // IsRunning False starts the program paused. IdleDetectTimeout 2000 is what
                // IdleChecks sleeps past. UseCustomDicomdir is True although the licence lacks
                // that module.
                File.WriteAllText(config, "<configuration><appSettings file=\"SyncServicesControl.user.config\">"
                    + "<add key=\"DB\" value=\"XG\" /><add key=\"Sidexis\" value=\"" + Path.Combine(Dir, "Sidexis4") + "\" />"
                    + "<add key=\"IsRunning\" value=\"False\" /><add key=\"MaxImportTime\" value=\"300000\" /><add key=\"UseCustomDicomdir\" value=\"True\" />"
                    + "<add key=\"IdleDetect\" value=\"True\" /><add key=\"IdleDetectTimeout\" value=\"2000\" /></appSettings></configuration>");
                AppDomain domain = AppDomain.CreateDomain(Dir, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                Program = (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
                // This is the only start per test run: afterwards this process holds the instance
                // mutex, so another start exits with 2.
                LicenceMessage = Program.StartWithoutLicence();
            }

            public void Dispose()
            {
                Directory.Delete(Dir, true);
            }
        }

        private readonly Started started;

        public ProgramTests(Started started)
        {
            this.started = started;
        }

        private string SSGData
        {
            get { return Path.Combine(started.Dir, "PDATA", "SSGData"); }
        }

        /// <summary>A waiting 3D data set: its DICOMDIR and the update.dat that names its folder (or another).</summary>
        public static void MakeSet(string ssgData, string folder, string patient, string namedFolder = null)
        {
            string dir = Path.Combine(ssgData, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "DICOMDIR"), "");
            // update.dat holds "folder#patient", encrypted by StringCipher with the given key and
            // ending in CRLF. namedFolder lets it name a folder other than its own.
            File.WriteAllText(Path.Combine(dir, "update.dat"), StringCipher.Encrypt((namedFolder ?? folder) + "#" + patient, "Chlor") + "\r\n");
        }

        public static string ImporterLog()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DDRMImporter.log");
            // Empty until the importer has run once.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void TestStartWithoutLicenceShowsTheDialogAndEnds()
        {
            Assert.Equal(global::SyncServicesControl.Properties.Resources.IDS_ERR_NO_LIC, started.LicenceMessage);
        }

        [Fact]
        public void TestASecondStartExits2()
        {
            // The program that the fixture started holds the instance lock of this process.
            Assert.Equal(2, ProgramRunner.Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncServicesControl.exe"), "/singlerun", "", out string output));
        }

        [Fact]
        public void TestArgumentValueWithADrivePathIsKept()
        {
            global::SyncServicesGateway.Arguments arg = new global::SyncServicesGateway.Arguments(new[] { "/singlerun", "-folder", @"C:\data" });

            Assert.Equal("true", arg["singlerun"]);
            Assert.Equal(@"C:\data", arg["folder"]);
        }

        [Fact]
        public void TestSingleRunWithoutLicenceExits3()
        {
            // A /singlerun start without a licence exits with 3.
            Assert.Equal(3, started.Program.SingleRunWithoutLicence());
        }

        [Fact]
        public void TestSingleRunImportsTheWaitingSets()
        {
            MakeSet(SSGData, "single", "Doe,John,19800101,123,M");

            Assert.Equal(0, started.Program.SingleRun());
            Assert.False(Directory.Exists(Path.Combine(SSGData, "single")));
        }

        [Fact]
        public void TestSingleRunOnALockedDesktopEndsWithItsCode()
        {
            Assert.Equal("4 True", started.Program.SingleRunLocked());
        }

        [Fact]
        public void TestHeadlessSingleRunImportsAndArmsNoSecondRun()
        {
            MakeSet(SSGData, "headless", "Doe,John,19800101,123,M");

            Assert.Equal("0 False", started.Program.HeadlessSingleRun());
            Assert.False(Directory.Exists(Path.Combine(SSGData, "headless")));
        }

        [Fact]
        public void TestWithoutMailslotNoTimerRunsAndSingleRunExitsWithTheConfigurationError()
        {
            string ini = Path.Combine(started.Dir, "sifiledb.ini");
            // Hiding the ini leaves no mailslot. The finally block restores it because the fixture
            // is shared by later tests.
            File.Move(ini, ini + ".off");
            try
            {
                Assert.False(started.Program.PollingArmed());
                Assert.Equal((int)MainForm.ERROR_CODE.E_INVALID_SIDEXIS_CONFIGURATION, started.Program.SingleRun());
            }
            finally
            {
                File.Move(ini + ".off", ini);
            }
        }

        [Fact]
        public void TestRunningTickImportsTheSetsNamedByTheirUpdateDat_CustomDicomdirNeedsItsModule()
        {
            // UseCustomDicomdir is saved, but the licence has no custom DICOMDIR module.
            MakeSet(SSGData, "setA", "Doe,John,19800101,123,M");
            // setB's update.dat names setA, so only setA is imported and setB remains; it is
            // deleted by hand afterwards.
            MakeSet(SSGData, "setB", "Roe,Jane,19900202,456,F", "setA");

            started.Program.Tick(true);

            Assert.False(Directory.Exists(Path.Combine(SSGData, "setA")));
            // No -NOCLOSE, since the licence has no custom DICOMDIR module.
            Assert.Contains("import: " + Path.Combine(SSGData, "setA", "DICOMDIR") + "\n", ImporterLog());
            Assert.True(Directory.Exists(Path.Combine(SSGData, "setB")));
            Directory.Delete(Path.Combine(SSGData, "setB"), true);
        }

        [Fact]
        public void TestPausedTickAnnouncesTheWaitingPatients()
        {
            MakeSet(SSGData, "setC", "Doe,John,19800101,123,M");
            MakeSet(SSGData, "setD", "Roe,Jane,19900202,456,F");

            string log = started.Program.Tick(false);

            // The count of waiting patients comes right before the resource text.
            Assert.Contains("2" + global::SyncServicesControl.Properties.Resources.IDS_INFO_PATIENTLIST, log);
            Assert.Contains("Doe John 19800101 123", log);
            Assert.Contains("Roe Jane 19900202 456", log);
            // A paused tick imports nothing, so the sets are removed here for the tests that
            // follow.
            Assert.True(Directory.Exists(Path.Combine(SSGData, "setC")));
            Directory.Delete(Path.Combine(SSGData, "setC"), true);
            Directory.Delete(Path.Combine(SSGData, "setD"), true);
        }

        [Fact]
        public void TestStartStopSavesIsRunning()
        {
            Assert.Equal("True False", started.Program.ToggleStartStopTwice());
        }

        [Fact]
        public void TestIdleDetectionStartsOnlyPastTheTimeout()
        {
            Assert.Equal("True False", started.Program.IdleChecks());
        }

        [Fact]
        public void TestChosenLanguageIsSavedAndShown()
        {
            Assert.Equal("7 Schließen", started.Program.ChooseGerman());
        }
    }
}
