/*
 * A circle through three grip points. UpdatePlane finds the circumscribed circle of the triangle
 * P0, P1, P2 and stores its centre and normal in plane, its radius in r and a local frame in
 * matrix. The three-point plane constructor already calls UpdatePlane, and that virtual call
 * reaches this override, so r starts as the circumradius of the default triangle rather than 0.5.
 * Closest-point queries snap to the rim, DistanceQuery also yields the rim parameter t, and
 * RenderCore draws the circle plus the triangle outline.
 */
using System;
using CSerializer;
using CGeometrica;
using RenderingGeneric;
using System.Windows;

namespace MonolithCore
{
	public class CGeometryObjectCircle3P : CGeometryObjectPlane3P
	{
		public override Guid GUID
		{
			get { return new Guid("{A6E087E0-5DFB-4AA7-894E-7D545C77F0CA}"); }
		}

		public override string TypeName
		{
			get
			{
				return "Circle3P";
			}
		}

		public override bool IsUIVisible
		{
			get
			{
				return true;
			}
		}

		public override bool HasCoordinates
		{
			get
			{
				return true;
			}
		}

		double r = 0.5;

		public CGeometryObjectCircle3P()
		{
		}

		/// <summary>
		/// vx, vy and vz are the edges P0→P1, P0→P2 and P1→P2; the circumcentre and radius come
		/// from their dot products and from |vx × vy|².
		/// </summary>
		protected override void UpdatePlane()
		{
			CVector vx = this.P1 - this.P0;
			CVector vy = this.P2 - this.P0;
			CVector vz = this.P2 - this.P1;

			CVector vec_cross_va_vb = CVector.CrossProduct(vx, vy);
			double vec_cross_va_vb_lensqr = vec_cross_va_vb.LengthSquared;

			// Nearly collinear points have no finite circumcircle, so r drops to 0 and plane and
			// matrix keep their previous values.
			if (vec_cross_va_vb_lensqr < 1.0E-13)
			{
				r = 0.0;
                return;
			}

			double denomi = 1.0 / (2.0 * vec_cross_va_vb_lensqr);
			double alensqr = vx * vx;
			double blensqr = vy * vy;

			// Worked example: P0 (0,0,0), P1 (2,0,0), P2 (0,2,0) give |vx×vy|² 16, denomi 1/32,
			// origin (1,1,0) and r √2. These are the midpoint and half the length of the
			// hypotenuse.
			plane.Origin = this.P0 + (vy * alensqr * (vy * vz) - vx * blensqr * (vx * vz)) * denomi;
			plane.Normal = vec_cross_va_vb;
			r = Math.Sqrt(alensqr * blensqr * (vz * vz) * denomi * 0.5);

			// Local X points from the centre to P1, so angle 0 in DistanceQuery lies at P1; local
			// Y is normal × X.
			CVector vx2 = this.P1 - plane.Origin;
			CVector vy2 = CVector.CrossProduct(plane.Normal, vx2);

			vx2.Normalize();
			vy2.Normalize();

			matrix.FromBaseVectors(vx2, vy2, plane.Normal, plane.Origin);
		}

		public override CVector ClosestPoint(CVector p)
		{
			CVector cp = this.plane.ClosestPoint(p) - this.plane.Origin;
			double cp_lensqr = cp.LengthSquared;

			if (cp_lensqr == 0)
			{
                return this.plane.Origin + matrix.VX * r;
			}

            return this.plane.Origin + cp * (r / Math.Sqrt(cp_lensqr));
		}

		public override double Distance(CVector p)
		{
			return ClosestPoint(p).DistanceTo(p);
		}

		public override double Distance(CVector p, ref CVector cp)
		{
			cp = ClosestPoint(p);
			return cp.DistanceTo(p);
		}

		public override bool IsInside(CVector p)
		{
			return (this.Distance(p) < 0);
		}

		public override void DistanceQuery(CGeometryDistanceQuery q)
		{
			CVector cp = this.plane.ClosestPoint(q.p) - this.plane.Origin;
			double cp_lensqr = cp.LengthSquared;

			if (cp_lensqr == 0)
			{
                q.cp = this.plane.Origin + matrix.VX * r;
			}
			else
			{
                q.cp = this.plane.Origin + cp * (r / Math.Sqrt(cp_lensqr));
			}
            CVector check_t = q.cp - this.plane.Origin;
            // The angle of the rim point is measured from local X toward local Y. It is shifted
            // into [0, 2π) and divided by 2π to give t in [0, 1); a rim point along local Y gives
            // t 0.25.
            q.t = Math.Atan2(check_t * matrix.VY, check_t * matrix.VX);

            if (q.t < 0)
				q.t += 2.0 * Math.PI;

			q.t /= (2.0 * Math.PI);
			q.d = q.cp.DistanceTo(q.p);
		}

		public override void RenderCore(RenderingContext rc)
		{
			rc.PushMultiplyModelMatrix(this.matrix);
			rc.Draw.Circle(r);
			rc.PopModelMatrix();

			// The triangle is drawn in world coordinates, after the model matrix has been popped.
			rc.Draw.BeginPolyline();
			rc.Draw.Vertex(this.P0);
			rc.Draw.Vertex(this.P1);
			rc.Draw.Vertex(this.P2);
			rc.Draw.Vertex(this.P0);
			rc.Draw.End();
		}
	}
}
