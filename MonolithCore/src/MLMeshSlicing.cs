/*
 * Slices a triangle mesh at a given height into a byte grid of Rx by Ry cells over X0..X1 and
 * Y0..Y1. UpdateMeshes indexes triangles by their z range in an interval tree. SliceAt fetches the
 * triangles near a height, cuts each grid row against them, and paints the spans between paired
 * crossings with InResult over an OutResult background. SetDimensions must run before slicing,
 * because it sizes Data and sets the coordinate-to-cell factors used by SliceAt, DrawXLine, X2I
 * and Y2J.
 */
using System;
using System.Collections.Generic;
using CGeometrica;
using IntervalTree;

	
namespace MonolithCore
{
    public class MLMeshSlicing
    {
        /// <summary>
        /// Cell values in Data. OutResult marks cells outside every span and InResult marks painted
        /// cells. InResult is also what GetPixel reports for cells it cannot answer.
        /// </summary>
        public const byte OutResult = 255;
        public const byte InResult = 1;

        public double X0 = 0, Y0 = 0, X1 = 1, Y1 = 1;
        double DX, DY;
        double DXI, DYI;
        /// <summary>
        /// Cells per world unit and their inverses. Example: X0 = 0, X1 = 10 and Rx = 100 give XtoI
        /// = 10 and ItoX = 0.1.
        /// </summary>
        double XtoI, YtoJ;
        double ItoX, JtoY;
        public int Rx, Ry;
        public byte[] Data = null;
        public int TriangleCount;

        public IntervalTree<double, MLTriangle> Triangles = new IntervalTree<double, MLTriangle>();

        /// <summary>
        /// Reuses other's triangle index instead of rebuilding it. Data starts null here, so
        /// SetDimensions gives the copy its own fresh raster, and slicing the copy leaves other's
        /// cells alone.
        /// </summary>
        public MLMeshSlicing(MLMeshSlicing other)
        {
            SetDimensions(other.X0, other.Y0, other.X1, other.Y1, other.Rx, other.Ry);
            Triangles = other.Triangles;
            TriangleCount = other.TriangleCount;
        }

        public MLMeshSlicing Clone()
        {
            return new MLMeshSlicing(this);
        }

        public MLMeshSlicing(CMesh m, double x0, double y0, double x1, double y1, int rx, int ry)
        {
            SetDimensions(x0, y0, x1, y1, rx, ry);
            UpdateMeshes(m);
        }

        public void UpdateMeshes(CMesh m)
        {
            Triangles.Clear();
            TriangleCount = 0;

            if (m == null) return;

            double epsilon = 0.000001;
            for (int i = 0; i < m.F.Count; i++)
            {
                MLTriangle t = new MLTriangle(m.F[i].P0, m.F[i].P1, m.F[i].P2);
                // Widening each interval by epsilon keeps triangles whose z extent only touches
                // the query slab, flat ones included.
                Triangles.Add(t.MinZ - epsilon, t.MaxZ + epsilon, t);
                TriangleCount++;
            }
        }

        public void SetDimensions(double x0, double y0, double x1, double y1, int rx, int ry)
        {
            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
            Rx = rx;
            Ry = ry;
            DX = X1 - X0;
            DY = Y1 - Y0;
            DXI = 1.0 / DX;
            DYI = 1.0 / DY;
            XtoI = Rx / DX;
            YtoJ = Ry / DY;
            ItoX = 1.0 / XtoI;
            JtoY = 1.0 / YtoJ;

            // The array is kept, uncleared, when the cell count is unchanged; any other count
            // allocates a new one.
            if (Data != null && ((Rx * Ry) == Data.Length)) return;
            Data = new byte[Rx * Ry];
        }

        public byte GetPixel(int _i, int _j)
        {
            // Both with no triangles and outside the grid the answer is InResult, so callers that
            // skip OutResult cells are not masked.
            if (TriangleCount == 0) return InResult;

            if ((_i < 0) || (_i >= Rx) || (_j < 0) || (_j >= Ry))
            {
                return InResult;
            }

            return Data[_j * Rx + _i];
        }

        /// <summary>
        /// Returns the number of spans painted. dz only sets the slab used to pick candidate
        /// triangles; each cut is taken at exactly z.
        /// </summary>
        public int SliceAt(double z, double dz)
        {
            if (TriangleCount == 0) return 0;

            Fill(OutResult);

            double hdz = 0.5 * dz;
            double z0 = z - hdz;
            double z1 = z + hdz;

            var intervals = Triangles.GetIntervalsOverlappingWith(new Interval<double>(z0, z1));

            if (intervals == null) return 0;

            int count = 0;

            List<MLTriangleXCut> ex = new List<MLTriangleXCut>(20);
            for (int j = 0; j < this.Ry; j++)
            {
                // Row j lies at Y0 + j * DY / Ry, so the last row is one step below Y1.
                double yj = Y0 + j * JtoY;

                ex.Clear();
                foreach (var t in intervals)
                {
                    if ((yj < t.Value.Bbox.Min.y) || (yj > t.Value.Bbox.Max.y))
                    {
                        // outside bbox, skip
                        continue;
                    }
                    t.Value.IntersectXaxis(yj, z, ex);
                }

                // A row with fewer than two crossings cannot form a span and stays OutResult.
                if (ex.Count <= 1) continue;

                ex.Sort(CompareTriangleCut);

                // A negative orientation opens a span and a positive one closes it, painting from
                // the opening X to the closing X. Cuts of the wrong sign for the current state,
                // orientation zero included, are skipped, so a second opener does not move the
                // span's start.
                bool open = false;
                MLTriangleXCut last = ex[0];
                for (int i = 0; i < ex.Count; i++)
                {
                    if (open)
                    {
                        if (ex[i].Orientation <= 0) continue;
                        // draw                        
                        DrawXLine(last.X, ex[i].X, j, InResult);
                        count++;
                        open = false;
                    }
                    else
                    {
                        if (ex[i].Orientation >= 0) continue;
                        last = ex[i];
                        open = true;
                    }


                }

            }

            return count;

        }

        /// <summary>
        /// At equal X, the negative (opening) cut sorts before the positive (closing) one.
        /// </summary>
        public static int CompareTriangleCut(MLTriangleXCut c0, MLTriangleXCut c1)
        {
            int x = c0.X.CompareTo(c1.X);
            if (x == 0)
            {
                return c0.Orientation.CompareTo(c1.Orientation);
            }
            return x;
        }

        public int X2I(double x)
        {
            // Rounds to the nearest cell. With X0 = 0 and XtoI = 10, x = 2.34 gives (int)23.9 =
            // 23.
            return (int)((x - X0) * XtoI + 0.5);
        }

        public int Y2J(double y)
        {
            return (int)((y - Y0) * YtoJ + 0.5);
        }

        /// <summary>
        /// Fills cells i0 through i1 inclusive, clipped to the grid; j must be a valid row.
        /// </summary>
        public void DrawXLine(double x0, double x1, int j, byte m)
        {
            int i0 = X2I(x0);
            int i1 = X2I(x1);

            if (i1 < 0 || i0 >= Rx) return;

            if (i0 < 0)
            {
                i0 = 0;
            }
            if (i1 >= Rx)
            {
                i1 = Rx - 1;
            }

            for (int i = i0; i <= i1; i++)
            {
                Data[j * Rx + i] = m;
            }

        }

        public void SetPixel(int i, int j, byte m)
        {

            if ((i < 0) || (i >= Rx) || (j < 0) || (j >= Ry))
            {
                return;
            }

            Data[j * Rx + i] = m;

        }

        public void Fill(byte v)
        {
            if (Data == null) return;

            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = v;
            }
        }


    }


}
