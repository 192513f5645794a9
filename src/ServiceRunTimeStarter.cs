/*
 * Finds the service executable and, when needed, runs it from a local copy. The constructor
 * derives the install folder (or the directory of a /DLL: argument) and a per-user temp folder,
 * both ending in an ApiService subfolder, and decides once whether to localize. Localizing means
 * copying the install folder to the temp folder when the install is on a network drive and the
 * temp folder is on a fixed one. LocalizeFiles first copies files missing from the target, then
 * recopies existing files whose size, timestamp or file version differ. Copy errors are gathered
 * and thrown together after each phase. It returns the path to the host executable in whichever
 * folder is in use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telmelia.Lk.Api.Ui
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Replaces each element in place with the mutator's result, in index order.
        /// </summary>
        public static void Modify<T>(this T[] arr, Func<T, T> mutator)
        {
            if (arr == null)
            {
                throw new ArgumentNullException("arr");
            }

            if (mutator == null)
            {
                throw new ArgumentNullException("mutator");
            }

            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = mutator(arr[i]);
            }
        }
    }

    public class ServiceRunTimeStarter
    {
        private bool DoLocalize { get; set; }
        private readonly LogikalEnvConfig _envConfig;
        private readonly string _installationPath;
        private readonly string _locTempDir;
        private const string API_SERVICE_PATH = @"ApiService";

        /// <summary>
        /// Gathers IOExceptions from parallel copy tasks, so every write to it from a task is done
        /// under a lock on the set.
        /// </summary>
        private HashSet<IOException> _ioExceptions = new HashSet<IOException>();

        #region Constructor
        public ServiceRunTimeStarter(string installationPath)
        {
            if (installationPath == null)
            {
                throw new ArgumentNullException("installationPath");
            }

            _envConfig = new LogikalEnvConfig();

            _installationPath = installationPath;

            // With a trailing separator, GetDirectoryName returns the path itself, e.g. "C:\App"
            // gives "C:\App\" and then "C:\App".
            if (!_installationPath.EndsWith("\\"))
            {
                _installationPath += "\\";
            }

            // Remove file 
            _installationPath = Path.GetDirectoryName(_installationPath);

            // A root such as "C:\" has no parent, so GetDirectoryName returns null and the root is
            // taken from the original argument.
            if (string.IsNullOrEmpty(_installationPath))
            {
                // Get root (different ways for full path name / relative file name)
                _installationPath = Path.GetPathRoot(installationPath);
            }

            // Use logikal path
            if (!String.IsNullOrEmpty(_envConfig.TelmeliaDllArgument))
            {
                _installationPath = Path.GetDirectoryName(_envConfig.TelmeliaDllArgument);
            }

            // The per-user temp folder is derived from the install folder before "ApiService" is
            // appended; e.g. "C:\App" gives "C:\ORGATMP\C\App\<user>\ApiService\" while the source
            // becomes "C:\App\ApiService\".
            _locTempDir = _envConfig.LocTemp(_installationPath);

            _locTempDir = Path.Combine(_locTempDir, API_SERVICE_PATH);
            _locTempDir += "\\";

            _installationPath = Path.Combine(_installationPath, API_SERVICE_PATH);
            _installationPath += "\\";

            // Decided once here; ServicePath and LocalizeFiles use this value for the lifetime of
            // the object.
            DoLocalize = MustLocalize();
        }

        #endregion


        #region public Interface

        public string ServicePath
        {
            get
            {
                if (!DoLocalize)
                {
                    return _installationPath;
                }
                return _locTempDir;
            }
        }

        #endregion

        #region private Helpers

        private bool MustLocalize()
        {
            // The /NOCOPYLOCAL switch disables copying whatever the drive types are.
            if (_envConfig.NoCopyLocalArgument)
            {
                return false;
            }

            // A share path such as "\\server\share\app" has no drive: it is on the network and
            // never a fixed drive.
            bool installIsNetwork = _installationPath.StartsWith(@"\\") || new DriveInfo(_installationPath).DriveType == DriveType.Network;
            bool tempIsFixed = !_locTempDir.StartsWith(@"\\") && new DriveInfo(_locTempDir).DriveType == DriveType.Fixed;

            return installIsNetwork && tempIsFixed;
        }

        public string LocalizeFiles()
        {
            if (DoLocalize)
            {
                // Ensures the target exists before it is listed; listing a missing folder would
                // throw.
                Directory.CreateDirectory(_locTempDir);

                // The target is listed before copying, so the update pass only compares files that
                // were already there. Target files with no source counterpart are never removed.
                _existingTargetFiles = CreateFileHashSetForFolder(_locTempDir);

                _sourceFiles = CreateFileHashSetForFolder(_installationPath);

                Copy();
                // Throws after the copy phase if any copy failed, so the update phase is skipped.
                HandleIOExceptions();

                Update();
                HandleIOExceptions();
            }

            string serviceRunFile;
            // Checked whether or not files were copied; without the host executable no process can
            // start.
            if (File.Exists(Path.Combine(ServicePath, "Telmelia.Lk.Api.Service.UiHost.exe")))
            {
                serviceRunFile = Path.Combine(ServicePath, "Telmelia.Lk.Api.Service.UiHost.exe");
            }
            else
            {
                throw new FileNotFoundException(string.Format("NO SERVICE AVAILABLE {0}", ServicePath));
            }
            return serviceRunFile;
        }

        #region file operations

        private HashSet<string> CreateFileHashSetForFolder(string startFolder)
        {
            // Lists every file in all subfolders, so the sets hold relative paths with subfolders,
            // which Copy and Update compare as plain strings.
            var files = Directory.GetFiles(startFolder, "*.*", SearchOption.AllDirectories);

            var folderToRemove = startFolder;
            if (!folderToRemove.EndsWith("\\"))
            {
                folderToRemove += "\\";
            }

            // Strips the folder prefix, e.g. "X:\App\ApiService\bin\a.dll" becomes "bin\a.dll"; Mono
            // lists "/app/ApiService\/bin/a.dll", so the separator left in front goes too.
            files.Modify((x) => { return x.Replace(folderToRemove, "").TrimStart('/'); });

            return new HashSet<string>(files);
        }

        private HashSet<string> _sourceFiles = new HashSet<string>();
        private HashSet<string> _existingTargetFiles = new HashSet<string>();

        private void Copy()
        {
            var filesToCopy = new HashSet<string>(_sourceFiles);
            // Files present in the source but not in the target.
            filesToCopy.ExceptWith(_existingTargetFiles);

            CopyFiles(filesToCopy);
        }

        private void CopyFiles(HashSet<string> filesToCopy)
        {
            CopyFilesParallel(filesToCopy);
        }

        private void CopyFilesParallel(HashSet<string> filesToCopy)
        {
            var tasks = new List<Task>();
            foreach (var file in filesToCopy)
            {
                // One task per file; IOExceptions are collected instead of stopping other copies,
                // while any other exception surfaces from WaitAll as an AggregateException.
                tasks.Add(Task.Factory.StartNew(() =>
                {
                    try
                    {
                        CopyFile(file);
                    }
                    catch (IOException ex)
                    {
                        lock (_ioExceptions)
                        {
                            _ioExceptions.Add(ex);
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default));
            }

            Task.WaitAll(tasks.ToArray());
        }

        private struct AbsoluteFileNames
        {
            public string source;
            public string target;

            public AbsoluteFileNames(string newSource, string newTarget)
            {
                source = newSource;
                target = newTarget;
            }
        }

        private AbsoluteFileNames GetCompletePathes(string relativeFileName)
        {
            return new AbsoluteFileNames(Path.Combine(_installationPath, relativeFileName), Path.Combine(_locTempDir, relativeFileName));
        }

        private void CopyFile(string file)
        {
            var absoluteFiles = GetCompletePathes(file);

            // Creates nested subfolders that do not yet exist in the target.
            if (!Directory.Exists(Path.GetDirectoryName(absoluteFiles.target)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(absoluteFiles.target));
            }

            CopyFile(absoluteFiles.source, absoluteFiles.target, TimeSpan.FromMinutes(1));
        }

        private void WriteAccessToFile(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }

            // Opening for writing surfaces a locked or read-only target as an exception before
            // File.Copy runs; a missing target is skipped since there is nothing to overwrite.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Write)) { }
        }

        private void CopyFile(string from, string to, TimeSpan timeout)
        {
            WriteAccessToFile(to);

            // Overwrites an existing target.
            File.Copy(from, to, true);
        }

        private void Update()
        {
            var toUpdate = new HashSet<string>(_sourceFiles);
            // Files present in both folders; only those that differ are copied again.
            toUpdate.IntersectWith(_existingTargetFiles);

            var necessary = UpdateNecessary(toUpdate);

            CopyFiles(necessary);
        }

        private HashSet<string> UpdateNecessary(HashSet<string> files)
        {
            var updateFiles = new HashSet<string>();
            foreach (var file in files)
            {
                if (UpdateNecessary(file))
                {
                    updateFiles.Add(file);
                }
            }
            return updateFiles;
        }

        /// <summary>
        /// A missing target means copy. A missing source is recorded as a FileNotFoundException and
        /// skipped. A file is kept only when length, last write time and file version all match.
        /// </summary>
        private bool UpdateNecessary(string relativeFile)
        {
            var absoluteFiles = GetCompletePathes(relativeFile);

            var targetFileInfo = new FileInfo(absoluteFiles.target);
            targetFileInfo.Refresh();

            if (targetFileInfo.Exists)
            {
                var sourceFileInfo = new FileInfo(absoluteFiles.source);
                sourceFileInfo.Refresh();

                if (!sourceFileInfo.Exists)
                {
                    _ioExceptions.Add(new FileNotFoundException(absoluteFiles.source));
                    return false;
                }

                if (sourceFileInfo.Length == targetFileInfo.Length &&
                    sourceFileInfo.LastWriteTime == targetFileInfo.LastWriteTime &&
                    FileVersionIdentical(absoluteFiles))
                {
                    return false;
                }
            }

            return true;
        }

        private bool FileVersionIdentical(AbsoluteFileNames absoluteFiles)
        {
            FileVersionInfo sourceFvi = FileVersionInfo.GetVersionInfo(absoluteFiles.source);
            FileVersionInfo targetFvi = FileVersionInfo.GetVersionInfo(absoluteFiles.target);

            if (sourceFvi == null || targetFvi == null)
            {
                throw new ArgumentNullException(string.Format("getting file version failed (source: {0}, ",
                                                    absoluteFiles.source) +
                                                "destination: {absoluteFiles.target}\n");
            }

            // The version strings are compared as given, so two files that both lack a version
            // count as identical.
            return sourceFvi.FileVersion == targetFvi.FileVersion;
        }

        private void HandleIOExceptions()
        {
            // No collected errors means nothing to throw.
            if (!_ioExceptions.Any())
            {
                return;
            }
            throw new AggregateException(_ioExceptions);
        }
        #endregion
        #endregion //private Helpers
    }
}
