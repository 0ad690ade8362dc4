/*
 * Burns a prepared DVD folder to a rewritable disc through the Windows IMAPI2 COM interfaces,
 * doing the work on a BackgroundWorker thread. Callers list usable drives with
 * GetDvdBurnerDeviceInfo, may point SetToolsFolder at mkisofs, and then call BurnDvd. BurnDvd
 * takes one of two paths: mkisofs builds a DVD-Video ISO in a temp file that is streamed to the
 * drive, or IMAPI2 builds an ISO9660/UDF image itself. Both paths take exclusive access to the
 * recorder and report write progress through discWriteData_Update into OnDvdBurnerProgress, and
 * the outcome arrives through OnDvdBurnerComplete. CancelBurn sets the worker's
 * CancellationPending flag, which is checked between steps and inside the write callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using IMAPI2.Interop;
using System.Reflection;

namespace TaldaVo.ConnectLink.Common.Video.DvdUtilities
{
    /// <summary>
    /// Each BurnDvd call replaces m_worker, so cancellation and the write-progress handler always
    /// act on the most recently started burn of this instance.
    /// </summary>
    public class DvdBurner
    {
#region fields

        /// <summary>
        /// Stays null until the first BurnDvd call, which is why CancelBurn tests it before use;
        /// discWriteData_Update also reads it to detect cancellation.
        /// </summary>
        private BackgroundWorker m_worker;
        /// <summary>
        /// Passed to AcquireExclusiveAccess and set as the format's ClientName, so the drive lock
        /// and the write are tagged with the same name.
        /// </summary>
        private const string m_clientName = "TaldaVoDVD";
        /// <summary>
        /// Shared by all instances and filled once by the constructor; discWriteData_Update reads
        /// it with the indexer, so every write action IMAPI2 reports must be a key in it.
        /// </summary>
        private static Dictionary<IMAPI_FORMAT2_DATA_WRITE_ACTION, DvdBurnerProgressEventAction> BurnProgressLookup;
        private ClassLogger m_logger = new ClassLogger(LoggingLibrary.Application, "DvdBurner");
        /// <summary>
        /// Handed to RunWorkerAsync as a boxed copy, so the worker keeps the recorder id, folder
        /// and mode chosen when BurnDvd ran, even if SetToolsFolder is called later.
        /// </summary>
        private struct DvdBurnerBurnData
        {
            public string RecorderId;
            public string DvdPath;
            public bool UseMkisofsTool;
        }
#endregion

#region events/delegates

        /// <summary>
        /// Public mirror of the IMAPI2 write actions; the mkisofs path also uses FormattingMedia
        /// for its single event before the ISO is built.
        /// </summary>
        public enum DvdBurnerProgressEventAction
        {
            ValidatingMedia,
            FormattingMedia,
            InitializingHardware,
            CalibratingPower,
            WritingData,
            FinalizingWrite,
            WriteComplete,
        }

        /// <summary>
        /// Times are whole seconds taken from IMAPI2 progress; the mkisofs path sends one event
        /// with every field zero before image creation starts.
        /// </summary>
        public struct DvdBurnerProgressEventArgs
        {
            public TimeSpan TotalTimeEstimate;
            public TimeSpan ElapsedTime;
            public TimeSpan RemainingTime;

            // The following are equivalent to BurnData
            public int StartLba;
            public int SectorCount;
            public int LastReadLba;
            public int LastWrittenLba;
            public int TotalSystemBuffer;
            public int UsedSystemBuffer;
            public int FreeSystemBuffer;
            public DvdBurnerProgressEventAction CurrentAction;
        }

        /// <summary>
        /// Handlers can run off the caller's thread: the mkisofs path raises this event directly
        /// from the worker thread.
        /// </summary>
        public delegate void DvdBurnerProgress(object sender, DvdBurnerProgressEventArgs args);
        public event DvdBurnerProgress OnDvdBurnerProgress;

        public enum DvdBurnerCompletionStatus
        {
            BurnError,
            BurnCancelled,
            BurnComplete
        }
        /// <summary>
        /// ErrorInfo is null on success; on failure it carries the exception the worker stored or
        /// the one BackgroundWorker caught.
        /// </summary>
        public struct DvdBurnerCompleteEventArgs
        {
            public Exception ErrorInfo;
            public DvdBurnerCompletionStatus Status;
        }

        public delegate void DvdBurnerComplete(object sender, DvdBurnerCompleteEventArgs args);
        /// <summary>
        /// Raised from RunWorkerCompleted, which BackgroundWorker posts to the synchronization
        /// context captured by RunWorkerAsync when one exists.
        /// </summary>
        public event DvdBurnerComplete OnDvdBurnerComplete;

#endregion

#region static utility funcs

        /// <summary>
        /// Used alone as the grfMode, so the stream is opened read-only (STGM_READ is zero) while
        /// other openers are denied write access.
        /// </summary>
        internal const uint STGM_SHARE_DENY_WRITE = 0x00000020;

        /// <summary>
        /// Wraps a file as a COM IStream for discData.Write. A non-zero HRESULT is only logged; the
        /// method throws only when no stream comes back, using that HRESULT as the COMException
        /// code. The caller owns the stream and releases it with Marshal.FinalReleaseComObject.
        /// </summary>
        public static void LoadCOMStream(string file, out IStream newStream)
        {
            uint result = DvdBurner.SHCreateStreamOnFile(file, STGM_SHARE_DENY_WRITE, out newStream);
            if (result != 0)
            {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Application, "DvdBurner");
                logger.CreateLogEntry(ErrorSeverity.Exception, "LoadCOMStream", "Error - Non-Zero result from SHCreateStreamOnFile", string.Format("Error loading COM Stream from {0} - Result {1}", file, (int)result));
            }
            if (newStream == null)
            {
                throw new COMException("DvdBurner.LoadCOMStream: Can't open " + file + " as IStream", (int)result);
            }
        }

        /// <summary>
        /// Returns the HRESULT as an unsigned value; LoadCOMStream treats zero as success.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint SHCreateStreamOnFile(string pszFile, uint grfMode, out IStream ppstm);

        /// <summary>
        /// Creating the disc master fails with a COMException if IMAPI2 is not registered;
        /// otherwise the result is IMAPI2's own support check. BurnDvd calls this before starting
        /// any work.
        /// </summary>
        static public bool SystemIsCompatible()
        {
            MsftDiscMaster2 discMaster = new MsftDiscMaster2Class();

            return discMaster.IsSupportedEnvironment;
        }

#endregion

        /// <summary>
        /// Fills the shared action table on first construction; later instances see it non-null and
        /// reuse it. All seven IMAPI2 write actions are mapped.
        /// </summary>
        public DvdBurner()
        {
            if (DvdBurner.BurnProgressLookup == null)
            {
                DvdBurner.BurnProgressLookup = new Dictionary<IMAPI_FORMAT2_DATA_WRITE_ACTION, DvdBurnerProgressEventAction>()
                {
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA,
                        DvdBurnerProgressEventAction.ValidatingMedia
                    },
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA,
                        DvdBurnerProgressEventAction.FormattingMedia
                    },
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA,
                        DvdBurnerProgressEventAction.WritingData
                    },
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE,
                        DvdBurnerProgressEventAction.InitializingHardware
                    },
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER,
                        DvdBurnerProgressEventAction.CalibratingPower
                    },
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED,
                        DvdBurnerProgressEventAction.WriteComplete
                    },
                    {
                        IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION,
                        DvdBurnerProgressEventAction.FinalizingWrite
                    },
                };
            }
        }

        /// <summary>
        /// DriveLetter stays null for any drive that failed the checks in GetDvdBurnerDeviceInfo,
        /// and such drives are left out of its result.
        /// </summary>
        public struct DvdBurnerDeviceInfo
        {
            public char? DriveLetter;
            public string RecorderId;
            public DvdBurnerDeviceStatus Status;
        }

        public enum DvdBurnerDeviceStatus
        {
            DvdBurnerNotPresent,
            DeviceNotReady,
            NoMedia,
            InvalidMedia,
            ReadOnlyMedia,
            ValidMedia,
            NonBlankMedia,
            MediaBusy,
        }

        /// <summary>
        /// Walks every recorder id IMAPI2 knows and builds one entry per drive that has a volume
        /// letter, supports the data format and lists a rewritable DVD media type. Status then
        /// comes from the current media state flags, or from the IMAPI2 error if a COM call fails.
        /// Any other exception, including an unsupported environment, is logged and ends the scan,
        /// and the entries gathered so far are still returned; the method itself does not throw.
        /// </summary>
        static public List<DvdBurnerDeviceInfo> GetDvdBurnerDeviceInfo()
        {
            List<DvdBurnerDeviceInfo> results = new List<DvdBurnerDeviceInfo>();

            try
            {
                MsftDiscMaster2 discMaster = new MsftDiscMaster2Class();

                if (!discMaster.IsSupportedEnvironment)
                {
                    throw new System.PlatformNotSupportedException("DvdBurner.GetDvdBurnerDeviceInfo():  Environment is not supported.  Check for installation of IMAPI2");
                }

                // Enumerating the disc master yields the unique id string of each recorder.
                foreach (string uniqueId in discMaster)
                {
                    // DriveLetter starts null and is set only once a matching media type is found,
                    // so an entry that never reaches that point is dropped at the end of the loop.
                    DvdBurnerDeviceInfo deviceInfo = new DvdBurnerDeviceInfo() { DriveLetter = new char?() };
                    deviceInfo.Status = DvdBurnerDeviceStatus.DvdBurnerNotPresent;    // Default to "not present"
                    char? driveLetter;

                    try
                    {
                        MsftDiscRecorder2 discRecorder = new MsftDiscRecorder2Class();
                        discRecorder.InitializeDiscRecorder(uniqueId);

                        driveLetter = new char?();
                        // When a drive has several volume paths, the last non-empty one wins; for
                        // example "E:\" gives 'E'.
                        foreach (string path in discRecorder.VolumePathNames)
                        {
                            if (path.Length > 0)
                            {
                                driveLetter = path.ToCharArray()[0];
                            }
                        }

                        MsftDiscFormat2Data discData = new MsftDiscFormat2DataClass();
                        if (driveLetter.HasValue && discData.IsRecorderSupported(discRecorder))
                        {
                            discData.Recorder = discRecorder;
                            // Only DVD+RW, dual-layer DVD+RW and DVD-RW count; a match gives the
                            // provisional status ValidMedia, which the media state checks below
                            // may change.
                            foreach (IMAPI_MEDIA_PHYSICAL_TYPE mediaType in discData.SupportedMediaTypes)
                            {
                                if (mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW ||
                                    mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER ||
                                    mediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW)
                                {
                                    deviceInfo.DriveLetter = driveLetter;
                                    deviceInfo.Status = DvdBurnerDeviceStatus.ValidMedia;
                                    deviceInfo.RecorderId = uniqueId;
                                }
                            }

                            // The checks below run in order and each later match overwrites the
                            // status, so later checks take precedence; for example, a state with
                            // both WRITE_PROTECTED and DAMAGED set ends as InvalidMedia.
                            if (deviceInfo.DriveLetter.HasValue)
                            {
                                IMAPI_FORMAT2_DATA_MEDIA_STATE state = discData.CurrentMediaStatus;

                                if ((state & IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_UNKNOWN) != 0)
                                {
                                    deviceInfo.Status =  DvdBurnerDeviceStatus.DvdBurnerNotPresent;
                                }
                                if ((state & (IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_FINALIZED | 
                                             IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_NON_EMPTY_SESSION)) != 0)
                                {
                                    deviceInfo.Status = DvdBurnerDeviceStatus.NoMedia;
                                }
                                if ((state & IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_WRITE_PROTECTED) != 0)
                                {
                                    deviceInfo.Status = DvdBurnerDeviceStatus.ReadOnlyMedia;
                                }
                                // Tests raw flag bits written as numbers instead of named members;
                                // a match gives NonBlankMedia unless a later check overrides it.
                                if (((int)state & (0x1 | 0x4 | 0x8 | 0x800)) != 0)
                                {
                                    deviceInfo.Status = DvdBurnerDeviceStatus.NonBlankMedia;
                                }
                                if ((state & (IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_DAMAGED |
                                    IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_UNSUPPORTED_MEDIA)) != 0)
                                {
                                    deviceInfo.Status = DvdBurnerDeviceStatus.InvalidMedia;
                                }
                                // Checked last, so any disc IMAPI2 reports as blank ends as
                                // ValidMedia whatever else was flagged.
                                if ((state & IMAPI_FORMAT2_DATA_MEDIA_STATE.IMAPI_FORMAT2_DATA_MEDIA_STATE_BLANK) != 0)
                                {
                                    deviceInfo.Status =  DvdBurnerDeviceStatus.ValidMedia;
                                }
                            }
                        }
                    }
                    catch (COMException cEx)
                    {
                        // Maps the COM error of this one drive to a status and logs it, and
                        // enumeration goes on with the next drive. The entry survives only if
                        // DriveLetter was already set; an error in InitializeDiscRecorder or in
                        // the support check leaves it null, and the drive is dropped whatever
                        // status is mapped here.
                        ClassLogger logger = new ClassLogger(LoggingLibrary.Application, "DvdBurner");
                        var iex = new IMAPIException(cEx);

                        switch (iex.ErrorType)
                        {
                            case IMAPIException.ErrorCode.MediaBusy:
                            case IMAPIException.ErrorCode.RecorderInUse:
                                deviceInfo.Status =  DvdBurnerDeviceStatus.MediaBusy;
                                break;

                            case IMAPIException.ErrorCode.MediaIsIncompatible:
                            case IMAPIException.ErrorCode.MediaUpsideDown:
                                deviceInfo.Status = DvdBurnerDeviceStatus.InvalidMedia;
                                break;

                            case IMAPIException.ErrorCode.NoMediaInDevice:
                                deviceInfo.Status = DvdBurnerDeviceStatus.NoMedia;
                                break;

                            case IMAPIException.ErrorCode.MediaWriteProtected:
                            case IMAPIException.ErrorCode.MediaNotEnoughSpace:
                            case IMAPIException.ErrorCode.MediaNotBlank:
                                deviceInfo.Status = DvdBurnerDeviceStatus.NonBlankMedia;
                                break;

                            // A cancelled request is not taken as a drive fault, so the drive
                            // keeps the ValidMedia status.
                            case IMAPIException.ErrorCode.RequestCancelled:
                                deviceInfo.Status = DvdBurnerDeviceStatus.ValidMedia;
                                break;

                            case IMAPIException.ErrorCode.RecorderNotSupported:
                                deviceInfo.Status = DvdBurnerDeviceStatus.DvdBurnerNotPresent;
                                break;

                            default:
                                deviceInfo.Status = DvdBurnerDeviceStatus.DvdBurnerNotPresent;
                                break;
                        }

                        string msgText = string.Format("Drive caused IMAPI2 exception (handled in code)-- " +
                                                       "RecorderId={0} DriveLetter={1} Status={2}{7}ErrCode={3}{8}" +
                                                       "Problem={4} Solution={5}{8}" +
                                                       "HRESULT={6} (0x{7:X8})",
                                deviceInfo.RecorderId,
                                (!deviceInfo.DriveLetter.HasValue) ? "null" : deviceInfo.DriveLetter.ToString(),
                                deviceInfo.Status,
                                iex.ErrorType.ToString(true), 
                                iex.ErrorProblemType.ToString(true), 
                                iex.ErrorSolutionType.ToString(true), 
                                iex.IMAPIReturnCode, 
                                iex.HRESULT, 
                                Environment.NewLine);
                        // Logged at Error severity, with a message for the user and one for the
                        // developer.
                        logger.CreateLogEntry(
                            developerMessage: msgText,
                            userMessage: "A DVD burner drive is reporting errors.",
                            severity: ErrorSeverity.Error,
                            methodName: MethodInfo.GetCurrentMethod().Name);
                    }

                    // Hide DvdBurnerNotPresent status results, don't return them.
                    if (deviceInfo.DriveLetter.HasValue)
                    {
                        results.Add(deviceInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by the PlatformNotSupportedException above as well, so an unsupported
                // system yields an empty list and a log entry.
                ClassLogger logger = new ClassLogger(LoggingLibrary.Application, "DvdBurner");
                logger.CreateLogEntry(ErrorSeverity.Error, MethodInfo.GetCurrentMethod().Name, "An exception occurred getting Dvd burners.  " + ex, "DVD burner discovery failed");
            }

            return results;
        }

        /// <summary>
        /// Only requests cancellation: the running burn notices the flag at its next check or at
        /// the next write progress callback. The call is always logged and does nothing if no burn
        /// has been started.
        /// </summary>
        public void CancelBurn()
        {
            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "DVD Burn cancelled","Video Processing Error");
            if (m_worker != null)
            {
                m_worker.CancelAsync();
            }
        }

        /// <summary>
        /// Full path of mkisofs; a non-empty value makes BurnDvd choose the mkisofs path.
        /// </summary>
        private string m_MkisofsToolPath ;
        private const string MkIsoFsTool = "mkisofs.exe";

        /// <summary>
        /// Accepts either a folder or a path that already contains "mkisofs.exe" (ordinal,
        /// case-sensitive match). For example "C:\Tools" becomes "C:\Tools\mkisofs.exe", and
        /// "C:\Tools\mkisofs.exe" is kept as given. If the file is missing it throws and the
        /// earlier setting is left unchanged.
        /// </summary>
        public void SetToolsFolder(string toolPath)
        {
            var fullToolName = toolPath.IndexOf(MkIsoFsTool, StringComparison.Ordinal) >= 0 ? toolPath : Path.Combine(toolPath, MkIsoFsTool);
            if (!File.Exists(fullToolName))
            {
                throw new System.IO.FileNotFoundException("DvdBurner.SetToolsFolder - Required file mkisofs.exe not found in folder " + toolPath);
            }

            m_MkisofsToolPath = fullToolName;
        }


        /// <summary>
        /// Returns at once; the burn runs on a new worker and ends with OnDvdBurnerComplete. A
        /// builder that is Uninitialized, Cancelled or Building makes it return silently with no
        /// completion event, and Error throws; any other status starts the burn. It throws
        /// NotSupportedException first if IMAPI2 reports an unsupported environment.
        /// </summary>
        public void BurnDvd(DvdBurnerDeviceInfo device, DvdBuilder builder)
        {
            if (!SystemIsCompatible())
            {
                throw new NotSupportedException("DvdBurner.BurnDvd - System not supported.  Either there is no burner or IMAPI2 is not present.");
            }

            switch (builder.Status)
            {
                case DvdBuilderStatus.Uninitialized:
                case DvdBuilderStatus.Cancelled:
                case DvdBuilderStatus.Building:
                    return;

                case DvdBuilderStatus.Error:
                    throw new InvalidOperationException("DvdBurner.BurnDvd - Error building DVD");

                default:
                    // A new worker per call; the previous one is no longer reachable through
                    // m_worker, so CancelBurn can only reach the newest burn.
                    m_worker = new BackgroundWorker();
                    m_worker.WorkerSupportsCancellation = true;
                    m_worker.DoWork += new DoWorkEventHandler(backgroundBurnWorker_DoWork);
                    m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);

                    DvdBurnerBurnData burnData = new DvdBurnerBurnData() 
                    {
                        RecorderId = device.RecorderId, 
                        DvdPath = builder.DvdImageFolder,
                        UseMkisofsTool = !string.IsNullOrEmpty(m_MkisofsToolPath)
                    };

                    m_worker.RunWorkerAsync(burnData);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no one is subscribed. Status precedence is cancellation, then error,
        /// then success, so a failed burn still reports BurnCancelled if cancellation was
        /// requested.
        /// </summary>
        void backgroundBurnWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (OnDvdBurnerComplete != null)
            {
                var burnArgs =  new DvdBurnerCompleteEventArgs();
                // Cancelled is tested first because reading Result on a cancelled run throws
                // InvalidOperationException. The worker's catch stores its exception in Result, so
                // that value is preferred, and e.Error covers anything that escaped DoWork.
                if (!e.Cancelled && e.Result is Exception)
                {
                    burnArgs.ErrorInfo = e.Result as Exception;
                }
                else
                {
                    burnArgs.ErrorInfo = e.Error;
                }

                var worker = (BackgroundWorker)sender;
                // CancellationPending is also checked because a cancel request made after the task
                // returned still counts as cancelled.
                if (e.Cancelled || worker.CancellationPending)
                {
                    burnArgs.Status =  DvdBurnerCompletionStatus.BurnCancelled;
                }
                else if (burnArgs.ErrorInfo != null)
                {
                    burnArgs.Status =  DvdBurnerCompletionStatus.BurnError;
                }
                else
                {
                    burnArgs.Status =  DvdBurnerCompletionStatus.BurnComplete;
                }

                if (burnArgs.ErrorInfo != null )
                {
                    m_logger.CreateLogEntry(burnArgs.ErrorInfo, MethodInfo.GetCurrentMethod().Name, "An exception occurred burning media.", "An exception occurred burning media.");
                }

                OnDvdBurnerComplete(this, burnArgs);
            }
        }

        /// <summary>
        /// Both are -1: the value CreateDvdVideoIso returns on cancel is passed up unchanged and
        /// compared with BURNTASK_CANCELLED in the worker, so the two must stay equal.
        /// </summary>
        private const int ISOCREATION_CANCELLED = -1;
        private const int BURNTASK_CANCELLED = -1;
        /// <summary>
        /// Runs mkisofs with no window, with its own folder as the working directory, and waits for
        /// it to exit. Returns its exit code, or ISOCREATION_CANCELLED if the worker asks to cancel
        /// meanwhile; a non-zero exit code is logged.
        /// </summary>
        private int CreateDvdVideoIso(BackgroundWorker thisWorker, string folderPath, string outputIsoPath)
        {
            var p = new Process();

            var mkIsoFolder = Path.GetDirectoryName(m_MkisofsToolPath);
            if (!string.IsNullOrEmpty(mkIsoFolder))
            {
                p.StartInfo.WorkingDirectory = mkIsoFolder;
            }

            p.StartInfo.FileName = m_MkisofsToolPath;
            p.StartInfo.CreateNoWindow = true;
            // Builds a DVD-Video layout with volume label GALBERIX. Both paths are quoted so that
            // folders containing spaces still work.
            p.StartInfo.Arguments = string.Format("-dvd-video -V GALBERIX -o \"{0}\" \"{1}\"/", outputIsoPath, folderPath);
            p.StartInfo.RedirectStandardError = false;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.UseShellExecute = false;

            p.Start();

            // Polls every 500 ms, so a cancel request is seen within about half a second while the
            // ISO is being built.
            while (!p.HasExited)
            {
                p.WaitForExit(500);     // milliseconds
                if (thisWorker != null && thisWorker.CancellationPending)
                {
                    // Waits after Kill so the process has released the partial ISO before the
                    // caller deletes it in its finally block.
                    p.Kill();
                    p.WaitForExit();
                    return ISOCREATION_CANCELLED;
                }
            }

            if (p.ExitCode != 0)
            {
                string msg = string.Format("{1} failed with return code {0}. CmdLine={2} StdOut={3} StdErr={4}",
                    p.ExitCode,
                    m_MkisofsToolPath ,
                    p.StartInfo.Arguments ,
                    p.StandardOutput.ReadToEnd(),
                    p.StandardOutput.ReadToEnd()
                    );
                m_logger.CreateLogEntry(ErrorSeverity.Exception, MethodInfo.GetCurrentMethod().Name, msg, "DVD Disk Creation Failed");
            }

            return p.ExitCode;
        }
       
        /// <summary>
        /// Runs the chosen burn task on the worker thread. A BURNTASK_CANCELLED result becomes
        /// e.Cancel. Exceptions are logged and stored in e.Result instead of being rethrown, which
        /// is why RunWorkerCompleted looks at Result before Error.
        /// </summary>
        private void backgroundBurnWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var burnData = (DvdBurnerBurnData)e.Argument;

            try
            {
                var thisWorker = (BackgroundWorker)sender;

                int taskResult = burnData.UseMkisofsTool ? 
                    DoBurnTask_MkisofsIso(thisWorker, burnData) : 
                    DoBurnTask_ImapiIso(thisWorker, burnData);

                if (taskResult == BURNTASK_CANCELLED)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {

                string msg = string.Format("Exception caught in DvdBurner worker thread.  DvdPath={0} RecId={1} UseMkisoFs={2}", 
                    burnData.DvdPath, 
                    burnData.RecorderId,
                    burnData.UseMkisofsTool );
                m_logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name, msg, "DVD Disk Creation Failed");
                e.Result = ex;
            }
        }

        /// <summary>
        /// Builds a DVD-Video ISO with mkisofs in a temp file, opens it as a stream and writes it
        /// with IMAPI2, then ejects the disc. The finally block deletes the ISO on every exit,
        /// including cancellation and exceptions.
        /// </summary>
        private int DoBurnTask_MkisofsIso(BackgroundWorker thisWorker, DvdBurnerBurnData burnData)
        {
            // GetTempFileName creates an empty file only to obtain a unique name; it is deleted,
            // given an .iso extension and moved into the app temp folder, so "tmp1A2B.tmp" becomes
            // "tmp1A2B.iso" there.
            var tempPath = Path.GetTempFileName();
            File.Delete(tempPath);
            tempPath = Path.ChangeExtension(tempPath, ".iso");

            var tmpPathName = Path.GetFileName(tempPath);
            if (!String.IsNullOrEmpty(tmpPathName))
            {
                tempPath = Path.Combine(Utilities.GetAppTempDirectoryPath(), tmpPathName);
            }

            try
            {

            // mkisofs gives no progress, so one FormattingMedia event with zero values is raised
            // before it starts.
            if (OnDvdBurnerProgress != null)
            {
                var args = new DvdBurnerProgressEventArgs()
                {
                    ElapsedTime = new TimeSpan(0, 0, 0, 0),
                    RemainingTime = new TimeSpan(0, 0, 0, 0),
                    TotalTimeEstimate = new TimeSpan(0, 0, 0, 0),
                    LastReadLba = 0,
                    LastWrittenLba = 0,
                    SectorCount = 0,
                    StartLba = 0,
                    TotalSystemBuffer = 0,
                    UsedSystemBuffer = 0,
                    FreeSystemBuffer = 0,
                    CurrentAction = DvdBurnerProgressEventAction.FormattingMedia,
                };
                OnDvdBurnerProgress(this, args);
            }

            // Create DVD-Video format ISO stream (vs straight data ISO)
            int returnCode = CreateDvdVideoIso(thisWorker, burnData.DvdPath, tempPath);
            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name,
                string.Format("CreateDvdVideoIso returned {0}.", returnCode),
                "Processing Video");
            // A cancelled ISO build returns -1 here, which the worker turns into a cancelled
            // result.
            if (returnCode != 0) 
                return returnCode;

            IStream inputStream;
            // Opened only after mkisofs has exited, so the stream covers the finished image; each
            // exit path below releases it.
            LoadCOMStream(tempPath, out inputStream);

            // Initialize COM interfaces
            MsftDiscRecorder2 discRecorder = new MsftDiscRecorder2Class();
            discRecorder.InitializeDiscRecorder(burnData.RecorderId);
            discRecorder.AcquireExclusiveAccess(true, m_clientName);

            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Disc recorder initialized.", "Disc recorder initialized.");

            //-------------------------------------
            // Determine whether recorder supports writing mounted ISO image
            MsftDiscFormat2Data discData = new MsftDiscFormat2DataClass();
            if (!discData.IsRecorderSupported(discRecorder))
            {
                Marshal.FinalReleaseComObject(inputStream);
                return returnCode;
            }
            
            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Disc recorder supported.", "Disc recorder supported.");
 
            //-------------------------------------
            // Determine whether cancel requested.
            if (thisWorker.CancellationPending)
            {
                discRecorder.ReleaseExclusiveAccess();
                Marshal.FinalReleaseComObject(inputStream);
                return BURNTASK_CANCELLED;
            }

            // Configure disc burner settings
            discData.Recorder = discRecorder;
            discData.ClientName = m_clientName;
            // Closes the media after writing, so no later session can be appended to the disc.
            discData.ForceMediaToBeClosed = true;
            // Since we are creating DVD-Video content, keep consumer DVD compatibility mode on
            discData.DisableConsumerDvdCompatibilityMode = false;

            // Attached just before Write because this callback reports progress and applies
            // cancellation; it is detached on both the error path and the normal path.
            discData.Update += new DiscFormat2Data_EventHandler(discWriteData_Update);

            // Write ISO to DVD burner
            try
            {
                m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Writing ISO stream to DVD.",  "Writing data to DVD.");
                discData.Write(inputStream);
            }
            catch (COMException ex)
            {
                // Any other COM error is wrapped, logged and rethrown after cleanup, and the
                // worker stores it as the burn's error.
                if (ex.ErrorCode != -1062600702 /*Cancel request*/)
                {
                    var iex = new IMAPIException(ex);
                    string msgText = string.Format("Drive caused IMAPI2 exception (handled in code)-- " +
                                                   "ErrCode={0}{5}" +
                                                   "Problem={1} Solution={2}{5}" +
                                                   "HRESULT={3} (0x{4:X5})",
                        iex.ErrorType.ToString(true),
                        iex.ErrorProblemType.ToString(true),
                        iex.ErrorSolutionType.ToString(true),
                        iex.IMAPIReturnCode,
                        iex.HRESULT,
                        Environment.NewLine);

                    m_logger.CreateLogEntry(
                            developerMessage: msgText,
                            userMessage: "A DVD burner drive is reporting errors during write.",
                            severity: ErrorSeverity.Error,
                            methodName: MethodInfo.GetCurrentMethod().Name);

                    discData.Update -= new DiscFormat2Data_EventHandler(discWriteData_Update);
                    discRecorder.ReleaseExclusiveAccess();
                    Marshal.FinalReleaseComObject(inputStream);
                    throw iex;
                }
                // Swallow the write cancelled exception and fall through.
            }

            discData.Update -= new DiscFormat2Data_EventHandler(discWriteData_Update);

            discRecorder.ReleaseExclusiveAccess();
            Marshal.FinalReleaseComObject(inputStream);

            // A cancel during Write ends in the swallowed COM error above; checking again here
            // reports it as a cancellation and skips the eject.
            if (thisWorker.CancellationPending) return BURNTASK_CANCELLED;            

            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Burn complete.  Ejecting media.", "Burn complete.  Ejecting media.");

            // Eject the disc
            try
            {
                // Ejects only after a write that was not cancelled.
                discData.Recorder.EjectMedia();
            }
            catch (System.Exception ex)
            {
                // drive might not support auto-eject so just swallow any exceptions.

            }

            return returnCode;
            }
            finally
            {
                DeleteTempIso(tempPath);
            }
        }

        /// <summary>
        /// Ignores I/O and access errors so that cleanup in a finally block cannot hide the burn's
        /// own result or exception; File.Delete does not throw for a file that was never created.
        /// </summary>
        private void DeleteTempIso(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Builds the image in IMAPI2 from the DVD folder instead of a temp file, then writes and
        /// ejects like the mkisofs path. Cancellation is checked after each long step (import,
        /// adding the tree, creating the image) and before the write, and exclusive access is
        /// released before each cancelled return.
        /// </summary>
        private int DoBurnTask_ImapiIso(BackgroundWorker thisWorker, DvdBurnerBurnData burnData)
        {
            // Initialize COM interfaces
            MsftDiscRecorder2 discRecorder = new MsftDiscRecorder2Class();
            discRecorder.InitializeDiscRecorder(burnData.RecorderId);
            discRecorder.AcquireExclusiveAccess(true, m_clientName);

            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Disc recorder initialized.", "Disc recorder initialized.");

            //-------------------------------------
            // Determine whether recorder supports writing mounted ISO image
            MsftDiscFormat2Data discData = new MsftDiscFormat2DataClass();
            if (!discData.IsRecorderSupported(discRecorder)) return 0;

            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Disc recorder supported.", "Disc recorder supported.");
            
            //-------------------------------------
            // Determine whether cancel requested.
            if (thisWorker.CancellationPending)
            {
                discRecorder.ReleaseExclusiveAccess();
                return BURNTASK_CANCELLED;
            }

            // Configure disc burner settings
            discData.Recorder = discRecorder;
            discData.ClientName = m_clientName;
            discData.ForceMediaToBeClosed = true;
            // Since we are creating DVD-Video content, keep consumer DVD compatibility mode on
            discData.DisableConsumerDvdCompatibilityMode = false;

            // Configure the File System Image
            MsftFileSystemImage fsImage = new MsftFileSystemImageClass();
            m_logger.CreateLogEntry(ErrorSeverity.Debug, MethodInfo.GetCurrentMethod().Name, 
                "Current Phys media type=" + discData.CurrentPhysicalMediaType , "");

            // Starts from IMAPI2's defaults for the media in the drive, then restricts the image
            // to ISO9660 interchange level 1 with a restricted character set and strict
            // compliance, alongside UDF.
            fsImage.ChooseImageDefaultsForMediaType(discData.CurrentPhysicalMediaType);
            fsImage.UseRestrictedCharacterSet = true;
            fsImage.ISO9660InterchangeLevel = 1;
            fsImage.StrictFileSystemCompliance = true;
            fsImage.FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemUDF;
            fsImage.VolumeName = "GALBERIX";

            // Update event handler
            fsImage.Update += new DFileSystemImage_EventHandler(fileSystemImage_Update);

            // On a disc that already holds data, the existing file system is imported so the new
            // tree is merged with it; MultisessionInterfaces must be set before ImportFileSystem.
            if (!discData.MediaHeuristicallyBlank)
            {
                m_logger.CreateLogEntry(ErrorSeverity.Debug, MethodInfo.GetCurrentMethod().Name, "Current Media is not blank.  Importing file system", "");
                fsImage.MultisessionInterfaces = discData.MultisessionInterfaces;
                fsImage.ImportFileSystem();
            }

            //-------------------------------------
            // Determine whether cancel requested.
            if (thisWorker.CancellationPending)
            {
                fsImage.Update -= new DFileSystemImage_EventHandler(fileSystemImage_Update);
                discRecorder.ReleaseExclusiveAccess();
                return BURNTASK_CANCELLED;
            }

            // Add folderPath to the DVD image
            string folderPathToAdd = burnData.DvdPath;
            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, 
                string.Format("Adding folder tree {0}.",folderPathToAdd), 
                "Building file structure for DVD.");
            // false leaves out the base folder itself, so the folder's contents sit at the root of
            // the image.
            fsImage.Root.AddTree(folderPathToAdd, false);

            //-------------------------------------
            // Determine whether cancel requested.
            if (thisWorker.CancellationPending)
            {
                fsImage.Update -= new DFileSystemImage_EventHandler(fileSystemImage_Update);
                discRecorder.ReleaseExclusiveAccess();
                return BURNTASK_CANCELLED;
            }

            // Create the result image
            var result = fsImage.CreateResultImage();
            // The file system image raises no more updates after the result image is created, so
            // its handler is detached here.
            fsImage.Update -= new DFileSystemImage_EventHandler(fileSystemImage_Update);

            //-------------------------------------
            // Determine whether cancel requested.
            if (thisWorker.CancellationPending)
            {
                discRecorder.ReleaseExclusiveAccess();
                return BURNTASK_CANCELLED;
            }

            IStream inputStream = result.ImageStream;

            discData.Update += new DiscFormat2Data_EventHandler(discWriteData_Update);

            // Write ISO to DVD burner
            try
            {
                m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Writing ISO stream to DVD.",  "Writing data to DVD.");
                discData.Write(inputStream);
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode != -1062600702 /*Cancel request*/)
                {
                    var iex = new IMAPIException(ex);
                    string msgText = string.Format("Drive caused IMAPI2 exception (handled in code)-- " +
                                                   "ErrCode={0}{5}" +
                                                   "Problem={1} Solution={2}{5}" +
                                                   "HRESULT={3} (0x{4:X5})",
                        iex.ErrorType.ToString(true),
                        iex.ErrorProblemType.ToString(true),
                        iex.ErrorSolutionType.ToString(true),
                        iex.IMAPIReturnCode,
                        iex.HRESULT,
                        Environment.NewLine);

                    m_logger.CreateLogEntry(
                            developerMessage: msgText,
                            userMessage: "A DVD burner drive is reporting errors during write.",
                            severity: ErrorSeverity.Error,
                            methodName: MethodInfo.GetCurrentMethod().Name);
                    discData.Update -= new DiscFormat2Data_EventHandler(discWriteData_Update);
                    discRecorder.ReleaseExclusiveAccess();
                    throw iex;
                }
                // Swallow the write cancelled exception and fall through.
            }

            discData.Update -= new DiscFormat2Data_EventHandler(discWriteData_Update);

            discRecorder.ReleaseExclusiveAccess();

            if (thisWorker.CancellationPending) return BURNTASK_CANCELLED;            

            m_logger.CreateLogEntry(ErrorSeverity.Info, MethodInfo.GetCurrentMethod().Name, "Burn complete.  Ejecting media.", "Burn complete.  Ejecting media.");

            // Eject the disc
            try
            {
                discData.Recorder.EjectMedia();
            }
            catch (System.Exception ex)
            {
                // drive might not support auto-eject so just swallow any exceptions.

            }

            // Zero tells the worker that the burn finished without being cancelled.
            return 0;
        }

        /// <summary>
        /// Only writes a trace line; image building in the IMAPI2 path raises no
        /// OnDvdBurnerProgress events.
        /// </summary>
        private void fileSystemImage_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.BStr)] string currentFile, [In] int copiedSectors, [In] int totalSectors)
        {
            System.Diagnostics.Trace.TraceInformation("FSI_UPDATE FIRED - currentFile is {0}, sector {1}, total sectors {2}", currentFile, copiedSectors, totalSectors);
        }

        /// <summary>
        /// Called by IMAPI2 during Write. A pending cancel calls CancelWrite, which makes Write end
        /// in the COM error that the burn tasks swallow; progress is still forwarded for this call.
        /// Seconds become TimeSpans, so a RemainingTime of 125 gives 00:02:05, and the write action
        /// is mapped through BurnProgressLookup.
        /// </summary>
        private void discWriteData_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress)
        {
            IDiscFormat2Data discFormatData;

            if (m_worker.CancellationPending)
            {
                discFormatData = (IDiscFormat2Data)sender;
                discFormatData.CancelWrite();
            }

            // IDiscFormat2DataEventArgs extends IDispatch
            IDiscFormat2DataEventArgs eventArgs = (IDiscFormat2DataEventArgs)progress;

            System.Diagnostics.Trace.TraceInformation("discWriteData_UPDATE FIRED - remaining time is {0}", eventArgs.RemainingTime);

            if (OnDvdBurnerProgress != null)
            {
                var args =  new DvdBurnerProgressEventArgs()
                {
                    ElapsedTime = new TimeSpan(0, 0, 0, eventArgs.ElapsedTime),
                    RemainingTime = new TimeSpan(0, 0, 0, eventArgs.RemainingTime),
                    TotalTimeEstimate = new TimeSpan(0, 0, 0, eventArgs.TotalTime),

                    LastReadLba = eventArgs.LastReadLba,
                    LastWrittenLba = eventArgs.LastWrittenLba,
                    SectorCount = eventArgs.SectorCount,
                    StartLba = eventArgs.StartLba,
                    TotalSystemBuffer = eventArgs.TotalSystemBuffer,
                    UsedSystemBuffer = eventArgs.UsedSystemBuffer,
                    FreeSystemBuffer = eventArgs.FreeSystemBuffer,
                    CurrentAction = BurnProgressLookup[eventArgs.CurrentAction],
                };

                OnDvdBurnerProgress(this, args);
            }
        }
    }
}
