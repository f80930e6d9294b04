/*
 * Keeps a list of draggable point grips in step with a serializable NURBS curve proxy, so that
 * grip index i and proxy control point i describe the same point. Adding or removing a control
 * point updates both the grips and the proxy, and a grip drag is pushed into the proxy through
 * OnManipulatorChanged. After loading, the grips are resized and moved to match the proxy's points
 * while the building flag mutes the change handler. Distance queries, closest-point queries and
 * rendering all go to the proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CGeometrica;
using System.Numerics;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Display;
using System.Runtime.InteropServices;
using RenderingGeneric;

namespace MonolithCore
{
    public class CGeometryObjectNURBS : CGeometryObject
    {
        /// <summary>
        /// Each grip's Name holds its index as a string, which OnManipulatorChanged parses back to
        /// find the matching proxy point, so names must be renumbered whenever the list changes.
        /// </summary>
        List<CPointGrip> cpoints = new List<CPointGrip>();

        //cached for serialization
        [CSerializer.CFileSerializableAttr]
        NURBSCurveProxy NCurve = new NURBSCurveProxy();

        public CGeometryObjectNURBS()
        {           
            // A new curve starts with five control points, each added to the proxy with weight 1.
            AddControlPoint(new CVector(-0.5, 0, 0));
            AddControlPoint(new CVector(0, 0, 0.5));
            AddControlPoint(new CVector(0.6, 0, 0));
            AddControlPoint(new CVector(0.6, 0, -0.5));
            AddControlPoint(new CVector(-0.6, -0.5, 0));
            
            IsDragable = true;
            canDragManipulators = true;
        }

        public override Guid GUID
        {
            get { return new Guid("{A985044F-258D-46BB-890F-039F7A80282E}"); }
        }

        public override string TypeName
        {
            get { return "NURBS Curve"; }
        }

        public override bool IsUIVisible
        {
            get { return true; }
        }

        public override void Clear()
        {
        }

        public override bool HasCoordinates
        {
            get { return true; }
        }

        public override void Serialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
        }

        public override void DeSerialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);

            // With no stored control points, every grip is cleared and removed, leaving an empty
            // curve.
            if (NCurve.CP == null || NCurve.CP.Length == 0)
            {
                for (int i = 0; i < cpoints.Count; i++)
                {
                    cpoints[i].Clear();
                    RemoveManipulator(cpoints[i]);
                }
                cpoints.Clear();
                return;
            }

            // When the proxy has more points than there are grips, new grips are appended, each
            // named by the current count so that names keep matching indices.
            for (int i = cpoints.Count; i < NCurve.CP.Length; i++)
            {
                CPointGrip cp = AddGrip(NCurve.CP[i], cpoints.Count.ToString(), 0);
                cpoints.Add(cp);
            }

            // Surplus grips are dropped from the end, so the leading grips are reused for the
            // loaded points.
            while (NCurve.CP.Length < cpoints.Count)
            {
                CPointGrip last = cpoints[cpoints.Count - 1];
                last.Clear();
                RemoveManipulator(last);
                cpoints.RemoveAt(cpoints.Count - 1);
            }

            // Moving the grips raises OffsetLocal changes; building makes OnManipulatorChanged
            // ignore them so the proxy is not written back while it is the source.
            building = true;
            for (int i = 0; i < NCurve.CP.Length; i++)
            {
                cpoints[i].OffsetLocal = NCurve.CP[i];
            }
            building = false;
        }

        [CSerializer.CFileSerializableAttr]
        public bool IsClosed
        {
            get { return NCurve.IsClosed; }
            set
            {
                NCurve.IsClosed = value;

                NotifyPropertyChanged("IsClosed");
                NotifyPropertyChanged("GeometryChanged");
                ScheduleRedraw();
            }
        }

        public CPointGrip AddControlPoint( )
        {
            // avoid adding-->trimming off-->adding-->trimming off...
            if (cpoints.Count == 0)
            {
                return AddControlPoint(new CVector(0, 0, 0));
            }
            if (cpoints.Count == 1)
            {
                CVector ofs = cpoints[0].OffsetLocal;
                return AddControlPoint(new CVector(ofs.x + 0.1, ofs.y, ofs.z));
            }
            // The new point continues the last segment by half its length: with the last two
            // points at (0,0,0) and (1,0,0) it lands at (1.5,0,0).
            CVector dp0 = cpoints[cpoints.Count - 2].OffsetLocal;
            CVector dp1 = cpoints[cpoints.Count - 1].OffsetLocal;
            return AddControlPoint(dp1 + (dp1 - dp0) * 0.5f);
        }

        public CPointGrip AddControlPoint( CVector p )
        {
            CPointGrip cp = AddGrip(p, cpoints.Count.ToString(), 0);
            cpoints.Add(cp);


            NCurve.AddPoint(p, 1d);

            ScheduleRedraw();
            return cp;
        }

        public void RemoveControlPoint(CManipulator cp)
        {
            if (cp == null || cpoints.Count == 0)
            {
                return;
            }

            int slot = cpoints.IndexOf(cp as CPointGrip);
            if (slot < 0 || slot >= cpoints.Count)
            {
                return;
            }
            // Holding building during the removal keeps grip notifications from reaching the proxy
            // while indices and names shift.
            building = true;

            cpoints.RemoveAt(slot);

            // After removing slot 1 of three grips, the grip named "2" becomes "1", matching its
            // new position and the proxy's index once DeletePoint runs.
            for (int i = 0; i < cpoints.Count; i++)
            {
                cpoints[i].Name = i.ToString();
            }
            RemoveManipulator(cp);

            NCurve.DeletePoint(slot);

            building = false;
            NotifyPropertyChanged("GeometryChanged");
        }

        bool building = false;

        public override void OnManipulatorChanged(CManipulator grip, PropertyChangedEventArgs e)
        {
            if (building)
            {
                return;
            }

            if (e.PropertyName != "OffsetLocal")
            {
                return;
            }

            // Int32.Parse throws if a grip name is not numeric, which holds for the index-based
            // names given here.
            int ci = Int32.Parse(grip.Name);
            if (ci >= 0 && ci < cpoints.Count)
            {
                // The proxy point is updated with weight 1, the same weight used when points are
                // added.
                NCurve.SetPoint(ci, cpoints[ci].OffsetLocal, 1d);

                NotifyPropertyChanged("ControlPoint");
            }

            // GeometryChanged is raised even when the parsed index is out of range.
            NotifyPropertyChanged("GeometryChanged");
        }

        public override CVector ClosestPoint(CVector p)
        {
            CVector n = new CVector();
            double param = 0;
            // Only the nearest point is returned; the curve parameter is discarded.
            NCurve.ClosestPoint(p, out n, out param);
            return n;
        }

        public override double Distance(CVector p)
        {
            CVector cp = new CVector();
            double t = 0;
            double d = NCurve.ClosestPoint(p, out cp, out t);
            return d;
        }

        public override double Distance(CVector p, ref CVector cp)
        {
            double t = 0;
            double d = NCurve.ClosestPoint(p, out cp, out t);

            return d;
        }

        public override bool IsInside(CVector p)
        {
            // An open or closed curve has no interior here, so no point counts as inside.
            return false;
        }

        public override void DistanceQuery(CGeometryDistanceQuery q)
        {
            // The query receives the distance, the nearest point and the curve parameter in one
            // call.
            q.d = NCurve.ClosestPoint(q.p, out q.cp, out q.t);
        }

        public override void RenderCore(RenderingContext rc)
        {
            // Rendering is skipped while the proxy's N is null; otherwise the curve and then its
            // control polygon are drawn.
            if (NCurve.N == null)
            {
                return;
            }
            NCurve.RenderCache(rc);
            NCurve.RenderControlPolygon(rc);
        }
    }
}
