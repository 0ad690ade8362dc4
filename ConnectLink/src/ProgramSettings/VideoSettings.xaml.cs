/*
 * Edits video capture and playback settings: codec, per-codec quality, camera TV format and
 * transcoding mode. Most fields bind to the shared CaptureSettings and Preferences objects. The
 * quality slider is kept in step by hand, reading and writing the stored quality for whichever
 * codec comboUserCodec shows. m_loading stops the slider from writing until UserControl_Loaded has
 * set it from stored data, so an initial slider value cannot overwrite the setting. SaveState
 * snapshots the capture settings and transcoding mode for CancelChanges to restore.
 */
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;

namespace ConnectLink.ProgramSettings
{
    public partial class VideoSettings : UserControl
    {
        /// <summary>
        /// True from construction until UserControl_Loaded finishes; while set, slider changes are
        /// not written back.
        /// </summary>
        private bool m_loading;
        private TaldaVo.ConnectLink.Common.Data.CaptureSettings m_savedCaptureSettings;
        private TranscodeMode m_savedTranscodeMode;

        public VideoSettings()
        {
            m_loading = true;
            InitializeComponent();
            // Filled before the SystemData check, so the list of every DvdTvFormat value appears
            // even when no data is bound.
            comboCameraType.ItemsSource = System.Enum.GetValues(typeof(DvdTvFormat));
            if (Utilities.SystemData == null)
                return;
            gbVideo.DataContext = Utilities.SystemData.CaptureSettings;
            gbMiscVideo.DataContext = Utilities.SystemData.CaptureSettings;
            gbVideoPlayback.DataContext = Utilities.SystemData.Preferences;
        }

        public void SetDefaults()
        {
            // Only reloads the slider from the stored quality for the current codec; once loading
            // is over, the resulting ValueChanged writes that same value back.
            userQualitySlider.Value =
                Utilities.SystemData.CaptureSettings.GetUserVideoQualitySetting(
                    Utilities.SystemData.CaptureSettings.Codec);
        }

        public void CancelChanges()
        {
            if (m_savedCaptureSettings == null)
                return;
            Utilities.SystemData.CaptureSettings.AutologQualitySetting = m_savedCaptureSettings.AutologQualitySetting;
            Utilities.SystemData.CaptureSettings.UserFrameRate = m_savedCaptureSettings.UserFrameRate;
            Utilities.SystemData.CaptureSettings.Codec = m_savedCaptureSettings.Codec;
            Utilities.SystemData.CaptureSettings.UserMjpegQualitySetting = m_savedCaptureSettings.UserMjpegQualitySetting;
            Utilities.SystemData.CaptureSettings.UserMpeg4QualitySetting = m_savedCaptureSettings.UserMpeg4QualitySetting;
            // The per-codec quality is restored both through the properties above and through
            // SetUserVideoQualitySetting for each codec.
            Utilities.SystemData.CaptureSettings.SetUserVideoQualitySetting(VideoCodec.MJPEG, m_savedCaptureSettings.UserMjpegQualitySetting);
            Utilities.SystemData.CaptureSettings.SetUserVideoQualitySetting(VideoCodec.Mpeg4, m_savedCaptureSettings.UserMpeg4QualitySetting);
            Utilities.SystemData.CaptureSettings.CameraType = m_savedCaptureSettings.CameraType;
            Utilities.SystemData.Preferences.TranscodingMode = m_savedTranscodeMode;
        }

        public void SaveState()
        {
            m_savedCaptureSettings = SqliteDatabaseConnection.Instance.GetApplicationSettings<TaldaVo.ConnectLink.Common.Data.CaptureSettings>();
            m_savedTranscodeMode = SqliteDatabaseConnection.Instance.GetApplicationSettings<UserPreferences>().TranscodingMode;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Design time protection.
            if (Utilities.SystemData == null)
                return;

            // The codec currently shown decides which stored quality the slider displays.
            VideoCodec codec = (VideoCodec) comboUserCodec.SelectedValue;
            userQualitySlider.Value = Utilities.SystemData.CaptureSettings.GetUserVideoQualitySetting(codec);
            // From here on, slider moves are saved into the capture settings.
            m_loading = false;
        }

        private void userQualitySlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                VideoCodec codec = (VideoCodec) comboUserCodec.SelectedValue;
                // The slider's double is truncated to an int, so 72.9 is stored as 72.
                Utilities.SystemData.CaptureSettings.SetUserVideoQualitySetting(codec, (int) userQualitySlider.Value);
            }
        }

        private void comboUserCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboUserCodec.SelectedValue != null)
            {
                VideoCodec codec = (VideoCodec) comboUserCodec.SelectedValue;

                // Moving the slider here raises ValueChanged, which, once loading is over, writes
                // the same value back for the newly selected codec.
                userQualitySlider.Value = Utilities.SystemData.CaptureSettings.GetUserVideoQualitySetting(codec);
            }
            else
                userQualitySlider.Value = 0;
        }

        private void btnWhatIsTvFormatStd_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the dialog is swallowed; if it is thrown before the assignment
            // below, the camera type stays as it was.
            try
            {
                // The dialog starts from the current camera type and is owned by the window
                // hosting this control.
                var dtHelper = new DvdTvFormatHelper(DvdTvFormatHelper.DialogType.CameraInputSettings,
                    Utilities.SystemData.CaptureSettings.CameraType) {Owner = Window.GetWindow(this)};
                dtHelper.ShowDialog();
                // The dialog's SelectedFormat is stored however the dialog was closed.
                Utilities.SystemData.CaptureSettings.CameraType = dtHelper.SelectedFormat;
            }
            catch
            {
            }
        }

        private void cbCodecSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box enables all four codec controls together; unchecking it disables
            // the same four.
            cbMpeg2.IsEnabled = cbMpeg4.IsEnabled = txtUsdFfdshow.IsEnabled = cbMjpeg.IsEnabled = true;
        }

        private void cbCodecSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            cbMpeg2.IsEnabled = cbMpeg4.IsEnabled = txtUsdFfdshow.IsEnabled = cbMjpeg.IsEnabled = false;
        }
    }
}
