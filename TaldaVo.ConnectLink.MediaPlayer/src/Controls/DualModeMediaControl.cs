using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.MediaPlayer.Players;
using FormatType = TaldaVo.ConnectLink.Common.Video.Transcoder.FormatType;
using MediaPlayerState = TaldaVo.Media.MediaPlayerState;
using MediaPlayerStateChangedEventArgs = TaldaVo.Media.MediaPlayerStateChangedEventArgs;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// The video player control: a MediaPlayerElement with frame stepping, mute and snapshots,
    /// and in clip mode a bar to mark a clip and to record sound over the video. The player
    /// element is created when it is first needed, so the display mode set after construction
    /// is the one it uses.
    /// </summary>
    public class DualModeMediaControl : UserControl, IDisposable
    {
        public enum DisplayOperationMode
        {
            Null,
            Player,
            Clip,
            Both,
            BothModes = Both
        }

        /// <summary>Frames moved by StepMultipleForward and StepMultipleBackward.</summary>
        private const int MultipleStepFrames = 10;

        public static readonly RoutedEvent ImageCapturedEvent = DirectShowMediaElement.ImageCapturedEvent.AddOwner(typeof(DualModeMediaControl));
        public static readonly RoutedEvent MediaFailedEvent = DirectShowMediaElement.MediaFailedEvent.AddOwner(typeof(DualModeMediaControl));
        public static readonly RoutedEvent VideoClipRequestedEvent = register("VideoClipRequested");
        public static readonly RoutedEvent PlayerStateChangedEvent = register("PlayerStateChanged");
        public static readonly RoutedEvent SeekPositionChangedEvent = register("SeekPositionChanged");
        public static readonly RoutedEvent AudioRecordStartedEvent = register("AudioRecordStarted");
        public static readonly RoutedEvent AudioRecordedEvent = register("AudioRecorded");

        private readonly Grid m_grid = new Grid();
        private readonly StackPanel m_clipBar = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly TextBlock m_clipText = new TextBlock { Foreground = System.Windows.Media.Brushes.White, Margin = new Thickness(4) };
        private readonly TextBlock m_errorText = new TextBlock { Foreground = System.Windows.Media.Brushes.White, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };

        /// <summary>
        /// Whether a failure's message is shown over the video (true unless the caller shows its own).
        /// </summary>
        public bool ShowErrorText { get; set; } = true;
        private readonly CheckBox m_replaceAudio = new CheckBox { Content = "Replace sound", Foreground = System.Windows.Media.Brushes.White, Margin = new Thickness(4) };
        private readonly SoundRecorder m_recorder = new SoundRecorder();
        private MediaPlayerElement m_player;
        private MediaDisplayMode m_videoDisplayMode = MediaDisplayMode.MatchAspectRatio;
        private MediaState m_loadedBehavior = MediaState.Manual;
        private bool m_loop;
        private DisplayOperationMode m_operationMode = DisplayOperationMode.Player;
        private MediaPlayerState m_playerState = MediaPlayerState.Unloaded;
        private double m_volumeBeforeMute = 1.0;
        private long m_clipStart = -1;
        private long m_clipEnd = -1;
        private long m_clipStartFrame;
        private long m_clipEndFrame;
        private long m_recordStartInMilliseconds;

        public DualModeMediaControl()
        {
            m_grid.RowDefinitions.Add(new RowDefinition());
            m_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Button markStart = new Button { Content = "[", ToolTip = "Mark clip start", Margin = new Thickness(2) };
            markStart.Click += (sender, e) => markClip(true);
            Button markEnd = new Button { Content = "]", ToolTip = "Mark clip end", Margin = new Thickness(2) };
            markEnd.Click += (sender, e) => markClip(false);
            m_clipBar.Children.Add(markStart);
            m_clipBar.Children.Add(markEnd);
            m_clipBar.Children.Add(m_clipText);
            m_clipBar.Children.Add(m_recorder);
            m_clipBar.Children.Add(m_replaceAudio);
            Grid.SetRow(m_clipBar, 1);
            m_grid.Children.Add(m_clipBar);

            m_recorder.RecordButtonClicked += recorder_RecordButtonClicked;
            m_recorder.NewRecordingComplete += recorder_NewRecordingComplete;

            Content = m_grid;
            updateClipBar();
        }

        #region Events

        public event RoutedEventHandler ImageCaptured
        {
            add { AddHandler(ImageCapturedEvent, value); }
            remove { RemoveHandler(ImageCapturedEvent, value); }
        }

        public event RoutedEventHandler MediaFailed
        {
            add { AddHandler(MediaFailedEvent, value); }
            remove { RemoveHandler(MediaFailedEvent, value); }
        }

        public event RoutedEventHandler VideoClipRequested
        {
            add { AddHandler(VideoClipRequestedEvent, value); }
            remove { RemoveHandler(VideoClipRequestedEvent, value); }
        }

        public event RoutedEventHandler PlayerStateChanged
        {
            add { AddHandler(PlayerStateChangedEvent, value); }
            remove { RemoveHandler(PlayerStateChangedEvent, value); }
        }

        public event RoutedEventHandler SeekPositionChanged
        {
            add { AddHandler(SeekPositionChangedEvent, value); }
            remove { RemoveHandler(SeekPositionChangedEvent, value); }
        }

        public event RoutedEventHandler AudioRecordStarted
        {
            add { AddHandler(AudioRecordStartedEvent, value); }
            remove { RemoveHandler(AudioRecordStartedEvent, value); }
        }

        public event RoutedEventHandler AudioRecorded
        {
            add { AddHandler(AudioRecordedEvent, value); }
            remove { RemoveHandler(AudioRecordedEvent, value); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Takes effect only before the player element is created (before a source is set).
        /// </summary>
        public MediaDisplayMode VideoDisplayMode
        {
            get { return m_videoDisplayMode; }
            set
            {
                m_videoDisplayMode = value;
                if (m_player != null)
                {
                    m_player.VideoDisplayMode = value;
                }
            }
        }

        public MediaState LoadedBehavior
        {
            get { return m_loadedBehavior; }
            set
            {
                m_loadedBehavior = value;
                if (m_player != null)
                {
                    m_player.LoadedBehavior = value;
                }
            }
        }

        public bool Loop
        {
            get { return m_loop; }
            set
            {
                m_loop = value;
                if (m_player != null)
                {
                    m_player.Loop = value;
                }
            }
        }

        public DisplayOperationMode OperationMode
        {
            get { return m_operationMode; }
            set
            {
                m_operationMode = value;
                updateClipBar();
            }
        }

        public Uri Source
        {
            get { return m_player == null ? null : m_player.Source; }
            set
            {
                // Clearing a source that was never set needs no player.
                if (value == null && m_player == null)
                {
                    return;
                }
                Player.Source = value;
                clearClip();
            }
        }

        public MediaPlayerState PlayerState
        {
            get { return m_playerState; }
        }

        /// <summary>The position in media time (100 ns units).</summary>
        public long Position
        {
            get { return m_player == null ? 0 : m_player.Position; }
        }

        public long FrameNumber
        {
            get { return m_player == null ? 0 : m_player.FrameNumber; }
        }

        /// <summary>0 until a source is open.</summary>
        public long MediaTimePerFrame
        {
            get { return m_player == null || m_player.MediaPlayer == null ? 0 : m_player.MediaTimePerFrame; }
        }

        public bool IsMuted { get; private set; }

        /// <summary>A clip is marked when its start lies before its end.</summary>
        public bool SelectedClipAvailable
        {
            get { return m_clipStart >= 0 && m_clipEnd > m_clipStart; }
        }

        private MediaPlayerElement Player
        {
            get
            {
                if (m_player == null)
                {
                    createPlayer();
                }
                return m_player;
            }
        }

        #endregion

        #region Methods

        public void SetSource(Uri source)
        {
            Source = source;
        }

        /// <summary>
        /// Opens the source with the demultiplexer and decoder of its format.
        /// </summary>
        public void SetSource(Uri source, FormatType formatType)
        {
            ((DirectShowPlayer)Player.MediaPlayer).SetSource(source, formatType);
            clearClip();
        }

        public void Play()
        {
            Player.Play();
        }

        public void Pause()
        {
            Player.Pause();
        }

        public void Stop()
        {
            Player.Stop();
        }

        public void TogglePlayPause()
        {
            if (m_playerState == MediaPlayerState.Playing)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void StepForward()
        {
            Player.FrameStep(1);
        }

        public void StepBack()
        {
            Player.FrameStep(-1);
        }

        public void StepMultipleForward()
        {
            Player.FrameStep(MultipleStepFrames);
        }

        public void StepMultipleBackward()
        {
            Player.FrameStep(-MultipleStepFrames);
        }

        /// <summary>
        /// Mutes or unmutes the sound. Returns true when the sound is on afterwards.
        /// </summary>
        public bool ToggleSound()
        {
            if (IsMuted)
            {
                Player.Volume = m_volumeBeforeMute;
            }
            else
            {
                m_volumeBeforeMute = Player.Volume;
                Player.Volume = 0;
            }
            IsMuted = !IsMuted;
            return !IsMuted;
        }

        public void GetSnapshot()
        {
            Player.GetSnapshot();
        }

        /// <summary>
        /// Asks for the marked clip to be cut (VideoClipRequested); nothing happens while no clip
        /// is marked.
        /// </summary>
        public void SaveClip(bool muteAudio)
        {
            if (!SelectedClipAvailable)
            {
                return;
            }
            VideoClipEventArgs args = new VideoClipEventArgs(Source.LocalPath, m_clipStart, m_clipEnd, m_clipStartFrame, m_clipEndFrame, muteAudio);
            args.RoutedEvent = VideoClipRequestedEvent;
            RoutedEventHelper.RaiseEvent(this, args);
        }

        public void OverrideVideoData(string codec, int width, int height, double frameRate)
        {
            Player.OverrideVideoData(codec, width, height, frameRate);
        }

        public void Dispose()
        {
            m_recorder.Dispose();
            if (m_player != null)
            {
                m_player.Dispose();
            }
        }

        #endregion

        #region Private methods

        private static RoutedEvent register(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualModeMediaControl));
        }

        private void createPlayer()
        {
            m_player = new MediaPlayerElement { VideoDisplayMode = m_videoDisplayMode, LoadedBehavior = m_loadedBehavior, Loop = m_loop };
            // An opened source is paused until it plays (LoadedBehavior Play starts it at once).
            m_player.MediaOpened += (sender, e) => setPlayerState(MediaPlayerState.Paused);
            m_player.MediaPlaying += (sender, e) => setPlayerState(MediaPlayerState.Playing);
            m_player.MediaPaused += (sender, e) => setPlayerState(MediaPlayerState.Paused);
            m_player.MediaStopped += (sender, e) => setPlayerState(MediaPlayerState.Stopped);
            m_player.MediaEnded += (sender, e) => setPlayerState(MediaPlayerState.Stopped);
            m_player.MediaClosed += (sender, e) => setPlayerState(MediaPlayerState.Unloaded);
            m_player.MediaFailed += (sender, e) =>
            {
                MediaFailedEventArgs failure = e as MediaFailedEventArgs;
                if (ShowErrorText && failure != null)
                {
                    m_errorText.Text = failure.Message;
                    m_errorText.Visibility = Visibility.Visible;
                }
                setPlayerState(MediaPlayerState.Error);
            };
            m_player.MediaOpened += (sender, e) => m_errorText.Visibility = Visibility.Collapsed;
            m_player.FrameNumberChanged += (sender, e) =>
                RoutedEventHelper.RaiseEvent(this, new MediaSeekPositionChangedEventArgs(m_player.FrameNumber, m_player.Position) { RoutedEvent = SeekPositionChangedEvent });
            m_grid.Children.Add(m_player);
            m_grid.Children.Add(m_errorText);
            // Initializing creates the display and the DirectShow player, which the source needs.
            if (!m_player.IsInitialized)
            {
                m_player.BeginInit();
                m_player.EndInit();
            }
        }

        private void setPlayerState(MediaPlayerState state)
        {
            if (state == m_playerState)
            {
                return;
            }
            MediaPlayerState previous = m_playerState;
            m_playerState = state;
            RoutedEventHelper.RaiseEvent(this, new MediaPlayerStateChangedEventArgs(state, previous) { RoutedEvent = PlayerStateChangedEvent });
        }

        private void updateClipBar()
        {
            bool clipping = m_operationMode == DisplayOperationMode.Clip || m_operationMode == DisplayOperationMode.Both;
            m_clipBar.Visibility = clipping ? Visibility.Visible : Visibility.Collapsed;
            if (clipping && String.IsNullOrEmpty(m_recorder.AudioDevicePath))
            {
                List<string> devices = MediaUtilities.GetAudioInputDevices();
                if (devices.Count > 0)
                {
                    m_recorder.AudioDevicePath = devices[0];
                }
            }
        }

        private void markClip(bool start)
        {
            if (start)
            {
                m_clipStart = Position;
                m_clipStartFrame = FrameNumber;
            }
            else
            {
                m_clipEnd = Position;
                m_clipEndFrame = FrameNumber;
            }
            m_clipText.Text = String.Format("{0} - {1}",
                m_clipStart < 0 ? "?" : MediaUtilities.GetMediaPositionString(m_clipStart, MediaPositionFormat.MediaTime),
                m_clipEnd < 0 ? "?" : MediaUtilities.GetMediaPositionString(m_clipEnd, MediaPositionFormat.MediaTime));
        }

        private void clearClip()
        {
            m_clipStart = -1;
            m_clipEnd = -1;
            m_clipText.Text = String.Empty;
        }

        /// <summary>
        /// The recorder's button starts a recording from the current position while the video
        /// plays; pressed again, it stops, and the recording is handed on as AudioRecorded.
        /// </summary>
        private void recorder_RecordButtonClicked(object sender, string audioDevice)
        {
            if (!m_recorder.IsRecording)
            {
                m_recordStartInMilliseconds = (long)MediaUtilities.ConvertMediaTimeToMilliseconds(Position);
                RoutedEventHelper.RaiseEvent(this, new RoutedEventArgs(AudioRecordStartedEvent));
                m_recorder.Record();
                Play();
            }
            else
            {
                Pause();
                m_recorder.Record();
            }
        }

        private void recorder_NewRecordingComplete(object sender, string newRecordingPath)
        {
            RoutedEventHelper.RaiseEvent(this, new AudioRecordEventArgs(newRecordingPath, m_recordStartInMilliseconds, m_replaceAudio.IsChecked == true) { RoutedEvent = AudioRecordedEvent });
        }

        #endregion
    }
}
