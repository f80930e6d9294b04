/*
 * A flat circle centred on the inherited plane origin P0, with its radius R as its only shape
 * parameter of its own. Dragging with the left button sets R to the distance from the centre to
 * where the mouse ray meets the plane. ClosestPoint, Distance and DistanceQuery project onto the
 * plane and then push the point out to the rim, and RenderCore draws the circle in the frame held
 * in matrix.
 */
using System;
using System.Linq;
using CGeometrica;
using CSerializer;
using RenderingGeneric;
using System.Windows;

namespace MonolithCore
{
	public class CGeometryObjectCircle : CGeometryObjectPlane
	{
		public override Guid GUID
		{
			get { return new Guid("{3823AB8B-4201-4F52-9E4A-3E347CFCCAE6}"); }
		}

		public override string TypeName
		{
			get
			{
				return "Circle";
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
				return false;
			}
		}

		/// <summary>
		/// Radius in plane units, read by every query and by rendering and changed through R.
		/// </summary>
		double r = 0.5;

		public CGeometryObjectCircle()
		{
		}

		/// <summary>
		/// A drag starts only when the object is dragable and the left button started it; the cast
		/// assumes the event is a viewport mouse event.
		/// </summary>
		public override bool StartDragging(SelectableMouse3dEvent e, CDragInfo drag)
		{
			if (IsDragable && ((ViewportMouseEventArgs)e).Button == ViewportMouseEventArgs.BUTTON.LEFT)
				return true;

			return false;
		}

		public override void Drag(SelectableMouse3dEvent e, CDragInfo drag)
		{
			CVector new_pos = new CVector();

			//マウスレイを、対象座標へ変換。
			CVector p0 = TCompleteMatrixInverse.TransformPoint(e.Camera.MouseRay.P0);
			CVector p1 = TCompleteMatrixInverse.TransformPoint(e.Camera.MouseRay.V1);
			CLine ml = new CLine(p0, p1);


			// If the ray misses the plane, for example when it runs parallel to it, R keeps its
			// old value. Example: centre at the origin and a hit at (0.3,0.4,0) make R 0.5.
			if (ml.Intersect(this.plane, ref new_pos))
			{
				this.R = new_pos.DistanceTo(P0);
			}
		}

		public override void EndDragging(SelectableMouse3dEvent e, CDragInfo drag)
		{
		}

		[CFileSerializableAttr()]
		public double R
		{
			get
			{
				return r;
			}
			set
			{
				r = value;
				NotifyPropertyChanged("R");
				ScheduleRedraw();
				NotifyPropertyChanged("GeometryChanged");
			}
		}

		public override CVector ClosestPoint(CVector p)
		{
			// The point is projected onto the plane and measured from the centre, and that offset
			// scaled to length r gives the nearest rim point. Example: centre at the origin, r
			// 0.5, plane z=0, p (3,4,7) projects to (3,4,0) of length 5, so the result is
			// (0.3,0.4,0).
			CVector cp = this.plane.ClosestPoint(p) - this.plane.Origin;
			double cp_lensqr = cp.LengthSquared;

			// Every rim point is equally close to a point right above the centre, so the rim point
			// on the local X axis is chosen.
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
			// No angle is computed here, so t is always 1.0.
			q.t = 1.0;
			q.d = q.cp.DistanceTo(q.p);
		}

		public override void RenderCore(RenderingContext rc)
		{
			rc.PushMultiplyModelMatrix(this.matrix);
			rc.Draw.Circle(r);
			rc.PopModelMatrix();
		}
	}
}
