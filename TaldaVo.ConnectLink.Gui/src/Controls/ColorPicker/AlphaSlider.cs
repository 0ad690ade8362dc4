/*
 * A slider that carries two colors, TopColor and BottomColor, as dependency properties so its
 * style can draw a gradient behind the track. The picker sets them to show the selected color
 * fading from transparent to opaque.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.Gui.Controls.ColorPicker
{
    public class AlphaSlider : Slider
    {
        public static readonly DependencyProperty TopColorProperty;

        public static readonly DependencyProperty BottomColorProperty;

        static AlphaSlider()
        {
            TopColorProperty = DependencyProperty.Register("TopColor", typeof(Color), typeof(AlphaSlider), new UIPropertyMetadata(Colors.Black));
            BottomColorProperty = DependencyProperty.Register("BottomColor", typeof(Color), typeof(AlphaSlider), new UIPropertyMetadata(Colors.White));
            // Points the default style lookup at this type, so its look comes from a theme style
            // keyed by AlphaSlider rather than from the plain Slider style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlphaSlider), new FrameworkPropertyMetadata(typeof(AlphaSlider)));
        }

        public Color TopColor
        {
            get => (Color)GetValue(TopColorProperty);
            set => SetValue(TopColorProperty, value);
        }

        public Color BottomColor
        {
            get => (Color)GetValue(BottomColorProperty);
            set => SetValue(BottomColorProperty, value);
        }
    }
}
