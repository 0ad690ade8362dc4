/*
 * Runs copy, move, restore, recycle, delete and file-export actions on jobs or loose files on a
 * background worker, while a modal progress dialog blocks the caller. Each public entry point
 * calls ResetVars, checks free space on the destination drive and then opens the dialog;
 * ShowProgressBar starts the worker before the dialog is shown. By action type, the worker calls
 * RemoveJobs, CopyFiles or WalkJobs, and its completion handler removes source or partial
 * destination folders and then closes the dialog. All state is held in static fields that the
 * calling thread, the worker and the copy callback all share. A second action started while one is
 * running would overwrite that state. WalkJobs can also rename media, rewrite status files that
 * hold old folder names, and merge a job into an existing one.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink {
    public class JobAction {
        /// <summary>
        /// Modal dialog for the current action. Its ShowDialog call keeps ShowProgressBar waiting
        /// until backgroundWorker_RunWorkerCompleted closes it.
        /// </summary>
        private static ProgressPopup _progressWindow;
        /// <summary>
        /// ResetVars builds a new worker for every action and attaches the three handlers to that
        /// new instance.
        /// </summary>
        private static BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Destination root folder. It is null only when PerformJobAction gets an empty dst, and in
        /// that case the free-space check is skipped.
        /// </summary>
        private static DirectoryInfo _dstDir;
        private static ObservableCollection<Job> _jobs;
        private static List<FileInfo> _files;
        /// <summary>
        /// Archive is never stored here, because PerformJobAction maps it to Move. Both
        /// ShowProgressBar and the worker read this field to choose their path.
        /// </summary>
        private static ActionType _option;
        /// <summary>
        /// Destination most recently chosen by WalkJobs. On a failed or cancelled Import or Copy,
        /// the completion handler removes only this folder.
        /// </summary>
        private static DirectoryInfo _currentDirectory;
        /// <summary>
        /// When this is not empty, CopyFiles gives each copied file a new name built from it and
        /// does not keep the source name.
        /// </summary>
        private static String _name;

        /// <summary>
        /// Bytes of files already finished. CopyFiles adds each file's length after it completes,
        /// and FileCopyCallback adds the running count of the file in progress.
        /// </summary>
        private static long _bytes;
        /// <summary>
        /// Size of the whole action, measured before any work starts. It is the denominator of
        /// every byte-based percentage.
        /// </summary>
        private static long _totalSize;

        /// <summary>
        /// Starts true and is overwritten by each move, copy or delete with that step's own
        /// outcome. Once it is false, CopyFiles stops before copying another file, so one failure
        /// halts the rest of the copying.
        /// </summary>
        private static bool _copyCompleted;
        /// <summary>
        /// Value the entry points return. Any failing step clears it, but PerformJobAction and
        /// PerformFileAction then overwrite it with ShowProgressBar's result.
        /// </summary>
        private static bool _importSuccess;
        /// <summary>
        /// Set only when the cancel button raises CancelEventArgs. While it is set, ShowProgressBar
        /// reports true.
        /// </summary>
        private static bool _cancelled;
        /// <summary>
        /// Set by each failing step. WalkJobs returns true even after a failure, so this flag is
        /// how the completion handler learns that a job failed.
        /// </summary>
        private static bool _error;
        /// <summary>
        /// Set per job in WalkJobs. It makes CopyFiles keep files that already exist and sends
        /// post-copy handling to Job.Merge.
        /// </summary>
        private static bool _merging;
        /// <summary>
        /// Owner window for the progress dialog and for the out-of-space alert.
        /// </summary>
        private static Window _parentWindow;

   
        /// <summary>
        /// Copies the caller's jobs into the fresh _jobs collection, so the worker walks its own
        /// list. The total must be strictly below the free space: a 10 GB action on a drive with
        /// exactly 10 GB free is refused.
        /// </summary>
        public static bool PerformJobAction(ObservableCollection<Job> jobs, String dst, ActionType option, Window owner) {
            // Must run first: it clears every flag and list and builds a new worker with its
            // handlers.
            ResetVars();
            _parentWindow = owner;
            // Archiving moves the jobs into the archive folder, as Move does.
            _option = option == ActionType.Archive ? ActionType.Move : option;
            // A null or empty dst leaves _dstDir null, which skips the free-space check below and
            // goes straight to the dialog.
            _dstDir = !String.IsNullOrEmpty(dst) ? new DirectoryInfo(dst) : null;

            // The size is taken from the caller's list before the jobs are copied into _jobs.
            _totalSize = TaldaVo.ConnectLink.Common.Utilities.GetJobSize(jobs);
            foreach (Job j in jobs) {
                _jobs.Add(j);
            }

            if(_dstDir != null) {
                // Strict comparison, so equal sizes fail. GetDiskSpace is cast to long so the two
                // values can be compared.
                if(_totalSize < (long)DirectoryEx.GetDiskSpace(_dstDir.Root)) {
                    _importSuccess = ShowProgressBar();
                } else {
                    string caption = LocaleSelector.Instance.Strings["Job_not_saved"];
                    string message = String.Format(LocaleSelector.Instance.Strings["Not_Enough_Space"], _dstDir.Root.Name);
                    // On this branch no worker is started, and the action returns false after the
                    // alert closes.
                    TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(_parentWindow, caption, message, new string[] { "OK" });
                    _importSuccess = false;
                }
            } else {
                _importSuccess = ShowProgressBar();
            }
            return _importSuccess;
        }

        /// <summary>
        /// Unlike PerformJobAction, this always builds a DirectoryInfo from dst, so dst must be a
        /// non-empty path. Files that do not exist are dropped only after the space check, without
        /// any message.
        /// </summary>
        public static bool PerformFileAction(List<String> files, String dst, String name, ActionType option, Window owner) {
            ResetVars();
            _parentWindow = owner;
            _option = option;
            _dstDir = new DirectoryInfo(dst);

            _name = name;
            // The total comes from the full path list, including paths that the loop below drops
            // for not existing.
            _totalSize = TaldaVo.ConnectLink.Common.Utilities.GetFilesSize(files);

            if (_totalSize < (long)DirectoryEx.GetDiskSpace(_dstDir.Root)) {
                foreach (String f in files) {
                    FileInfo info = new FileInfo(f);
                    if (info.Exists) {
                        _files.Add(info);
                    }
                }
                _importSuccess = ShowProgressBar();
            } else {
                string caption = LocaleSelector.Instance.Strings["Files_Not_Exported"];
                string message = String.Format(LocaleSelector.Instance.Strings["Not_Enough_Space"],_dstDir.Root.Name);
                TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(_parentWindow, caption, message, new string[] { "OK" });
                _importSuccess = false;
            }
            return _importSuccess;
        }

        /// <summary>
        /// Clears the shared state for a new action. _copyCompleted starts true because CopyFiles
        /// copies nothing while it is false. _option, _dstDir, _currentDirectory and _merging are
        /// not reset here; callers and WalkJobs assign them.
        /// </summary>
        private static void ResetVars() {
            _bytes = 0;
            _copyCompleted = true;
            _importSuccess = true;
            _cancelled = false;
            _error = false;
            _name = String.Empty;
            _jobs = new ObservableCollection<Job>();
            _files = new List<FileInfo>();

            _backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            _backgroundWorker.DoWork += backgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            _backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
        }

        private static bool ShowProgressBar() {
            // The worker starts once the dialog exists; ShowDialog blocks here until
            // RunWorkerCompleted closes the window.
            _progressWindow = new ProgressPopup(_parentWindow);
            // Handlers are attached to the dialog after the worker has started, and ShowDialog is
            // called last.
            _backgroundWorker.RunWorkerAsync();

            if (_option == ActionType.Delete) {
                // Only Delete sets ShowSpinner. Its progress comes from job counts in RemoveJobs
                // rather than from the byte callback.
                _progressWindow.ShowSpinner = true;
            }

            _progressWindow.CancelButtonClicked += mProgressWindow_CancelButtonClicked;
            _progressWindow.SetText(GetText());
            _progressWindow.ShowDialog();
            // A user cancel counts as true whatever the worker left behind. Otherwise the result
            // is the _copyCompleted value from the last operation.
            return _cancelled || _copyCompleted;
        }

        /// <summary>
        /// Builds the dialog caption. Counts above one use the numbered format: copying 3 jobs
        /// formats "CopyingNumJobs" with 3. Zero or one uses the singular text. File counts _files
        /// instead of _jobs, and ExportJobBookmarks falls through to the default caption.
        /// </summary>
        private static String GetText() {
            switch (_option) {
                case ActionType.Import: return (_jobs.Count > 1) ? string.Format(LocaleSelector.GetValue("ImportingNumJobs"),_jobs.Count) : LocaleSelector.GetValue("Importing Job");
                case ActionType.Copy: return (_jobs.Count > 1) ? string.Format(LocaleSelector.GetValue("CopyingNumJobs"), _jobs.Count) : LocaleSelector.Instance.Strings["Copying Job"];
                case ActionType.Move: return (_jobs.Count > 1) ? string.Format(LocaleSelector.GetValue("MovingNumJobs"), _jobs.Count) : LocaleSelector.Instance.Strings["Moving Job"];
                case ActionType.Restore: return (_jobs.Count > 1) ? string.Format(LocaleSelector.GetValue("RestoringNumJobs"), _jobs.Count) : LocaleSelector.Instance.Strings["Restoring Job"];
                case ActionType.Recycle: return (_jobs.Count > 1) ? string.Format(LocaleSelector.GetValue("RecyclingNumJobs"), _jobs.Count) : LocaleSelector.Instance.Strings["Recycling Job"];
                case ActionType.Delete: return (_jobs.Count > 1) ? string.Format(LocaleSelector.GetValue("DeletingNumJobs"), _jobs.Count) : LocaleSelector.Instance.Strings["Deleting Job"];
                case ActionType.File: return (_files.Count > 1) ? string.Format(LocaleSelector.GetValue("ExportingNumMedia"),_files.Count) : LocaleSelector.Instance.Strings["ExportingMedia"];
                default: return LocaleSelector.Instance.Strings["Copying Job"];
            }
        }

        /// <summary>
        /// Runs for Delete. A failure on one job is logged and the loop carries on, but
        /// _copyCompleted is set again by each later success, so the return value reflects only the
        /// last job.
        /// </summary>
        private static bool RemoveJobs() {
            ClassLogger log = new ClassLogger(LoggingLibrary.ReplayGui, "DeleteJob");
            int count = 0;
            foreach (Job j in _jobs) {
                count++;
                try {
                    // Read-only attributes are cleared first, because a recursive Directory.Delete
                    // fails on read-only entries.
                    TaldaVo.ConnectLink.Common.Utilities.RemoveDirectoryReadOnly(j.AbsoluteFolderPath);
                    // The job record is deleted before its folder is removed from disk.
                    j.Delete();
                    Directory.Delete(j.AbsoluteFolderPath, true);
                    // Progress is counted by jobs and updated only on success: job 2 of 4 gives
                    // (2/4)*100 = 50.
                    _progressWindow.SetPercentDone((int)(((double)count / _jobs.Count) * 100));
                    _progressWindow.SetDetails(String.Format(LocaleSelector.GetValue("DeletingImportedCount"), count, _jobs.Count));
                    _copyCompleted = true;
                } catch (Exception ex) {
                    string message = $"Error deleting directory.  Message = {ex.Message}.";
                    log.CreateLogEntry(ex, "MoveDirectory", message, message);
                    _copyCompleted = false;
                    _error = true;
                    _importSuccess = false;
                }
            }
            return _copyCompleted;
        }

        /// <summary>
        /// Handles every non-delete job action. For each job it picks a destination, moves or
        /// copies the data, updates the repairstat marker, and then renames, merges or re-registers
        /// the job. Source folders that no longer exist are skipped without notice. A failed move
        /// or copy breaks the loop, leaving later jobs untouched. The method still returns true, so
        /// the failure shows only through _error and _importSuccess.
        /// </summary>
        private static bool WalkJobs() {
            int count = 0;
            foreach (Job j in _jobs) {
                // Reset for each job so that one merge does not carry over to the next job.
                _merging = false;
                count++;
                DataLogJob dataLogJob = null;
                bool isDataLogJob = j is DataLogJob;
                DirectoryInfo src = new DirectoryInfo(j.AbsoluteFolderPath);
                // Begins as the source folder. For a data log job it becomes the segment path of
                // the last bookmark that has a map file, and the log file is copied or moved
                // there.
                DirectoryInfo sub = new DirectoryInfo(j.AbsoluteFolderPath);
                if (src.Exists) {
                    DirectoryInfo dest;
                    if (isDataLogJob) {
                        // The destination is named from the log file path inside the source
                        // folder, made unique against _dstDir by GetAppendedName.
                        dest = GetAppendedName(new DirectoryInfo(System.IO.Path.Combine(src.FullName, ((DataLogJob)j).DataLogFileName)), _dstDir, j);
                        // A new DataLogJob is created and saved at the destination before the log
                        // file itself is transferred.
                        dataLogJob = new DataLogJob(dest.FullName, WorkSpace.FindWorkSpace(dest.Parent), (DataLogJob)j);
                        dataLogJob.Save();

                        foreach (Bookmark b in dataLogJob.AllBookmarks) {
                            if (b.IsMapBookmark && !String.IsNullOrEmpty(b.MapFilePath)) {
                                sub = new DirectoryInfo(b.Segment.Path);
                            }
                        }
                    } else if (j.NeedsMerge) {
                        // A merging job goes into its existing MergeDestination rather than into a
                        // new folder under _dstDir.
                        _merging = true;
                        dest = new DirectoryInfo(j.MergeDestination);
                    } else {
                        dest = GetAppendedName(src, _dstDir, j);
                    }
                    // Recorded so the completion handler can remove this folder if an Import or
                    // Copy fails or is cancelled.
                    _currentDirectory = dest;
                    // Directory.Move works only within one volume, so a whole-folder move is tried
                    // only on the same drive. Across drives a Move falls to CopyDirectory, and
                    // CopyFiles then moves the files one by one, because _option is still
                    // move-like.
                    if (TaldaVo.ConnectLink.Common.Utilities.CheckSameDrive(src.FullName, dest.FullName)) {
                        if (_option == ActionType.Recycle || _option == ActionType.Restore || _option == ActionType.Move) {
                            if (isDataLogJob) {
                                // A data log move transfers only the log file, keeping its own
                                // name, into sub.
                                if (!MoveFile(((DataLogJob)j).DataLogFile, sub, ((DataLogJob)j).DataLogFile.Name, count, _jobs.Count)) {
                                    break;
                                }
                            } else {
                                if (!MoveDirectory(src, dest, count, _jobs.Count)) {
                                    break;
                                }
                            }
                        } else if (isDataLogJob) {
                            if (!CopyFiles(new[] { ((DataLogJob)j).DataLogFile }, sub)) {
                                break;
                            }
                        } else if (!CopyDirectory(src, dest)) {
                            break;
                        }
                    } else if (isDataLogJob) {
                        if (!CopyFiles(new[] { ((DataLogJob)j).DataLogFile }, sub)) {
                            break;
                        }
                    } else if (!CopyDirectory(src, dest)) {
                        break;
                    }

                    
                    // Keeps the marker file consistent with RepairLater: an empty repairstat is
                    // created when the destination folder exists, and otherwise any existing one
                    // is deleted. I/O errors here are ignored so that they do not stop the job.
                    try {
                        string repairStat = System.IO.Path.Combine(dest.FullName, "repairstat");
                        if(j.RepairLater) {
                            if(Directory.Exists(dest.FullName)) {
                                if(!File.Exists(repairStat)) {
                                    File.Create(repairStat).Close();
                                }
                            }
                        } else if(Directory.Exists(dest.FullName) && File.Exists(repairStat)) {
                            File.Delete(repairStat);
                        }
                    } catch (Exception) {}

                    // Renaming applies when the job asks for it or the import-rename preference is
                    // on, and only when RenameString is not empty.
                    if((j.RenameMedia || TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.RenameImportJobs) && !String.IsNullOrEmpty(j.RenameString)) {
                        if(j.RenameMedia) {
                            // Rewrites "/" plus the source folder name in the destination's status
                            // files so they point to the destination folder name.
                            MoveJobRepairFiles(dest, dest, src, String.Empty);
                        }
                        // MoveJobNames returns the job as found at its new location, or null when
                        // no workspace or job is found there. In the null case the rename steps
                        // are skipped.
                        Job rename = MoveJobNames(dest, j);
                        if (rename != null) {
                            rename.JobName = rename.RenameString;
                            rename.RenameSkipped = false;
                            rename.NameStyle = j.NameStyle;
                            rename.Save();
                            
                        }
                    } else if(_merging) {
                        // Opens the job database that already sits in the merge destination and
                        // merges the source job into it.
                        Job merge = new DatabaseJob(new FileInfo(System.IO.Path.Combine(dest.FullName, WorkSpace.JobDbFileName))) {WorkSpace = WorkSpace.FindWorkSpace(dest.Parent)};
                        merge.Merge(j);
                        merge.Save();
                    } else  {
                        // Without renaming or merging, the job is registered in the destination
                        // workspace under the destination folder name. Move, Restore and Recycle
                        // use Move; Import and Copy use Copy.
                        switch (_option) {
                            case ActionType.Move:
                            case ActionType.Restore:
                            case ActionType.Recycle:
                                if (dataLogJob != null) {
                                    dataLogJob.Move(WorkSpace.FindWorkSpace(dest.Parent), System.IO.Path.GetFileName(dest.FullName));
                                } else {
                                    j.Move(WorkSpace.FindWorkSpace(dest.Parent), System.IO.Path.GetFileName(dest.FullName));
                                }
                                break;
                            default:
                                if (dataLogJob != null) {
                                    dataLogJob.Copy(WorkSpace.FindWorkSpace(dest.Parent), System.IO.Path.GetFileName(dest.FullName));
                                } else {
                                    j.Copy(WorkSpace.FindWorkSpace(dest.Parent), System.IO.Path.GetFileName(dest.FullName));
                                }
                                break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks six status files in statDir and rewrites only those that exist and are not empty.
        /// In every line containing "/" plus oldDir.Name, each such part is replaced by "/" plus
        /// fileName, or by "/" plus newDir.Name when fileName is empty. For example, with oldDir
        /// "Job1" and newDir "Job1_2", "/data/Job1/a" becomes "/data/Job1_2/a".
        /// </summary>
        private static void MoveJobRepairFiles(DirectoryInfo statDir, DirectoryInfo newDir, DirectoryInfo oldDir, String fileName) {
            List<FileInfo> files = new List<FileInfo>();
            var file = new FileInfo(System.IO.Path.Combine(statDir.FullName, @"recstat"));
            if (file.Exists && file.Length > 0) {
                files.Add(file);
            }
            file = new FileInfo(System.IO.Path.Combine(statDir.FullName, @"_recstat"));
            if (file.Exists && file.Length > 0) {
                files.Add(file);
            }
            file = new FileInfo(System.IO.Path.Combine(statDir.FullName, @"repairstat"));
            if (file.Exists && file.Length > 0) {
                files.Add(file);
            }
            file = new FileInfo(System.IO.Path.Combine(statDir.FullName, @"_repairstat"));
            if (file.Exists && file.Length > 0) {
                files.Add(file);
            }
            file = new FileInfo(System.IO.Path.Combine(statDir.FullName, @"syncstat"));
            if (file.Exists && file.Length > 0) {
                files.Add(file);
            }
            file = new FileInfo(System.IO.Path.Combine(statDir.FullName, @"_syncstat"));
            if (file.Exists && file.Length > 0) {
                files.Add(file);
            }
            foreach (FileInfo f in files) {
                // Each file is rewritten line by line into a new temporary file, and the temporary
                // file then takes the original's place.
                var tempPath = System.IO.Path.GetTempFileName();
                using (var reader = new System.IO.StreamReader(f.FullName)) {
                    using (var writer = new System.IO.StreamWriter(tempPath)) {
                        string line;
                        while ((line = reader.ReadLine()) != null) {
                            string old = $@"/{oldDir.Name}";
                            if (line.Contains(old)) {
                                string n = !String.IsNullOrEmpty(fileName) ? $@"/{fileName}" : $@"/{newDir.Name}"; ;
                                var newValue = line.Replace(old, n);
                                writer.WriteLine(newValue);
                            } else {
                                writer.WriteLine(line);
                            }
                        }
                    }
                }
                // The original is deleted first because File.Move fails when the target already
                // exists.
                FileEx.TryDelete(f.FullName, false);
                File.Move(tempPath, f.FullName);
            }
        }

        /// <summary>
        /// Re-reads the moved job from the workspace of location's parent folder. For Move, the
        /// source job record is deleted first. When media renaming is on, each segment folder and
        /// each bookmark file is renamed from RenameString, and the status files are rewritten
        /// after every rename.
        /// </summary>
        private static Job MoveJobNames (DirectoryInfo location, Job renameJob) {
            WorkSpace workspace = WorkSpace.FindWorkSpace(location.Parent);
            if (workspace == null) {
                return null;
            }
            if (_option == ActionType.Move) {
                renameJob.Delete();
            }
            Job j = workspace.TryFindJob(location.FullName);
            if (j == null) {
                return null;
            }
            // The workspace and RenameString are copied onto the found job so the caller can apply
            // the new name and save.
            j.WorkSpace = workspace;
            j.RenameString = renameJob.RenameString;
            if (!renameJob.RenameMedia) {
                return j;
            }
            foreach (var s in j.Segments) {
                DirectoryInfo sSource = new DirectoryInfo(s.Path);
                DirectoryInfo sourceParent = sSource.Parent;
                if (sourceParent != null && sourceParent.Exists) {
                    // Asks GetCopyFolderName, with "_" as the separator, for a target folder based
                    // on RenameString next to the segment folder.
                    var destrName = TaldaVo.ConnectLink.Common.Utilities.GetCopyFolderName(System.IO.Path.Combine(sourceParent.FullName, renameJob.RenameString), "_");

                    DirectoryInfo sDest = new DirectoryInfo((destrName));
                    MoveJobRepairFiles(sourceParent, sDest, sSource, String.Empty);
                    // RelativePath changes only when the directory move succeeded. On failure the
                    // segment keeps its old folder.
                    if (MoveDirectory(new DirectoryInfo(s.Path), sDest, 1, 1)) {
                        s.RelativePath = sDest.Name;
                    }
               }
            }

            j.LoadForJobWindow();

            // The bookmark total is used as the denominator when each renamed file reports its
            // progress.
            int total = j.AllBookmarks.Count;
            int count = 0;

            foreach (Segment s in j.Segments) {
                DirectoryInfo sDest = new DirectoryInfo(s.Path);
                foreach (Bookmark b in s.Bookmarks) {
                    count++;
                    string oldname = b.ImageFilePath;
                    // Each bookmark file becomes RenameString plus a suffix plus the original
                    // extension. The old path is kept so the status files can be updated from the
                    // old name to the new one.
                    b.RelativeImageFilePath = MoveFileName(renameJob.RenameString, b.ImageFilePath, string.Empty, sDest, count,total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeImageFilePath);
                    }
                    oldname = b.ThumbImageFilePath;
                    b.RelativeThumbImageFilePath = MoveFileName(renameJob.RenameString, b.ThumbImageFilePath, "-thumb", sDest, count,total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeThumbImageFilePath);
                    }
                    // The companion "-recovery" file is renamed without updating the bookmark.
                    // Because oldname always has the suffix, it is never empty, so the status
                    // rewrite always runs for it.
                    string recoveryPath = $"{b.VideoFilePath}{"-recovery"}";
                    oldname = recoveryPath;
                    MoveFileName(renameJob.RenameString, recoveryPath, string.Empty, sDest, count,total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), System.IO.Path.GetFileName(recoveryPath));
                    }
                    oldname = b.VideoFilePath;
                    b.RelativeVideoFilePath = MoveFileName(renameJob.RenameString, b.VideoFilePath, String.Empty, sDest, count,total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeVideoFilePath);
                    }
                    recoveryPath = $"{b.AutoLogFilePath}{"-recovery"}";
                    oldname = recoveryPath;
                    MoveFileName(renameJob.RenameString, recoveryPath, string.Empty, sDest, count,total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), System.IO.Path.GetFileName(recoveryPath));
                    }
                    oldname = b.AutoLogFilePath;
                    b.RelativeAutoLogFilePath = MoveFileName(renameJob.RenameString, b.AutoLogFilePath, String.Empty, sDest, count, total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeAutoLogFilePath);
                    }
                    oldname = b.AudioFilePath;
                    b.RelativeAudioFilePath = MoveFileName(renameJob.RenameString, b.AudioFilePath, string.Empty, sDest, count, total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeAudioFilePath);
                    }
                    oldname = b.MapFilePath;
                    b.RelativeMapFilePath = MoveFileName(renameJob.RenameString, b.MapFilePath, string.Empty, sDest, count, total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeMapFilePath);
                    }
                    oldname = b.DataFilePath;
                    b.RelativeDataFilePath = MoveFileName(renameJob.RenameString, b.DataFilePath, string.Empty, sDest, count, total);
                    if (!String.IsNullOrEmpty(oldname)) {
                        MoveJobRepairFiles(new DirectoryInfo(j.AbsoluteFolderPath), new DirectoryInfo(b.Segment.Path), new DirectoryInfo(oldname), b.RelativeDataFilePath);
                    }
                }
            }
            return j;
        }

        /// <summary>
        /// Returns path unchanged when no file exists there, which includes a null or empty path. A
        /// file without an extension gives an empty string. Otherwise the file is moved to newName
        /// plus append plus ext, made unique by AppendCopyToFileName. For example, "Site4" with
        /// "-thumb" and "img.jpg" gives "Site4-thumb.jpg". The result is the new file name, or the
        /// old file name if the move fails.
        /// </summary>
        private static string MoveFileName (string newName, string path, string append, DirectoryInfo dest, int count, int total ) {
            if(!File.Exists(path)) {
                return path;
            }
            string ext = System.IO.Path.GetExtension(path);

            if(String.IsNullOrEmpty(path) || !File.Exists(path) || String.IsNullOrEmpty(ext)) {
                return String.Empty;
            }

            if (String.IsNullOrEmpty(ext)) {
                return System.IO.Path.GetFileName(path);
            }
            string fileName = $"{newName}{append}{ext}";
            var newFile = TaldaVo.ConnectLink.Common.Utilities.AppendCopyToFileName(System.IO.Path.Combine(dest.FullName, fileName), "_");
            return System.IO.Path.GetFileName(MoveFile(new FileInfo(path), dest,System.IO.Path.GetFileName(newFile), count, total) ? newFile : path);
        }

        /// <summary>
        /// Moves a folder in one step after clearing read-only attributes, which needs source and
        /// target on the same volume. Percent uses count over _jobs.Count, while the text uses
        /// count over total. A failure is logged, sets the shared failure flags and returns false.
        /// </summary>
        private static bool MoveDirectory(DirectoryInfo dir, DirectoryInfo dst, int count, int total) {
            ClassLogger log = new ClassLogger(LoggingLibrary.ReplayGui, "ExportJob");
            double p = (double)count / _jobs.Count;
            try {
                TaldaVo.ConnectLink.Common.Utilities.RemoveDirectoryReadOnly(dir.FullName);
                Directory.Move(dir.FullName, dst.FullName);
                _progressWindow.SetPercentDone((int)(p * 100));
                _progressWindow.SetDetails($"{count} of {total}");
                _copyCompleted = true;
            } catch (Exception ex) {
                string message = $"Error moving directory.  Message = {ex.Message}.";
                log.CreateLogEntry(ex, "MoveDirectory", message, message);
                _copyCompleted = false;
                _error = true;
                _importSuccess = false;
            }
            return _copyCompleted;
        }

        /// <summary>
        /// With an empty rename, dst itself is the target path. Otherwise the file moves into dst
        /// under that name. Progress and failure handling follow MoveDirectory.
        /// </summary>
        private static bool MoveFile(FileInfo info, DirectoryInfo dst, String rename, int count, int total) {
            ClassLogger log = new ClassLogger(LoggingLibrary.ReplayGui, "ExportJob");
            double p = (double)count / _jobs.Count;
            try {
                TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(info.FullName);
                File.Move(info.FullName, !String.IsNullOrEmpty(rename) ? System.IO.Path.Combine(dst.FullName, rename) : dst.FullName);
                _progressWindow.SetPercentDone((int)(p * 100));
                _progressWindow.SetDetails($"{count} of {total}");
                _copyCompleted = true;
            } catch (Exception ex) {
                string message = $"Error moving file.  Message = {ex.Message}.";
                log.CreateLogEntry(ex, "MoveFile", message, message);
                _copyCompleted = false;
                _error = true;
                _importSuccess = false;
            }
            return _copyCompleted;
        }

        /// <summary>
        /// Creates dst, copies the top-level files, then recurses into subfolders, stopping at the
        /// first subfolder that fails. CopyFiles' result is passed on only through _copyCompleted:
        /// when it is false, the next subfolder is still created, but its CopyFiles copies nothing
        /// and the loop stops.
        /// </summary>
        private static bool CopyDirectory (DirectoryInfo dir, DirectoryInfo dst) {
            ClassLogger log = new ClassLogger(LoggingLibrary.ReplayGui, "ExportJob");

            FileInfo[] files;
            try {
                if (!dst.Exists) {
                    DirectoryEx.CreateDirectory(dst.FullName);
                }
                files = dir.GetFiles("*.*");
            } catch (Exception ex) {
                string message = $"Error creating directory.  Message = {ex.Message}.";
                log.CreateLogEntry(ex, "CopyDirectory", message, message);
                _copyCompleted = false;
                _error = true;
                _importSuccess = false;
                return _copyCompleted;
            }
            CopyFiles(files, dst);

            // An exception here is not caught in this method. It ends the worker and reaches
            // RunWorkerCompleted as e.Error.
            DirectoryInfo[] subDirs = dir.GetDirectories();

            foreach (var p in subDirs) {
                string tempPath = System.IO.Path.Combine(dst.FullName, p.Name);
                DirectoryInfo temp = new DirectoryInfo(tempPath);
                _copyCompleted = CopyDirectory(p, temp);
                if (!_copyCompleted) {
                    break;
                }
            }
            return _copyCompleted;
        }
        
        /// <summary>
        /// Shared by folder copies, data log transfers and loose-file exports. Move, Restore and
        /// Recycle move each file, replacing any existing target. Other actions copy each file,
        /// optionally under a name built from _name, and skip files that already exist while
        /// merging. An exception logs the error, sets the failure flags and stops the loop.
        /// </summary>
        private static bool CopyFiles(IEnumerable<FileInfo> files, FileSystemInfo dst) {
            ClassLogger log = new ClassLogger(LoggingLibrary.ReplayGui, "ExportJob");
            foreach (var f in files) {
                // A failure from an earlier file or folder stops this loop before any further
                // copy.
                if (!_copyCompleted) {
                    break;
                }
                
                try {
                    FileInfo temp = new FileInfo(System.IO.Path.Combine(dst.FullName, f.Name));
                    // Creates the parent folder first, because the copy and move calls do not
                    // create it.
                    if (temp.DirectoryName != null && !Directory.Exists(temp.DirectoryName)) {
                        DirectoryEx.CreateDirectory(temp.DirectoryName);
                    }
                    if (_option == ActionType.Recycle || _option == ActionType.Restore || _option == ActionType.Move) {
                        _copyCompleted = FileEx.Move(f.FullName, temp.FullName, MoveFileOptions.MOVEFILE_REPLACE_EXISTING | MoveFileOptions.MOVEFILE_COPY_ALLOWED | MoveFileOptions.MOVEFILE_WRITE_THROUGH, FileCopyCallback);
                    } else {
                        if(!String.IsNullOrEmpty(_name)) {
                            // The new name comes from GetNextFileName, using a prefix that
                            // GetPrefixByType builds from the file and _name.
                            temp = new FileInfo(System.IO.Path.Combine(dst.FullName, TaldaVo.ConnectLink.Common.Utilities.GetNextFileName(dst.FullName, TaldaVo.ConnectLink.Common.Utilities.GetPrefixByType(f.Name, _name), f.Extension, false)));
                        }
                        // When merging, a file that already exists is skipped and the files after
                        // it are still copied.
                        if(File.Exists(temp.FullName) && _merging) { // Do not overwrite when merging
                            continue;
                        }
                        _copyCompleted = FileEx.Copy(f.FullName, temp.FullName, (CopyFileOptions.Restartable | CopyFileOptions.AllowDecryptedDestination), FileCopyCallback);
                    }
                } catch (Exception ex) {
                    string message = $"Error copying file.  Message = {ex.Message}.";
                    log.CreateLogEntry(ex, "CopyDirectory", message, message);
                    _copyCompleted = false;
                    _error = true;
                    _importSuccess = false;
                    break;
                }
                // The file under its source name at the destination is made writable, and its
                // length is added to _bytes when it exists.
                FileInfo dest = new FileInfo(System.IO.Path.Combine(dst.FullName, f.Name));
                TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(dest.FullName);

                if (dest.Exists) {
                    // Keeps the callback's progress cumulative: after a 600 MB file completes, the
                    // next file's percentages start from 600 MB.
                    _bytes += dest.Length;
                }
          }
            return _copyCompleted;
        }

        /// <summary>
        /// Uses RenameString as the folder name when media renaming is on, and otherwise the source
        /// name. If that folder already exists, GetCopyFolderName with an empty separator supplies
        /// another name, and only its last part is joined to dst.
        /// </summary>
        private static DirectoryInfo GetAppendedName (FileSystemInfo src, FileSystemInfo dst, Job j) {
            String name;
            if(!String.IsNullOrEmpty(j.RenameString) && j.RenameMedia) {
                name = j.RenameString;
            } else {
                name = src.Name;
            }
            DirectoryInfo dest = new DirectoryInfo(System.IO.Path.Combine(dst.FullName, name));
            if(!dest.Exists) {
                return dest;
            }
            var copyFolder = new DirectoryInfo(TaldaVo.ConnectLink.Common.Utilities.GetCopyFolderName(dest.FullName, String.Empty));
            dest = new DirectoryInfo(System.IO.Path.Combine(dst.FullName, copyFolder.Name));
            return dest;
        }

        #region Progress Window Data and Methods

        /// <summary>
        /// Runs on the worker thread. Delete uses RemoveJobs. File and ExportJobBookmarks copy
        /// _files straight into _dstDir. Every other action goes through WalkJobs.
        /// </summary>
        private static void backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
            if (_option == ActionType.Delete) {
                e.Result = RemoveJobs();
            } else if(_option == ActionType.File || _option == ActionType.ExportJobBookmarks) {
                e.Result = CopyFiles(_files, _dstDir);
            } else {
                e.Result = WalkJobs();
            }

            // A pending cancel or a false result marks the run as cancelled. So a failed delete or
            // file export reaches the completion handler as Cancelled.
            if (_backgroundWorker.CancellationPending || !(bool)e.Result) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Handles three outcomes. On an exception, both result flags are cleared. On a cancel or
        /// any logged error, a partial Import or Copy has only its last destination folder removed.
        /// On success, a move-like action removes every job's source folder. Closing the dialog
        /// last returns control to ShowProgressBar.
        /// </summary>
        private static void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                _copyCompleted = false;
                _importSuccess = false;
            } else if (e.Cancelled || _error) {
                _importSuccess = false;
                if (_option == ActionType.Import || _option == ActionType.Copy) {
                    TaldaVo.ConnectLink.Common.Utilities.RemoveJobDirectory(_currentDirectory.FullName);
                }
            } else if (_option == ActionType.Recycle || _option == ActionType.Restore || _option == ActionType.Move) {
                foreach (Job j in _jobs) {
                    TaldaVo.ConnectLink.Common.Utilities.RemoveJobDirectory(j.AbsoluteFolderPath);
                }
            } 
            _progressWindow.Close();
        }

        /// <summary>
        /// Called during each FileEx copy or move. Percent is (finished bytes plus this file's
        /// transferred bytes) divided by _totalSize: 600 MB done plus 150 MB of the current file
        /// out of 1000 MB gives 75.
        /// </summary>
        private static void FileCopyCallback(object sender, CopyFileEventArgs args) {
            double percentage = (_bytes + args.TotalBytesTransferred) / (double)_totalSize;
            long tBytes = _bytes + args.TotalBytesTransferred;

            // Returning Cancel stops the file operation in progress, which is how a cancel
            // interrupts a long copy.
            if (_backgroundWorker.CancellationPending) {
                args.CopyFileAction = CopyFileAction.Cancel;
                return;
            }
            if (_progressWindow != null) {
                _progressWindow.SetPercentDone((int)(percentage * 100));
                _progressWindow.SetDetails($"{TaldaVo.ConnectLink.Common.Utilities.BytesToString(tBytes)} of {TaldaVo.ConnectLink.Common.Utilities
								.BytesToString(_totalSize)}");
                // At 100 percent the caption switches to the saving text while the job records are
                // still being written.
                if(percentage * 100 >= 100 ) {
                    _progressWindow.SetText(LocaleSelector.GetValue("Saving_Job"));
                }
            }
        }

  

        private static void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            _progressWindow.SetPercentDone(e.ProgressPercentage);
        }

        /// <summary>
        /// Every click requests cancellation, but only CancelEventArgs sets _cancelled and changes
        /// the caption. The worker notices the request in FileCopyCallback and after its work in
        /// DoWork. The moves in MoveDirectory and MoveFile and the deletes in RemoveJobs do not
        /// check it.
        /// </summary>
        private static void mProgressWindow_CancelButtonClicked(object sender, EventArgs e) {
            if(e is CancelEventArgs) {
                _progressWindow.SetText(LocaleSelector.Instance.Strings["Cancelling"]);
                _cancelled = true;
            }
            _backgroundWorker.CancelAsync();
        }
        #endregion
    }
}
