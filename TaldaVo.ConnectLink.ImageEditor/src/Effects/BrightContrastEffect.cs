/*
 * A WPF shader effect that adjusts the brightness and contrast of its Input brush. The Brightness
 * and Contrast values are clamped to -100..100 when set. Each change sends the value to a pixel
 * shader constant and rebuilds a 256-entry gray lookup table. That table is handed to the shader
 * as a second sampler, ColorLookup. The constructor pushes the current value of every property to
 * the shader once, so the shader starts in step with the defaults.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.ImageEditor.Effects
{
    public class BrightContrastEffect : ShaderEffect
    {
        public BrightContrastEffect()
        {
            PixelShader = new PixelShader() { UriSource = new Uri("pack://application:,,,/TaldaVo.ConnectLink.ImageEditor;component/ShaderFx/BrightnessContrast.fx.ps") };

            PixelShader.ShaderRenderMode = ShaderRenderMode.Auto;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(BrightnessProperty);
            UpdateShaderValue(ContrastProperty);
            UpdateShaderValue(ColorLookupProperty);
        }

        /// <summary>
        /// Builds a 256x1 Gray8 bitmap that maps each input level 0..255 to an output level from
        /// both Contrast and Brightness, and stores it as an ImageBrush in ColorLookup.
        /// </summary>
        private void UpdateLookupTable()
        {
            byte[] array = new byte[256];

            // Pixel shader effect for Contrast does not work properly with WPF. Use the
            // ColorLookup sampler instead with a 1 pixel wide by 256 pixel gray scale lookup
            // table

            if (Contrast > 0)
            {
                // Positive contrast steepens the curve around mid-gray. Example: Contrast 50,
                // Brightness 0 gives c = 63.5, f = 255/128 ≈ 1.992 and b ≈ -126.5. Level 0 clamps
                // to 0, 128 maps to 128, and 200 clamps to 255. At Contrast 100 the divisor is 255
                // - 254 = 1, so it never reaches zero.
                double c = 127 * Contrast / 100;
                double f = 255 / (255 - c * 2);
                double b = f * (Brightness - c);

                for (var i = 0; i < 256; i++)
                {
                    int j = (int)(f * i + b);
                    // The clamp keeps every entry inside the byte range before the cast, so
                    // out-of-range values saturate instead of wrapping.
                    if (j < 0) j = 0;
                    if (j > 255) j = 255;
                    array[i] = (byte)j;
                }
            }
            else
            {
                // Zero or negative contrast flattens the curve. Example: Contrast -50, Brightness
                // 0 gives c = 64, f = 128/255 ≈ 0.502 and b = 64, so the output spans about
                // 64..192. At Contrast 0, f ≈ 1.004 and b ≈ Brightness, which is a near-identity
                // shift.
                double c = -128 * Contrast / 100;
                double f = (256 - c * 2) / 255;
                double b = f * Brightness + c;

                for (var i = 0; i < 256; i++)
                {
                    int j = (int)(f * i + b);
                    if (j < 0) j = 0;
                    if (j > 255) j = 255;
                    array[i] = (byte)j;
                }
            }

            PixelFormat pf = PixelFormats.Gray8;
            // One byte per Gray8 pixel: (256 * 8 + 7) / 8 = 256 bytes per row.
            int rawStride = (256 * pf.BitsPerPixel + 7) / 8;
            var brush = new ImageBrush(BitmapSource.Create(256, 1, 0, 0, PixelFormats.Gray8, BitmapPalettes.Gray256, array, rawStride));

            SetValue(ColorLookupProperty, brush);
        }

        /// <summary>
        /// Coerces Brightness and Contrast before the change callbacks run, so they always see a
        /// value in -100..100. For example, 150 becomes 100 and -130 becomes -100.
        /// </summary>
        private static object BrightnessContrastCoerce(DependencyObject obj, object o)
        {
            double value = (double)o;

            if (value < -100) value = -100;
            else if (value > 100) value = 100;

            return value;
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Brush ColorLookup
        {
            get { return (Brush)GetValue(ColorLookupProperty); }
            set { SetValue(ColorLookupProperty, value); }
        }

        /// <summary>
        /// Sampler register 0 carries the image being filtered.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(BrightContrastEffect), 0);

        /// <summary>
        /// Sampler register 1 carries the lookup table that UpdateLookupTable builds.
        /// </summary>
        public static readonly DependencyProperty ColorLookupProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("ColorLookup", typeof(BrightContrastEffect), 1);

        #region Brightness

        public double Brightness
        {
            get { return (double)GetValue(BrightnessProperty); }
            set { SetValue(BrightnessProperty, value); }
        }

        public static readonly DependencyProperty BrightnessProperty =
                    DependencyProperty.Register("Brightness", typeof(double), typeof(BrightContrastEffect),
                        new UIPropertyMetadata(0.0, BrightnessChanged, BrightnessContrastCoerce));

        private static void BrightnessChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Copies Brightness into shader constant register 0.
            PixelShaderConstantCallback(0).Invoke(obj, e);
            var effect = obj as BrightContrastEffect;
            // Contrast will need to change with brightness
            if (effect != null) 
                effect.UpdateLookupTable();
        }
        #endregion

        #region Contrast

        public double Contrast
        {
            get { return (double)GetValue(ContrastProperty); }
            set { SetValue(ContrastProperty, value); }
        }

        public static readonly DependencyProperty ContrastProperty =
                    DependencyProperty.Register("Contrast", typeof(double), typeof(BrightContrastEffect),
                        new UIPropertyMetadata(0.0, ContrastChanged, BrightnessContrastCoerce));

        private static void ContrastChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Copies Contrast into shader constant register 1, then rebuilds the table, which
            // depends on both values.
            PixelShaderConstantCallback(1).Invoke(obj, e);
            var effect = obj as BrightContrastEffect;
            // Contrast will need to change with brightness
            if (effect != null) 
                effect.UpdateLookupTable();
        }

        #endregion
    }
}
