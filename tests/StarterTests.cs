/*
 * Checks where ServiceRunTimeStarter and ServiceProxy put the service and run it from. An
 * installation on the network mount is copied under the folder in LOCTMP, a share-style path or a
 * network LOCTMP changes that target, and a second run leaves a file whose size and write time
 * match its source even when its content differs. Example.exe's switches choose between the copy,
 * the installation itself and the folder of a given dll. Each test makes its own copy of the
 * build's installation on the mount through NetworkInstallation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telmelia.Lk.Api.Ui;
using Xunit;

namespace Telmelia.Lk.Api.Tests
{
    /// <summary>
    /// Where the service runs from, with the build's installation copied to the stand-in network
    /// drive that test.sh mounts at LK_NETWORK_MOUNT.
    /// </summary>
    public class StarterTests
    {
        #region Helpers

        /// <summary>
        /// Read once, when the class loads; tests that change LOCTMP put this value back in a
        /// finally block. ANetworkInstallationIsCopiedUnderLocTmpAndStartsFromTheCopy sets LOCTEMP
        /// to another folder and still expects the copy under this one.
        /// </summary>
        private static readonly string LocTmp = Environment.GetEnvironmentVariable("LOCTMP");

        private static string NetworkInstallation()
        {
            // A new GUID in "N" form, 32 hex digits with no hyphens, gives each call its own
            // folder, so File.Copy never finds a file already there.
            var installation = Path.Combine(Environment.GetEnvironmentVariable("LK_NETWORK_MOUNT"), Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Service.Installation, "*", SearchOption.AllDirectories))
            {
                // The path relative to the build's installation is kept: a file at
                // Service.Installation + "/ApiService/a.dll" goes to installation +
                // "/ApiService/a.dll".
                var target = installation + file.Substring(Service.Installation.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            return installation;
        }

        /// <summary>
        /// Runs the example with these arguments and returns where it says the service runs from.
        /// </summary>
        private static string RunExample(params string[] args)
        {
            // The example starts its own service, so an earlier one must have ended first.
            Assert.True(Service.Stopped());
            // Each argument is quoted, so a path with spaces stays a single argument.
            var startInfo = new ProcessStartInfo("mono", "Example.exe " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var example = Process.Start(startInfo))
            {
                // All output is read before WaitForExit, so the example cannot block on a full
                // output pipe while the test waits for it to exit.
                var output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Equal(0, example.ExitCode);
                Assert.Contains("Elevation: Window 1", output);
                // Takes the text after "Service runs from: " up to the end of that line, trimmed;
                // with no such line the group value is empty and the caller's assertion fails.
                return Regex.Match(output, "Service runs from: (.*)").Groups[1].Value.Trim();
            }
        }

        #endregion

        #region Tests

        [Fact]
        public void ANetworkInstallationIsCopiedUnderLocTmpAndStartsFromTheCopy()
        {
            Environment.SetEnvironmentVariable("LOCTEMP", Path.Combine(LocTmp, "not-this-one"));
            var installation = NetworkInstallation();
            // The expected copy path is LOCTMP, then the installation path without its leading
            // '/', then the user name, then ApiService: for LOCTMP /t and installation /m/x this
            // is /t/m/x/<user>/ApiService.
            var copy = Path.Combine(LocTmp, installation.TrimStart('/'), Environment.UserName, "ApiService");

            using (var login = new LoginFixture(installation))
            {
                Assert.True(File.Exists(Path.Combine(copy, "Telmelia.Lk.Api.Service.UiHost.exe")));
                // The single running service's command line has to contain the copy's path, which
                // shows it started from there.
                Assert.Contains(copy, Service.Running().Single());
                Assert.NotEmpty(login.LoginScope.Infos);
            }
        }

        [Fact]
        public void AShareInstallationIsCopiedAndRunsInPlaceWithAShareTempFolder()
        {
            // With MONO_IOMAP, "\\mnt\lknet\x" is the share path of "/mnt/lknet/x".
            var share = @"\" + NetworkInstallation().Replace('/', '\\');
            Assert.StartsWith(LocTmp, new ServiceRunTimeStarter(share).LocalizeFiles());

            // When LOCTMP is itself written as a share path, the localized path must keep that
            // form and start with two backslashes.
            Environment.SetEnvironmentVariable("LOCTMP", @"\" + LocTmp.Replace('/', '\\'));
            try
            {
                Assert.StartsWith(@"\\", new ServiceRunTimeStarter(share).LocalizeFiles());
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCTMP", LocTmp);
            }
        }

        [Fact]
        public void ASecondRunCopiesOnlyWhatChanged()
        {
            var installation = NetworkInstallation();
            var source = Path.Combine(installation, "ApiService");
            File.WriteAllText(Path.Combine(source, "kept.txt"), "source");
            File.WriteAllText(Path.Combine(source, "changed.txt"), "old");
            var starter = new ServiceRunTimeStarter(installation);
            starter.LocalizeFiles();

            // The local copy differs from its source only in content, which is not compared; Mono
            // sets write times to the microsecond, so both get the same whole second.
            var copy = starter.ServicePath.TrimEnd('\\');
            // ServicePath ends in a backslash, which is trimmed before the path is combined with
            // file names above.
            Assert.StartsWith(LocTmp, copy);
            var writeTime = new DateTime(2026, 1, 1);
            File.WriteAllText(Path.Combine(copy, "kept.txt"), "local!");
            File.SetLastWriteTime(Path.Combine(copy, "kept.txt"), writeTime);
            File.SetLastWriteTime(Path.Combine(source, "kept.txt"), writeTime);
            File.WriteAllText(Path.Combine(source, "changed.txt"), "new content");
            File.WriteAllText(Path.Combine(source, "added.txt"), "added");

            // The second run copies changed.txt and the new added.txt, but leaves kept.txt with
            // its local content.
            Assert.EndsWith("Telmelia.Lk.Api.Service.UiHost.exe", new ServiceRunTimeStarter(installation).LocalizeFiles());
            Assert.Equal("local!", File.ReadAllText(Path.Combine(copy, "kept.txt")));
            Assert.Equal("new content", File.ReadAllText(Path.Combine(copy, "changed.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(copy, "added.txt")));
        }

        [Fact]
        public void ANetworkTempFolderAddsTheMachineName()
        {
            // With LocTmpIsNetwork set, the machine name goes between the user name and
            // ApiService; the variable is cleared in the finally block so later tests are
            // unaffected.
            Environment.SetEnvironmentVariable("LocTmpIsNetwork", "1");
            try
            {
                var servicePath = new ServiceRunTimeStarter(NetworkInstallation()).ServicePath;
                Assert.EndsWith(Path.Combine(Environment.UserName, Environment.MachineName, "ApiService") + "\\", servicePath);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LocTmpIsNetwork", null);
            }
        }

        [Fact]
        public void AnInstallationWithoutTheServiceIsRefused()
        {
            // An empty folder has no service executable, so Start throws FileNotFoundException.
            var installation = Path.Combine(LocTmp, "empty");
            Directory.CreateDirectory(installation);
            Assert.Throws<FileNotFoundException>(() => new ServiceProxy(installation).Start());
        }

        [Fact]
        public void NoCopyLocalAndDllSwitchesChooseWhereTheServiceRuns()
        {
            var installation = NetworkInstallation();
            // /NOCOPYLOCAL runs the service from the installation's own ApiService folder, no
            // switch runs it from a copy under LOCTMP, and /DLL runs it from the ApiService folder
            // beside the given dll even when the installation argument does not exist.
            Assert.Equal(Path.Combine(installation, "ApiService") + "\\", RunExample(installation, "/NOCOPYLOCAL"));
            Assert.StartsWith(LocTmp, RunExample(installation));
            Assert.Equal(Path.Combine(Service.Installation, "ApiService") + "\\", RunExample("/nowhere", "/DLL:" + Path.Combine(Service.Installation, "Telmelia.Lk.Api.dll")));
        }

        #endregion
    }
}
