extern alias PMSConnectorExe;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PMSConnectorExe::PMSConnector;
using PMSConnectorExe::PMSConnector.Server;
using Xunit;

namespace Tests.PMSConnector
{
    /// <summary>
    /// PMSConnector (005). Its main window checks the licence in its Load handler, so the tests
    /// begin behind that check: they build the form and drive its handlers, or take the steps its
    /// server timer takes.
    /// </summary>
    public class PMSConnectorTests
    {
        private static readonly string BinFolder = Path.Combine(ProgramRunner.RepositoryRoot, "005_PMSConnector", "bin", "Debug");
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void SecondInstanceExitsWith2()
        {
            string exe = Path.Combine(BinFolder, "PMSConnector.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = BinFolder };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process first = Process.Start(info))
            {
                try
                {
                    // The first instance holds its lock while its licence dialog waits.
                    for (int i = 0; i < 300 && !File.ReadAllText("/proc/locks").Contains(" " + first.Id + " "); i++)
                        Thread.Sleep(100);

                    Assert.Equal(2, ProgramRunner.Run(exe, "/min", "", out string output));
                }
                finally
                {
                    first.Kill();
                }
            }
        }

        [Fact]
        public void ServerModeHandsThePatientToTheImagingApplication()
        {
            string dir = TempFolder();
            string input = Path.Combine(dir, "patient.csv"), siomin = Path.Combine(dir, "siomin.dat");
            File.WriteAllText(input, "Müller;Jane;19800101;123;Dr. Who;F\r\n", Encoding.UTF8);
            // a copy of the imaging-application stand-in, which logs its start beside itself
            string sidexis = Path.Combine(dir, "Sidexis4");
            File.Copy(Path.Combine(ProgramRunner.RepositoryRoot, "stubs", "Sidexis4", "bin", "Sidexis4"), sidexis);

            // the steps of MainForm.processInputFile, with CreateXrayImageOrder and InsertSpacesBeforeCardId
            PatientData patient = InputFile.Parse(input, Helper.GetFileEncoding(input), true, true, "yyyyMMdd");
            Assert.True(Util.IsTargetMailslotAccessible(siomin, 1000));
            SLIDAFile slida = new SLIDAFile { FileName = siomin };
            slida.InsertNToken(patient);
            slida.InsertAToken(patient);
            slida.InsertXToken(patient);
            Util.TaskSwitch(sidexis);

            Assert.False(File.Exists(input));
            List<string[]> records = ReadRecords(siomin);
            Assert.Equal(new[] { "N", "A", "X" }, records.ConvertAll(r => r[0]));
            Assert.Equal(new[] { "N", "Müller", "Jane", "01.01.1980", "  123", "F", "Dr. Who" }, records[0].Take(7));
            Assert.Equal(new[] { "Müller", "Jane", "01.01.1980", "  123", Environment.MachineName }, records[1].Skip(1).Take(5));
            Assert.Equal("0", records[1][10]);
            Assert.Equal(new[] { "Müller", "Jane", "01.01.1980", "  123", "F" }, records[2].Skip(2).Take(5));
            string log = Path.Combine(dir, "Sidexis4.log");
            for (int i = 0; i < 50 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.Equal("start:", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void RowWithFewerThanThreeFieldsLeavesTheFile()
        {
            string input = Path.Combine(TempFolder(), "patient.csv");
            File.WriteAllText(input, "Doe;Jane;19800101\r\nDoe;Jane\r\n");

            Assert.Null(InputFile.Parse(input, Encoding.UTF8, false, true, "yyyyMMdd"));
            Assert.True(File.Exists(input));
        }

        [Fact]
        public void MailslotIsRefusedWhileLockedOrReadOnly()
        {
            string mailslot = Path.Combine(TempFolder(), "siomin.dat");
            Assert.True(Util.IsTargetMailslotAccessible(mailslot, 200));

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

            Assert.Equal(new[] { "Doe", "Jane", "01.01.1980", "123", "", "F" },
                new[] { patient.Name, patient.FirstName, patient.DateOfBirth, patient.ExtCardIndex, patient.PermanentDentist, patient.Sex });
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void EditModeAndLanguageChoiceSaveTheSettings()
        {
            string config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).FilePath;
            string saved = File.Exists(config) ? File.ReadAllText(config) : null;
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                MainForm form = new MainForm();
                Field<TextBox>(form, "textBoxSiominFile").Text = "siomin.dat";
                Field<CheckBox>(form, "checkBoxInsertSpaces").Checked = true;
                Field<TextBox>(form, "txtBirthdateFormat").Text = "yyyyMMdd";
                // the save that every edit handler makes
                typeof(MainForm).GetMethod("updateSettings", Private).Invoke(form, null);
                ComboBox languages = Field<ComboBox>(form, "comboBoxLanguage");
                // The handler saves, then shows the version of the entry assembly, which a test host lacks.
                Record.Exception(() => languages.SelectedIndex = languages.Items.Add(
                    new Common.NET.CultureInfoDisplayItem(new CultureInfo("de"), Common.NET.LanguageCollector.LanguageNameDisplay.LocalName)));

                XmlDocument doc = new XmlDocument();
                doc.Load(config);
                Func<string, string> setting = key => ((XmlElement)doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']"))?.GetAttribute("value");
                Assert.Equal("siomin.dat", setting("SiominFile"));
                Assert.Equal("True", setting("InsertSpacesBeforeCardId"));
                Assert.Equal("yyyyMMdd", setting("BirthdateFormat"));
                Assert.Equal("7", setting("Language")); // German
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                if (saved == null)
                    File.Delete(config);
                else
                    File.WriteAllText(config, saved);
            }
        }

        [Fact]
        public void TrayMenuShowsTheWindowAndOkHidesIt()
        {
            MainForm form = new MainForm();
            // The licence check of the Load handler is passed over.
            EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", Private).GetValue(form);
            foreach (FieldInfo key in typeof(Form).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (key.Name.IndexOf("load", StringComparison.OrdinalIgnoreCase) >= 0 && key.FieldType == typeof(object))
                    events.RemoveHandler(key.GetValue(null), Delegate.CreateDelegate(typeof(EventHandler), form, "onFormLoad"));
            ContextMenuStrip menu = Field<ContextMenuStrip>(form, "contextMenuServer");
            Assert.Same(menu, Field<NotifyIcon>(form, "notifyIconServer").ContextMenuStrip);

            menu.Items[0].PerformClick();
            Assert.True(form.Visible);
            Field<Button>(form, "buttonOK").PerformClick();
            Assert.False(form.Visible);
            form.Dispose();
        }

        private static T Field<T>(MainForm form, string name)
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
        private static List<string[]> ReadRecords(string file)
        {
            int codePage = Encoding.Default.CodePage;
            Encoding encoding = codePage == 949 || codePage == 932 || codePage == 950
                ? Encoding.Default : Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            byte[] data = File.ReadAllBytes(file);
            List<string[]> records = new List<string[]>();
            for (int at = 0; at < data.Length;)
            {
                int length = BitConverter.ToUInt16(data, at);
                Assert.Equal(new byte[] { 0, 13, 10 }, new[] { data[at + 3], data[at + length - 2], data[at + length - 1] });
                List<string> fields = new List<string> { ((char)data[at + 2]).ToString() };
                fields.AddRange(encoding.GetString(data, at + 4, length - 6).Split('\0'));
                records.Add(fields.ToArray());
                at += length;
            }
            return records;
        }
    }
}
