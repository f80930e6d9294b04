/*
 * A plane through three grip points, with its origin at their centroid and its normal along the
 * cross product of the edges P0→P1 and P0→P2. Every OffsetLocal change of a grip raises the grip
 * name and GeometryChanged and then calls UpdatePlane, which the circle subclass overrides.
 * RenderCore draws the base square and then the closed triangle.
 */
using System;
using CSerializer;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
	public class CGeometryObjectPlane3P : CGeometryObjectPlaneBase
	{
		CPointGrip grip0;
		CPointGrip grip1;
		CPointGrip grip2;

		public override Guid GUID
		{
			get { return new Guid("{90A1452A-A633-4CC7-AC40-A482F9E74E02}"); }
		}

		public override string TypeName
		{
			get
			{
				return "Plane3P";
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

		public CGeometryObjectPlane3P()
		{
			// The default triangle runs counterclockwise in the XY plane: (0.4,0,0) × (0.2,0.4,0)
			// = (0,0,0.16), so the normal is +Z.
			grip0 = AddGrip(new CVector(-0.2, -0.2, 0.0), "P0", SelectionPass - 1);
			grip1 = AddGrip(new CVector(+0.2, -0.2, 0.0), "P1", SelectionPass - 1);
			grip2 = AddGrip(new CVector(+0.0, +0.2, 0.0), "P2", SelectionPass - 1);

			UpdatePlane();

			IsDragable = true;
		}

		public override void OnManipulatorChanged(CManipulator grip, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "OffsetLocal")
			{
				NotifyPropertyChanged(grip.Name);
				NotifyPropertyChanged("GeometryChanged");

				this.UpdatePlane();
			}
		}

		protected override void UpdatePlane()
		{
			CVector vx = this.P1 - this.P0;
			CVector vy = this.P2 - this.P0;
			CVector vz = CVector.CrossProduct(this.P1 - this.P0, this.P2 - this.P0);

			plane.Origin = CVector.Centroid(this.P0, this.P1, this.P2);
			plane.Normal = vz;

			// vy is replaced by vz × vx so that the three axes are mutually perpendicular even
			// when the two edges are not, and local X follows P0→P1.
			vy = CVector.CrossProduct(vz, vx);

			vx.Normalize();
			vy.Normalize();
			vz.Normalize();

			// The axes are normalized before the frame is built, while plane.Normal keeps the
			// unnormalized cross product.
			matrix.FromBaseVectors(vx, vy, vz, plane.Origin);
		}

		[CFileSerializableAttr()]
		public CVector P0
		{
			get
			{
				return grip0.OffsetLocal;
			}
			set
			{
				this.grip0.OffsetLocal = value;
			}
		}

		[CFileSerializableAttr()]
		public CVector P1
		{
			get
			{
				return grip1.OffsetLocal;
			}
			set
			{
                this.grip1.OffsetLocal = value;
			}
		}

		[CFileSerializableAttr()]
		public CVector P2
		{
			get
			{
                return grip2.OffsetLocal;
			}
			set
			{
                this.grip2.OffsetLocal = value;
			}
		}

		public override void RenderCore(RenderingContext rc)
		{
			base.RenderCore(rc);

			rc.Draw.BeginPolyline();
			rc.Draw.Vertex(this.P0);
			rc.Draw.Vertex(this.P1);
			rc.Draw.Vertex(this.P2);
			rc.Draw.Vertex(this.P0);
			rc.Draw.End();
		}
	}
}
