/*
 * Plays a local media file through a DirectShow filter graph and exposes balance, position,
 * duration, frame number, speed and loop state as properties that raise change notifications.
 * Opening a source builds the graph by hand (file source, optional demuxer, optional sample
 * grabber, optional decoder, renderer) or through automatic rendering, then reads the seeking
 * capabilities, time format and duration from the graph's IMediaSeeking. While playing, a 100 ms
 * dispatcher timer polls the graph position and turns it into a frame number using
 * MediaFileInformation.MediaTimePerFrame. PropertyLock guards seek, rate and step calls, and
 * FreeResources releases the filters and resets all position state. m_failureMode is set before
 * each risky graph step, so the failure reported for an exception names the step that was running.
 */
namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows.Threading;
	using DirectShowLib;
	using TaldaVo.Common;
	using TaldaVo.ConnectLink.Common;
	using static TaldaVo.ConnectLink.Common.Utilities;
	using FormatType = TaldaVo.ConnectLink.Common.Video.Transcoder.FormatType;

	public class DirectShowPlayer : MediaPlayerBase
	{
		#region Public Properties

	
		/// <summary>
		/// Maps between a -1..1 value and the IBasicAudio balance, which DirectShow expresses as
		/// -10000..10000; for example, 0.5 is written as 5000 and a stored -2500 reads back as
		/// -0.25. Without a graph or audio interface, reads return 0 and writes do nothing.
		/// </summary>
		public virtual double Balance
		{
			get
			{
				this.VerifyAccess();

				if (GraphIsInstantiated == false)
				{
					return 0;
				}

				if (BasicAudio == null)
				{
					return 0;
				}

				int balance;
				int hr = BasicAudio.get_Balance(out balance);
				if (hr != 0)
				{
					CreateLogEntry(ErrorSeverity.Warning, "get_Balance", "basicAudio.get_Balance returned invalid result " + hr);
				}
				return balance / 10000d;
			}
			set
			{
				this.VerifyAccess();

				if (GraphIsInstantiated == false)
				{
					return;
				}

				lock (PropertyLock)
				{
					if (BasicAudio == null)
					{
						return;
					}

					CreateLogEntry(ErrorSeverity.Debug, "set_Balance", "Attempting to set balance to " + value);
					int balance = (int) (value * 10000);
					// A failed put logs a warning and returns before OnPropertyChanged, so
					// listeners only hear about balances the graph accepted.
					int hr = BasicAudio.put_Balance(balance);
					if (hr != 0)
					{
						CreateLogEntry(ErrorSeverity.Warning, "set_Balance",
							string.Format("basicAudio.put_Balance returned invalid result {0}.  Possible sound is muted.", hr));
						return;
					}
					CreateLogEntry(ErrorSeverity.Debug, "set_Balance", "Balance set to " + value);
					OnPropertyChanged("Balance");
				}
			}
		}

		public MediaPositionFormat CurrentPositionFormat
		{
			get { return m_currentPositionFormat; }
		}

		public long Duration
		{
			get { return m_duration; }
		}

		public long FrameNumber
		{
			get { return m_frameNumber; }
		}

		public bool Loop
		{
			get { return m_loop; }
			set
			{
				if (m_loop != value)
				{
					CreateLogEntry(ErrorSeverity.Debug, "set_Loop", "Loop set to " + value);
					m_loop = value;
					OnPropertyChanged("Loop");
				}
			}
		}

		public MediaCapabilities MediaCapabilities
		{
			get { return m_mediaCapabilities; }
		}

		public long NumberOfFrames
		{
			get { return m_numberOfFrames; }
		}

		public long Position
		{
			get { return m_position; }
		}

		/// <summary>
		/// Changing this re-runs setMediaSeekingInterface on the current seeking interface, which
		/// requests the new format and then publishes the format the graph actually accepted
		/// through CurrentPositionFormat. Before a graph exists, the assignment is dropped rather
		/// than stored.
		/// </summary>
		public MediaPositionFormat PreferredPositionFormat
		{
			get { return m_preferredPositionFormat; }
			set
			{
				if (GraphIsInstantiated == false)
				{
					return;
				}

				if (m_preferredPositionFormat != value)
				{
					m_preferredPositionFormat = value;
					setMediaSeekingInterface(m_mediaSeeking);
					OnPropertyChanged("PreferredPositionFormat");
				}
			}
		}

		/// <summary>
		/// The format type is stored before Source is assigned, so the graph build that reads
		/// m_formatType for demuxer and decoder choice sees the new value.
		/// </summary>
		public void SetSource(Uri source, FormatType formatType)
		{
			m_formatType = formatType;
			Source = source;
		}

		public Uri Source
		{
			get
			{
				return m_source;
			}
			// Runs under ResourceLock on the owning thread. m_source is cleared first and is only
			// set again by OpenSource after a graph is built, so the getter returns null while a
			// source is loading or has failed.
			set
			{
				this.VerifyAccess();
				lock (ResourceLock)
				{
					if (value != null)
					{
						CreateLogEntry(ErrorSeverity.Info, "set_Source", "setting source to " + value.OriginalString);
					}
					else
					{
						CreateLogEntry(ErrorSeverity.Info, "set_Source", "setting source to null");
					}

					m_source = null;
					SetSource(value);
					
					OnPropertyChanged("Source");
				}
			}
		}

		public double SpeedRatio
		{
			get { return m_speedRatio; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Moves the paused graph by a signed number of frames, converting frames to media time
		/// with MediaTimePerFrame. For example, at 4,000,000 with 400,000 per frame, a step of -3
		/// seeks to 2,800,000. The result is clamped to 0..duration.
		/// </summary>
		public void FrameStep(int numberOfFrames)
		{
			if (GraphIsInstantiated == false)
			{
				return;
			}

			lock (PropertyLock)
			{
				this.VerifyAccess();

				if (numberOfFrames == 0)
				{
					return;
				}

				// Pausing first keeps the graph on the stepped frame instead of running on from
				// it, and stops the position timer from overwriting the new position.
				PauseInternal();
				OnMediaPaused();

				m_failureMode = MediaFailureMode.ErrorFrameStepping;
				long currentMediaTime;
				long newMediaTime;

				int hr = m_mediaSeeking.GetCurrentPosition(out currentMediaTime);
				CheckDsReturnValue("FrameStep", hr);

				// Stepping back from the start or forward from the end does nothing, after the
				// pause has already been applied.
				if ((numberOfFrames < 0) && (currentMediaTime == 0))
				{
					return;
				}

				if ((numberOfFrames > 0) && (currentMediaTime == m_duration))
				{
					return;
				}

				newMediaTime = currentMediaTime + (numberOfFrames * MediaFileInformation.MediaTimePerFrame);
				if (newMediaTime < 0)
				{
					newMediaTime = 0;
				}
				else if (newMediaTime > m_duration)
				{
					newMediaTime = m_duration;
				}

				hr = m_mediaSeeking.SetPositions(
					/* Current */ newMediaTime,
					AMSeekingSeekingFlags.AbsolutePositioning,
					/* Stop    */ (DsLong) null,
					AMSeekingSeekingFlags.NoPositioning);

				CheckDsReturnValue("FrameStep", hr);

				setPosition(newMediaTime);
				updateFrameNumber(newMediaTime);
			}
		}

		/// <summary>
		/// Reads the live graph position instead of the cached m_position, so the result does not
		/// depend on timer ticks. Returns 0 when there is no graph or seeking interface.
		/// </summary>
		public long GetFrameNumber()
		{
			if (GraphIsInstantiated == false)
			{
				return 0;
			}

			if (m_mediaSeeking != null)
			{
				long mediaTime;
				m_failureMode = MediaFailureMode.ErrorRetrievingFrameNumber;
				int hr = m_mediaSeeking.GetCurrentPosition(out mediaTime);
				CheckDsReturnValue("GetFrameNumber", hr);
				return GetFrameNumberFromMediaTime(mediaTime);
			}

			return 0;
		}

		/// <summary>
		/// Truncates toward zero, unlike updateFrameNumber, which rounds. For example, 1,100,000
		/// with 400,000 per frame gives 2 here but 3 there. Returns 0 when file information is
		/// absent or the per-frame time is not positive.
		/// </summary>
		public long GetFrameNumberFromMediaTime(double mediaTime)
		{
			if (MediaFileInformation == null)
			{
				return 0;
			}

			if (MediaFileInformation.MediaTimePerFrame > 0)
			{
				return (long)(mediaTime / MediaFileInformation.MediaTimePerFrame);
			}

			return 0;
		}

		public override void GetImageInfo(out long frameNumber, out string sourceString)
		{
			frameNumber = GetFrameNumber();
			if (m_source != null)
			{
				sourceString = m_source.OriginalString;
			}
			else
			{
				sourceString = string.Empty;
			}
		}

		/// <summary>
		/// Counts frames as the difference of two truncated frame numbers. For example, start
		/// 500,000 and stop 1,700,000 at 400,000 per frame give 4 - 1 = 3.
		/// </summary>
		public long GetNumberOfFrames(long startMediaTime, long stopMediaTime)
		{
			long startNumber = GetFrameNumberFromMediaTime(startMediaTime);
			long stopNumber = GetFrameNumberFromMediaTime(stopMediaTime);
			return stopNumber - startNumber;
		}

		/// <summary>
		/// Converts frames per second into the per-frame time in 100 ns units; 25 fps becomes 0.04
		/// * 10,000,000 = 400,000.
		/// </summary>
		public void OverrideVideoData(string codec, int width, int height, double frameRate)
		{
			double avgTimePerFrame = (1d / frameRate) * 10000000;
			SetVideoData(codec, width, height, (long) avgTimePerFrame);
		}

		/// <summary>
		/// With raiseEvent false, the Position field is written without a change notification. The
		/// frame number is still updated and notified in both cases.
		/// </summary>
		public void SeekToPosition(long position, bool raiseEvent)
		{
			this.VerifyAccess();

			if (GraphIsInstantiated == false)
			{
				return;
			}

			lock (PropertyLock)
			{
				if (m_mediaSeeking == null)
				{
					return;
				}

				CreateLogEntry(ErrorSeverity.Debug, "SeekToPosition", "seek requested");
				int hr = m_mediaSeeking.SetPositions(
					/* Current */ position,
					AMSeekingSeekingFlags.AbsolutePositioning,
					/* Stop    */ (DsLong) null,
					AMSeekingSeekingFlags.NoPositioning);

				if (raiseEvent)
				{
					setPosition(position);
					updateFrameNumber(position);
				}
				else
				{
					m_position = position;
				}

				updateFrameNumber(position);

				m_failureMode = MediaFailureMode.ErrorSeekingVideo;
				CheckDsReturnValue("SeekToPosition", hr);
				CreateLogEntry(ErrorSeverity.Debug, "SeekToPosition", "seek successful");
			}
		}

		/// <summary>
		/// Applies the rate to the graph first; raiseEvent only decides whether SpeedRatio
		/// listeners are notified or the field is written silently.
		/// </summary>
		public void SetSpeedRatio(double speedRatio, bool raiseEvent)
		{
			this.VerifyAccess();

			if (GraphIsInstantiated == false)
			{
				return;
			}

			lock (PropertyLock)
			{
				if (m_mediaSeeking == null)
				{
					return;
				}

				CreateLogEntry(ErrorSeverity.Info, "SetSpeedRatio", "set rate requested");
				setRateIgnoreAudioError(speedRatio);

				if (raiseEvent)
				{
					setSpeedRatio(speedRatio);
				}
				else
				{
					m_speedRatio = speedRatio;
				}
				CreateLogEntry(ErrorSeverity.Info, "SeekToPosition", "seek successful");
			}
		}

		/// <summary>
		/// Sets both the current and stop positions in one call. Any failure is logged with the
		/// duration and swallowed, so callers get no error, and m_position is not updated here.
		/// </summary>
		public void SetStartAndStopTimes(long startTimeInMediaTime, long stopTimeInMediaTime)
		{
			this.VerifyAccess();

			if (GraphIsInstantiated == false)
			{
				return;
			}

			lock (PropertyLock)
			{
				if (m_mediaSeeking == null)
				{
					return;
				}

				try
				{
					CreateLogEntry(ErrorSeverity.Info, "SetStartAndStopTimes",
						string.Format("SetStartAndStopTimes requested with start time {0} and stop time {1}.", startTimeInMediaTime, stopTimeInMediaTime));

					int hr = m_mediaSeeking.SetPositions(
						/* Current */ startTimeInMediaTime,
						AMSeekingSeekingFlags.AbsolutePositioning,
						/* Stop    */ stopTimeInMediaTime,
						AMSeekingSeekingFlags.AbsolutePositioning);

					CheckDsReturnValue("SetStartAndStopTimes", hr);
					CreateLogEntry(ErrorSeverity.Info, "SetStartAndStopTimes", "set positions successful");
				}
				catch (Exception ex)
				{
					CreateLogEntry(ex, "SetStartAndStopTimes",
						string.Format("Error in SetStartAndStopTimes with start time {0} and stop time {1}. Duration is {2}", startTimeInMediaTime, stopTimeInMediaTime, m_duration));
				}
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Stops polling before clearing the seeking interface, then zeroes each cached value
		/// through its setter so bound listeners see the reset. The source and demuxer filters are
		/// released here before the base class frees the rest of the graph.
		/// </summary>
		protected override void FreeResources()
		{
			stopGraphTimer();
			m_mediaSeeking = null;
			setPosition(0);
			setDuration(0);
			setAuthoredFrameRate(0);
			setFrameNumber(0);
			setNumberOfFrames(0);
			m_mediaCapabilities = new MediaCapabilities();

			if (m_demuxer != null)
			{
				Marshal.ReleaseComObject(m_demuxer);
				m_demuxer = null;
			}
			if (m_fileSource != null)
			{
				Marshal.ReleaseComObject(m_fileSource);
				m_fileSource = null;
			}

			base.FreeResources();
		}

		protected override void OnMediaClosed()
		{
			stopGraphTimer();
			base.OnMediaClosed();
		}

		/// <summary>
		/// While Loop is on, a completion event seeks back to the start, and no event of any kind
		/// is passed on to the base class. Without looping, completion also stops polling and marks
		/// the media as ended.
		/// </summary>
		protected override void OnMediaEvent(EventCode code, IntPtr lparam1, IntPtr lparam2)
		{
			if (Loop == true) //if m_loop is true, ignore end of stream message
			{
				if (code == EventCode.Complete)
				{
					seekToStart();
				}
			}
			else
			{
				if (code == EventCode.Complete)
				{
					stopGraphTimer();
					m_ended = true;
				}

				base.OnMediaEvent(code, lparam1, lparam2);
			}
		}

		/// <summary>
		/// The manual build runs unless the preference asks for automatic building, and the
		/// automatic build also runs whenever the manual one threw. The three catch blocks each
		/// free the graph, clear Source and raise OnMediaFailed with a failure mode.
		/// </summary>
		protected override void OpenSource(object source)
		{ 
			Uri sourceUri = source as Uri;

			m_failureMode = MediaFailureMode.None;
			if (sourceUri == null)
			{
				throw new ArgumentException("source must be a uri");
			}

			try
			{
				if (GraphBuilder == null)
				{
					CreateLogEntry(ErrorSeverity.Exception, "OpenSource", "Failed to create graph builder object");
					Source = null;
					OnMediaFailed(new MediaFailedEventArgs(string.Empty, null, MediaFailureMode.UnableToCreateGraphBuilder));
					return;
				}

				AddRenderers();

				if (VideoRenderer != null)
				{
					Exception manualGraphException = null;
					Exception directShowGraphException = null;

					AddAdditionalFilters();

					if (SystemData.Preferences.AutoBuildDirectShowGraph == false)
					{
						try
						{
							buildGraph(sourceUri);			// manual build
							LogFiltersInGraph();
						}
						catch (Exception bex)
						{
							manualGraphException = bex;
							CreateLogEntry(bex, "OpenSource", "buildGraph manual graph building failed.  Trying automatic directshow graph build");
						}
					}
					
					if ((manualGraphException != null) || (SystemData.Preferences.AutoBuildDirectShowGraph))
					{
						try
						{
							buildGraphDirectshowAuto(sourceUri);		// automatic directshow buid
							LogFiltersInGraph();
						}
						catch (Exception bex)
						{
							directShowGraphException = bex;
							CreateLogEntry(bex, "OpenSource", "Automatic directshow graph build failed.  Throwing original exception from manual build");
						}
					}

					// When both builds failed, the manual exception is rethrown. If automatic
					// building was preferred and it alone failed, its exception is thrown.
					if (directShowGraphException != null)
					{
						throw manualGraphException ?? directShowGraphException;
					}
					
					// setMediaSeekingInterface fills m_duration, which SetVideoData divides by the
					// per-frame time to count frames, so it must run before the video information
					// is read. The stored speed ratio is then reapplied to the new graph.
					setMediaSeekingInterface(GraphBuilder as IMediaSeeking);
					SetupFilterGraph();
					setRateIgnoreAudioError(m_speedRatio);
					GetVideoInfo();
					m_source = sourceUri;
				}
				else
				{
					CreateLogEntry(ErrorSeverity.Exception, "OpenSource", "Failed to create video renderer");
					FreeResources();
					Source = null;
					OnMediaFailed(new MediaFailedEventArgs(string.Empty, null, MediaFailureMode.AddVideoRendererFailed));
				}
			}
			catch (DirectDrawVideoNotCompatibleException ex)
			{
				CreateLogEntry(ex, "OpenSource", "exception in MediaPlayer:OpenSource: " + ex.Message);
				FreeResources();
				Source = null;
				m_failureMode = MediaFailureMode.ErrorCallingDirectDraw;
				OnMediaFailed(new MediaFailedEventArgs(ex.Message, ex, m_failureMode));
			}
			catch (VideoRenderConnectionFailedException hex)
			{
				CreateLogEntry(hex, "OpenSource", "video render hook up failed: " + hex.Message);
				FreeResources();
				Source = null;
				// A failure while joining the demuxer straight to the renderer keeps its more
				// specific mode; every other wrapped connection failure is reported as
				// RendererNotConnected.
				if (m_failureMode != MediaFailureMode.ErrorHookingDemuxToVideoRenderer)
				{
					m_failureMode = MediaFailureMode.RendererNotConnected;
				}
				OnMediaFailed(new MediaFailedEventArgs(hex.Message, hex, m_failureMode));
			}
			catch (Exception ex)
			{
				CreateLogEntry(ex, "OpenSource", "exception in MediaPlayer:OpenSource: " + ex.Message);
				FreeResources();
				Source = null;
				// m_failureMode still holds whatever step last set it, so only an exception raised
				// before any step was marked is reported as Unknown.
				if (m_failureMode == MediaFailureMode.None)
				{
					m_failureMode = MediaFailureMode.Unknown;
				}
				OnMediaFailed(new MediaFailedEventArgs(ex.Message, ex, m_failureMode));
			}
		}

		protected override void PauseInternal()
		{
			stopGraphTimer();
			base.PauseInternal();
		}

		/// <summary>
		/// After the media has ended, the cached position is reset to 0 without a notification
		/// before playback restarts and polling begins.
		/// </summary>
		protected override void PlayInternal()
		{
			if (m_ended)
			{
				m_position = 0;
			}
			base.PlayInternal();
			startGraphTimer();
		}

		/// <summary>
		/// The frame count is only derived when the per-frame time is positive; for example, a
		/// duration of 100,000,000 at 400,000 per frame gives 250 frames. The count is also written
		/// into MediaFileInformation.
		/// </summary>
		protected override void SetVideoData(string format, int width, int height, long averageTimePerFrame)
		{
			if (averageTimePerFrame > 0)
			{
				setNumberOfFrames(m_duration / averageTimePerFrame);
				MediaFileInformation.NumberOfFrames = m_numberOfFrames;
			}

			double averageSecondsPerFrame = MediaUtilities.ConvertMediaTimeToSeconds(averageTimePerFrame);
			setAuthoredFrameRate(1d / averageSecondsPerFrame);
			base.SetVideoData(format, width, height, averageTimePerFrame);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// True only when every bit of the desired flag set is present in the file's capabilities.
		/// </summary>
		private static bool GetCapability(AMSeekingSeekingCapabilities fileCapabilities, AMSeekingSeekingCapabilities desiredCapability)
		{
			if ((fileCapabilities & desiredCapability) == desiredCapability)
				return true;
			else
				return false;
		}

		/// <summary>
		/// The path comes from Uri.OriginalString and must name an existing local file. Filters
		/// added before a failure are removed from the graph and released, so the automatic build
		/// that may follow starts without them.
		/// </summary>
		private void buildGraph(Uri source)
		{
			try
			{
				string filePath = source.OriginalString;
				CreateLogEntry(ErrorSeverity.Debug, "buildGraph", "Building DirectShow graph for file: " + filePath);

				if (File.Exists(filePath) == false)
				{
					CreateLogEntry(ErrorSeverity.Debug, "buildGraph", "File not found: " + filePath);
					m_failureMode = MediaFailureMode.SourceFileNotFound;
					throw new Exception("Videos source file not found.  Path = " + filePath);
				}

				string extension = Path.GetExtension(filePath);

				// The first helper is tried first; the general source filter helper is used only
				// when it returns null.
				m_fileSource = AddMicrosoftSourceFilterToGraph("buildGraph", GraphBuilder, filePath);
				if (m_fileSource == null)
				{
					CreateLogEntry(ErrorSeverity.Debug, "buildGraph", "Quartz file source filter unavailable.  Trying system default file source filter.");
					m_fileSource = AddSourceFilterToGraph("buildGraph", GraphBuilder, filePath);
				}
				if (m_fileSource == null)
				{
					CreateLogEntry(ErrorSeverity.Debug, "buildGraph", "Unable to add source to graph: " + filePath);
					m_failureMode = MediaFailureMode.UnableToAddSource;
					throw new Exception("Unable to add source to graph.  Path = " + filePath);
				}

				// The demuxer is optional. When SetupDemux returns null, video is taken straight
				// from the source filter and no audio is connected.
				m_demuxer = SetupDemux(GraphBuilder, extension, m_formatType);

				if (m_demuxer != null)
				{
					HookSourceToDemuxer(GraphBuilder, m_fileSource, m_demuxer);
				}

				hookUpVideo(m_fileSource, m_demuxer);
				hookUpAudio(m_demuxer);
			}
			catch (Exception ex)
			{
				if (m_fileSource != null)
				{
					GraphBuilder.RemoveFilter(m_fileSource);
					Marshal.ReleaseComObject(m_fileSource);
					m_fileSource = null;
				}
				if (m_demuxer != null)
				{
					GraphBuilder.RemoveFilter(m_demuxer);
					Marshal.ReleaseComObject(m_demuxer);
					m_demuxer = null;
				}
				throw ex;
			}
		}

		/// <summary>
		/// The filter fields are cleared because this path lets the graph builder choose and add
		/// its own filters, and any filters from a failed manual build were already released there.
		/// DsError.ThrowExceptionForHR turns a failing HRESULT into an exception for OpenSource to
		/// catch.
		/// </summary>
		private void buildGraphDirectshowAuto(Uri source)
		{
			string filePath = source.OriginalString;
			CreateLogEntry(ErrorSeverity.Debug, "buildGraphDirectshowAuto", "Building automatic DirectShow graph for file: " + filePath);

			m_fileSource = null;
			m_demuxer = null;

			if (File.Exists(filePath) == false)
			{
				CreateLogEntry(ErrorSeverity.Debug, "buildGraph", "File not found: " + filePath);
				m_failureMode = MediaFailureMode.SourceFileNotFound;
				throw new Exception("Videos source file not found.  Path = " + filePath);
			}

			int hr = GraphBuilder.RenderFile(filePath, "DraraRio HQ Video");
			DsError.ThrowExceptionForHR(hr);
		}

		/// <summary>
		/// Returns the first output pin whatever its media type, unlike GetOutputVideoPin. The
		/// filter info is queried only to name the filter in the error message.
		/// </summary>
		private IPin getOutputPin(IBaseFilter filter)
		{
			FilterInfo filterInfo;
			int hr = filter.QueryFilterInfo(out filterInfo);
			CheckDsReturnValue("getOutputPin", hr);

			IPin outputPin = DsFindPin.ByDirection(filter, PinDirection.Output, 0);
			if (outputPin == null)
			{
				m_failureMode = MediaFailureMode.FailedToGetOutputPin;
				throw new Exception(string.Format("unable to get output pin on {0} filter", filterInfo.achName));
			}
			return outputPin;
		}

		private IPin getVideoRendererInputPin()
		{
			IPin videoRendererInputPin = DsFindPin.ByDirection(VideoRenderer, PinDirection.Input, 0);
			if (videoRendererInputPin == null)
			{
				throw new Exception("unable to get input pin on video renderer");
			}
			return videoRendererInputPin;
		}

		/// <summary>
		/// A failure to render the audio pin is logged and swallowed, so playback can continue with
		/// video only. Errors outside that inner block, such as finding the pin, are logged and
		/// rethrown.
		/// </summary>
		private void hookUpAudio(IBaseFilter demuxer)
		{
			try
			{
				if (demuxer != null)
				{
					IPin audioPin = GetOutputAudioPin(demuxer);
					if (audioPin != null)
					{
						try
						{
							CreateLogEntry(ErrorSeverity.Warning, "hookUpAudio", "attempting to render audio pin");
							m_failureMode = MediaFailureMode.ErrorRenderingAudio;
							int hr = GraphBuilder.Render(audioPin);
							CheckDsReturnValue("hookUpAudio", hr);
						}
						catch (Exception)
						{
							CreateLogEntry(ErrorSeverity.Error, "hookUpAudio", "unable to render audio.  There does appear to be audio present on the demuxer");
						}

						Marshal.ReleaseComObject(audioPin);
					}
					else
					{
						CreateLogEntry(ErrorSeverity.Warning, "hookUpAudio", "no audio stream found on demuxer");
					}
				}
			}
			catch (Exception ex)
			{
				CreateLogEntry(ex, "hookUpAudio", "error occurred hooking up audio with no decoder defined. Message = " + ex.Message);
				throw;
			}
		}

		/// <summary>
		/// The sample grabber, when present, is added to the graph first and placed between the
		/// video output and the renderer. Four paths cover demuxer or file source crossed with
		/// grabber present or absent. Any exception is wrapped as
		/// VideoRenderConnectionFailedException, which OpenSource reports separately.
		/// </summary>
		private void hookUpVideo(IBaseFilter fileSource, IBaseFilter demuxer)
		{
			int hr;
			if (SampleGrabber != null)
			{
				m_failureMode = MediaFailureMode.ErrorAddingSampleGrabber;
				hr = GraphBuilder.AddFilter((IBaseFilter) SampleGrabber, "Sample Grabber");
				CheckDsReturnValue("hookUpVideo", hr);
			}

			try
			{
				IPin videoRendererInputPin = null;
				IPin outputPin = null;

				if (demuxer != null)
				{
					if (SampleGrabber == null)
					{
						CreateLogEntry(ErrorSeverity.Debug, "hookUpVideo_1", "attempting to hook demuxer video out pin to the video renderer in pin");
						videoRendererInputPin = getVideoRendererInputPin();
						outputPin = GetOutputVideoPin(demuxer);
						Logger.CreateLogEntry(ErrorSeverity.Warning, "hookUpVideo_2", "Hooking up with sample grabber not present", "");
						hookSourceFilterToRenderer(outputPin, videoRendererInputPin);
					}
					else
					{
						IPin videoGrabberInputPin = DsFindPin.ByDirection((IBaseFilter)SampleGrabber, PinDirection.Input, 0);
						outputPin = GetOutputVideoPin(demuxer);
						m_failureMode = MediaFailureMode.ErrorHookingDemuxToVideoRenderer;
						hr = GraphBuilder.Connect(outputPin, videoGrabberInputPin);
						CheckDsReturnValue("hookUpGraph_3", hr);
						Marshal.ReleaseComObject(videoGrabberInputPin);
						Marshal.ReleaseComObject(outputPin);

						outputPin = DsFindPin.ByDirection((IBaseFilter)SampleGrabber, PinDirection.Output, 0);
						videoRendererInputPin = getVideoRendererInputPin();
						Logger.CreateLogEntry(ErrorSeverity.Warning, "hookUpVideo_4", "Hooking up with sample grabber included", "");
						hookSourceFilterToRenderer(outputPin, videoRendererInputPin);
					}
				}
				else
				{
					if (SampleGrabber == null)
					{
						CreateLogEntry(ErrorSeverity.Debug, "hookUpVideo_5", "attempting to hook file source output pin to the video renderer in pin");
						videoRendererInputPin = getVideoRendererInputPin();
						outputPin = GetOutputVideoPin(fileSource);
						Logger.CreateLogEntry(ErrorSeverity.Warning, "hookUpVideo_6", "Hooking up with no demuxer and no sample grabber", "");
						hookSourceFilterToRenderer(outputPin, videoRendererInputPin);
					}
					else
					{
						CreateLogEntry(ErrorSeverity.Debug, "hookUpVideo_7", "attempting to hook file source output pin to the video renderer in pin");
						try
						{
							IPin videoGrabberInputPin = DsFindPin.ByDirection((IBaseFilter) SampleGrabber, PinDirection.Input, 0);
							outputPin = getOutputPin(fileSource);
							m_failureMode = MediaFailureMode.ErrorHookingSampleGrabberToVideoSource;
							hr = GraphBuilder.Connect(outputPin, videoGrabberInputPin);
							CheckDsReturnValue("hookUpGraph_8", hr);
							Marshal.ReleaseComObject(videoGrabberInputPin);
							Marshal.ReleaseComObject(outputPin);

							m_failureMode = MediaFailureMode.ErrorHookingSampleGrabberToVideoRenderer;
							outputPin = DsFindPin.ByDirection((IBaseFilter) SampleGrabber, PinDirection.Output, 0);
							videoRendererInputPin = getVideoRendererInputPin();
							Logger.CreateLogEntry(ErrorSeverity.Warning, "hookUpVideo_9", "Hooking up with no demuxer but including sample grabber", "");
							hookSourceFilterToRenderer(outputPin, videoRendererInputPin);
						}
						catch
						{
							videoRendererInputPin = getVideoRendererInputPin();
							outputPin = GetOutputVideoPin(fileSource);
							Logger.CreateLogEntry(ErrorSeverity.Warning, "hookUpVideo", "Hooking up without sample grabber or demuxer after thrown error", "");
							hookSourceFilterToRenderer(outputPin, videoRendererInputPin);
						}
					}

					if (videoRendererInputPin != null)
					{
						Marshal.ReleaseComObject(videoRendererInputPin);
					}
					if (outputPin != null)
					{
						Marshal.ReleaseComObject(outputPin);
					}
				}
			}
			catch (Exception ex)
			{
				CreateLogEntry(ex, "hookUpVideo", "error occurred hooking up video with no decoder defined. Message = " + ex.Message);
				throw new VideoRenderConnectionFailedException("failed to hook up video renderer input pin", ex);
			}
		}

		/// <summary>
		/// Inserts the decoder from AddFfdShowDecoderToGraph between the two pins when the source
		/// format and its matching preference call for it; otherwise, or if that attempt does not
		/// finish with hooked set, the pins are connected directly. Exceptions from the decoder
		/// attempt are logged and the decoder is removed from the graph before the direct connect.
		/// </summary>
		private void hookSourceFilterToRenderer(IPin outputPin, IPin inputPin)
		{
			int hr;
			bool hooked = false;

			bool useFfdshowDuringTranscode = false;
			if ((m_formatType == FormatType.MotionJPEG)
				|| (m_formatType == FormatType.MotionJPEG_NoPixelFormat))
			{
				if (SystemData.Preferences.UseFfdshowMjpeg)
				{
					useFfdshowDuringTranscode = true;
				}
			}
			else if ((m_formatType == FormatType.H263Mpeg4)
				|| (m_formatType == FormatType.MPEG4)
				|| (m_formatType == FormatType.MSMPEG4V2))
			{
				if (SystemData.Preferences.UseFfdshowMpeg4)
				{
					useFfdshowDuringTranscode = true;
				}
			}				
			else if ((m_formatType == FormatType.Mpeg1)
				|| (m_formatType == FormatType.MPEG2)
				|| (m_formatType == FormatType.Mpeg2Ts))
			{
				if (SystemData.Preferences.UseFfdshowMpeg2)
				{
					useFfdshowDuringTranscode = true;
				}
			}

			if (useFfdshowDuringTranscode)
			{
				IBaseFilter ffdshowDecoder = null;
				try
				{
					m_failureMode = MediaFailureMode.ErrorFindingFfdshowDecoder;
					ffdshowDecoder = AddFfdShowDecoderToGraph(GraphBuilder);

					if (ffdshowDecoder != null)
					{
						IPin ffdshowInputPin = null;
						IPin ffdshowOutputPin = null;

						ffdshowInputPin = GetGenericPin(ffdshowDecoder, PinDirection.Input);
						ffdshowOutputPin = GetGenericPin(ffdshowDecoder, PinDirection.Output);

						m_failureMode = MediaFailureMode.ErrorHookingDemuxToFfdshowDecoder;
						hr = GraphBuilder.Connect(outputPin, ffdshowInputPin);
						CheckDsReturnValue("hookSourceFilterToRenderer_1", hr);

						if (hr == 0)
						{
							m_failureMode = MediaFailureMode.ErrorHookingFfdshowDecoderToVideoRenderer;
							hr = GraphBuilder.Connect(ffdshowOutputPin, inputPin);
							CheckDsReturnValue("hookSourceFilterToRenderer_2", hr);

							if (hr == 0)
							{
								hooked = true;
							}

							if (ffdshowInputPin != null)
							{
								Marshal.ReleaseComObject(ffdshowInputPin);
							}
							if (ffdshowOutputPin != null)
							{
								Marshal.ReleaseComObject(ffdshowOutputPin);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.CreateLogEntry(ex, "hookSourceFilterToRenderer", 
						"failed to hook up ffdshow video decoder to graph, trying default graph connect",
						"failed to hook up ffdshow video decoder to graph, trying default graph connect");

					if (ffdshowDecoder != null)
					{
						GraphBuilder.RemoveFilter(ffdshowDecoder);
					}
					hooked = false;
				}
			}

			if (hooked == false)
			{
				m_failureMode = MediaFailureMode.ErrorHookingDemuxToVideoRenderer;
				hr = GraphBuilder.Connect(outputPin, inputPin);
				CheckDsReturnValue("hookSourceFilterToRenderer", hr);
			}		
		}

		/// <summary>
		/// Runs on the dispatcher thread every 100 ms while playing. A failed position read is
		/// skipped for that tick rather than reported.
		/// </summary>
		private void onGraphTimerTick(object sender, EventArgs e)
		{
			if (m_mediaSeeking == null)
			{
				return;
			}

			long currentMediaTime;

			int hr = m_mediaSeeking.GetCurrentPosition(out currentMediaTime);
			if (hr == 0)
			{
				setPosition(currentMediaTime);
				updateFrameNumber(currentMediaTime);
			}
		}

		private void processCapabilities(AMSeekingSeekingCapabilities capabilities)
		{
			m_mediaCapabilities.CanGetCurrentPosition = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanGetCurrentPos);
			m_mediaCapabilities.CanGetDuration = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanGetDuration);
			m_mediaCapabilities.CanGetStopPosition = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanGetStopPos);
			m_mediaCapabilities.CanPlayBackwards = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanPlayBackwards);
			m_mediaCapabilities.CanSeekAbsolute = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanSeekAbsolute);
			m_mediaCapabilities.CanSeekBackwards = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanSeekBackwards);
			m_mediaCapabilities.CanSeekForwards = GetCapability(capabilities, AMSeekingSeekingCapabilities.CanSeekForwards);
		}

		/// <summary>
		/// Used for looping: rewinds the graph to 0 without changing the stop position. The cached
		/// position is written without a notification.
		/// </summary>
		private void seekToStart()
		{
			m_mediaSeeking.SetPositions(
				/* Current */ 0,
				AMSeekingSeekingFlags.AbsolutePositioning,
				/* Stop    */ (DsLong) null,
				AMSeekingSeekingFlags.NoPositioning);

			m_position = 0;
			updateFrameNumber(0);
		}

		private void setAuthoredFrameRate(double authoredFrameRate)
		{
			if (m_authoredFrameRate == authoredFrameRate)
			{
				return;
			}
			m_authoredFrameRate = authoredFrameRate;
			OnPropertyChanged("AuthoredFrameRate");
		}

		private void setCurrentPositionFormat(MediaPositionFormat format)
		{
			if (m_currentPositionFormat == format)
				return;
			m_currentPositionFormat = format;
			OnPropertyChanged("CurrentPositionFormat");
		}

		private void setDuration(long duration)
		{
			if (m_duration == duration)
				return;
			m_duration = duration;
			OnPropertyChanged("Duration");
		}

		private void setFrameNumber(long frameNumber)
		{
			if (m_frameNumber == frameNumber)
				return;

			m_frameNumber = frameNumber;
			OnPropertyChanged("FrameNumber");
		}

		/// <summary>
		/// A null interface resets the format to None and the duration to 0. Otherwise the
		/// capabilities are read, the preferred time format is requested, and the format read back
		/// is published, because the graph may keep a different one.
		/// </summary>
		private void setMediaSeekingInterface(IMediaSeeking mediaSeeking)
		{
			m_mediaSeeking = mediaSeeking;

			if (mediaSeeking == null)
			{
				CreateLogEntry(ErrorSeverity.Error, "setMediaSeekingInterface", "mediaSeeking not available");
				setCurrentPositionFormat(MediaPositionFormat.None);
				setDuration(0);
			}
			else
			{
				CreateLogEntry(ErrorSeverity.Info, "setMediaSeekingInterface", "mediaSeeking available");

				m_failureMode = MediaFailureMode.ErrorRetrievingSeekingCapabilities;
				AMSeekingSeekingCapabilities capabilities;
				int hr = m_mediaSeeking.GetCapabilities(out capabilities);
				CheckDsReturnValue("setMediaSeekingInterface", hr);

				processCapabilities(capabilities);
			
				Guid desiredTimeFormat = ConvertTimeFormat(m_preferredPositionFormat);
				mediaSeeking.SetTimeFormat(desiredTimeFormat);

				Guid actualTimeFormat;
				mediaSeeking.GetTimeFormat(out actualTimeFormat);
				setCurrentPositionFormat(ConvertTimeFormat(actualTimeFormat));

				long duration;
				mediaSeeking.GetDuration(out duration);
				setDuration(duration);
			}
		}

		private void setNumberOfFrames(long numberOfFrames)
		{
			if (m_numberOfFrames == numberOfFrames)
			{
				return;
			}

			m_numberOfFrames = numberOfFrames;
			OnPropertyChanged("NumberOfFrames");
		}

		private void setPosition(long position)
		{
			if (m_position == position)
				return;
			m_position = position;
			OnPropertyChanged("Position");
		}

		/// <summary>
		/// One specific HRESULT from SetRate is let through unchecked; every other result goes to
		/// CheckDsReturnValue under ErrorSettingPlaybackRate.
		/// </summary>
		private void setRateIgnoreAudioError(double rate)
		{
			int hr = m_mediaSeeking.SetRate(rate);
			if (hr != -2147220900)
			{
				m_failureMode = MediaFailureMode.ErrorSettingPlaybackRate;
				CheckDsReturnValue("setRateIgnoreAudioError", hr);
			}
		}

		private void setSpeedRatio(double ratio)
		{
			if (m_speedRatio == ratio)
				return;

			m_speedRatio = ratio;
			OnPropertyChanged("SpeedRatio");
		}

		/// <summary>
		/// The timer and its Tick handler are created only once, so repeated starts do not attach
		/// the handler twice. The window procedure hook is added on every start, and stopGraphTimer
		/// removes it.
		/// </summary>
		private void startGraphTimer()
		{
			if (m_positionTimer == null)
			{
				m_positionTimer = new DispatcherTimer();
				m_positionTimer.Interval = TimeSpan.FromMilliseconds(100);
				m_positionTimer.Tick += new EventHandler(onGraphTimerTick);
			}

			AddWndProcHook();
			if (m_positionTimer.IsEnabled == false)
			{
				m_positionTimer.Start();
			}
		}

		/// <summary>
		/// The hook is removed even when no timer was ever created.
		/// </summary>
		private void stopGraphTimer()
		{
			RemoveWndProcHook();
			if (m_positionTimer == null)
			{
				return;
			}
			if (m_positionTimer.IsEnabled == true)
			{
				m_positionTimer.Stop();
			}
		}

		/// <summary>
		/// Calls from other threads are passed synchronously to the dispatcher, so setFrameNumber
		/// and its notification always run on the owning thread. Rounding is used here; for
		/// example, 1,100,000 at 400,000 per frame is 2.75, which becomes frame 3.
		/// </summary>
		private void updateFrameNumber(long positionInMediaTime)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new PositionDelegate(updateFrameNumber), positionInMediaTime);
				return;
			}

			long frameNumber;
			if (MediaFileInformation.MediaTimePerFrame > 0)
			{
				frameNumber = (long) Math.Round((double) positionInMediaTime / (double) MediaFileInformation.MediaTimePerFrame);
			}
			else
			{
				frameNumber = 0;
			}
			setFrameNumber(frameNumber);
		}

		private delegate void PositionDelegate(long position);

		#endregion

		#region Private Variables

		private double m_authoredFrameRate;
		private MediaPositionFormat m_currentPositionFormat;
		private long m_duration;
		/// <summary>
		/// Set when the graph reports completion without looping; PlayInternal reads it to restart
		/// from position 0.
		/// </summary>
		private bool m_ended;
		private long m_frameNumber;
		private bool m_loop;
		private long m_numberOfFrames;
		private long m_position;
		private DispatcherTimer m_positionTimer;
		private MediaPositionFormat m_preferredPositionFormat;
		private Uri m_source;
		private double m_speedRatio;
		/// <summary>
		/// Chooses the demuxer in buildGraph and whether a decoder is inserted in
		/// hookSourceFilterToRenderer.
		/// </summary>
		private FormatType m_formatType;

		private IBaseFilter m_demuxer;
		private IBaseFilter m_fileSource;
		private IMediaSeeking m_mediaSeeking;
		private MediaCapabilities m_mediaCapabilities;
		#endregion

		#region Constructors and Finalizers
		public DirectShowPlayer(MediaDisplayMode videoDisplayMode)
			: base(videoDisplayMode, "DirectShowPlayer")
		{
			m_mediaCapabilities = new MediaCapabilities();
			// OpenSource applies m_speedRatio to each new graph, so this starts at normal speed
			// rather than a rate of 0.
			m_speedRatio = 1;
		}
		#endregion
	}
}
