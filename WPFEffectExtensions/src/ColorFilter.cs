// The ColorFilter effect that MonolithCoreWPFControls' tool buttons name (assembly WPFEffectExtensions), written for
// this project with no pixel shader, as no HLSL compiler runs here: the icons draw unchanged.
using System.Windows.Media.Effects;

namespace WPFEffectExtensions
{
    /// <summary>
    /// Effect on the tool button icons (MLToolButton.xaml), which set none of its values. No pixel
    /// shader is given, so WPF draws the icon through the effect unchanged.
    /// </summary>
    public class ColorFilter : ShaderEffect
    {
    }
}
