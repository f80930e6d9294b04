namespace RenderingGeneric
{
    /// <summary>
    /// Anything that can be bound to a texture register: textures and render targets.
    /// </summary>
    public interface ITexture
    {
        void BindAt(int i);
    }
}
