/*
 * Models one straight piece of a curve as a tube around the line from V0 to V1, with the endpoints
 * ordered so that V0 has the lower z. The constructors cache the unit direction, the length and a
 * bounding box. The slicer then uses a segment in one of two ways. Hairline segments, where both T
 * are at most zero, are clipped to a z band with GetHairLineCut. Thick segments are cut by a line
 * parallel to x with IntersectXaxis, which returns the covered x span. IntersectXaxis and IsInside
 * take the radius from V0.T alone.
 */
using System;
using CGeometrica;
namespace MonolithCore
{
	public struct MLCurveSegment
	{
		public MLCurveVertex V0;                               // V0: z smaller
		public MLCurveVertex V1;                               // V1: z bigger
		public double        Length;                          // length of segment
		public CVector       DPN;                                // unit direction from V0 to V1
		public byte          Material;
		public CBBox         Bbox;                              // bounding box of segment
       
		public  MLCurveSegment(byte  material, MLCurveVertex v0, MLCurveVertex v1)
		{	
            // Ordering by z keeps DPN.z at zero or above, which GetHairLineCut relies on; on equal
            // z the arguments are swapped.
            if(v0.P.z < v1.P.z)
            {
			    V0           = v0;
			    V1           = v1;
            }
            else
            {
			    V0           = v1;
			    V1           = v0;
            }
			DPN          = V1.P - V0.P;
			// DPN ends as the unit direction and Length as the V0 to V1 distance; IsInside and
			// IntersectXaxis project onto this axis and compare against Length.
			Length        = DPN.Normalize();
			Material   = material;
			Bbox         = new CBBox();
			Bbox.Min     = V0.P;
			Bbox.Min.FindMin(V1.P);
			Bbox.Max     = V0.P;
			Bbox.Max.FindMax(V1.P);
			// The larger thickness is passed to Expand on all three axes so that the interval tree
			// key and the row range in SliceAt can cover the tube, not only its centre line.
			if(!IsHairLine)
			{
				double ta = Math.Max(V0.T , V1.T);
				Bbox.Expand(ta , ta , ta);
			}
		}
		
		/// <summary>
		/// Same steps as the byte constructor, but the material comes from the curve and is cast to
		/// byte.
		/// </summary>
		public  MLCurveSegment(  MLCurve c,  MLCurveVertex v0, MLCurveVertex v1)
		{	
            if(v0.P.z < v1.P.z)
            {
			    V0           = v0;
			    V1           = v1;
            }
            else
            {
			    V0           = v1;
			    V1           = v0;
            }
			DPN          = V1.P - V0.P;
			Length        = DPN.Normalize();
			Material   = (byte)c.Material;
			Bbox         = new CBBox();
			Bbox.Min     = V0.P;
			Bbox.Min.FindMin(V1.P);
			Bbox.Max     = V0.P;
			Bbox.Max.FindMax(V1.P);
			if(!IsHairLine)
			{
				double ta = Math.Max(V0.T , V1.T);
				Bbox.Expand(ta , ta , ta);
			}
		}

		/// <summary>
		/// Clips a hairline to the z band z0..z1 and returns false when they do not overlap.
		/// Otherwise s is a copy whose crossing endpoints are moved to V0 + w·DPN with w = (z −
		/// V0.z)/DPN.z. Example: V0.z=0, V1.z=10 and band 2..4 give endpoints at z 2 and 4. Length
		/// and Bbox in s keep their unclipped values.
		/// </summary>
		public bool GetHairLineCut(double z0 , double z1 , out MLCurveSegment s)
		{
            s = this;
            if(z1 <= V0.P.z || z0 >=  V1.P.z)
                return false;
            if( z0 <= V0.P.z  &&  z1 >= V1.P.z)
                return true;
            // Reaching here needs V0.z < z0 < V1.z, so DPN.z is above zero.
            if(z0 > V0.P.z)
            {
                double w = (z0 - V0.P.z)/DPN.z;
                s.V0.P = V0.P + w * DPN;
            }
            if(z1 < V1.P.z)
            {
                double w = (z1 - V0.P.z)/DPN.z;
                s.V1.P = V0.P + w * DPN;
            }
            return true;
            
        }
        /// <summary>
        /// Projects p onto the axis as t. Past Length the distance is measured from V1, and at or
        /// before zero from V0. In between, the axial part is removed to leave the perpendicular
        /// offset, which is compared with V0.T.
        /// </summary>
        public bool IsInside(CVector p)
        {
            if(!Bbox.Contains(p))
                return false;
            CVector v = p - V0.P;
            double t = v * DPN;
            if(t >= Length)
                v = p - V1.P;
            else if(t > 0.0)
                v.Add(DPN ,-t);
            return v * v <= V0.T * V0.T;

        }

        public bool IsHairLine { get { return V0.T <= 0 && V1.T <= 0; } }
        /// <summary>
        /// Threshold on b²+c²; below it the segment counts as running along x.
        /// </summary>
        const double TOL = 1.0e-12;
        /// <summary>
        /// Gives the x span, xx0 ≤ xx1 in world x, where the line y=sy, z=sz crosses the capsule of
        /// radius V0.T. It solves the infinite cylinder first. Then any crossing whose axial
        /// position lies before 0 or past Length is replaced by the crossing of that end's sphere.
        /// Example: segment (0,0,0)-(0,0,10), T=1, sy=0.5, sz=5 gives delta 0.75, roots ±0.866 and
        /// axial position 5, so the span is −0.866..0.866.
        /// </summary>
        public bool IntersectXaxis(double sy , double sz , ref double xx0 , ref double xx1)
        {
            
            // Coordinates are taken relative to V0 and shifted back at the end.
            sy = sy - V0.P.y;
            sz = sz - V0.P.z;
            
            double a   = DPN.x;
            double b   = DPN.y;
            double c   = DPN.z;
            double r   = V0.T * V0.T;
            
            double bb_cc = b*b + c*c;
            double p_sy_sz = sy*sy + sz*sz;
            // For a segment along x, the span is the segment's x range widened by the half-chord
            // sqrt(r − d²) at each end, or there is no hit when d² exceeds r.
            if(bb_cc <= TOL)
            {
                if(p_sy_sz <= r)
                {
                    p_sy_sz = Math.Sqrt(r - p_sy_sz);
                    if(V0.P.x < V1.P.x)
                    {
                        xx0 = V0.P.x - p_sy_sz;
                        xx1 = V1.P.x + p_sy_sz;
                    }
                    else
                    {
                        xx0 = V1.P.x - p_sy_sz;
                        xx1 = V0.P.x + p_sy_sz;
                    }
                    return true;
                }
                return false;
            }
                
            // Discriminant of the cylinder quadratic; a negative value means the line passes
            // farther than the radius from the axis.
            double delta = -(sz*b - sy*c) * (sz*b - sy*c) + r*bb_cc;
            if(delta < 0.0)
                return false;
                
            delta = Math.Sqrt(delta);
            double _x0 = (sy*a*b + sz*a*c + delta)/bb_cc;
            double _x1 = (sy*a*b + sz*a*c - delta)/bb_cc;
        
            if(_x0 < _x1)
            {
                xx0 = _x0;
                xx1 = _x1;
            }
            else
            {
                xx0 = _x1;
                xx1 = _x0;
            }
            // Axial position of each crossing along DPN; outside 0..Length the crossing lies
            // beyond an end, and the end sphere decides instead.
            double dx0 = xx0*a + sy*b + sz*c;
            double dx1 = xx1*a + sy*b + sz*c;
                
            // An entry before V0 comes from V0's sphere, and a line that misses that sphere misses
            // the capsule.
            if(dx0 < 0.0)
            {
                if(p_sy_sz >= r )
                    return false;
                xx0 = -Math.Sqrt(r - p_sy_sz);
            }
            if(dx1 < 0.0)
            {
                xx1 = Math.Sqrt(r - p_sy_sz);
            }

            // Squared yz distance from the line to V1, which sits at Length·DPN in the shifted
            // coordinates.
            p_sy_sz = (sy - b*Length)*(sy - b*Length) + (sz - c*Length)*(sz - c*Length);
            if(dx0 > Length)
            {
                if(p_sy_sz >= r )
                    return false;
                xx0 = a*Length - Math.Sqrt(r - p_sy_sz);
            } 
            if(dx1 > Length)
            {
                xx1 = a*Length + Math.Sqrt(r - p_sy_sz);
            }
            xx0 += V0.P.x;
            xx1 += V0.P.x;
            return true;
        }
	}
	
}
