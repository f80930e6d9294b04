/*
 * Models an editable line segment whose two endpoints are driven by point grips, with a cap style
 * at each end that changes how nearest-point and distance queries treat points beyond that end.
 * Setting a coordinate writes only to the matching grip, and Line changes only when
 * OnManipulatorChanged sees that grip's OffsetLocal change, which then raises the point,
 * coordinate and GeometryChanged notifications. ClosestPoint and DistanceQuery both start from the
 * foot on the infinite line and then apply the start or end cap.
 */
using CGeometrica;
using CSerializer;
using MonolithLib;
using RenderingGeneric;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MonolithCore
{
    public class CGeometryObjectLine : CGeometryObject
    {
        public override Guid GUID => new Guid("{E46CEA3B-8484-4510-B205-308CBD1F4343}");
        public override string TypeName => "Line";
        public override bool IsUIVisible => true;
        public override bool HasCoordinates => true;

        /// <summary>
        /// Field initializers run before the constructor body, so Line already holds its endpoints
        /// when the constructor reads P0 and P1 to place the grips.
        /// </summary>
        protected CLine Line = new CLine(0, 0, 0, 1, 0, 0);
        private CPointGrip grip0, grip1;

        public CGeometryObjectLine()
        {
            // The grips must exist before any P0, P1 or coordinate setter runs, since those
            // setters write straight to grip0 and grip1.
            grip0 = AddGrip(P0, "P0", SelectionPass - 1);
            grip1 = AddGrip(P1, "P1", SelectionPass - 1);
            IsDragable = true;
        }

        protected CAPSTYLE capStyleStart = CAPSTYLE.ROUND, capStyleEnd = CAPSTYLE.ROUND;

        /// <summary>
        /// Enum.GetValues sorts by value, so this yields ROUND, CAP, EXTEND.
        /// </summary>
        public IEnumerable<CAPSTYLE> CapStyleArray => Enum.GetValues(
            typeof(CAPSTYLE)).Cast<CAPSTYLE>();

        public enum CAPSTYLE 
        {
            ROUND = 0,
            CAP = 1,
            EXTEND = 2
        }

        public override void OnManipulatorChanged(CManipulator grip, PropertyChangedEventArgs e)
        {
            // Grips with other names, and changes to properties other than OffsetLocal, are
            // ignored.
            if (grip.Name == "P0")
            {
                if (e.PropertyName != "OffsetLocal") return;
                Line.P0 = grip.OffsetLocal;
                NotifyPropertyChanged("P0");
                NotifyPropertyChanged("X0");
                NotifyPropertyChanged("Y0");
                NotifyPropertyChanged("Z0");
                NotifyPropertyChanged("GeometryChanged");
            }
            else if (grip.Name == "P1")
            {
                if (e.PropertyName != "OffsetLocal") return;
                Line.V1 = grip.OffsetLocal;
                NotifyPropertyChanged("P1");
                NotifyPropertyChanged("X1");
                NotifyPropertyChanged("Y1");
                NotifyPropertyChanged("Z1");
                NotifyPropertyChanged("GeometryChanged");
            }
        }

        [CFileSerializableAttr] public CVector P0
        {
            get { return Line.P0; }
            // Writes only the grip, so the getter shows the new value only after
            // OnManipulatorChanged has copied it into Line.
            set { grip0.OffsetLocal = value; }
        }

        [CFileSerializableAttr] public CVector P1
        {
            get { return Line.V1; }
            set { grip1.OffsetLocal = value; }
        }

        public double X0
        {
            get { return P0.x; }
            set { grip0.OffsetLocalX = value; }
        }

        public double Y0
        {
            get { return P0.y; }
            set { grip0.OffsetLocalY = value; }
        }

        public double Z0
        {
            get { return P0.z; }
            set { grip0.OffsetLocalZ = value; }
        }

        public double X1
        {
            get { return P1.x; }
            set { grip1.OffsetLocalX = value; }
        }

        public double Y1
        {
            get { return P1.y; }
            set { grip1.OffsetLocalY = value; }
        }

        public double Z1
        {
            get { return P1.z; }
            set { grip1.OffsetLocalZ = value; }
        }

        [CFileSerializableAttr] public int CapStyleStart
        {
            set 
            {
                // The int is cast without a range check; a value outside 0..2 is stored as is and
                // falls to the default branches in ClosestPoint and DistanceQuery, which keep the
                // infinite-line foot.
                capStyleStart = (CAPSTYLE)value;
                NotifyPropertyChanged("CapStyleStart");
                NotifyPropertyChanged("GeometryChanged");
                ScheduleRedraw();
            }
            get { return (int)capStyleStart; }
        }

        [CFileSerializableAttr] public int CapStyleEnd
        {
            set 
            {
                capStyleEnd = (CAPSTYLE)value;
                NotifyPropertyChanged("CapStyleEnd");
                NotifyPropertyChanged("GeometryChanged");
                ScheduleRedraw();
            }
            get { return (int)capStyleEnd; }
        }

        /// <summary>
        /// Comes from Line alone, so cap styles do not change it.
        /// </summary>
        public double Length { get { return Line.Length; } }

        public override CVector ClosestPoint(CVector p)
        {
            CVector cp = default(CVector);
            double t = 0;
            // t is 0 at P0 and 1 at P1. For example, with P0=(0,0,0), P1=(2,0,0) and p=(-1,1,0),
            // t=-0.5 and cp=(-1,0,0); ROUND then moves cp to P0 at distance about 1.41, while
            // EXTEND keeps (-1,0,0) at distance 1.
            Line.ClosestPointInfinite(p, ref cp, ref t);
            if (capStyleStart != CAPSTYLE.EXTEND && t < 0)
            {
                switch (capStyleStart)
                {
                    case CAPSTYLE.ROUND:
                        cp = P0;
                        break;
                    case CAPSTYLE.CAP:
                        // Subtracts from p its offset from P0 along the unit tangent, and replaces
                        // cp only when this point lies farther from p than the infinite-line foot.
                        CVector cpDummy = p - (p - P0) * Line.TangentNorm * Line.TangentNorm;
                        if (p.DistanceToSqr(cpDummy) > p.DistanceToSqr(cp)) cp = cpDummy;
                        break;
                    default:
                        break;
                }
            }
            else if (capStyleEnd != CAPSTYLE.EXTEND && t > 1)
            {
                switch (capStyleEnd)
                {
                    case CAPSTYLE.ROUND:
                        cp = P1;
                        break;
                    case CAPSTYLE.CAP:
                        CVector cpDummy = p - (p - P1) * Line.TangentNorm * Line.TangentNorm;
                        if (p.DistanceToSqr(cpDummy) > p.DistanceToSqr(cp)) cp = cpDummy;
                        break;
                    default:
                        break;
                }
            }
            
            return cp;
        }

        public override double Distance(CVector p)
        {
            return ClosestPoint(p).DistanceTo(p);
        }

        public override double Distance(CVector p, ref CVector cp)
        {
            // Copies the result into the caller's cp with Set and measures from it.
            cp.Set(ClosestPoint(p));
            return cp.DistanceTo(p);
        }

        public override bool IsInside(CVector p)
        {
            // Returns false for every p.
            return false;
        }

        public override void DistanceQuery(CGeometryDistanceQuery q)
        {
            CVector cpDummy;
            Line.ClosestPointInfinite(q.p, ref q.cp, ref q.t);
            // Unlike ClosestPoint, q.t is clamped here as well as q.cp being moved.
            if (capStyleStart != CAPSTYLE.EXTEND && q.t < 0)
            {
                q.t = 0;
                switch (capStyleStart)
                {
                    case CAPSTYLE.ROUND:
                        q.cp = P0;
                        break;
                    case CAPSTYLE.CAP:
                        cpDummy = q.p - (q.p - P0) * Line.TangentNorm * Line.TangentNorm;
                        if (q.p.DistanceToSqr(cpDummy) > q.p.DistanceToSqr(q.cp)) q.cp = cpDummy;
                        break;
                    default: break;
                }
            }
            else if (capStyleEnd != CAPSTYLE.EXTEND && q.t > 1)
            {
                q.t = 1;
                switch (capStyleEnd)
                {
                    case CAPSTYLE.ROUND:
                        q.cp = P1;
                        break;
                    case CAPSTYLE.CAP:
                        cpDummy = q.p - (q.p - P1) * Line.TangentNorm * Line.TangentNorm;
                        if (q.p.DistanceToSqr(cpDummy) > q.p.DistanceToSqr(q.cp)) q.cp = cpDummy;
                        break;
                    default:
                        break;
                }
            }            
            else if (q.t < 0)q.t = 0;
            else if (q.t > 1)q.t = 1;
                        
            // q.d is measured from the final q.cp, so it follows the cap rule, not the clamped
            // q.t.
            q.d = q.p.DistanceTo(q.cp);
        }

        public override void RenderCore(RenderingContext rc)
        {
            // Draws the plain segment; cap styles do not change the drawing here, though their
            // setters schedule a redraw.
            rc.Draw.Line(P0, P1);
        }
    }
}
