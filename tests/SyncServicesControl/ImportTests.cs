using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SyncServicesControl;
using Xunit;

namespace Tests.SyncServicesControl
{
    /// <summary>
    /// The importers' own rules, as MainForm sets them up: SidexisXG with SidexisXGImport, and
    /// Sidexis4Import (whose application needs COM, which Mono lacks).
    /// Each job runs in an AppDomain whose configuration file the test writes, since the importers
    /// read their settings from the program's configuration.
    /// </summary>
    public class ImportTests : IDisposable
    {
        private string dir;

        public void Dispose()
        {
            if (dir != null)
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Runs in the AppDomain the test makes. The DDRMImporter stand-in lies in the test folder, which the
        /// program makes the working folder as MainForm.SetCurrentDirectory does.
        /// </summary>
        public class Jobs : MarshalByRefObject
        {
            public string Dir;

            private string SSGData
            {
                get { return Path.Combine(Dir, "PDATA", "SSGData"); }
            }

            public void MakeSet(string folder, string patient)
            {
                ProgramTests.MakeSet(SSGData, folder, patient);
            }

            private SidexisXGImport StartXG()
            {
                // This is the same working folder the program sets, so the importer is found
                // beside the assemblies.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Written before Init so that app.FromStation, and with it the importer's
                // mailslot, lie in the test folder.
                File.WriteAllText(Path.Combine(Dir, "sifiledb.ini"), "[FromStation0]\nFile=" + Path.Combine(Dir, "PDATA", "siomin.dat") + "\n");
                SidexisXG app = new SidexisXG();
                app.Init();
                SidexisXGImport import = new SidexisXGImport();
                import.SetSIOMINFile(app.FromStation);
                long nJobCount = 0;
                // The job throws rather than import while the mailslot is unreachable within 2000
                // or already holds jobs.
                if (!app.IsTargetMailslotAccessible(2000) || !app.IsIdleForSlidaImportJobs(ref nJobCount))
                    throw new InvalidOperationException("mailslot not ready");
                return import;
            }

            /// <summary>One import that outlasts MaxImportTime: result, new timeout, sets left.</summary>
            public string ImportTimedOut()
            {
                SidexisXGImport import = StartXG();
                import.ReadExistingdataSets();
                int result = import.ImportNextDataSet(import.GetNextDataSetName(), false);
                return result + " " + import.Timeout + " " + import.Count;
            }

            public int ImportCustomDicomdir(string customDicomdir)
            {
                SidexisXGImport import = StartXG();
                import.CustomDicomDir = customDicomdir;
                // -9 is this job's own result for "no set read or Sidexis not idle", kept apart
                // from the importer's results.
                if (!import.ReadExistingDICOMDIRSets() || !import.IsSidexisIdle(false))
                    return -9;
                // Passing true is what puts -NOCLOSE on the importer's call, as the test asserts.
                return import.ImportNextDataSet(import.GetNextDataSetName(), true);
            }

            /// <summary>Sidexis4's ActivateWindow, as the flush of its mailslot calls it.</summary>
            public bool ActivateSidexis4()
            {
                return new Sidexis4().ActivateWindow();
            }

            public int ImportSidexis4()
            {
                Sidexis4Import import = new Sidexis4Import();
                import.SetSIOMINFile(Path.Combine(Dir, "PDATA", "siomin.dat"));
                import.ReadExistingdataSets();
                // Sidexis4 takes all sets in one call, so no set name is given.
                return import.ImportNextDataSet(string.Empty, false);
            }
        }

        /// <summary>Settings are key, value pairs; "{dir}" in a value stands for the test's folder.</summary>
        private Jobs Start(params string[] settings)
        {
            // A fresh folder for each test, deleted in Dispose.
            dir = Path.Combine(Path.GetTempPath(), "ssc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "PDATA", "SSGData"));
            // The program saves its settings to the user file named here; the test's settings go
            // in the main file.
            StringBuilder xml = new StringBuilder("<configuration><appSettings file=\"SyncServicesControl.user.config\">");
            for (int i = 0; i < settings.Length; i += 2)
                xml.AppendFormat("<add key=\"{0}\" value=\"{1}\" />", settings[i], settings[i + 1].Replace("{dir}", dir));
            xml.Append("</appSettings></configuration>");
            string config = Path.Combine(dir, "SyncServicesControl.exe.config");
            File.WriteAllText(config, xml.ToString());
            // ConfigurationFile makes ConfigurationManager in the new domain read the written
            // file. ApplicationBase keeps the program's assemblies loadable there.
            AppDomain domain = AppDomain.CreateDomain(dir, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Jobs derives from MarshalByRefObject, so the test holds a proxy and every call runs
            // in the new domain.
            Jobs jobs = (Jobs)domain.CreateInstanceAndUnwrap(typeof(Jobs).Assembly.FullName, typeof(Jobs).FullName);
            jobs.Dir = dir;
            return jobs;
        }

        private Jobs StartXG(string maxImportTime = "300000")
        {
            return Start("DB", "XG", "Sidexis", Path.Combine("{dir}", "Sidexis4"), "MaxImportTime", maxImportTime);
        }

        [Fact]
        public void TestXGImportOverMaxImportTimeKeepsTheSetAndWaitsLonger()
        {
            // A MaxImportTime of 0 makes every import outlast it.
            Jobs jobs = StartXG("0");
            jobs.MakeSet("setA", "Doe,John,19800101,123,M");

            // The result is -1, the timeout grows to 60000, and the set stays counted.
            Assert.Equal("-1 60000 1", jobs.ImportTimedOut());
            Assert.True(Directory.Exists(Path.Combine(jobs.Dir, "PDATA", "SSGData", "setA")));
        }

        [Fact]
        public void TestCustomDicomdirSetsAreImportedWithNoClose()
        {
            Jobs jobs = StartXG();
            string set = Path.Combine(jobs.Dir, "custom", "case1");
            Directory.CreateDirectory(set);
            // An empty DICOMDIR is enough, since only its presence marks a set.
            File.WriteAllText(Path.Combine(set, "DICOMDIR"), "");

            Assert.Equal(0, jobs.ImportCustomDicomdir(Path.Combine(jobs.Dir, "custom")));
            Assert.False(Directory.Exists(set));
            Assert.Contains("import: " + Path.Combine(set, "DICOMDIR") + " -NOCLOSE\n", ProgramTests.ImporterLog());
        }

        /// <summary>The imaging application's stand-in, stubs/Sidexis4/bin/Sidexis4.</summary>
        private static string Sidexis4StandIn()
        {
            return Path.Combine(ProgramRunner.RepositoryRoot, "stubs", "Sidexis4", "bin", "Sidexis4");
        }

        [Fact]
        public void TestSidexis4StartsFromAFolderWithASpace()
        {
            Jobs jobs = Start("DB", "SIDEXIS4", "Sidexis", Path.Combine("{dir}", "Program Files", "Sidexis4"));
            string folder = Path.Combine(jobs.Dir, "Program Files");
            Directory.CreateDirectory(folder);
            // The folder name has a space, so the start fails unless the path is quoted.
            File.Copy(Sidexis4StandIn(), Path.Combine(folder, "Sidexis4"));

            Assert.True(jobs.ActivateSidexis4());
            string log = Path.Combine(folder, "Sidexis4.log");
            // ActivateWindow returns before the started process writes its log, so this waits up
            // to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(log));
        }

        [Theory]
        [InlineData("True")]
        [InlineData("False")]
        public void TestSidexis4ImportsAllSetsInOneCallThenBacksUpOrDeletes(string backup)
        {
            string sidexis4 = Sidexis4StandIn();
            Jobs jobs = Start("DB", "SIDEXIS4", "Sidexis", sidexis4, "Backup3DData", backup);
            jobs.MakeSet("setA", "Doe,John,19800101,123,M");
            jobs.MakeSet("setB", "Roe,Jane,19900202,456,F");
            string ssgData = Path.Combine(jobs.Dir, "PDATA", "SSGData");

            Assert.Equal(0, jobs.ImportSidexis4());
            // The last log line that names SSGData is the latest call; its first word is skipped.
            // Splitting on spaces requires a temp path without spaces.
            string call = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(sidexis4), "Sidexis4.log")).Last(l => l.Contains(ssgData));
            // The order of the set folders in the call is not fixed, so the words are sorted
            // ordinally before comparing.
            Assert.Equal(new[] { "/s", Path.Combine(ssgData, "setA"), Path.Combine(ssgData, "setB") }, call.Split(' ').Skip(1).OrderBy(s => s, StringComparer.Ordinal));
            // Both set folders leave SSGData either way; only Backup remains.
            Assert.Equal(new[] { "Backup" }, Directory.GetDirectories(ssgData).Select(Path.GetFileName));
            // With Backup3DData True both sets move into Backup; otherwise they are deleted and
            // Backup stays empty.
            Assert.Equal(backup == "True" ? 2 : 0, Directory.GetDirectories(Path.Combine(ssgData, "Backup")).Length);
        }

    }
}
