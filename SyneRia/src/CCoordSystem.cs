using System;
using CGeometrica;

namespace SyneRia
{
	/// <summary>
	/// 3D counterpart of CCoordSystem2: an origin and three axes. The "Ortho" methods take the axes
	/// as unit length and perpendicular to each other.
	/// </summary>
	public class CCoordSystem
	{
		public CVector O; // Global Vector of the Origin of that coordinate system
		public CVector Ex; // X-axis vector of the coordinate system
		public CVector Ey; // Y-axis vector of the coordinate system
		public CVector Ez; // Z-axis vector of the coordinate system

		public CCoordSystem()
		{
			O = CVector.Origin;
			Ex = CVector.Xaxis;
			Ey = CVector.Yaxis;
			Ez = CVector.Zaxis;
		}

		public CCoordSystem(CVector _o, CVector _ex, CVector _ey, CVector _ez)
		{
			O = _o;
			Ex = _ex;
			Ey = _ey;
			Ez = _ez;
		}

		public void Orthonormal3P(CVector _p0, CVector _p1, CVector _p2)
		{
			// Given 3 points : the origin is the first point, the X-axis points to the second one
			// and the Z-axis is normal to the plane of the three points
			O = _p0;
			Ex = _p1 - _p0;
			Ex.Normalize();
			Ez.Cross(Ex, _p2 - _p0);
			Ez.Normalize();
			Ey.Cross(Ez, Ex);
		}

		public CVector Global2LocalPointOrtho(CVector p)
		{
			CVector v = p - O;
			return new CVector(v * Ex, v * Ey, v * Ez);
		}

		public CVector Global2LocalVectorOrtho(CVector dv)
		{
			return new CVector(dv * Ex, dv * Ey, dv * Ez);
		}

		/// <summary>
		/// Local x and y of the point projected onto the XY plane of the system.
		/// </summary>
		public CVector2 Global2LocalProjPointOrtho2D(CVector p)
		{
			CVector v = p - O;
			return new CVector2(v * Ex, v * Ey);
		}

		public CVector LocalToGlobalPoint(CVector p)
		{
			return new CVector(
				O.x + p.x * Ex.x + p.y * Ey.x + p.z * Ez.x,
				O.y + p.x * Ex.y + p.y * Ey.y + p.z * Ez.y,
				O.z + p.x * Ex.z + p.y * Ey.z + p.z * Ez.z);
		}

		public CVector LocalToGlobalVector(CVector v)
		{
			return new CVector(
				v.x * Ex.x + v.y * Ey.x + v.z * Ez.x,
				v.x * Ex.y + v.y * Ey.y + v.z * Ez.y,
				v.x * Ex.z + v.y * Ey.z + v.z * Ez.z);
		}
	}
}
