/*
 * Solves one small symmetric positive definite system by the direct path and by conjugate
 * gradient, with the third unknown locked to 2 in both. The direct path also hands back the
 * removed row, from which the load on the locked unknown is rebuilt. A matrix with a negative
 * eigenvalue must make the direct solver return a nonzero code.
 */
using System;
using System.Collections.Generic;
using Daltevo;
using Xunit;

namespace Monolith.Tests.Daltevo
{
    public class SparseSolverTests
    {
        // A = [[4,1,0],[1,3,1],[0,1,2]], x = (1,-1,2), b = A x = (3,0,3); variable 2 locked to 2
        static void Assemble(SparseSolver s)
        {
            // Initialize sizes the matrix and B before any value is added.
            s.Initialize(3);
            s.AddValue(0, 0, 4.0);
            s.AddValue(1, 0, 1.0);     // lower half
            s.AddValue(1, 1, 1.0);
            // Adding twice at the same position sums the values, giving 1 + 2 = 3.
            s.AddValue(1, 1, 2.0);     // accumulates to 3
            s.AddValue(2, 1, 1.0);     // lower half
            s.AddValue(2, 2, 2.0);
            s.B[0] = 3.0;
            s.B[1] = 0.0;
            s.B[2] = 3.0;
        }

        [Fact]
        public void DirectSolveWithLockedVariableGivesSolutionAndReaction()
        {
            using (SparseSolver s = new SparseSolver())
            {
                Assemble(s);
                // Only (1, 0) was added, yet reading (0, 1) gives 1, so GetValue finds the
                // symmetric entry from either half.
                Assert.Equal(1.0, s.GetValue(0, 1));
                LinkedList<S_entry> row = new LinkedList<S_entry>();
                // row receives the removed row of unknown 2, which is [0, 1, 2].
                s.LockVariableValue(2, 2.0, ref row);
                // Both tests build the sparse matrix only after all values are added and the
                // unknown is locked.
                s.BuildSparseMatrix();

                // A return of 0 means success; the indefinite case below expects anything else.
                Assert.Equal(0, s.CallPardisoSolver(false));

                Assert.Equal(new[] { 1.0, -1.0, 2.0 }, s.X, new Tol(1e-12));
                // the removed row times the solution gives back the load on the locked variable
                double reaction = 0.0;
                foreach (S_entry e in row)
                    reaction += e.value * s.X[e.index];
                // [0, 1, 2] dotted with (1, -1, 2) gives 0 - 1 + 4 = 3, which is b[2].
                Assert.Equal(3.0, reaction, 12);
            }
        }

        [Fact]
        public void ConjugateGradientWithLockedVariableGivesSolution()
        {
            using (SparseSolver s = new SparseSolver())
            {
                Assemble(s);
                s.LockVariableValue(2, 2.0);
                s.BuildSparseMatrix();

                // At most 20 iterations are allowed, well beyond the two unknowns left free. The
                // looser tolerance of 1e-9 allows for the iterative error.
                s.SolveByCG(20);

                Assert.Equal(new[] { 1.0, -1.0, 2.0 }, s.X, new Tol(1e-9));
            }
        }

        [Fact]
        public void DirectSolveOfIndefiniteMatrixReportsError()
        {
            using (SparseSolver s = new SparseSolver())
            {
                s.Initialize(2);
                // The matrix [[1, 2], [2, 1]] has eigenvalues 3 and -1, so it is not positive
                // definite.
                s.AddValue(0, 0, 1.0);
                s.AddValue(0, 1, 2.0);
                s.AddValue(1, 1, 1.0);
                s.B[0] = 1.0;
                s.BuildSparseMatrix();

                Assert.NotEqual(0, s.CallPardisoSolver(false));
            }
        }

        /// <summary>
        /// Tol counts two doubles as equal when they lie within tol of each other, and Assert.Equal
        /// applies it to each element of the sequences. GetHashCode returns a constant because
        /// values that count as equal must hash alike.
        /// </summary>
        class Tol : IEqualityComparer<double>
        {
            readonly double tol;
            public Tol(double _tol) { tol = _tol; }
            public bool Equals(double a, double b) { return Math.Abs(a - b) <= tol; }
            public int GetHashCode(double d) { return 0; }
        }
    }
}
