/*
 * Lets a user pick an ARGB color through four template parts: an alpha slider, a hue slider, a
 * saturation and value area, and a hex text box, all kept in step with SelectedColor. Slider moves
 * and area changes reach the picker as bubbling routed events caught by class handlers. Those
 * handlers read the parts, write the result to SelectedColor and raise SelectedColorChanged.
 * Setting SelectedColor from outside flows the other way, pushing the color into the parts once
 * OnApplyTemplate has found them. The mChanging flag marks an update in progress, so the change
 * events that each write causes do not start another round.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.Gui.Controls.ColorPicker
{
    public class ColorPicker : Control
    {
        /// <summary>
        /// Names the template must give its parts; a part that is missing or of another type leaves
        /// its field null because of the as casts in OnApplyTemplate.
        /// </summary>
        private const string AlphaSliderName = "PART_AlphaSlider";

        private const string ColorSliderName = "PART_ColorSlider";

        private const string ColorControlName = "PART_ColorControl";

        private const string ColorTextBoxName = "PART_ColorTextBox";

        private AlphaSlider mAlphaSlider;

        private ColorSlider mColorSlider;

        private ColorControl mColorControl;

        private ColorTextBox mTextBox;

        /// <summary>
        /// Set while the picker is writing to its parts or to SelectedColor. The handlers return
        /// early while it is set, because each of those writes fires ValueChanged,
        /// SelectedColorChanged or the property callback back into this class.
        /// </summary>
        private bool mChanging;

        /// <summary>
        /// False until OnApplyTemplate has looked up the parts. Property callbacks before that do
        /// nothing, and OnApplyTemplate then syncs the parts from the current SelectedColor.
        /// </summary>
        private bool mTemplateSet;

        public static readonly DependencyProperty SelectedColorProperty;

        public static readonly DependencyProperty FixedSliderColorProperty;

        public static readonly RoutedEvent SelectedColorChangedEvent;

        static ColorPicker()
        {
            SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker), new UIPropertyMetadata(Colors.Black, OnSelectedColorPropertyChanged));
            FixedSliderColorProperty = DependencyProperty.Register("FixedSliderColor", typeof(bool), typeof(ColorSlider), new UIPropertyMetadata(false, OnFixedSliderColorPropertyChanged));
            SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
            // ValueChanged bubbles, so this class handler sees it from every slider inside the
            // picker. The instance handler tells the two parts apart by OriginalSource and ignores
            // any other slider.
            EventManager.RegisterClassHandler(typeof(ColorPicker), RangeBase.ValueChangedEvent, new RoutedPropertyChangedEventHandler<double>(OnSliderValueChanged));
            EventManager.RegisterClassHandler(typeof(ColorPicker), ColorControl.SelectedColorChangedEvent, new RoutedPropertyChangedEventHandler<Color>(OnColorControlSelectedColorChanged));
        }

        /// <summary>
        /// Wraps the old and new color in RoutedPropertyChangedEventArgs and raises it on issuer,
        /// so it bubbles up from there.
        /// </summary>
        public static void RaiseSelectedColorChangedEvent(UIElement issuer, RoutedEvent routedEvent, Color oldColor, Color newColor)
        {
            RoutedPropertyChangedEventArgs<Color> eventArgs = new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor)
            {
                RoutedEvent = routedEvent
            };
            issuer.RaiseEvent(eventArgs);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public bool FixedSliderColor
        {
            get => (bool)GetValue(FixedSliderColorProperty);
            set => SetValue(FixedSliderColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        private void OnSliderValueChanged(RoutedPropertyChangedEventArgs<double> e)
        {
            if (mChanging) return;
            mChanging = true;

            if (e.OriginalSource == mAlphaSlider)
            {
                // Alpha changed: the RGB channels stay those of the current SelectedColor, and
                // only alpha is replaced.
                var color = GetRgbColor();
                UpdateColorControlColor(color);
                UpdateSelectedColor(color);
            }
            else if (e.OriginalSource == mColorSlider)
            {
                // The hue slider is read inverted: a slider value of 60 gives hue 300, and 0 gives
                // 360. The new color then comes from the area's SelectedColor after its hue is
                // set, with alpha taken from the alpha slider.
                var hue = 360 - mColorSlider.Value;
                UpdateColorControlHue(hue);
                var color = GetHsvColor();
                UpdateRgbColors(color);
                UpdateSelectedColor(color);
            }

            mChanging = false;
        }

        private static void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var colorPicker = sender as ColorPicker;
            colorPicker?.OnSliderValueChanged(e);
        }

        private void OnColorControlSelectedColorChanged(RoutedPropertyChangedEventArgs<Color> e)
        {
            if (mChanging) return;
            if (e == null) return;
            mChanging = true;
            // The area already holds the new hue, saturation and value, so only alpha is added
            // from the slider. UpdateRgbColors then writes that same alpha back to the slider.
            var color = GetHsvColor();
            UpdateRgbColors(color);
            UpdateSelectedColor(color);
            mChanging = false;
        }

        private static void OnColorControlSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            var colorPicker = sender as ColorPicker;
            colorPicker?.OnColorControlSelectedColorChanged(e);
        }

        private void OnSelectedColorPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Runs only for changes made outside the picker's handlers, such as a binding, code,
            // or a text box commit, since none of those set mChanging. Each such change is pushed
            // into every part.
            if (!mTemplateSet) return;
            if (mChanging) return;
            mChanging = true;
            var color = (Color)e.NewValue;
            UpdateControlColors(color);
            mChanging = false;
        }

        private static void OnSelectedColorPropertyChanged(DependencyObject relatedObject, DependencyPropertyChangedEventArgs e)
        {
            var colorPicker = relatedObject as ColorPicker;
            colorPicker?.OnSelectedColorPropertyChanged(e);
        }

        private static void OnFixedSliderColorPropertyChanged(DependencyObject relatedObject, DependencyPropertyChangedEventArgs e)
        {
            var colorPicker = relatedObject as ColorPicker;
            if (colorPicker != null && colorPicker.mTemplateSet)
            {
                colorPicker.UpdateAlphaSliderBackground();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            mAlphaSlider = GetTemplateChild(AlphaSliderName) as AlphaSlider;
            mColorSlider = GetTemplateChild(ColorSliderName) as ColorSlider;
            mColorControl = GetTemplateChild(ColorControlName) as ColorControl;
            mTextBox = GetTemplateChild(ColorTextBoxName) as ColorTextBox;

            // The text box commits through its binding, and SourceUpdated is where the picker
            // learns of a typed color.
            if (mTextBox != null)
            {
                mTextBox.SourceUpdated += mTextBox_SourceUpdated;
            }

            mTemplateSet = true;

            // Parts found after SelectedColor was already set, for example from XAML, start out
            // showing that color here.
            UpdateControlColors(SelectedColor);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Takes keyboard focus each time the picker becomes visible.
            if (e.Property == IsVisibleProperty && (bool)e.NewValue)
            {
                Focus();
            }

            base.OnPropertyChanged(e);
        }

        private void mTextBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // mChanging is not set here, so the SelectedColor assignment in UpdateSelectedColor
            // runs the property callback. That callback moves the sliders and area to the typed
            // color before the change event is raised.
            var color = ColorConverter.ConvertFromString(((TextBox)sender).Text);
            if (color == null) return;
            UpdateSelectedColor((Color)color);
        }

        private void SetAlphaSliderBackground(AlphaSlider alphaSlider, Color topColor, Color bottomColor)
        {
            alphaSlider.TopColor = topColor;
            alphaSlider.BottomColor = bottomColor;
        }

        private void UpdateAlphaSliderBackground()
        {
            // Fixed mode always shows a transparent-to-white gradient. Otherwise the gradient runs
            // from the selected RGB at alpha 0 to the same RGB fully opaque, so red gives
            // #00FF0000 to #FFFF0000.
            if (FixedSliderColor)
            {
                SetAlphaSliderBackground(mAlphaSlider, Colors.Transparent, Colors.White);
            }
            else
            {
                var red = SelectedColor.R;
                var green = SelectedColor.G;
                var blue = SelectedColor.B;

                SetAlphaSliderBackground(mAlphaSlider, Color.FromArgb(0x00, red, green, blue), Color.FromArgb(0xFF, red, green, blue));
            }
        }

        private Color GetRgbColor()
        {
            // The byte cast drops any fraction of the slider value, so 127.9 becomes alpha 127.
            return Color.FromArgb((byte)mAlphaSlider.Value, SelectedColor.R, SelectedColor.G, SelectedColor.B);
        }

        private void UpdateRgbColors(Color newColor)
        {
            mAlphaSlider.Value = newColor.A;
        }

        private Color GetHsvColor()
        {
            var hsvColor = mColorControl.SelectedColor;
            hsvColor.A = (byte)mAlphaSlider.Value;
            return hsvColor;
        }

        private void UpdateColorControlHue(double hue)
        {
            mColorControl.Hue = hue;
        }

        private void UpdateColorControlColor(Color newColor)
        {
            ConvertRgbToHsv(newColor, out var hue, out var saturation, out var value);
            // Hue is undefined for greys and black, where saturation or value is 0, so the area
            // keeps its previous hue there instead of jumping to 0. The hue slider is then copied
            // from the area's hue.
            if (Math.Abs(saturation - 0) > double.Epsilon && Math.Abs(value - 0) > double.Epsilon)
            {
                mColorControl.Hue = hue;
            }

            mColorControl.Saturation = saturation;
            mColorControl.Value = value;

            mColorSlider.Hue = mColorControl.Hue;
        }

        private void UpdateSelectedColor(Color newColor)
        {
            var oldColor = SelectedColor;
            SelectedColor = newColor;

            // UpdateAlphaSliderBackground reads SelectedColor, so it must run after the assignment
            // above.
            if (!FixedSliderColor)
            {
                UpdateAlphaSliderBackground();
            }

            RaiseSelectedColorChangedEvent(this, SelectedColorChangedEvent, oldColor, newColor);
        }

        private void UpdateControlColors(Color newColor)
        {
            // Alpha goes to the alpha slider, and RGB is converted to HSV for the area and the hue
            // slider. The gradient is redrawn last because it reads SelectedColor.
            UpdateRgbColors(newColor);
            UpdateColorControlColor(newColor);

            UpdateAlphaSliderBackground();
        }

        /// <summary>
        /// Value is the largest channel, saturation is the spread divided by that largest channel,
        /// and hue depends on which channel is largest. For (255, 128, 0), red is max, so hue =
        /// (0.502 - 0) / 1 × 60 ≈ 30.1, with saturation 1 and value 1.
        /// </summary>
        private void ConvertRgbToHsv(Color color, out double hue, out double saturation, out double value)
        {
            var red = color.R / 255.0;
            var green = color.G / 255.0;
            var blue = color.B / 255.0;

            var min = Math.Min(red, Math.Min(green, blue));
            var max = Math.Max(red, Math.Max(green, blue));
            value = max;

            var delta = max - min;

            if (value.Equals(0)) saturation = 0;
            else saturation = delta / max;

            if (saturation.Equals(0)) hue = 0;
            else
            {
                if (red.Equals(max)) hue = (green - blue) / delta;
                else if (green.Equals(max)) hue = 2 + (blue - red) / delta;
                else hue = 4 + (red - green) / delta;
            }

            hue = hue * 60;
            // Negative hues wrap into range: (255, 0, 128) gives -30.1, which is stored as 329.9.
            if (hue < 0) hue += 360;
        }
    }
}
