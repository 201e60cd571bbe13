extern alias PMSConnectorExe;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PMSConnectorExe::PMSConnector;
using PMSConnectorExe::PMSConnector.Properties;
using PMSConnectorExe::PMSConnector.Server;
using Xunit;

namespace Tests.PMSConnector
{
    /// <summary>
    /// PMSConnector (005) started as a user starts it, without a licence, in an AppDomain of its
    /// own (its configuration written by the test): its Load handler shows the licence dialog
    /// and ends. Its instance lock allows one start per test run, so the tests share it; after
    /// it, MainForm runs in that domain behind the licence, driven through its handlers.
    /// </summary>
    public class PMSConnectorProgramTests : IClassFixture<PMSConnectorProgramTests.Started>
    {
        /// <summary>
        /// Marshalled by reference, so its methods run in the program's domain, with that domain's
        /// configuration and statics.
        /// </summary>
        public class Host : MarshalByRefObject
        {
            private static object Call(MainForm form, string method, params object[] args)
            {
                // The form's handlers are private and are invoked by reflection.
                return typeof(MainForm).GetMethod(method, PMSConnectorTests.Private).Invoke(form, args);
            }

            private static string Saved(string key)
            {
                // Opens the configuration file anew rather than the cached AppSettings, so the
                // values reflect what was saved.
                return System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings[key].Value;
            }

            /// <summary>Runs Main while a timer closes each licence dialog it shows; returns the number closed.</summary>
            public int StartWithoutLicence()
            {
                int closed = 0;
                // A Forms timer ticks on this thread's message loop, which the modal licence
                // dialog keeps running. It checks every 500 ms.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.OfType<PMSConnectorExe::SyncServicesControl.LicenseForm>().ToArray())
                    {
                        form.Close();
                        closed++;
                    }
                };
                timer.Start();
                // Runs Main on this thread and returns when Main ends.
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PMSConnector.exe"));
                timer.Dispose();
                return closed;
            }

            /// <summary>One tick of the server timer.</summary>
            public void ServerTick()
            {
                // The form is never shown, so its Load handler, with the licence check, never
                // runs.
                using (MainForm form = new MainForm())
                    Call(form, "liveTimer_Tick", null, EventArgs.Empty);
            }

            /// <summary>A /server start, as the Load handler leaves it, then a click on start/stop; returns the status line.</summary>
            public string StartStopAfterServerModeStart()
            {
                using (MainForm form = new MainForm())
                {
                    // Puts the form in the state a /server start leaves it in.
                    Call(form, "doServerMode");
                    Call(form, "onStartStop", null, EventArgs.Empty);
                    return PMSConnectorTests.Field<Label>(form, "labelStatus").Text;
                }
            }

            /// <summary>Edits the settings, leaving the birthdate box; returns the saved values.</summary>
            public string EditSettings()
            {
                using (MainForm form = new MainForm())
                {
                    PMSConnectorTests.Field<TextBox>(form, "textBoxSiominFile").Text = "other.dat";
                    PMSConnectorTests.Field<CheckBox>(form, "checkBoxInsertSpaces").Checked = false;
                    PMSConnectorTests.Field<TextBox>(form, "txtBirthdateFormat").Text = "ddMMyyyy";
                    // Calls the leave handler directly, as leaving the box would.
                    Call(form, "onBirthdateFormatChanged", null, EventArgs.Empty);
                    return Saved("SiominFile") + " " + Saved("InsertSpacesBeforeCardId") + " " + Saved("BirthdateFormat");
                }
            }

            /// <summary>
            /// In edit mode, as the Load handler leaves it, chooses Deutsch and then English from
            /// the language list; returns the saved language, a label and the status line after
            /// the first choice, and the saved language after the second.
            /// </summary>
            public string ChooseGermanThenEnglish()
            {
                // Restored before returning, so later tests in this domain run under the culture
                // they started with.
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                using (MainForm form = new MainForm())
                {
                    Call(form, "doEditMode");
                    ComboBox languages = PMSConnectorTests.Field<ComboBox>(form, "comboBoxLanguage");
                    // Requires a "de" satellite folder beside the tests for LanguageCollector to
                    // list.
                    languages.SelectedItem = languages.Items.OfType<Common.NET.CultureInfoDisplayItem>().First(item => item.CultureInfo.Name == "de");
                    string german = Saved("Language") + "|" + PMSConnectorTests.Field<GroupBox>(form, "groupBox1").Text + "|" + PMSConnectorTests.Field<Label>(form, "labelStatus").Text;
                    // The first entry; the assertion expects it to save 1033.
                    languages.SelectedIndex = 0;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    return german + "|" + Saved("Language");
                }
            }
        }

        public class Started : IDisposable
        {
            /// <summary>
            /// A folder of its own per fixture, so exchange files and configuration never touch
            /// another run's.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "pmsconnector-" + Guid.NewGuid().ToString("N"));
            public readonly Host Program;
            public readonly int LicenceDialogs;

            public Started()
            {
                Directory.CreateDirectory(Dir);
                // a copy of the imaging-application stand-in, which logs its start beside itself
                File.Copy(Path.Combine(ProgramRunner.RepositoryRoot, "stubs", "Sidexis4", "bin", "Sidexis4"), Path.Combine(Dir, "Sidexis4"));
                Program = Domain(Dir, "False");
                // xUnit builds this fixture once for all tests of the class, so the program starts
                // once.
                LicenceDialogs = Program.StartWithoutLicence();
            }

            /// <summary>A domain of its own for the program, its configuration (with the given ServerMode) in Dir.</summary>
            public static Host Domain(string Dir, string serverMode)
            {
                // All paths in the configuration point into Dir.
                string config = Path.Combine(Dir, "PMSConnector.exe.config");
                File.WriteAllText(config, "<configuration><appSettings file=\"PMSConnector.user.config\">"
                    + "<add key=\"InputFile\" value=\"" + Path.Combine(Dir, "patient.csv") + "\" /><add key=\"ServerMode\" value=\"" + serverMode + "\" />"
                    + "<add key=\"SidexisApplicationPath\" value=\"" + Path.Combine(Dir, "Sidexis4") + "\" /><add key=\"SiominFile\" value=\"" + Path.Combine(Dir, "siomin.dat") + "\" />"
                    + "<add key=\"InsertSpacesBeforeCardId\" value=\"True\" /><add key=\"CreateXrayImageOrder\" value=\"True\" />"
                    + "<add key=\"BirthdateFormat\" value=\"yyyyMMdd\" /><add key=\"Language\" value=\"0\" /></appSettings></configuration>");
                // The program loads from the test folder; only the configuration file is per
                // domain.
                AppDomain domain = AppDomain.CreateDomain(Dir, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                return (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
            }

            public void Dispose()
            {
                Directory.Delete(Dir, true);
            }
        }

        private readonly Started started;

        public PMSConnectorProgramTests(Started started)
        {
            this.started = started;
        }

        [Fact]
        public void StartWithoutLicenceEndsAfterTheLicenceDialog_ASecondStartExitsWith2()
        {
            Assert.Equal(2, started.LicenceDialogs);
            // The program started above holds the instance lock of this process.
            Assert.Equal(2, ProgramRunner.Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PMSConnector.exe"), "/min", "", out string output));
        }

        [Fact]
        public void ServerTickHandsAWindows1252PatientToTheImagingApplication()
        {
            string input = Path.Combine(started.Dir, "patient.csv"), siomin = Path.Combine(started.Dir, "siomin.dat");
            // Written in code page 1252, so ß and ö are single bytes that the tick must read as
            // such.
            File.WriteAllText(input, "Weiß;Björn;19700101;123;Dr. Who;M\r\n", Encoding.GetEncoding(1252));

            started.Program.ServerTick();

            // The tick consumes the exchange file.
            Assert.False(File.Exists(input));
            List<string[]> records = PMSConnectorTests.ReadRecords(siomin);
            // One patient yields the records N, A and X, in that order.
            Assert.Equal(new[] { "N", "A", "X" }, records.ConvertAll(r => r[0]));
            // The birth date changes from yyyyMMdd to dd.MM.yyyy, and the card id gets two leading
            // spaces (InsertSpacesBeforeCardId is True). In N, sex comes before the dentist, the
            // reverse of the input.
            Assert.Equal(new[] { "N", "Weiß", "Björn", "01.01.1970", "  123", "M", "Dr. Who" }, records[0].Take(7));
            Assert.Equal(new[] { "Weiß", "Björn", "01.01.1970", "  123", Environment.MachineName }, records[1].Skip(1).Take(5));
            Assert.Equal("0", records[1][10]);
            Assert.Equal(new[] { "Weiß", "Björn", "01.01.1970", "  123", "M" }, records[2].Skip(2).Take(5));
            string log = Path.Combine(started.Dir, "Sidexis4.log");
            // The imaging application starts without being waited for; its log gets up to 50 × 100
            // ms = 5 s to appear.
            for (int i = 0; i < 50 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.Equal("start:", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void StartStopAfterAServerModeStartPauses()
        {
            Assert.Equal(Resources.IDS_MSG_EDITMODE, started.Program.StartStopAfterServerModeStart());
        }

        [Fact]
        public void ServerTickWithAServerModeSettingNeitherTrueNorFalse()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pmsconnector-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // no exchange file yet: the tick only looks for it
                Started.Domain(dir, "yes").ServerTick();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EditedSettingsAreSaved()
        {
            Assert.Equal("other.dat False ddMMyyyy", started.Program.EditSettings());
        }

        [Fact]
        public void LanguageChoiceIsSavedAndShown_AndEnglishAgainIsSaved()
        {
            // 7 is the culture identifier of neutral German "de" and 1033 that of en-US.
            // "Einstellungen" shows that the form's texts switched to German.
            Assert.Equal("7|Einstellungen|" + Resources.IDS_MSG_EDITMODE + "|1033", started.Program.ChooseGermanThenEnglish());
        }
    }

    /// <summary>PMSConnector's exchange file, mailslot and tray, in the test's own domain.</summary>
    public class PMSConnectorTests
    {
        internal const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void RowWithFewerThanThreeFieldsLeavesTheFile()
        {
            string input = Path.Combine(TempFolder(), "patient.csv");
            File.WriteAllText(input, "Doe;Jane;19800101\r\nDoe;Jane\r\n");

            // The second row has only two fields, so the whole file is refused, even though the
            // first row is complete.
            Assert.Null(InputFile.Parse(input, Encoding.UTF8, false, true, "yyyyMMdd"));
            Assert.True(File.Exists(input));
        }

        [Fact]
        public void MailslotIsRefusedWhileLockedOrReadOnly()
        {
            string mailslot = Path.Combine(TempFolder(), "siomin.dat");
            Assert.True(Util.IsTargetMailslotAccessible(mailslot, 200));

            // FileMode.Open needs the file, so the check above left it in place.
            using (new FileStream(mailslot, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.False(Util.IsTargetMailslotAccessible(mailslot, 200));

            new FileInfo(mailslot).IsReadOnly = true;
            Assert.False(Util.IsTargetMailslotAccessible(mailslot, 200));
        }

        [Fact]
        public void FileWrittenByPMSProxyParsesToTheSamePatient()
        {
            string file = Path.Combine(TempFolder(), "exchange.csv");
            ProgramRunner.Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PMSProxy.exe"),
                "-pmstype=EVIDENT -data=\"id=123,Doe|Jane|19800101|W\" -pmsconnectorfile=" + file, "", out string output);

            PatientData patient = InputFile.Parse(file, Helper.GetFileEncoding(file), false, true, "yyyyMMdd");

            // The W of the proxy's data arrives as F.
            Assert.Equal(new[] { "Doe", "Jane", "01.01.1980", "123", "", "F" },
                new[] { patient.Name, patient.FirstName, patient.DateOfBirth, patient.ExtCardIndex, patient.PermanentDentist, patient.Sex });
            // A file parsed successfully is deleted, unlike the refused one above.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void TrayMenuShowsTheWindowRestoredAndOkHidesIt()
        {
            MainForm form = new MainForm();
            // The licence check of the Load handler is passed over.
            EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", Private).GetValue(form);
            // Form keeps its Load key in a private static object field. Delegates compare by
            // target and method, so a new delegate removes the registered one.
            foreach (FieldInfo key in typeof(Form).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (key.Name.IndexOf("load", StringComparison.OrdinalIgnoreCase) >= 0 && key.FieldType == typeof(object))
                    events.RemoveHandler(key.GetValue(null), Delegate.CreateDelegate(typeof(EventHandler), form, "onFormLoad"));
            ContextMenuStrip menu = Field<ContextMenuStrip>(form, "contextMenuServer");
            Assert.Same(menu, Field<NotifyIcon>(form, "notifyIconServer").ContextMenuStrip);

            // The first tray item shows the window.
            menu.Items[0].PerformClick();
            Assert.True(form.Visible);
            // as the Load handler leaves a start with /min; the display's window manager minimises it
            form.WindowState = FormWindowState.Minimized;
            Pump();
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
            menu.Items[0].PerformClick();
            Pump();
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            // OK hides the form without closing it, so it is disposed explicitly below.
            Field<Button>(form, "buttonOK").PerformClick();
            Assert.False(form.Visible);
            form.Dispose();
        }

        private static void Pump()
        {
            // About half a second of message processing, so window-state changes take effect.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        internal static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, Private).GetValue(form);
        }

        private static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pmsconnector-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Splits a SLIDA file into its records by the length each declares; every record must
        /// end with CR LF there. Gives the token and then the zero-separated fields.
        /// </summary>
        internal static List<string[]> ReadRecords(string file)
        {
            int codePage = Encoding.Default.CodePage;
            // For code pages 949, 932 and 950, the ANSI encoding is used; otherwise, the OEM code
            // page of the current culture.
            Encoding encoding = codePage == 949 || codePage == 932 || codePage == 950
                ? Encoding.Default : Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            byte[] data = File.ReadAllBytes(file);
            List<string[]> records = new List<string[]>();
            for (int at = 0; at < data.Length;)
            {
                // A record is a 2-byte length that counts the whole record, then the token byte, a
                // zero byte, the fields, and CR LF. A length of 10 leaves 10 - 6 = 4 bytes of
                // fields.
                int length = BitConverter.ToUInt16(data, at);
                Assert.Equal(new byte[] { 0, 13, 10 }, new[] { data[at + 3], data[at + length - 2], data[at + length - 1] });
                List<string> fields = new List<string> { ((char)data[at + 2]).ToString() };
                fields.AddRange(encoding.GetString(data, at + 4, length - 6).Split('\0'));
                records.Add(fields.ToArray());
                // The next record starts right after this one's declared length.
                at += length;
            }
            return records;
        }
    }
}
