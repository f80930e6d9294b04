using RenderingGeneric;

namespace RenderingEngineDX
{
    /// <summary>
    /// Texture that text is written into, through GDIGraphics, before it is drawn.
    /// </summary>
    public class DXTextureText : DXTexture
    {
        public DXTextureText(RenderingContext rc, string _name, int _w, int _h)
            : base(rc, _name, _w, _h)
        {
        }
    }
}
