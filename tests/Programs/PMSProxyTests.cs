using System;
using System.IO;
using Xunit;

namespace Tests.Programs
{
    public class PMSProxyTests
    {
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PMSProxy.exe");

        [Fact]
        public void EvidentPatientIsWrittenForThePMSConnector()
        {
            string file = Path.GetTempFileName();
            ProgramRunner.Run(Exe, "-pmstype=EVIDENT -data=\"id=123,Doe|Jane|19800101|W\" -pmsconnectorfile=" + file, "", out string output);

            // The sex "W" in the data is written as "F". The id moves from the front to the fourth
            // field, and the fifth field stays empty.
            Assert.Equal("Doe;Jane;19800101;123;;F", File.ReadAllText(file).TrimEnd());
            File.Delete(file);
        }

        [Theory]
        [InlineData("", "Usage:")]
        [InlineData("-pmstype=EVIDENT -data=x", "missing parameter -pmsconnectorfile")]
        [InlineData("-pmstype=OTHER -data=x -pmsconnectorfile=x", "Unsupported pmstype.")]
        [InlineData("-pmstype=EVIDENT -data=id=1 -pmsconnectorfile=x", "Invalid Evident patient data received")]
        public void ErrorPathsPrintTheirMessageAndWaitForAKey(string arguments, string message)
        {
            // "k" is the key the program waits for; without it the process would not end.
            ProgramRunner.Run(Exe, arguments, "k", out string output);

            Assert.Contains(message, output);
            Assert.Contains("Press any key to continue.", output);
        }
    }
}
