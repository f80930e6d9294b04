using System;
using System.Collections.Generic;
using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// Regular grid of scalar vertices in a box, and the isosurface where the values cross
    /// IsoValue. Vertex (i,j,k) is Vertices[k*NY*NX + j*NX + i], with NX, NY, NZ vertices per axis.
    /// </summary>
    public class CVoxelBox
    {
        public class Vertex
        {
            public CVector P;
            public double Value;
            /// <summary>
            /// Free for the owner, e.g. the key of the element this vertex samples.
            /// </summary>
            public object ExtraData;
        }

        public Vertex[] Vertices;
        public double IsoValue;
        public double MinValue;
        public double MaxValue;
        /// <summary>
        /// Isosurface triangles, three points each, rebuilt by MakeSurface.
        /// </summary>
        public List<CVector> Triangles = new List<CVector>();

        private int nx, ny, nz;

        public bool IsEmpty { get { return Vertices == null || Vertices.Length == 0; } }

        public void Clear()
        {
            Vertices = null;
            nx = ny = nz = 0;
            Triangles.Clear();
        }

        /// <summary>
        /// Divides the box _p0.._p1 into _cx by _cy by _cz cells, giving (_cx+1)(_cy+1)(_cz+1)
        /// vertices with zero values.
        /// </summary>
        public void Build(int _cx, int _cy, int _cz, CVector _p0, CVector _p1)
        {
            Clear();
            nx = _cx + 1; ny = _cy + 1; nz = _cz + 1;
            Vertices = new Vertex[nx * ny * nz];
            double dx = (_p1.x - _p0.x) / _cx, dy = (_p1.y - _p0.y) / _cy, dz = (_p1.z - _p0.z) / _cz;
            int c = 0;
            for (int k = 0; k < nz; k++)
                for (int j = 0; j < ny; j++)
                    for (int i = 0; i < nx; i++)
                    {
                        Vertices[c] = new Vertex();
                        Vertices[c].P = new CVector(_p0.x + i * dx, _p0.y + j * dy, _p0.z + k * dz);
                        c++;
                    }
        }

        public void UpdateMinMax()
        {
            if (IsEmpty) return;
            MinValue = double.MaxValue;
            MaxValue = double.MinValue;
            foreach (Vertex v in Vertices)
            {
                if (v.Value < MinValue) MinValue = v.Value;
                if (v.Value > MaxValue) MaxValue = v.Value;
            }
        }

        // The six tetrahedra of a cell around its 0-6 diagonal; corners 0..3 are the lower face
        // counter-clockwise from (0,0,0), 4..7 the upper face above them.
        private static int[,] s_tets = { { 0, 5, 1, 6 }, { 0, 1, 2, 6 }, { 0, 2, 3, 6 }, { 0, 3, 7, 6 }, { 0, 7, 4, 6 }, { 0, 4, 5, 6 } };

        /// <summary>
        /// Marching tetrahedra: each cell is split into six tetrahedra, and each tetrahedron whose
        /// corners lie on both sides of IsoValue adds one or two triangles, with points placed on
        /// its edges by linear interpolation.
        /// </summary>
        public void MakeSurface()
        {
            Triangles.Clear();
            if (IsEmpty) return;

            int[] c = new int[8];
            Vertex[] t = new Vertex[4];
            for (int k = 0; k < nz - 1; k++)
                for (int j = 0; j < ny - 1; j++)
                    for (int i = 0; i < nx - 1; i++)
                    {
                        c[0] = (k * ny + j) * nx + i;
                        c[1] = c[0] + 1;
                        c[2] = c[0] + nx + 1;
                        c[3] = c[0] + nx;
                        for (int q = 0; q < 4; q++) c[q + 4] = c[q] + nx * ny;

                        for (int m = 0; m < 6; m++)
                        {
                            for (int q = 0; q < 4; q++) t[q] = Vertices[c[s_tets[m, q]]];
                            PolygoniseTetrahedron(t);
                        }
                    }
        }

        private void PolygoniseTetrahedron(Vertex[] t)
        {
            // split the corners into those inside (value >= IsoValue) and outside
            Vertex[] inside = new Vertex[4], outside = new Vertex[4];
            int ni = 0, no = 0;
            for (int q = 0; q < 4; q++)
            {
                if (t[q].Value >= IsoValue) inside[ni++] = t[q];
                else outside[no++] = t[q];
            }

            if (ni == 1 || ni == 3)
            {
                // one corner cut off: a triangle on its three edges
                Vertex lone = ni == 1 ? inside[0] : outside[0];
                Vertex[] rest = ni == 1 ? outside : inside;
                Triangles.Add(EdgePoint(lone, rest[0]));
                Triangles.Add(EdgePoint(lone, rest[1]));
                Triangles.Add(EdgePoint(lone, rest[2]));
            }
            else if (ni == 2)
            {
                // two against two: a quad on the four crossing edges, as two triangles
                CVector p0 = EdgePoint(inside[0], outside[0]);
                CVector p1 = EdgePoint(inside[0], outside[1]);
                CVector p2 = EdgePoint(inside[1], outside[1]);
                CVector p3 = EdgePoint(inside[1], outside[0]);
                Triangles.Add(p0); Triangles.Add(p1); Triangles.Add(p2);
                Triangles.Add(p0); Triangles.Add(p2); Triangles.Add(p3);
            }
        }

        private CVector EdgePoint(Vertex a, Vertex b)
        {
            double d = b.Value - a.Value;
            double f = d == 0 ? 0.5 : (IsoValue - a.Value) / d;
            return new CVector(a.P.x + f * (b.P.x - a.P.x), a.P.y + f * (b.P.y - a.P.y), a.P.z + f * (b.P.z - a.P.z));
        }
    }
}
