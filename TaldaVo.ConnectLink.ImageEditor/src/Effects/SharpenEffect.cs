using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TaldaVo.ConnectLink.ImageEditor.Effects
{
    /// <summary>
    /// Sharpen shader effect, built like EmbossEffect: Amount is shader constant c0 and the
    /// sample distance is c1.
    /// </summary>
    public class SharpenEffect : ShaderEffect
    {
        private static PixelShader pixelShader = new PixelShader
        {
            UriSource = new Uri("pack://application:,,,/TaldaVo.ConnectLink.ImageEditor;component/ShaderFx/Sharpen.fx.ps")
        };

        public static readonly DependencyProperty InputProperty
            = RegisterPixelShaderSamplerProperty("Input", typeof(SharpenEffect), 0, SamplingMode.Bilinear);

        public SharpenEffect()
        {
            pixelShader.Freeze();
            this.PixelShader = pixelShader;

            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(AmountProperty);
            this.UpdateShaderValue(WidthProperty);
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }

        public static readonly DependencyProperty AmountProperty = DependencyProperty.Register("Amount",
            typeof(double), typeof(SharpenEffect), new UIPropertyMetadata(1.0d,
                PixelShaderConstantCallback(0)));

        public double Amount
        {
            get { return (double)this.GetValue(AmountProperty); }
            set { this.SetValue(AmountProperty, value); }
        }

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width",
            typeof(double), typeof(SharpenEffect), new UIPropertyMetadata(0.001d,
                PixelShaderConstantCallback(1)));

        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }
    }
}
