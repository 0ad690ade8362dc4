/*
 * Wraps a compiled pixel shader, loaded from an application resource, as a WPF effect. The effect
 * has a sampled Input brush and two numeric parameters, each tied to a shader constant register.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TaldaVo.ConnectLink.ImageEditor.Effects
{
    public class EmbossEffect : ShaderEffect
    {
        /// <summary>
        /// A single shader object is shared by every instance, and each constructor freezes it
        /// before assigning it.
        /// </summary>
        private static PixelShader pixelShader = new PixelShader
        {
            UriSource = new Uri("pack://application:,,,/TaldaVo.ConnectLink.ImageEditor;component/ShaderFx/Emboss.fx.ps")
        };

        public static readonly DependencyProperty InputProperty
            = RegisterPixelShaderSamplerProperty("Input", typeof(EmbossEffect), 0, SamplingMode.Bilinear);

        public EmbossEffect()
        {
            pixelShader.Freeze();
            this.PixelShader = pixelShader;

            // Property-changed callbacks fire only when a value changes, so these calls push the
            // current values, including the defaults, into the shader.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(AmountProperty);
            this.UpdateShaderValue(WidthProperty);
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }

        /// <summary>
        /// Feeds shader constant register 0.
        /// </summary>
        public static readonly DependencyProperty AmountProperty = DependencyProperty.Register("Amount",
            typeof(double), typeof(EmbossEffect), new UIPropertyMetadata(0.0001d,
                PixelShaderConstantCallback(0)));

        public double Amount
        {
            get { return (double)this.GetValue(AmountProperty); }
            set { this.SetValue(AmountProperty, value); }
        }

        /// <summary>
        /// Feeds shader constant register 1 and defaults to 15.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width",
            typeof(double), typeof(EmbossEffect), new UIPropertyMetadata(15.0d,
                PixelShaderConstantCallback(1))); 

        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }
    }
}
