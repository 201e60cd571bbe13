using System.IO;
using System.Linq;
using SyncServicesControl;
using Xunit;

namespace Tests.SyncServicesControl
{
    public class MailslotTests
    {
        /// <summary>A mailslot record: its length (header included), its type, then its data.</summary>
        private static byte[] Record(char type)
        {
            // 5, 0 is the record's 16-bit little-endian length, which covers all five bytes.
            return new byte[] { 5, 0, (byte)type, (byte)'x', (byte)'y' };
        }

        [Fact]
        public void TestSidexis4QueueIsBusyWhileThePmsAddsPatientRecords()
        {
            string mailslot = Path.GetTempFileName();
            Sidexis4 app = new Sidexis4 { FromStation = mailslot };
            long limit = 0;

            File.WriteAllBytes(mailslot, Record('X'));
            Assert.True(app.IsIdleForSlidaImportJobs(ref limit));
            Assert.Equal(0, limit);

            File.WriteAllBytes(mailslot, Record('X').Concat(Record('M')).ToArray());
            // An 'M' record behind the 'X' makes the queue busy and sets limit to 10.
            Assert.False(app.IsIdleForSlidaImportJobs(ref limit));
            Assert.Equal(10, limit);
            // The next call, with limit 10, reports idle on the same file.
            Assert.True(app.IsIdleForSlidaImportJobs(ref limit));

            File.Delete(mailslot);
            // A missing mailslot file counts as idle.
            Assert.True(app.IsIdleForSlidaImportJobs(ref limit));
        }
    }
}
