/*
 * Contract for models that rendering passes draw, such as depth-normal and shadow passes, with the
 * given context.
 */
namespace RenderingGeneric
{
    public interface IRenderable
    {
        void Render(RenderingContext rc);
    }
}
