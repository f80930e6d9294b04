/*
 * Rasterizes curves into an Rx by Ry byte grid over X0..X1 by Y0..Y1 for one thin z slab.
 * UpdateCurves breaks each curve into segments and stores them in an interval tree keyed by z
 * extent. SliceAt queries that tree for the slab. It draws hairline segments as Bresenham lines
 * and fills thick ones row by row from the IntersectXaxis span, writing each segment's material.
 * Cells that SliceAt leaves unpainted hold OutResult.
 */
using System;
using System.Collections.Generic;
using IntervalTree;
using CGeometrica;
using SyneRia;
namespace MonolithCore
{
	
    public class MLCurvesSlicing
	{
        /// <summary>
        /// Marks unpainted cells; GetPixel also returns it outside the grid and when there are no
        /// segments.
        /// </summary>
        public const byte OutResult = 255;

        public int                       SegmentCount  = 0;
        public double                    X0            = 0;
        public double                    X1            = 1;
        public double                    Y0            = 0;
        public double                    Y1            = 1;

        double                           DX;             //X1 - X0;
        double                           DY;             //Y1 - Y0;
        double                           DXI;            // 1/DX;
        double                           DYI;            //1/DY
        double                           XtoI;           // RX/DX;
        double                           YtoJ;           // RY/DY
        double                           ItoX;           // DX/RX = 1/XtoI;
        double                           JtoY;           // DY/RY == 1/YtoJ
		public int                       Rx;
		public int                       Ry;

	    public byte[]                    Data;
	    public IntervalTree<double , MLCurveSegment>  Segments = new IntervalTree<double , MLCurveSegment>();

        /// <summary>
        /// The copy gets its own Data but shares the Segments tree by reference, so UpdateCurves on
        /// either copy clears and refills the tree for both.
        /// </summary>
        public MLCurvesSlicing(MLCurvesSlicing other)
        {
            SetDimensions(other.X0 , other.Y0 , other.X1 , other.Y1 , other.Rx , other.Ry);
            Segments = other.Segments;
            SegmentCount = other.SegmentCount;
		}
		
		public MLCurvesSlicing Clone()
		{
			return new MLCurvesSlicing(this);
		}
		
		
		public MLCurvesSlicing(MLCurves c ,double x0, double y0, double x1, double y1, int rx , int ry)
		{
            SetDimensions(x0 , y0 , x1 , y1 , rx , ry);
            UpdateCurves(c);
		}
		/// <summary>
		/// A null argument keeps the current segments. A curve with n vertices adds n−1 segments.
		/// Keys are padded by 1e-6 so that a slab just touching a segment's end z still finds it.
		/// </summary>
		public void UpdateCurves(MLCurves c)
		{
            if(c == null)
                return;
            Segments.Clear();
			SegmentCount = 0;
			double s = 1.0e-6;
			foreach (MLCurve mc in c.Curves)
			{
				for(int i = 0 ; i < mc.V.Count - 1; i++)
				{
					MLCurveSegment g = new MLCurveSegment(mc , mc.V[i] , mc.V[i + 1]);
					Segments.Add(g.Bbox.Min.z - s, g.Bbox.Max.z + s, g);
					SegmentCount++;
				}
			}

		}
        
		/// <summary>
		/// XtoI and YtoJ are pixels per unit: X0=0, X1=10, Rx=100 give XtoI=10 and ItoX=0.1. Data
		/// is reallocated only when the cell count changes, so a same-size call keeps the old
		/// contents.
		/// </summary>
		public void SetDimensions(double x0, double y0, double x1, double y1, int rx , int  ry)
		{
			X0 = x0;
			Y0 = y0;
			X1 = x1;
			Y1 = y1;
			Rx = rx;
			Ry = ry;
			
			DX    = X1 - X0;
			DY    = Y1 - Y0;
			DXI   = 1.0/DX;
			DYI   = 1.0/DY;
			XtoI  = Rx/DX;
			YtoJ  = Ry/DY;
			ItoX  = 1.0/XtoI;
			JtoY  = 1.0/YtoJ;

			if (Data == null || Rx * Ry != Data.Length)
			{ 
				Data = new byte[Rx * Ry];
			}
		}
		
		public  byte GetPixel(int _i , int _j)
		{
			if(SegmentCount == 0 || _i < 0 || _i >= Rx || _j < 0 || _j >= Ry)
				return OutResult;
			// Row-major layout: row j starts at j·Rx.
			return Data[_j * Rx + _i];
		}
		
		/// <summary>
		/// Redraws the slab z ± dz/2 and returns how many segments the tree returned, including
		/// ones that end up not drawn. With no segments it returns 0 without touching Data.
		/// </summary>
		public int SliceAt(double z , double dz)
		{
			if(SegmentCount == 0)
				return 0;
			Fill(OutResult);

			double _dz = 0.5 * dz;
			double z0 = z - _dz;
			double z1 = z + _dz;
			IEnumerable< KeyValuePair<Interval<double>, MLCurveSegment> > the_curve_ordlst = Segments.GetIntervalsOverlappingWith(new Interval<double>(z0, z1));
			List<MLCurveSegment> lst = new List<MLCurveSegment>();
    		if(the_curve_ordlst == null)
    			return 0;
    		int nn = 0;


            // Hairlines are drawn as they are met, so the thick segments filled afterwards paint
            // over them.
            foreach (KeyValuePair<Interval<double>, MLCurveSegment> entry in the_curve_ordlst)
    		{
    			nn++;
    			MLCurveSegment curveSegment = entry.Value;
                if (!curveSegment.IsHairLine)
    				lst.Add(entry.Value);
    			else
    			{
                    MLCurveSegment _c = entry.Value;
                    MLCurveSegment c;
    				if(_c.GetHairLineCut(z0,z1 , out c))
                        DrawHairline(c);
    			}
            }
			
			if(lst.Count == 0)
				return nn;
			for(int i = 0 ; i < lst.Count ; i++)
			{
				double yy0 = lst[i].Bbox.Min.y;
				double yy1 = lst[i].Bbox.Max.y;

				// Rows come from the tube's bounding box in y, clamped to the grid; a box wholly
				// outside the grid is skipped.
				int jj0 = Y2J(yy0);
				if(jj0 < 0) 							
                    jj0 = 0;
				else if(jj0 >= Ry) 
                    continue;
				int jj1 = Y2J(yy1);
				if(jj1 < 0) 
                    continue;
				if(jj1 >= Ry) 
                    jj1 = Ry - 1;
				for(int j = jj0 ; j <= jj1; j++)
				{	
					double v0 = 0.0;
					double v1 = 0.0;
					// Each row is sampled at y = Y0 + j·JtoY and at the slab centre z only.
					if(lst[i].IntersectXaxis(Y0 + j * JtoY , z , ref v0 , ref v1))
					{
						// Span ends are rounded to columns and clamped; an empty span leaves ii0
						// above ii1 and draws nothing.
						int ii0 = Math.Max(X2I(v0) , 0);
						int ii1 = Math.Min(X2I(v1) , Rx - 1);
						for(int ii = ii1 ; ii >= ii0 ; ii--)
							SetPixel(ii , j ,lst[i].Material);
					}
				}
			}
			return nn;
		}
		
		public void DrawHairline(MLCurveSegment s)
		{
            DrawHairLine(s.V0.P.x , s.V0.P.y , s.V1.P.x , s.V1.P.y , s.Material);
        }
		public void DrawHairLine(double x0, double y0, double x1, double y1, byte m)
		{
			DrawHairLine(X2I(x0) , Y2J(y0) , X2I(x1) , Y2J(y1) , m);
		}
		public int X2I(double x)
		{
			// Rounds to the nearest column, and the int cast truncates toward zero, so −0.2 also
			// lands in column 0. Example: X0=0, XtoI=10, x=2.34 gives 23.9, which is column 23.
			return (int)((x - X0)*XtoI + 0.5);
		}
		public int Y2J(double y)
		{
			return (int)((y - Y0)*YtoJ + 0.5);
		}
		/// <summary>
		/// Bresenham line between cells in any direction, endpoints included. err tracks the
		/// deviation from the true line and decides whether each step moves in i, in j or in both.
		/// Example: (0,0) to (3,1) sets (0,0), (1,0), (2,1) and (3,1).
		/// </summary>
		public void DrawHairLine(int i0, int j0, int i1, int j1 , byte m)
        {
            int dx = Math.Abs(i1 - i0);
            int dy = Math.Abs(j1 - j0);
            int sx = i0 < i1 ? 1 : -1;
            int sy = j0 < j1 ? 1 : -1;
            int err = dx - dy;
            int e2 = 2*err;

            SetPixel(i0, j0 , m);

            while(i0 != i1 || j0 != j1)
            {
                e2 = 2*err;
                if(e2 > -dy)
                {
                    err -= dy;
                    i0  += sx;
                }
                if(e2 < dx)
                {
                    err += dx;
                    j0  += sy;
                }
				SetPixel(i0, j0 , m);
            }
        }
        public void SetPixel(int i, int j , byte m)
        {
            // Out-of-grid cells are ignored, so lines and spans may run off the grid.
            if(i < 0 || i >= Rx || j < 0 || j >= Ry)
                return;

            Data[j*Rx + i] = m;
        }
        public void Fill(byte  v)
        {
            if(Data == null)
                return;
            for(int i = 0 ; i < Data.Length ; i++)
                Data[i] = v;
        }

    }
	
}
