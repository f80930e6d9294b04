/*
 * Represents a box spanned from corner grip P0 by three edge grips P1, P2 and P3, and maps it to
 * the unit cube with an affine matrix. UpdateMatrices builds matrix from the grips, with P0 as
 * origin and the three edges as axes, and also builds its inverse imatrix. Every query moves the
 * input into unit-cube coordinates with imatrix, works against the 0..1 bounds there, and maps
 * results back with matrix. When isOrthogonal is set, the edges are made mutually perpendicular:
 * constraint handlers snap P2 and P3 while they are dragged, OnManipulatorChanged re-places P2 and
 * P3 when P0 or P1 is dragged, and the matrix uses perpendicular components. Distances are signed,
 * negative inside.
 */
using System;
using System.Numerics;
using CGeometrica;
using CSerializer;
using WPFControlExtensions;
using RenderingGeneric;


namespace MonolithCore
{
    public class CGeometryObjectBox4P : CGeometryObject
    {

        /// <summary>
        /// P0 is the corner; P1, P2 and P3 are the ends of the three edges leaving it.
        /// </summary>
        private CPointGrip grip0, grip1, grip2, grip3;

        /// <summary>
        /// Maps unit-cube coordinates (u, v, w) to world space as P0 plus u, v and w times the
        /// three axes. imatrix is its inverse, and both are rebuilt together in UpdateMatrices;
        /// they must stay in step, since each query uses one to enter local space and the other to
        /// leave it.
        /// </summary>
        protected CMatrix matrix = new CMatrix();
        protected CMatrix imatrix = new CMatrix();

        /// <summary>
        /// Serialized flag that chooses between perpendicular edges and free, skewed edges.
        /// </summary>
        [CFileSerializableAttr]
        protected bool isOrthogonal = true;

        public override Guid GUID { get { return new Guid("{87CCD665-0CC9-4C19-A276-CF61ACD4CDFB}"); } }
        public override string TypeName { get { return "Box4P"; } }
        public override bool IsUIVisible { get { return true; } }
        public override bool HasCoordinates { get { return true; } }

        /// <summary>
        /// The default grips sit 0.4 from P0 along x, y and z, so the initial edges are already
        /// perpendicular. The constraint handlers are attached before the matrices are built.
        /// </summary>
        public CGeometryObjectBox4P()
            : base()
        {
            
            grip0 = AddGrip(new CVector(-0.2, -0.2, 0.0), "P0", SelectionPass - 1);
            grip0.SetColor(0.0, 0.0, 0.0, 1.0);
            
            grip1 = AddGrip(new CVector(+0.2, -0.2, 0.0), "P1", SelectionPass - 1);
            grip1.SetColor(0.0, 0.0, 0.0, 1.0);

            grip2 = AddGrip(new CVector(-0.2, +0.2, 0.0),  "P2", SelectionPass - 1);
            grip2.SetColor(0.0, 1.0, 1.0, 1.0);

            grip3 = AddGrip(new CVector(-0.2, -0.2, +0.2), "P3", SelectionPass - 1);
            grip3.SetColor(1.0, 0.0, 0.0, 1.0);

            grip2.ConstraintRequest += grip2_ConstraintRequest;
            grip3.ConstraintRequest += grip3_ConstraintRequest;

            UpdateMatrices();

            IsDragable = true;
        }

        /// <summary>
        /// In orthogonal mode, a proposed P3 is projected onto the line through P0 along the normal
        /// of the P0, P1, P2 plane, keeping only its height above that plane. Example: P0 origin,
        /// P1 (1, 0, 0), P2 (0, 1, 0) and a proposed (0.3, 0.2, 2) give (0, 0, 2).
        /// </summary>
        void grip3_ConstraintRequest(object sender, LocalConstraintEventArgs e)
        {
            if (!isOrthogonal)
            {
                return;
            }

            e.Modified = true;

            CVector aaa = P1 - P0;
            CVector bbb = P2 - P0;
            CVector pln = CVector.CrossProduct(aaa, bbb);
            pln.Normalize();
            pln.Scale((e.localP - P0) * pln);
            e.newP = P0 + pln;
        }

        /// <summary>
        /// In orthogonal mode, a proposed P2 keeps only its component perpendicular to the P0 to P1
        /// edge, so it may swing around that edge but never lean along it. Example: P0 origin, P1
        /// (1, 0, 0) and a proposed (0.4, 0.7, 0) give nnn = (0, 0, 0.7); ppp normalizes to (0, 1,
        /// 0), and the result is (0, 0.7, 0).
        /// </summary>
        void grip2_ConstraintRequest(object sender, LocalConstraintEventArgs e)
        {
            if (!isOrthogonal)
            {
                return;
            }

            e.Modified = true;

            CVector aaa = P1 - P0;
            CVector bbb = e.localP - P0;
            CVector nnn = CVector.CrossProduct(aaa, bbb);

            CVector ppp = CVector.CrossProduct(nnn, aaa);
            ppp.Normalize();
            ppp.Scale(ppp * bbb);
            e.newP = P0 + ppp;
        }
        
        /// <summary>
        /// Reacts only to grip offset changes. The matrices are refreshed on every path before the
        /// grip name and GeometryChanged are announced.
        /// </summary>
        public override void OnManipulatorChanged(CManipulator grip, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "OffsetLocal")
            {
                return;
            }

            // While the base flag draggingManipulators is set, the other grips are left where they
            // are and only the matrices follow.
            if (draggingManipulators)
            {
                UpdateMatrices();
            }
            else
            {
                if (isOrthogonal)
                {
                    UpdateMatrices();

                    // Moving P0 or P1 changes the edge directions, so P2 and P3 are re-placed at
                    // P0 plus the matrix's second and third axes. Moving P2 changes the plane
                    // normal, so only P3 follows. These axes come from the matrix rebuilt just
                    // above, which is why UpdateMatrices runs first.
                    if (grip.IsDragging)
                    {
                        if (grip == grip0)
                        {
                            grip2.OffsetLocal = grip0.OffsetLocal + matrix.VY;
                            grip3.OffsetLocal = grip0.OffsetLocal + matrix.VZ;
                        }
                        else if (grip == grip1)
                        {
                            grip2.OffsetLocal = grip0.OffsetLocal + matrix.VY;
                            grip3.OffsetLocal = grip0.OffsetLocal + matrix.VZ;
                        }
                        else if (grip == grip2)
                        {
                            grip3.OffsetLocal = grip0.OffsetLocal + matrix.VZ;
                        }
                        else if (grip == grip3)
                        {

                        }
                    }
                }
                else
                {
                    UpdateMatrices();
                }
            }

            NotifyPropertyChanged(grip.Name);
            NotifyPropertyChanged("GeometryChanged");
        }

        /// <summary>
        /// Switching the mode rebuilds the matrix but moves no grip. After enabling it, the drawn
        /// box can differ from the lines to P2 and P3 until those grips are dragged.
        /// </summary>
        public bool IsOrthogonal
        {
            get
            {
                return isOrthogonal;
            }

            set
            {
                isOrthogonal = value;
                NotifyPropertyChanged("IsOrthogonal");
                NotifyPropertyChanged("GeometryChanged");
                UpdateMatrices();
            }
        }
        
        /// <summary>
        /// In orthogonal mode, P1 - P0 is kept as the first axis. hhh is the part of P2 - P0
        /// perpendicular to it within the P0, P1, P2 plane, and the third axis is the part of P3 -
        /// P0 along that plane's normal. Example: P0 origin, P1 (1, 0, 0), P2 (0.5, 1, 0) and P3
        /// (0.3, 0.2, 2) give axes (1, 0, 0), (0, 1, 0) and (0, 0, 2). Otherwise the raw edges are
        /// used, giving a parallelepiped.
        /// </summary>
        protected virtual void UpdateMatrices()
        {
            if (isOrthogonal)
            {

                CVector aaa = P1 - P0;
                CVector bbb = P2 - P0;
                CVector ccc = P3 - P0;


                CVector plane = CVector.CrossProduct(aaa, bbb);

                CVector hhh = CVector.CrossProduct(plane, aaa);

                plane.Normalize();
                hhh.Normalize();

                hhh = hhh * (hhh * bbb);
                plane = plane * (plane * ccc);

                matrix.FromBaseVectors(aaa, hhh, plane, P0);
            }
            else
            {
                matrix.FromBaseVectors(P1 - P0, P2 - P0, P3 - P0, P0);
            }

            // The inverse must be refreshed together with the matrix; otherwise queries would
            // still enter local space through the previous box.
            matrix.InverseTo(imatrix);
        }

        
        /// <summary>
        /// The four grip offsets are the serialized geometry; matrix and imatrix are derived from
        /// them.
        /// </summary>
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

        
        [CFileSerializableAttr]
        public CVector P2
        {
            get
            {
                return grip2.OffsetLocal;
            }
            set
            {
                grip2.OffsetLocal = value;
            }
        }

        
        [CFileSerializableAttr]
        public CVector P3
        {
            get
            {
                return grip3.OffsetLocal;
            }
            set
            {
                grip3.OffsetLocal = value;
            }
        }

        /// <summary>
        /// Outside, the local point is clamped to the unit cube and mapped back. Inside, it is
        /// pushed onto the nearest face in local coordinates. Faces are compared by unit-cube
        /// distance rather than world distance, so with edges of different lengths the chosen face
        /// is the nearest in local terms. Ties fall through to later faces, ending on w = 1.
        /// </summary>
        public override CVector ClosestPoint(CVector pt)
        {
            CVector lp = imatrix.TransformPoint(pt);
            CVector llp = lp;

            // Any local coordinate outside 0..1 means the point is outside the box.
            if (lp.x < 0.0 || lp.y < 0.0 || lp.z < 0.0 || lp.x > 1.0 || lp.y > 1.0 || lp.z > 1.0)
            {
                if (lp.x < 0.0) llp.x = 0.0;
                if (lp.x > 1.0) llp.x = 1.0;
                if (lp.y < 0.0) llp.y = 0.0;
                if (lp.y > 1.0) llp.y = 1.0;
                if (lp.z < 0.0) llp.z = 0.0;
                if (lp.z > 1.0) llp.z = 1.0;

                return matrix.TransformPoint(llp);
            }

            double dx0 = Math.Abs(lp.x - 0.0);
            double dy0 = Math.Abs(lp.y - 0.0);
            double dz0 = Math.Abs(lp.z - 0.0);
            double dx1 = Math.Abs(lp.x - 1.0);
            double dy1 = Math.Abs(lp.y - 1.0);
            double dz1 = Math.Abs(lp.z - 1.0);

            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                llp.x = 0.0;
                return matrix.TransformPoint(llp);
            }

            if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                llp.y = 0.0;
                return matrix.TransformPoint(llp);
            }

            if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                llp.z = 0.0;
                return matrix.TransformPoint(llp);
            }

            if (dx1 < dy1 && dx1 < dz1)
            {
                llp.x = 1.0;
                return matrix.TransformPoint(llp);
            }

            if (dy1 < dz1)
            {
                llp.y = 1.0;
                return matrix.TransformPoint(llp);
            }

            llp.z = 1.0;
            return matrix.TransformPoint(llp);
        }

        /// <summary>
        /// Signed: the positive world distance to the clamped point outside, and the negated world
        /// distance to the chosen face inside.
        /// </summary>
        public override double Distance(CVector pt)
        {
            CVector lp = imatrix.TransformPoint(pt);
            CVector llp = lp;

            if (lp.x < 0.0 || lp.y < 0.0 || lp.z < 0.0 || lp.x > 1.0 || lp.y > 1.0 || lp.z > 1.0)
            {
                if (lp.x < 0.0) llp.x = 0.0;
                if (lp.x > 1.0) llp.x = 1.0;
                if (lp.y < 0.0) llp.y = 0.0;
                if (lp.y > 1.0) llp.y = 1.0;
                if (lp.z < 0.0) llp.z = 0.0;
                if (lp.z > 1.0) llp.z = 1.0;

                CVector cp = matrix.TransformPoint(llp);
                return cp.DistanceTo(pt);
            }

            double dx0 = Math.Abs(lp.x - 0.0);
            double dy0 = Math.Abs(lp.y - 0.0);
            double dz0 = Math.Abs(lp.z - 0.0);
            double dx1 = Math.Abs(lp.x - 1.0);
            double dy1 = Math.Abs(lp.y - 1.0);
            double dz1 = Math.Abs(lp.z - 1.0);

            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                llp.x = 0.0;
            }
            else if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                llp.y = 0.0;
            }
            else if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                llp.z = 0.0;
            }
            else if (dx1 < dy1 && dx1 < dz1)
            {
                llp.x = 1.0;
            }
            else if (dy1 < dz1)
            {
                llp.y = 1.0;
            }
            else
            {
                llp.z = 1.0;
            }

            return -matrix.TransformPoint(llp).DistanceTo(pt);
        }

        /// <summary>
        /// Same as Distance(pt), and the world surface point is also written into cp.
        /// </summary>
        public override double Distance(CVector pt, ref CVector cp)
        {
            CVector lp = imatrix.TransformPoint(pt);
            CVector llp = lp;

            if (lp.x < 0.0 || lp.y < 0.0 || lp.z < 0.0 || lp.x > 1.0 || lp.y > 1.0 || lp.z > 1.0)
            {
                if (lp.x < 0.0) llp.x = 0.0;
                if (lp.x > 1.0) llp.x = 1.0;
                if (lp.y < 0.0) llp.y = 0.0;
                if (lp.y > 1.0) llp.y = 1.0;
                if (lp.z < 0.0) llp.z = 0.0;
                if (lp.z > 1.0) llp.z = 1.0;

                cp.Set(matrix.TransformPoint(llp));
                return cp.DistanceTo(pt);
            }

            double dx0 = Math.Abs(lp.x - 0.0);
            double dy0 = Math.Abs(lp.y - 0.0);
            double dz0 = Math.Abs(lp.z - 0.0);
            double dx1 = Math.Abs(lp.x - 1.0);
            double dy1 = Math.Abs(lp.y - 1.0);
            double dz1 = Math.Abs(lp.z - 1.0);

            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                llp.x = 0.0;
            }
            else if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                llp.y = 0.0;
            }
            else if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                llp.z = 0.0;
            }
            else if (dx1 < dy1 && dx1 < dz1)
            {
                llp.x = 1.0;
            }
            else if (dy1 < dz1)
            {
                llp.y = 1.0;
            }
            else
            {
                llp.z = 1.0;
            }

            cp.Set(matrix.TransformPoint(llp));
            return -cp.DistanceTo(pt);
        }

        /// <summary>
        /// Also returns cpuvw, the surface point in unit-cube coordinates; for example (1, 0.5,
        /// 0.5) is the centre of the face at u = 1.
        /// </summary>
        public double Distance(CVector pt, ref CVector cp, ref CVector cpuvw)
        {
            CVector lp = imatrix.TransformPoint(pt);
            // cpuvw starts as the unclamped local point, so only the snapped or clamped axes
            // change below.
            cpuvw = lp;

            if (lp.x < 0.0 || lp.y < 0.0 || lp.z < 0.0 || lp.x > 1.0 || lp.y > 1.0 || lp.z > 1.0)
            {
                if (lp.x < 0.0) cpuvw.x = 0.0;
                if (lp.x > 1.0) cpuvw.x = 1.0;
                if (lp.y < 0.0) cpuvw.y = 0.0;
                if (lp.y > 1.0) cpuvw.y = 1.0;
                if (lp.z < 0.0) cpuvw.z = 0.0;
                if (lp.z > 1.0) cpuvw.z = 1.0;

                cp.Set(matrix.TransformPoint(cpuvw));
                return cp.DistanceTo(pt);
            }

            double dx0 = Math.Abs(lp.x - 0.0);
            double dy0 = Math.Abs(lp.y - 0.0);
            double dz0 = Math.Abs(lp.z - 0.0);
            double dx1 = Math.Abs(lp.x - 1.0);
            double dy1 = Math.Abs(lp.y - 1.0);
            double dz1 = Math.Abs(lp.z - 1.0);

            if (dx0 < dy0 && dx0 < dz0 && dx0 < dx1 && dx0 < dy1 && dx0 < dz1)
            {
                cpuvw.x = 0.0;
            }
            else if (dy0 < dz0 && dy0 < dx1 && dy0 < dy1 && dy0 < dz1)
            {
                cpuvw.y = 0.0;
            }
            else if (dz0 < dx1 && dz0 < dy1 && dz0 < dz1)
            {
                cpuvw.z = 0.0;
            }
            else if (dx1 < dy1 && dx1 < dz1)
            {
                cpuvw.x = 1.0;
            }
            else if (dy1 < dz1)
            {
                cpuvw.y = 1.0;
            }
            else
            {
                cpuvw.z = 1.0;
            }

            cp.Set(matrix.TransformPoint(cpuvw));
            return -cp.DistanceTo(pt);
        }

        /// <summary>
        /// The test runs in unit-cube coordinates, so it holds for skewed boxes too; boundary
        /// points count as inside.
        /// </summary>
        public override bool IsInside(CVector pt)
        {
            CVector lp = imatrix.TransformPoint(pt);

            if (lp.x < 0.0) return false;
            if (lp.y < 0.0) return false;
            if (lp.z < 0.0) return false;
            if (lp.x > 1.0) return false;
            if (lp.y > 1.0) return false;
            if (lp.z > 1.0) return false;

            return true;
        }

        /// <summary>
        /// t is the point's local w coordinate, its fraction along the P0 to P3 axis, clamped to
        /// 0..1. In the default box, a point at height 0.1 gives t = 0.5.
        /// </summary>
        public override void DistanceQuery(CGeometryDistanceQuery q)
        {
            CVector cpuvw = CVector.Origin;
            q.d = Distance(q.p, ref q.cp, ref cpuvw);
            CVector lp = imatrix.TransformPoint(q.p);
            q.t = lp.z;
            if (q.t < 0.0) q.t = 0.0;
            if (q.t > 1.0) q.t = 1.0;
        }

        /// <summary>
        /// Draws the box as a unit wire box transformed by matrix, then plain lines from P0 to each
        /// edge grip. In orthogonal mode those lines show where the grips sit even when they are
        /// off the box edges.
        /// </summary>
        public override void RenderCore(RenderingContext rc)
        {
            base.RenderCore(rc);
                       

            // Pushes matrix onto the model transform so the unit box lands on the grips, then pops
            // it so the grip lines below are drawn without it.
            rc.PushMultiplyModelMatrix(matrix);
            rc.Draw.WireUnitBox();
            rc.PopModelMatrix();
            

            rc.Draw.BeginLines();
            rc.Draw.Vertex(P0);
            rc.Draw.Vertex(P1);
            rc.Draw.Vertex(P0);
            rc.Draw.Vertex(P2);
            rc.Draw.Vertex(P0);
            rc.Draw.Vertex(P3);
            rc.Draw.End();
            
        }
        
    }
}
