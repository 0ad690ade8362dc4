/*
 * Runs an external ffmpeg executable as a child process to probe media files, transcode, clip, mix
 * audio with video, extract audio, grab still frames and build videos from still images, and uses
 * GDI+ to draw text over an image. Each public operation builds an ffmpeg argument string, resets
 * the shared progress fields and passes the string to one of two runners. ExecuteFfmpeg streams
 * each output line through ParseOutput for progress and honours cancellation. ExecuteFfmpegNoAsync
 * collects the output after the process exits and can time out. Probe methods run ffmpeg with only
 * an input and scrape the text captured in m_outputStream, so each run overwrites what the
 * previous one captured. Async variants wrap the same synchronous methods in a BackgroundWorker
 * kept in m_worker; the tool path and lookup tables are static and shared by every instance, while
 * each instance owns a temp subdirectory that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Video
{
    /// <summary>
    /// Wrapper around the command line utility, FFMPEG.
    /// Retrieves media file information, transcodes to/from various
    /// file formats, creates thumbnail images from video files,
    /// and more.  
    /// Works with wide variety of audio, video, and container formats.
    /// </summary>
    [ComVisible(false)]
    public class Transcoder : IDisposable
    {
        /// <summary>
        /// percentDone is the integer computed in ParseOutput from ffmpeg's "time=" lines, or the
        /// value 100 sent once after the process exits when progress measurement was requested for
        /// that run.
        /// </summary>
        [ComVisible(false)]
        public delegate void TranscoderProgressEvent(Object sender, int percentDone);
        /// <summary>
        /// In the code here this delegate only carries the "Command Line Started" and "Command Line
        /// Completed" messages built by the two runners; the individual ffmpeg output lines are
        /// kept in m_outputStream and are not forwarded through it.
        /// </summary>
        [ComVisible(false)]
        public delegate void TranscoderOutputEvent(Object sender, string outputLine);
        /// <summary>
        /// Raised by m_worker_RunWorkerCompleted for the plain Async methods, and directly from the
        /// worker thread at the end of backgroundWorkerWait_DoWork for the Wait variants.
        /// </summary>
        [ComVisible(false)]
        public delegate void TranscodeCompleteEvent(object sender, Transcoder.TranscodeResult result);

        #region Static Lookup Tables etc.

        /// <summary>
        /// Maps the codec word ffmpeg prints after "Video: " or "Audio: " on a stream line to a
        /// FormatType. It is static, built by the first constructor to run, and read through
        /// BestMatchFormatTypeLookup, which falls back to substring matching when no exact key
        /// exists.
        /// </summary>
        private static Dictionary<string, FormatType> FormatTypeLookup;
        /// <summary>
        /// Maps the container name scraped from ffmpeg's "Input" line to a MediaFileType.
        /// GetMediaInfo looks keys up exactly and case-sensitively, and any name missing from this
        /// table becomes MediaFileType.Unknown.
        /// </summary>
        private static Dictionary<string, MediaFileType> MediaTypeLookup;
        /// <summary>
        /// Static, so a path set through ToolPath or through the two-argument constructor replaces
        /// the executable used by every later process start on every instance.
        /// </summary>
        private static string m_ffmpegPath = "";
        /// <summary>
        /// Read only by the parameterless constructor, which refuses to run while this is null or
        /// empty.
        /// </summary>
        private static string ms_baseTempDir = "";

        #endregion

        #region Private Fields
        /// <summary>
        /// Non-null only while an asynchronous operation runs. ExecuteFfmpeg polls its
        /// CancellationPending flag to kill ffmpeg, so cancellation works only for runs started
        /// through this worker. Each Async call replaces it with a new worker.
        /// </summary>
        private BackgroundWorker m_worker = null;
        private ClassLogger m_logger = new ClassLogger(LoggingLibrary.Tests, "Transcoder");
        /// <summary>
        /// A GUID-named subdirectory owned by this instance. It is the working directory of every
        /// ffmpeg process, so relative paths in arguments, such as the image sequence pattern in
        /// CreateVideoFromImage, resolve inside it.
        /// </summary>
        private string m_tempDir = "";
        /// <summary>
        /// Set before any cleanup in Dispose, so a second call, including the one from the
        /// finalizer, does nothing.
        /// </summary>
        private bool m_IsDisposed = false;

        /// <summary>
        /// Result returned by asynchronous method.  Valid after OnTranscodeAsyncComplete event.
        /// </summary>
        private TranscodeResult m_lastAsyncResult = new TranscodeResult() { Error = null, OutputFile = string.Empty, ReturnCode = 0 };

        /// <summary>
        /// Replaced with a new builder at the start of every run, so it only ever holds the text of
        /// the most recent ffmpeg process. ExecuteFfmpeg appends to it line by line from the output
        /// callbacks; ExecuteFfmpegNoAsync fills it only after the process has exited.
        /// </summary>
        private StringBuilder m_outputStream = new StringBuilder(500); //Good enough

        /// <summary>
        /// Set only by ClipVideo. When ClipLength is above zero, ParseOutput measures progress
        /// against the clip window instead of the whole input duration.
        /// </summary>
        private TimeSpan m_xcoderProgress_ClipStart = new TimeSpan(0);
        private TimeSpan m_xcoderProgress_ClipLength = new TimeSpan(0);
        /// <summary>
        /// Zero means ParseOutput is still looking for the "Duration: " line; once it is non-zero
        /// ParseOutput switches to reading "time=" lines. CreateVideoFromImage presets it, so that
        /// run skips the duration search.
        /// </summary>
        private TimeSpan m_xcoderProgress_InputDuration = new TimeSpan(0);
        /// <summary>
        /// Last ffmpeg "time=" position parsed by ParseOutput; it is the numerator of the
        /// percentage.
        /// </summary>
        private TimeSpan m_xcoderOutputProgress = new TimeSpan(0);
        /// <summary>
        /// Gates only the final 100% progress event raised after the process exits; ParseOutput
        /// reports intermediate progress whether or not this is set.
        /// </summary>
        private bool m_xcoderMeasureProgress = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates a new transcoder that uses a tool found at the specified location, and stores temp files in the designated location.
        /// </summary>
        public Transcoder()
        {
            // The parameterless constructor depends on the static TempDirectoryBase and ToolPath
            // having been set first; the ArgumentNullException names the backing fields. ToolPath
            // was already resolved by its setter, so only the temp directory and the tables are
            // set up here.
            if (string.IsNullOrEmpty(TempDirectoryBase))
            {
                throw new ArgumentNullException("ms_baseTempDir");
            }
            if (string.IsNullOrEmpty(ToolPath))
            {
                throw new ArgumentNullException("m_ffmpegPath");
            }
            
            VerifyDirectory(TempDirectoryBase);
            InitializeLookupTables();
        }

        /// <summary>
        /// Instantiates a new transcoder that uses a tool found at the specified location, and stores temp files in the designated location.
        /// </summary>
        /// <param name="ffmpegExePath">Tool Path</param>
        /// <param name="tempFolder">Temporary Folder</param>
        public Transcoder(string ffmpegExePath, string tempFolder)
        {
            // The temp subdirectory is created before the tool path is checked. A null or empty
            // tempFolder falls back to the system temp path, and ffmpegExePath replaces the static
            // tool path for all instances.
            VerifyDirectory(tempFolder);
            VerifyToolPath(ffmpegExePath);
            InitializeLookupTables();
        }

        /// <summary>
        /// Basic destructor.  Used to cleanup temp directories.
        /// </summary>
        ~Transcoder()
        {
            // Runs on the finalizer thread and only removes the temp subdirectory; the flag in
            // Dispose keeps it from repeating work after an explicit Dispose.
            Dispose();
        }

        /// <summary>
        /// Basic dispose method.  Cleans up all temp directories etc...
        /// </summary>
        public void Dispose()
        {
            // The flag is set before deleting, so even a failed delete is not retried by later
            // calls.
            if (!m_IsDisposed)
            {
                m_IsDisposed = true;
                try
                {
                    // A recursive delete removes everything this instance wrote, including the
                    // image copies made by CreateVideoFromImage. Any failure, for example a file
                    // still open or a directory already gone, is swallowed and leaves the
                    // directory in place.
                    Directory.Delete(m_tempDir, true);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Base directory used when creating temp subdirectories.
        /// </summary>
        public static string TempDirectoryBase
        {
            get { return ms_baseTempDir; }
            set { ms_baseTempDir = value; }
        }

        /// <summary>
        /// Path to FFMPEG executable, or to the directory containing ffmpeg.exe.
        /// </summary>
        public static string ToolPath
        {
            get { return m_ffmpegPath; }
            // The setter stores a resolved value, so the getter can differ from what was assigned:
            // a directory holding ffmpeg.exe comes back as that directory joined with
            // "ffmpeg.exe".
            set { VerifyToolPath(value); }
        }

        /// <summary>
        /// Returns the result state of the last asynchronous method call.
        /// </summary>
        public TranscodeResult LastAsyncResult
        {
            // m_lastAsyncResult is assigned after OnTranscodeAsyncComplete has been raised, so
            // handlers of that event still read the previous result here and need to use the event
            // argument instead.
            get { return m_lastAsyncResult; }
        }

        /// <summary>
        /// Returns true if an asynchronous method is currently being called.  False
        /// otherwise.  
        /// </summary>
        public bool IsAsyncRunning
        {
            // Also true during the Wait variants, whose DoWork clears m_worker itself when it
            // finishes.
            get { return m_worker != null; }
        }

        /// <summary>
        /// Returns true if an synchronous method is currently being waited on.  False
        /// otherwise.  
        /// </summary>
        public bool IsWaitRunning { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Asynchronous progress reporting event.  Reports anywhere between 0-100%
        /// Only runs when async methods are executed.
        /// </summary>
        public event TranscoderProgressEvent OnTranscoderProgress;

        /// <summary>
        /// Asynchronous stdOutput reporting event.  Reports each line of ffmpeg stdOutput when
        /// async methods are executed.
        /// </summary>
        public event TranscoderOutputEvent OnTranscoderOutput;

        /// <summary>
        /// Asynchronous method completed event.  Runs when async methods have completed processing.
        /// </summary>
        public event TranscodeCompleteEvent OnTranscodeAsyncComplete;
        #endregion

        #region Public Methods

        #region Synchronous Encode

        /// <summary>
        /// Uses CopyAudio and a bitrate of -1, which leaves out all bitrate flags.
        /// </summary>
        public int Transcode(string inputFile, string outputFile, FormatType outputType)
        {
            return Transcode(inputFile, outputFile, outputType, TranscodeAudioMode.CopyAudio, -1);
        }

        public int Transcode(string inputFile, string outputFile, FormatType outputType, long videoBitRate)
        {
            return Transcode(inputFile, outputFile, outputType, TranscodeAudioMode.CopyAudio, videoBitRate);
        }

        /// <summary>
        /// Probes the input with a separate ffmpeg run through GetFormatType, builds the conversion
        /// arguments, runs them through ExecuteFfmpeg and throws on any failing exit code except
        /// cancellation. For example, MPEG4 with RemoveAudio and no bitrate gives -i "in.avi" -an
        /// -vcodec mpeg4 -y "out.mp4".
        /// </summary>
        public int Transcode(string inputFile, string outputFile, FormatType outputType, TranscodeAudioMode audioMode, long videoBitRate)
        {
            StringBuilder sb = new StringBuilder("");
            //Check if we need to add in special parameters for YUY video.
            FormatType inputType = GetFormatType(inputFile);
            // Inputs detected as MJPEG without a reported pixel format get "-f mjpeg" placed
            // before "-i", so the option forces the input format instead of applying to the
            // output.
            if (inputType == FormatType.MotionJPEG_NoPixelFormat)
            {
                sb.Append("-f mjpeg ");
            }
            sb.AppendFormat("-i \"{0}\"", inputFile);
            // CopyAudio adds no audio option of its own here apart from the FLASH resampling
            // below; RemoveAudio drops every audio stream with "-an".
            if (audioMode == TranscodeAudioMode.RemoveAudio)
            {
                sb.Append(" -an");
            }

            // Maps the requested output format to codec options. Any value without a case,
            // including Unknown, MotionJPEG_NoPixelFormat and most audio formats, is logged and
            // rejected with NotSupportedException before ffmpeg starts.
            switch (outputType)
            {
                case FormatType.VideoCodec_Copy:
                    sb.Append(" -vcodec copy");
                    break;
                case FormatType.MPEG4:
                    sb.Append(" -vcodec mpeg4");
                    break;
                case FormatType.MPEG2:
                    sb.Append(" -vcodec mpeg2video");
                    break;
                case FormatType.DVD_NTSC:
                    // 30000/1001 is about 29.97 frames per second; the audio bitrate is fixed at
                    // 224k for both DVD targets.
                    sb.Append(" -target ntsc-dvd -r 30000/1001 -ab 224k");
                    break;
                case FormatType.DVD_PAL:
                    sb.Append(" -target pal-dvd -vcodec mpeg2video -ab 224k");
                    break;
                case FormatType.H_264:
                    sb.Append(" -vcodec libx264");
                    break;
                case FormatType.MotionJPEG:
                    sb.Append(" -vcodec mjpeg");
                    break;
                case FormatType.FLASH:
                    // Audio is resampled to 11025 Hz only in CopyAudio mode, since with
                    // RemoveAudio the "-an" already added leaves no audio to resample.
                    if (audioMode == Transcoder.TranscodeAudioMode.CopyAudio)
                    {
                        sb.Append(" -ar 11025");
                    }
                    sb.Append(" -qscale:v 5 -vcodec flv"); //flv
                    break;
                case FormatType.WAV_Audio:
                    // "-vn" drops the video, so the output holds only the audio as WAV at 22050
                    // Hz.
                    sb.Append(" -vn -f wav -ar 22050 -ab 16");
                    break;
                default:
                    string err = "Transcoder.Transcode - target format " + outputType + " not supported.";
                    m_logger.CreateLogEntry(ErrorSeverity.Error, System.Reflection.MethodBase.GetCurrentMethod().Name, err, "Video Processing Error");
                    throw new NotSupportedException(err);
            }
            //Set bitrate if needed
            if (videoBitRate != -1)
            {
                // One value drives the target, minimum and maximum rates, for example 800 becomes
                // " -b 800k -minrate 800k -maxrate 800k", asking ffmpeg for a constant rate.
                sb.Append(string.Format(" -b {0}k -minrate {0}k -maxrate {0}k", videoBitRate));
            }
            //Add output location to the end...
            sb.AppendFormat(" -y \"{0}\"", outputFile);

            // This must come after the GetFormatType probe above, which resets the progress fields
            // with measurement off; doing it earlier would lose the final 100% event for this run.
            ResetProgressVariables(true);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("Transcode({0}, {1}, {2})  Calling FFMPEG with command line {3})",
                inputFile, outputFile, outputType, sb), "Processing Video");

            //Execute command line tool...
            int exitCode = ExecuteFfmpeg(sb.ToString());
            // A cancelled run returns TRANSCODE_CANCELLED normally; any other non-zero code is
            // logged with the full command line and captured output and then thrown as a general
            // Exception.
            if (exitCode != 0 && exitCode != TRANSCODE_CANCELLED)
            {
                string err = string.Format("FFMPEG failed with error code {1}.{0}Cmd Line: {2}{0}OutputStream: {3}{0}", Environment.NewLine, exitCode, sb, m_outputStream);
                m_logger.CreateLogEntry(ErrorSeverity.Critical, System.Reflection.MethodBase.GetCurrentMethod().Name, err, "Video Processing Error");
                throw new Exception("Transcoder.Transcode - " + err);
            }
            return exitCode;
        }
        #endregion

        #region Asynchronous Encode

        /// <summary>
        /// Fire-and-forget form; the outcome arrives through OnTranscodeAsyncComplete and
        /// LastAsyncResult.
        /// </summary>
        public void TranscodeAsync(string inputFile, string outputFile, FormatType outputType)
        {
            TranscodeAsync(inputFile, outputFile, outputType, TranscodeAudioMode.CopyAudio, -1);
        }

        /// <summary>
        /// Sets IsWaitRunning before delegating so a caller polling it sees true at once; the
        /// five-argument overload sets it again.
        /// </summary>
        public void TranscodeAsyncWait(string inputFile, string outputFile, FormatType outputType)
        {
            IsWaitRunning = true;
            TranscodeAsyncWait(inputFile, outputFile, outputType, TranscodeAudioMode.CopyAudio, -1);
        }

        /// <summary>
        /// The arguments are packed into a TranscodeParameters struct and boxed through
        /// RunWorkerAsync. BackgroundWorker raises RunWorkerCompleted on the synchronization
        /// context captured when RunWorkerAsync is called, such as a UI thread, so the completion
        /// event runs there.
        /// </summary>
        public void TranscodeAsync(string inputFile, string outputFile, FormatType outputType, TranscodeAudioMode audioMode, long videoBitRate)
        {
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += backgroundWorker_DoWork;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;

            TranscodeParameters parms = new TranscodeParameters();
            parms.outputType = outputType;
            parms.inputFile = inputFile;
            parms.outputFile = outputFile;
            parms.audioMode = audioMode;
            parms.videoBitRate = videoBitRate;
            m_worker.RunWorkerAsync(parms);
        }

        /// <summary>
        /// No RunWorkerCompleted handler is attached here: backgroundWorkerWait_DoWork raises the
        /// completion event, stores the result and clears both m_worker and IsWaitRunning itself,
        /// so callers wait by polling IsWaitRunning.
        /// </summary>
        public void TranscodeAsyncWait(string inputFile, string outputFile, FormatType outputType, TranscodeAudioMode audioMode, long videoBitRate)
        {
            IsWaitRunning = true;
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += backgroundWorkerWait_DoWork;

            TranscodeParameters parms = new TranscodeParameters();
            parms.outputType = outputType;
            parms.inputFile = inputFile;
            parms.outputFile = outputFile;
            parms.audioMode = audioMode;
            parms.videoBitRate = videoBitRate;
            m_worker.RunWorkerAsync(parms);
        }

        /// <summary>
        /// The DoWork handlers here always set e.Result to a TranscodeResult and never set
        /// e.Cancel, so the last branch is the one taken in practice, and a cancelled run arrives
        /// with ReturnCode TRANSCODE_CANCELLED rather than through e.Cancelled.
        /// </summary>
        private void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            TranscodeResult result = new TranscodeResult();
            if (e.Cancelled)
            {
                result.ReturnCode = TRANSCODE_CANCELLED;
                result.Error = null;
            }
            else if (e.Result is int)
            {
                result.ReturnCode = (int)e.Result;
                result.Error = null;
            }
            else if (e.Result is Exception)
            {
                result.Error = (Exception)e.Error;
                result.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            else if (e.Result is TranscodeResult)
            {
                result = (TranscodeResult)e.Result;
            }
            // The event is raised before m_lastAsyncResult is updated, so handlers see the new
            // result only through their argument.
            if(OnTranscodeAsyncComplete != null)
            {
                OnTranscodeAsyncComplete(this, result);
            }
            m_lastAsyncResult = result;
            // Detaching and dropping the worker makes IsAsyncRunning false and stops ExecuteFfmpeg
            // from seeing its cancellation flag; the next Async call builds a fresh worker.
            m_worker.DoWork -= backgroundWorker_DoWork;
            m_worker.RunWorkerCompleted -= m_worker_RunWorkerCompleted;
            m_worker = null;
        }

        /// <summary>
        /// Runs Transcode on a thread-pool thread. Every exception is caught and turned into a
        /// result with TRANSCODE_THREW_EXCEPTION and a null OutputFile, so nothing escapes to the
        /// BackgroundWorker.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TranscodeParameters parms = (TranscodeParameters)e.Argument;

            TranscodeResult outParam = new TranscodeResult();
            try
            {
                outParam.ReturnCode = Transcode(parms.inputFile, parms.outputFile, parms.outputType,
                    parms.audioMode, parms.videoBitRate);
                outParam.OutputFile = parms.outputFile;
                outParam.Error = null;
            }
            catch (Exception ex)
            {
                outParam.Error = ex;
                outParam.OutputFile = null;
                outParam.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            e.Result = outParam;
        }

        /// <summary>
        /// Same work as backgroundWorker_DoWork, but the completion bookkeeping happens here on the
        /// worker thread, so OnTranscodeAsyncComplete handlers run on that thread and must marshal
        /// any UI access themselves.
        /// </summary>
        private void backgroundWorkerWait_DoWork(object sender, DoWorkEventArgs e)
        {
            TranscodeParameters parms = (TranscodeParameters)e.Argument;

            TranscodeResult outParam = new TranscodeResult();
            try
            {
                outParam.ReturnCode = Transcode(parms.inputFile, parms.outputFile, parms.outputType,
                    parms.audioMode, parms.videoBitRate);
                outParam.OutputFile = parms.outputFile;
                outParam.Error = null;
            }
            catch (Exception ex)
            {
                outParam.Error = ex;
                outParam.OutputFile = null;
                outParam.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            if (OnTranscodeAsyncComplete != null)
            {
                OnTranscodeAsyncComplete(this, outParam);
            }
            m_lastAsyncResult = outParam;
            m_worker.DoWork -= backgroundWorker_DoWork;
            m_worker = null;
            // Cleared last, after the result is stored, so a caller that sees IsWaitRunning turn
            // false can read LastAsyncResult.
            IsWaitRunning = false;
        }
        #endregion

        #region Media Info
        /// <summary>
        /// Runs ffmpeg with only an input file and reads the duration from the captured text. It
        /// throws when no "Duration: " line or no comma after it appears.
        /// </summary>
        public TimeSpan GetDuration(string inputFile)
        {
            TimeSpan duration;
            string cmdLine = "-i \"" + inputFile + "\"";
            ResetProgressVariables(false);
            // The probe run is not logged as an error whatever its exit code, because only its
            // text output is used.
            ExecuteFfmpegNoAsync(cmdLine, false);
            string output = m_outputStream.ToString();
            // LastIndexOf takes the last duration line when ffmpeg prints more than one.
            int index = output.LastIndexOf("Duration: ", StringComparison.Ordinal);
            if (index >= 0)
            {
                index += "Duration: ".Length;
                int end = output.IndexOf(',', index);
                if (end >= 0)
                {
                    string dur = output.Substring(index, end - index);
                    // For example "00:02:03.45" parses to 2 minutes 3.45 seconds; text
                    // TimeSpan.Parse rejects throws out of this method unchanged.
                    duration = TimeSpan.Parse(dur);
                }
                else
                {
                    string err = "Transcoder.GetDuration - Could not parse output for file " + inputFile;
                    m_logger.CreateLogEntry(ErrorSeverity.Critical, System.Reflection.MethodBase.GetCurrentMethod().Name, err, "Video Processing Error");
                    throw new Exception(err);
                }
            }
            else
            {
                string err = "Transcoder.GetDuration - Command failed for file " + inputFile;
                m_logger.CreateLogEntry(ErrorSeverity.Critical, System.Reflection.MethodBase.GetCurrentMethod().Name, err, "Video Processing Error");
                throw new Exception(err);
            }
            return duration;
        }

        /// <summary>
        /// One probe run, then four independent scrapes of the same text: container type, overall
        /// duration, overall bitrate and one entry per stream line. Any piece that is not found
        /// keeps its default: Unknown file type, null duration and bitrate, and an empty stream
        /// list.
        /// </summary>
        public MediaInfo GetMediaInfo(string inputFile)
        {
            MediaInfo retVal = new MediaInfo();
            retVal.Streams = new List<StreamInfo>();
            #region Input Stream Type
            string streamInfo;
            string cmdLine = "-i \"" + inputFile + "\"";
            ResetProgressVariables(false);
            ExecuteFfmpegNoAsync(cmdLine, false);
            string lookFor = "Input ";
            string output = m_outputStream.ToString();
            // Traced on a line like "Input #0, avi, from ...": the first comma follows "#0", the
            // loop skips the comma and spaces to reach "avi", and the next comma ends it. A list
            // such as "mov,mp4,m4a" gives "mov".
            int index = output.LastIndexOf(lookFor, StringComparison.Ordinal);
            if (index >= 0)
            {
                index = output.IndexOf(',', index);
                // Advances past the first comma and any following commas or spaces to the first
                // character of the container name.
                while (output[++index] == ',' || output[index] == ' ')
                    ;
                // Searching from index + 1 keeps a comma at the start position from giving an
                // empty name.
                int end = output.IndexOf(',', index + 1);
                if (end >= 0)
                {
                    streamInfo = output.Substring(index, end - index);
                    //Remove " \r\n" string that typically follows at the end of the line.
                    int nameIndex = streamInfo.IndexOf(" ", StringComparison.Ordinal);
                    // Cuts the name at its first space, so trailing text before the comma is not
                    // part of the lookup key.
                    if (nameIndex > 0)
                    {
                        streamInfo = streamInfo.Substring(0, nameIndex);
                    }
                    try
                    {
                        // An exact dictionary lookup; an unknown name throws KeyNotFoundException,
                        // which the catch turns into MediaFileType.Unknown.
                        retVal.FileType = MediaTypeLookup[streamInfo];
                    }
                    catch (Exception ex)
                    {
                        retVal.FileType = MediaFileType.Unknown;
                    }
                }
            }
            #endregion Input Stream Type
            #region Duration
            /**
             * For Duration, FFMPEG outputs a timestamp with a format of Duration: hh:mm:ss.dd at the beginning of the line.  There are several 
             * blanks between he colon and the stream type.  FFMPEG may output multisecond duration timestamps if there is more than 1 stream
             * in the media file for some types of container.  Only the last one is used here.
             */
            lookFor = "Duration: ";
            index = output.LastIndexOf(lookFor, StringComparison.Ordinal);
            if (index >= 0)
            {
                index += lookFor.Length;
                int end = output.IndexOf(',', index);
                if (end >= 0)
                {
                    streamInfo = output.Substring(index, end - index);
                    TimeSpan dur;
                    // TimeSpan.TryParse handles the usual hh:mm:ss.ff text; the manual split below
                    // is only used when it fails.
                    if (TimeSpan.TryParse( streamInfo, out dur ) )
                    {
                        retVal.Duration = dur;
                    }
                    else
                    {
                        try
                        {
                            char[] breakwords = { ':', '.' };
                            // The manual path splits on ':' and '.' and treats the fourth part as
                            // milliseconds, so "25:00:00.50" becomes 25 hours plus 50 ms.
                            string[] parts = streamInfo.Split(breakwords);
                            int hours = int.Parse(parts[0]);
                            int min = int.Parse(parts[1]);
                            int sec = int.Parse(parts[2]);
                            int ms = int.Parse(parts[3]);
                            TimeSpan durPt1 = new TimeSpan(hours, min, sec);
                            TimeSpan durPt2 = new TimeSpan(0,0,0,0,ms);
                            TimeSpan dur2 = durPt1.Add(durPt2);
                            retVal.Duration = dur2;                            
                        }
                        catch (Exception)
                        {
                            // A non-numeric value, or text with fewer than four parts, throws in
                            // the manual path and leaves Duration null.
                            retVal.Duration = null;
                        }
                    }                    
                }
            }
            #endregion Duration
            #region BitRate
            lookFor = "bitrate: ";
            // Reads the overall bitrate from the last "bitrate: " occurrence, for example
            // "bitrate: 1205 kb/s" gives 1205.
            index = output.LastIndexOf(lookFor, StringComparison.Ordinal);
            if (index >= 0)
            {
                index = index + lookFor.Length;
                int end = output.IndexOf("kb/s", index, StringComparison.Ordinal);
                if (end >= 0)
                {
                    // Using end - 1 drops the space before "kb/s", so the number parses cleanly;
                    // non-numeric text sets the value to null.
                    streamInfo = output.Substring(index, (end - 1) - index);
                    int results;
                    if (int.TryParse(streamInfo, out results))
                    {
                        retVal.BitRate_kbits = results;
                    }
                    else
                    {
                        retVal.BitRate_kbits = null;
                    }
                }
            }
            #endregion BitRate
            #region streams
            // Splitting on '\n' alone leaves any '\r' at line ends; ParseStreamInfo copes because
            // it only looks for substrings, and each line containing "Stream #" adds one entry.
            string[] lines = output.Split('\n');
            StreamInfo info;
            foreach (string line in lines)
            {
                if (ParseStreamInfo(line, out info))
                {
                    retVal.Streams.Add(info);
                }
            }
            #endregion streams
            return retVal;            
        }

        /// <summary>
        /// Returns true for any line containing "Stream #", even when none of the details below are
        /// found; details that are not found stay Unknown or null. Video lines yield size, aspect
        /// ratio and frame rate, audio lines yield the sampling rate, and both may yield a bitrate.
        /// </summary>
        private bool ParseStreamInfo(string streamLine, out StreamInfo streamInfo)
        {
            streamInfo = new StreamInfo();
            bool isStream = false;

            //Determine if this is a stream line...
            string lookFor = "Stream #";
            int index = streamLine.LastIndexOf(lookFor, StringComparison.Ordinal);
            if (index >= 0)
            {
                isStream = true;
                //Determine stream type
                lookFor = "Video: ";
                // "Video: " is checked before "Audio: ", so a line containing both labels counts
                // as video.
                index = streamLine.LastIndexOf(lookFor, StringComparison.Ordinal);
                if (index >= 0)
                {
                    streamInfo.StreamType = StreamType.Video;
                }
                else
                {
                    lookFor = "Audio: ";
                    index = streamLine.LastIndexOf(lookFor, StringComparison.Ordinal);
                    streamInfo.StreamType = (index >= 0 ? StreamType.Audio : StreamType.Unknown);
                }
                index = index + lookFor.Length;
                int end = streamLine.IndexOf(',', index);
                if (end >= 0)
                {
                    //ex) mjpeg \r\n
                    string formatInfo = streamLine.Substring(index, end - index);
                    //Remove " \r\n" string that typically follows at the end of the type name.
                    int nameIndex = formatInfo.IndexOf(" ", StringComparison.Ordinal);
                    if (nameIndex > 0)
                    {
                        formatInfo = formatInfo.Substring(0, nameIndex);
                    }
                    // The codec word is matched exactly or by substring, so variants such as
                    // "libmp3lame" still map to a known FormatType.
                    streamInfo.FormatType = BestMatchFormatTypeLookup(formatInfo);
                }
                //Should have something like " mjpeg (mjpg / 0x47504A4D),  yuvj420p, 720x480 [S...
                //rest of the stuff...
                streamLine = streamLine.Substring(end + 1);
                //Split by ","  =>  yuvj420p | 720x480 [S...
                string[] results = streamLine.Split(',');
                foreach (string remainder in results)
                {
                    string part = remainder.Trim();
                    //Get audio sampling rate...
                    if (streamInfo.StreamType == StreamType.Audio)
                    {
                        // Audio parts such as "44100 Hz" yield 44100; parts without " Hz", like
                        // "stereo", are skipped, and parse failures are ignored.
                        index = part.LastIndexOf(" Hz", StringComparison.Ordinal);
                        if (index >= 0)
                        {
                            part = part.Substring(0, index);
                            try
                            {
                                streamInfo.AudioInfo.SamplingRate_Hz = int.Parse(part);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }

                    //Get size
                    if (streamInfo.StreamType == StreamType.Video)
                    {
                        // The pattern requires a whole number of at least two digits on each side
                        // of the 'x', as in "720x480" or "1920x1080".
                        Regex regex = new Regex("\\b[0-9]{2,}x[0-9]{2,}\\b");
                        Match result = regex.Match(part);
                        if (result.Success)
                        {
                            // ex) 720x480
                            string[] columns = result.Value.Split(new[] { 'x' });
                            int width, height;
                            if (int.TryParse(columns[0], out width) && int.TryParse(columns[1], out height))
                            {
                                streamInfo.VideoInfo.ImageSize = new ImageSize(width, height);
                            }
                            else
                            {
                                streamInfo.VideoInfo.ImageSize = null;
                            }
                        }

                        //Get aspect ratio
                        regex = new Regex("DAR [0-9]+:[0-9]+");
                        result = regex.Match(part);
                        if(result.Success)
                        {
                            // ex) DAR 4:3
                            string[] columns = result.Value.Substring(4).Split(new[] { ':' });
                            int width, height;
                            if (int.TryParse(columns[0], out width) && int.TryParse(columns[1], out height))
                            {
                                streamInfo.VideoInfo.AspectRatio = new AspectRatio(width, height);
                            }
                            else
                            {
                                streamInfo.VideoInfo.AspectRatio = null;
                            }
                        }

                        //Get frames per second
                        index = part.LastIndexOf(" tbr", StringComparison.Ordinal);
                        if (index >= 0)
                        {
                            part = part.Substring(0, index);
                            try
                            {
                                streamInfo.VideoInfo.FramesPerSecond = double.Parse(part, CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }

                    //Get Bitrate...
                    index = part.LastIndexOf(" kb/s", StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        part = part.Substring(0, index);
                        try
                        {
                            streamInfo.BitRate_kbits = int.Parse(part);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }
            return isStream;
        }

        /// <summary>
        /// Built only when null, so the first constructor builds the shared tables and later
        /// instances reuse them.
        /// </summary>
        private void InitializeLookupTables()
        {
            if (FormatTypeLookup == null)
            {
                FormatTypeLookup = new Dictionary<string, FormatType>()
                                       {
                                           {"mpeg4", FormatType.MPEG4},
                                           {"mjpeg", FormatType.MotionJPEG},
                                           {"h264", FormatType.H_264},
                                           {"vp6f", FormatType.FLASH},
                                           {"mpeg2video", FormatType.MPEG2},
                                           {"pcm_alaw", FormatType.PCM_ALAW_Audio},
                                           {"mp2", FormatType.MP2_Audio},
                                           {"mp3", FormatType.MP3_Audio},
                                           {"adpcm_ms", FormatType.ADPCM_MS},
                                           {"ac3", FormatType.AC3},
                                           {"msmpeg4v2", FormatType.MSMPEG4V2},
                                           {"wmv3",FormatType.WMV},
                                           {"pcm_s16le", FormatType.PCM_ALAW_Audio},
                                           {"aac",FormatType.AAC},
                                       };
            }
            if (MediaTypeLookup == null)
            {
                MediaTypeLookup = new Dictionary<string, MediaFileType>()
                                      {
                                          {"wav", MediaFileType.WAV},
                                          {"flv", MediaFileType.FLASH},
                                          {"mpeg", MediaFileType.MPEG},
                                          {"avi", MediaFileType.AVI},
                                          {"image2", MediaFileType.Image},
                                          {"asf", MediaFileType.WAV},
                                          {"mov", MediaFileType.MOV}
                                      };
            }
        }

        /// <summary>
        /// Tries an exact key first; on a miss it takes the first key, in the dictionary's
        /// enumeration order, that occurs case-insensitively inside the given text. For example
        /// "libmp3lame" contains "mp3" and maps to MP3_Audio; text containing no key stays Unknown.
        /// </summary>
        private FormatType BestMatchFormatTypeLookup(string type)
        {
            FormatType typeId = FormatType.Unknown;
            try
            {
                typeId = FormatTypeLookup[type];
            }
            catch (Exception ex)
            {
                foreach (var key in FormatTypeLookup.Keys)
                {
                    // Because the first substring hit wins, the key order decides between
                    // overlapping keys.
                    if (type.ToLower().LastIndexOf(key.ToLower(), StringComparison.Ordinal) != -1)
                    {
                        typeId = FormatTypeLookup[key];
                        break;
                    }
                }
            }
            return typeId;
        }

        /// <summary>
        /// Runs a probe and classifies the last "Video: " codec word up to its comma. Text without
        /// a video line yields Unknown, so audio-only files are reported as Unknown.
        /// </summary>
        public FormatType GetFormatType(string inputFile)
        {
            FormatType typeId;
            string outputWords;
            string cmdLine = "-i \"" + inputFile + "\"";
            ResetProgressVariables(false);
            ExecuteFfmpegNoAsync(cmdLine, false);
            string output = m_outputStream.ToString();
            int index = output.LastIndexOf("Video: ", StringComparison.Ordinal);
            if (index >= 0)
            {
                index += "Video: ".Length;
                int end = output.IndexOf(',', index);
                if (end >= 0)
                {
                    outputWords = output.Substring(index, end - index);
                }
                else
                {
                    outputWords = "";
                }
            }
            else
            {
                outputWords = "";
            }
            // The pixel-format check scans the whole output, not just the video line, so "yuv",
            // "rgb" or "bgr" anywhere after the first character marks the stream as plain
            // MotionJPEG.
            if (outputWords.Contains("mjpeg"))
            {
                if (output.IndexOf("yuv", StringComparison.Ordinal) > 0 ||
                    output.IndexOf("rgb", StringComparison.Ordinal) > 0 ||
                    output.IndexOf("bgr", StringComparison.Ordinal) > 0)
                {
                    typeId = FormatType.MotionJPEG;
                }
                else
                {
                    typeId = FormatType.MotionJPEG_NoPixelFormat;
                }
            }
            else if (outputWords.Contains("mpeg2video"))
            {
                // MPEG-2 is split by frame size: 720x576 anywhere in the output gives DVD_PAL and
                // 720x480 gives DVD_NTSC, with PAL tested first.
                if (output.IndexOf("720x576", StringComparison.Ordinal) > 0)
                {
                    typeId = FormatType.DVD_PAL;
                }
                else if (output.IndexOf("720x480", StringComparison.Ordinal) > 0)
                {
                    typeId = FormatType.DVD_NTSC;
                }
                else
                {
                    typeId = FormatType.MPEG2;
                }
            }
            else if (outputWords.Contains("h264"))
            {
                typeId = FormatType.H_264;
            }
            else if (outputWords.Contains("flv") || outputWords.Contains("swf"))
            {
                typeId = FormatType.FLASH;
            }
            else if (outputWords.Contains("mpeg4"))
            {
                typeId = FormatType.MPEG4;
            }
            else
            {
                typeId = FormatType.Unknown;
            }

            return typeId;
        }

        #endregion

        #region Image Processing Routines
        /// <summary>
        /// Loads the image, shrinks the font until the text fits inside the margins, fills a
        /// background band behind the text, draws the text and writes the result to outputFile,
        /// then clears its read-only attribute.
        /// </summary>
        public void CreateTextOverlayImage(string imageFile, string outputFile, string textToOverlay, string fontName, int fontSize, Color textColor, Color backgroundColor, int marginWidth, TextOverlayStyle style)
        {
            Image img = new Bitmap(imageFile);
            Graphics g = Graphics.FromImage(img);
            Brush brush = new SolidBrush(textColor);

            //Text will draw until it encounters the right margin.  Check to see if the text will fit on the single line.  If it will not, shrink the font!
            //I will shrink the font one point at a time until it fits both horizontally and vertically in the margins!
            int tlSize = fontSize;
            bool sized = false;
            Font tlFont;
            try
            {
                // If constructing the font with the given name throws, the generic sans-serif
                // family is used at the same size; the same fallback applies on every resize.
                tlFont = new Font(fontName, tlSize);
            }
            catch (Exception ex)
            {
                tlFont = new Font(FontFamily.GenericSansSerif, tlSize);
            }
            // Shrinks the font one point at a time and stops at 10 points even when the text still
            // does not fit. For example, text measuring 620 pixels wide on a 640-pixel image with
            // a 20-pixel margin needs 660, so the font shrinks.
            while (tlSize > 10 && !sized)
            {
                //Calculate borders so that the text fits into the frame.
                var textSize = g.MeasureString(textToOverlay, tlFont);
                // Measured on a single line, without wrapping: the text plus a margin on each side
                // must fit both the width and the height of the image.
                if (textSize.Width + (marginWidth*2) > img.Width || textSize.Height + (marginWidth*2) > img.Height)
                {
                    tlSize--;
                    tlFont.Dispose();
                    try
                    {
                        tlFont = new Font(fontName, tlSize);
                    }
                    catch (Exception ex)
                    {
                        tlFont = new Font(FontFamily.GenericSansSerif, tlSize);
                    }
                }
                else
                {
                    sized = true;
                }
            }

            // The drawing area is the image minus the margins on all sides; measuring again with
            // this size lets the text wrap inside it, which gives the final text height.
            Rectangle layoutRect = new Rectangle(marginWidth, marginWidth, img.Width - (2 * marginWidth), img.Height - (2 * marginWidth));
            var layoutSize = new SizeF(layoutRect.Width, layoutRect.Height);
            var layoutTextSize = g.MeasureString(textToOverlay, tlFont, layoutSize);
            // Caption pushes the band down so its bottom meets the bottom margin; any other style
            // centres it. With a 480-pixel image, 20-pixel margin and 100-pixel text, the layout
            // height is 440, so Caption gives offset 340 (band at y 360) and centring gives offset
            // 170 (band at y 190), both 100 pixels high.
            if (style == TextOverlayStyle.Caption)
            {
                int offSet = (layoutRect.Height - (int)layoutTextSize.Height);
                layoutRect = new Rectangle(marginWidth, marginWidth + offSet, img.Width - (2 * marginWidth), img.Height - (2 * marginWidth) - offSet);
            }
            else //Centered
            {
                int offSet = ((layoutRect.Height - (int)layoutTextSize.Height) / 2);
                layoutRect = new Rectangle(marginWidth, marginWidth + offSet, img.Width - (2 * marginWidth), img.Height - (2 * marginWidth) - (offSet * 2));
            }
            Brush bgBrush = new SolidBrush(backgroundColor);
            // The background colour fills only the band behind the text, not the whole image.
            g.FillRectangle(bgBrush, layoutRect);

            g.DrawString(textToOverlay, tlFont, brush, layoutRect);
            // Graphics.Save only saves the graphics state; the pixels reach the file through
            // img.Save below.
            g.Save();

            img.Save(outputFile);
            tlFont.Dispose();
            g.Dispose();
            img.Dispose();
            // The read-only attribute is removed so the file can later be overwritten or deleted.
            File.SetAttributes(outputFile, File.GetAttributes(outputFile) & ~FileAttributes.ReadOnly);

        }
        #endregion

        #region Advanced Composite Video Methods

        /// <summary>
        /// Copies a time window of the input to a new file. The input is probed first to decide
        /// whether the video stream can be copied as is. It returns the raw exit code without
        /// throwing, TRANSCODE_CANCELLED when cancelled through the worker.
        /// </summary>
        public int ClipVideo(string inputVideo, string outputVideo, double clipStartTime, double clipLength, TranscodeAudioMode audioMode)
        {
            StringBuilder sb = new StringBuilder("");
            string fixup = "";
            FormatType videoType = GetFormatType(inputVideo);

            // Codecs ffmpeg can copy into the same container get "-vcodec copy"; DVD and FLASH
            // inputs are re-encoded to their targets, and anything else gets no video option and
            // so uses ffmpeg's defaults.
            switch (videoType)
            {
                case FormatType.VideoCodec_Copy:
                case FormatType.MPEG4:
                case FormatType.MPEG2:
                case FormatType.MotionJPEG:
                case FormatType.H_264:
                    fixup = " -vcodec copy";
                    break;
                case FormatType.DVD_NTSC:
                    fixup = "-target ntsc-dvd -r 30000/1001";
                    break;
                case FormatType.DVD_PAL:
                    fixup = "-target pal-dvd -vcodec mpeg2video";
                    break;
                case FormatType.FLASH:
                    fixup = "-ar 11025 -vcodec flv";
                    break;
                default:
                    break;
            }

            string audioFixup;
            // CopyAudio copies the audio stream unchanged; any other mode drops audio with "-an".
            if (audioMode == TranscodeAudioMode.CopyAudio)
            {
                audioFixup = "-acodec copy";
            }
            else
            {
                audioFixup = "-an";
            }


            // The en-US culture keeps '.' as the decimal separator, so 12.5 becomes "12.5" even on
            // a locale that writes "12,5". "-ss" and "-t" follow "-i", so they apply to the
            // output.
            sb.AppendFormat("-i \"{0}\" {1} -ss {2} -t {3} {4} -y \"{5}\"", inputVideo, audioFixup, clipStartTime.ToString(CultureInfo.CreateSpecificCulture("en-US")), 
                clipLength.ToString(CultureInfo.CreateSpecificCulture("en-US")), fixup, outputVideo);

            ResetProgressVariables(true);
            // These are set after ResetProgressVariables, which would otherwise zero them. The
            // casts truncate, so a start of 12.9 seconds counts as 12 when progress is computed.
            m_xcoderProgress_ClipStart = new TimeSpan(0, 0, (int)clipStartTime);
            m_xcoderProgress_ClipLength = new TimeSpan(0, 0, (int) clipLength);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("ClipVideo({0}, {1}, {2}, {3})  Calling FFMPEG with command line {4})",
                inputVideo, outputVideo, clipStartTime, clipLength, sb), "Clipping Video");

            return ExecuteFfmpeg(sb.ToString());
        }

        /// <summary>
        /// Copies audio by default and reports through OnTranscodeAsyncComplete like the other
        /// Async methods.
        /// </summary>
        public void ClipVideoAsync(string inputVideo, string outputVideo, double clipStartTime, double clipLength)
        {
            ClipVideoAsync(inputVideo, outputVideo, clipStartTime, clipLength, TranscodeAudioMode.CopyAudio);
        }
        public void ClipVideoAsync(string inputVideo, string outputVideo, double clipStartTime, double clipLength, TranscodeAudioMode audioMode)
        {
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += backgroundWorker_DoWork_ClipVideo;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;

            ClipVideoParameters parms = new ClipVideoParameters();
            parms.outputVideo = outputVideo;
            parms.inputVideo = inputVideo;
            parms.clipStartTime = clipStartTime;
            parms.clipLength = clipLength;
            parms.audioMode = audioMode;
            m_worker.RunWorkerAsync(parms);
        }

        /// <summary>
        /// Uses the audio-track overload of CreateVideoFromImage; the result's OutputFile is
        /// outputFile on success.
        /// </summary>
        public void CreateVideoFromImageAsync(string imageFile, string audio, string outputFile)
        {
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += backgroundWorker_DoWork_VideoFromImage;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;

            VideoFromImageParameters parms = new VideoFromImageParameters();
            parms.ImageFile = imageFile;
            parms.Audio = audio;
            parms.OutputFile = outputFile;
            m_worker.RunWorkerAsync(parms);
        }

        /// <summary>
        /// Same wrapping as backgroundWorker_DoWork, around ClipVideo: exceptions become a result
        /// with TRANSCODE_THREW_EXCEPTION and a null OutputFile.
        /// </summary>
        private void backgroundWorker_DoWork_ClipVideo(object sender, DoWorkEventArgs e)
        {
            ClipVideoParameters parms = (ClipVideoParameters)e.Argument;

            TranscodeResult outParam = new TranscodeResult();
            try
            {
                outParam.ReturnCode = ClipVideo(parms.inputVideo, parms.outputVideo, parms.clipStartTime, parms.clipLength, parms.audioMode);
                outParam.OutputFile = parms.outputVideo;
                outParam.Error = null;
            }
            catch (Exception ex)
            {
                outParam.Error = ex;
                outParam.OutputFile = null;
                outParam.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            e.Result = outParam;
        }

        /// <summary>
        /// Same wrapping around the image-plus-audio overload of CreateVideoFromImage.
        /// </summary>
        private void backgroundWorker_DoWork_VideoFromImage(object sender, DoWorkEventArgs e)
        {
            VideoFromImageParameters parms = (VideoFromImageParameters)e.Argument;

            TranscodeResult outParam = new TranscodeResult();
            try
            {
                outParam.ReturnCode = CreateVideoFromImage(parms.ImageFile, parms.Audio, parms.OutputFile);
                outParam.OutputFile = parms.OutputFile;
                outParam.Error = null;
            }
            catch (Exception ex)
            {
                outParam.Error = ex;
                outParam.OutputFile = null;
                outParam.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            e.Result = outParam;
        }

        /// <summary>
        ///  Create an H.264 video from a still image, with the given audio file playing along.
        ///  The video lasts as long as the shortest input.
        /// </summary>
        /// <param name="imageFile">Filename of Image to turn into video.</param>
        /// <param name="audio">Audio file to play along with video</param>
        /// <param name="outputFile">The output file</param>
        /// <returns></returns>
        public int CreateVideoFromImage(string imageFile, string audio, string outputFile)
        {
            StringBuilder sb = new StringBuilder("");

            // "-loop 1" repeats the still image without end, so "-shortest" stops the output when
            // the audio ends. This command has no "-y".
            sb.AppendFormat(" -f image2 -loop 1 -i \"{0}\" -i \"{1}\" -c:v libx264 -tune stillimage -c:a aac -strict experimental -b:a 64k -shortest \"{2}\"", 
                imageFile, audio, outputFile);

            // No duration is preset, so ParseOutput takes the input duration from the first
            // "Duration: " line ffmpeg prints.
            ResetProgressVariables(true);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("CreateVideoFromImage({0}, {1})  Calling FFMPEG with command line {2})",
                imageFile, outputFile, sb), "Creating Video Slide");

            //Execute command line tool...
            return ExecuteFfmpeg(sb.ToString());
        }

        /// <summary>
        ///  Create a video of the given length from a still image.  The image is copied into the temp
        ///  directory and looped to produce the required number of frames.
        /// </summary>
        /// <param name="imageFile">Filename of Image to turn into video.</param>
        /// <param name="outputFile">The output file</param>
        /// <param name="outputType"></param>
        /// <param name="lengthInSeconds"></param>
        /// <returns></returns>
        public int CreateVideoFromImage(string imageFile, string outputFile, FormatType outputType, int lengthInSeconds)
        {
            // Zero or negative lengths are rejected before any file is copied.
            if (lengthInSeconds <= 0)
            {
                throw new InvalidDataException("Transcoder.CreateVideoFromImage() : lengthInSeconds must be greater than 0.");
            }
            //Get unique file layer...
            string guid = GenerateTempFileNameWithoutExtension();
            // Two copies named by one GUID with suffixes _1 and _2 form the numbered image
            // sequence the "%d" pattern below reads. They stay in the temp directory until Dispose
            // removes it.
            string outFile1 = Path.Combine(m_tempDir, guid + "_1" + Path.GetExtension(imageFile));
            string outFile2 = Path.Combine(m_tempDir, guid + "_2" + Path.GetExtension(imageFile));
            File.Copy(imageFile, outFile1, true);
            File.Copy(imageFile, outFile2, true);

            StringBuilder sb = new StringBuilder("");
            string fixup;
            string fps = "25";
            // At 25 frames per second a 10-second clip needs 250 frames.
            int numberOfFrames = lengthInSeconds * 25;
            string frameSize = "720x480";
            switch (outputType)
            {
                case FormatType.MPEG4:
                    fixup = " -vcodec mpeg4";
                    break;
                case FormatType.MPEG2:
                    fixup = " -vcodec mpeg2video";
                    break;
                case FormatType.DVD_NTSC:
                    fixup = " -target ntsc-dvd";
                    fps = "30000/1001";
                    // NTSC uses 30000/1001 frames per second, and the count is rounded up: 10
                    // seconds gives ceil(299.7) = 300 frames.
                    numberOfFrames = ((int)Math.Ceiling((lengthInSeconds*30000.0)/1001.0));
                    break;
                case FormatType.DVD_PAL:
                    fixup = " -target pal-dvd -vcodec mpeg2video";
                    frameSize = "720x576";
                    break;
                case FormatType.H_264:
                    fixup = " -vcodec libx264";
                    break;
                case FormatType.MotionJPEG:
                    fixup = " -vcodec mjpeg";
                    break;
                case FormatType.FLASH:
                    fixup = " -qscale:v 5 -vcodec flv"; //flv
                    break;
                default:
                    string err = "Transcoder.CreateVideoFromImage - target format " + outputType + " not supported.";
                    m_logger.CreateLogEntry(ErrorSeverity.Error, System.Reflection.MethodBase.GetCurrentMethod().Name, err, "Video Processing Error");
                    throw new NotSupportedException(err);
            }

            // The input pattern has no directory and is resolved against the process working
            // directory, m_tempDir, where the copies were made. "-vframes" fixes the length, and
            // the format's frame size and rate are forced.
            sb.AppendFormat(" -loop 1 -f image2 -i {1}_%d{2} {3} -s {4} -vframes {0} -aspect 4:3 -r {5} -b 1000k -flags +loop", 
                numberOfFrames, guid, Path.GetExtension(imageFile), fixup, frameSize, fps);
            sb.AppendFormat(" -y \"{0}\"", outputFile);

            ResetProgressVariables(true);
            // Presetting the input duration makes ParseOutput skip the duration search and compute
            // percentages against the requested length.
            m_xcoderProgress_InputDuration = new TimeSpan(0, 0, lengthInSeconds);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("CreateVideoFromImage({0}, {1}, {2}, {3})  Calling FFMPEG with command line {4})",
                imageFile, outputFile, outputType, lengthInSeconds, sb), "Creating Video Slide");

            //Execute command line tool...
            return ExecuteFfmpeg(sb.ToString());
        }

        /// <summary>
        /// Muxes a separate audio file with a video file, re-encoding the video to the given format
        /// with a fixed frame size, 4:3 aspect and frame rate. A bitrate of -1 leaves out the
        /// bitrate flags. It returns the raw exit code.
        /// </summary>
        public int MixVideoAudio(string videoFile, string audioFile, FormatType outputType, string outputFile, long videoBitRate)
        {
            StringBuilder sb = new StringBuilder("");
            string fixup;
            string framerate = " -r 25";
            string frameSize = "720x480";
            switch (outputType)
            {
                case FormatType.VideoCodec_Copy:
                    fixup = " -vcodec copy";
                    break;
                case FormatType.MPEG4:
                    fixup = " -vcodec mpeg4";
                    break;
                case FormatType.MPEG2:
                    fixup = " -vcodec mpeg2video";
                    break;
                case FormatType.DVD_NTSC:
                    fixup = " -target ntsc-dvd";
                    framerate = " -r 30000/1001";
                    break;
                case FormatType.DVD_PAL:
                    fixup = " -target pal-dvd -vcodec mpeg2video";
                    frameSize = "720x576";
                    break;
                case FormatType.H_264:
                    fixup = " -vcodec libx264";
                    break;
                case FormatType.MotionJPEG:
                    fixup = " -vcodec mjpeg";
                    break;
                case FormatType.FLASH:
                    fixup = " -qscale:v 5 -vcodec flv"; //flv
                    break;
                default:
                    string err = "Transcoder.CreateVideoFromImage - target format " + outputType + " not supported.";
                    m_logger.CreateLogEntry(ErrorSeverity.Error, System.Reflection.MethodBase.GetCurrentMethod().Name, err, "Video Processing Error");
                    throw new NotSupportedException(err);
            }
            //Set bitrate if needed
            string bitRate = string.Empty;
            if (videoBitRate != -1)
            {
                bitRate = (string.Format(" -b {0}k -minrate {0}k -maxrate {0}k", videoBitRate));
            }

            // The placeholders are positional: the audio file is the first input and the video
            // file the second, and the bitrate string is empty unless one was requested.
            sb.AppendFormat("-i \"{0}\" -i \"{1}\" {3} -s {5} -aspect 4:3 {4} -vsync 0 {6} -y \"{2}\"",
                            audioFile, videoFile, outputFile, fixup, framerate, frameSize, bitRate);

            ResetProgressVariables(true);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("MixVideoAudio({0}, {1}, {2})  Calling FFMPEG with command line {3})",
                videoFile, audioFile, outputFile, sb), "Mixing Audio-Video");

            return ExecuteFfmpeg(sb.ToString());
        }
        #endregion Advanced Composite Video Methods

        #region Single Purpose Methods

        /// <summary>
        /// Extracts one frame at the given offset into outputFile. Progress reporting is off and
        /// the run is limited to 1000 ms; a run that takes longer is killed and TRANSCODE_TIMED_OUT
        /// is returned.
        /// </summary>
        public int CreateImageFromVideo(string videoFile, string outputFile, double secondsFromStart)
        {
            StringBuilder sb = new StringBuilder("");
            string frameType = "";
            FormatType videoType = GetFormatType(videoFile);
            if (videoType == FormatType.MotionJPEG_NoPixelFormat)
            {
                frameType = "-f mjpeg";
            }


            // "-ss" comes before "-i", so ffmpeg seeks in the input before decoding; the en-US
            // culture keeps '.' as the decimal separator in the offset.
            sb.AppendFormat("{3} -ss {1} -i \"{0}\" -frames:v 1 -y \"{2}\"", videoFile, 
                secondsFromStart.ToString(CultureInfo.CreateSpecificCulture("en-US")), outputFile, frameType);

            ResetProgressVariables(false);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("CreateImageFromVideo({0}, {1}, {2})  Calling FFMPEG with command line {3})",
                videoFile, outputFile, secondsFromStart, sb), "Creating Video Thumbnail");

            return ExecuteFfmpegNoAsync(sb.ToString(), true, 1000);

        }

        /// <summary>
        /// Writes the audio as WAV at 22050 Hz and returns the raw exit code without throwing.
        /// </summary>
        public int ExtractAudio(string videoFile, string outputAudioFile)
        {
            StringBuilder sb = new StringBuilder("");

            sb.AppendFormat("-i \"{0}\" -f wav -ar 22050 -ab 16 -y \"{1}\"",
                                 videoFile, outputAudioFile);

            ResetProgressVariables(true);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("ExtractAudio({0}, {1})  Calling FFMPEG with command line {2})",
                videoFile, outputAudioFile, sb), "Extracting Audio from Video");

            return ExecuteFfmpeg(sb.ToString());
        }

        /// <summary>
        /// Reports through OnTranscodeAsyncComplete with OutputFile set to the audio file on
        /// success.
        /// </summary>
        public void ExtractAudioAsync(string videoFile, string outputAudioFile)
        {
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += backgroundWorker_DoWork_ExtractAudio;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;

            ExtractAudioParameters parms = new ExtractAudioParameters();
            parms.inputVideoFile = videoFile;
            parms.outputAudioFile = outputAudioFile;
            m_worker.RunWorkerAsync(parms);
        }

        /// <summary>
        /// Same wrapping as the other DoWork handlers, around ExtractAudio.
        /// </summary>
        private void backgroundWorker_DoWork_ExtractAudio(object sender, DoWorkEventArgs e)
        {
            ExtractAudioParameters parms = (ExtractAudioParameters)e.Argument;

            TranscodeResult outParam = new TranscodeResult();
            try
            {
                outParam.ReturnCode = ExtractAudio(parms.inputVideoFile, parms.outputAudioFile);
                outParam.OutputFile = parms.outputAudioFile;
                outParam.Error = null;
            }
            catch (Exception ex)
            {
                outParam.Error = ex;
                outParam.OutputFile = null;
                outParam.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            e.Result = outParam;
        }


        /// <summary>
        /// Copies the video stream and encodes the audio as AC-3. The audio file is the first input
        /// and the video file the second. It returns the raw exit code.
        /// </summary>
        public int ReplaceAudioStream(string videoFile, string audioFile, string outputVideoFile)
        {
            StringBuilder sb = new StringBuilder("");

            sb.AppendFormat("-i \"{0}\" -i \"{1}\" -vcodec copy -acodec ac3 -y \"{2}\"", audioFile, videoFile, outputVideoFile);

            ResetProgressVariables(true);
            m_logger.CreateLogEntry(ErrorSeverity.Debug, System.Reflection.MethodBase.GetCurrentMethod().Name,
                string.Format("ReplaceAudioStream({0}, {1}, {2})  Calling FFMPEG with command line {3})",
                videoFile, audioFile, outputVideoFile, sb), "Replacing audio stream");

            return ExecuteFfmpeg(sb.ToString());
        }

        /// <summary>
        /// Reports through OnTranscodeAsyncComplete with OutputFile set to the output video on
        /// success.
        /// </summary>
        public void ReplaceAudioStreamAsync(string videoFile, string audioFile, string outputVideoFile)
        {
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += backgroundWorker_DoWork_ReplaceAudioStream;
            m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;

            ReplaceAudioStreamParameters parms = new ReplaceAudioStreamParameters();
            parms.inputVideo = videoFile;
            parms.inputAudio = audioFile;
            parms.outputVideo = outputVideoFile;
            m_worker.RunWorkerAsync(parms);
        }

        /// <summary>
        /// Same wrapping as the other DoWork handlers, around ReplaceAudioStream.
        /// </summary>
        private void backgroundWorker_DoWork_ReplaceAudioStream(object sender, DoWorkEventArgs e)
        {
            ReplaceAudioStreamParameters parms = (ReplaceAudioStreamParameters)e.Argument;

            TranscodeResult outParam = new TranscodeResult();
            try
            {
                outParam.ReturnCode = ReplaceAudioStream(parms.inputVideo, parms.inputAudio, parms.outputVideo);
                outParam.OutputFile = parms.outputVideo;
                outParam.Error = null;
            }
            catch (Exception ex)
            {
                outParam.Error = ex;
                outParam.OutputFile = null;
                outParam.ReturnCode = TRANSCODE_THREW_EXCEPTION;
            }
            e.Result = outParam;
        }

        #endregion

        #region Cancelling
        /// <summary>
        /// Only requests cancellation: ExecuteFfmpeg sees the flag on its next 100 ms poll and
        /// kills the process. Probe runs through ExecuteFfmpegNoAsync do not check it.
        /// IsWaitRunning is cleared at once, before the worker has actually finished.
        /// </summary>
        public void CancelAsync()
        {
            if (m_worker != null)
            {
                m_worker.CancelAsync();
            }
            IsWaitRunning = false;
        }
        #endregion

        #endregion

        #region Private Methods
        private void VerifyDirectory(string tempFolder)
        {
            // Each instance gets its own GUID-named subdirectory, under the given folder or under
            // "DraraRio" in the system temp path. Dispose deletes that subdirectory and everything
            // in it.
            m_tempDir = Path.Combine(!string.IsNullOrEmpty(tempFolder) ? tempFolder : Path.Combine(Path.GetTempPath(), "DraraRio"), Guid.NewGuid().ToString());

            if (!Directory.Exists(m_tempDir))
            {
                DirectoryEx.CreateDirectory(m_tempDir);
            }
        }

        /// <summary>
        /// Accepts either the executable itself or a directory holding ffmpeg.exe, and stores the
        /// resolved path in the static field shared by all instances.
        /// </summary>
        private static void VerifyToolPath(string ffmpegExePath)
        {
            // A directory without ffmpeg.exe fails here with FileNotFoundException; in that case
            // the stored path is left unchanged.
            if (Directory.Exists(ffmpegExePath) && !File.Exists(ffmpegExePath)) //Path to tool is directory providing path to tool.  Check if path to tool is valid and append the name of the tool.
            {
                if (!File.Exists(Path.Combine(ffmpegExePath, @"ffmpeg.exe")))
                {
                    throw new FileNotFoundException("Transoder.SetToolPath - Required file ffmpeg.exe not found.  Path supplied was " + ffmpegExePath);
                }
                m_ffmpegPath = Path.Combine(ffmpegExePath, @"ffmpeg.exe");
            }
            else //Path to tool is the tool itself.
            {
                // Any other value is stored without checking, so a wrong path only shows up when
                // Process.Start fails on the next run.
                m_ffmpegPath = ffmpegExePath;
            }
        }

        /// <summary>
        /// Zeroes all progress state before each run; callers that need clip or duration values set
        /// them after this call.
        /// </summary>
        private void ResetProgressVariables(bool reportFutureProgress)
        {
            m_xcoderProgress_ClipStart = new TimeSpan(0);
            m_xcoderProgress_ClipLength = new TimeSpan(0);
            m_xcoderProgress_InputDuration = new TimeSpan(0);
            m_xcoderOutputProgress = new TimeSpan(0);
            m_xcoderMeasureProgress = reportFutureProgress;
        }

        private string GenerateTempFileNameWithoutExtension()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Called once for each line ffmpeg prints while ExecuteFfmpeg runs, synchronous or not.
        /// Until an input duration is known it looks only for "Duration: "; after that it turns
        /// each "time=" line into a percentage and raises OnTranscoderProgress.
        /// </summary>
        private void ParseOutput(string outputLine)
        {
            // Any exception, including one thrown by a progress handler, is swallowed, so a
            // malformed line only skips one update.
            try
            {
                if (m_xcoderProgress_InputDuration.TotalSeconds == 0)
                {
                    int index = outputLine.LastIndexOf("Duration: ", StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        index += "Duration: ".Length;
                        int end = outputLine.IndexOf(',', index);
                        if (end >= 0)
                        {
                            string dur = outputLine.Substring(index, end - index);
                            // TimeSpan.Parse of text like "00:03:00.00" gives 180 seconds, which
                            // switches later lines to the "time=" branch.
                            m_xcoderProgress_InputDuration = TimeSpan.Parse(dur);
                            Trace.WriteLine(string.Format("Transcoder Input Duration: {0}", m_xcoderProgress_InputDuration));
                        }
                    }
                }
                else
                {
                    int index = outputLine.LastIndexOf("time=", StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        char[] breakWords = { '.', ' ' };
                        index += "time=".Length;
                        // The value ends at the first '.' or space, so fractional seconds are
                        // dropped: "time=00:01:30.50" yields "00:01:30".
                        int end = outputLine.IndexOfAny(breakWords, index);
                        if (end >= 0)
                        {
                            string sec = outputLine.Substring(index, end - index);
                            if (sec.IndexOf(':') >= 0)
                            {
                                // TryParse writes straight into the field and sets it to zero when
                                // the text is rejected.
                                TimeSpan.TryParse(sec, out m_xcoderOutputProgress);
                            }
                            else
                            {
                                // Handles output that prints plain seconds, such as "time=90".
                                int seconds = int.Parse(sec);
                                m_xcoderOutputProgress = new TimeSpan(0, 0, seconds);
                            }
                            int percentComplete;
                            if (m_xcoderProgress_ClipLength.TotalSeconds > 0)
                            {
                                // For a clip starting at 10 seconds and 60 seconds long, a
                                // position of 40 seconds gives (40 - 10) * 100 / 60 = 50%.
                                percentComplete = (int)(((m_xcoderOutputProgress.TotalSeconds - m_xcoderProgress_ClipStart.TotalSeconds) * 100) / m_xcoderProgress_ClipLength.TotalSeconds);
                            }
                            else
                            {
                                // Otherwise the percentage is taken against the whole input: 90 of
                                // 180 seconds gives 50%.
                                percentComplete = (int)( m_xcoderOutputProgress.TotalSeconds * 100 / m_xcoderProgress_InputDuration.TotalSeconds);
                            }
                            Trace.WriteLine(string.Format("Transcoder Progress: {0}%", percentComplete));
                            if (OnTranscoderProgress != null)
                            {
                                OnTranscoderProgress(this, percentComplete);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Starts ffmpeg, waits up to msTimeOut milliseconds while polling every 100 ms, and only
        /// after exit copies the collected output into m_outputStream. The default of uint.MaxValue
        /// milliseconds is about 49.7 days.
        /// </summary>
        private int ExecuteFfmpegNoAsync(string args, bool logIfError = true, uint msTimeOut = uint.MaxValue)
        {
            // Unlike ExecuteFfmpeg, this version adds stdout and stderr to the output only after the
            // process exits. ParseOutput is never called here, so no intermediate progress is reported.
            m_outputStream = new StringBuilder(string.Empty);

            Process proc = new Process();
            proc.StartInfo.WorkingDirectory = m_tempDir;
            proc.StartInfo.FileName = m_ffmpegPath;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            if (OnTranscoderOutput != null)
            {
                OnTranscoderOutput(this, string.Format("Command Line Started: {0} {1}", proc.StartInfo.FileName,
                                                       proc.StartInfo.Arguments));
            }
            StringBuilder stdOut = new StringBuilder();
            StringBuilder stdErr = new StringBuilder();
            // The lambdas collect into local builders, so lines gathered after a timeout never
            // reach m_outputStream.
            proc.OutputDataReceived += (s, e) => { if (e.Data != null) stdOut.AppendLine(e.Data); };
            proc.ErrorDataReceived += (s, e) => { if (e.Data != null) stdErr.AppendLine(e.Data); };
            proc.Start();
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            // The start time of the run; the timeout is measured from here.
            DateTime abortTime = DateTime.Now;
            while (!proc.HasExited)
            {
                if (DateTime.Now - abortTime > TimeSpan.FromMilliseconds(msTimeOut))
                {
                    m_logger.CreateLogEntry(ErrorSeverity.Critical, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        string.Format("FFMPEG command line timed out after {3} ms... {0}Cmdline Args: {1}{0}Output Stream: {2}{0}", Environment.NewLine, args, m_outputStream, msTimeOut),
                        "Video Processing Failed");
                    try
                    {
                        proc.Kill();
                    }
                    catch (Exception)
                    {
                    }
                    proc.Dispose();
                    // On timeout the process is killed and disposed and TRANSCODE_TIMED_OUT is
                    // returned without waiting for it to exit; m_outputStream stays empty for that
                    // run.
                    return TRANSCODE_TIMED_OUT;
                }
                proc.WaitForExit(100);
            }
            if (OnTranscoderOutput != null)
            {
                OnTranscoderOutput(this, string.Format("Command Line Completed With Code {0}", proc.ExitCode));
            }
            proc.Refresh();

            if(OnTranscoderProgress != null && m_xcoderMeasureProgress)
            {
                OnTranscoderProgress(this, 100);
            }

            // The parameterless WaitForExit also waits for the asynchronous readers to reach end
            // of stream, so both builders are complete before they are copied.
            proc.WaitForExit();
            // Standard output comes first, then standard error, so lines are grouped by stream,
            // not interleaved; the probe text these methods scrape is what ffmpeg writes to
            // standard error.
            m_outputStream.Append(stdOut.ToString());
            m_outputStream.Append(stdErr.ToString());

            Trace.WriteLine("Transcoder Progress: 100%");

            // Critical severity with the captured output is used only when the exit code is
            // non-zero and logIfError is set; otherwise a debug entry without the output is
            // written.
            m_logger.CreateLogEntry(proc.ExitCode != 0 & logIfError ? ErrorSeverity.Critical : ErrorSeverity.Debug,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    (proc.ExitCode != 0 & logIfError) ? string.Format("FFMPEG command line returned {1}{0}Cmdline Args: {2}{0}Output Stream: {3}{0}",
                        Environment.NewLine, proc.ExitCode, args, m_outputStream) :
                    string.Format("FFMPEG command line returned {1}{0}Cmdline Args: {2}{0}",
                        Environment.NewLine, proc.ExitCode, args),
                    (proc.ExitCode != 0) ? "Video Processing Failed" : "Video Processing Succeeded");

            return proc.ExitCode;
        }

        /// <summary>
        /// Starts ffmpeg with line-by-line output handlers that feed ParseOutput and
        /// m_outputStream, polls every 100 ms for exit or for a cancellation request on m_worker,
        /// and returns the exit code, or TRANSCODE_CANCELLED if it killed the process.
        /// </summary>
        private int ExecuteFfmpeg(string args)
        {
            bool cancelled = false;
            m_outputStream = new StringBuilder(string.Empty);

            Process proc = new Process();
            proc.StartInfo.WorkingDirectory = m_tempDir;
            proc.StartInfo.FileName = m_ffmpegPath;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            // These handlers run on the process's reader threads, so progress events are raised
            // from there while this method waits.
            proc.OutputDataReceived += proc_OutputDataReceived;
            proc.ErrorDataReceived += proc_ErrorDataReceived;
            if (OnTranscoderOutput != null)
            {
                OnTranscoderOutput(this, string.Format("Command Line Started: {0} {1}", proc.StartInfo.FileName,
                                         proc.StartInfo.Arguments));
            }
            proc.Start();
            proc.BeginErrorReadLine();
            proc.BeginOutputReadLine();

            while (!proc.HasExited)
            {
                proc.WaitForExit(100);
                // The kill happens at most once; the loop then continues until the killed process
                // reports that it has exited.
                if (m_worker != null && m_worker.CancellationPending && !proc.HasExited)
                {
                    if (!cancelled)
                    {
                        proc.Kill();
                        cancelled = true;
                    }
                }
            }
            if (OnTranscoderOutput != null)
            {
                OnTranscoderOutput(this, string.Format("Command Line Completed With Code {0}", cancelled ? TRANSCODE_CANCELLED : proc.ExitCode));
            }
            proc.Refresh();
            // Reading stops only after exit, so every line the process wrote has had its chance to
            // reach the handlers.
            proc.CancelErrorRead();
            proc.CancelOutputRead();

            if(OnTranscoderProgress != null && m_xcoderMeasureProgress)
            {
                OnTranscoderProgress(this, 100);
            }


            // The severity follows the process exit code, including for a run killed by
            // cancellation.
            m_logger.CreateLogEntry(proc.ExitCode != 0 ? ErrorSeverity.Critical : ErrorSeverity.Debug,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    (proc.ExitCode != 0) ? string.Format("FFMPEG command line returned {1}{0}Cmdline Args: {2}{0}Output Stream: {3}{0}", Environment.NewLine,
                        proc.ExitCode, args, m_outputStream) :
                    string.Format("FFMPEG command line returned {1}{0}Cmdline Args: {2}{0}", Environment.NewLine,
                        proc.ExitCode, args),
                    (proc.ExitCode != 0) ? "Video Processing Failed" : "Video Processing Succeeded");

            Trace.WriteLine("Transcoder Progress: 100%");
            
            proc.OutputDataReceived -= proc_OutputDataReceived;
            proc.ErrorDataReceived -= proc_ErrorDataReceived;

            // A cancelled run reports TRANSCODE_CANCELLED whatever exit code the killed process
            // left.
            return (cancelled ? TRANSCODE_CANCELLED : proc.ExitCode);

        }

        /// <summary>
        /// ffmpeg writes its banner, stream details and progress lines to standard error, so this
        /// is the handler that normally feeds ParseOutput. Empty lines are skipped.
        /// </summary>
        void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e != null && !string.IsNullOrEmpty(e.Data) )
            {
                ParseOutput(e.Data);
                m_outputStream.Append(e.Data + Environment.NewLine);
            }
        }

        /// <summary>
        /// Same handling as the error stream: parse for progress first, then append the line with a
        /// newline.
        /// </summary>
        private void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e != null && !string.IsNullOrEmpty(e.Data))
            {
                ParseOutput(e.Data);
                m_outputStream.Append(e.Data + Environment.NewLine);
            }
        }
        #endregion

        #region Declarations
        /// <summary>
        /// Carries Transcode arguments into the worker; boxed by RunWorkerAsync and unboxed in
        /// DoWork.
        /// </summary>
        private struct TranscodeParameters
        {
            public string inputFile;
            public string outputFile;
            public FormatType outputType;
            public TranscodeAudioMode audioMode;
            public long videoBitRate;
        }

        /// <summary>
        /// Carries ReplaceAudioStream arguments into the worker.
        /// </summary>
        private struct ReplaceAudioStreamParameters
        {
            public string inputVideo;
            public string inputAudio;
            public string outputVideo;
        }

        /// <summary>
        /// Carries ClipVideo arguments into the worker; times are in seconds.
        /// </summary>
        private struct ClipVideoParameters
        {
            public string inputVideo;
            public string outputVideo;
            public double clipStartTime;
            public double clipLength;
            public TranscodeAudioMode audioMode;
        }

        /// <summary>
        /// Carries ExtractAudio arguments into the worker.
        /// </summary>
        private struct ExtractAudioParameters
        {
            public string inputVideoFile;
            public string outputAudioFile;
        }

        /// <summary>
        /// Carries the image-plus-audio CreateVideoFromImage arguments into the worker.
        /// </summary>
        private struct VideoFromImageParameters
        {
            public string ImageFile;
            public string Audio;
            public string OutputFile;
        }

        /// <summary>
        /// CreateTextOverlayImage tests only for Caption; every other value centres the text band
        /// vertically.
        /// </summary>
        public enum TextOverlayStyle
        {
            Caption,
            Fullscreen
        }

        /// <summary>
        /// ReturnCode holds the ffmpeg exit code or one of the constants below; OutputFile is null
        /// when an exception was caught.
        /// </summary>
        public struct TranscodeResult
        {
            public int ReturnCode;
            public Exception Error;
            public string OutputFile;
        }

        /// <summary>
        /// Returned by ExecuteFfmpeg when it killed the process after a cancellation request;
        /// Transcode does not treat it as an error.
        /// </summary>
        public const int TRANSCODE_CANCELLED = -1;
        /// <summary>
        /// Placed in TranscodeResult.ReturnCode when a worker caught an exception, with the
        /// exception kept in Error.
        /// </summary>
        public const int TRANSCODE_THREW_EXCEPTION = 0xDEAD;
        /// <summary>
        /// Returned by ExecuteFfmpegNoAsync when the process exceeded its time limit.
        /// </summary>
        public const int TRANSCODE_TIMED_OUT = 0xD0A;
        
        /// <summary>
        /// Represents the generic types of video formats that this object can generate.  Intended to link with IANA media type specifications.
        /// </summary>
        public enum FormatType
        {
            /// <summary>
            /// Unknown is first, so it is also the default value of an unset field, such as in a
            /// new StreamInfo.
            /// </summary>
            Unknown, VideoCodec_Copy, MPEG4, MPEG2, MotionJPEG, MotionJPEG_NoPixelFormat, DVD_NTSC, DVD_PAL, H_264, FLASH, 
            MP2_Audio, MP3_Audio, WAV_Audio, PCM_ALAW_Audio, ADPCM_MS, AC3, AAC, MSMPEG4V2, WMV,
            // The media player's further formats: its demuxer choice and its decoder preferences.
            MP4_PLAYER, FLAC_PLAYER, S263, FLV1, S263_FLAC, H263Mpeg4, Mpeg1, Mpeg2Ts,
            // DvdBuilder's names for the DVD-compliant MPEG-2 outputs of its TV format.
            NtscVideo = DVD_NTSC, PalVideo = DVD_PAL, ImageToVobRaw_NTSC = DVD_NTSC, ImageToVobRaw_PAL = DVD_PAL
        };

        /// <summary>
        /// Unknown is first, so a MediaInfo whose "Input" line was not found reports Unknown.
        /// </summary>
        public enum MediaFileType
        {
            Unknown, MPEG, AVI, FLASH, WAV, MOV, Image
        }

        /// <summary>
        /// Nullable fields stay null when GetMediaInfo cannot find or parse them; Streams is always
        /// assigned a list by GetMediaInfo.
        /// </summary>
        public struct MediaInfo
        {
            public MediaFileType FileType;
            public List<StreamInfo> Streams;
            public int? BitRate_kbits;
            public TimeSpan ? Duration;
        }

        public enum StreamType
        {
            Unknown, Video, Audio
        }

        /// <summary>
        /// An immutable width:height pair; ParseStreamInfo fills it from the "DAR" part of a video
        /// stream line.
        /// </summary>
        public class AspectRatio
        {
            public readonly int Width;
            public readonly int Height;

            /// <summary>
            /// Needs exactly two ':'-separated parts: "16:9" gives 16 and 9, a part that does not
            /// parse becomes 0, as in "a:9" giving 0 and 9, and "16:9:1" throws
            /// InvalidDataException.
            /// </summary>
            public static AspectRatio Parse(string aspectString)
            {
                string[] columns = aspectString.Split(new[] { ':' });
                if (columns.Length == 2)
                {
                    int width;
                    int.TryParse(columns[0], out width);
                    int height;
                    int.TryParse(columns[1], out height);
                    return new AspectRatio(width, height);
                }
                throw new InvalidDataException("AspectRatio.Parse - Could not parse input string of " + aspectString);
            }

            public AspectRatio(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public override string ToString()
            {
                return string.Format("{0}:{1}", Width, Height);
            }
        }

        /// <summary>
        /// An immutable pixel size, filled from text such as "720x480"; ToString produces that same
        /// form.
        /// </summary>
        public class ImageSize
        {
            public readonly int Width;
            public readonly int Height;

            /// <summary>
            /// Needs exactly two 'x'-separated parts; a part that does not parse becomes 0, and any
            /// other number of parts throws InvalidDataException.
            /// </summary>
            public static ImageSize Parse(string sizeString)
            {
                string[] columns = sizeString.Split(new[] { 'x' });
                if (columns.Length == 2)
                {
                    int width;
                    int.TryParse(columns[0], out width);
                    int height;
                    int.TryParse(columns[1], out height);
                    return new ImageSize(width, height);
                }
                throw new InvalidDataException("ImageSize.Parse - Could not parse input string of " + sizeString);
            }

            public ImageSize(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public override string ToString()
            {
                return string.Format("{0}x{1}", Width, Height);
            }
        }

        /// <summary>
        /// Each field is null when its part of the stream line was absent or did not parse.
        /// </summary>
        public struct VideoStreamInfo
        {
            public ImageSize ImageSize;
            public AspectRatio AspectRatio;
            public double? FramesPerSecond;
        }

        public struct AudioStreamInfo
        {
            public int? SamplingRate_Hz;
        }

        /// <summary>
        /// VideoInfo is filled only for video streams and AudioInfo only for audio streams; the
        /// other stays at its default.
        /// </summary>
        public struct StreamInfo
        {
            public FormatType FormatType;
            public StreamType StreamType;
            public int? BitRate_kbits;
            public VideoStreamInfo VideoInfo;
            public AudioStreamInfo AudioInfo;
        }

        /// <summary>
        /// Chooses between keeping the input's audio and dropping it; how CopyAudio turns into
        /// ffmpeg options differs between Transcode and ClipVideo.
        /// </summary>
        public enum TranscodeAudioMode
        {
            CopyAudio, RemoveAudio
        }
        #endregion
    }
}
