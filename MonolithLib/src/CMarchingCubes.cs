using System;
using System.Collections.Generic;
using CGeometrica;

namespace MonolithLib
{
    /// <summary>
    /// Marching cubes over a scalar grid of rx × ry × rz values spanning P0 to P1 (x fastest, then
    /// y, then z, grid points on both bounds). A point is inside when its value is at least the iso
    /// value, or above it for the upper bound of a shell, whose solid ends at that value.
    /// Triangles face toward higher values. Vertex normals are left at zero: the callers compute
    /// them from the faces (CMesh.ComputeNormals). Every vertex carries the value of the gradient
    /// volume, when one is given, in its first texture coordinate (T(0).x), which
    /// CMesh.SplitAtContour cuts by.
    /// </summary>
    public class CMarchingCubes
    {
        #region tables
        // Corner n of a cell lies at (n & 1, (n >> 1) & 1, (n >> 2) & 1). Edge e joins corner
        // EdgeCorner0[e] to EdgeCorner1[e], which differ in the bit of axis EdgeAxis[e].
        static int[] EdgeCorner0 = new int[12];
        static int[] EdgeCorner1 = new int[12];
        static int[] EdgeAxis = new int[12];
        static int[,] EdgeOfCorners = new int[8, 8];
        // Triangles[c] lists the edges of the triangles for case c (bit n set when corner n is
        // inside), three edges per triangle.
        static int[][] Triangles = new int[256][];

        // The six cell faces, corners in cyclic order, with the outward normal of each.
        static int[][] FaceCorners = {
            new int[] { 0, 2, 6, 4 }, new int[] { 1, 3, 7, 5 },
            new int[] { 0, 1, 5, 4 }, new int[] { 2, 3, 7, 6 },
            new int[] { 0, 1, 3, 2 }, new int[] { 4, 5, 7, 6 } };
        static CVector[] FaceNormals = {
            new CVector(-1, 0, 0), new CVector(1, 0, 0),
            new CVector(0, -1, 0), new CVector(0, 1, 0),
            new CVector(0, 0, -1), new CVector(0, 0, 1) };

        static CMarchingCubes()
        {
            int e = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                for (int n = 0; n < 8; n++)
                {
                    if ((n & (1 << axis)) != 0) continue;
                    EdgeCorner0[e] = n;
                    EdgeCorner1[e] = n | (1 << axis);
                    EdgeAxis[e] = axis;
                    EdgeOfCorners[n, n | (1 << axis)] = e;
                    EdgeOfCorners[n | (1 << axis), n] = e;
                    e++;
                }
            }
            for (int c = 0; c < 256; c++)
                Triangles[c] = BuildCase(c);
        }

        static CVector CornerPos(int n)
        {
            return new CVector(n & 1, (n >> 1) & 1, (n >> 2) & 1);
        }

        static CVector EdgeMid(int e)
        {
            return (CornerPos(EdgeCorner0[e]) + CornerPos(EdgeCorner1[e])) * 0.5;
        }

        /// <summary>
        /// The case's surface is found from its trace on the cell faces. On each face the crossed
        /// edges are joined in pairs; on a face with four crossings each inside corner is cut off
        /// on its own, a rule that depends on the face alone, so neighbouring cells agree and the
        /// surface has no cracks. Each face segment is directed so that the inside corner lies on
        /// its left seen from outside the cell; the segments then chain into closed loops, and each
        /// loop is fanned into triangles.
        /// </summary>
        static int[] BuildCase(int c)
        {
            int[] next = new int[12];
            for (int e = 0; e < 12; e++) next[e] = -1;

            for (int f = 0; f < 6; f++)
            {
                int[] q = FaceCorners[f];
                bool[] ins = new bool[4];
                for (int m = 0; m < 4; m++) ins[m] = ((c >> q[m]) & 1) != 0;

                List<int> crossed = new List<int>();
                for (int m = 0; m < 4; m++)
                    if (ins[m] != ins[(m + 1) % 4]) crossed.Add(m);

                if (crossed.Count == 2)
                {
                    int inside = 0;
                    for (int m = 0; m < 4; m++) if (ins[m]) inside = q[m];
                    AddSegment(next,
                        EdgeOfCorners[q[crossed[0]], q[(crossed[0] + 1) % 4]],
                        EdgeOfCorners[q[crossed[1]], q[(crossed[1] + 1) % 4]],
                        inside, FaceNormals[f]);
                }
                else if (crossed.Count == 4)
                {
                    for (int m = 0; m < 4; m++)
                    {
                        if (!ins[m]) continue;
                        AddSegment(next,
                            EdgeOfCorners[q[(m + 3) % 4], q[m]],
                            EdgeOfCorners[q[m], q[(m + 1) % 4]],
                            q[m], FaceNormals[f]);
                    }
                }
            }

            List<int> tris = new List<int>();
            bool[] done = new bool[12];
            for (int e = 0; e < 12; e++)
            {
                if (next[e] < 0 || done[e]) continue;
                List<int> loop = new List<int>();
                int l = e;
                do
                {
                    loop.Add(l);
                    done[l] = true;
                    l = next[l];
                } while (l != e);
                for (int t = 1; t + 1 < loop.Count; t++)
                {
                    tris.Add(loop[0]);
                    tris.Add(loop[t]);
                    tris.Add(loop[t + 1]);
                }
            }
            return tris.ToArray();
        }

        static void AddSegment(int[] next, int e0, int e1, int insideCorner, CVector faceNormal)
        {
            CVector d = EdgeMid(e1) - EdgeMid(e0);
            CVector w = CornerPos(insideCorner) - EdgeMid(e0);
            if (CVector.CrossProduct(d, w) * faceNormal < 0)
            {
                int t = e0;
                e0 = e1;
                e1 = t;
            }
            next[e0] = e1;
        }
        #endregion

        protected int rx, ry, rz;
        protected CVector p0;
        protected CVector dp;

        public CMarchingCubes(int _rx, int _ry, int _rz, CVector _p0, CVector _p1)
        {
            rx = _rx;
            ry = _ry;
            rz = _rz;
            p0 = _p0;
            dp = new CVector((_p1.x - _p0.x) / (_rx - 1), (_p1.y - _p0.y) / (_ry - 1), (_p1.z - _p0.z) / (_rz - 1));
        }

        /// <summary>
        /// Adds the iso surface of _vol at _iso to _mesh and returns the marcher, which knows the
        /// grid for CreateCaps. With _shareVertices the cells that meet at a grid edge share its
        /// vertex, so a surface that stays inside the grid is closed; otherwise every triangle gets
        /// vertices of its own. _upperBound: the surface bounds a solid from above, values equal to
        /// _iso are solid.
        /// </summary>
        public static CMarchingCubes MakeContourSurface(int _rx, int _ry, int _rz, CVector _p0, CVector _p1,
            double _iso, bool _shareVertices, CMesh _mesh, double[] _vol, double[] _gradientvol, bool _upperBound = false)
        {
            CMarchingCubes mc = new CMarchingCubes(_rx, _ry, _rz, _p0, _p1);
            mc.Contour(_iso, _shareVertices, _mesh, _vol, _gradientvol, _upperBound);
            return mc;
        }

        protected int Index(int i, int j, int k)
        {
            return k * rx * ry + j * rx + i;
        }

        protected CVector PointAt(int i, int j, int k)
        {
            return new CVector(p0.x + i * dp.x, p0.y + j * dp.y, p0.z + k * dp.z);
        }

        /// <summary>
        /// The one rule of the surfaces and their caps: at least _iso is inside, or above it for
        /// an upper bound, whose solid keeps the values equal to _iso.
        /// </summary>
        static bool IsInside(double _v, double _iso, bool _upperBound)
        {
            return _upperBound ? _v > _iso : _v >= _iso;
        }

        protected void Contour(double _iso, bool _shareVertices, CMesh _mesh, double[] _vol, double[] _gradientvol, bool _upperBound)
        {
            Dictionary<long, CVertex> shared = new Dictionary<long, CVertex>();
            double[] v = new double[8];
            for (int k = 0; k < rz - 1; k++)
            {
                for (int j = 0; j < ry - 1; j++)
                {
                    for (int i = 0; i < rx - 1; i++)
                    {
                        int c = 0;
                        for (int n = 0; n < 8; n++)
                        {
                            v[n] = _vol[Index(i + (n & 1), j + ((n >> 1) & 1), k + ((n >> 2) & 1))];
                            if (IsInside(v[n], _iso, _upperBound)) c |= 1 << n;
                        }
                        int[] tris = Triangles[c];
                        for (int t = 0; t < tris.Length; t += 3)
                        {
                            CVertex a = EdgeVertex(i, j, k, tris[t], _iso, _shareVertices, shared, _mesh, _vol, _gradientvol);
                            CVertex b = EdgeVertex(i, j, k, tris[t + 1], _iso, _shareVertices, shared, _mesh, _vol, _gradientvol);
                            CVertex d = EdgeVertex(i, j, k, tris[t + 2], _iso, _shareVertices, shared, _mesh, _vol, _gradientvol);
                            _mesh.AddFace(a, b, d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The vertex where edge e of cell (i, j, k) crosses _iso, placed by linear interpolation
        /// from the edge's lower grid point, so both cells at an edge compute the same point.
        /// </summary>
        protected CVertex EdgeVertex(int i, int j, int k, int e, double _iso, bool _shareVertices,
            Dictionary<long, CVertex> _shared, CMesh _mesh, double[] _vol, double[] _gradientvol)
        {
            int c0 = EdgeCorner0[e];
            int i0 = i + (c0 & 1), j0 = j + ((c0 >> 1) & 1), k0 = k + ((c0 >> 2) & 1);
            long key = ((long)(k0 * ry + j0) * rx + i0) * 3 + EdgeAxis[e];
            CVertex vx;
            if (_shareVertices && _shared.TryGetValue(key, out vx)) return vx;

            int i1 = i0, j1 = j0, k1 = k0;
            if (EdgeAxis[e] == 0) i1++;
            else if (EdgeAxis[e] == 1) j1++;
            else k1++;

            int n0 = Index(i0, j0, k0), n1 = Index(i1, j1, k1);
            double t = (_iso - _vol[n0]) / (_vol[n1] - _vol[n0]);
            CVector p = PointAt(i0, j0, k0) * (1 - t) + PointAt(i1, j1, k1) * t;

            if (_gradientvol != null)
                vx = _mesh.AddVertex(p.x, p.y, p.z, 0, 0, 0, _gradientvol[n0] * (1 - t) + _gradientvol[n1] * t, 0, 0);
            else
                vx = _mesh.AddVertex(p.x, p.y, p.z, 0, 0, 0);
            if (_shareVertices) _shared[key] = vx;
            return vx;
        }

        #region caps
        /// <summary>
        /// A point of a cap polygon: its place (s, t) in the face cell, 0..1 on each side, and the
        /// gradient volume's value there.
        /// </summary>
        protected struct CapPoint
        {
            public double s, t, g;
            public CapPoint(double _s, double _t, double _g) { s = _s; t = _t; g = _g; }
        }

        /// <summary>
        /// A half plane of a face cell: the points on the left of the line from a to b, or on its
        /// right when side is -1.
        /// </summary>
        protected struct CapHalfPlane
        {
            public CapPoint a, b;
            public double side;
            public double Eval(CapPoint p) { return side * ((b.s - a.s) * (p.t - a.t) - (b.t - a.t) * (p.s - a.s)); }
        }

        /// <summary>
        /// Closes the shell between the iso surfaces at _iso1 and _iso2 where it meets the grid's
        /// border. On each border cell the part with values from _iso1 to _iso2 is filled, bounded
        /// by the same face segments the two surfaces end on. The caps face out of the grid.
        /// </summary>
        public void CreateCaps(double _iso1, double _iso2, CMesh _mesh, double[] _vol, double[] _gradientvol)
        {
            int[] res = { rx, ry, rz };
            // Per border face: the fixed axis, whether it is the upper side, and two in-plane axes
            // whose cross product is the outward normal, so cells listed counter-clockwise in them
            // face outward.
            int[,] faces = { { 0, 0, 2, 1 }, { 0, 1, 1, 2 }, { 1, 0, 0, 2 }, { 1, 1, 2, 0 }, { 2, 0, 1, 0 }, { 2, 1, 0, 1 } };
            int[] g = new int[3];
            double[] cv = new double[4];
            CapPoint[] sq = { new CapPoint(0, 0, 0), new CapPoint(1, 0, 0), new CapPoint(1, 1, 0), new CapPoint(0, 1, 0) };
            int[] du = { 0, 1, 1, 0 };
            int[] dw = { 0, 0, 1, 1 };

            for (int f = 0; f < 6; f++)
            {
                int fa = faces[f, 0], A = faces[f, 2], B = faces[f, 3];
                g[fa] = faces[f, 1] == 0 ? 0 : res[fa] - 1;

                for (int w = 0; w < res[B] - 1; w++)
                {
                    for (int u = 0; u < res[A] - 1; u++)
                    {
                        for (int m = 0; m < 4; m++)
                        {
                            g[A] = u + du[m];
                            g[B] = w + dw[m];
                            int idx = Index(g[0], g[1], g[2]);
                            cv[m] = _vol[idx];
                            sq[m].g = _gradientvol != null ? _gradientvol[idx] : 0;
                        }

                        List<List<CapHalfPlane>> region1 = CellRegion(_iso1, cv, sq);
                        if (region1.Count == 0) continue;
                        List<List<CapHalfPlane>> region2 = CellRegion(_iso2, cv, sq, true);
                        // Outside the region above _iso2 means outside each of its pieces.
                        List<CapHalfPlane> outside2 = new List<CapHalfPlane>();
                        bool full2 = false;
                        foreach (List<CapHalfPlane> piece in region2)
                        {
                            if (piece.Count == 0) full2 = true;
                            foreach (CapHalfPlane h in piece)
                            {
                                CapHalfPlane o = h;
                                o.side = -h.side;
                                outside2.Add(o);
                            }
                        }
                        if (full2) continue;

                        foreach (List<CapHalfPlane> piece in region1)
                        {
                            List<CapPoint> poly = new List<CapPoint>(sq);
                            foreach (CapHalfPlane h in piece) poly = Clip(poly, h);
                            foreach (CapHalfPlane h in outside2) poly = Clip(poly, h);
                            if (poly.Count < 3) continue;

                            g[A] = u;
                            g[B] = w;
                            CVector origin = PointAt(g[0], g[1], g[2]);
                            CVertex[] pv = new CVertex[poly.Count];
                            for (int n = 0; n < poly.Count; n++)
                            {
                                CVector p = origin;
                                p[A] += poly[n].s * dp[A];
                                p[B] += poly[n].t * dp[B];
                                if (_gradientvol != null)
                                    pv[n] = _mesh.AddVertex(p.x, p.y, p.z, 0, 0, 0, poly[n].g, 0, 0);
                                else
                                    pv[n] = _mesh.AddVertex(p.x, p.y, p.z, 0, 0, 0);
                            }
                            for (int n = 1; n + 1 < pv.Length; n++)
                                _mesh.AddFace(pv[0], pv[n], pv[n + 1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The part of a face cell at or above _iso (above it with _upperBound), as pieces each
        /// given by the half planes that cut it from the cell: an empty list when no corner is
        /// inside, one piece without half planes when all are. The corners are cut off and joined
        /// exactly as on the cell faces of the surface, so the caps meet the surface's border.
        /// </summary>
        protected List<List<CapHalfPlane>> CellRegion(double _iso, double[] _v, CapPoint[] _sq, bool _upperBound = false)
        {
            List<List<CapHalfPlane>> pieces = new List<List<CapHalfPlane>>();
            bool[] ins = new bool[4];
            int count = 0;
            for (int m = 0; m < 4; m++)
            {
                ins[m] = IsInside(_v[m], _iso, _upperBound);
                if (ins[m]) count++;
            }
            if (count == 0) return pieces;
            if (count == 4)
            {
                pieces.Add(new List<CapHalfPlane>());
                return pieces;
            }

            List<int> crossed = new List<int>();
            for (int m = 0; m < 4; m++)
                if (ins[m] != ins[(m + 1) % 4]) crossed.Add(m);

            if (crossed.Count == 2)
            {
                int inside = 0;
                for (int m = 0; m < 4; m++) if (ins[m]) inside = m;
                pieces.Add(new List<CapHalfPlane> { HalfPlane(Crossing(_iso, _v, _sq, crossed[0]), Crossing(_iso, _v, _sq, crossed[1]), _sq[inside]) });
            }
            else
            {
                for (int m = 0; m < 4; m++)
                {
                    if (!ins[m]) continue;
                    pieces.Add(new List<CapHalfPlane> { HalfPlane(Crossing(_iso, _v, _sq, (m + 3) % 4), Crossing(_iso, _v, _sq, m), _sq[m]) });
                }
            }
            return pieces;
        }

        /// <summary>
        /// Where the cell side from corner m to corner m + 1 crosses _iso.
        /// </summary>
        protected CapPoint Crossing(double _iso, double[] _v, CapPoint[] _sq, int m)
        {
            int m1 = (m + 1) % 4;
            double t = (_iso - _v[m]) / (_v[m1] - _v[m]);
            return new CapPoint(_sq[m].s + (_sq[m1].s - _sq[m].s) * t, _sq[m].t + (_sq[m1].t - _sq[m].t) * t, _sq[m].g + (_sq[m1].g - _sq[m].g) * t);
        }

        protected CapHalfPlane HalfPlane(CapPoint a, CapPoint b, CapPoint inside)
        {
            CapHalfPlane h = new CapHalfPlane();
            h.a = a;
            h.b = b;
            h.side = 1;
            if (h.Eval(inside) < 0) h.side = -1;
            return h;
        }

        /// <summary>
        /// Sutherland-Hodgman: the part of the polygon inside the half plane, in the same order.
        /// </summary>
        protected List<CapPoint> Clip(List<CapPoint> _poly, CapHalfPlane _h)
        {
            List<CapPoint> res = new List<CapPoint>();
            for (int n = 0; n < _poly.Count; n++)
            {
                CapPoint p = _poly[n];
                CapPoint q = _poly[(n + 1) % _poly.Count];
                double ep = _h.Eval(p);
                double eq = _h.Eval(q);
                if (ep >= 0) res.Add(p);
                if ((ep >= 0) != (eq >= 0))
                {
                    double t = ep / (ep - eq);
                    res.Add(new CapPoint(p.s + (q.s - p.s) * t, p.t + (q.t - p.t) * t, p.g + (q.g - p.g) * t));
                }
            }
            return res;
        }
        #endregion
    }
}
