using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common.NET;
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
            /// <summary>Runs Main; returns the licence dialog's message, after closing the dialog.</summary>
            public string StartWithoutLicence()
            {
                string message = null;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form is LicenseForm)
                        {
                            message = form.Controls.Find("textMessage", true)[0].Text;
                            form.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncServicesControl.exe"));
                timer.Dispose();
                return message;
            }

            public int SingleRun()
            {
                return new MainForm().SingleRun();
            }

            /// <summary>Clicks start/stop; returns the saved IsRunning.</summary>
            private string StartStop(MainForm form)
            {
                typeof(MainForm).GetMethod("btnStartstop_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["IsRunning"].Value;
            }

            /// <summary>One idle check while paused; returns the saved IsRunning.</summary>
            public string IdleCheck()
            {
                MainForm form = new MainForm();
                typeof(MainForm).GetMethod("CheckLastUserActivity", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["IsRunning"].Value;
            }

            /// <summary>Chooses German in the language list; returns the saved Language.</summary>
            public string ChooseGerman()
            {
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                ComboBox languages = (ComboBox)new MainForm().Controls.Find("comboBoxLanguage", true)[0];
                languages.SelectedItem = languages.Items.OfType<CultureInfoDisplayItem>().First(item => item.CultureInfo.Name == "de");
                Thread.CurrentThread.CurrentUICulture = culture;
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["Language"].Value;
            }

            public string ToggleStartStopTwice()
            {
                MainForm form = new MainForm();
                return StartStop(form) + " " + StartStop(form);
            }
        }

        public class Started : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "ssc_" + Guid.NewGuid().ToString("N"));
            public readonly Host Program;
            public readonly string LicenceMessage;

            public Started()
            {
                string mailslot = Path.Combine(Dir, "PDATA", "siomin.dat");
                Directory.CreateDirectory(Path.Combine(Dir, "PDATA", "SSGData"));
                File.WriteAllText(Path.Combine(Dir, "sifiledb.ini"), "[FromStation0]\nFile=" + mailslot + "\n");
                string config = Path.Combine(Dir, "SyncServicesControl.exe.config");
                File.WriteAllText(config, "<configuration><appSettings file=\"SyncServicesControl.user.config\">"
                    + "<add key=\"DB\" value=\"XG\" /><add key=\"Sidexis\" value=\"" + Path.Combine(Dir, "Sidexis4") + "\" />"
                    + "<add key=\"IsRunning\" value=\"False\" /><add key=\"MaxImportTime\" value=\"300000\" />"
                    + "<add key=\"IdleDetect\" value=\"True\" /><add key=\"IdleDetectTimeout\" value=\"0\" /></appSettings></configuration>");
                AppDomain domain = AppDomain.CreateDomain(Dir, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                Program = (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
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

        [Fact]
        public void TestStartWithoutLicenceShowsTheDialogAndEnds()
        {
            Assert.Equal(global::SyncServicesControl.Properties.Resources.IDS_ERR_NO_LIC, started.LicenceMessage);
        }

        [Fact]
        public void TestSingleRunImportsTheWaitingSets()
        {
            string set = Path.Combine(started.Dir, "PDATA", "SSGData", "single");
            Directory.CreateDirectory(set);
            File.WriteAllText(Path.Combine(set, "DICOMDIR"), "");
            File.WriteAllText(Path.Combine(set, "update.dat"), StringCipher.Encrypt("single#Doe,John,19800101,123,M", "Chlor") + "\r\n");

            Assert.Equal(0, started.Program.SingleRun());
            Assert.False(Directory.Exists(set));
        }

        [Fact]
        public void TestStartStopSavesIsRunning()
        {
            Assert.Equal("True False", started.Program.ToggleStartStopTwice());
        }

        [Fact]
        public void TestIdlePastTheTimeoutStartsAgain()
        {
            Assert.Equal("True", started.Program.IdleCheck());
        }

        [Fact]
        public void TestChosenLanguageIsSaved()
        {
            Assert.Equal("7", started.Program.ChooseGerman());
        }
    }
}
