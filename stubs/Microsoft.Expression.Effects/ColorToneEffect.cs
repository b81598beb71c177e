// Stand-in for ColorToneEffect of the Blend SDK assembly Microsoft.Expression.Effects (not
// served). It keeps the properties callers set and binds, but draws its input unchanged: its
// pixel shader is a pass-through (ps_2_0: texld r0, t0, s0; mov oC0, r0), because WPF refuses a
// ShaderEffect without one.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Microsoft.Expression.Media.Effects
{
    public sealed class ColorToneEffect : ShaderEffect
    {
        private static readonly uint[] PassThroughShader =
        {
            0xFFFF0200,                                     // ps_2_0
            0x0200001F, 0x80000000, 0xB0030000,             // dcl t0.xy
            0x0200001F, 0x90000000, 0xA00F0800,             // dcl_2d s0
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800, // texld r0, t0, s0
            0x02000001, 0x800F0800, 0x80E40000,             // mov oC0, r0
            0x0000FFFF                                      // end
        };

        private static readonly PixelShader Shader = CreateShader();

        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(ColorToneEffect), 0);
        public static readonly DependencyProperty DesaturationProperty = DependencyProperty.Register("Desaturation", typeof(double), typeof(ColorToneEffect), new PropertyMetadata(0.5));
        public static readonly DependencyProperty ToneAmountProperty = DependencyProperty.Register("ToneAmount", typeof(double), typeof(ColorToneEffect), new PropertyMetadata(0.5));
        public static readonly DependencyProperty LightColorProperty = DependencyProperty.Register("LightColor", typeof(Color), typeof(ColorToneEffect), new PropertyMetadata(Colors.White));
        public static readonly DependencyProperty DarkColorProperty = DependencyProperty.Register("DarkColor", typeof(Color), typeof(ColorToneEffect), new PropertyMetadata(Colors.Black));

        public ColorToneEffect()
        {
            PixelShader = Shader;
            UpdateShaderValue(InputProperty);
        }

        public Brush Input { get => (Brush)GetValue(InputProperty); set => SetValue(InputProperty, value); }
        public double Desaturation { get => (double)GetValue(DesaturationProperty); set => SetValue(DesaturationProperty, value); }
        public double ToneAmount { get => (double)GetValue(ToneAmountProperty); set => SetValue(ToneAmountProperty, value); }
        public Color LightColor { get => (Color)GetValue(LightColorProperty); set => SetValue(LightColorProperty, value); }
        public Color DarkColor { get => (Color)GetValue(DarkColorProperty); set => SetValue(DarkColorProperty, value); }

        private static PixelShader CreateShader()
        {
            var bytes = new byte[PassThroughShader.Length * 4];
            Buffer.BlockCopy(PassThroughShader, 0, bytes, 0, bytes.Length);
            var shader = new PixelShader();
            shader.SetStreamSource(new MemoryStream(bytes));
            shader.Freeze();
            return shader;
        }
    }
}
