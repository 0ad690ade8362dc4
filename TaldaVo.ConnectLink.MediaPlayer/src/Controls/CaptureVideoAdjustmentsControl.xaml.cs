/*
 * Lets a user tune a DirectShowCapture device's volume, brightness, contrast, hue, saturation and
 * sharpness, and pick a video format on devices whose name contains "LT1000". When the DataContext
 * becomes a DirectShowCapture, the control snapshots its current values for Revert, then
 * updateDisplay sizes each supported slider to the device's reported range and wires ValueChanged
 * handlers that write slider values back to the player. All handlers share the m_loading flag:
 * while it is true, slider and combo changes made by the code itself are not pushed to the device.
 * The flag starts true in the constructor and is cleared in UserControl_Loaded; reset and format
 * selection raise it around their own updates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TaldaVo.ConnectLink.MediaPlayer.Players;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Common;
using static TaldaVo.ConnectLink.Common.Utilities;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    public partial class CaptureVideoAdjustmentsControl : UserControl
    {
        /// <summary>
        /// Player taken from the DataContext; set to null when the DataContext is anything other
        /// than a DirectShowCapture.
        /// </summary>
        DirectShowCapture m_capturePlayer = null;
        /// <summary>
        /// While true, every change handler skips writing to the player, so values the code assigns
        /// to sliders or the combo box are not echoed back to the device.
        /// </summary>
        bool m_loading;
        /// <summary>
        /// Snapshot of the player's values at the moment it was assigned as DataContext, used by
        /// Revert to undo the user's changes.
        /// </summary>
        struct VideoSetting
        {
            public Int32 Brightness;
            public double Volume;
            public Int32 Sharpness;
            public Int32 Saturation;
            public Int32 Hue;
            public Int32 Contrast;
        }
        /// <summary>
        /// Overwritten each time a new DirectShowCapture arrives as DataContext.
        /// </summary>
        private VideoSetting m_savedSettings;

        #region SECTION--EVENTS __________________________________________________

        #region CloseRequested Event

        /// <summary>
        /// Custom event to indicate that the popup should be closed
        /// </summary>
        public event RoutedEventHandler CloseRequested
        {
            // Routing add and remove through AddHandler and RemoveHandler attaches listeners to
            // the routed event, so an ancestor element can handle the event as it bubbles up.
            add { AddHandler(CloseRequestedEvent, value); }
            remove { RemoveHandler(CloseRequestedEvent, value); }
        }

        protected RoutedEventArgs RaiseCloseRequestedEvent()
        {
            return RaiseCloseRequestedEvent(this);
        }

        /// <summary>
        /// Returns null without raising anything for a null target; otherwise returns the args it
        /// raised so the caller can inspect them afterwards.
        /// </summary>
        internal static RoutedEventArgs RaiseCloseRequestedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = CaptureVideoAdjustmentsControl.CloseRequestedEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Bubble strategy: the event starts at the raising element and travels up through its
        /// ancestors.
        /// </summary>
        public static readonly RoutedEvent CloseRequestedEvent =
        EventManager.RegisterRoutedEvent("CloseRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CaptureVideoAdjustmentsControl));

        #endregion CloseRequested Event

        #endregion EVENTS ________________________________________________________

        /// <summary>
        /// m_loading is set before InitializeComponent so that slider values assigned during
        /// construction and the first DataContext update are not written to the device.
        /// </summary>
        public CaptureVideoAdjustmentsControl()
        {
            m_loading = true;
            InitializeComponent();
            base.DataContextChanged += new DependencyPropertyChangedEventHandler(onDataContextChanged);
        }

        /// <summary>
        /// Captures the new player's current settings for Revert, shows the format picker only for
        /// "LT1000" devices, then refreshes all controls.
        /// </summary>
        private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null && DataContext is DirectShowCapture)
            {
                m_capturePlayer = (DirectShowCapture)DataContext;
                m_savedSettings = new VideoSetting();
                m_savedSettings.Brightness = m_capturePlayer.Brightness;
                m_savedSettings.Contrast = m_capturePlayer.Contrast;
                m_savedSettings.Hue = m_capturePlayer.Hue;
                m_savedSettings.Saturation = m_capturePlayer.Saturation;
                m_savedSettings.Sharpness = m_capturePlayer.Sharpness;
                m_savedSettings.Volume = m_capturePlayer.Volume;

                // The format list comes from the player's VideoFormats, and the current format is
                // preselected so the combo box matches the device.
                if (m_capturePlayer.VideoCaptureDevice.Name.Contains("LT1000"))
                {
                    this.border_format.Visibility = Visibility.Visible;
                    this.combo_formats.ItemsSource = m_capturePlayer.VideoFormats;
                    this.combo_formats.SelectedItem = m_capturePlayer.CurrentVideoFormat;
                    this.combo_formats.DisplayMemberPath = "DisplayString";
                }
                else
                {
                    this.border_format.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                m_capturePlayer = null;
            }
            // The local copy records whether m_loading was already set, so the flag is cleared
            // afterwards only if this method raised it. During construction it stays true until
            // Loaded; after Loaded it is raised just for updateDisplay and then dropped to false.
            bool loading = false;
            if (m_loading)
            {
                loading = true;
            }
            else
            {
                m_loading = true;
            }
            updateDisplay();
            if (!loading)
            {
                m_loading = false;
            }
        }

        /// <summary>
        /// Does nothing when no player is assigned; the volume slider is configured only when the
        /// player has an audio input device.
        /// </summary>
        private void updateDisplay()
        {
            if (m_capturePlayer != null)
            {
                if (m_capturePlayer.AudioInputDevice != null)
                {
                    this.slider_volume.Value = m_capturePlayer.Volume;
                    this.slider_volume.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_volume_ValueChanged);
                }

                // Each of the five adjustments follows the same steps: query its setting,
                // configure its label, plus, minus and slider, then subscribe the slider handler
                // if supported or unsubscribe it if not.
                if (m_capturePlayer.SupportsCameraAdjustments)
                {
                    bool supportsChange = false;
                    CameraAdjustmentSetting setting = m_capturePlayer.GetCameraAdjustment(CameraAdjustmentType.Brightness);
                    configureAdjustmentControl(setting, label_brightness, brightnessPlus, brightnessMinus, slider_brightness, m_capturePlayer.Brightness);
                    if (setting.IsSupported)
                    {
                        supportsChange = true;
                        this.slider_brightness.ValueChanged += new RoutedPropertyChangedEventHandler<double>(brightnessSlider_valueChanged);
                    }
                    else
                    {
                        // Removing with a new delegate works because delegates compare equal when
                        // they have the same target and method.
                        this.slider_brightness.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(brightnessSlider_valueChanged);
                    }

                    setting = m_capturePlayer.GetCameraAdjustment(CameraAdjustmentType.Contrast);
                    configureAdjustmentControl(setting, label_contrast, contrastPlus, contrastMinus, slider_contrast, m_capturePlayer.Contrast);
                    if (setting.IsSupported)
                    {
                        supportsChange = true;
                        this.slider_contrast.ValueChanged += new RoutedPropertyChangedEventHandler<double>(contrastSlider_valueChanged);
                    }
                    else
                    {
                        this.slider_contrast.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(contrastSlider_valueChanged);
                    }


                    setting = m_capturePlayer.GetCameraAdjustment(CameraAdjustmentType.Hue);
                    configureAdjustmentControl(setting, label_hue, huePlus, hueMinus, slider_hue, m_capturePlayer.Hue);
                    if (setting.IsSupported)
                    {
                        supportsChange = true;
                        this.slider_hue.ValueChanged += new RoutedPropertyChangedEventHandler<double>(hueSlider_valueChanged);
                    }
                    else
                    {
                        this.slider_hue.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(hueSlider_valueChanged);
                    }

                    setting = m_capturePlayer.GetCameraAdjustment(CameraAdjustmentType.Saturation);
                    configureAdjustmentControl(setting, label_saturation, saturationPlus, saturationMinus, slider_saturation, m_capturePlayer.Saturation);
                    if (setting.IsSupported)
                    {
                        supportsChange = true;
                        this.slider_saturation.ValueChanged += new RoutedPropertyChangedEventHandler<double>(saturationSlider_valueChanged);
                    }
                    else
                    {
                        this.slider_saturation.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(saturationSlider_valueChanged);
                    }

                    setting = m_capturePlayer.GetCameraAdjustment(CameraAdjustmentType.Sharpness);
                    configureAdjustmentControl(setting, label_sharpness, sharpnessPlus, sharpnessMinus, slider_sharpness, m_capturePlayer.Sharpness);
                    if (setting.IsSupported)
                    {
                        supportsChange = true;
                        this.slider_sharpness.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sharpnessSlider_valueChanged);
                    }
                    else
                    {
                        this.slider_sharpness.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(sharpnessSlider_valueChanged);
                    }

                    // The whole adjustment area is hidden when none of the five adjustments is
                    // supported.
                    if (!supportsChange)
                    {
                        this.border_controls.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.border_controls.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.border_controls.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Volume is written as a double; the other handlers cast to int, which truncates
        /// fractions, so a slider at 12.7 writes 12.
        /// </summary>
        private void slider_volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                m_capturePlayer.Volume = this.slider_volume.Value;
            }
        }

        private void sharpnessSlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                m_capturePlayer.Sharpness = (int)this.slider_sharpness.Value;
            }
        }

        private void saturationSlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                m_capturePlayer.Saturation = (int)this.slider_saturation.Value;
            }
        }

        private void hueSlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                m_capturePlayer.Hue = (int)this.slider_hue.Value;
            }
        }

        private void contrastSlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                m_capturePlayer.Contrast = (int)this.slider_contrast.Value;
            }
        }

        private void brightnessSlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_loading)
            {
                m_capturePlayer.Brightness = (int)this.slider_brightness.Value;
            }
        }

        /// <summary>
        /// For a supported setting, the range is set before the value because RangeBase coerces
        /// Value into the current Minimum–Maximum. With an old range of 0–10 and a device range of
        /// 0–255 at 128, setting Value first would leave it clamped to 10. For an unsupported
        /// setting, all four elements are collapsed and the slider's range is left untouched.
        /// </summary>
        private void configureAdjustmentControl(CameraAdjustmentSetting setting,
                                            UIElement settingLabel,
                                            UIElement plusLabel,
                                            UIElement minusLabel,
                                            RangeBase settingSlider,
                                            int value)
        {
            if (setting.IsSupported)
            {
                settingSlider.Minimum = setting.MinValue;
                settingSlider.Maximum = setting.MaxValue;
                settingSlider.Value = value;
                settingLabel.Visibility = Visibility.Visible;
                settingSlider.Visibility = Visibility.Visible;
                plusLabel.Visibility = Visibility.Visible;
                minusLabel.Visibility = Visibility.Visible;
            }
            else
            {
                settingLabel.Visibility = Visibility.Collapsed;
                settingSlider.Visibility = Visibility.Collapsed;
                plusLabel.Visibility = Visibility.Collapsed;
                minusLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// After the device resets, updateDisplay re-reads its values with m_loading raised, so
        /// moving the sliders does not write back; afterwards the flag is forced false.
        /// </summary>
        private void button_resetDefaults_Click(object sender, RoutedEventArgs e)
        {
            m_capturePlayer.ResetCameraAdjustmentsToDefault();
            m_loading = true;
            updateDisplay();
            m_loading = false;
        }

        /// <summary>
        /// Turns on writing to the device once the control has loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_loading = false;
        }

        /// <summary>
        /// Writes back the snapshot taken when the player was assigned; m_capturePlayer must be
        /// non-null. Volume is restored even when the device has no audio input.
        /// </summary>
        public void Revert()
        {
            m_capturePlayer.Brightness = m_savedSettings.Brightness;
            m_capturePlayer.Contrast = m_savedSettings.Contrast;
            m_capturePlayer.Hue = m_savedSettings.Hue;
            m_capturePlayer.Saturation = m_savedSettings.Saturation;
            m_capturePlayer.Sharpness = m_savedSettings.Sharpness;
            m_capturePlayer.Volume = m_savedSettings.Volume;
        }

        /// <summary>
        /// Applies the chosen format, then reselects whatever the player reports as current, which
        /// may differ from the request. m_loading is raised so this reselection does not re-enter
        /// the handler.
        /// </summary>
        private void combo_formats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_loading && m_capturePlayer != null && combo_formats.SelectedItem != null)
            {
                m_capturePlayer.SetVideoFormat(((VideoFormat)combo_formats.SelectedItem));
                m_loading = true;
                combo_formats.SelectedItem = m_capturePlayer.CurrentVideoFormat;
                // The global camera type follows the new format's video standard: NTSC bits are
                // checked first, then PAL bits. If neither matches, the setting stays unchanged,
                // and it is written only when it differs.
                if ((m_capturePlayer.CurrentVideoFormat.VideoStandard & DirectShowLib.AnalogVideoStandard.NTSCMask) != 0)
                {
                    if (SystemData.CaptureSettings.CameraType != DvdTvFormat.NTSC)
                    {
                        SystemData.CaptureSettings.CameraType = DvdTvFormat.NTSC;
                    }
                }
                else if ((m_capturePlayer.CurrentVideoFormat.VideoStandard & DirectShowLib.AnalogVideoStandard.PALMask) != 0)
                {
                    if (SystemData.CaptureSettings.CameraType != DvdTvFormat.PAL)
                    {
                        SystemData.CaptureSettings.CameraType = DvdTvFormat.PAL;
                    }
                }
                m_loading = false;
            }
        }
    }
}
