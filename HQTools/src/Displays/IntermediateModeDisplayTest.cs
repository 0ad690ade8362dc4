/*
 * A wizard page that plays a looping video so the user can confirm it displays correctly in
 * hosted-window mode. The player is built on the first Loaded and placed into cpVideo, and it gets
 * its source only once its own Loaded fires; later loads resume playback and unloads pause it.
 * Button clicks raise Back, NoVideo, Next or Restart. Confirming the video also saves HostedWindow
 * as the preferred display mode before Next is raised, and a media failure is passed on as
 * LoadError.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.Common;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using TaldaVo.ConnectLink.Common;

namespace HQTools.Displays
{
    /// <summary>
    /// Interaction logic for IntermediateModeDisplayTest.xaml
    /// </summary>
    public partial class IntermediateModeDisplayTest : UserControl
    {
        private readonly string m_videoPath;

        public IntermediateModeDisplayTest(string videoPath)
        {
            InitializeComponent();

            m_videoPath = videoPath;
        }

        #region Events

        public event EventHandler<EventArgs> Back;

        public event EventHandler<EventArgs> NoVideo;

        public event EventHandler<EventArgs> LoadError;

        public event EventHandler<EventArgs> Next;

        public event EventHandler<EventArgs> Restart;

        #endregion // Events

        /// <summary>
        /// Clears the source before disposing, then nulls the field, so a later Loaded builds a
        /// fresh player instead of reusing a disposed one.
        /// </summary>
        public void Dispose()
        {
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Source = null;
                m_mediaPlayer.Dispose();
                m_mediaPlayer = null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            new ClassLogger(TaldaVo.Common.LoggingLibrary.ALLLOGGING, "IntermediateModeDisplayTest")
                .CreateLogEntry(ErrorSeverity.Informational, "UserControl_Loaded", "Showing IntermediateModeDisplayTest wizard page", "");

            // Loaded can fire again when the page is removed and shown once more. Only the first
            // pass creates the player; later passes just resume the playback that
            // UserControl_Unloaded paused.
            if (m_mediaPlayer == null)
            {
                m_mediaPlayer = new DualModeMediaControl
                {
                    LoadedBehavior = System.Windows.Controls.MediaState.Play,
                    VideoDisplayMode = MediaDisplayMode.HostedWindow,
                    OperationMode = DualModeMediaControl.DisplayOperationMode.BothModes
                };

                m_mediaPlayer.MediaFailed += new RoutedEventHandler(mediaPlayer_MediaFailed);
                m_mediaPlayer.Loaded += new RoutedEventHandler(mediaPlayer_Loaded);

                cpVideo.Content = m_mediaPlayer;
            }
            else
            {
                m_mediaPlayer.Play();
            }
        }

        private DualModeMediaControl m_mediaPlayer;

        #region Events

        /// <summary>
        /// Unlike the other events, this passes on the player's own sender and routed arguments
        /// rather than this control and EventArgs.Empty.
        /// </summary>
        private void mediaPlayer_MediaFailed(object sender, RoutedEventArgs e)
        {
            var handler = LoadError;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void onBack()
        {
            var handler = Back;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void onNoVideo()
        {
            var handler = NoVideo;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void onNext()
        {
            var handler = Next;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void onRestart()
        {
            var handler = Restart;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion // Events

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Pause();
            }
        }

        /// <summary>
        /// The source is assigned only after the player itself has loaded, and the handler then
        /// detaches itself so later Loaded events on the player do not assign it again. new Uri
        /// needs m_videoPath to be an absolute path or URI; a null or relative value throws here.
        /// </summary>
        private void mediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            m_mediaPlayer.Loop = true;
            m_mediaPlayer.Source = new Uri(m_videoPath);
            m_mediaPlayer.Loaded -= mediaPlayer_Loaded;
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        private void button_noVideo_Click(object sender, RoutedEventArgs e)
        {
            onNoVideo();
        }

        private void button_videoOkay_Click(object sender, RoutedEventArgs e)
        {
            new ClassLogger(TaldaVo.Common.LoggingLibrary.ALLLOGGING, "IntermediateModeDisplayTest")
                .CreateLogEntry(ErrorSeverity.Informational, "button_videoOkay_Click", "User selected video ok for intermediate mode", "");

            // The preference is written and persisted before Next is raised, so whatever handles
            // Next already sees the saved mode.
            SystemData.Preferences.MediaDisplayMode = MediaDisplayMode.HostedWindow;
            SystemData.Save();

            onNext();
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }        
    }
}
