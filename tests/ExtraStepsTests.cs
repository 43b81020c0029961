/*
 * Runs ExtraSteps.exe under mono in a child process that has its own registry folder and a PATH
 * chosen by the test, so the msiexec it calls is the stub built beside the tests. That stub
 * deletes a product's Uninstall key and exits 0, or exits 1605 when no such key exists. Each test
 * registers products by writing key folders directly, runs the program, and then checks the exit
 * code and which key folders are left.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ExtraSteps.exe run by mono, with its own registry folder (MONO_REGISTRY_PATH) and PATH.
    /// </summary>
    public class ExtraStepsTests : IDisposable
    {
        private const string Release12_1 = "{A232C484-23B5-4A2E-A317-A70EA1D1230D}";
        private const string Release12_4 = "{BDFD9ADC-3F97-4A8A-A533-987B21776449}";
        private readonly string _registry = Path.Combine(Path.GetTempPath(), "extrasteps-" + Guid.NewGuid());
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Climbs four folders from the test binaries to reach the stub's build output. It reuses
        /// the name of the folder above the test binaries' folder, so the stub comes from the same
        /// configuration as the tests.
        /// </summary>
        private static readonly string MsiexecDir = Path.GetFullPath(Path.Combine(BinDir, "..", "..", "..", "..", "stubs", "msiexec", "bin",
            new DirectoryInfo(BinDir).Parent.Name, "net48"));

        public void Dispose()
        {
            // Recursive delete of the per-test folder, which Register and Run both create before
            // any test asserts.
            Directory.Delete(_registry, true);
        }

        /// <summary>Mono keeps each key as a folder with a values.xml, its path lower-cased.</summary>
        private string KeyDir(string productCode)
        {
            return Path.Combine(_registry, "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", productCode.ToLower());
        }

        private void Register(string productCode)
        {
            Directory.CreateDirectory(KeyDir(productCode));
            // The values.xml gives the key one string value, so the stub's OpenSubKey finds the
            // key. Only whether the folder is still there is asserted afterwards.
            File.WriteAllText(Path.Combine(KeyDir(productCode), "values.xml"),
                "<values><value name=\"UninstallString\" type=\"string\">MsiExec.exe /X" + productCode + "</value></values>");
        }

        private int Run(string path, params string[] args)
        {
            Directory.CreateDirectory(_registry);
            // Arguments are joined with single spaces and are not quoted, so none of them may
            // contain a space. The registry folder also serves as the working folder.
            var start = new ProcessStartInfo("/usr/bin/mono", "\"" + Path.Combine(BinDir, "ExtraSteps.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false, WorkingDirectory = _registry };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = _registry;
            // PATH is replaced rather than extended. The last test points it at a folder that does
            // not exist, so the removal cannot succeed.
            start.EnvironmentVariables["PATH"] = path;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void InstallStateRemovesEveryRegisteredEarlierRelease()
        {
            Register(Release12_1);
            Register(Release12_4);

            Assert.Equal(0, Run(MsiexecDir, "ExtraStepsState=install"));
            Assert.False(Directory.Exists(KeyDir(Release12_1)));
            Assert.False(Directory.Exists(KeyDir(Release12_4)));
        }

        /// <summary>
        /// Only the exact name and value, in the exact case, is expected to act. A different case,
        /// another value, a second '=' or no value at all each exit 0 and leave the key in place.
        /// </summary>
        [Theory]
        [InlineData("ExtraStepsState=Install")]
        [InlineData("extrastepsstate=install")]
        [InlineData("ExtraStepsState=repair")]
        [InlineData("ExtraStepsState=install=now")]
        [InlineData("ExtraStepsState")]
        public void OtherArgumentsRemoveNothing(string argument)
        {
            Register(Release12_1);

            Assert.Equal(0, Run(MsiexecDir, argument));
            Assert.True(Directory.Exists(KeyDir(Release12_1)));
        }

        [Fact]
        public void RepeatedNameEndsTheProcessBeforeAnyRemoval()
        {
            Register(Release12_1);

            // Giving the argument twice is expected to end with a nonzero exit while the key is
            // still present.
            Assert.NotEqual(0, Run(MsiexecDir, "ExtraStepsState=install", "ExtraStepsState=install"));
            Assert.True(Directory.Exists(KeyDir(Release12_1)));
        }

        [Fact]
        public void FirstFailedRemovalStopsAndExitsOne()
        {
            Register(Release12_1);
            Register(Release12_4);

            // With no msiexec reachable, the run is expected to exit with exactly 1 and leave both
            // keys in place.
            Assert.Equal(1, Run("/nonexistent", "ExtraStepsState=install"));
            Assert.True(Directory.Exists(KeyDir(Release12_1)));
            Assert.True(Directory.Exists(KeyDir(Release12_4)));
        }
    }
}
