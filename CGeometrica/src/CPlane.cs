using System;

namespace CGeometrica
{
    /// <summary>
    /// Plano definido por un punto y su normal unitaria
    /// </summary>
    public class CPlane
    {
        private CVector mOrigin;
        private CVector mNormal = CVector.Zaxis;

        public CPlane(CVector _origin, CVector _normal)
        {
            Origin = _origin;
            Normal = _normal;
        }

        public CPlane(double _x, double _y, double _z, double _nx, double _ny, double _nz)
            : this(new CVector(_x, _y, _z), new CVector(_nx, _ny, _nz))
        {
        }

        /// <summary>
        /// punto del plano
        /// </summary>
        public CVector Origin
        {
            get
            {
                return mOrigin;
            }
            set
            {
                mOrigin = value;
            }
        }

        /// <summary>
        /// normal del plano; se guarda normalizada
        /// </summary>
        public CVector Normal
        {
            get
            {
                return mNormal;
            }
            set
            {
                mNormal = value;
                mNormal.Normalize();
            }
        }

        public void CloneTo(CPlane _p)
        {
            _p.mOrigin = mOrigin;
            _p.mNormal = mNormal;
        }

        /// <summary>
        /// distancia con signo: positiva en el lado al que apunta la normal
        /// </summary>
        public double DistanceSigned(CVector p)
        {
            return (p - mOrigin) * mNormal;
        }

        public double Distance(CVector p)
        {
            return Math.Abs(DistanceSigned(p));
        }

        /// <summary>
        /// proyección del punto sobre el plano
        /// </summary>
        public CVector ClosestPoint(CVector p)
        {
            return p - mNormal * DistanceSigned(p);
        }

        /// <summary>
        /// matriz del sistema local del plano: origen en Origin y eje Z en la normal
        /// </summary>
        public void GetMatrix(ref CMatrix _m)
        {
            // The X axis of the frame comes from the global X for planes facing mostly along Z,
            // and from the global Z otherwise, so the plane z = 0 keeps the global X and Y axes.
            CVector vy = new CVector();
            if (Math.Abs(mNormal.z) > 0.5)
                vy.Cross(mNormal, CVector.Xaxis);
            else
                vy.Cross(mNormal, CVector.Zaxis);
            vy.Normalize();
            CVector vx = CVector.CrossProduct(vy, mNormal);
            _m.FromBaseVectors(vx, vy, mNormal, mOrigin);
        }
    }
}
