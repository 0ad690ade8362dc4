/*
 * A WPF user control that records microphone audio to a temporary file and plays a chosen sound
 * file with a scrub bar, a volume setting and a microphone level meter. Record toggles capture:
 * the first call starts a SoundCapturePlayer writing a GUID-named .avi in the app temp folder, and
 * the next call stops it, transcodes it to .wav and reports the path through NewRecordingComplete.
 * Playback, seeking and duration lookups all share one System.Windows.Media.MediaPlayer, so
 * InputSoundFile and Record release it through KillPlayer before they change the source or start
 * capturing. Button state is set in ConfigureButtons, which hops to the UI thread, and state
 * changes go out through PlayStatusChanged. PreRecordClicked and PrePlayClicked let handlers
 * cancel an action before it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.MediaPlayer.Players;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    public partial class SoundRecorder : UserControl, IDisposable, INotifyPropertyChanged
	{
		// Status event available externally (very useful).
		public enum Status
		{
			Idle,
			Recording,
			Playing,
			Paused,
			/// <summary>
			/// The control raises this only from the reset-audio button and does not change its own
			/// file or player when it does.
			/// </summary>
			Clear
		}

		public delegate void NewRecordingCompleteEvent(object sender, String newRecordingPath);

		public delegate void PlayStatusChangedEvent(object sender, Status status);

		public delegate void RecordClickedEvent(object sender, PreButtonClickedArgs args);

		public delegate void PlayClickedEvent(object sender, PreButtonClickedArgs args);

		public delegate void RecordRequestedEvent(object sender, String audioDevice);

		ClassLogger m_logger = new ClassLogger(LoggingLibrary.MediaPlayer, "SoundRecorder");

		public event PlayStatusChangedEvent PlayStatusChanged;
		public event NewRecordingCompleteEvent NewRecordingComplete;
		public event RecordRequestedEvent RecordButtonClicked;
		public event RecordClickedEvent PreRecordClicked;
        public event PlayClickedEvent PrePlayClicked;
        
        /// <summary>
        /// Used only to feed the level meter. It is separate from m_capture, which does the actual
        /// recording.
        /// </summary>
        private Sound.SoundRecorder m_listener;
        /// <summary>
        /// A non-null value means a capture is running, and Record uses this to decide whether to
        /// start or stop.
        /// </summary>
        private SoundCapturePlayer m_capture;
        private System.Windows.Media.MediaPlayer m_mediaPlayer;
        private String m_outputFile;
        /// <summary>
        /// Starts as false, and CreateListener builds the level-meter listener only when this is
        /// true.
        /// </summary>
        private Boolean m_supportedOs = false;
        private String m_AudioDevicePath;
        private Boolean m_isRecording;
        private Boolean m_isPaused;
        private Boolean m_isPlaying;
        /// <summary>
        /// Set while the user drags the scrub bar, so that CompositionTarget_Rendering does not
        /// write the playback position back over the thumb.
        /// </summary>
        private Boolean m_isMoving; 


        private enum ButtonConfigurations
        {
            Stopped,
            Recording,
            Playing
        }

        // Used for mic level meter.
        private delegate void LevelMeterDelegate(object sender, short dataChunk);
        private delegate void ConfigureButtonsDelegate(ButtonConfigurations configuration);

        // Returns the path to the recording (must call after a Record)
        public String OutputSoundFile { get { return m_outputFile; } }
        public String AudioDevicePath
        {
            get { return m_AudioDevicePath; }
            // If a capture is running, Record() is called first to stop and transcode it on the
            // old device. If a PreRecordClicked handler cancels that call, capture continues on
            // the old device while the path still changes.
            set { if (m_isRecording) Record(); m_AudioDevicePath = value; ConfigureButtons(ButtonConfigurations.Stopped);   }
        }
        public Boolean IsRecording 
        { 
            get { return m_isRecording; } 
            set { m_isRecording = value; OnPropertyChanged("IsRecording"); }
        }
        public Boolean IsPlaying 
        { 
            get { return m_isPlaying; }
            set { m_isPlaying = value; OnPropertyChanged("IsPlaying"); }
        }
        public Boolean IsPaused 
        {
            get { return m_isPaused; }
            set { m_isPaused = value; OnPropertyChanged("IsPaused"); }
        }
        /// <summary>
        /// Returns the length in milliseconds, or 0 when no file is set. Reading it goes through
        /// GetPlayerTime, which blocks for half a second and reopens the shared player on this
        /// file.
        /// </summary>
        public double InputSoundFileLength
        {
            get
            {
                double dretval = 0;
                if (!String.IsNullOrEmpty(InputSoundFile))
                {
                    dretval = GetPlayerTime(InputSoundFile);
                }
                return dretval;
            }
        }
        public double Volume
        {
            get
            {
                if (m_mediaPlayer == null) return 0;
                return m_mediaPlayer.Volume;
            }
            // PropertyChanged is raised even when there is no player, so bindings refresh although
            // the value is dropped.
            set
            {
                if (m_mediaPlayer != null)
                {
                    m_mediaPlayer.Volume = value;
                }
                OnPropertyChanged("Volume");
            }
        }

        public static readonly DependencyProperty PlayButtonVisibleProperty =
            DependencyProperty.Register("PlayButtonVisible", typeof(Boolean), typeof(SoundRecorder),
                                        new FrameworkPropertyMetadata(true));

        public Boolean PlayButtonVisible
        {
            get { return (Boolean)GetValue(PlayButtonVisibleProperty); }
            set { SetValue(PlayButtonVisibleProperty, value); }
        }

        public static readonly DependencyProperty InputSoundFileProperty =
            DependencyProperty.Register("InputSoundFile", typeof (String), typeof (SoundRecorder),
                                        new FrameworkPropertyMetadata(null, OnInputSoundFileChanged));
        
        /// <summary>
        /// Only assignments through this wrapper kill the player, update the buttons and reload. A
        /// binding or style sets the dependency property through SetValue and skips this setter.
        /// </summary>
        public String InputSoundFile
        {
            get { return (String)GetValue(InputSoundFileProperty); }
            set 
            {
                // The old player is released first, so a new file never plays on top of the
                // previous one. Play, stop and reset stay enabled only while the path names an
                // existing file.
                KillPlayer();
                SetValue(InputSoundFileProperty, value);
                if (String.IsNullOrEmpty(InputSoundFile) || !File.Exists(InputSoundFile))
                {
                    btnPlay.IsEnabled = false;
                    btnStop.IsEnabled = false;
                    btnResetAudio.IsEnabled = false;
                }
                else
                {
                    btnPlay.IsEnabled = true;
                    btnStop.IsEnabled = true;
                    btnResetAudio.IsEnabled = true;
                    LoadPlayer(value);
                }                
            }
        }

        /// <summary>
        /// Static WPF callback that forwards to the instance hook, so derived controls can react by
        /// overriding the virtual method below.
        /// </summary>
        private static void OnInputSoundFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SoundRecorder)d;
            control.OnInputSoundFileChanged(e);
        }

        protected virtual void OnInputSoundFileChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        public SoundRecorder()
		{
			InitializeComponent();
            // Makes the XAML bindings resolve against this control's own properties, such as
            // IsRecording and Volume.
            DataContext = this;

            // The final argument set to true (handledEventsToo) makes these handlers run even
            // after the slider has marked the mouse events as handled.
            positionSlider.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(positionSlider_PreviewMouseLeftButtonDown), true);
            positionSlider.AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(positionSlider_PreviewMouseLeftButtonUp), true);
            positionSlider.AddHandler(MouseLeaveEvent, new System.Windows.Input.MouseEventHandler(positionSlider_MouseLeave), true);
        }

        /// <summary>
		/// Resets the recorder: the listener is restarted for the level meter
        /// and the player is replaced by a fresh one.
		/// </summary>
		public void Reset()
		{
            KillListener();
            KillRecorder();
            KillPlayer();

            m_outputFile = null;
            // Goes through the InputSoundFile setter, which disables play, stop and reset because
            // the path is now empty.
            InputSoundFile = null;
            ConfigureButtons(ButtonConfigurations.Stopped);
            
            // Make sure a listener exists
            CreateListener();

            // Make a new player - keep it alive
            m_mediaPlayer = new System.Windows.Media.MediaPlayer();

            // Reset previous playback events
            if (PlayStatusChanged != null) PlayStatusChanged(this, Status.Idle);
		}

		public void Dispose()
		{
            // Stops a running capture without transcoding it and without raising
            // NewRecordingComplete.
            KillRecorder();
            KillPlayer();
            KillListener();
		}

		private void ConfigureButtons(ButtonConfigurations configuration)
		{
			// Called from capture and player callbacks as well. Off the UI thread, the call is
			// queued with BeginInvoke and runs later.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new ConfigureButtonsDelegate(ConfigureButtons), new object[] { configuration });
				return;
			}

			switch (configuration)
			{
				case ButtonConfigurations.Recording:
					// Start Record (red) and (Records are not allowed while we are playing).
					btnPlay.IsEnabled = false;
					levelMeter.IsRecording = true;
					break;
				// Only the icon changes here. btnPlay stays enabled so that the same button can
				// pause.
				case ButtonConfigurations.Playing:
					btnPlay.Content = Resources["PauseIcon"];
					levelMeter.IsRecording = false;
					break;
				default: // Stopped
					btnPlay.Content = Resources["PlayIcon"];
					// In the Stopped state, play is enabled only if the current input file exists
					// on disk.
					if (String.IsNullOrEmpty(InputSoundFile) || !File.Exists(InputSoundFile))
					{
						btnPlay.IsEnabled = false;
					}
					else
					{
						btnPlay.IsEnabled = true;
					}
					levelMeter.IsRecording = false;
					break;
			}
		}

		/// <summary>
		/// Acts as a toggle. With no capture it starts recording; with a capture running it stops,
		/// transcodes and publishes the result. A PreRecordClicked handler that sets Cancel skips
		/// both branches.
		/// </summary>
		public void Record()
		{
			// Check to see if someone is handling the RECORD event (allowing cancel)
			Boolean cancel = false;
			if (PreRecordClicked != null)
			{
				PreButtonClickedArgs args = new PreButtonClickedArgs();
				args.Cancel = false;
				PreRecordClicked(this, args);
				cancel = args.Cancel;
			}

			if (cancel == false)
			{
				// Playback is released before capture starts or ends, so the shared player never
				// holds a file while a recording is in progress.
				KillPlayer();

				if (m_capture == null)
				{
                    // Status.Recording is raised and IsRecording set before the capture starts, so
                    // both hold even if CreateRecorder throws.
                    if (PlayStatusChanged != null)
						PlayStatusChanged(this, Status.Recording);
					IsRecording = true;
					CreateRecorder();
				}
				else
				{
					IsRecording = false;
					KillRecorder();
					ConfigureButtons(ButtonConfigurations.Stopped);
					
                    // Transcode the recording
					try
					{
						Transcoder transcoder = new Transcoder();
						// Each stop produces a new GUID-named .wav in the app temp folder, so
						// earlier recordings are not overwritten.
						String finalSoundFile = System.IO.Path.Combine(Utilities.GetAppTempDirectoryPath(), Guid.NewGuid() + ".wav");

						Int32 transcodeResult = transcoder.Transcode(m_outputFile, finalSoundFile, Transcoder.FormatType.WAV_Audio);
						// On a non-zero result, m_outputFile still points at the .avi capture, and
						// that path is what NewRecordingComplete reports.
						if (transcodeResult == 0)
						{
							// Swap the outputfile to the new one
							m_outputFile = finalSoundFile;
						}

						if (NewRecordingComplete != null)
							NewRecordingComplete(this, m_outputFile);

						if (PlayStatusChanged != null)
							PlayStatusChanged(this, Status.Idle);
					}
                    catch (Exception ex)
                    {
                       // If transcoding throws, neither NewRecordingComplete nor the Idle status
                       // is raised.
                       m_logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name, 
                           string.Format("Creation of SoundRecorder object failed (Record mode).  " +
                                         "SoundInputDevice Path is {0}.  Output file is {1}", 
                                         AudioDevicePath, m_outputFile), 
                                         "Failed to capture microphone input.");
                    }
				}
			}
		}
        
		private void KillListener()
		{
			// Listener
			if (m_listener != null)
			{
				// The handler is detached before Stop, so no level updates reach the meter from a
				// listener that is shutting down.
				m_listener.LevelMeterFeedback -= m_recorder_LevelMeterFeedback;
				m_listener.Stop();
				m_listener.Dispose();
				m_listener = null;
			}
		}

		private void KillRecorder()
		{
			// Recorder
			if (m_capture != null)
			{
				// StopRecord runs before Dispose, so the capture object finishes with its output
				// file before it is released.
				m_capture.StopRecord();
				m_capture.Dispose();
				m_capture = null;
			}
		}

		/// <summary>
		/// Builds the capture object for the device named by m_AudioDevicePath and starts writing
		/// to a new temp file. A missing device or an exception leaves the buttons in the Stopped
		/// state.
		/// </summary>
		private void CreateRecorder()
		{
            

			try
			{
				// Generate a random name for the container with appropriate path
				m_outputFile = (System.IO.Path.Combine(Utilities.GetAppTempDirectoryPath(), Guid.NewGuid() + ".avi"));

				// Create the audio capture player.
                m_capture = new SoundCapturePlayer { AudioInputDevice = MediaUtilities.GetDeviceFromPath(m_AudioDevicePath) };
                // Without a device the capture object is released and the state returns to
                // stopped, so the next Record call starts a new capture.
                if (m_capture.AudioInputDevice == null)
                {
                    m_capture.Dispose();
                    m_capture = null;
                    m_outputFile = null;
                    IsRecording = false;
                    ConfigureButtons(ButtonConfigurations.Stopped);
                    if (PlayStatusChanged != null)
                        PlayStatusChanged(this, Status.Idle);
                    return;
                }

				// The button layout switches to Recording only after StartRecord returns. If it
				// throws, the catch below restores the Stopped layout instead.
				m_capture.StartRecord(m_outputFile);
				ConfigureButtons(ButtonConfigurations.Recording);
			}
			catch (Exception ex)
			{
                m_logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name,
                    string.Format("Creation of SoundRecorder object failed (Record mode).  SoundInputDeviceId is {0}.  Output file is {1}",
                                  m_capture != null ? (object)m_capture.AudioInputDevice : null, m_outputFile),
                                  "Failed to capture microphone input.");
                // IsRecording is not reset here, and m_capture keeps whatever object was built
                // before the exception.
                m_outputFile = null;
				ConfigureButtons(ButtonConfigurations.Stopped);
			}
		}

		private void CreateListener()
		{
			// Only on supported systems
			if (m_supportedOs)
			{
				// Use the first audio input device, if there is one.
				Int32 inputDevice = -1;

                // Only whether any input device exists matters here. When one does, index 0 is
                // used, whatever m_AudioDevicePath says.
                List<string> audioDevices = MediaUtilities.GetAudioInputDevices();
                if (audioDevices.Count > 0)
                    inputDevice = 0;
                
				// We have a device - start listening.
				if (inputDevice >= 0)
				{
					try
					{
						m_listener = Sound.SoundRecorder.StartListening(inputDevice, 8000, 16, 1, 4096, 4);
						m_listener.LevelMeterFeedback += m_recorder_LevelMeterFeedback;
					}
					catch (Exception ex)
					{
                        m_logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name,
                            string.Format("Creation of SoundRecorder object failed (Listen mode).  SoundInputDeviceId is {0}",
                                          inputDevice),
                                          "Failed to capture microphone input.");

                        // A failed start leaves no listener, so the level meter simply receives no
                        // updates.
                        m_listener = null;
					}
				}
			}
		}

		/// <summary>
		/// Clears the playing and paused flags through the fields, so no PropertyChanged is raised
		/// for IsPlaying or IsPaused. It then stops the media, shows the Play icon and reports
		/// Idle.
		/// </summary>
		private void StopPlayer()
		{
			if (m_mediaPlayer != null)
			{
				lock (m_mediaPlayer)
				{
					m_isPlaying = false;
					m_isPaused = false;

					m_mediaPlayer.Stop();
					ConfigureButtons(ButtonConfigurations.Stopped);

					if (PlayStatusChanged != null)
						PlayStatusChanged(this, Status.Idle);
				}
			}
        }

        private void LoadPlayer(String filename)
        {
            // Create a player if needed
            if (m_mediaPlayer == null)
                m_mediaPlayer = new System.Windows.Media.MediaPlayer();

            // A missing or empty path leaves the player without a source, so StartPlayer will do
            // nothing afterwards.
            if (!String.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                // The MediaOpened handler removes itself after it runs once, so this subscription
                // is repeated on every load.
                m_mediaPlayer.MediaOpened += m_mediaPlayer_MediaOpened;
                m_mediaPlayer.Open(new Uri(filename));
                // Assigns the volume to itself only to raise PropertyChanged for Volume.
                Volume = m_mediaPlayer.Volume;  // force an "update" on the volume control
            }

        }

        /// <summary>
        /// Used both for a fresh start and to resume after a pause. Nothing happens unless
        /// LoadPlayer has given the player a source.
        /// </summary>
        private void StartPlayer()
        {
            if (m_mediaPlayer.Source != null)
            {
                m_mediaPlayer.MediaEnded += m_mediaplayer_MediaEnded;
                m_isPaused = false;
                m_isPlaying = true;
                m_mediaPlayer.Play();

                ConfigureButtons(ButtonConfigurations.Playing);
                if (PlayStatusChanged != null)
                    PlayStatusChanged(this, Status.Playing);
            }
        }

        /// <summary>
        /// The Stopped layout shows the Play icon while m_isPlaying stays true, so the next play
        /// click resumes through StartPlayer instead of reloading.
        /// </summary>
        private void PausePlayer()
        {
            m_mediaPlayer.Pause();
            m_isPaused = true;
            ConfigureButtons(ButtonConfigurations.Stopped);
            if (PlayStatusChanged != null)
                PlayStatusChanged(this, Status.Paused);
        }


		/// <summary>
		/// StopPlayer runs inside this lock and takes the same lock again. Monitor locks are
		/// re-entrant on one thread, so it does not block. Because of StopPlayer, Idle is reported
		/// before the player is closed and set to null.
		/// </summary>
		private void KillPlayer()
		{
			if (m_mediaPlayer != null)
			{
				lock (m_mediaPlayer)
				{
					// Stop the player before releasing it
					StopPlayer();
					m_mediaPlayer.MediaEnded -= m_mediaplayer_MediaEnded;
                    m_mediaPlayer.MediaOpened -= m_mediaPlayer_MediaOpened;
					m_mediaPlayer.Close();
					m_mediaPlayer = null;
				}
			}
		}

        /// <summary>
        /// Opens the file on the shared player, replacing any source it had, and returns the
        /// duration in milliseconds. For example, a 2.5-second clip returns 2500.
        /// </summary>
        private double GetPlayerTime(string fileName)
        {
            double dretval = 0;

            // Create a player if needed
            if (m_mediaPlayer == null)
                m_mediaPlayer = new System.Windows.Media.MediaPlayer();

            if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                m_mediaPlayer.Open(new Uri(fileName));
                // This blocks the calling thread for half a second, after the open so the player
                // can read the file. MediaPlayer.Open is asynchronous, so the duration can still
                // be unknown, and 0 is returned then.
                System.Threading.Thread.Sleep(500);
                if (m_mediaPlayer.NaturalDuration.HasTimeSpan)
                    dretval = m_mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;
            }

            return dretval;
        }

		/// <summary>
		/// Raises RecordButtonClicked with the current audio device path, so that
		/// a handler connected to the RECORD button can take its own action.
		/// </summary>
		public void RaiseRecordEvent()
		{
			// If anyone is connected to the audio monitor, raise the event
			if (RecordButtonClicked != null)
			{
				RecordButtonClicked(this, m_AudioDevicePath);
			}
		}

		#region ***** Events *****


		private void btnRecord_Click(object sender, RoutedEventArgs e)
		{
			RaiseRecordEvent();
		}

		/// <summary>
		/// Trace of a click: playing and not paused pauses; playing and paused resumes; not playing
		/// creates a player if needed, loads InputSoundFile when there is no source, and then
		/// starts.
		/// </summary>
		private void btnPlay_Click(object sender, RoutedEventArgs e)
		{
			// See if we need to prevent playback
			Boolean cancel = false;
			if (PrePlayClicked != null)
			{
				PreButtonClickedArgs args = new PreButtonClickedArgs();
				args.Cancel = false;
				PrePlayClicked(this, args);
				cancel = args.Cancel;
			}

			if (cancel == false)
			{
				if (m_isPlaying)
				{
					if (m_isPaused)
						StartPlayer();
					else
						PausePlayer();
				}
				else
				{
					// Create a player if needed
					if (m_mediaPlayer == null)
						m_mediaPlayer = new System.Windows.Media.MediaPlayer();
                    
					// Add new playback?
					if (m_mediaPlayer.Source == null)
					{
                        LoadPlayer(InputSoundFile);
					}
					StartPlayer();
				}
			}
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
		{
			StopPlayer();
		}
        
        /// <summary>
        /// Only reports Status.Clear. Play, stop and reset stay enabled until InputSoundFile
        /// changes.
        /// </summary>
        private void btnResetAudio_Click(object sender, RoutedEventArgs e)
        {
            if (PlayStatusChanged != null)
                PlayStatusChanged(this, Status.Clear);
        }

		private void UserControl_Initialized(object sender, EventArgs e)
		{
			// Launch our start command for the SoundRecorder to get sound levels, but not record
			if (m_supportedOs)
			{
				CreateListener();
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Unloading releases the player but keeps any running capture and the level listener.
			KillPlayer();

			// event handlers
			CompositionTarget.Rendering -= CompositionTarget_Rendering;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            // Rendering updates of the scrub bar run only while the control is loaded, between
            // this subscription and the one removed in UserControl_Unloaded.
            positionSlider.Value = 0;
            
            // form level player event handlers
			CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Sets the slider range in milliseconds and shows position and length in seconds. For
        /// example, a 2500 ms file at position 0 formats as 0 and 2.5 through the localized string.
        /// </summary>
        private void m_mediaPlayer_MediaOpened(object sender, EventArgs e)
        {
            // Scrub Bar - total time.
            if (m_mediaPlayer.NaturalDuration.HasTimeSpan)
                positionSlider.Maximum = m_mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;

            tbPosition.Text = String.Format(LocaleSelector.Instance.Strings["TotalSoundLengthFormatString"], positionSlider.Value / 1000, positionSlider.Maximum / 1000);

            // rip from event system
            m_mediaPlayer.MediaOpened -= m_mediaPlayer_MediaOpened;
        }

        /// <summary>
        /// Handles the end of playback. StopPlayer reports Idle and restores the Play icon, and the
        /// handler is removed again because StartPlayer adds it on every start.
        /// </summary>
        private void m_mediaplayer_MediaEnded(object sender, EventArgs e)
		{
			// Stop the player if the audio has finished playing
			StopPlayer();
			// Avoid Mem Leak
			m_mediaPlayer.MediaEnded -= m_mediaplayer_MediaEnded;
		}

        /// <summary>
        /// Level samples arrive on the listener's thread. Invoke is synchronous, so that thread
        /// waits until the UI thread has set the meter.
        /// </summary>
        private void m_recorder_LevelMeterFeedback(object sender, short dataChunk)
        {
			if (!Dispatcher.CheckAccess())
			{
				object[] range = new object[2];
				range[0] = sender;
				range[1] = dataChunk;
				Dispatcher.Invoke(new LevelMeterDelegate(m_recorder_LevelMeterFeedback), range);
				return;
			}

			levelMeter.Level = dataChunk;
        }

        /// <summary>
        /// Pauses playback and seeks to the slider value while the user drags. m_isMoving keeps the
        /// per-frame update from moving the thumb back.
        /// </summary>
        private void positionSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_mediaPlayer != null)
            {
                m_isMoving = true;
                m_mediaPlayer.Pause();
                m_mediaPlayer.Position = TimeSpan.FromMilliseconds(positionSlider.Value);
            }
        }

        private void positionSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Position = TimeSpan.FromMilliseconds(positionSlider.Value);
            }

            // Playback resumes only if it was playing and not paused before the drag. A paused
            // player stays paused at the new position.
            if (m_mediaPlayer != null && m_isPaused == false && m_isPlaying == true)
            {
                m_mediaPlayer.Play();
            }
            m_isMoving = false;         
        }

        /// <summary>
        /// If the pointer leaves the slider during a drag, playback resumes at the current media
        /// position, and the slider value is not applied as a seek.
        /// </summary>
        private void positionSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_isMoving == false)
                return;

            if (m_mediaPlayer != null && m_isPaused == false && m_isPlaying == true)
            {    
                m_mediaPlayer.Play();
            }

            m_isMoving = false;         
         }

        /// <summary>
        /// Fires for both user drags and per-frame updates, so the position text follows playback.
        /// </summary>
        private void positionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            tbPosition.Text = String.Format(LocaleSelector.Instance.Strings["TotalSoundLengthFormatString"], positionSlider.Value / 1000, positionSlider.Maximum / 1000);
        }

        /// <summary>
        /// Runs once per rendered frame and copies the media position in milliseconds into the
        /// slider. It skips this while a drag is in progress or while the duration is still
        /// unknown.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (m_mediaPlayer != null)
            {
                // Scrub bar updates (Ugly but effective).
                if (m_mediaPlayer.NaturalDuration.HasTimeSpan == true && m_isMoving == false)
                    positionSlider.Value = m_mediaPlayer.Position.TotalMilliseconds; 
            }
        }

        #endregion

        #region ***** PropertyChanged handling for data binding *****
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler txHandler = PropertyChanged;
            if (txHandler != null)
            {
                txHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
