using System;

namespace CGeometrica
{
    /// <summary>
    /// Segmento de recta de P0 a V1; el parámetro t vale 0 en P0 y 1 en V1
    /// </summary>
    public class CLine
    {
        /// <summary>
        /// extremo inicial
        /// </summary>
        public CVector P0;
        /// <summary>
        /// extremo final
        /// </summary>
        public CVector V1;

        public CLine(CVector _p0, CVector _v1)
        {
            P0 = _p0;
            V1 = _v1;
        }

        public CLine(double _x0, double _y0, double _z0, double _x1, double _y1, double _z1)
        {
            P0 = new CVector(_x0, _y0, _z0);
            V1 = new CVector(_x1, _y1, _z1);
        }

        public double Length
        {
            get
            {
                return P0.DistanceTo(V1);
            }
        }

        /// <summary>
        /// dirección unitaria de P0 a V1
        /// </summary>
        public CVector TangentNorm
        {
            get
            {
                return (V1 - P0).Normalized;
            }
        }

        /// <summary>
        /// punto más cercano de la recta infinita; t no se limita a 0..1
        /// </summary>
        public void ClosestPointInfinite(CVector p, ref CVector cp, ref double t)
        {
            CVector d = V1 - P0;
            double l2 = d.LengthSquared;
            // A segment of zero length has no direction: its only point is P0.
            t = l2 == 0 ? 0 : ((p - P0) * d) / l2;
            cp = P0 + d * t;
        }

        /// <summary>
        /// punto más cercano del segmento (t limitado a 0..1); retorna la distancia a ese punto
        /// </summary>
        public double ClosestPoint(CVector p, ref CVector cp, ref double t)
        {
            ClosestPointInfinite(p, ref cp, ref t);
            if (t < 0) t = 0;
            else if (t > 1) t = 1;
            cp = P0 + (V1 - P0) * t;
            return cp.DistanceTo(p);
        }

        /// <summary>
        /// intersección de la recta infinita con el plano; falso si son paralelos
        /// </summary>
        public bool Intersect(CPlane _plane, ref CVector _p)
        {
            CVector d = V1 - P0;
            double dn = d * _plane.Normal;
            if (dn == 0) return false;
            double t = ((_plane.Origin - P0) * _plane.Normal) / dn;
            _p = P0 + d * t;
            return true;
        }
    }
}
