using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// A viewport mouse event handed to a selectable, with the camera it was seen through and
    /// the 3D point picked under the mouse.
    /// </summary>
    public class SelectableMouse3dEvent : ViewportMouseEventArgs
    {
        public Viewer Camera;
        public CVector Point3d;

        public SelectableMouse3dEvent(ViewportMouseEventArgs e, Viewer camera, CVector point3d)
            : base(e.ViewportPoint, e.OverlayPoint, e.Button, e.WheelRoll)
        {
            Camera = camera;
            Point3d = point3d;
        }
    }
}
