using System;

namespace SyneRia
{
    /// <summary>
    /// Eigenvalues and eigenvectors of a dense real symmetric matrix (such as the global stiffness
    /// matrix), by cyclic Jacobi rotations. After Build, Values holds the requested number of
    /// smallest eigenvalues in ascending order and Vectors[i] the unit eigenvector of Values[i].
    /// </summary>
    public class BigEigenSystem
    {
        public double[] Values;
        public double[][] Vectors;

        public BigEigenSystem() { }

        /// <summary>
        /// _mtx is _n×_n with column j at _mtx[j*_n .. j*_n+_n-1]; its lower triangle (row &gt;=
        /// column) is read and taken as symmetric. _number is limited to 0.._n.
        /// </summary>
        public void Build(double[] _mtx, int _n, int _number)
        {
            int i, j, k, sweep;
            double[,] a = new double[_n, _n];
            double[,] v = new double[_n, _n];
            for (j = 0; j < _n; j++)
            {
                v[j, j] = 1.0;
                for (i = j; i < _n; i++)
                    a[i, j] = a[j, i] = _mtx[j * _n + i];
            }

            for (sweep = 0; sweep < 100; sweep++)
            {
                double off = 0.0, diag = 0.0;
                for (i = 0; i < _n; i++)
                {
                    diag += a[i, i] * a[i, i];
                    for (j = i + 1; j < _n; j++) off += a[i, j] * a[i, j];
                }
                if (off <= 1e-30 * diag || off == 0.0) break;

                for (i = 0; i < _n - 1; i++)
                    for (j = i + 1; j < _n; j++)
                    {
                        double apq = a[i, j];
                        if (apq == 0.0) continue;
                        // rotation angle that zeroes a[i,j]
                        double theta = (a[j, j] - a[i, i]) / (2.0 * apq);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                        if (theta == 0.0) t = 1.0;
                        double c = 1.0 / Math.Sqrt(t * t + 1.0), s = t * c;

                        for (k = 0; k < _n; k++)
                        {
                            double aki = a[k, i], akj = a[k, j];
                            a[k, i] = c * aki - s * akj;
                            a[k, j] = s * aki + c * akj;
                        }
                        for (k = 0; k < _n; k++)
                        {
                            double aik = a[i, k], ajk = a[j, k];
                            a[i, k] = c * aik - s * ajk;
                            a[j, k] = s * aik + c * ajk;
                        }
                        for (k = 0; k < _n; k++)
                        {
                            double vki = v[k, i], vkj = v[k, j];
                            v[k, i] = c * vki - s * vkj;
                            v[k, j] = s * vki + c * vkj;
                        }
                    }
            }

            // sort ascending and keep the first _number pairs
            int[] order = new int[_n];
            double[] d = new double[_n];
            for (i = 0; i < _n; i++) { order[i] = i; d[i] = a[i, i]; }
            Array.Sort((double[])d.Clone(), order);

            int count = Math.Max(0, Math.Min(_number, _n));
            Values = new double[count];
            Vectors = new double[count][];
            for (i = 0; i < count; i++)
            {
                Values[i] = d[order[i]];
                Vectors[i] = new double[_n];
                for (k = 0; k < _n; k++) Vectors[i][k] = v[k, order[i]];
            }
        }
    }
}
