/*
 * A plane set by one grip point and a normal vector. The grip carries the origin: the P0, X0, Y0
 * and Z0 setters only move the grip, and the plane origin and matrix are updated when the grip's
 * OffsetLocal change arrives in OnManipulatorChanged. The normal is kept in its own field and
 * copied into plane by the Normal setter, and NX, NY and NZ each rebuild it through that setter.
 */
using System;
using CSerializer;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
	public class CGeometryObjectPlane : CGeometryObjectPlaneBase
	{
		CPointGrip grip0;

		public override Guid GUID
		{
			get { return new Guid("{75C1A856-57CD-413B-AD25-8645C193F242}"); }
		}

		public override string TypeName
		{
			get
			{
				return "Plane";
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
		/// Matches the plane's initial +Z normal; the Normal getter reads this field, not
		/// plane.Normal.
		/// </summary>
		CVector normal = new CVector(0.0, 0.0, 1.0);

		public CGeometryObjectPlane()
		{
			// The grip is created at the current plane origin, which is (0,0,0) at this point.
			grip0 = AddGrip(this.P0, "P0", SelectionPass - 1);
            
            IsDragable = true;
		}
		
		/// <summary>
		/// A gripに付属したパラメータに変化が生じたとき、この関数が呼ばれます。
		/// </summary>
		/// <param name="e">e.PropertyName = プロパティ文字列 </param>
		public override void OnManipulatorChanged(CManipulator grip, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (grip.Name == "P0")
			{
				// Other grip property changes are ignored; only a moved position updates the
				// origin.
				if (e.PropertyName != "OffsetLocal")
					return;

				this.plane.Origin = grip.OffsetLocal;

				NotifyPropertyChanged("P0");
				NotifyPropertyChanged("X0");
				NotifyPropertyChanged("Y0");
				NotifyPropertyChanged("Z0");
				NotifyPropertyChanged("GeometryChanged");

                // The matrix is rebuilt only after the change notifications have been raised.
                this.UpdatePlane();
            }
		}
		
		[CFileSerializableAttr()]
		public CVector P0
		{
			get
			{
				return plane.Origin;
			}
			set
			{
                this.grip0.OffsetLocal = value;
			}
		}

		[CFileSerializableAttr()]
		public CVector Normal
		{
			get
			{
				return normal;
			}
			set
			{
				normal = value;
                this.plane.Normal = this.normal;

				NotifyPropertyChanged("Normal");

                this.UpdatePlane();
                ScheduleRedraw();

				NotifyPropertyChanged("GeometryChanged");
			}
		}

		public double X0
		{
			get
			{
				return P0.x;
			}
			set
			{
                grip0.OffsetLocalX = value;
			}
		}
		public double Y0
		{
			get { return P0.y; }
			set
			{
                grip0.OffsetLocalY = value;
			}
		}
		public double Z0
		{
			get { return P0.z; }
			set
			{
                grip0.OffsetLocalZ = value;
			}
		}

		public double NX
		{
			get { return Normal.x; }
			set
			{
				// A whole new vector is built from the new X and the current Y and Z, so the
				// Normal setter raises its events before NX is raised.
				this.Normal = new CVector(value, NY, NZ);
				NotifyPropertyChanged("NX");
			}
		}
		public double NY
		{
			get { return Normal.y; }
			set
			{
				this.Normal = new CVector(NX, value, NZ);
				NotifyPropertyChanged("NY");
			}
		}
		public double NZ
		{
			get { return Normal.z; }
			set
			{
				this.Normal = new CVector(NX, NY, value);
				NotifyPropertyChanged("NZ");
			}
		}
	}
}
