using System.Diagnostics;
using System.IO;
using Common.NET;
using Xunit;

namespace Tests.Common
{
    public class CommonTests
    {
        [Fact]
        public void ThrottledStreamWriteTakesTheTimeItsRateImplies()
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (ThrottledStream stream = new ThrottledStream(new MemoryStream(), 10000))
            {
                stream.Write(new byte[5000], 0, 5000);
            }
            Assert.True(watch.ElapsedMilliseconds >= 450);
        }
    }
}
