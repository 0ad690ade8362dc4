/*
 * A wizard page plays a looping video and reports what the user saw through events, with
 * navigation buttons shown or hidden by constructor flags. The constructor switches the saved
 * display mode to D3dImage; UserControl_Loaded then checks for ffdshow and either builds the
 * player or resumes it. The player's first Loaded event sets the video source, Unloaded pauses it,
 * and the developer fail button swaps in a different path. The m_failureSet flag, shared between
 * that button and UserControl_Loaded, makes the next showing reload the real video.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using TaldaVo.ConnectLink.MediaPlayer.Players;

// Ignore Spelling: dev

namespace HQTools.Displays {
  // Inside HQTools the name Utilities finds the namespace HQTools.Utilities first.
  using Utilities = TaldaVo.ConnectLink.Common.Utilities;

  /// <summary>
  /// Interaction logic for PlaybackDisplayTest.xaml
  /// </summary>

#pragma warning disable 67
  public partial class PlaybackDisplayTest : UserControl {

    readonly string m_videoPath;

    /// <summary>
    /// Stays null until the page first loads, and again after Dispose, so a later Loaded builds a
    /// new player.
    /// </summary>
    DualModeMediaControl m_mediaPlayer = null;

    

    public event EventHandler<EventArgs> Back, FfdshowNotInstalled, BlackVideo, LoadError, Next, Restart;
    /// <summary>
    /// True after the developer fail button changed the source; the next UserControl_Loaded clears
    /// it and restores m_videoPath before playing.
    /// </summary>
    private bool m_failureSet = false;

    private bool m_showNext;
    private bool m_showBack;
    private bool m_showReset;

    public PlaybackDisplayTest(string videoPath, bool showNext, bool showBack, bool showReset) {
      InitializeComponent();

      m_videoPath = videoPath;
      // The panel of developer-only controls is shown only when developer features are allowed.
      if(Utilities.IsAllowedDeveloperFeatures())spDev.Visibility = Visibility.Visible;
      // If loading still leaves SystemData null, the display-mode preference below is neither set
      // nor saved.
      if (Utilities.SystemData == null) Utilities.LoadSystemData();
      if (Utilities.SystemData != null) {
        Utilities.SystemData.Preferences.MediaDisplayMode = TaldaVo.ConnectLink.Common.MediaDisplayMode.D3dImage;
        Utilities.SystemData.Save();
      }
      m_showNext = showNext;
      m_showReset = showReset;
      m_showBack = showBack;
    }
    public void Dispose() {
      if (m_mediaPlayer != null) {
        m_mediaPlayer.Source = null;
        m_mediaPlayer.Dispose();
        m_mediaPlayer = null;
      }
    }
    /// <summary>
    /// WPF can raise Loaded more than once, for example when the page is shown again, so the first
    /// pass creates the player and later passes only resume it.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      new ClassLogger(LoggingLibrary.PlaybackTests, "PlaybackDisplayTest").CreateLogEntry(ErrorSeverity.Info,
        "UserControl_Loaded", "Showing PlaybackDisplayTest wizard page", "");
      btnNext.Visibility = m_showNext ? Visibility.Visible : Visibility.Collapsed;
      btnBack.Visibility = m_showBack ? Visibility.Visible : Visibility.Collapsed;
      btnStartOver.Visibility = m_showReset ? Visibility.Visible : Visibility.Collapsed;
      try {
        // A missing ffdshow only raises FfdshowNotInstalled; the player is still created and
        // started below.
        if (!CheckForFfdshow()) {
          onFfdshowMissing();
        }

        if (m_mediaPlayer == null) {
          m_mediaPlayer = new DualModeMediaControl {
            LoadedBehavior = System.Windows.Controls.MediaState.Play,
            VideoDisplayMode = MediaDisplayMode.D3dImage,
            OperationMode = DualModeMediaControl.DisplayOperationMode.Player,
            ShowErrorText = false
          };
          m_mediaPlayer.MediaFailed += mediaPlayer_MediaFailed;
          m_mediaPlayer.Loaded += mediaPlayer_Loaded;
          cpVideo.Content = m_mediaPlayer; // This will cause Loaded event.
        }
        else {
          if (m_failureSet) {
            m_failureSet = false;
            m_mediaPlayer.Source = new Uri(m_videoPath);
          }
          // Resumes playback after the pause done in UserControl_Unloaded.
          m_mediaPlayer.Play();
        }

      }
      catch (Exception ex) {
        // Any failure here, including one from the registry check, is only logged and the page
        // stays up.
        new ClassLogger(LoggingLibrary.PlaybackTests, "PlaybackDisplayTest").CreateLogEntry(ex,
          "UserControl_Loaded", "caught exception attempting to load media player.","");
      }
    }
    /// <summary>
    /// Returns true only when the ffdshow video encoder filter exists and the current user's
    /// ffdshow registry key can be opened; the registry is not read if the filter is absent.
    /// </summary>
    bool CheckForFfdshow() {
      bool isPresent = FilterGraphTools.FilterIsPresent(DirectShowLib.FilterCategory.VideoCompressorCategory, "ffdshow video encoder");

      // Also look for ffdshow in Registry
      if (isPresent) {
        isPresent = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GNU\ffdshow", true) != null;
      }
      return isPresent;
    }

    /// <summary>
    /// Passes the player's own sender and arguments on to LoadError, not this control and
    /// EventArgs.Empty.
    /// </summary>
    void mediaPlayer_MediaFailed(object sender, RoutedEventArgs e) {
      var handle = LoadError;
		  if (handle != null) handle(sender, e);
    }

    void onFfdshowMissing() {
      var handle = FfdshowNotInstalled;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    void onBack() {
      var handle = Back;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    void onBlackVideo() {
      var handle = BlackVideo;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    void onNext() {
      var handle = Next;
		  if (handle != null) handle(this, EventArgs.Empty);
    }
    void onRestart() {
      var handle = Restart;
		  if (handle != null) handle(this, EventArgs.Empty);
    }


    private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
      if (m_mediaPlayer != null) m_mediaPlayer.Pause();
    }

    /// <summary>
    /// Unsubscribes after the first run, so the source is set once here and later loads rely on
    /// Play in UserControl_Loaded.
    /// </summary>
    private void mediaPlayer_Loaded(object sender, RoutedEventArgs e) {
      m_mediaPlayer.Loop = true;
      m_mediaPlayer.Source = new Uri(m_videoPath);
      m_mediaPlayer.Loaded -= mediaPlayer_Loaded;
    }

    private void button_back_Click(object sender, RoutedEventArgs e) {
      onBack();
    }
    private void button_videoOkay_Click(object sender, RoutedEventArgs e) {
      new ClassLogger(LoggingLibrary.PlaybackTests, "PlaybackDisplayTest").CreateLogEntry(ErrorSeverity.Info,
        "button_videoOkay_Click", "User selected video ok", "");
      onNext();
    }

    private void button_blackVideo_Click(object sender, RoutedEventArgs e) {
      new ClassLogger(LoggingLibrary.PlaybackTests, "PlaybackDisplayTest").CreateLogEntry(ErrorSeverity.Info,
        "button_blackVideo_Click", "User selected black video", "");
      onBlackVideo();
    }

    private void button_startover_Click(object sender, RoutedEventArgs e) {
      onRestart();
    }

    private void button_causeFail_Click(object sender, RoutedEventArgs e) {
      if (m_mediaPlayer != null) {
        m_failureSet = true;
        // UserControl_Loaded restores m_videoPath the next time the page is shown.
        m_mediaPlayer.Source = new Uri(@"C:\blahblah.avi");
      }
    }

    private void button_next_Click(object sender, RoutedEventArgs e) {
      onNext();
    }
  }
}
