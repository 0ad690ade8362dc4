using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls.ColorPicker
{
    /// <summary>
    /// The hue slider of ColorPicker (0 to 360, drawn over the hue spectrum). ColorPicker reads the
    /// hue as 360 - Value and keeps Hue in step with the colour area.
    /// </summary>
    public class ColorSlider : Slider
    {
        public static readonly DependencyProperty HueProperty = DependencyProperty.Register("Hue", typeof(double),
            typeof(ColorSlider), new UIPropertyMetadata(0d, OnHueChanged));

        static ColorSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSlider), new FrameworkPropertyMetadata(typeof(ColorSlider)));
            MinimumProperty.OverrideMetadata(typeof(ColorSlider), new FrameworkPropertyMetadata(0d));
            MaximumProperty.OverrideMetadata(typeof(ColorSlider), new FrameworkPropertyMetadata(360d));
        }

        public double Hue
        {
            get { return (double)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        private static void OnHueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (ColorSlider)d;
            slider.Value = 360 - (double)e.NewValue;
        }
    }
}
