using System;
using CGeometrica;

namespace SyneRia
{
	public class CCoordSystem2
	{
		public CVector2 O; // Global Vector of the Origin of that coordinate system
		public CVector2 Ex; // X-axis vector of the coordinate system
		public CVector2 Ey; // Y-axis vector of the coordinate system

		public CCoordSystem2()
		{
			O = CVector2.Origin;
			Ex = CVector2.Xaxis;
			Ey = CVector2.Yaxis;
		}

		public CCoordSystem2(CCoordSystem2 cs)
		{
			O = cs.O;
			Ex = cs.Ex;
			Ey = cs.Ey;
		}

		public CCoordSystem2(CVector2 _o, CVector2 _ex, CVector2 _ey)
		{
			O = _o;
			Ex = _ex;
			Ey = _ey;
		}

		public void Set(CVector2 _o, CVector2 _ex, CVector2 _ey)
		{
			O = _o;
			Ex = _ex;
			Ey = _ey;
		}

		public void Orthonormal (CVector2 _o, CVector2 _ex) 
		{
			// Coordinate system with one vector parallel to the given vector and the axes are perpendicular to each other
			O = _o;
			Ex = _ex;
			Ex.Normalize ();
			// Ey is built from Ex, so it must come after the normalization.
			Ey.NormalTo (Ex);
		}

		public void Orthonormal2P(CVector2 _p0, CVector2 _p1)
		{
			// Given 2 points : the origin is the first point and the X-axis is the vector connecting the first and second points
			Orthonormal(_p0,_p1-_p0);
		}

		public static CCoordSystem2 NewOrthonormalSystem(CVector2 _o, CVector2 _ex)
		{
			CCoordSystem2 tmp = new CCoordSystem2();
			tmp.Orthonormal (_o, _ex);
			return tmp;
		}

		public static CCoordSystem2 NewOrthonormalSystem3P(CVector2 _p0, CVector2 _p1)
		{
			CCoordSystem2 tmp = new CCoordSystem2();
			tmp.Orthonormal2P(_p0,_p1);
			return tmp;
		}

		public CVector2 Global2LocalPoint(CVector2 p)
		{
			// Solves q = a*Ex + b*Ey for axes that need not be perpendicular or unit length; d is
			// the negated determinant of the [Ex Ey] matrix.
			double d = Ex.y * Ey.x - Ex.x * Ey.y;
			// Parallel or zero axes have no inverse, so the origin is returned, which looks the
			// same as a point that truly maps to (0,0).
			if (d == 0) { return CVector2.Origin; }
			d = 1.0 / d;

			CVector2 q;
			q = p - O;

			return new CVector2 (
				(Ey.x * q.y - Ey.y * q.x) * d, 
				(Ex.y * q.x - Ex.x * q.y) * d);
		}

		/// <summary>
		/// Dot products give the local coordinates only when Ex and Ey are unit length and
		/// perpendicular. For example, O=(1,2), Ex=(0,1), Ey=(-1,0), p=(1,3) gives (1,0).
		/// </summary>
		public CVector2 Global2LocalPointOrtho(CVector2 p)
		{
			CVector2 v = p-O;
			return new CVector2 (v*Ex,v*Ey);
		}

		public CVector2 Global2LocalVectorOrtho(CVector2 dv)
		{
			return new CVector2 (dv*Ex,dv*Ey);
		}

		/// <summary>
		/// This is O + x*Ex + y*Ey for any axes, the inverse of Global2LocalPoint.
		/// </summary>
		public CVector2 LocalToGlobalPoint(CVector2 p)
		{
			return new CVector2(
				O.x + p.x * Ex.x + p.y * Ey.x,
				O.y + p.x * Ex.y + p.y * Ey.y);
		}

		public CVector2 LocalToGlobalVector(CVector2 v)
		{
			return new CVector2(
				v.x * Ex.x + v.y * Ey.x,
				v.x * Ex.y + v.y * Ey.y);
		}
	}
}
