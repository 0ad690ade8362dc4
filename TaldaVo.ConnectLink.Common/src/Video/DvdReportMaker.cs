/*
 * Builds DVD content for a Job by walking its segments and selected bookmarks and turning slides,
 * videos, autolog videos and optional overview screens into features on a DvdBuilder, with a
 * Transcoder making text overlays, thumbnails and MPEG files. ProcessJob, ProcessJobTitles and
 * FinalizeJob each run one stage on a new BackgroundWorker, whose completion handler raises
 * OnDvdReportComplete; ProcessJobTitles reuses the item total that ProcessJob counted. Progress
 * from the worker tasks, from both transcoders and from the builder's status changes becomes
 * OnDvdReportProgress events built from the shared counters and m_status. Size estimates can be
 * read from the builder's features, and Dispose removes the instance's own temp folder.
 */
#define TRACE

using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Media.Imaging;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.Video
{
	public class DvdReportMaker : IDisposable
	{
		#region public declarations
        /// <summary>
        /// SetDvdReportProgressStatus is called from inside the worker tasks, so the events it
        /// raises arrive on the worker thread.
        /// </summary>
        public delegate void DvdReportProgress(object sender, DvdReportProgressEventArgs args);
        /// <summary>
        /// Raised by backgroundWorker_RunWorkerCompleted when a stage ends; Status is the last
        /// m_status, and Error carries any exception a DoWork handler caught.
        /// </summary>
        public delegate void DvdReportComplete(object sender, DvdReportCompleteEventArgs args);

		/// <summary>
		/// No explicit values are given, so ProcessingJob is 0, and a DvdReportProgressEventArgs
		/// whose Status is never set reports ProcessingJob. GetStatusText has a localized key for
		/// each member except Uninitialized.
		/// </summary>
		public enum DvdReportProgressStatus
		{
			ProcessingJob,
			ProcessingSegment,
			TranscodingSlide,
			TranscodingVideo,
			TranscodingAudio,
            Uninitialized,
			Initialized,
			Cancelled,
			Error,
            ImportingVideoFile,
            VideoFileImported,
            JobProcessed,
            TitlesProcessed,
            RenderingMenuBackgrounds,
            ImportingMenus,
            CalculatingMenus,
            GeneratingMenus,
            MenusCreated,
            CalculatingDvdContents,
            CreatingDvdImage,
            DvdImageCreated
        }
        /// <summary>
        /// Full transcodes media and calls FinalizeContent; Preview appends unformatted image or
        /// source-video features instead, and the transcoder progress handler ignores events while
        /// it is set.
        /// </summary>
        public enum DvdReportMakerMode
        {
            Full,
            Preview
        }

		/// <summary>
		/// A value type, so each handler gets its own copy; TotalProgressPct is derived from
		/// ItemsCompleted, TotalItems and the current transcoder percentage using integer division.
		/// </summary>
		public struct DvdReportProgressEventArgs
		{
			public int ItemsCompleted;
			public int TotalItems;
			public int CurrentItemProgressPct;
			public int TotalProgressPct;
			public DvdReportProgressStatus Status;
		}

		public struct DvdReportCompleteEventArgs
		{
			public DvdReportProgressStatus Status;
			public System.Exception Error;
		}

        /// <summary>
        /// Font passed to every CreateTextOverlayImage call for the job overview, slide captions
        /// and segment intro screens.
        /// </summary>
        public string TextOverlayFontName;
        /// <summary>
        /// Neither leaves the job overview out; Beginning or Both adds it before the segments, End
        /// or Both after them, and any value but Neither adds one item to the progress total.
        /// </summary>
        public DVDOverview OverviewDisplay;
        /// <summary>
        /// Chooses between the Full and Preview branches throughout ProcessJobTask, which sets it
        /// to Preview before it starts building.
        /// </summary>
        public DvdReportMakerMode ReportMakerMode;
        /// <summary>
        /// When true, selected bookmarks in each segment's AutologBookmarks are counted and
        /// appended as autolog features after the segment's videos.
        /// </summary>
        public bool IncludeAutologVideos;
        public long EstimatedDvdBytes;
        /// <summary>
        /// Slide duration in seconds: used for overview and intro screens, as the minimum length of
        /// a slide with audio, and in EstimateSlideSize; ProcessJobTask copies it to the builder's
        /// DefaultSlideLength.
        /// </summary>
        public int SlideLength = 10;
        public Color TextOverlayColor = Color.White;
        public Color TextOverlayBackgroundColor = Color.Black;
        /// <summary>
        /// Before_Slideshows or Both puts a text intro feature before each segment's first slide
        /// and first video; any other value puts the segment's menu bookmark on that first item
        /// itself.
        /// </summary>
        public DVDSegmentOverview SegmentOverviewDisplay = DVDSegmentOverview.Before_Slideshows;
        /// <summary>
        /// Copied to the builder in ProcessJobTask, passed to MixVideoAudio, and used by the size
        /// estimates, which multiply it by 1000 and divide by 8 to get bytes per second; zero or
        /// less switches the estimates to file-size multipliers.
        /// </summary>
        public long VideoBitRate = 6000L;

		/// <summary>
		/// Last status set by a worker task, by a builder status change or by the completion
		/// handler.
		/// </summary>
		public DvdReportProgressStatus Status
		{
			get { return m_status; }
		}

		public string StatusText
		{
			get { return GetStatusText(m_status); }
		}

        /// <summary>
        /// Looks up the localized text for a status through LocaleSelector by key; Uninitialized,
        /// and any integer cast to the enum that matches no member, give an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes"),
        SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static string GetStatusText(DvdReportMaker.DvdReportProgressStatus status)
        {
            string statusText = string.Empty;

            switch (status)
            {
                case DvdReportMaker.DvdReportProgressStatus.CalculatingDvdContents:
                    statusText = LocaleSelector.Instance.Strings["CalculatingDvdContents"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.CalculatingMenus:
                    statusText = LocaleSelector.Instance.Strings["CalculatingDvdMenus"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.Cancelled:
                    statusText = LocaleSelector.Instance.Strings["Cancelled"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.CreatingDvdImage:
                    statusText = LocaleSelector.Instance.Strings["CreatingDvdImage"]; ;
                    break;
                case DvdReportMaker.DvdReportProgressStatus.DvdImageCreated:
                    statusText = LocaleSelector.Instance.Strings["DvdImageCreated"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.Error:
                    statusText = LocaleSelector.Instance.Strings["Error"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.GeneratingMenus:
                    statusText = LocaleSelector.Instance.Strings["GeneratingDvdMenus"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.ImportingMenus:
                    statusText = LocaleSelector.Instance.Strings["ImportingDvdMenus"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.ImportingVideoFile:
                    statusText = LocaleSelector.Instance.Strings["ImportingVideo"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.Initialized:
                    statusText = LocaleSelector.Instance.Strings["Initialized"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.JobProcessed:
                    statusText = LocaleSelector.Instance.Strings["DvdJobProcessed"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.MenusCreated:
                    statusText = LocaleSelector.Instance.Strings["DvdMenusCreated"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.ProcessingJob:
                    statusText = LocaleSelector.Instance.Strings["DvdProcessingJob"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.ProcessingSegment:
                    statusText = LocaleSelector.Instance.Strings["DvdProcessingSession"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.RenderingMenuBackgrounds:
                    statusText = LocaleSelector.Instance.Strings["RenderingDvdMenuBackgrounds"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.TitlesProcessed:
                    statusText = LocaleSelector.Instance.Strings["DvdTitlesProcessed"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.TranscodingAudio:
                    statusText = LocaleSelector.Instance.Strings["DvdPreparingAudio"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.TranscodingSlide:
                    statusText = LocaleSelector.Instance.Strings["DvdPreparingSlide"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.TranscodingVideo:
                    statusText = LocaleSelector.Instance.Strings["DvdPreparingVideo"];
                    break;
                case DvdReportMaker.DvdReportProgressStatus.Uninitialized:
                    statusText = string.Empty;
                    break;
                case DvdReportMaker.DvdReportProgressStatus.VideoFileImported:
                    statusText = LocaleSelector.Instance.Strings["DvdVideoImportComplete"];
                    break;
            }

            return statusText;
        }

        /// <summary>
        /// The builder that collects features; ProcessJobTitlesTask replaces its feature list, and
        /// EstimateFileSizes reads it.
        /// </summary>
        public DvdBuilder DvdBuilder
        {
            get { return m_dvdBuilder; }
        }

        /// <summary>
        /// Features whose FinalizeFeature call threw during the last ProcessJobTitlesTask; the list
        /// is replaced at the start of each run, and its features are left out of the builder's
        /// rebuilt list.
        /// </summary>
        public List<DvdFeature> FailedFeatures
        {
            get { return m_failedFeatures; }
        }
		#endregion

		#region private declarations
		public event DvdReportProgress OnDvdReportProgress;
		public event DvdReportComplete OnDvdReportComplete;

		Job m_job;
		Transcoder m_transcoder;
		DvdBuilder m_dvdBuilder;
        BackgroundWorker m_worker;
		/// <summary>
		/// Progress denominator, counted at the start of ProcessJobTask; the progress events add 9
		/// to it, so their divisor is never below 9.
		/// </summary>
		int m_totalItemsToProcess;
		/// <summary>
		/// Raised as items finish; ProcessJobTitlesTask resets it to the total minus the feature
		/// count before finalizing features.
		/// </summary>
		int m_itemsProcessed;
		/// <summary>
		/// Latest transcoder percentage, capped at 100; each SetDvdReportProgressStatus call resets
		/// it to 0, and the builder status handler reuses whatever value it holds.
		/// </summary>
		int m_lastXcoderProgressPct;
        /// <summary>
        /// Read by Status, StatusText and the completion event; written by the worker tasks, the
        /// builder status handler and the completion handler.
        /// </summary>
        DvdReportProgressStatus m_status;
		/// <summary>
		/// Per-instance folder for overlay images, thumbnails and transcoded MPEG files; Dispose
		/// deletes it with its contents.
		/// </summary>
		string m_tempDir;
		/// <summary>
		/// Set before cleanup starts, so a second Dispose, including the one from the finalizer,
		/// returns at once.
		/// </summary>
		bool m_IsDisposed = false;
        /// <summary>
        /// Culture used to format the inspection date and the segment date and times on overview
        /// screens.
        /// </summary>
        CultureInfo mCulture;
        ClassLogger m_logger = new ClassLogger(LoggingLibrary.VideoTool, "DvdReportMaker");
        List<DvdFeature> m_failedFeatures = new List<DvdFeature>();
		#endregion

		#region ctor, dtor & Dispose
		/// <summary>
		/// Creates the temp folder and both helpers up front, so they exist for the instance's
		/// lifetime; toolsFolder and tempFolderBase go to Transcoder and DvdBuilder as given, not
		/// the GUID folder.
		/// </summary>
		public DvdReportMaker(Job job, string toolsFolder, string tempFolderBase, CultureInfo unitCulture)
		{
			//Set up objects for DvdReportMaker instance
			m_job = job;
            mCulture = unitCulture;
			// The check runs before the temp folder and helpers are created, so a null job leaves
			// nothing behind to dispose.
			if (m_job == null) throw new ArgumentNullException("job");

            // Each instance works in its own GUID subfolder, under tempFolderBase or under a
            // TaldaVoRpt folder in the user temp path. Dispose deletes this folder recursively.
            m_tempDir = Path.Combine(String.IsNullOrEmpty(tempFolderBase) ? Path.Combine(Path.GetTempPath(), "TaldaVoRpt") : tempFolderBase, Guid.NewGuid().ToString());
            if (!Directory.Exists(m_tempDir))
                DirectoryEx.CreateDirectory(m_tempDir);

            m_transcoder = new Transcoder(toolsFolder, tempFolderBase);
			m_dvdBuilder = new DvdBuilder(toolsFolder, tempFolderBase);

            // Builder status changes are turned into the builder-stage statuses by
            // m_dvdBuilder_OnStatusChanged.
            m_dvdBuilder.OnStatusChanged += new DvdBuilder.StatusChangedEvent(m_dvdBuilder_OnStatusChanged);

			//Map event handlers to child events
			m_transcoder.OnTranscoderProgress += new Transcoder.TranscoderProgressEvent(m_transcoder_OnTranscoderProgress);
			// The builder's own transcoder reports to the same handler as m_transcoder, so
			// progress from either reaches OnDvdReportProgress.
			m_dvdBuilder.Transcoder.OnTranscoderProgress += new Transcoder.TranscoderProgressEvent(m_transcoder_OnTranscoderProgress);
		}

		/// <summary>
		/// Runs Dispose from the finalizer when the caller never disposed the instance.
		/// </summary>
		~DvdReportMaker()
		{
			Dispose();
		}

		/// <summary>
		/// Any exception inside the try, such as an IOException from the folder delete, ends
		/// cleanup quietly, and the steps after the failing one are skipped.
		/// </summary>
		public void Dispose()
		{
			if (m_IsDisposed) return;

			m_IsDisposed = true;
			//Unmap event handlers to child events
			try
			{
                // Handlers come off before the children are disposed, so events raised during
                // their disposal do not reach this instance.
                m_dvdBuilder.OnStatusChanged -= new DvdBuilder.StatusChangedEvent(m_dvdBuilder_OnStatusChanged);
                m_transcoder.OnTranscoderProgress -= new Transcoder.TranscoderProgressEvent(m_transcoder_OnTranscoderProgress);
				if (m_dvdBuilder.Transcoder != null) m_dvdBuilder.Transcoder.OnTranscoderProgress -= new Transcoder.TranscoderProgressEvent(m_transcoder_OnTranscoderProgress);

				//Cleanup child objects
				m_dvdBuilder.Dispose();
				// Nulled fields make CancelProcessJob skip the builder after disposal.
				m_dvdBuilder = null;
				m_transcoder.Dispose();
				m_transcoder = null;

				//Delete temporary files
				Directory.Delete(m_tempDir, true);
			}
            catch (Exception) { }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Stops a running stage three ways: asks the builder to cancel finalizing, flags the
		/// worker so the tasks return with Cancelled at their next check, and ends matching ffmpeg
		/// processes.
		/// </summary>
		public void CancelProcessJob()
		{
			//Cancel any subprocess
            if (m_dvdBuilder != null)
            {
                m_dvdBuilder.CancelFinalize();
            }
			if (m_worker != null)
			{
                // CancelAsync only sets CancellationPending; the tasks poll it between items, so a
                // transcode already running continues unless its process is ended below.
                m_worker.CancelAsync();
			}
            // Every running ffmpeg started from the transcoders' tool path is ended; one that
            // another program runs is left. Failures, such as a process that has already exited
            // or whose module can't be read, are ignored.
            foreach (System.Diagnostics.Process proc in Process.GetProcesses().Where(proc => proc.ProcessName.ToLowerInvariant() == "ffmpeg"))
            {
                try
                {
                    if (string.Equals(proc.MainModule.FileName, Path.GetFullPath(Transcoder.ToolPath), StringComparison.OrdinalIgnoreCase))
                        proc.Kill();
                }
                catch { }
            }
		}

        //Estimates the file sizes for source files (only MPEG files can be estimated at this time)
		public long EstimateFileSizes()
		{
			// Each feature's FormattedVideoSize is overwritten with its new estimate while the
			// total is summed; an empty feature list gives 0.
			long dvdBytes = 0;
			int i = 0;
			//Get video size
			while (i < DvdBuilder.Features.Count)
			{
				var dvdVids = DvdBuilder.Features[i++];
				//Add estimated size to total
				dvdBytes += dvdVids.FormattedVideoSize = (GetVideoSize(dvdVids));
			}
			//Return total of all video files in task
			return dvdBytes;
		}

        //Estimates one source file
		public long GetVideoSize(DvdFeature feature)
		{
            // A missing source file, or a format other than the three handled, estimates as 0.
            long estimatedSize = 0;

			if (File.Exists(feature.SourceFile))
			{

				switch (feature.Format)
				{
					// DvdVideo sources are counted at their file size unchanged.
					case DvdFeatureFormat.DvdVideo:
						FileInfo fi = new FileInfo(feature.SourceFile);
						estimatedSize = fi.Length;
						break;
					case DvdFeatureFormat.Video:
						// size will be changed based on transcode results
						estimatedSize = EstimateTranscodedVideoSize(feature.SourceFile);
						break;
					case DvdFeatureFormat.Image:
						estimatedSize = EstimateSlideSize(feature.SourceFile);
						break;
				}
			}

            return estimatedSize;
		}

		/// <summary>
		/// Uses the media duration when known: whole seconds times VideoBitRate times 1000, over 8.
		/// For 90.6 s at 6000 the cast truncates to 90 first, giving 90 * 6,000,000 / 8 =
		/// 67,500,000 bytes. Without a duration, or with a bit rate of zero or less, the source
		/// file length is scaled by a format multiplier.
		/// </summary>
		public long EstimateTranscodedVideoSize(string videoPath)
		{
			var xcodeinfo = m_transcoder.GetMediaInfo(videoPath);

			if (xcodeinfo.Duration.HasValue && VideoBitRate > 0)
			{
				return ((long)xcodeinfo.Duration.Value.TotalSeconds * (VideoBitRate * 1000)) / 8;
			}
			else
			{
				double expansionMultiplier;

				var vidFormat = m_transcoder.GetFormatType(videoPath);

				// MotionJPEG sources, with or without a pixel format, get the larger multiplier,
				// and any other format the smaller one; a 10,000,000-byte MotionJPEG file
				// estimates as 30,200,000 bytes.
				if (vidFormat == Transcoder.FormatType.MotionJPEG || vidFormat == Transcoder.FormatType.MotionJPEG_NoPixelFormat)
					expansionMultiplier = 3.02;
				else
					expansionMultiplier = 2.34;
				FileInfo fi = new FileInfo(videoPath);
				return (long)(expansionMultiplier * fi.Length);
			}
		}

		/// <summary>
		/// With a positive bit rate the image file is ignored: 10 s at 6000 gives 10 * 6,000,000 /
		/// 8 = 7,500,000 bytes. Otherwise the image file length is scaled by a multiplier chosen by
		/// SlideLength.
		/// </summary>
		public long EstimateSlideSize(string imgPath)
		{
			if (VideoBitRate > 0)
			{
				return (SlideLength * (VideoBitRate * 1000)) / 8;
			}
			double expansionMultiplier = 0.0;

			// Lengths 1 to 15 use fixed multipliers; for example 3 s on a 200,000-byte image gives
			// 17.17 * 200,000 = 3,434,000 bytes.
			switch (SlideLength)
			{
				case 1:
					expansionMultiplier = 6.50;
					break;
				case 2:
					expansionMultiplier = 10.80;
					break;
				case 3:
					expansionMultiplier = 17.17;
					break;
				case 4:
					expansionMultiplier = 21.47;
					break;
				case 5:
					expansionMultiplier = 27.83;
					break;
				case 6:
					expansionMultiplier = 32.13;
					break;
				case 7:
					expansionMultiplier = 38.50;
					break;
				case 8:
					expansionMultiplier = 42.80;
					break;
				case 9:
					expansionMultiplier = 49.17;
					break;
				case 10:
					expansionMultiplier = 53.47;
					break;
				case 11:
					expansionMultiplier = 59.83;
					break;
				case 12:
					expansionMultiplier = 64.13;
					break;
				case 13:
					expansionMultiplier = 70.50;
					break;
				case 14:
					expansionMultiplier = 74.80;
					break;
				case 15:
					expansionMultiplier = 81.16;
					break;
				// Other lengths scale linearly: 20 s gives a multiplier of 108.2, and 0 gives 0.
				default:
					expansionMultiplier = 5.41 * (double)SlideLength;
					break;
			}
			FileInfo fi = new FileInfo(imgPath);
			return (long)(expansionMultiplier * fi.Length);

		}
		#endregion

		/// <summary>
		/// Starts the build stage on a new worker, replacing m_worker; the completion handler later
		/// raises OnDvdReportComplete.
		/// </summary>
		public void ProcessJob()
		{
            m_worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            m_worker.DoWork += new DoWorkEventHandler(processJobWorker_DoWork);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            m_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts per-feature finalizing; its progress numbers rely on m_totalItemsToProcess from
        /// an earlier ProcessJob run.
        /// </summary>
        public void ProcessJobTitles()
        {
            m_worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            m_worker.DoWork += new DoWorkEventHandler(processJobTitlesWorker_DoWork);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            m_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts FinalizeContent on a new worker; a failure comes back as the completion event's
        /// Error.
        /// </summary>
        public void FinalizeJob()
        {
            m_worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            m_worker.DoWork += new DoWorkEventHandler(finalizeJobWorker_DoWork);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            m_worker.RunWorkerAsync();
        }

        #region Private Methods

        /// <summary>
        /// Finalizes each feature in the builder's list and replaces the list with the returned
        /// features. A feature whose FinalizeFeature call throws is logged and kept in
        /// m_failedFeatures instead of the new list, and the loop goes on. Exceptions outside that
        /// per-feature catch are logged and rethrown wrapped in an ApplicationException.
        /// </summary>
        public void ProcessJobTitlesTask(BackgroundWorker owningWorker)
        {
            try
            {
                List<DvdFeature> tempVideos = new List<DvdFeature>();
                m_failedFeatures = new List<DvdFeature>();
                // Progress resumes after the items ProcessJob counted that are not features here:
                // a total of 12 with 8 features starts the count at 4, and it reaches 12 when all
                // are done.
                m_itemsProcessed = m_totalItemsToProcess - m_dvdBuilder.Features.Count;
                foreach (var dvdVids in m_dvdBuilder.Features)
                {
                    SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingVideo);
                    try
                    {
                        // The returned feature, not the one passed in, goes into the new list.
                        var titledVids = m_dvdBuilder.FinalizeFeature(dvdVids);
                        tempVideos.Add(titledVids);
                    }
                    catch(Exception ex)
                    {
                        m_logger.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, string.Format("Exception occurred finalizing.  Feature is {0}.", dvdVids), "Error occurred processing video.");
                        m_failedFeatures.Add(dvdVids);
                    }
                    // Cancellation is checked after each feature; returning here leaves the
                    // builder's list unchanged, since it is only replaced below.
                    if (owningWorker != null && owningWorker.CancellationPending)
                    {
                        SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                        return;
                    }
                    m_itemsProcessed++;
                }
                // Changing the list inside the foreach above would break its enumeration, so the
                // swap waits until the loop ends and runs under a lock on the list itself.
                lock (m_dvdBuilder.Features)
                {
                    m_dvdBuilder.Features.Clear();

                    foreach (var dvdFeaturePair in tempVideos)
                    {
                        m_dvdBuilder.Features.Add(dvdFeaturePair);
                    }
                }

                if (m_failedFeatures.Count > 0)
                {
                    // This is so we can exclude the failed features in the case of 'Overview' or 'Both'
                    // for displaying an overview.
                    m_dvdBuilder.CreateMenu();
                }
                // Reported only when no exception escaped and no cancellation returned early.
                SetDvdReportProgressStatus(DvdReportProgressStatus.TitlesProcessed);
            }
            catch (Exception ex)
            {
                var ax = new ApplicationException("DvdReportMaker.ProcessJobTitlesTask - An exception occurred processing media for DVD.", ex);
                m_logger.CreateLogEntry(ex, "DvdReportMaker.ProcessJobTitlesTask", "An exception occurred in ProcessJobTitlesTask", "There was a problem creating your DVD video content.");
                throw ax;
            }
        }

        /// <summary>
        /// Runs the builder's FinalizeContent; the wrapping exception is what gets logged and
        /// rethrown, and the DoWork handler stores it as the result.
        /// </summary>
        private void FinalizeJobTask()
        {
            try
            {
                m_dvdBuilder.FinalizeContent(true);
            }
            catch (Exception ex)
            {
                var ax = new ApplicationException("DvdReportMaker.FinalizeJobTask - An exception occurred finalizing DVD content.", ex);
                m_logger.CreateLogEntry(ax, "DvdReportMaker.FinalizeJobTask", "An exception occurred in FinalizeJobTask", "There was a problem creating your DVD image.");
                throw ax;
            }
        }
        /// This background task method does the actual processing of the job.
        /// It will be executed in a separate worker thread.
        private void ProcessJobTask(BackgroundWorker thisWorker)
        {
            try
            {
                // Fallback thumbnail, loaded from the GUI assembly's WPF pack resource, for any
                // bookmark whose own image file was not written.
                Uri imageuri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg");
                BitmapImage bi = new BitmapImage(imageuri);
                Bitmap imageUnavailableThumb = Utilities.BitmapSourceToBitmap(bi);

                // The mode is set to Preview for this run, so the checks below append unformatted
                // image and source-video features instead of transcoding, and the FinalizeContent
                // call at the end is passed over.
                ReportMakerMode = DvdReportMakerMode.Preview;

                // The builder gets the slide length and bit rate before any feature is appended.
                m_dvdBuilder.DefaultSlideLength = SlideLength;
                m_dvdBuilder.VideoBitRate = VideoBitRate;

                //Calculate the number of items to process
                m_totalItemsToProcess = 0;
                // This first pass only counts: one per selected bookmark, one more for each
                // non-video bookmark whose audio file exists, one per selected autolog bookmark
                // when autologs are included, and one each for the video and slideshow intros
                // under Before_Slideshows or Both. A segment with two selected slides, one with
                // audio, and one video under Both counts 3 + 1 + 1 + 1 = 6.
                foreach (Segment seg in m_job.Segments)
                {
                    bool bIncludeIntroSlide = false;
                    bool bIncludeIntroVideo = false;
                    foreach (Bookmark selBook in seg.Bookmarks)
                    {
                        if (selBook.IsSelected)
                        {
                            m_totalItemsToProcess++;

                            // Type is compared lower-cased, and any type other than video counts
                            // as a slide in this pass.
                            if (selBook.Type.ToLower() == "video")
                            {
                                if (SegmentOverviewDisplay == DVDSegmentOverview.Before_Slideshows || SegmentOverviewDisplay == DVDSegmentOverview.Both)
                                {
                                    bIncludeIntroVideo = true;
                                }
                            }

                            //If it's not video, it's from a slideshow
                            if (selBook.Type.ToLower() != "video")
                            {
                                if (SegmentOverviewDisplay == DVDSegmentOverview.Before_Slideshows || SegmentOverviewDisplay == DVDSegmentOverview.Both)
                                {
                                    bIncludeIntroSlide = true;
                                }

                                //If there is an audio file, increment number of items to process
                                if (!string.IsNullOrEmpty(selBook.AudioFilePath) && File.Exists(selBook.AudioFilePath))
                                {
                                    m_totalItemsToProcess++;
                                }
                            }
                        }
                    }

                    if (this.IncludeAutologVideos)
                    {
                        foreach (Bookmark selAutologBook in seg.AutologBookmarks)
                        {
                            if (selAutologBook.IsSelected)
                            {
                                m_totalItemsToProcess++;
                            }
                        }
                    }

                    // Each intro is counted once per segment, however many items follow it.
                    if (bIncludeIntroVideo == true)
                        m_totalItemsToProcess++;
                    if (bIncludeIntroSlide == true)
                        m_totalItemsToProcess++;
                }
                //If we are adding the report overview to the disc, increment number of items to process
                if (OverviewDisplay != TaldaVo.ConnectLink.Common.DVDOverview.Neither)
                {
                    m_totalItemsToProcess++;
                }

                // With nothing selected and no overview, the task stops at Initialized without
                // touching the builder, and the completion event then reports Initialized with no
                // error.
                if (m_totalItemsToProcess == 0)
                {
                    SetDvdReportProgressStatus(DvdReportProgressStatus.Initialized);
                    return;
                }

                //Signal that we're starting up the report creation process
                SetDvdReportProgressStatus(DvdReportProgressStatus.ProcessingJob);

                // This and the later checks return with Cancelled set; no DoWork handler sets
                // e.Cancel, so the completion handler passes that Cancelled status on.
                if (thisWorker != null && thisWorker.CancellationPending)
                {
                    SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                    return;
                }

                int segNum = 0;

                //Create the base build string for menu overview
                StringBuilder sbReportOverview = new StringBuilder();

                // Overview text: job name, customer company and name, street, then city and state
                // on one line, each added only when present.
                if (!string.IsNullOrEmpty(m_job.JobName)) sbReportOverview.AppendLine(m_job.JobName);
                if (!string.IsNullOrEmpty(m_job.Customer.Company)) sbReportOverview.AppendLine(m_job.Customer.Company);
                if (!string.IsNullOrEmpty(m_job.Customer.FullName)) sbReportOverview.AppendLine(m_job.Customer.FullName);
                if (!string.IsNullOrEmpty(m_job.Location.Street)) sbReportOverview.AppendLine(m_job.Location.Street);
                if (!string.IsNullOrEmpty(m_job.Location.City)) sbReportOverview.Append(m_job.Location.City);
                // A missing state still ends the city line, so the blank line below follows either
                // way.
                if (!string.IsNullOrEmpty(m_job.Location.State))
                {
                    sbReportOverview.Append(", ");
                    sbReportOverview.AppendLine(m_job.Location.State);
                }
                else
                {
                    sbReportOverview.AppendLine("");
                }
                sbReportOverview.AppendLine("");
                // The inspector line appears when either the trimmed name or the company is
                // non-empty, with the company after a comma.
                if (!string.IsNullOrEmpty(m_job.Inspector.FullName.Trim()) | !string.IsNullOrEmpty(m_job.Inspector.Company))
                {
                    sbReportOverview.AppendLine(LocaleSelector.Instance.Strings["Inpsector Information:"]);
                    if (!string.IsNullOrEmpty(m_job.Inspector.FullName))
                    {
                        sbReportOverview.Append(m_job.Inspector.FullName);
                    }
                    if (!string.IsNullOrEmpty(m_job.Inspector.Company))
                    {
                        sbReportOverview.Append(", " + m_job.Inspector.Company);
                    }
                    sbReportOverview.AppendLine();
                }
                // The start time is formatted with the unit culture, so the date follows that
                // culture's layout.
                sbReportOverview.AppendLine(String.Format(mCulture, "{0} {1}", LocaleSelector.Instance.Strings["Inspection Date:"], m_job.StartTime));
                if (!string.IsNullOrEmpty(m_job.Description)) sbReportOverview.AppendLine(LocaleSelector.Instance.Strings["Inspection Purpose:"] + " " + m_job.Description);

                SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingSlide);

                if (thisWorker != null && thisWorker.CancellationPending)
                {
                    SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                    return;
                }

                //Add job overview to menu
                string overviewIntroductionVideo = null;
                // Both paths stay null when OverviewDisplay is Neither, which the end-overview
                // step checks.
                string overviewIntroductionImageFile = null;
                if (OverviewDisplay != TaldaVo.ConnectLink.Common.DVDOverview.Neither)
                {
                    //The intro video for the Overview
                    overviewIntroductionImageFile = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".jpg");
                    // Each temp file gets a fresh GUID name in m_tempDir, so files from different
                    // items do not share a name.
                    overviewIntroductionVideo = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");

                    // The overview text is drawn full-screen over the builder's menu background
                    // image.
                    m_transcoder.CreateTextOverlayImage(this.DvdBuilder.MenuBackgroundImagePath, overviewIntroductionImageFile, sbReportOverview.ToString(),
                        TextOverlayFontName, 20,
                        TextOverlayColor,
                        TextOverlayBackgroundColor,
                        30,
                        Transcoder.TextOverlayStyle.Fullscreen);

                    SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingVideo);
                    // Only Full mode turns the overview image into an NTSC video of SlideLength
                    // seconds; Preview uses the image itself as the feature.
                    if (ReportMakerMode == DvdReportMakerMode.Full)
                    {
                        m_transcoder.CreateVideoFromImage(overviewIntroductionImageFile, overviewIntroductionVideo, Transcoder.FormatType.DVD_NTSC, SlideLength);
                    }
                    // The overview item is counted here whether it goes at the beginning, the end
                    // or both.
                    m_itemsProcessed++;

                    // The same overview image and video are appended again after the segments for
                    // End or Both.
                    if (OverviewDisplay == TaldaVo.ConnectLink.Common.DVDOverview.Beginning || OverviewDisplay == TaldaVo.ConnectLink.Common.DVDOverview.Both)
                    {
                        DvdFeature df = ReportMakerMode == DvdReportMakerMode.Full ?
                        m_dvdBuilder.AppendFeature(overviewIntroductionVideo, DvdFeatureType.Video, -1, overviewIntroductionImageFile, null, m_job) :
                        m_dvdBuilder.AppendUnformattedFeature(overviewIntroductionImageFile, DvdFeatureType.Video, -1, DvdFeatureFormat.Image, overviewIntroductionImageFile, null, m_job);
                        // The menu bookmark shows the overview image when it was written, or the
                        // fallback thumbnail otherwise.
                        var introBookmark = new DvdBookmark(LocaleSelector.Instance.Strings["JobOverview"], new DvdBookmark.DvdTimeMark(0, 0), File.Exists(overviewIntroductionImageFile) ? new Bitmap(overviewIntroductionImageFile) : imageUnavailableThumb, overviewIntroductionImageFile);
                        df.Bookmarks.Add(introBookmark);
                    }
                }

                //Add each [selected] session to the report
                foreach (Segment seg in m_job.Segments)
                {
                    // Cancellation is checked before each segment and before each bookmark in the
                    // passes below.
                    if (thisWorker != null && thisWorker.CancellationPending)
                    {
                        SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                        return;
                    }

                    StringBuilder sbSegmentOverview = new StringBuilder();

                    SetDvdReportProgressStatus(DvdReportProgressStatus.ProcessingSegment);

                    // True until the segment's first selected slide is handled; that slide, or its
                    // intro, carries the segment's menu bookmark.
                    bool bFirstSlide = true;

                    if (!string.IsNullOrEmpty(seg.SegmentPurpose)) sbSegmentOverview.AppendLine(LocaleSelector.Instance.Strings["Purpose:"] + " " + seg.SegmentPurpose);
                    if (!string.IsNullOrEmpty(seg.SegmentRecommendedAction)) sbSegmentOverview.AppendLine(LocaleSelector.Instance.Strings["Recommended Action:"] + " " + seg.SegmentRecommendedAction);
                    if (!string.IsNullOrEmpty(seg.SegmentQuote)) sbSegmentOverview.AppendLine(LocaleSelector.Instance.Strings["Quote:"] + " " + seg.SegmentQuote);
                    if (!string.IsNullOrEmpty(seg.SegmentSummary)) sbSegmentOverview.AppendLine(LocaleSelector.Instance.Strings["Summary:"] + " " + seg.SegmentSummary);

                    // Ends the segment text with the short date and the short start and end times
                    // in the unit culture.
                    sbSegmentOverview.AppendFormat(mCulture, "{0:d} {1:t}-{2:t}", seg.StartTime, seg.StartTime, seg.EndTime);

                    //If the segment is a section where any videos were taken we need to
                    //create an overview page with the section notes on it. 
                    //Add each [selected] bookmark to the report
                    //-----------------------------------
                    foreach (Bookmark selBook in seg.Bookmarks)
                    {
                        if (thisWorker != null && thisWorker.CancellationPending)
                        {
                            SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                            return;
                        }

                        // Second pass handles slides: selected bookmarks whose type is neither
                        // video nor autolog, in bookmark order.
                        if (selBook.IsSelected && selBook.Type.ToLower() != "video" && selBook.Type.ToLower() != "autolog")
                        {
                            SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingSlide);
                            //Create the file name for the segment and transcode process to create
                            //the image using the file name

                            //Transcode and add the video file.
                            if (string.IsNullOrEmpty(selBook.ImageFilePath))
                            {
                                // A missing or empty image path throws, ending the whole task
                                // through the outer catch instead of skipping the slide.
                                throw new System.AccessViolationException("DvdReportMaker.ProcessJob: ImageFilePath is empty or null.");
                            }
                            if (!File.Exists(selBook.ImageFilePath))
                            {
                                throw new System.AccessViolationException("DvdReportMaker.ProcessJob: File " + selBook.ImageFilePath + " does not exist.");
                            }
                            string transcodedSlide = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");
                            // The slide source is the bookmark image unless a note is present, in
                            // which case a caption overlay copy in the temp folder is used.
                            var textSourceSlide = selBook.ImageFilePath;

                            //Add the optional slide note text overlay
                            if (!string.IsNullOrEmpty(selBook.Note))
                            {
                                textSourceSlide = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".jpg");

                                m_transcoder.CreateTextOverlayImage(selBook.ImageFilePath, textSourceSlide, selBook.Note,
                                    TextOverlayFontName, 20,
                                    TextOverlayColor,
                                    TextOverlayBackgroundColor,
                                    30,
                                    Transcoder.TextOverlayStyle.Caption);
                            }

                            // With audio present in Full mode the slide lasts at least as long as
                            // the audio: SlideLength 10 with 14.7 s of audio gives 14 s, since the
                            // cast truncates, while 6 s of audio keeps 10.
                            int vidLen = SlideLength;
                            if (!string.IsNullOrEmpty(selBook.AudioFilePath) && File.Exists(selBook.AudioFilePath) && ReportMakerMode == DvdReportMakerMode.Full)
                            {
                                var audioLength = m_transcoder.GetDuration(selBook.AudioFilePath);
                                if (vidLen < audioLength.TotalSeconds)
                                {
                                    vidLen = (int)audioLength.TotalSeconds;
                                }

                                // The still video is made in NTSC, then mixed with the audio in
                                // NTSC or PAL as the builder's DvdTvFormat selects.
                                m_transcoder.CreateVideoFromImage(textSourceSlide, transcodedSlide, Transcoder.FormatType.DVD_NTSC, vidLen);

                                SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingAudio);

                                //Transcode and add the audio file
                                var formattedAudio = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");
                                m_transcoder.MixVideoAudio(transcodedSlide,
                                    selBook.AudioFilePath,
                                    DvdBuilder.DvdTvFormat == DvdTvFormat.NTSC ? Transcoder.FormatType.DVD_NTSC : Transcoder.FormatType.DVD_PAL,
                                    formattedAudio,
                                    VideoBitRate
                                    );
                                if (!File.Exists(formattedAudio))
                                {
                                    throw new System.AccessViolationException("DvdReportMaker.ProcessJob: File " + formattedAudio + " does not exist.");
                                }
                                // The mixed file replaces the silent one as the feature's video,
                                // and the audio item counted in the first pass is marked done just
                                // after.
                                transcodedSlide = formattedAudio;

                                m_itemsProcessed++;
                            }

                            //IF SEGMENT OVERVIEW is ON, then slip a segment title slide into the slideshow/video list.
                            if (bFirstSlide)
                            {
                                var segSlide = new Bitmap(selBook.ImageFilePath);
                                // The segment's menu entry is titled with the segment title and
                                // the localized slideshow word, and shows the first slide's image.
                                var introBookmark = new DvdBookmark(seg.SegmentTitle + " " + LocaleSelector.Instance.Strings["DVDSlideshow"], new DvdBookmark.DvdTimeMark(0, 0), segSlide, selBook.ImageFilePath);
                                // With segment overviews on, a full-screen intro screen with the
                                // segment text is appended first and takes the bookmark; the slide
                                // itself follows without one.
                                if (SegmentOverviewDisplay == DVDSegmentOverview.Before_Slideshows || SegmentOverviewDisplay == DVDSegmentOverview.Both)
                                {
                                    var overlayText = string.IsNullOrEmpty(seg.SegmentTitle) ? LocaleSelector.Instance.Strings["DVDSlideshow"] + Environment.NewLine + sbSegmentOverview.ToString() : seg.SegmentTitle + " " + LocaleSelector.Instance.Strings["DVDSlideshow"] + Environment.NewLine + sbSegmentOverview.ToString();
                                    var textFilePathBefore = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".jpg");
                                    var transcodingIntroBefore = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");

                                    m_transcoder.CreateTextOverlayImage(selBook.ImageFilePath,
                                        textFilePathBefore,
                                        overlayText,
                                        TextOverlayFontName, 20,
                                        TextOverlayColor,
                                        TextOverlayBackgroundColor,
                                        30,
                                        Transcoder.TextOverlayStyle.Fullscreen);

                                    if (ReportMakerMode == DvdReportMakerMode.Full)
                                    {
                                        m_transcoder.CreateVideoFromImage(textFilePathBefore, transcodingIntroBefore, Transcoder.FormatType.DVD_NTSC, SlideLength);

                                        m_dvdBuilder.AppendFeature(transcodingIntroBefore, DvdFeatureType.SegmentSlideIntro, segNum, textFilePathBefore, null, seg).Bookmarks.Add(introBookmark);
                                    }
                                    else
                                    {
                                        m_dvdBuilder.AppendUnformattedFeature(textFilePathBefore, DvdFeatureType.SegmentSlideIntro, segNum, DvdFeatureFormat.Image, textFilePathBefore, null, null, seg).Bookmarks.Add(introBookmark);
                                    }
                                    // Counts the slideshow intro item from the first pass.
                                    m_itemsProcessed++;
                                    if (ReportMakerMode == DvdReportMakerMode.Full)
                                    {
                                        m_dvdBuilder.AppendFeature(transcodedSlide, DvdFeatureType.SegmentSlide, segNum, textSourceSlide, selBook.ThumbImageFileSource, selBook);
                                    }
                                    else
                                    {
                                        m_dvdBuilder.AppendUnformattedFeature(textSourceSlide, DvdFeatureType.SegmentSlide, segNum, DvdFeatureFormat.Image, textSourceSlide, selBook.ThumbImageFileSource, selBook.AudioFilePath, selBook);
                                    }
                                }
                                else
                                {
                                    // With segment overviews off, the first slide's own feature
                                    // carries the segment bookmark.
                                    if (ReportMakerMode == DvdReportMakerMode.Full)
                                    {
                                        DvdFeature df = m_dvdBuilder.AppendFeature(transcodedSlide, DvdFeatureType.SegmentSlide, segNum, textSourceSlide, selBook.ThumbImageFileSource, selBook);
                                        df.Bookmarks.Add(introBookmark);
                                    }
                                    else
                                    {
                                        DvdFeature df = m_dvdBuilder.AppendUnformattedFeature(textSourceSlide, DvdFeatureType.SegmentSlide, segNum, DvdFeatureFormat.Image, textSourceSlide, selBook.ThumbImageFileSource, selBook.AudioFilePath, selBook);
                                        df.Bookmarks.Add(introBookmark);
                                    }
                                }

                                bFirstSlide = false;
                            }
                            else
                            {
                                // Later slides are appended without a bookmark of their own.
                                if (ReportMakerMode == DvdReportMakerMode.Full)
                                {
                                    DvdFeature df = m_dvdBuilder.AppendFeature(transcodedSlide, DvdFeatureType.SegmentSlide, segNum, textSourceSlide, selBook.ThumbImageFileSource, selBook);
                                }
                                else
                                {
                                    DvdFeature df = m_dvdBuilder.AppendUnformattedFeature(textSourceSlide, DvdFeatureType.SegmentSlide, segNum, DvdFeatureFormat.Image, textSourceSlide, selBook.ThumbImageFileSource, selBook.AudioFilePath, selBook);
                                }
                            }
                            File.Delete(transcodedSlide);
                        }
                    }
                    //Add each [selected] video to the report
                    //Inserts intro video when previous if statement runs only once
                    var insert = true;
                    // Third pass handles selected video bookmarks; the first usable one gets the
                    // segment's video intro or bookmark, tracked by insert.
                    foreach (Bookmark selBook in seg.Bookmarks)
                    {
                        if (thisWorker != null && thisWorker.CancellationPending)
                        {
                            SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                            return;
                        }

                        if (selBook.IsSelected && selBook.Type.ToLower() == "video")
                        {
                            var vidfile = selBook.MediaFileInfo as VideoFileInfo;
                            // Videos with no VideoFileInfo, zero duration or no video stream are
                            // logged and skipped, but still counted as processed so the item count
                            // keeps pace with the total.
                            if (vidfile == null || vidfile.Duration == TimeSpan.Zero || vidfile.VideoStreams.Count == 0)
                            {
                                m_logger.CreateLogEntry(ErrorSeverity.Caution, "DvdReportMaker.ProcessJobTask", "Skipping video " + selBook.VideoFilePath, "Skipping bad video");
                                m_itemsProcessed++;
                                continue;
                            }
                            SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingVideo);

                            //Transcode and add the video file.
                            if (string.IsNullOrEmpty(selBook.VideoFilePath))
                            {
                                throw new System.AccessViolationException("DvdReportMaker.ProcessJob: VideoFilePath is empty or null.");
                            }

                            if (!File.Exists(selBook.VideoFilePath))
                            {
                                throw new System.AccessViolationException("DvdReportMaker.ProcessJob: File " + selBook.VideoFilePath + " does not exist.");
                            }
                            // Full mode transcodes to NTSC MPEG here; Preview keeps the source
                            // path for the feature.
                            var transcodedVid = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");
                            if (ReportMakerMode == DvdReportMakerMode.Full)
                            {
                                m_transcoder.Transcode(selBook.VideoFilePath, transcodedVid, Transcoder.FormatType.DVD_NTSC);
                            }
                            m_itemsProcessed++;

                            //Create a thumbnail from the frame at the 0 second mark.
                            string thumbFilePathVid = Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()) + ".jpg";
                            // A frame at 0 seconds becomes the feature thumbnail, and a 150x100
                            // copy of it, or of the fallback image when no frame was written, is
                            // used for the menu bookmark.
                            m_transcoder.CreateImageFromVideo(selBook.VideoFilePath, thumbFilePathVid, 0);

                            //Returns the temporary bitmap saved to the temp directory
                            Bitmap thumbTemporaryVid = File.Exists(thumbFilePathVid) ? new Bitmap(thumbFilePathVid) : imageUnavailableThumb;
                            // ThumbnailCallback returns false, so GetThumbnailImage is never told
                            // to abort.
                            Image.GetThumbnailImageAbort callback2 = ThumbnailCallback;
                            var thumbXcodedVid = thumbTemporaryVid.GetThumbnailImage(150, 100, callback2, System.IntPtr.Zero);
                            //Here the intro video is added
                            if (insert)
                            {
                                //Use the new AdditionalSlideText file when introducing the segment video overlay
                                //Check the SegmentOverviewDisplay property to see if the user wants the video segment
                                //overview (which is raised to a slideshow now anyway)
                                if (SegmentOverviewDisplay == DVDSegmentOverview.Before_Slideshows || SegmentOverviewDisplay == DVDSegmentOverview.Both)
                                {
                                    // The video intro text is drawn over the first frame instead
                                    // of the menu background, with the segment title and localized
                                    // video word above the segment text; the intro item is counted
                                    // once both features are appended.
                                    var overlayText = string.IsNullOrEmpty(seg.SegmentTitle) ? LocaleSelector.Instance.Strings["DVDVideo"] + Environment.NewLine + sbSegmentOverview.ToString() :
                                        ((seg.SegmentTitle + " " + LocaleSelector.Instance.Strings["DVDVideo"]) + Environment.NewLine + sbSegmentOverview.ToString());

                                    var textFilePathBefore = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".jpg");
                                    var transcodingIntroBefore = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");

                                    m_transcoder.CreateTextOverlayImage(thumbFilePathVid, textFilePathBefore,
                                        overlayText, TextOverlayFontName, 20,
                                        TextOverlayColor,
                                        TextOverlayBackgroundColor,
                                        30,
                                        Transcoder.TextOverlayStyle.Fullscreen);

                                    if (ReportMakerMode == DvdReportMakerMode.Full)
                                    {
                                        m_transcoder.CreateVideoFromImage(textFilePathBefore, transcodingIntroBefore, Transcoder.FormatType.DVD_NTSC, SlideLength);
                                        DvdBookmark segIntro = new DvdBookmark(seg.SegmentTitle + " " + LocaleSelector.Instance.Strings["DVDVideo"], new DvdBookmark.DvdTimeMark(0, 0), thumbXcodedVid, textFilePathBefore);
                                        m_dvdBuilder.AppendFeature(transcodingIntroBefore, DvdFeatureType.SegmentVideoIntro, segNum, textFilePathBefore, null, seg).Bookmarks.Add(segIntro);
                                    }
                                    else
                                    {
                                        DvdBookmark segIntro = new DvdBookmark(seg.SegmentTitle + " " + LocaleSelector.Instance.Strings["DVDVideo"], new DvdBookmark.DvdTimeMark(0, 0), thumbXcodedVid, textFilePathBefore);
                                        m_dvdBuilder.AppendUnformattedFeature(textFilePathBefore, DvdFeatureType.SegmentVideoIntro, segNum, DvdFeatureFormat.Image, textFilePathBefore, null, seg).Bookmarks.Add(segIntro);
                                    }

                                    if (ReportMakerMode == DvdReportMakerMode.Full)
                                    {

                                        m_dvdBuilder.AppendFeature(transcodedVid, DvdFeatureType.SegmentVideo, segNum, thumbFilePathVid, selBook.ThumbImageFileSource, selBook);
                                    }
                                    else
                                    {
                                        m_dvdBuilder.AppendUnformattedFeature(selBook.VideoFilePath, DvdFeatureType.SegmentVideo, segNum, DvdFeatureFormat.Video, thumbFilePathVid, selBook.ThumbImageFileSource, selBook);
                                    }
                                    m_itemsProcessed++;
                                }
                                else
                                {
                                    // Without segment overviews the first video's own feature
                                    // carries the bookmark, using its frame image path.
                                    DvdFeature df = ReportMakerMode == DvdReportMakerMode.Full ?
                                        m_dvdBuilder.AppendFeature(transcodedVid, DvdFeatureType.SegmentVideo, segNum, thumbFilePathVid, selBook.ThumbImageFileSource, selBook) :
                                        m_dvdBuilder.AppendUnformattedFeature(selBook.VideoFilePath, DvdFeatureType.SegmentVideo, segNum, DvdFeatureFormat.Video, thumbFilePathVid, selBook.ThumbImageFileSource, selBook);
                                    DvdBookmark segIntro = new DvdBookmark(seg.SegmentTitle + " " + LocaleSelector.Instance.Strings["DVDVideo"], new DvdBookmark.DvdTimeMark(0, 0), thumbXcodedVid, thumbFilePathVid);

                                    df.Bookmarks.Add(segIntro);
                                }

                                // Cleared after the first usable video, so later videos are
                                // appended without intro or bookmark.
                                insert = false;
                            }
                            else
                            {
                                if (ReportMakerMode == DvdReportMakerMode.Full)
                                {
                                    m_dvdBuilder.AppendFeature(transcodedVid, DvdFeatureType.SegmentVideo, segNum, thumbFilePathVid, selBook.ThumbImageFileSource, selBook);
                                }
                                else
                                {
                                    m_dvdBuilder.AppendUnformattedFeature(selBook.VideoFilePath, DvdFeatureType.SegmentVideo, segNum, DvdFeatureFormat.Video, thumbFilePathVid, selBook.ThumbImageFileSource, selBook);
                                }
                            }
                        }
                    }

                    // Fourth pass appends selected bookmarks of type autolog, passing the segment
                    // where the other video features pass the bookmark.
                    if (this.IncludeAutologVideos)
                    {
                        int autologInsertCount = 0;

                        foreach (Bookmark selBook in seg.AutologBookmarks)
                        {
                            if (thisWorker != null && thisWorker.CancellationPending)
                            {
                                SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                                return;
                            }

                            if (selBook.IsSelected && selBook.Type.ToLower() == "autolog")
                            {
                                var vidfile = selBook.MediaFileInfo as VideoFileInfo;
                                if (vidfile == null || vidfile.Duration == TimeSpan.Zero || vidfile.VideoStreams.Count == 0)
                                {
                                    m_logger.CreateLogEntry(ErrorSeverity.Caution, "DvdReportMaker.ProcessJobTask", "Skipping video " + selBook.VideoFilePath, "Skipping bad video");
                                    m_itemsProcessed++;
                                    continue;
                                }
                                SetDvdReportProgressStatus(DvdReportProgressStatus.TranscodingVideo);

                                //Transcode and add the video file.
                                if (string.IsNullOrEmpty(selBook.VideoFilePath))
                                {
                                    throw new System.AccessViolationException("DvdReportMaker.ProcessJob: VideoFilePath is empty or null.");
                                }

                                if (!File.Exists(selBook.VideoFilePath))
                                {
                                    throw new System.AccessViolationException("DvdReportMaker.ProcessJob: File " + selBook.VideoFilePath + " does not exist.");
                                }
                                var transcodedVid = Path.ChangeExtension(Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()), ".mpg");
                                if (ReportMakerMode == DvdReportMakerMode.Full)
                                {
                                    m_transcoder.Transcode(selBook.VideoFilePath, transcodedVid, Transcoder.FormatType.DVD_NTSC);
                                }
                                m_itemsProcessed++;

                                //Create a thumbnail from the frame at the 0 second mark.
                                string thumbFilePathVid = Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension()) + ".jpg";
                                m_transcoder.CreateImageFromVideo(selBook.VideoFilePath, thumbFilePathVid, 0);

                                //Returns the temporary bitmap saved to the temp directory
                                Bitmap thumbTemporaryVid = File.Exists(thumbFilePathVid) ? new Bitmap(thumbFilePathVid) : imageUnavailableThumb;
                                Image.GetThumbnailImageAbort callback2 = ThumbnailCallback;
                                var thumbXcodedVid = thumbTemporaryVid.GetThumbnailImage(150, 100, callback2, System.IntPtr.Zero);

                                // Full mode points the feature at the transcoded file and Preview
                                // at the source video; both use the frame image as thumbnail.
                                DvdFeature df = ReportMakerMode == DvdReportMakerMode.Full ?
                                    m_dvdBuilder.AppendFeature(transcodedVid, DvdFeatureType.SegmentAutologVideo, segNum, thumbFilePathVid, null, seg) :
                                    m_dvdBuilder.AppendUnformattedFeature(selBook.VideoFilePath, DvdFeatureType.SegmentAutologVideo, segNum, DvdFeatureFormat.Video, thumbFilePathVid, null, seg);

                                string autologMenuTitle = seg.SegmentTitle + " Autolog";

                                // Only the first autolog in a segment gets a menu bookmark, titled
                                // with the segment title and the fixed word Autolog.
                                if (++autologInsertCount == 1)
                                {
                                    DvdBookmark segIntro = new DvdBookmark(autologMenuTitle, new DvdBookmark.DvdTimeMark(0, 0), thumbXcodedVid, thumbFilePathVid);

                                    df.Bookmarks.Add(segIntro);
                                }
                            }
                        }
                    }

                    // segNum advances for every segment, including ones with nothing selected, so
                    // feature segment numbers match positions in m_job.Segments.
                    segNum++;
                }
                //Add report ending portion to the report, if so requested

                if (OverviewDisplay == TaldaVo.ConnectLink.Common.DVDOverview.End || OverviewDisplay == TaldaVo.ConnectLink.Common.DVDOverview.Both)
                {
                    // Reuses the overview files made earlier; the null check keeps this step from
                    // adding a feature when no overview was made.
                    if (!string.IsNullOrEmpty(overviewIntroductionImageFile))
                    {
                        DvdFeature df = ReportMakerMode == DvdReportMakerMode.Full ?
                            m_dvdBuilder.AppendFeature(overviewIntroductionVideo, DvdFeatureType.Video, -1, overviewIntroductionImageFile, null, m_job) :
                            m_dvdBuilder.AppendUnformattedFeature(overviewIntroductionImageFile, DvdFeatureType.Video, -1, DvdFeatureFormat.Image, overviewIntroductionImageFile, null, m_job);
                        var introBookmark = new DvdBookmark(LocaleSelector.Instance.Strings["JobOverview"], new DvdBookmark.DvdTimeMark(0, 0), File.Exists(overviewIntroductionImageFile) ? new Bitmap(overviewIntroductionImageFile) : imageUnavailableThumb, overviewIntroductionImageFile);
                        df.Bookmarks.Add(introBookmark);
                    }
                }

                //Mark that we're done with processing the job
                SetDvdReportProgressStatus(DvdReportProgressStatus.JobProcessed);

                // A menu is created only if the builder has no menu pages yet.
                if (m_dvdBuilder.MenuPages.Count == 0)
                {
                    // This is so we can exclude the failed features in the case of 'Overview' or 'Both'
                    // for displaying an overview.  We don't wnat to do this when ProcessJobTitles was called becaues
                    // we explicitly check for failed features later, so we don't want to lose the failed features here.
                    m_dvdBuilder.CreateMenu();
                }

                //Create the DVD image
                if (ReportMakerMode == DvdReportMakerMode.Full)
                {
                    // In Full mode the content is finalized inside this task, with builder status
                    // changes reported through m_dvdBuilder_OnStatusChanged.
                    m_dvdBuilder.FinalizeContent(true);
                }

                //If the thread was cancelled in processing the video report, cleanup
                if (thisWorker != null && thisWorker.CancellationPending)
                {
                    // A cancel that arrived during the last steps is still reported, even though
                    // the builder work above has run.
                    SetDvdReportProgressStatus(DvdReportProgressStatus.Cancelled);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Wrapped, logged and rethrown for the DoWork handler to store as the worker's
                // result.
                var ax = new ApplicationException("DvdReportMaker.ProcessJobTask", ex);
                m_logger.CreateLogEntry(ax, "DvdReportMaker.ProcessJobTask", "An exception occurred in ProcessJobTask", "There was a problem creating your DVD.");
                throw ax;
            }
        }

        /// <summary>
        /// Passed to GetThumbnailImage; returning false lets thumbnail creation run to the end.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        /// Called when progress has been made in either ProcessJob or
        /// FinalizeJob stages. Raises the event mapped to
        /// ProcessMonitor_OnDvdReportProcessMonitorProgress and supplies
        /// the ProgressPercentage form the event args.
        /// <param name="status">Status of the report maker (processing video, finalizing etc)</param>
        private void SetDvdReportProgressStatus(DvdReportProgressStatus status)
        {
            // m_status is updated even when no one listens for progress.
            m_status = status;

            if (OnDvdReportProgress != null)
            {
                // Items include the builder's current build action as an int, and the total adds 9
                // to the counted items. Storing 0 in m_lastXcoderProgressPct starts the next
                // item's transcoder share from zero.
                DvdReportProgressEventArgs progEvtArgs = new DvdReportProgressEventArgs()
                {
                    Status = status,
                    ItemsCompleted = m_itemsProcessed + (int)m_dvdBuilder.CurrentBuildAction,
                    TotalItems = m_totalItemsToProcess + 9,
                    CurrentItemProgressPct = m_lastXcoderProgressPct = 0
                };
                // Integer math: with ItemsCompleted 3 and TotalItems 16, 300 / 16 gives 18, plus 0
                // / 16 = 0, so 18 percent.
                progEvtArgs.TotalProgressPct = (progEvtArgs.ItemsCompleted * 100 / progEvtArgs.TotalItems) + (m_lastXcoderProgressPct / progEvtArgs.TotalItems);

                // TRACE is defined at the top of the file, so these Trace.WriteLine calls are
                // compiled in.
                Trace.WriteLine(String.Format("DvdReportMaker.SetDvdReportProgressStatus Status={0} ItemsComplete={1} TotalItems={2} CurrentPct={3} TotalPct={4}",
                    progEvtArgs.Status,
                    progEvtArgs.ItemsCompleted,
                    progEvtArgs.TotalItems,
                    progEvtArgs.CurrentItemProgressPct,
                    progEvtArgs.TotalProgressPct
                    ));

                //Raise the event
                OnDvdReportProgress(this, progEvtArgs);
            }
        }

        /// <summary>
        /// The caller adds the extension, through Path.ChangeExtension or by appending it.
        /// </summary>
        private string GenerateTempFileNameWithoutExtension()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The task's exception is stored as the result instead of escaping, so the completion
        /// handler finds it in e.Result rather than e.Error.
        /// </summary>
        private void processJobTitlesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var thisWorker = (BackgroundWorker)sender;
            try
            {
                ProcessJobTitlesTask(thisWorker);
                e.Result = null;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void finalizeJobWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FinalizeJobTask();
                e.Result = null;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void processJobWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var thisWorker = (BackgroundWorker)sender;
            try
            {
                ProcessJobTask(thisWorker);
                e.Result = null;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        //Called when the background thread completes, handles complete event
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Clean up the background worker thread
            if (m_worker != null)
            {
                // Detaches the handlers and clears m_worker, so CancelProcessJob no longer targets
                // this worker and the next stage creates a new one.
                m_worker.DoWork -= new DoWorkEventHandler(processJobWorker_DoWork);
                m_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                m_worker = null;
            }

            //Raise the complete event
            if (OnDvdReportComplete != null)
            {
                DvdReportCompleteEventArgs completeEvtArgs = new DvdReportCompleteEventArgs();
                // e.Cancelled stays false here because no DoWork handler sets e.Cancel; a
                // cancelled task shows up through m_status being Cancelled instead.
                if (!e.Cancelled)
                {
                    // A stored exception marks the run as Error; otherwise Error is e.Error, and
                    // Status keeps whatever the task last set, such as TitlesProcessed or
                    // Cancelled.
                    if (e.Result is Exception)
                    {
                        completeEvtArgs.Error = (Exception)e.Result;
                        m_status = DvdReportProgressStatus.Error;
                    }
                    else
                    {
                        completeEvtArgs.Error = e.Error;
                    }
                }
                else
                {
                    m_status = DvdReportProgressStatus.Cancelled;
                }
                // m_status is changed to Error or Cancelled here only when the completion event
                // has subscribers.
                completeEvtArgs.Status = m_status;
                OnDvdReportComplete(this, completeEvtArgs);
            }
        }
        #endregion

        #region Event Handlers
        /// Updates the current progress bar and status box in the main controller to show progress of
        /// transcode operation.
        private void m_transcoder_OnTranscoderProgress(object sender, int percentDone)
        {
            // Preview runs do no transcoding, so progress events are dropped while that mode is
            // set.
            if (ReportMakerMode != DvdReportMakerMode.Full) return;

            //Cap percentDone parameter at 100%
            if (percentDone > 100)
                percentDone = 100;

            DvdReportProgressEventArgs drpe = new DvdReportProgressEventArgs()
            {
                ItemsCompleted = m_itemsProcessed + (int)m_dvdBuilder.CurrentBuildAction,
                TotalItems = m_totalItemsToProcess + 9,
                CurrentItemProgressPct = m_lastXcoderProgressPct = percentDone
            };
            // With ItemsCompleted 3, TotalItems 16 and 50 percent: 300 / 16 = 18, plus 50 / 16 =
            // 3, giving 21.
            drpe.TotalProgressPct = (drpe.ItemsCompleted * 100 / drpe.TotalItems) + (percentDone / drpe.TotalItems);
            // The status is the last one set elsewhere; transcoder progress does not change it.
            drpe.Status = m_status;

            Trace.WriteLine(String.Format("DvdReportMaker.OnTranscoderProgress Status={0} ItemsComplete={1} TotalItems={2} CurrentPct={3} TotalPct={4}",
                    drpe.Status,
                    drpe.ItemsCompleted,
                    drpe.TotalItems,
                    drpe.CurrentItemProgressPct,
                    drpe.TotalProgressPct
                    ));

            if (OnDvdReportProgress != null)
            {
                OnDvdReportProgress(this, drpe);
            }
        }

        void m_dvdBuilder_OnStatusChanged(object sender, DvdBuilder.DvdBuilderStatusChangedEventArgs args)
        {
            // With no progress subscribers, builder status changes are not copied into m_status
            // either.
            if (OnDvdReportProgress == null) return;

            DvdReportProgressEventArgs dcea = new DvdReportProgressEventArgs()
            {
                ItemsCompleted = m_itemsProcessed + (int)m_dvdBuilder.CurrentBuildAction,
                TotalItems = m_totalItemsToProcess + 9,
                CurrentItemProgressPct = m_lastXcoderProgressPct
            };
            dcea.TotalProgressPct = (dcea.ItemsCompleted * 100 / dcea.TotalItems) + (m_lastXcoderProgressPct / dcea.TotalItems);
            Trace.WriteLine(String.Format("DvdReportMaker.OnDvdBuilderStatus Status={0} ItemsComplete={1} TotalItems={2} CurrentPct={3} TotalPct={4} BuilderStatus={5}",
                dcea.Status,
                dcea.ItemsCompleted,
                dcea.TotalItems,
                dcea.CurrentItemProgressPct,
                dcea.TotalProgressPct,
                m_dvdBuilder.CurrentBuildAction
                ));

            // Builder status and action map to report statuses; the action mapping below overrides
            // this one unless the builder reports Cancelled or Error. If neither switch matches,
            // Status keeps its default, ProcessingJob.
            switch (args.Status)
            {
                case DvdBuilderStatus.Uninitialized:
                    dcea.Status = DvdReportProgressStatus.Uninitialized;
                    break;
                case DvdBuilderStatus.Initialized:
                    dcea.Status = DvdReportProgressStatus.Initialized;
                    break;
                case DvdBuilderStatus.Cancelled:
                    dcea.Status = DvdReportProgressStatus.Cancelled;
                    break;
                case DvdBuilderStatus.Error:
                    dcea.Status = DvdReportProgressStatus.Error;
                    break;
            }

            if (args.Status != DvdBuilderStatus.Cancelled && args.Status != DvdBuilderStatus.Error)
            {
                switch (args.CurrentAction)
                {
                    case DvdBuilderBuildAction.RenderingMenuBackgrounds:
                        dcea.Status = DvdReportProgressStatus.RenderingMenuBackgrounds;
                        break;
                    case DvdBuilderBuildAction.ImportingMenus:
                        dcea.Status = DvdReportProgressStatus.ImportingMenus;
                        break;
                    case DvdBuilderBuildAction.CalculatingMenus:
                        dcea.Status = DvdReportProgressStatus.CalculatingMenus;
                        break;
                    case DvdBuilderBuildAction.GeneratingMenus:
                        dcea.Status = DvdReportProgressStatus.GeneratingMenus;
                        break;
                    case DvdBuilderBuildAction.MenusCreated:
                        dcea.Status = DvdReportProgressStatus.MenusCreated;
                        break;
                    case DvdBuilderBuildAction.CalculatingDvdContents:
                        dcea.Status = DvdReportProgressStatus.CalculatingDvdContents;
                        break;
                    case DvdBuilderBuildAction.CreatingDvdImage:
                        dcea.Status = DvdReportProgressStatus.CreatingDvdImage;
                        break;
                    case DvdBuilderBuildAction.Complete:
                        dcea.Status = DvdReportProgressStatus.DvdImageCreated;
                        break;
                }
            }

            // The mapped status becomes the maker's own, so StatusText and the completion event
            // follow builder progress during finalizing.
            m_status = dcea.Status;
            OnDvdReportProgress(this, dcea);
        }
        #endregion
	}
}
