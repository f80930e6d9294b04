/*
 * Keeps a Rhino NurbsCurve in N in step with the serializable control points CP and weights W, and
 * supports sampling, closest-point search and drawing. AddPoint, DeletePoint and the IsClosed
 * setter rebuild N from scratch through RebuildCurve, which also copies the knots into K and
 * refreshes the sample caches. SetPoint only rewrites existing control points. With fewer than two
 * points N is null and the accessors fall back to defaults. ClosestPoint takes a first guess from
 * the cached polyline, then refines it with Newton steps on the curve itself.
 */
using System;
using System.Numerics;
using CSerializer;



using System.Collections.Generic;
using System.Linq;
using System.IO;
using CGeometrica;
using Rhino.Geometry;
using RenderingGeneric;

namespace MonolithCore
{
    public class NURBSCurveProxy : ICFileSerializable
    {
        /// <summary>
        /// Null until at least two control points exist; the members that read it check for null
        /// first.
        /// </summary>
        public NurbsCurve N;

        [CFileSerializableAttr]
        public CVector[] CP;
        [CFileSerializableAttr]
        public double[] W;
        /// <summary>
        /// Not serialized and true by default, so DeSerialize rebuilds a closed curve unless
        /// IsClosed has been set before then.
        /// </summary>
        protected bool isClosed = true;
        [CFileSerializableAttr]
        public double[] K;


        /// <summary>
        /// Samples of the curve at evenly spaced parameters, held in TCache, and the line segments
        /// joining consecutive samples; all are rebuilt by UpdateCurve.
        /// </summary>
        public CVector[] PCache;
        public double[] TCache;
        public CLine[] Segments;

        /// <summary>
        /// e1 is the distance at which the Newton search in ClosestPoint stops. e2 is the cosine
        /// between tangent and offset at or below which the offset counts as perpendicular.
        /// </summary>
        const double e1 = 0.0001;
        const double e2 = 0.01;

        /// <summary>
        /// Rebuilds set the domain to 0..1, so MinT and MaxT return 0 and 1 for any built curve.
        /// </summary>
        public double MinT
        {
            get
            {
                if (N == null)
                {
                    return 0.0;                  
                }

                return N.Domain.Min;

                 
            }
        }

        public double MaxT
        {
            get
            {
                if (N == null)
                {
                    return 1.0;                  
                }

                return N.Domain.Max;
               
            }
        }

        public double NormalizeT(double t)
        {
            if (N == null)
            {
                return t;                
            }

            return N.Domain.NormalizedParameterAt(t);
            
        }

        public CVector PointAt(double t)
        {
            if (N == null)
            {
                return CVector.Origin;
            }

            Point3d p = N.PointAt(t);
            return new CVector(p.X, p.Y, p.Z);
        }

        public NURBSCurveProxy()
        {
        }

        /// <summary>
        /// Out-of-range indices are ignored. The new point is copied into every control point of N
        /// that maps to it, wrapping with a modulo when N has more points than CP. Knots and degree
        /// stay as they are.
        /// </summary>
        public void SetPoint(int i, CVector p, double w)
        {
            if (i < 0 || i >= CP.Length)
            {
                return;
            }

            CP[i] = p;
            W[i] = w;

            if (N != null)
            {
                for (int z = 0; z < N.Points.Count; z++)
                {
                    int w0 = z % CP.Length;
                    N.Points.SetPoint(z, CP[w0].x, CP[w0].y, CP[w0].z, W[w0]);
                }
                UpdateCurve();
            }
        }

        void UpdateCurve()
        {
            if (N == null) return;

            // Takes three samples per control point at evenly spaced parameters from 0 to 1,
            // matching the domain set by RebuildCurve. For example, 4 control points give 12
            // samples at 0, 1/11, ..., 1 and 11 segments.
            int total_samples = N.Points.Count * 3;
            PCache = new CVector[total_samples];
            TCache = new double[total_samples];

            for (int a = 0; a < total_samples; a++)
            {
                TCache[a] = (double)a / (double)(total_samples - 1);
                Point3d sp = N.PointAt(TCache[a]);
                PCache[a] = new CVector(sp.X, sp.Y, sp.Z);
            }

            if (isClosed == true)
            {
                Segments = new CLine[total_samples - 1];
                for (int a = 0; a < total_samples - 1; a++)
                {
                    Segments[a] = new CLine(PCache[a], PCache[a + 1]);
                }
            }
            else
            {
                Segments = new CLine[total_samples - 1];
                for (int a = 0; a < total_samples - 1; a++)
                {
                    Segments[a] = new CLine(PCache[a], PCache[a + 1]);
                }
            }
        }

        /// <summary>
        /// Appends by copying into arrays one longer, which keeps CP and W the same length, then
        /// rebuilds.
        /// </summary>
        public void AddPoint(CVector p, double w)
        {
            if (CP == null)
            {
                CP = new CVector[] { p };
                W = new double[] { w };
            }
            else
            {
                CVector[] tmpcp = CP;
                double[] tmpw = W;
                CP = new CVector[tmpcp.Length + 1];
                W = new double[tmpcp.Length + 1];
                tmpcp.CopyTo(CP, 0);
                tmpw.CopyTo(W, 0);
                CP[CP.Length - 1] = p;
                W[CP.Length - 1] = w;
            }

            RebuildCurve();
        }

        public bool IsClosed
        {
            get
            {
                return isClosed;
            }

            set
            {
                isClosed = value;
                RebuildCurve();
            }
        }

        public void DeletePoint(int i)
        {
            if (CP == null) return;
            if (i < 0 || i >= CP.Length) return;

            CP = CP.RemoveAt(i);
            W = W.RemoveAt(i);

            RebuildCurve();
        }

        /// <summary>
        /// The degree is one less than the point count, capped at 3: two points give a line, three
        /// a quadratic, and four or more a cubic.
        /// </summary>
        public void RebuildCurve()
        {
            if (CP == null || CP.Length < 2)
            {
                N = null;
                return;
            }


            Point3d[] pp = new Point3d[CP.Length];

            for (int a = 0; a < CP.Length; a++)
            {
                pp[a] = new Point3d(CP[a].x, CP[a].y, CP[a].z);
            }
            N = NurbsCurve.Create(isClosed, Math.Min(CP.Length - 1, 3), pp);

            // A 0..1 domain lets cached parameters and render fractions be used directly as curve
            // parameters.
            N.Domain = new Interval(0, 1);
            K = N.Knots.ToArray();

            // Create takes no weights, so they are applied afterwards. A closed curve can have
            // more control points than CP, and the modulo wraps those extra indices back to the
            // start.
            for (int a = 0; a < N.Points.Count; a++)
            {
                int w = a % CP.Length;
                N.Points.SetPoint(a, CP[w].x, CP[w].y, CP[w].z, W[w]);
            }

            UpdateCurve();
        }

        /// <summary>
        /// Returns the distance from p to the curve and writes the closest point and its parameter.
        /// With no curve it returns 0, with cp = p and t = 0.
        /// </summary>
        public double ClosestPoint(CVector p, out CVector cp, out double t)
        {
            
            cp = p;
            t = 0.0;

            double d = 0;

            if (N == null) return d;


            double qd = double.MaxValue;
            double qt = 0;
            int qi = 0;

            CVector cp0 = new CVector();
            double qq, t0;

            // Coarse pass that finds the nearest cached segment, where qq is the fraction along
            // that segment and t0 is the distance.
            for (int a = 0; a < Segments.Length; a++)
            {
                qq = 0;
                t0 = Segments[a].ClosestPoint(p, ref cp0, ref qq);

                if (t0 < qd)
                {
                    qd = t0;
                    qt = qq;
                    qi = a;
                }
            }

            double l = 0;
            double r = 1;

            // Interpolates the parameter between the segment's end samples. For example, with 12
            // samples, segment 2 at qt = 0.5 gives t = 2.5/11, about 0.227.
            t = TCache[qi] * (1 - qt) + qt * TCache[qi+1];


            int count = 0;
            Point3d pt;
            Vector3d[] d1;
            double tt;

            Point3d qpt = new Point3d(p.x, p.y, p.z);

            Vector3d d1a=new Vector3d();
            Vector3d d1b=new Vector3d();

            // Newton iteration on f(t) = C'(t) . (C(t) - p), whose root is where the offset is
            // perpendicular to the tangent, with f'(t) = C''(t) . (C(t) - p) + |C'(t)|^2. It stops
            // after 16 evaluations, when the point is within e1, or when the cosine tt falls to
            // e2. A step that leaves 0..1 is clamped and ends the search.
            while (true)
            {
                d1 = N.DerivativeAt(t, 2);

                pt = (Point3d)d1[0];
                d1a = (d1[1]);

                d1b = pt - qpt;
                d =d1b.Length;

                double d2 = d1a.Length;


                tt = Math.Abs(d1a * d1b)/(d *d2);
                count++;

                if (count>15 || d <=e1 || tt <= e2  )
                {
                    break;
                }
                                
                
                t = t - (d1a * d1b) / (d1[2] * d1b + d2 * d2);

                if (t < l)
                {
                    t = l;
                    break;
                }

                if (t > r)
                {
                    t = r;
                    break;
                }

            }

            cp = new CVector(pt.X, pt.Y, pt.Z);
            return d;
        }

        /// <summary>
        /// Samples res points evenly over the 0..1 domain, evaluating N directly rather than using
        /// the cache.
        /// </summary>
        public void Render(RenderingContext rc, int res)
        {
            if (N == null)
            {
                return;
            }

            rc.Draw.BeginPolyline();
            for (int a = 0; a < res; a++)
            {
                rc.Draw.Vertex(PointAt((double)a / (double)(res - 1)));
            }
            rc.Draw.End();
        }

        /// <summary>
        /// Draws the cached samples, which match the current N because every path that changes N
        /// refreshes them.
        /// </summary>
        public void RenderCache(RenderingContext rc)
        {
            if (N == null)
            {
                return;
            }

            rc.Draw.BeginPolyline();

            for (int a = 0; a < PCache.Length; a++)
            {
                rc.Draw.Vertex(PCache[a]);
            }
            rc.Draw.End();
        }

        /// <summary>
        /// Draws N's control points in order, including any wrapped duplicates of a closed curve.
        /// </summary>
        public void RenderControlPolygon(RenderingContext rc)
        {
            if (N == null)
            {
                return;
            }

            rc.Draw.BeginPolyline();
            for (int a = 0; a < N.Points.Count; a++)
            {
                rc.Draw.Vertex(N.Points[a].Location.X, N.Points[a].Location.Y, N.Points[a].Location.Z);
            }
            rc.Draw.End();
        }

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        /// <summary>
        /// N and the caches are not marked serializable, so they are rebuilt from the restored CP
        /// and W. K is then overwritten with the rebuilt curve's knots.
        /// </summary>
        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            RebuildCurve();
        }
    }
}
