/*
 * Works out the environment-dependent paths and command-line switches that decide where the
 * service binaries are run from. The command line is scanned lazily, once, on first use of either
 * switch property, and the results are cached in fields. The temp root comes from the LOCTMP or
 * LOCTEMP environment variable, or from a fixed default. LocTemp nests a cleaned copy of an
 * install path, the user name and, on network temp drives, the machine name under that root, so
 * each user and machine gets its own folder.
 */
using System;
using System.Globalization;
using System.IO;

namespace Telmelia.Lk.Api.Ui
{
    public class LogikalEnvConfig
    {
        private string _telmeliaDllArgument = string.Empty;


        private const string DEFAULT_LOC_TMP_PATH = @"C:\ORGATMP\";

        /// <summary>
        /// Set after the first scan, so later property reads return the cached values without
        /// parsing the command line again.
        /// </summary>
        private bool _evaluationDone;

        private void EvaluateCliParameters()
        {
            if (_evaluationDone)
            {
                return;
            }

            // The array includes the program's own path as its first element; it is tested like
            // any other argument and matches neither switch.
            var cmdLineParams = Environment.GetCommandLineArgs();

            foreach (var cmdLineParam in cmdLineParams)
            {
                // Only the match is case-insensitive; the value is cut from the original argument,
                // so "/dll:C:\App\x.dll" yields "C:\App\x.dll" with its case kept. If several
                // /DLL: arguments are given, the last one wins.
                var upperParam = cmdLineParam.ToUpper(CultureInfo.CurrentCulture);

                if (upperParam.StartsWith("/DLL:"))
                {
                    var paramLength = "/DLL:".Length;

                    _telmeliaDllArgument = cmdLineParam.Substring(paramLength, cmdLineParam.Length - paramLength);
                }
                else if (upperParam.Equals("/NOCOPYLOCAL"))
                {
                    _noCopyLocalArgument = true;
                }
            }

            _evaluationDone = true;
        }

        private bool _noCopyLocalArgument;

        public string TelmeliaDllArgument
        {
            get
            {
                EvaluateCliParameters();
                return _telmeliaDllArgument;
            }
        }

        public bool NoCopyLocalArgument
        {
            get
            {
                EvaluateCliParameters();
                return _noCopyLocalArgument;
            }
        }

        private string getTempPathForEnvironment()
        {
            // LOCTMP takes precedence over LOCTEMP; an empty value counts as unset, and the
            // default is used when neither has a value.
            var locTmpVariable = Environment.GetEnvironmentVariable("LOCTMP");
            var locTempVariable = Environment.GetEnvironmentVariable("LOCTEMP");

            var locTmp = DEFAULT_LOC_TMP_PATH;

            if (!string.IsNullOrEmpty(locTmpVariable))
            {
                locTmp = locTmpVariable;
            }
            else if (!string.IsNullOrEmpty(locTempVariable))
            {
                locTmp = locTempVariable;
            }

            return locTmp;
        }

        /// <summary>
        /// Builds the per-user temp folder for an install path, e.g. root "C:\ORGATMP\" with
        /// "X:\Prog\App" gives "C:\ORGATMP\X\Prog\App\&lt;user&gt;", plus "\&lt;machine&gt;" when
        /// the root is on a network drive.
        /// </summary>
        public string LocTemp(string aLogiDllPath)
        {
            var path = getTempPathForEnvironment();

            // Checked on the bare temp root, before the install path is appended.
            var isNetwork = TempIsNetworkDrive(path);

            var logiPath = aLogiDllPath;

            // The search starts at index 1, so a colon in the first character is kept; each later
            // colon, such as a drive separator, is removed so the path can nest as a folder name.
            var index = logiPath.IndexOf(':', 1);

            while (index > 0)
            {
                logiPath = logiPath.Remove(index, 1);
                index = logiPath.IndexOf(':', 1);
            }

            // A rooted path such as "/mnt/app" is nested as "mnt/app".
            logiPath = logiPath.TrimStart('/', '\\');

            path = Path.Combine(path, logiPath, Environment.UserName);

            if (isNetwork)
            {
                path = Path.Combine(path, Environment.MachineName);
            }

            path = path.Replace("*", "_");

            return path;
        }

        /// <summary>
        /// Returns true when LocTmpIsNetwork is "1". Otherwise the first drive whose name ("C:\")
        /// prefixes the path decides; a path matching no drive, such as a UNC share, gives false.
        /// </summary>
        public bool TempIsNetworkDrive(string aLocTemp)
        {
            if (Environment.GetEnvironmentVariable("LocTmpIsNetwork") == "1")
            {
                return true;
            }

            var drives = DriveInfo.GetDrives();

            foreach (var drive in drives)
            {
                if (aLocTemp.StartsWith(drive.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return drive.DriveType == DriveType.Network;
                }
            }
            return false;
        }
    }
}
