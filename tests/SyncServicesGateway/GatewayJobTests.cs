using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using SyncServicesGateway;
using Xunit;

namespace Tests.SyncServicesGateway
{
    /// <summary>The window jobs, through the one window the program makes over an engine file.</summary>
    [Collection("SyncServicesGateway window")]
    public class WindowTests
    {
        /// <summary>
        /// Static fields start in text order. File_ must come before Engine, and Engine and
        /// Database() must come before Window, or MakeEngine and Database() would read a null path.
        /// </summary>
        static readonly string File_ = Path.Combine(Slida.NewFolder(), GatewayEngine.DefaultFileName);
        static readonly string Member = Slida.NewFolder("member");
        static readonly GatewayEngine Engine = MakeEngine();
        // The imaging database lies beside the gateways' file, as it lies beside the program.
        static readonly MainForm Window = Shown(new MainForm(Engine, new SidexisDatabaseReader(Database()), "ALL"));
        static readonly ResourceManager Resources = new ResourceManager("SyncServicesGateway.Properties.Resources", typeof(Gateway).Assembly);

        static GatewayEngine MakeEngine()
        {
            GatewayEngine engine = GatewayEngine.Load(File_);
            engine.Gateways.Add(Slida.Gateway<StandardFolderPair>("Folders", "in", "out"));
            engine.Gateways.Add(Slida.Gateway<SLIDAFolderPair>("Mailslot", "in.dat", "out.dat"));
            engine.Gateways.Add(Slida.Gateway<SLIDABroadcaster>("Broadcast", Path.Combine(Slida.NewFolder("broadcast"), "slot.dat"), ""));
            SLIDAFolderPair member = Slida.Gateway<SLIDAFolderPair>("Member", Path.Combine(Member, "slot.dat"), Path.Combine(Slida.NewFolder("out"), "slot.dat"));
            member.AddBroadcastMembership("Broadcast");
            engine.Gateways.Add(member);
            engine.Save();
            // The window gets a freshly loaded engine, so it only sees what Save wrote to the
            // file.
            return GatewayEngine.Load(File_);
        }

        static string Database()
        {
            string database = Path.Combine(Path.GetDirectoryName(File_), "ngdb.xml");
            new XElement("Database", new XAttribute("Version", "1.0")).Save(database);
            return database;
        }

        static MainForm Shown(MainForm window)
        {
            window.Show();
            // Pending messages are handled before any test reads the window's controls.
            Application.DoEvents();
            return window;
        }

        /// <summary>
        /// Single throws when the name is missing or appears more than once anywhere in the window.
        /// </summary>
        static T Find<T>(string name) where T : Control => (T)Window.Controls.Find(name, true).Single();

        static void Select(string gateway)
        {
            ListBox list = Window.Controls.OfType<ListBox>().Single();
            list.SelectedItem = Engine.Get(gateway);
        }

        [Fact]
        public void Start_WithoutLicenceIsRefused_BehindItTheWindowListsTheGateways()
        {
            // No licence exists where the tests run, so this check is expected to fail with the
            // no-licence text.
            License licence = new License("SSG", 5);
            Assert.False(licence.IsValid());
            Assert.Equal(Resources.GetString("IDS_ERR_NO_LIC"), licence.Description);

            ListBox list = Window.Controls.OfType<ListBox>().Single();
            Assert.Equal(new[] { "Folders", "Mailslot", "Broadcast", "Member" }, list.Items.Cast<Gateway>().Select(gw => gw.Name));
            // The filter passed to MainForm reaches every gateway, although the file never stores
            // it.
            Assert.All(Engine.Gateways, gw => Assert.Equal("ALL", gw.ImageFilter));
        }

        [Fact]
        public void SettingsPanel_ShowsTheGateway_RefusesAnEmptyPath_SavesBothPaths()
        {
            Select("Mailslot");
            // The value is set on the object, not in the panel. Selecting another gateway and then
            // this one again makes the panel read the object afresh.
            Engine.Get("Mailslot").BytesPerSecond = "5 MBit/s";
            Select("Folders");
            Select("Mailslot");
            Assert.Equal("in.dat", Find<TextBox>("textSource").Text);
            Assert.Equal("out.dat", Find<TextBox>("textDestination").Text);
            Assert.Equal("5 MBit/s", Find<ComboBox>("comboBoxBandwith").SelectedItem);
            Assert.Equal(Resources.GetString("IDS_HELP_SLIDA_GW"), Find<TextBox>("textBoxHelpGateway").Text);
            // This needs exactly one panel holding exactly one button. Another panel or button
            // there makes Single throw.
            Button apply = Window.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single();

            // The refused apply must leave the gateways' file byte-identical.
            string before = File.ReadAllText(File_);
            Find<TextBox>("textSource").Text = "";
            string message = null;
            // The dialog's text is not public. Every private instance field is read, and
            // non-strings join as empty, so Contains matches the message in whichever field holds
            // it.
            Slida.WithDialog(dialog => message = string.Join("|", dialog.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Select(f => f.GetValue(dialog) as string)), apply.PerformClick);
            Assert.Contains(Resources.GetString("IDS_ERR_WRANG_GW_DATA"), message);
            Assert.Equal(before, File.ReadAllText(File_));

            Find<TextBox>("textSource").Text = "new.dat";
            Find<TextBox>("textDestination").Text = "next.dat";
            apply.PerformClick();
            Gateway saved = GatewayEngine.Load(File_).Get("Mailslot");
            Assert.Equal(("new.dat", "next.dat", "5 MBit/s"), (saved.SourceFolder, saved.TargetFolder, saved.BytesPerSecond));
        }

        [Fact]
        public void FilterAndDatabaseReaderButtons_EditTheGateway_AndSave()
        {
            Select("Mailslot");
            Slida.WithDialog(dialog => dialog.Controls["FilterDentist"].Text = "Dr*", Find<Button>("btnFilter").PerformClick);
            Slida.WithDialog(dialog => ((CheckBox)dialog.Controls["IncludeDatabaseReaderData"]).Checked = true, Find<Button>("btnDBReader").PerformClick);
            Gateway saved = GatewayEngine.Load(File_).Get("Mailslot");
            Assert.Equal("Dr*", saved.FilterDentist);
            Assert.True(saved.IncludeDatabaseReaderData);
        }

        [Fact]
        public void BroadcastGateway_ShowsItsPanel_SyncNowSendsItsRecordsToTheMembers()
        {
            Select("Broadcast");
            Assert.Equal(Resources.GetString("IDS_HELP_SLIDA_GW"), Find<TextBox>("textBoxHelpGateway").Text);
            Assert.True(Find<Button>("btnFilter").Visible && Find<Button>("btnDBReader").Enabled);
            // The browse dialog is cancelled, so SourceFolder keeps the path MakeEngine gave it.
            Slida.WithDialog(dialog => dialog.DialogResult = DialogResult.Cancel, Find<Button>("btnBrowseSource").PerformClick);
            string slot = Engine.Get("Broadcast").SourceFolder;
            // The image lies beside the mailslot, because records name their files relative to the
            // slot's folder.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(slot), "img.jpg"), "image");
            Slida.N(slot, "100");
            Slida.M(slot, "100", "img.jpg");

            Find<Button>("btnSyncNow").PerformClick();

            // Member receives the records because MakeEngine made it a member of Broadcast.
            Assert.Equal(new[] { "N", "M" }, Slida.Records(Path.Combine(Member, "slot.dat")).Select(r => r[0]));
            Assert.Equal("image", File.ReadAllText(Path.Combine(Member, "img.jpg")));
        }
    }

    /// <summary>The program started as a user starts it; its message boxes are answered on the display.</summary>
    [Collection("SyncServicesGateway window")]
    public class StartTests
    {
        [Fact]
        public void Start_WithoutLicenceExits3_ASecondStartExits2()
        {
            string exe = Path.Combine(ProgramRunner.RepositoryRoot, "001_SyncServicesGateway", "bin", "Debug", "SyncServicesGateway.exe");
            string title = new ResourceManager("SyncServicesGateway.Properties.Resources", typeof(Gateway).Assembly).GetString("IDS_TITLE");
            // Windows with this title that were open before are listed, so NewWindow returns only
            // a box opened by these starts.
            string[] known = ProgramRunner.Windows(title);
            Process first = ProgramRunner.Start(exe), second = null;
            try
            {
                string licence = ProgramRunner.NewWindow(title, known);
                // The second start happens while the first still shows its licence box, so the
                // first is still running.
                second = ProgramRunner.Start(exe);
                // The second start's box is told apart from the first's by leaving out the licence
                // box handle.
                ProgramRunner.PressEnter(ProgramRunner.NewWindow(title, known.Concat(new[] { licence }).ToArray()));
                // The 30 second limit keeps a hung start from blocking the run. The finally block
                // kills whatever is left.
                Assert.True(second.WaitForExit(30000));
                Assert.Equal(2, second.ExitCode);
                // The first program only exits, with 3, after its licence box is answered.
                ProgramRunner.PressEnter(licence);
                Assert.True(first.WaitForExit(30000));
                Assert.Equal(3, first.ExitCode);
            }
            finally
            {
                // A program left waiting would hold the test run's output open.
                foreach (Process program in new[] { first, second })
                    if (program != null && !program.HasExited)
                        program.Kill();
            }
        }
    }

    [Collection("SyncServicesGateway window")]
    public class GatewayJobTests
    {
        [Fact]
        public void Engine_KeepsEachTypeWithItsSettingsAndMemberships_ButNeverTheImageFilter()
        {
            // A missing file loads as an empty engine.
            string file = Path.Combine(Slida.NewFolder(), "gw.xml");
            GatewayEngine engine = GatewayEngine.Load(file);
            Assert.Empty(engine.Gateways);
            SLIDAFolderPair slida = Slida.Gateway<SLIDAFolderPair>("S", "a.dat", "b.dat");
            slida.BytesPerSecond = "2 MBit/s";
            slida.FilterDoApply = true;
            slida.AddBroadcastMembership("B");
            engine.Gateways.AddRange(new Gateway[] { Slida.Gateway<StandardFolderPair>("T", "c", "d"), slida, Slida.Gateway<SLIDABroadcaster>("B", "e", "f") });
            engine.Save();

            Assert.DoesNotContain("ImageFilter", File.ReadAllText(file));
            GatewayEngine loaded = GatewayEngine.Load(file);
            // Gateways come back in the order saved, each with its type.
            Assert.Equal("STANDARD SLIDA BROADCAST", string.Join(" ", loaded.Gateways.Select(gw => gw.Type)));
            Gateway s = loaded.Get("S");
            Assert.Equal(("a.dat", "b.dat", "2 MBit/s", true), (s.SourceFolder, s.TargetFolder, s.BytesPerSecond, s.FilterDoApply));
            Assert.Null(s.ImageFilter);
            Assert.Equal(new[] { "S" }, loaded.GetBroadcastMemberGateways("B").Select(gw => gw.Name));
            Assert.False(loaded.Contains("X"));
        }

        [Fact]
        public void Standard_MovesTheFolderTree_WithTheProgressWindowShownAndHidden()
        {
            string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");
            StandardFolderPair gateway = Slida.Gateway<StandardFolderPair>("T", source, target);
            gateway.BytesPerSecond = "10 MBit/s";
            ProgressForm progress = new ProgressForm();
            // Reading Handle creates the window without showing it.
            IntPtr handle = progress.Handle;
            string shown = "";
            // One "+" and one "-" mean the progress window was shown once and hidden once.
            progress.VisibleChanged += (s, e) => shown += progress.Visible ? "+" : "-";
            gateway.SetProgressForm(progress);

            gateway.Contribute(true);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            // The source is emptied, subfolder included.
            Assert.Empty(Directory.GetFileSystemEntries(source));
            Assert.Equal("+-", shown);
        }

        [Fact]
        public void Slida_MovesRecordsWithImageAndMultiImageFolder_AfterABackup_WithRelativeFolders()
        {
            // relative folders, as in the shipped gateways' file
            string cwd = Environment.CurrentDirectory;
            // Relative gateway paths resolve against the current directory. That directory is
            // process-wide, so it is put back in finally.
            Environment.CurrentDirectory = Slida.NewFolder();
            try
            {
                string source = "src", target = "dst";
                string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
                Directory.CreateDirectory(Path.Combine(source, "multi"));
                Directory.CreateDirectory(target);
                File.WriteAllText(Path.Combine(source, "img.jpg"), "image");
                File.WriteAllText(Path.Combine(source, "multi", "1.dcm"), "one");
                Slida.N(inSlot, "100");
                Slida.M(inSlot, "100", "img.jpg");
                Slida.M(inSlot, "100", "multi");

                Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot).Contribute(true);

                Assert.Equal(new[] { "N", "M" }, Slida.Records(outSlot).Select(r => r[0]));
                // Field 9 holds the record's image file name.
                Assert.Equal("img.jpg", Slida.Records(outSlot)[1][9]);
                // The mailslot is truncated to zero length, not deleted.
                Assert.Equal(0, new FileInfo(inSlot).Length);
                Assert.Equal("image", File.ReadAllText(Path.Combine(target, "img.jpg")));
                // Folder records land under Sidexis\MultiImages in the target.
                string multi = Path.Combine(target, "Sidexis", "MultiImages", "multi");
                Assert.Equal("one", File.ReadAllText(Path.Combine(multi, "1.dcm")));
                Assert.True(File.Exists(Path.Combine(multi, "task.dat")));
                Assert.False(Directory.Exists(Path.Combine(source, "multi")) || File.Exists(Path.Combine(source, "img.jpg")));
                // Exactly one backup file is written in the source's Backup folder.
                Assert.Single(Directory.GetFiles(Path.Combine(source, "Backup")));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void SlidaFilter_DropsRecordsByCardNumberAndIgnoredType()
        {
            string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            File.WriteAllText(Path.Combine(source, "drop.jpg"), "x");
            Slida.N(inSlot, "100");
            Slida.N(inSlot, "200");
            Slida.M(inSlot, "200", "drop.jpg");
            // The update record for card 100 is there to be dropped by FilterIgnoreUToken.
            new SLIDAFile { FileName = inSlot }.InsertUToken(new global::SyncServicesGateway.Data.SlidaUpdateDto { Name = "Doe", FirstName = "Jane", DateOfBirth = "15.03.1980", ExternalCardId = "100",
                NewName = "Roe", NewFirstName = "Jane", NewDateOfBirth = "15.03.1980", NewExternalCardId = "100", NewSex = "F", NewPermanentDentist = "" });
            SLIDAFolderPair gateway = Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot);
            gateway.FilterDoApply = true;
            // Only card 100 passes, so card 200's records and its image are dropped.
            gateway.FilterCardNoMatch = "100";
            gateway.FilterIgnoreUToken = true;

            gateway.Contribute(true);

            // Only the card-100 record becomes "100", and every other record shows as type plus
            // card, so a single "100" means nothing else passed.
            Assert.Equal(new[] { "100" }, Slida.Records(outSlot).Select(r => r[0] + r[4] == "N100" ? "100" : r[0] + r[4]));
            // An image whose record was dropped is removed from the source too.
            Assert.False(File.Exists(Path.Combine(source, "drop.jpg")));
            Assert.Equal(0, new FileInfo(inSlot).Length);
        }

        [Fact]
        public void SlidaFilter_PrefixesTheImageId()
        {
            string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            File.WriteAllText(Path.Combine(source, "img.jpg"), "image");
            Slida.M(inSlot, "100", "img.jpg");
            SLIDAFolderPair gateway = Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot);
            gateway.FilterDoApply = true;
            gateway.GatewayPrexix = "GW1";

            gateway.Contribute(true);

            // The prefix and an underscore are put before both the record's file name and the
            // copied file's name.
            Assert.Equal("GW1_img.jpg", Slida.Records(outSlot).Single()[9]);
            Assert.Equal("image", File.ReadAllText(Path.Combine(target, "GW1_img.jpg")));
        }

        [Fact]
        public void Broadcast_SendsEachRecordToEveryMember_AndStopsWithoutMembers()
        {
            string source = Slida.NewFolder("src");
            string inSlot = Path.Combine(source, "slot.dat");
            File.WriteAllText(Path.Combine(source, "img.jpg"), "image");
            Slida.N(inSlot, "100");
            Slida.M(inSlot, "100", "img.jpg");
            GatewayEngine engine = new GatewayEngine();
            SLIDABroadcaster broadcast = Slida.Gateway<SLIDABroadcaster>("B", inSlot, "");
            engine.Gateways.Add(broadcast);

            // With no members yet, the broadcaster leaves both records in its mailslot.
            broadcast.Contribute(true, engine);
            Assert.Equal(2, Slida.Records(inSlot).Count);

            string[] members = { Slida.NewFolder("m1"), Slida.NewFolder("m2") };
            foreach (string folder in members)
            {
                SLIDAFolderPair member = Slida.Gateway<SLIDAFolderPair>(folder, Path.Combine(folder, "slot.dat"), "");
                member.AddBroadcastMembership("B");
                engine.Gateways.Add(member);
            }
            broadcast.Contribute(true, engine);

            foreach (string folder in members)
            {
                Assert.Equal(new[] { "N", "M" }, Slida.Records(Path.Combine(folder, "slot.dat")).Select(r => r[0]));
                Assert.Equal("image", File.ReadAllText(Path.Combine(folder, "img.jpg")));
            }
            // Once every member has them, the records and their image leave the source.
            Assert.Equal(0, new FileInfo(inSlot).Length);
            Assert.False(File.Exists(Path.Combine(source, "img.jpg")));
        }

        [Fact]
        public void Slida_FolderThatCannotBeCopied_EndsTheRun_AndKeepsTheFolderAndItsRecord()
        {
            string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            Directory.CreateDirectory(Path.Combine(source, "multi", "sub"));
            File.WriteAllText(Path.Combine(source, "multi", "sub", "1.dcm"), "one");
            Slida.M(inSlot, "100", "multi");
            // a folder where the nested file would go
            string blocker = Path.Combine(target, "Sidexis", "MultiImages", "multi", "sub", "1.dcm");
            // A directory at the nested file's path makes that file's copy fail.
            Directory.CreateDirectory(blocker);
            bool retried = false;

            // A Windows Forms timer ticks only while this thread pumps messages. It fires only if
            // the run is still going, and pumping, after 15 seconds.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 15000 })
            {
                // A run that keeps retrying is let go by removing the blocker.
                timer.Tick += (s, e) => { timer.Stop(); retried = true; Directory.Delete(blocker); };
                timer.Start();
                Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot).Contribute(true);
            }

            // The run must end on its own within 15 seconds, not keep retrying until the tick
            // removes the blocker.
            Assert.False(retried);
            Assert.Single(Slida.Records(inSlot));
            Assert.Empty(Slida.Records(outSlot));
            Assert.Equal("one", File.ReadAllText(Path.Combine(source, "multi", "sub", "1.dcm")));
        }

        [Fact]
        public void Slida_CutShortLastRecord_StaysInTheMailslot()
        {
            string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            Slida.N(inSlot, "100");
            Slida.N(inSlot, "200");
            byte[] written = File.ReadAllBytes(inSlot);
            // The first two bytes hold the first record's length as a UInt16. With a first record
            // of L bytes in a file of T bytes, the cut file keeps T-5 bytes, and only the T-5-L
            // bytes of the second record should remain after the run.
            int first = BitConverter.ToUInt16(written, 0);
            // Dropping the last 5 bytes leaves the second record shorter than its own length says.
            File.WriteAllBytes(inSlot, written.Take(written.Length - 5).ToArray());

            Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot).Contribute(true);

            // The complete first record has gone out, and the cut record stays, byte for byte, at
            // the start of the mailslot.
            Assert.Equal(written.Skip(first).Take(written.Length - 5 - first), File.ReadAllBytes(inSlot));
            Assert.False(File.Exists(Path.ChangeExtension(inSlot, ".temp")));
        }

        [Fact]
        public void Broadcast_KeepsTheRecordAndItsData_WhenAMemberDidNotGetThem()
        {
            // a file record for a member whose mailslot is read-only
            string source = Slida.NewFolder("src"), member = Slida.NewFolder("m");
            string inSlot = Path.Combine(source, "slot.dat"), memberSlot = Path.Combine(member, "slot.dat");
            File.WriteAllText(Path.Combine(source, "img.jpg"), "image");
            Slida.M(inSlot, "100", "img.jpg");
            // An empty, read-only mailslot makes the write to this member fail.
            File.WriteAllBytes(memberSlot, new byte[0]);
            File.SetAttributes(memberSlot, FileAttributes.ReadOnly);
            Broadcast(inSlot, memberSlot);

            Assert.Single(Slida.Records(inSlot));
            Assert.Equal("image", File.ReadAllText(Path.Combine(source, "img.jpg")));

            // a folder record whose nested file cannot be copied to the member
            source = Slida.NewFolder("src");
            member = Slida.NewFolder("m");
            inSlot = Path.Combine(source, "slot.dat");
            Directory.CreateDirectory(Path.Combine(source, "multi", "sub"));
            File.WriteAllText(Path.Combine(source, "multi", "sub", "1.dcm"), "one");
            Slida.M(inSlot, "100", "multi");
            // A directory where the nested file would go makes the copy to the member fail.
            Directory.CreateDirectory(Path.Combine(member, "multi", "sub", "1.dcm"));
            Broadcast(inSlot, Path.Combine(member, "slot.dat"));

            Assert.Single(Slida.Records(inSlot));
            Assert.Equal("one", File.ReadAllText(Path.Combine(source, "multi", "sub", "1.dcm")));
        }

        static void Broadcast(string slot, string memberSlot)
        {
            GatewayEngine engine = new GatewayEngine();
            engine.Gateways.Add(Slida.Gateway<SLIDABroadcaster>("B", slot, ""));
            SLIDAFolderPair member = Slida.Gateway<SLIDAFolderPair>("M", memberSlot, "");
            member.AddBroadcastMembership("B");
            engine.Gateways.Add(member);
            engine.Get("B").Contribute(true, engine);
        }

        [Fact]
        public void MultiByteFileName_IsCountedInBytes_WhenWrittenAndWhenForwardedWithAPrefix()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under this culture the name's characters take more than one byte each, so a
            // character count would not match the byte count.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
            try
            {
                string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst"), member = Slida.NewFolder("m");
                string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
                File.WriteAllText(Path.Combine(source, "\u753b\u50cf.jpg"), "image");
                Slida.M(inSlot, "100", "\u753b\u50cf.jpg");
                // A lone record's leading length equals the file's size in bytes.
                Assert.Equal(new FileInfo(inSlot).Length, BitConverter.ToUInt16(File.ReadAllBytes(inSlot), 0));

                SLIDAFolderPair gateway = Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot);
                gateway.FilterDoApply = true;
                gateway.GatewayPrexix = "GW1";
                gateway.Contribute(true);
                Assert.Equal(new FileInfo(outSlot).Length, BitConverter.ToUInt16(File.ReadAllBytes(outSlot), 0));

                GatewayEngine engine = new GatewayEngine();
                SLIDABroadcaster broadcast = Slida.Gateway<SLIDABroadcaster>("B", outSlot, "");
                broadcast.FilterDoApply = true;
                broadcast.GatewayPrexix = "GW2";
                engine.Gateways.Add(broadcast);
                SLIDAFolderPair next = Slida.Gateway<SLIDAFolderPair>("M", Path.Combine(member, "slot.dat"), "");
                next.AddBroadcastMembership("B");
                engine.Gateways.Add(next);
                broadcast.Contribute(true, engine);
                Assert.Equal(new FileInfo(next.SourceFolder).Length, BitConverter.ToUInt16(File.ReadAllBytes(next.SourceFolder), 0));
                // Each forwarding gateway adds its prefix in front of the earlier one.
                Assert.Equal("image", File.ReadAllText(Path.Combine(member, "GW2_GW1_\u753b\u50cf.jpg")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DatabaseReader_PatientWithAShortBirthDate_LeavesTheMailslotFreeForTheOthers()
        {
            string db = Slida.NewFolder("db"), source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            File.WriteAllText(Path.Combine(db, "a.jpg"), "a");
            XElement good = Slida.Patient("100"), bad = Slida.Patient("200");
            // A four-character birth date should only skip this patient, not block the mailslot
            // for the patient after it.
            bad.SetAttributeValue("DateOfBirth", "1980");
            good.Add(new XAttribute("IntID", "1"), new XElement("Image", new XAttribute("IntID", "11"), new XAttribute("Type", "XP"), new XAttribute("CreationTime", "20240301120000"), new XAttribute("File", "a.jpg")));
            bad.Add(new XAttribute("IntID", "2"), new XElement("Image", new XAttribute("IntID", "21"), new XAttribute("Type", "XP"), new XAttribute("CreationTime", "20240301120000"), new XAttribute("File", "a.jpg")));
            new XElement("Database", new XAttribute("Version", "1.0"), good, bad).Save(Path.Combine(db, "ngdb.xml"));
            // The engine file lies beside the database, so the saved read time can be reloaded
            // from it.
            GatewayEngine engine = GatewayEngine.Load(Path.Combine(db, "gw.xml"));
            SLIDAFolderPair gateway = Slida.Gateway<SLIDAFolderPair>("S", Path.Combine(source, "slot.dat"), Path.Combine(target, "slot.dat"));
            gateway.IncludeDatabaseReaderData = gateway.IncludeDatabase2DImageData = true;
            engine.Gateways.Add(gateway);

            gateway.Contribute(true, engine, new SidexisDatabaseReader(Path.Combine(db, "ngdb.xml")));

            Assert.Equal(new[] { "N100", "M100" }, Slida.Records(Path.Combine(target, "slot.dat")).Select(r => r[0] + r[4]));
        }

        [Fact]
        public void DatabaseReader_AddsTheNewerPatientsAndImages_AndStoresTheReadTime()
        {
            string db = Slida.NewFolder("db"), source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            File.WriteAllText(Path.Combine(db, "new.jpg"), "new image");
            XElement image(string id, string time, string file) => new XElement("Image", new XAttribute("IntID", id), new XAttribute("Type", "XP"), new XAttribute("CreationTime", time), new XAttribute("File", file));
            XElement newer = Slida.Patient("100"), older = Slida.Patient("200");
            newer.Add(new XAttribute("IntID", "1"), image("11", "20240301120000", "new.jpg"));
            older.Add(new XAttribute("IntID", "2"), image("21", "20230101120000", "old.jpg"));
            new XElement("Database", new XAttribute("Version", "1.0"), newer, older).Save(Path.Combine(db, "ngdb.xml"));
            GatewayEngine engine = GatewayEngine.Load(Path.Combine(db, "gw.xml"));
            SLIDAFolderPair gateway = Slida.Gateway<SLIDAFolderPair>("S", Path.Combine(source, "slot.dat"), Path.Combine(target, "slot.dat"));
            gateway.IncludeDatabaseReaderData = gateway.IncludeDatabase2DImageData = gateway.DatabaseReaderNewerThan = true;
            // The cut-off compares against CreationTime. The 20240301 image passes and the
            // 20230101 one does not.
            gateway.DateOfDBItems2IncludeNewerThan = "20240101";
            engine.Gateways.Add(gateway);

            gateway.Contribute(true, engine, new SidexisDatabaseReader(Path.Combine(db, "ngdb.xml")));

            var records = Slida.Records(Path.Combine(target, "slot.dat"));
            Assert.Equal(new[] { "N100", "M100" }, records.Select(r => r[0] + r[4]));
            // Field 9 names the copy of the database image in the target.
            Assert.Equal("new image", File.ReadAllText(Path.Combine(target, records[1][9])));
            // The read time is saved into the gateways' file, not only kept on the object.
            Assert.Equal(gateway.DatabaseReaderLastReadTime, GatewayEngine.Load(engine.FileName).Get("S").DatabaseReaderLastReadTime);
            // The stored read time has the 14-character length of the CreationTime values.
            Assert.Equal(14, gateway.DatabaseReaderLastReadTime.Length);
        }
    }
}
