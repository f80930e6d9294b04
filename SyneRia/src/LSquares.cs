using System;

namespace SyneRia
{
    /// <summary>
    /// Linear least squares: finds x minimising |A x - b| by Householder QR.
    /// </summary>
    public class LSquares
    {
        private double[] a = new double[0];
        private double[] r = new double[0];

        /// <summary>
        /// _A is _m×_n stored column after column (entry (i,j) at j*_m+i), with _m &gt;= _n; _b has
        /// _m entries and _x receives _n. Neither _A nor _b is changed. Returns false when the
        /// columns are (nearly) dependent, leaving _x as it was.
        /// </summary>
        public bool Compute(double[] _A, int _m, int _n, double[] _x, double[] _b)
        {
            if (_m < _n) return false;
            if (a.Length < _m * _n) a = new double[_m * _n];
            if (r.Length < _m) r = new double[_m];
            Array.Copy(_A, a, _m * _n);
            Array.Copy(_b, r, _m);

            double scale = 0.0;
            for (int i = 0; i < _m * _n; i++) scale = Math.Max(scale, Math.Abs(a[i]));
            if (scale == 0.0) return false;

            int j, k, i2;
            for (k = 0; k < _n; k++)
            {
                // Householder reflection that zeroes column k below the diagonal.
                double norm = 0.0;
                for (i2 = k; i2 < _m; i2++) norm += a[k * _m + i2] * a[k * _m + i2];
                norm = Math.Sqrt(norm);
                if (norm <= 1e-12 * scale) return false;
                double alpha = a[k * _m + k] > 0 ? -norm : norm;
                a[k * _m + k] -= alpha;
                double vv = 0.0;
                for (i2 = k; i2 < _m; i2++) vv += a[k * _m + i2] * a[k * _m + i2];

                // apply to the remaining columns and to the right hand side
                for (j = k + 1; j < _n; j++)
                {
                    double s = 0.0;
                    for (i2 = k; i2 < _m; i2++) s += a[k * _m + i2] * a[j * _m + i2];
                    s = 2.0 * s / vv;
                    for (i2 = k; i2 < _m; i2++) a[j * _m + i2] -= s * a[k * _m + i2];
                }
                double sb = 0.0;
                for (i2 = k; i2 < _m; i2++) sb += a[k * _m + i2] * r[i2];
                sb = 2.0 * sb / vv;
                for (i2 = k; i2 < _m; i2++) r[i2] -= sb * a[k * _m + i2];

                // the diagonal of R
                a[k * _m + k] = alpha;
            }

            // back substitution R x = Q^T b
            for (k = _n - 1; k >= 0; k--)
            {
                double s = r[k];
                for (j = k + 1; j < _n; j++) s -= a[j * _m + k] * _x[j];
                _x[k] = s / a[k * _m + k];
            }
            return true;
        }
    }
}
