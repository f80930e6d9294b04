/*
 * Shared base for plane-like objects. It holds the plane and the local frame matrix that
 * subclasses fill in UpdatePlane, and it answers closest-point, distance, inside and
 * distance-query calls from the plane. isHalfSpaceSolid chooses between unsigned and signed
 * distance to the plane, so in that mode the solid side is where the signed distance is negative.
 * RenderCore draws a square with a normal stub in the local frame.
 */
using System;
using CSerializer;
using CGeometrica;
using System.Windows;
using RenderingGeneric;

namespace MonolithCore
{
	public class CGeometryObjectPlaneBase : CGeometryObject
	{
		/// <summary>
		/// Serialized as a field; set it through IsHalfSpaceSolid so that the change events are
		/// raised.
		/// </summary>
		[CFileSerializableAttr()]
		protected bool isHalfSpaceSolid = false;
	
		public override Guid GUID
		{
			get { return new Guid("{B033F6D9-DB13-46DE-B568-34114AD9DE7B}"); }
		}

		public override string TypeName
		{
			get
			{
				return "Plane Base";
			}
		}

		public override bool IsUIVisible
		{
			get
			{
				return false;
			}
		}

		public override bool HasCoordinates
		{
			get
			{
				return false;
			}
		}

		protected CMatrix matrix = new CMatrix();
        /// <summary>
        /// Starts at the origin with a +Z normal; subclasses replace its origin and normal.
        /// </summary>
        protected CPlane plane = new CPlane(0, 0, 0, 0, 0, 1);

		public CGeometryObjectPlaneBase()
		{
			IsDragable = true;
		}

		public bool IsHalfSpaceSolid
		{
			get
			{
				return this.isHalfSpaceSolid;
			}
			set
			{
				this.isHalfSpaceSolid = value;

				NotifyPropertyChanged("GeometryChanged");
				NotifyPropertyChanged("IsHalfSpaceSolid");
			}
		}

		virtual protected void UpdatePlane()
		{
			// The default frame comes straight from the plane; subclasses that need axes tied to
			// their points override this.
			plane.GetMatrix(ref matrix);
		}

		public CPlane Plane
		{
			get
			{
				return plane;
			}
		}

        public override CVector ClosestPoint(CVector p)
		{
			return plane.ClosestPoint(p);
		}

		public override double Distance(CVector p)
		{
			if (isHalfSpaceSolid)
				return plane.DistanceSigned(p);
			else
				return plane.Distance(p);
		}

        public override double Distance(CVector p, ref CVector cp)
		{
			// The closest point is copied into the caller's vector through Set instead of
			// replacing the reference, unlike the circle overrides.
			cp.Set(this.ClosestPoint(p));

			if (isHalfSpaceSolid)
				return plane.DistanceSigned(p);
			else
				return plane.Distance(p);
		}

        public override bool IsInside(CVector p)
		{
			// This relies on Distance going below zero, which can come from the signed distance in
			// half-space mode.
			return (this.Distance(p) < 0);
		}

		public override void DistanceQuery(CGeometryDistanceQuery q)
		{
            q.cp = plane.ClosestPoint(q.p);
            // t carries no parameter for a plane and is fixed at 1.0.
            q.t = 1.0;

            if (isHalfSpaceSolid)
                q.d = plane.DistanceSigned(q.p);
            else
                q.d = plane.Distance(q.p);
		}

        public override void RenderCore(RenderingContext rc)
        {
            // Half the side of the drawn square, which is 1.0 wide and centred on the local
            // origin; the normal stub has the same 0.5 length.
            double size = 0.5;

            rc.PushMultiplyModelMatrix(matrix);
            
            rc.Draw.BeginPolyline();
            rc.Draw.Vertex(-size, -size, 0);
            rc.Draw.Vertex(+size, -size, 0);
            rc.Draw.Vertex(+size, +size, 0);
            rc.Draw.Vertex(-size, +size, 0);
            rc.Draw.Vertex(-size, -size, 0);
            rc.Draw.End();

            rc.Draw.Line(CVector.Origin, CVector.Zaxis * size);

            rc.PopModelMatrix();
        }
	}
}
