namespace TaldaVo.ConnectLink.XamlResources.Effects
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Renders the element it is applied to through the shared greyscale pixel shader; Input is
    /// sampled from shader register 0.
    /// </summary>
    public class GreyscaleEffect : ShaderEffect
    {
        #region 常量定义

        /// <summary>
        /// Pack URI resolving the compiled shader from this assembly's resources; the file must be
        /// included as a Resource at this path or loading fails.
        /// </summary>
        private const string mUriString = "pack://application:,,,/TaldaVo.ConnectLink.XamlResources;component/Effects/Greyscale.ps";

        #endregion

        #region 字段定义

        // Brush object representing the input to the pixel shader
        public static readonly DependencyProperty InputProperty;

        // A static instance of the PixelShader class to serve as the repository of our hlsl shader
        private static PixelShader pixelShader;

        #endregion

        #region 构造方法

        static GreyscaleEffect()
        {
            // Associate the Input dependency property with sampler register 0 of the pixel shader.
            InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GreyscaleEffect), 0);

            // Initialize reference to the pixel shader
            var uri = new Uri(mUriString);
            // Built once per type so every instance shares one shader object.
            pixelShader = new PixelShader { UriSource = uri };

            // Freeze the shared instance of the PixelShader object.
            pixelShader.Freeze();
        }

        /// <summary>
        /// Simple constructor used to associate shader and set input sampler
        /// </summary>
        public GreyscaleEffect()
        {
            PixelShader = pixelShader;
            // Pushes the Input value to the shader now, so the default implicit input reaches
            // sampler 0 before any change.
            UpdateShaderValue(InputProperty);
        }

        #endregion

        #region 公共属性

        /// <summary>
        /// Gets or sets the input used for the pixels.
        /// </summary>
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        #endregion
    }
}
