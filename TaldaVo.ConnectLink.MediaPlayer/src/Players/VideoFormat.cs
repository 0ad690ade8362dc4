/*
 * Describes one video capture format as WPF dependency properties, so the values can be bound and
 * observed in the UI. The properties cover frame size, a display string, major and sub type names,
 * a frame-rate range and an analog video standard, along with a plain FormatIndex property. Height
 * and Width route each change through a static callback to a protected virtual hook that
 * subclasses can override. The other properties have no change callbacks. DisplayString is stored
 * on its own and is not derived from Width or Height.
 */
using System;
using System.Windows;
using DirectShowLib;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class VideoFormat : DependencyObject
    {
        /// <summary>
        /// The property is registered with a default of 0 and a change callback, which WPF invokes
        /// only when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(Int32), typeof(VideoFormat),
                new FrameworkPropertyMetadata(0, OnHeightChanged));

        public Int32 Height
        {
            get => (Int32) GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        /// <summary>
        /// The registration requires a static callback. This method casts the sender to
        /// VideoFormat, which is safe because the property is registered on this owner type, and
        /// then forwards the change to the instance hook.
        /// </summary>
        private static void OnHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VideoFormat) d).OnHeightChanged(e);
        }

        /// <summary>
        /// This hook does nothing by default. Override it in a subclass to react to height changes;
        /// e.NewValue holds the new Int32.
        /// </summary>
        protected virtual void OnHeightChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Width follows the same registration and callback pattern as Height.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(Int32), typeof(VideoFormat),
                new FrameworkPropertyMetadata(0, OnWidthChanged));

        public Int32 Width
        {
            get => (Int32) GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VideoFormat) d).OnWidthChanged(e);
        }

        /// <summary>
        /// This hook is empty by default; subclasses override it to react to width changes.
        /// </summary>
        protected virtual void OnWidthChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The default is "0x0". Setting Width or Height does not change this value, so callers
        /// must keep it in step themselves.
        /// </summary>
        public static readonly DependencyProperty DisplayStringProperty =
            DependencyProperty.Register("DisplayString", typeof(string), typeof(VideoFormat),
                new FrameworkPropertyMetadata("0x0"));

        public string DisplayString
        {
            get => (string) GetValue(DisplayStringProperty);
            set => SetValue(DisplayStringProperty, value);
        }

        public static readonly DependencyProperty MajorTypeProperty =
            DependencyProperty.Register("MajorType", typeof(string), typeof(VideoFormat),
                new FrameworkPropertyMetadata(string.Empty));

        public string MajorType
        {
            get => (string) GetValue(MajorTypeProperty);
            set => SetValue(MajorTypeProperty, value);
        }

        public static readonly DependencyProperty SubTypeProperty =
            DependencyProperty.Register("SubType", typeof(string), typeof(VideoFormat),
                new FrameworkPropertyMetadata(string.Empty));

        public string SubType
        {
            get => (string) GetValue(SubTypeProperty);
            set => SetValue(SubTypeProperty, value);
        }

        /// <summary>
        /// The default is cast to Single because a dependency property's default must match the
        /// registered type exactly; a plain 0 would box as int and make registration throw.
        /// </summary>
        public static readonly DependencyProperty MaximumFrameRatePerSecondProperty =
            DependencyProperty.Register("MaximumFrameRatePerSecond", typeof(Single), typeof(VideoFormat),
                new FrameworkPropertyMetadata((Single) 0));

        public Single MaximumFrameRatePerSecond
        {
            get => (Single) GetValue(MaximumFrameRatePerSecondProperty);
            set => SetValue(MaximumFrameRatePerSecondProperty, value);
        }

        public static readonly DependencyProperty MinimumFrameRatePerSecondProperty =
            DependencyProperty.Register("MinimumFrameRatePerSecond", typeof(Single), typeof(VideoFormat),
                new FrameworkPropertyMetadata((Single) 0));

        public Single MinimumFrameRatePerSecond
        {
            get => (Single) GetValue(MinimumFrameRatePerSecondProperty);
            set => SetValue(MinimumFrameRatePerSecondProperty, value);
        }

        /// <summary>
        /// The default is AnalogVideoStandard.None, which is what an unset format shows in
        /// ToString.
        /// </summary>
        public static readonly DependencyProperty VideoStandardProperty =
            DependencyProperty.Register("VideoStandard", typeof(AnalogVideoStandard), typeof(VideoFormat),
                new FrameworkPropertyMetadata(AnalogVideoStandard.None));

        public AnalogVideoStandard VideoStandard
        {
            get => (AnalogVideoStandard) GetValue(VideoStandardProperty);
            set => SetValue(VideoStandardProperty, value);
        }

        /// <summary>
        /// index of the format in video format list of current video input
        /// </summary>
        public Int32 FormatIndex { get; set; }

        public override string ToString()
        {
            // This builds its text from VideoStandard, Width and Height rather than from
            // DisplayString. For example, NTSC_M at 720 by 480 gives "NTSC_M - 720x480", and a new
            // instance gives "None - 0x0".
            return string.Format("{0} - {1}x{2}", VideoStandard, Width, Height);
        }
    }
}
