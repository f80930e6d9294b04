using System;

namespace Daltevo
{
    /// <summary>
    /// Eigensystem of a real symmetric 3x3 matrix by Jacobi rotations. After a successful
    /// CalculateEigenSystem the eigenvalues stand from the largest to the smallest in EigenValues,
    /// and EigenVectors holds the matching unit vectors three components each: vector i at
    /// [3i], [3i+1], [3i+2].
    /// </summary>
    public class C_eigensystemRSym3x3D
    {
        public double[] EigenValues = new double[3];
        public double[] EigenVectors = new double[9];

        private double[,] a = new double[3, 3];
        private double[,] v = new double[3, 3];

        /// <summary>
        /// Takes the diagonal, then xy, yz and zx. Returns false, leaving the results as they were,
        /// when an entry is not a finite number or the rotations do not converge.
        /// </summary>
        public bool CalculateEigenSystem(double xx, double yy, double zz, double xy, double yz, double zx)
        {
            if (!IsFinite(xx) || !IsFinite(yy) || !IsFinite(zz) || !IsFinite(xy) || !IsFinite(yz) || !IsFinite(zx))
                return false;

            a[0, 0] = xx; a[1, 1] = yy; a[2, 2] = zz;
            a[0, 1] = a[1, 0] = xy;
            a[1, 2] = a[2, 1] = yz;
            a[2, 0] = a[0, 2] = zx;
            int i, j, k;
            for (i = 0; i < 3; i++)
                for (j = 0; j < 3; j++)
                    v[i, j] = (i == j) ? 1.0 : 0.0;

            bool converged = false;
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = a[0, 1] * a[0, 1] + a[1, 2] * a[1, 2] + a[0, 2] * a[0, 2];
                double diag = a[0, 0] * a[0, 0] + a[1, 1] * a[1, 1] + a[2, 2] * a[2, 2];
                if (off == 0.0 || off <= 1e-32 * diag)
                {
                    converged = true;
                    break;
                }
                for (i = 0; i < 2; i++)
                    for (j = i + 1; j < 3; j++)
                    {
                        double apq = a[i, j];
                        if (apq == 0.0)
                            continue;
                        // rotation in the (i, j) plane that zeroes a[i, j]
                        double theta = (a[j, j] - a[i, i]) / (2.0 * apq);
                        double t = (theta >= 0 ? 1.0 : -1.0) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                        double c = 1.0 / Math.Sqrt(t * t + 1.0), s = t * c;
                        for (k = 0; k < 3; k++)
                        {
                            double aki = a[k, i], akj = a[k, j];
                            a[k, i] = c * aki - s * akj;
                            a[k, j] = s * aki + c * akj;
                        }
                        for (k = 0; k < 3; k++)
                        {
                            double aik = a[i, k], ajk = a[j, k];
                            a[i, k] = c * aik - s * ajk;
                            a[j, k] = s * aik + c * ajk;
                        }
                        for (k = 0; k < 3; k++)
                        {
                            double vki = v[k, i], vkj = v[k, j];
                            v[k, i] = c * vki - s * vkj;
                            v[k, j] = s * vki + c * vkj;
                        }
                    }
            }
            if (!converged)
                return false;

            // order from the largest eigenvalue to the smallest
            int[] o = { 0, 1, 2 };
            for (i = 0; i < 2; i++)
                for (j = i + 1; j < 3; j++)
                    if (a[o[j], o[j]] > a[o[i], o[i]]) { k = o[i]; o[i] = o[j]; o[j] = k; }

            for (i = 0; i < 3; i++)
            {
                EigenValues[i] = a[o[i], o[i]];
                for (k = 0; k < 3; k++)
                    EigenVectors[i * 3 + k] = v[k, o[i]];
            }
            return true;
        }

        private static bool IsFinite(double d)
        {
            return !double.IsNaN(d) && !double.IsInfinity(d);
        }
    }
}
