using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.Gui.Controls.ColorPicker
{
    /// <summary>
    /// The saturation/value area of ColorPicker for one Hue: left to right is saturation 0 to 1,
    /// top to bottom is value 1 to 0. Clicking or dragging picks SelectedColor.
    /// </summary>
    public class ColorControl : Control
    {
        public static readonly DependencyProperty HueProperty = DependencyProperty.Register("Hue", typeof(double),
            typeof(ColorControl), new UIPropertyMetadata(0d, OnHsvChanged));

        public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register("Saturation", typeof(double),
            typeof(ColorControl), new UIPropertyMetadata(0d, OnHsvChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double),
            typeof(ColorControl), new UIPropertyMetadata(0d, OnHsvChanged));

        private static readonly DependencyPropertyKey SelectedColorPropertyKey = DependencyProperty.RegisterReadOnly("SelectedColor",
            typeof(Color), typeof(ColorControl), new UIPropertyMetadata(Colors.Black));

        public static readonly DependencyProperty SelectedColorProperty = SelectedColorPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey HueColorPropertyKey = DependencyProperty.RegisterReadOnly("HueColor",
            typeof(Color), typeof(ColorControl), new UIPropertyMetadata(Colors.Red));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorControl));

        static ColorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorControl), new FrameworkPropertyMetadata(typeof(ColorControl)));
        }

        public double Hue
        {
            get { return (double)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        public double Saturation
        {
            get { return (double)GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
        }

        /// <summary>
        /// The fully saturated colour of Hue, for the template's background.
        /// </summary>
        public Color HueColor
        {
            get { return (Color)GetValue(HueColorPropertyKey.DependencyProperty); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            PickAt(e.GetPosition(this));
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
                PickAt(e.GetPosition(this));
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            base.OnMouseLeftButtonUp(e);
        }

        private void PickAt(Point point)
        {
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;
            Saturation = Math.Max(0, Math.Min(1, point.X / ActualWidth));
            Value = Math.Max(0, Math.Min(1, 1 - point.Y / ActualHeight));
        }

        private static void OnHsvChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ColorControl)d;
            var oldColor = control.SelectedColor;
            var newColor = FromHsv(control.Hue, control.Saturation, control.Value);
            control.SetValue(HueColorPropertyKey, FromHsv(control.Hue, 1, 1));
            control.SetValue(SelectedColorPropertyKey, newColor);
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor) { RoutedEvent = SelectedColorChangedEvent });
        }

        private static Color FromHsv(double hue, double saturation, double value)
        {
            double h = (hue % 360 + 360) % 360 / 60;
            int sector = (int)Math.Floor(h) % 6;
            double f = h - Math.Floor(h);
            double p = value * (1 - saturation);
            double q = value * (1 - saturation * f);
            double t = value * (1 - saturation * (1 - f));
            double r, g, b;
            switch (sector)
            {
                case 0: r = value; g = t; b = p; break;
                case 1: r = q; g = value; b = p; break;
                case 2: r = p; g = value; b = t; break;
                case 3: r = p; g = q; b = value; break;
                case 4: r = t; g = p; b = value; break;
                default: r = value; g = p; b = q; break;
            }
            return Color.FromRgb((byte)Math.Round(r * 255), (byte)Math.Round(g * 255), (byte)Math.Round(b * 255));
        }
    }
}
