// Stand-in for SharpDX.Desktop's SharpDX.Windows (not served by any registry). RenderingEngineDX
// imports the namespace and calls nothing from it, so this holds only the form type that gives the
// namespace its place; no member of it is used.
namespace SharpDX.Windows
{
    /// <summary>
    /// A window to render into.
    /// </summary>
    public class RenderForm : System.Windows.Forms.Form
    {
    }
}
