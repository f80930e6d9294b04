using System;
using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// Symmetric 2×2 tensor (plane stress, moments, curvature) in the XY axes of some coordinate
    /// system; the 2D relative of TensorSym3D. Eigenvalue 0 is the larger one, eigenvector 0 goes
    /// with it.
    /// </summary>
    public class TensorSym
    {
        /// <summary>
        /// xy also stands for yx. Writing these fields directly leaves the cached discriminant as it
        /// was, so UpdateDiscriminant must follow; the properties and methods reset it themselves.
        /// </summary>
        public double xx, yy, xy;

        private double discriminant;
        private bool hasDiscriminant;

        public double XX { get { return xx; } set { xx = value; hasDiscriminant = false; } }
        public double YY { get { return yy; } set { yy = value; hasDiscriminant = false; } }
        public double XY { get { return xy; } set { xy = value; hasDiscriminant = false; } }

        public void Zero() { xx = yy = xy = 0; hasDiscriminant = false; }

        public void Add(TensorSym t) { xx += t.xx; yy += t.yy; xy += t.xy; hasDiscriminant = false; }
        public void Add(TensorSym t, double m) { xx += t.xx * m; yy += t.yy * m; xy += t.xy * m; hasDiscriminant = false; }

        public void Scale(double m) { xx *= m; yy *= m; xy *= m; hasDiscriminant = false; }

        /// <summary>
        /// sqrt((xx-yy)^2 + 4xy^2), the distance between the two eigenvalues.
        /// </summary>
        public void UpdateDiscriminant()
        {
            discriminant = Math.Sqrt((xx - yy) * (xx - yy) + 4.0 * xy * xy);
            hasDiscriminant = true;
        }

        /// <summary>
        /// i is 0 for the larger and 1 for the smaller eigenvalue. For xx=3, yy=1, xy=1 they are
        /// 2+√2 and 2-√2.
        /// </summary>
        public double EigenVal(int i)
        {
            if (!hasDiscriminant) UpdateDiscriminant();
            if (i == 0) return 0.5 * (xx + yy + discriminant);
            return 0.5 * (xx + yy - discriminant);
        }

        /// <summary>
        /// Unit eigenvector in the tensor's own axes; vector 1 is vector 0 turned by 90 degrees.
        /// </summary>
        public CVector2 EigenVec(int i)
        {
            double a = 0.5 * Math.Atan2(2.0 * xy, xx - yy);
            if (i == 0) return new CVector2(Math.Cos(a), Math.Sin(a));
            return new CVector2(-Math.Sin(a), Math.Cos(a));
        }

        /// <summary>
        /// Fills values and directions; the global directions lie in the XY plane of csys, whose
        /// axes the tensor is given in.
        /// </summary>
        public bool BuildEigenSystem(ref EigenSystem2D _esys, CCoordSystem csys)
        {
            for (int i = 0; i < 2; i++)
            {
                _esys.Values[i] = EigenVal(i);
                _esys.VectorLocal[i] = EigenVec(i);
                _esys.VectorGlobal[i] = csys.LocalToGlobalVector(new CVector(_esys.VectorLocal[i].x, _esys.VectorLocal[i].y, 0.0));
            }
            _esys.IsUndefined = false;
            return true;
        }

        /// <summary>
        /// Writes into _result this tensor, given in the XY axes of _from, as seen in the XY axes of
        /// _to: T'ab = Σ Tij (ei·e'a)(ej·e'b). When the planes differ, this projects onto _to's
        /// plane. _result may be this tensor.
        /// </summary>
        public void ChangeBasis(CCoordSystem _from, CCoordSystem _to, ref TensorSym _result)
        {
            double c00 = _from.Ex * _to.Ex, c01 = _from.Ex * _to.Ey;
            double c10 = _from.Ey * _to.Ex, c11 = _from.Ey * _to.Ey;

            double rxx = xx * c00 * c00 + 2.0 * xy * c00 * c10 + yy * c10 * c10;
            double ryy = xx * c01 * c01 + 2.0 * xy * c01 * c11 + yy * c11 * c11;
            double rxy = xx * c00 * c01 + xy * (c00 * c11 + c10 * c01) + yy * c10 * c11;

            _result.XX = rxx;
            _result.YY = ryy;
            _result.XY = rxy;
        }
    }
}
