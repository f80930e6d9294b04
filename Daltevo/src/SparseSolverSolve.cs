using System;
using System.Collections.Generic;
using System.Diagnostics;
using CSparse;
using CSparse.Double.Factorization;

namespace Daltevo
{
    public unsafe partial class SparseSolver
    {
        #region Destructor
        // release the native matrix if Dispose was never called
        ~SparseSolver()
        {
            this.Dispose(false);
        }
        #endregion // destructor

        #region data access
        // solution vector
        public double[] X { get { return Solution; } }
        // right hand side
        public double[] B { get { return RightHandSide; } }
        #endregion // data access

        #region operations
        // clear matrix, vectors and messages; Initialize has to be called before the next assembly
        public void Clear()
        {
            if (m_spmatrix != null)
                native.tb(m_spmatrix, 0);
            NumberOfXs = 0;
            Solution = null;
            RightHandSide = null;
            if (Messages != null)
                Messages.Clear();
        }

        // _y = A * _x for the whole symmetric matrix
        public void MultiplyVector(double[] _x, double[] _y)
        {
            C_sparse_matrixsym* m = m_spmatrix;
            uint n = (m == null) ? 0 : m->n;
            uint k, e, i;
            double v;
            for (k = 0; k < n; k++)
                _y[k] = 0.0;
            for (k = 0; k < n; k++)
            {
                S_column* c = &m->columns[k];
                for (e = 0; e < c->count; e++)
                {
                    i = c->entries[e].index;
                    v = c->entries[e].value;
                    _y[k] += v * _x[i];
                    // the upper triangle stands for both halves
                    if (i != k)
                        _y[i] += v * _x[k];
                }
            }
        }

        // direct solve of the matrix built by BuildSparseMatrix (sparse Cholesky)
        // returns 0 on success, -1 if no matrix was built, -4 if the matrix is not positive definite
        // the factor is always held in memory, _outOfCore changes nothing in the result
        public int CallPardisoSolver(bool _outOfCore)
        {
            Stopwatch watch = Stopwatch.StartNew();
            C_sparse_matrixsym* m = m_spmatrix;
            if (m == null || m->colptr == null || Solution == null || m->n != (uint)NumberOfXs)
            {
                Messages.Add("Sparse solver: matrix not built.");
                return -1;
            }

            int n = NumberOfXs;
            int[] colptr = new int[n + 1];
            List<int> rowind = new List<int>(m->colptr[n] + 1);
            List<double> values = new List<double>(m->colptr[n] + 1);
            for (int k = 0; k < n; k++)
            {
                colptr[k] = rowind.Count;
                // an unknown with no entry (a slot with no stiffness) gets a unit diagonal, its solution is 0
                if (m->colptr[k] == m->colptr[k + 1])
                {
                    rowind.Add(k);
                    values.Add(1.0);
                }
                for (int p = m->colptr[k]; p < m->colptr[k + 1]; p++)
                {
                    rowind.Add(m->rowind[p]);
                    values.Add(m->values[p]);
                }
            }
            colptr[n] = rowind.Count;
            CSparse.Double.SparseMatrix A = new CSparse.Double.SparseMatrix(n, n, values.ToArray(), rowind.ToArray(), colptr);

            SparseCholesky chol;
            try
            {
                chol = SparseCholesky.Create(A, ColumnOrdering.MinimumDegreeAtPlusA);
            }
            catch (Exception e)
            {
                Messages.Add("Sparse solver: factorization failed: " + e.Message);
                RunTime = watch.Elapsed.TotalSeconds;
                return -4;
            }
            chol.Solve(RightHandSide, Solution);
            for (int k = 0; k < n; k++)
                if (m->colptr[k] == m->colptr[k + 1])
                    Solution[k] = 0.0;
            // memory of the factor in kB
            SolverMemoryUsage = (int)((long)chol.NonZerosCount * (sizeof(double) + sizeof(int)) / 1024);
            RunTime = watch.Elapsed.TotalSeconds;
            return 0;
        }

        // solve by conjugate gradients, starting from the current solution vector
        // _callback: call GradientCallbackDelegate after every step; the residual is then taken anew
        public void SolveByCG(int _iter, bool _callback)
        {
            Stopwatch watch = Stopwatch.StartNew();
            if (Solution == null)
                return;
            int n = NumberOfXs;
            double[] x = Solution;
            double[] r = new double[n];
            double[] p = new double[n];
            double[] Ap = new double[n];
            int i, it;
            double rr, rrnew, pAp, alpha, beta;

            MultiplyVector(x, Ap);
            for (i = 0; i < n; i++)
                p[i] = r[i] = RightHandSide[i] - Ap[i];
            rr = Dot(r, r);
            // stop once the residual is down to a tiny part of the right hand side
            double eps = 1e-20 * Math.Max(Dot(RightHandSide, RightHandSide), double.Epsilon);

            for (it = 0; it < _iter && rr > eps; it++)
            {
                MultiplyVector(p, Ap);
                pAp = Dot(p, Ap);
                if (pAp <= 0.0)
                    break;
                alpha = rr / pAp;
                for (i = 0; i < n; i++)
                {
                    x[i] += alpha * p[i];
                    r[i] -= alpha * Ap[i];
                }
                if (_callback && GradientCallbackDelegate != null)
                {
                    GradientCallbackDelegate(this);
                    MultiplyVector(x, Ap);
                    for (i = 0; i < n; i++)
                        r[i] = RightHandSide[i] - Ap[i];
                }
                rrnew = Dot(r, r);
                beta = rrnew / rr;
                for (i = 0; i < n; i++)
                    p[i] = r[i] + beta * p[i];
                rr = rrnew;
            }
            RunTime = watch.Elapsed.TotalSeconds;
        }

        static double Dot(double[] _a, double[] _b)
        {
            double d = 0.0;
            for (int i = 0; i < _a.Length; i++)
                d += _a[i] * _b[i];
            return d;
        }
        #endregion // operations
    }
}
