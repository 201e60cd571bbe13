using System;
using System.Diagnostics;
using System.IO;
using Common.NET;
using Xunit;

namespace Tests.CommonLibrary
{
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// xUnit creates an instance per test, so each test gets its own folder, and Dispose
        /// deletes it.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "CommonTests" + Guid.NewGuid().ToString("N"));

        public CommonTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void IniMatchesRegardlessOfCaseAndRemovesKeysAndSections()
        {
            string path = Path.Combine(m_dir, "sifiledb.ini");
            File.WriteAllLines(path, new[] { "[OfficeManagement]", "Station1=SSG", "OffManConnected=1", "[ToStation1]", "File=c:\\x.txt", "[SSG]", "MakesMoney=1" });
            IniFile ini = new IniFile(path);

            // Section and key are spelled in other cases than in the file.
            ini.IniWriteValue("Officemanagement", "station1", null);
            // A null key removes the section together with its File key.
            ini.IniWriteValue("ToStation1", null, null);
            // The key is appended to the last section, after MakesMoney.
            ini.IniWriteValue("SSG", "HasPatient", "1");

            Assert.Equal(new[] { "OffManConnected" }, ini.IniGetKeys("OFFICEMANAGEMENT").ToArray());
            Assert.Equal("", ini.IniReadValue("ToStation1", "File"));
            Assert.Equal(new[] { "MakesMoney=1", "HasPatient=1" }, ini.iniGetKeysAndValues("ssg").ToArray());
        }

        [Fact]
        public void FileIsLockedWhileHeldOrMissingAndFreeOnceReleased()
        {
            string path = Path.Combine(m_dir, "mailslot.txt");
            // A file that does not exist counts as locked.
            Assert.True(Util.FileIsLocked(path, 0));

            File.WriteAllText(path, "x");
            Stopwatch watch = Stopwatch.StartNew();
            // FileShare.None holds the file exclusively, so the check waits its whole 300 ms
            // timeout.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(Util.FileIsLocked(path, 300));
            }
            Assert.True(watch.ElapsedMilliseconds >= 300);
            Assert.False(Util.FileIsLocked(path, 300));
        }

        [Fact]
        public void ThrottledStreamWriteTakesTheTimeItsRateImplies()
        {
            MemoryStream target = new MemoryStream();
            Stopwatch watch = Stopwatch.StartNew();
            using (ThrottledStream stream = new ThrottledStream(target, 10000))
            {
                stream.Write(new byte[5000], 0, 5000);
            }
            // 5000 bytes at 10000 B/s take 500 ms; the bound leaves 50 ms for timer granularity.
            Assert.True(watch.ElapsedMilliseconds >= 450);
            Assert.Equal(5000, target.ToArray().Length);
        }

        [Fact]
        public void WildcardMatchesStarAndQuestionMark()
        {
            // '?' stands for exactly one character (ü) and '*' for the rest. "Mueller" has one
            // character too many for "M?ller".
            Assert.True(Util.MatchWildcardString("Dr. M?ller*", "Dr. Müller Hans"));
            Assert.False(Util.MatchWildcardString("Dr. M?ller", "Dr. Mueller"));
        }
    }
}
