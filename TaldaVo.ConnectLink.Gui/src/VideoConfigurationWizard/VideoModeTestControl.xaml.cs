using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.MediaPlayer.Controls;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    /// <summary>
    /// Plays the test clip in one display mode while shown, and asks the user whether the video
    /// can be seen.
    /// </summary>
    public partial class VideoModeTestControl : UserControl, IDisposable
    {
        private readonly MediaDisplayMode m_mode;
        private readonly string m_videoPath;
        private DualModeMediaControl m_mediaPlayer;

        public event EventHandler YesClicked;
        public event EventHandler NoClicked;

        public VideoModeTestControl(MediaDisplayMode mode, string videoPath)
        {
            InitializeComponent();
            m_mode = mode;
            m_videoPath = videoPath;
        }

        public void SetModeName(string name)
        {
            text_modeName.Text = name + " display mode";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_mediaPlayer != null)
                return;
            m_mediaPlayer = new DualModeMediaControl { LoadedBehavior = MediaState.Play, VideoDisplayMode = m_mode };
            m_mediaPlayer.Loaded += mediaPlayer_Loaded;
            content.Content = m_mediaPlayer;
        }

        private void mediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            m_mediaPlayer.Loop = true;
            m_mediaPlayer.Source = new Uri(m_videoPath);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        private void button_yes_Click(object sender, RoutedEventArgs e)
        {
            YesClicked?.Invoke(this, EventArgs.Empty);
        }

        private void button_no_Click(object sender, RoutedEventArgs e)
        {
            NoClicked?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (m_mediaPlayer == null)
                return;
            content.Content = null;
            m_mediaPlayer.Loaded -= mediaPlayer_Loaded;
            m_mediaPlayer.Stop();
            m_mediaPlayer.Source = null;
            m_mediaPlayer.Dispose();
            m_mediaPlayer = null;
        }
    }
}
