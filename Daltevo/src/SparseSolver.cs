using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltevo
{
    public unsafe partial class SparseSolver : IDisposable
    {
        // pointer to the spmatrix object
        C_sparse_matrixsym* m_spmatrix;

        // size
        int NumberOfXs;

        // imbedded data for the solution and the right hand side
        public double[] RightHandSide;
        public double[] Solution;

        // run time of the last solve
        public double RunTime;

        // delegate for gradient callback function
        
        #region routines
        public delegate void GradientCallback(SparseSolver Solver);
        public GradientCallback GradientCallbackDelegate;
        #endregion // routines

        #region convenience data
        public int SolverMemoryUsage;
        #endregion // convenience data

        #region Constructor
        public SparseSolver()
        {
            // native constructor
            C_sparse_matrixsym* memory = (C_sparse_matrixsym*)native.@new(64ul);
            C_sparse_matrixsym* matrix = null;
            bool constructed = false;
            try
            {
                if (memory != null)
                    matrix = native.sz(memory);
                // Set only after the native call returns, so if it throws, the finally block frees
                // the raw memory. If the allocation returned null, m_spmatrix stays null.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    native.delete((void*)memory);
            }
            m_spmatrix = matrix;
            RightHandSide = null;
            Solution = null;
            NumberOfXs = 0;
            GradientCallbackDelegate = null;
            Messages = new List<string>();
        }
        #endregion // Constructor
        #region Destructor
        // dispose wrapped objects
        private void InternalDispose()
        { 
            // get rid of managed resources 
            this.Clear();
            C_sparse_matrixsym* matrix = this.m_spmatrix;
            if (matrix != null)
            {
                native.ta(matrix); 
                native.delete((void*)matrix); 
            }
            // Nulled after release, so a second Dispose skips the native release at the null
            // check.
            m_spmatrix = null; 
        }
        
        // cleanup memory
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // call dispose for native elements
            this.InternalDispose();
        }
        
        // make sure the memory is free if were done
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion // destructor
        #region operations
        // queue messages
        public List<string> Messages;
        // initialize
        public void Initialize(int _NumberOfXs)
        {
            // The arrays are reallocated only when the size changes. A first call with 0 leaves
            // them null.
            if (NumberOfXs != _NumberOfXs)
            {
                // only in this case we create space for the vectors and set the size of the sparsematrix
                NumberOfXs = _NumberOfXs;	// set size
                Solution = new double[_NumberOfXs];
                RightHandSide = new double[_NumberOfXs];
            }
            native.tb(m_spmatrix, (uint)NumberOfXs); // initialize and resize
            // Reused arrays still hold values from the last solve, so both are zeroed on every
            // call.
            for (int i = 0; i < NumberOfXs; i++)
            {
                           Solution[i]=
                           RightHandSide[i]=0.0;
            }
        }

        public void LockVariableValue(uint _i, double _d, ref LinkedList<S_entry> _rowvalues)
        {
                // Solution stays null until Initialize has allocated the arrays, so before that
                // the whole call does nothing.
                if (Solution != null)
                {
                    // build a list of variables dependend from this one
                    double mag;
                    uint j;
                    // The size is taken as uint to match the unsigned indices passed to the native
                    // calls.
                    uint srsize = (uint)NumberOfXs;
                    S_entry tmp = new S_entry();
                    tmp.value = 0; tmp.index = 0;
                    uint i=0;
                    // i is reassigned from tmp.index on every pass, so the loop ends once
                    // tmp.index reaches NumberOfXs. Each entry added carries the row index where
                    // it was found.
                    for(; i < srsize; i = ++tmp.index)
                    {
                        if ((mag = native.tf(m_spmatrix, tmp.index, _i)) != 0.0)
                        {
                            j = tmp.index;
                            // Moves the known term to the right-hand side, e.g. mag 2 and _d 3
                            // lower RightHandSide[j] by 6. For row _i itself this is overwritten
                            // just below by RightHandSide[_i] = _d.
                            RightHandSide[j] -= mag * _d;
                            tmp.value = mag;
                            _rowvalues.AddLast(tmp);
                        }
                    }    
                    // replace all entries for this variable with 0
                    // set the diagonal entry to 1
                    native.tk(m_spmatrix, _i, _i, 1.0);
                    // set the right hand side accordingly 
                    RightHandSide[_i] = _d;
                }
        }
       // lock 
        public void LockVariableValue(uint _i, double _d)
        {
            // Without Initialize the vectors are null, so nothing is locked.
            if (Solution != null)
            {
                uint i;
                uint srsize = (uint)NumberOfXs;
                for (i = 0; i < srsize; i++)
                {
                    RightHandSide[i] -= native.tf(m_spmatrix,i, _i) * _d;
                }
                // replace all entries for this variable with 0
                // set the diagonal entry to 1
                native.tk(m_spmatrix, _i,_i,1.0);
                // set the right hand side accordingly 
                RightHandSide[_i] = _d;
            }
        }

        // lock variable value, fast
        // donot copy & manipulate old values
        public void LockVariableValueFast(uint _i, double _d, double _mag)
        {
            // The right-hand side is scaled by the same factor as the diagonal, e.g. _d 2 and _mag
            // 10 give 20 over 10, which keeps the ratio at _d.
            if (Solution != null)
            {
                // set the diagonal entry to the magnification
                native.tk(m_spmatrix, _i, _i, _mag);	// magnify
                // set the right hand side accordingly 
                RightHandSide[_i] = _d * _mag;
            }
        }    

        // Returns the value of a certain element at position i, j
        public double GetValue(uint i, uint j){
                double* d = native.tg(m_spmatrix, i, j);
                // A missing entry reads as 0.
                return (d==null)?0:*d;
        }
                
		// Sets a certain value a index position, erases the old value
		public void SetValue(uint _i, uint _j, double _d){
				native.tk(m_spmatrix, _i,_j,_d);
		}
		
		// Adds a specific value to one of the matrix elements
		public void AddValue(uint _i, uint _j, double _d){
            double* v;
            var m = m_spmatrix;
				// Adding zero is skipped, so it never creates a new entry.
				if (_d != 0.0)
                {
                    v = native.tg(m, _i, _j);
                    if (v == null) 
                    {
                            // this variable has not beem touched before (assume 0 if not found);
                            // create a new entry
                            v = native.th(m, _i, _j);
                            // If no entry could be created, the addition is dropped without
                            // notice.
                            if (v == null)
                                return;
                    }
                    *v += _d;
                }
		}
		
		// Multiplies a specific value with one of the matrix elements
		public void MultiplyValue(uint _i, uint _j, double _d)
        {
            double* v;
            var m = m_spmatrix;
            if (_d == 0.0)
            {
                // multiply with 0, same as delete
                native.tf(m, _i, _j);
            }
            else
            {
                v = native.tg(m, _i, _j);
                // A missing entry is left absent, because it counts as 0 and the product would
                // still be 0.
                if (v != null) 
                {
                    *v *= _d;
                    return;
                }
            }
		}
  


        // prepare sparse matrix for solving
        public void BuildSparseMatrix()
        {
            native.te(m_spmatrix);
        }
        public int CallPardisoSolver()
        {
            
            return CallPardisoSolver(false);
        }
        
        // solve by conjugate method
        public void SolveByCG(int _iter)
        {
            SolveByCG(_iter, true);
        }
        #endregion // operations
    }
}
