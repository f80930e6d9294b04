namespace RenderingGeneric
{
    /// <summary>
    /// Something that draws 2D graphics on the viewport overlay after the 3D frame.
    /// </summary>
    public interface IOverlayGraphic
    {
        void RenderOverlay(MLOverlayManager v, RenderingContext rc);
    }
}
