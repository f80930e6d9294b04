/*
 * Represents an axis-aligned box whose opposite corners are two draggable grips, P0 and P1, and
 * answers geometric queries against it. Grip moves reach OnManipulatorChanged, which recomputes
 * the cached min and max corners through UpdateBox and raises change notifications. Every query
 * and the renderer read only min and max, so they reflect the grips as of the last UpdateBox.
 * Distances are signed: positive outside the box and negative inside, where the nearest face is
 * picked by comparing the six axis gaps. DistanceQuery also reports the point's clamped height
 * fraction between the bottom and top faces.
 */
using System;
using System.Numerics;
using CGeometrica;
using CSerializer;
using RenderingGeneric;



namespace MonolithCore
{
    public class CGeometryObjectBox : CGeometryObject
    {
        /// <summary>
        /// The two corner handles; their local offsets are the box's only stored geometry,
        /// serialized through P0 and P1.
        /// </summary>
        private CPointGrip grip0, grip1;
        /// <summary>
        /// Per-axis minimum and maximum of the two grips, derived by UpdateBox, so P0 may lie on
        /// either side of P1 on any axis.
        /// </summary>
        protected CVector min, max;

        public override Guid GUID { get { return new Guid("{0DF59ED1-33D9-466A-8140-3595D75FDD05}"); } }
        public override string TypeName { get { return "Box"; } }
        public override bool IsUIVisible { get { return true; } }
        public override bool HasCoordinates { get { return true; } }

        /// <summary>
        /// Starts as a 0.4-unit cube centred on the origin; UpdateBox must run here because min and
        /// max are not derived until the first grip change otherwise.
        /// </summary>
        public CGeometryObjectBox()
            : base()
        {
            grip0 = AddGrip(new CVector(-0.2, -0.2, -0.2), "P0", SelectionPass - 1);
            grip1 = AddGrip(new CVector(+0.2, +0.2, +0.2), "P1", SelectionPass - 1);
            UpdateBox();
            IsDragable = true;
        }
                
        /// <summary>
        /// Only OffsetLocal changes on the grips named P0 or P1 refresh the box; other properties
        /// and other grips are ignored. The moved point and its three coordinate properties are
        /// announced so bound views refresh, followed by GeometryChanged.
        /// </summary>
        public override void OnManipulatorChanged(CManipulator grip, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (grip.Name == "P0")
            {
                if (e.PropertyName == "OffsetLocal")
                {
                    UpdateBox();
                    NotifyPropertyChanged("P0");
                    NotifyPropertyChanged("X0");
                    NotifyPropertyChanged("Y0");
                    NotifyPropertyChanged("Z0");
                    NotifyPropertyChanged("GeometryChanged");
                }
                return;
            }

            if (grip.Name == "P1")
            {
                if (e.PropertyName == "OffsetLocal")
                {
                    UpdateBox();
                    NotifyPropertyChanged("P1");
                    NotifyPropertyChanged("X1");
                    NotifyPropertyChanged("Y1");
                    NotifyPropertyChanged("Z1");
                    NotifyPropertyChanged("GeometryChanged");
                }
                return;
            }
        }


        [CFileSerializableAttr]
        public CVector P0
        {
            get
            {
                return grip0.OffsetLocal;
            }
            set
            {
                grip0.OffsetLocal = value;
            }
        }

        [CFileSerializableAttr]
        public CVector P1
        {
            get
            {
                return grip1.OffsetLocal;
            }
            set
            {
                grip1.OffsetLocal = value;
            }
        }

        /// <summary>
        /// Each coordinate setter writes a single component of the grip offset and does not call
        /// UpdateBox itself, leaving min and max to OnManipulatorChanged.
        /// </summary>
        public double X0
        {
            get
            {
                return P0.x;
            }
            set
            {
                grip0.OffsetLocalX = value;
            }
        }

        public double Y0
        {
            get
            {
                return P0.y;
            }
            set
            {
                grip0.OffsetLocalY = value;
            }
        }

        public double Z0
        {
            get
            {
                return P0.z;
            }
            set
            {
                grip0.OffsetLocalZ = value;
            }
        }

        public double X1
        {
            get
            {
                return P1.x;
            }
            set
            {
                grip1.OffsetLocalX = value;
            }
        }

        public double Y1
        {
            get
            {
                return P1.y;
            }
            set
            {
                grip1.OffsetLocalY = value;
            }
        }

        public double Z1
        {
            get
            {
                return P1.z;
            }
            set
            {
                grip1.OffsetLocalZ = value;
            }
        }

        /// <summary>
        /// Each axis is sorted on its own so min stays at or below max. For example, P0 (1, -2, 0)
        /// and P1 (-1, 2, 3) give min (-1, -2, 0) and max (1, 2, 3).
        /// </summary>
        public void UpdateBox()
        {
            min = new CVector(Math.Min(X0, X1), Math.Min(Y0, Y1), Math.Min(Z0, Z1));
            max = new CVector(Math.Max(X0, X1), Math.Max(Y0, Y1), Math.Max(Z0, Z1));
        }

        /// <summary>
        /// Outside the box, the result is the point clamped to the box on each axis. Inside, the
        /// point is pushed onto the nearest face along one axis only.
        /// </summary>
        public override CVector ClosestPoint(CVector p)
        {
            CVector cp = p;

            if (p.x < min.x || p.y < min.y || p.z < min.z || p.x > max.x || p.y > max.y || p.z > max.z)
            {
                if (p.x < min.x) cp.x = min.x;
                if (p.x > max.x) cp.x = max.x;
                if (p.y < min.y) cp.y = min.y;
                if (p.y > max.y) cp.y = max.y;
                if (p.z < min.z) cp.z = min.z;
                if (p.z > max.z) cp.z = max.z;

                return cp;
            }

            // These are the gaps from the point to each of the six face planes; the first strictly
            // smallest one wins, checked in the order min x, min y, min z, max x, max y, max z.
            // With the default box, p (0.15, 0, 0) gives dx1 = 0.05, smaller than all the others,
            // so cp becomes (0.2, 0, 0).
            double dx0 = Math.Abs(p.x - min.x);
            double dy0 = Math.Abs(p.y - min.y);
            double dz0 = Math.Abs(p.z - min.z);
            double dx1 = Math.Abs(p.x - max.x);
            double dy1 = Math.Abs(p.y - max.y);
            double dz1 = Math.Abs(p.z - max.z);

            // The comparisons are strict, so ties fall through to later faces; the centre point,
            // equally far from all six, lands on the max z face.
            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                cp.x = min.x;
                return cp;
            }

            if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                cp.y = min.y;
                return cp;
            }

            if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                cp.z = min.z;
                return cp;
            }

            if (dx1 < dy1 && dx1 < dz1)
            {
                cp.x = max.x;
                return cp;
            }

            if (dy1 < dz1)
            {
                cp.y = max.y;
                return cp;
            }

            cp.z = max.z;
            return cp;
        }

        /// <summary>
        /// Signed distance to the surface: the clamped distance outside, and the negated distance
        /// to the nearest face inside, so a point 0.05 inside a face yields -0.05. A point exactly
        /// on the surface counts as inside and yields zero.
        /// </summary>
        public override double Distance(CVector p)
        {
            CVector cp = p;

            if (p.x < min.x || p.y < min.y || p.z < min.z || p.x > max.x || p.y > max.y || p.z > max.z)
            {
                if (p.x < min.x) cp.x = min.x;
                if (p.x > max.x) cp.x = max.x;
                if (p.y < min.y) cp.y = min.y;
                if (p.y > max.y) cp.y = max.y;
                if (p.z < min.z) cp.z = min.z;
                if (p.z > max.z) cp.z = max.z;

                return cp.DistanceTo(p);
            }

            double dx0 = Math.Abs(p.x - min.x);
            double dy0 = Math.Abs(p.y - min.y);
            double dz0 = Math.Abs(p.z - min.z);
            double dx1 = Math.Abs(p.x - max.x);
            double dy1 = Math.Abs(p.y - max.y);
            double dz1 = Math.Abs(p.z - max.z);

            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                cp.x = min.x;
            }
            else if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                cp.y = min.y;
            }
            else if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                cp.z = min.z;
            }
            else if (dx1 < dy1 && dx1 < dz1)
            {
                cp.x = max.x;
            }
            else if (dy1 < dz1)
            {
                cp.y = max.y;
            }
            else
            {
                cp.z = max.z;
            }

            return -cp.DistanceTo(p);
        }

        /// <summary>
        /// Same result as Distance(p), and the surface point is also written into cp through Set so
        /// the caller's vector receives it.
        /// </summary>
        public override double Distance(CVector p, ref CVector cp)
        {
            CVector ccp = p;

            if (p.x < min.x || p.y < min.y || p.z < min.z || p.x > max.x || p.y > max.y || p.z > max.z)
            {
                if (p.x < min.x) ccp.x = min.x;
                if (p.x > max.x) ccp.x = max.x;
                if (p.y < min.y) ccp.y = min.y;
                if (p.y > max.y) ccp.y = max.y;
                if (p.z < min.z) ccp.z = min.z;
                if (p.z > max.z) ccp.z = max.z;

                cp.Set(ccp);
                return cp.DistanceTo(p);
            }

            double dx0 = Math.Abs(p.x - min.x);
            double dy0 = Math.Abs(p.y - min.y);
            double dz0 = Math.Abs(p.z - min.z);
            double dx1 = Math.Abs(p.x - max.x);
            double dy1 = Math.Abs(p.y - max.y);
            double dz1 = Math.Abs(p.z - max.z);

            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                ccp.x = min.x;
            }
            else if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                ccp.y = min.y;
            }
            else if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                ccp.z = min.z;
            }
            else if (dx1 < dy1 && dx1 < dz1)
            {
                ccp.x = max.x;
            }
            else if (dy1 < dz1)
            {
                ccp.y = max.y;
            }
            else
            {
                ccp.z = max.z;
            }

            cp.Set(ccp);
            return -cp.DistanceTo(p);
        }

        /// <summary>
        /// Boundary points count as inside, matching the outside test used by the queries above.
        /// </summary>
        public override bool IsInside(CVector p)
        {
            if (p.x < min.x) return false;
            if (p.y < min.y) return false;
            if (p.z < min.z) return false;
            if (p.x > max.x) return false;
            if (p.y > max.y) return false;
            if (p.z > max.z) return false;

            return true;
        }

        /// <summary>
        /// Fills the query with the signed distance and closest point, plus t, the point's height
        /// between the bottom and top faces clamped to 0..1. With the default box, p.z = 0 gives t
        /// = 0.5.
        /// </summary>
        public override void DistanceQuery(CGeometryDistanceQuery q)
        {
            q.d = Distance(q.p, ref q.cp);
            q.t = (q.p.z - min.z) / (max.z - min.z);
            if (q.t < 0.0) q.t = 0.0;
            if (q.t > 1.0) q.t = 1.0;
        }

        /// <summary>
        /// Draws the 12 edges as separate line segments, one vertex pair each: four around the min
        /// z face, four around the max z face, then the four vertical edges joining them.
        /// </summary>
        public override void RenderCore(RenderingContext rc)
        {
            rc.Draw.BeginLines();
            rc.Draw.Vertex(min.x, min.y, min.z);
            rc.Draw.Vertex(max.x, min.y, min.z);

            rc.Draw.Vertex(max.x, min.y, min.z);
            rc.Draw.Vertex(max.x, max.y, min.z);

            rc.Draw.Vertex(max.x, max.y, min.z);
            rc.Draw.Vertex(min.x, max.y, min.z);

            rc.Draw.Vertex(min.x, max.y, min.z);
            rc.Draw.Vertex(min.x, min.y, min.z);

            rc.Draw.Vertex(min.x, min.y, max.z);
            rc.Draw.Vertex(max.x, min.y, max.z);

            rc.Draw.Vertex(max.x, min.y, max.z);
            rc.Draw.Vertex(max.x, max.y, max.z);

            rc.Draw.Vertex(max.x, max.y, max.z);
            rc.Draw.Vertex(min.x, max.y, max.z);

            rc.Draw.Vertex(min.x, max.y, max.z);
            rc.Draw.Vertex(min.x, min.y, max.z);

            rc.Draw.Vertex(min.x, min.y, min.z);
            rc.Draw.Vertex(min.x, min.y, max.z);

            rc.Draw.Vertex(max.x, min.y, min.z);
            rc.Draw.Vertex(max.x, min.y, max.z);

            rc.Draw.Vertex(max.x, max.y, min.z);
            rc.Draw.Vertex(max.x, max.y, max.z);

            rc.Draw.Vertex(min.x, max.y, min.z);
            rc.Draw.Vertex(min.x, max.y, max.z);

            rc.Draw.End();
        }
        
    }
}
