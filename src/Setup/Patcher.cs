/*
 * Applies patch files to an installation in three kinds (program, data and media) on a
 * BackgroundWorker, then clears and re-stamps the anti-tamper marks and raises Run. Patch loads
 * the session, resets Errors, Success and AdditionalDataPaths, and starts the worker. DoWork runs
 * ProcessPatchFiles once per kind; each pass copies files, backs up replaced program files,
 * records each copy in the session's patch lists and updates the registry. Progress and completion
 * are forwarded through ProgressChanged and Completed, and Success is set at completion from
 * whether any error was gathered. UpdateAppConfig reads the folders collected during the run and
 * merges them into the configuration file's data paths, so it depends on lists that Patch creates
 * and the worker fills.
 */
namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using SolmeVik.ZenvaNex.DVD.Setup.Library.CustomActions;
    using SolmeVik.ZenvaNex.DVD.Setup.Library.Models;
    using SolmeVik.ZenvaNex.DVD.Setup.Library.Setup;
    using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization;
    using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

    class Patcher
    {
        /// <summary>
        /// Raised on the worker thread as the last step of DoWork, after all files and the
        /// anti-tamper marks are done. Subscribers get the same DoWorkEventArgs, and an exception
        /// they throw ends the worker and lands in Errors.
        /// </summary>
        public event DoWorkEventHandler Run;

        /// <summary>
        /// Destination folders of data and media patches (InstallFolder\Patch\Data or
        /// Media\&lt;PatchNumber&gt;). Each is added once, and only after at least one file of that
        /// kind was copied.
        /// </summary>
        public List<string> AdditionalDataPaths { get; private set; }

        /// <summary>
        /// Raised after Success has been set, so subscribers can read the final result.
        /// </summary>
        public event RunWorkerCompletedEventHandler Completed;

        public event ProgressChangedEventHandler ProgressChanged;

        public bool Success { get; private set; }

        /// <summary>
        /// Collects per-file copy failures, a failure that abandons a whole kind, an exception that
        /// ended the worker, and failures of UpdateAppConfig.
        /// </summary>
        public List<Exception> Errors { get; private set; }

        private BackgroundWorker backgroundWorker;

        public void Patch()
        {
            // Every path and flag used below comes from Session.Current, so the session must be
            // loaded before the worker starts.
            Session.LoadFromString(RegUtils.GetSessionRaw());

            this.Errors = new List<Exception>();
            this.Success = false;

            this.AdditionalDataPaths = new List<string>();

            // WorkerReportsProgress must be true, otherwise each ReportProgress call in
            // ProcessPatchFiles throws InvalidOperationException.
            this.backgroundWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true
            };

            this.backgroundWorker.DoWork += BackgroundWorker_DoWork;
            this.backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            this.backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            // Returns at once; the work goes on in the background and ends in
            // BackgroundWorker_RunWorkerCompleted.
            this.backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception that ended the worker, e.g. from the anti-tamper marks or a Run
            // subscriber, counts as an error too.
            if (e.Error != null)
            {
                this.Errors.Add(e.Error);
            }

            // True only when no file, kind or worker error was recorded.
            this.Success = !this.Errors.Any();

            if (this.Completed != null)
            {
                this.Completed(sender, e);
            }

            // Unhooking lets the finished worker stop calling into this instance; each Patch call
            // builds a new worker with fresh handlers.
            this.backgroundWorker.DoWork -= BackgroundWorker_DoWork;
            this.backgroundWorker.ProgressChanged -= BackgroundWorker_ProgressChanged;
            this.backgroundWorker.RunWorkerCompleted -= BackgroundWorker_RunWorkerCompleted;
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.ProgressChanged != null)
            {
                // The percentage is always 1, and UserState carries the message text built in
                // ProcessPatchFiles.
                this.ProgressChanged(sender, e);
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Program files go first, then data, then media. Each kind catches its own failures,
            // so a later kind still runs after an earlier one fails.
            ProcessPatchFiles(Library.Constants.EInstallables.PatchProgram);
            ProcessPatchFiles(Library.Constants.EInstallables.PatchData);
            ProcessPatchFiles(Library.Constants.EInstallables.PatchMedia);

            // Runs even when file errors were recorded. An exception here is not caught, so it
            // ends the worker before Run is raised.
            ProcessQ12018RegistryAntiTamperKeys();

            if (this.Run != null)
            {
                this.Run(sender, e);
            }
        }

        private void ProcessQ12018RegistryAntiTamperKeys()
        {
            var newSecurity = new AntiTamperSecurity();
            var oldSecurity = new AntiTamperSecurityOld();

            // Old marks are cleared before the new ones, and the new marks are stamped last.
            oldSecurity.Clear();
            newSecurity.Clear();
            newSecurity.Stamp();
        }

        private void ProcessPatchFiles(Library.Constants.EInstallables installableType)
        {
            // For program files sourceFolder is unused as a destination. For data and media it is
            // where files are copied to, and for NetworkToClient it is also targetPath.
            string progressText = string.Empty,
                   targetPath = string.Empty,
                   sourceFolder = string.Empty;
            bool processed = false;

            // Any other EInstallables value leaves processed false, so nothing is done for it.
            switch (installableType)
            {
                case Library.Constants.EInstallables.PatchProgram:
                    // A null flag counts as not selected. Data and media are also processed in
                    // NetworkToClient mode whatever their flags say.
                    processed = Session.Current.IsInstallWithProgram ?? false;
                    progressText = "Program";
                    sourceFolder = PathUtils.Combine(new string[] { Session.Current.InstallFolder, "Patch", progressText, Configuration.Values.Common.PatchNumber.ToString() });
                    targetPath = Session.Current.InstallFolder;
                    break;

                case Library.Constants.EInstallables.PatchData:
                    processed = (Session.Current.IsInstallWithData ?? false) || Session.Current.InstallMode == Library.Constants.EInstallMode.NetworkToClient;
                    progressText = "Data";
                    sourceFolder = PathUtils.Combine(new string[] { Session.Current.InstallFolder, "Patch", progressText, Configuration.Values.Common.PatchNumber.ToString() });
                    targetPath = Session.Current.InstallMode == Library.Constants.EInstallMode.NetworkToClient ? sourceFolder : Session.Current.InstallFolderData;
                    break;

                case Library.Constants.EInstallables.PatchMedia:
                    processed = (Session.Current.IsInstallWithMedia  ?? false) || Session.Current.InstallMode == Library.Constants.EInstallMode.NetworkToClient;
                    progressText = "Media";
                    sourceFolder = PathUtils.Combine(new string[] { Session.Current.InstallFolder, "Patch", progressText, Configuration.Values.Common.PatchNumber.ToString() });
                    targetPath = Session.Current.InstallMode == Library.Constants.EInstallMode.NetworkToClient ? sourceFolder : Session.Current.InstallFolderMedia;
                    break;
            }

            if (processed)
            {
                // Patch files are read from ApplicationFolder\Patch\<kind>, with no patch number
                // in the path.
                string sourcePath = PathUtils.Combine(new string[] { Session.Current.ApplicationFolder, "Patch", progressText });
                // Example: with InstallFolder C:\App and patch number 5, the program backup is
                // C:\App\Backup\Program\5. Only the program kind writes into this folder.
                string backupPath = PathUtils.Combine(new string[] { Session.Current.InstallMode == Library.Constants.EInstallMode.NetworkToClient ? Session.Current.InstallFolder : targetPath, "Backup", progressText, Configuration.Values.Common.PatchNumber.ToString() });

                try
                {
                    // A missing patch source folder is an error of this kind alone; the other
                    // kinds still run.
                    string[] files = Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories);

                    if (installableType == Library.Constants.EInstallables.PatchProgram)
                    {
                        if (!Directory.Exists(backupPath))
                        {
                            Directory.CreateDirectory(backupPath);
                        }
                        else
                        {
                            // A backup folder from an earlier run is renamed with a GUID suffix,
                            // so its files are kept and this run starts with an empty backup.
                            Directory.Move(backupPath, backupPath + "_" + Guid.NewGuid());

                            Directory.CreateDirectory(backupPath);
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(sourceFolder))
                        {
                            Directory.CreateDirectory(sourceFolder);
                        }
                    }

                    foreach (var file in files)
                    {
                        // Example: with sourcePath C:\S\Patch\Program and file
                        // C:\S\Patch\Program\bin\x.dll, this gives "\bin". The loop below strips
                        // the leading backslashes to leave "bin".
                        var subFolder = Path.GetDirectoryName(file).Substring(sourcePath.Length);
                        while (subFolder.StartsWith("\\"))
                        {
                            subFolder = subFolder.Substring(1);
                        }

                        // Program files keep their subfolder tree under targetPath. Data and media
                        // files keep only their file name, so files of the same name from
                        // different subfolders share one target.
                        string targetFile = installableType == Library.Constants.EInstallables.PatchProgram
                                ? PathUtils.Combine(new string[] { targetPath, subFolder, Path.GetFileName(file) })
                                : PathUtils.Combine(new string[] { sourceFolder, Path.GetFileName(file) });

                        Session.Current.InstallData.Message = string.Format("Processing {0}", Path.GetFileName(file));
                        LogUtils.LogInfo(Session.Current.InstallData.Message);

                        // A failure on a single file is shown to the user and logged, then the
                        // loop moves on; it is added to Errors and so makes Success false.
                        try
                        {
                            if (File.Exists(targetFile))
                            {
                                // A file with equal content is skipped entirely: no backup, no
                                // session record and no registry update.
                                if (FileUtils.FilesAreEqual(file, targetFile))
                                {
                                    this.backgroundWorker.ReportProgress(1, string.Format("Skipping {0} (already patched)...", Path.GetFileName(file)));
                                    LogUtils.LogInfo(string.Format("Skipping {0} (already patched)...", Path.GetFileName(file)));

                                    continue;
                                }

                                // Only program files are backed up; data and media targets are
                                // simply overwritten.
                                if (installableType == Library.Constants.EInstallables.PatchProgram)
                                {
                                    LogUtils.LogInfo(string.Format("Backup {0} to {1}", Path.GetFileName(file), backupPath));
                                    try
                                    {
                                        string backupFullName = PathUtils.Combine(new string[] { backupPath, subFolder, Path.GetFileName(file) });

                                        if (File.Exists(backupFullName))
                                        {
                                            File.Delete(backupFullName);
                                        }

                                        Directory.CreateDirectory(Path.GetDirectoryName(backupFullName));

                                        // Moving the old file away means the copy below writes a
                                        // new file. If the backup fails, the copy overwrites the
                                        // old file in place.
                                        File.Move(targetFile, backupFullName);
                                    }
                                    catch (Exception)
                                    {
                                        // just skip and overwrite existing file
                                    }
                                }
                            }

                            LogUtils.LogInfo(string.Format("Copying {0} to {1}", Path.GetFileName(file), targetFile));
                            Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                            // Overwrite is allowed. The read-only flag is cleared afterwards
                            // because File.Copy with overwrite fails on a read-only destination
                            // the next time.
                            File.Copy(file, targetFile, true);

                            FileUtils.SetReadOnlyAttribute(targetFile, false);

                            this.backgroundWorker.ReportProgress(1, string.Format("Processing {0}", Path.GetFileName(file)));

                            switch (installableType)
                            {
                                case Library.Constants.EInstallables.PatchProgram:
                                    // Keeps one record per target path: any earlier record is
                                    // removed before the new one is added with the current
                                    // version. The Any check keeps FirstOrDefault from passing
                                    // null to Remove.
                                    if (Session.Current.InstalledProgramPatches.Any(p => p.TargetFullPath == targetFile))
                                    {
                                        Session.Current.InstalledProgramPatches.Remove(Session.Current.InstalledProgramPatches.FirstOrDefault(p => p.TargetFullPath == targetFile));
                                    }
                                    Session.Current.InstalledProgramPatches.Add(file, targetFile, installableType, Configuration.Values.Common.Version, 1);
                                    break;
                                case Library.Constants.EInstallables.PatchData:
                                    if (Session.Current.InstalledDataPatches.Any(p => p.TargetFullPath == targetFile))
                                    {
                                        Session.Current.InstalledDataPatches.Remove(Session.Current.InstalledDataPatches.FirstOrDefault(p => p.TargetFullPath == targetFile));
                                    }
                                    Session.Current.InstalledDataPatches.Add(file, targetFile, installableType, Configuration.Values.Common.Version, 1);

                                    // Added only after a successful copy, so a kind whose files
                                    // were all skipped or failed contributes no folder.
                                    if (!this.AdditionalDataPaths.Contains(sourceFolder))
                                    {
                                        this.AdditionalDataPaths.Add(sourceFolder);
                                    }
                                    break;
                                case Library.Constants.EInstallables.PatchMedia:
                                    if (Session.Current.InstalledMediaPatches.Any(p => p.TargetFullPath == targetFile))
                                    {
                                        Session.Current.InstalledMediaPatches.Remove(Session.Current.InstalledMediaPatches.FirstOrDefault(p => p.TargetFullPath == targetFile));
                                    }
                                    Session.Current.InstalledMediaPatches.Add(file, targetFile, installableType, Configuration.Values.Common.Version, 1);

                                    if (!this.AdditionalDataPaths.Contains(sourceFolder))
                                    {
                                        this.AdditionalDataPaths.Add(sourceFolder);
                                    }
                                    break;
                            }

                            // Called once for each copied file; skipped and failed files do not
                            // reach it.
                            InstallActions.UpdateRegistry(null);
                        }
                        catch (Exception ex)
                        {
                            this.Errors.Add(ex);
                            this.backgroundWorker.ReportProgress(1, string.Format("Could not copy file {0}. Trying next action...", Path.GetFileName(file)));
                            LogUtils.LogInfo(string.Format("Could not copy file {0}.", Path.GetFileName(file)));
                            LogUtils.LogInfo(string.Format("{0}\r\n\r\n{1}", ex.Message, ex.StackTrace));
                            LogUtils.LogInfo("Trying next action...");

                            // The worker thread cannot touch WPF UI, so the warning is marshalled
                            // to the dispatcher. Invoke blocks the worker until the box is closed,
                            // so the next file waits for the user.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                UserMessageBox.ShowWarning(Translation.Strings.Warning, string.Format("Could not copy file {0}.\r\n\r\n{1}\r\n\r\nTrying next action...", Path.GetFileName(file), ex.Message));
                            }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when listing the source files or preparing folders fails. The rest
                    // of this kind is abandoned, and the other kinds still run.
                    Errors.Add(ex);
                }
            }
        }

        public void UpdateAppConfig()
        {
            try
            {
                // Empty when no data or media file was copied, and then the configuration file is
                // left untouched.
                if (this.AdditionalDataPaths.Any())
                {
                    var backupPath = PathUtils.Combine(new string[]
                    {
                        Session.Current.InstallFolder,
                        "Backup",
                        "Program",
                        Configuration.Values.Common.PatchNumber.ToString()
                    });
                    // The configuration file sits in InstallFolder, and its backup goes into this
                    // patch's program backup folder.
                    var appConfigPath = Path.Combine(Session.Current.InstallFolder, Library.Constants.EFile.AppConfiguration);

                    var appConfigFileBackupPath = PathUtils.Combine(new string[] { backupPath, Path.GetFileName(appConfigPath) });
                    // If a backup already exists, a timestamp goes before the extension. The
                    // timestamp has fourteen date-time digits plus the milliseconds, which take
                    // two digits below 100 (7 gives "07") and three from 100 on.
                    if (File.Exists(appConfigFileBackupPath))
                    {
                        string appConfigBackupExtension = Path.GetExtension(appConfigFileBackupPath);

                        appConfigFileBackupPath = PathUtils.Combine(new string[] { backupPath, Path.GetFileNameWithoutExtension(appConfigFileBackupPath) });
                        appConfigFileBackupPath += string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}{6:00}", DateTime.Now.Year,
                                                                                                                DateTime.Now.Month,
                                                                                                                DateTime.Now.Day,
                                                                                                                DateTime.Now.Hour,
                                                                                                                DateTime.Now.Minute,
                                                                                                                DateTime.Now.Second,
                                                                                                                DateTime.Now.Millisecond);
                        appConfigFileBackupPath += appConfigBackupExtension;
                    }

                    // The backup is taken before the file is read and rewritten, so the prior
                    // configuration is kept even if serialization fails.
                    File.Copy(appConfigPath, appConfigFileBackupPath, true);

                    var controlfile = Controlfile.Deserialize(appConfigPath);

                    // Union puts the new paths first and drops duplicates. Example: new [A] and
                    // existing [B, A] give [A, B].
                    controlfile.BDFConfiguration.DataPaths = AdditionalDataPaths.Union(controlfile.BDFConfiguration.DataPaths).ToArray();

                    Controlfile.Serialize(controlfile, appConfigPath);

                    LogUtils.LogInfo("Configuration updated.");
                }
                else
                {
                    LogUtils.LogInfo("Configuration has not been updated (no changed detected).");
                }
            }
            catch (Exception ex)
            {
                // Recorded in Errors only; Success, which was set at completion, is not recomputed
                // here.
                Errors.Add(ex);
            }
        }
    }
}
