/*
 * A plane given by two grip points: P0 is the origin, and the direction from P0 to P1 is the
 * normal. A moved grip raises its own name and GeometryChanged and then rebuilds plane and matrix
 * through UpdatePlane. RenderCore adds the P0–P1 segment to the base square.
 */
using System;
using CSerializer;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
	public class CGeometryObjectPlane2P : CGeometryObjectPlaneBase
	{
		CPointGrip grip0;
		CPointGrip grip1;

		public override Guid GUID
		{
			get { return new Guid("{743EFB00-7D5E-4BE4-988A-C7D46B3DC05C}"); }
		}

		public override string TypeName
		{
			get
			{
				return "Plane2P";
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

		public CGeometryObjectPlane2P()
		{
			grip0 = AddGrip(new CVector(0.0, 0.0, 0.0), "P0", SelectionPass - 1);
			// P1 starts 0.2 above P0 along Z, so the initial plane is z = 0 with a +Z normal.
			grip1 = AddGrip(new CVector(0.0, 0.0, 0.2), "P1", SelectionPass - 1);

			UpdatePlane();

			IsDragable = true;
		}

		public override void OnManipulatorChanged(CManipulator grip, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "OffsetLocal")
			{
				// Grip names equal the property names P0 and P1, so the grip name serves as the
				// property change name.
				NotifyPropertyChanged(grip.Name);
				NotifyPropertyChanged("GeometryChanged");

				this.UpdatePlane();
			}
		}

		protected override void UpdatePlane()
		{
			plane.Origin = this.P0;
			// When P1 coincides with P0, this normal is the zero vector.
			plane.Normal = this.P1 - this.P0;

			plane.GetMatrix(ref matrix);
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

		public override void RenderCore(RenderingContext rc)
		{
			base.RenderCore(rc);
			
			rc.Draw.BeginLines();
			rc.Draw.Vertex(this.P0);
			rc.Draw.Vertex(this.P1);
			rc.Draw.End();
		}
	}
}
