using System;
using System.IO;
using Xunit;

namespace Tests.Programs
{
    public class LicenseUtilTests
    {
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseUtil.exe");

        [Fact]
        public void TestLicenseIsWrittenAndFoundOnlyUnderItsName()
        {
            // A fresh registry folder for each run, so a licence left by an earlier run cannot
            // make the first check return 1.
            string registry = Path.Combine(Path.GetTempPath(), "LicenseUtilTests" + Guid.NewGuid().ToString("N"));
            int Run(string arguments) => ProgramRunner.Run(Exe, arguments, "", out string output, info => info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry);

            Assert.Equal(0, Run("checklicense SSG"));
            Assert.Equal(0, Run("testlicense SSG 30"));
            Assert.Equal(1, Run("checklicense SSG"));
            Assert.Equal(0, Run("checklicense OTHER"));
            // Without a day count, testlicense exits with 255.
            Assert.Equal(255, Run("testlicense SSG"));
            Directory.Delete(registry, true);
        }
    }
}
