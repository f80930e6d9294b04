using System;
using System.ComponentModel;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Clipping plane of the viewport, moved by two grips: "P0" is a point on the plane and "N"
    /// the tip of the normal drawn from it. Equation is the plane as (a, b, c, d) with a*x + b*y
    /// + c*z + d = 0 and (a, b, c) the unit normal; the side the normal points to is kept.
    /// </summary>
    public class ClipPlaneGizmo : CGizmoBase
    {
        private CPointGrip gripOrigin;
        private CPointGrip gripNormal;
        private CPlane plane = new CPlane(0, 0, 0, 0, 0, 1);
        private CMatrix matrix = new CMatrix();

        public ClipPlaneGizmo(RenderingContext rc, int selPass)
            : base(rc, selPass, false)
        {
            // The default plane z = 0 with +Z kept gives the equation (0, 0, 1, 0).
            gripOrigin = AddGrip(new CVector(0, 0, 0), "P0", selPass - 1);
            gripNormal = AddGrip(new CVector(0, 0, 0.5), "N", selPass - 1);
            UpdatePlane();
        }

        public override void OnManipulatorChanged(CManipulator grip, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "OffsetLocal") return;

            UpdatePlane();
            NotifyPropertyChanged("Equation");
            ScheduleRedraw();
        }

        /// <summary>
        /// Grips on one point leave the last normal in place.
        /// </summary>
        protected void UpdatePlane()
        {
            CVector n = gripNormal.OffsetLocal - gripOrigin.OffsetLocal;
            plane.Origin = gripOrigin.OffsetLocal;
            if (n.LengthSquared > 0) plane.Normal = n;
            plane.GetMatrix(ref matrix);
        }

        public CVector4 Equation
        {
            get
            {
                CVector n = plane.Normal;
                return new CVector4(n.x, n.y, n.z, -(n * plane.Origin));
            }
        }

        public override void RenderCore(RenderingContext rc)
        {
            double size = 0.5;

            rc.PushMultiplyModelMatrix(matrix);
            rc.Draw.BeginPolyline();
            rc.Draw.Vertex(-size, -size, 0);
            rc.Draw.Vertex(+size, -size, 0);
            rc.Draw.Vertex(+size, +size, 0);
            rc.Draw.Vertex(-size, +size, 0);
            rc.Draw.Vertex(-size, -size, 0);
            rc.Draw.End();
            rc.PopModelMatrix();

            rc.Draw.Line(gripOrigin.OffsetLocal, gripNormal.OffsetLocal);
        }
    }
}
