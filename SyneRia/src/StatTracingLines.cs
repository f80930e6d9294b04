/*
 * Traces stress trajectories across a mesh of shell quads. One face record is built per quad, and
 * shared edges are found by keying each edge on its two node ids. Each face then gets the local
 * and global principal stress directions of its quad. A line starts at the face nearest a point,
 * and each step exits the current face through the edge the principal direction crosses first and
 * passes to the other face sharing that edge. Tracing runs once forward and once backward, and the
 * backward points are prepended, so the resulting point list runs end to end.
 */
using System;
using System.Collections.Generic;
using CGeometrica;

namespace SyneRia
{
    public class StatTracerLine
    {
         /// <summary>
         /// Ordered from the backward end to the forward end, because TraceLine prepends backward
         /// points and appends forward ones.
         /// </summary>
         public LinkedList<StatTracerPoint> Points = new LinkedList<StatTracerPoint>();

         public int Count
         {
             get { return Points.Count; }
         }
    }

    public class StatTracerEdge
    {
        /// <summary>
        /// Faces that share this edge. StepLine moves to whichever listed face is not the current
        /// one, and a boundary edge has only one.
        /// </summary>
        public List<StatTracerFace> q = new List<StatTracerFace>(3);

        /// <summary>
        /// Packs the smaller id into the high 32 bits and the larger id into the low 32 bits, so
        /// both orientations map to the same key. For example, (7, 3) and (3, 7) both give (3
        /// &lt;&lt; 32) | 7.
        /// </summary>
        public static UInt64 EdgeD(int v0, int v1)
        {
            UInt32 i0, i1;
            if (v0 < v1)
            {
                i0 = (UInt32)v0;
                i1 = (UInt32)v1;
            }
            else
            {
                i0 = (UInt32)v1;
                i1 = (UInt32)v0;
            }
            return ((UInt64)i0) << 32 | (UInt64)i1;
        }
        
    }

    public class StatTracerFace : IPointObject
    {
        public StatShellQuad q;
        /// <summary>
        /// vL and vG hold the two principal directions in the quad's local 2D frame and in global
        /// 3D. They default to the x and y axes until SetToStressTensor overwrites them.
        /// </summary>
        public CVector2[] vL = new CVector2[2]{CVector2.Xaxis, CVector2.Yaxis};
        public CVector[] vG = new CVector[2] { CVector.Xaxis, CVector.Yaxis};
        /// <summary>
        /// e[i] is the edge from node i to node i+1 (mod 4), and pL[i] is node i in the quad's
        /// local frame. StepLine relies on both arrays sharing this indexing.
        /// </summary>
        public StatTracerEdge[] e = new StatTracerEdge[4];
        public CVector[] pL = new CVector[4];

        public StatTracerFace(StatShellQuad _q)
        {
            q = _q;
        }

        /// <summary>
        /// Returns the quad centre whatever p0 is, so every traced line starts at a face centre.
        /// </summary>
        public CVector ProjectPoint(CVector p0)
        {
            CVector res = q.Centre;
            return res;
        }

        #region IPointObject Members

        /// <summary>
        /// The position used by PointCollection for nearest-face lookups is the quad centre.
        /// </summary>
        public CVector thePoint
        {
            get { return q.Centre; }
        }

        public double XYZ(int i)
        {
            return q.Centre[i];
        }

        #endregion
    }

    public class StatLineTracer
    {
        private StatSystem fesystem = null;
        public PointCollection<StatTracerFace> q = new PointCollection<StatTracerFace>();
        Dictionary<UInt64, StatTracerEdge> Edges = new Dictionary<ulong, StatTracerEdge>();

        /// <summary>
        /// The topology must exist before SetToStressTensor can walk the faces. Without that call,
        /// every face would keep the default axes as its directions.
        /// </summary>
        public StatLineTracer(StatSystem _sys)
        {
            BuildMeshTopology(_sys);
            SetToStressTensor(1.0);
        }

        void Clear()
        {
            q.Clear();
            Edges.Clear();
        }

        public void BuildMeshTopology(StatSystem _sys)
        {
            fesystem = _sys;

            Clear();
            // Renumbers every node sequentially so that the ids used as edge keys are distinct.
            // This has to happen before AddFace builds the keys.
            int i = 0;
            foreach (StatNode nd in fesystem.Nodes)
                nd.id = i++;
            foreach (StatShellQuad q in fesystem.Quads)
                AddFace(q);

        }

        public void SetToStressTensor(double _plane)
        {
            TensorSym tr = new TensorSym();
            EigenSystem2D res = new EigenSystem2D();
            foreach (StatTracerFace f in q)
            {
                // One tensor and eigen-system object are reused across all faces, and their
                // results are copied out before the next call overwrites them.
                f.q.GetStressTensor(ref tr, _plane, ref res);
                f.vL[0] = res.VectorLocal[0];
                f.vL[1] = res.VectorLocal[1];
                f.vG[0] = res.VectorGlobal[0];
                f.vG[1] = res.VectorGlobal[1];
            }
        }

        public void TraceCurvesFromAllFaces(int maxcount, int _dir, StatTracerFamily _plines)
        {
            if (fesystem == null)
                return;
            foreach (StatShellQuad q in fesystem.Quads)
            {
                StatTracerLine pl = TraceLine(q.Centre, _dir, maxcount);
                // Lines that never left their start face hold a single point and are dropped.
                if (pl != null && pl.Count > 1)
                    _plines.Lines.Add(pl);
            }
        }

        StatTracerEdge AddFindEdge(int v0, int v1)
        {
            UInt64 v = StatTracerEdge.EdgeD(v0, v1);
            StatTracerEdge e_;
            // A second request for the same node pair returns the existing edge, which is how
            // neighbouring faces come to share one edge object.
            if (Edges.TryGetValue(v, out e_))
                return e_;
            e_ = new StatTracerEdge();
            Edges[v] = e_;
            return e_;
        }

        StatTracerFace AddFace(StatShellQuad qd)
        {
            StatTracerFace f = new StatTracerFace(qd);
            for (int i = 0; i < 4; i++)
            {
                f.e[i] = AddFindEdge(qd.Node[i].id, qd.Node[(i + 1) % 4].id);
                f.e[i].q.Add(f);
                f.pL[i] = f.q.Csys.Global2LocalPointOrtho(qd.Node[i].p);
            }
            q.Add(f);
            return f;
        }

        public StatTracerLine TraceLine(CVector p0, int dir, int maxcount)
        {
            // StatTracerPoint is a value type, since its fields are assigned without construction.
            // Each AddLast or AddFirst stores a snapshot of p, so later steps can safely modify p.
            StatTracerPoint p;
            p.dir = 0;
            p.p = CVector.Origin;
            p.q = null;

            StatTracerFace nf = q.FindNearestNeighbor(p0);
            if (nf == null)
                return null;
            StatTracerFace cf = nf;

            StatTracerLine ret = new StatTracerLine();
            p.p = cf.ProjectPoint(p0);
            p.q = cf.q;
            p.dir = (byte)dir;
            ret.Points.AddLast(p);

            // The chosen principal direction at the start face becomes the initial heading.
            CVector dp = cf.vG[dir];
            int i = 0;
            StatTracerEdge e = null;
            // StepLine runs before the count check. Each direction adds at most maxcount points,
            // so a line holds at most 2 * maxcount + 1.
            while ((cf = StepLine(cf, ref e, ref p, ref dp)) != null && i < maxcount)
            {
                ret.Points.AddLast(p);
                i++;
            }

            // The same walk is repeated from the start face with the heading reversed. The entry
            // edge is reset to null, so the first step may leave through any edge.
            cf = nf;
            p.p = cf.ProjectPoint(p0);
            dp = cf.vG[dir];
            dp.Reverse();
            i = 0;
            e = null;
            while ((cf = StepLine(cf, ref e, ref p, ref dp)) != null && i < maxcount)
            {
                ret.Points.AddFirst(p);
                i++;
            }

            return ret;
        }


        /// <summary>
        /// Advances p from its current position to the exit edge of cf. It updates the heading, the
        /// point's direction index and the entry edge, and returns the neighbouring face, or null
        /// when no edge is hit or the edge has no other face.
        /// </summary>
        StatTracerFace StepLine(StatTracerFace cf, ref StatTracerEdge ed, ref StatTracerPoint p, ref CVector dp)
        {
            CVector2 lp = cf.q.Csys.Global2LocalProjPointOrtho2D(p.p);
            CVector2 ldp;
            double cg0 = dp * cf.vG[0];
            double cg1 = dp * cf.vG[1];
            // Picks whichever principal direction is closer to the current heading, and flips its
            // sign to keep moving forward. For example, with dp = (1,0,0), vG0 = (0.6,0.8,0) and
            // vG1 = (−0.8,0.6,0), the dot products are 0.6 and −0.8. The second direction wins and
            // is reversed to (0.8,−0.6,0), with p.dir set to 1.
            if (Math.Abs(cg0) > Math.Abs(cg1))
            {
                ldp = cf.vL[0];
                dp = cf.vG[0];
                p.dir = 0;
                if(cg0 < 0)
                {
                    ldp.Reverse();
                    dp.Reverse();
                }
            }
            else
            {
                ldp = cf.vL[1];
                dp = cf.vG[1];
                p.dir = 1;
                if(cg1 < 0)
                {
                    ldp.Reverse();
                    dp.Reverse();
                }
            }

            CVector np = CVector.Origin;
            int ni = -1;
            double mdst = double.MaxValue;

            for (int i = 0; i < 4; i++)
            {
                // Skips the edge just entered, so the walk cannot exit straight back through it.
                if (cf.e[i] == ed)
                    continue;
                CVector n0 = cf.pL[i];
                CVector n1 = cf.pL[(i + 1) % 4];
                CVector dn = n1 - n0;

                // Solves the 2D ray–segment intersection. mul is the distance parameter along the
                // ray and must be non-negative. mue is the position along the edge and must lie in
                // [0,1]. When the ray is parallel to the edge the shared denominator is zero, and
                // the infinite or NaN results fail these range checks or the distance test, so
                // that edge is never chosen.
                double mul = (dn.y * (-lp.x + n0.x) + dn.x * (lp.y - n0.y)) / (dn.y * ldp.x - dn.x * ldp.y);
                if (mul < 0.0) continue;
                double mue = (ldp.y * (-lp.x + n0.x) + ldp.x * (lp.y - n0.y)) / (dn.y * ldp.x - dn.x * ldp.y);
                if (mue < 0.0 || mue > 1.0)
                    continue;

                n0.Add(dn, mue);
                double ddx = (n0.x - lp.x);
                double ddy = (n0.y - lp.y);
                double dst = ddx * ddx + ddy * ddy;
                // The nearest valid crossing wins, measured by squared distance in the local
                // plane.
                if (dst < mdst)
                {
                    mdst = dst;
                    ni = i;
                    np = new CVector(n0.x, n0.y, 0.0);
                }
            }
            if (ni == -1)
                return null;
            p.p = cf.q.Csys.LocalToGlobalPoint(np);
            p.q = cf.q;
            // Records the exit edge so that the next step, in the neighbouring face, skips it as
            // its entry edge.
            ed = cf.e[ni];

            foreach (StatTracerFace f in ed.q)
                if (f != cf)
                    return f;

            return null;
        }

        public StatSystem FESystem
        {
            get { return fesystem; }
        }
    }

}
