using System;
using System.Runtime.InteropServices;

namespace Daltevo
{
    // one matrix element: index of the other variable and its value
    public struct S_entry
    {
        public uint index;
        public double value;
    }

    // one column of the upper triangle: entries with index <= column, sorted by index
    internal unsafe struct S_column
    {
        public S_entry* entries;
        public uint count;
        public uint capacity;
    }

    // sparse symmetric matrix in unmanaged memory
    // only the upper triangle is held, (i, j) and (j, i) address the same element
    internal unsafe struct C_sparse_matrixsym
    {
        // size
        public uint n;
        // assembly storage, one column per variable
        public S_column* columns;
        // compressed column storage of the upper triangle, built by native.te
        public int* colptr;     // n + 1
        public int* rowind;     // colptr[n]
        public double* values;  // colptr[n]
    }

    // native routines of the sparse symmetric matrix
    internal static unsafe class native
    {
        // allocate raw memory
        public static void* @new(ulong _size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)_size);
        }

        // free raw memory
        public static void delete(void* _p)
        {
            if (_p != null)
                Marshal.FreeHGlobal((IntPtr)_p);
        }

        // constructor: empty matrix of size 0 in the given memory
        public static C_sparse_matrixsym* sz(C_sparse_matrixsym* _m)
        {
            _m->n = 0;
            _m->columns = null;
            _m->colptr = null;
            _m->rowind = null;
            _m->values = null;
            return _m;
        }

        // destructor: releases all entries and the compressed storage
        public static void ta(C_sparse_matrixsym* _m)
        {
            FreeCompressed(_m);
            if (_m->columns != null)
            {
                for (uint k = 0; k < _m->n; k++)
                    delete(_m->columns[k].entries);
                delete(_m->columns);
            }
            _m->columns = null;
            _m->n = 0;
        }

        // initialize and resize: all entries are dropped, the matrix becomes _n x _n zero
        public static void tb(C_sparse_matrixsym* _m, uint _n)
        {
            ta(_m);
            if (_n == 0)
                return;
            _m->columns = (S_column*)@new((ulong)_n * (ulong)sizeof(S_column));
            for (uint k = 0; k < _n; k++)
            {
                _m->columns[k].entries = null;
                _m->columns[k].count = 0;
                _m->columns[k].capacity = 0;
            }
            _m->n = _n;
        }

        // build the compressed column storage of the upper triangle for the solver
        public static void te(C_sparse_matrixsym* _m)
        {
            FreeCompressed(_m);
            uint n = _m->n;
            uint nnz = 0;
            for (uint k = 0; k < n; k++)
                nnz += _m->columns[k].count;
            _m->colptr = (int*)@new((ulong)(n + 1) * sizeof(int));
            _m->rowind = (int*)@new((ulong)Math.Max(nnz, 1u) * sizeof(int));
            _m->values = (double*)@new((ulong)Math.Max(nnz, 1u) * sizeof(double));
            int p = 0;
            for (uint k = 0; k < n; k++)
            {
                _m->colptr[k] = p;
                S_column* c = &_m->columns[k];
                for (uint e = 0; e < c->count; e++)
                {
                    _m->rowind[p] = (int)c->entries[e].index;
                    _m->values[p] = c->entries[e].value;
                    p++;
                }
            }
            _m->colptr[n] = p;
        }

        // returns the value of element (_i, _j) and removes it, 0 if it does not exist
        public static double tf(C_sparse_matrixsym* _m, uint _i, uint _j)
        {
            S_column* c;
            uint row;
            if (!Locate(_m, _i, _j, out c, out row))
                return 0.0;
            uint pos = Find(c, row);
            if (pos >= c->count || c->entries[pos].index != row)
                return 0.0;
            double d = c->entries[pos].value;
            for (uint e = pos + 1; e < c->count; e++)
                c->entries[e - 1] = c->entries[e];
            c->count--;
            return d;
        }

        // returns a pointer to the value of element (_i, _j), null if it does not exist
        public static double* tg(C_sparse_matrixsym* _m, uint _i, uint _j)
        {
            S_column* c;
            uint row;
            if (!Locate(_m, _i, _j, out c, out row))
                return null;
            uint pos = Find(c, row);
            if (pos >= c->count || c->entries[pos].index != row)
                return null;
            return &c->entries[pos].value;
        }

        // creates element (_i, _j) with value 0 unless it exists, and returns a pointer to its value
        // null if the element lies outside the matrix
        // the pointer stays valid until the next element is created in the same column
        public static double* th(C_sparse_matrixsym* _m, uint _i, uint _j)
        {
            S_column* c;
            uint row;
            if (!Locate(_m, _i, _j, out c, out row))
                return null;
            uint pos = Find(c, row);
            if (pos < c->count && c->entries[pos].index == row)
                return &c->entries[pos].value;
            if (c->count == c->capacity)
            {
                uint cap = (c->capacity == 0) ? 8u : c->capacity * 2;
                IntPtr mem = (c->entries == null)
                    ? Marshal.AllocHGlobal((IntPtr)(long)(cap * (ulong)sizeof(S_entry)))
                    : Marshal.ReAllocHGlobal((IntPtr)c->entries, (IntPtr)(long)(cap * (ulong)sizeof(S_entry)));
                c->entries = (S_entry*)mem;
                c->capacity = cap;
            }
            for (uint e = c->count; e > pos; e--)
                c->entries[e] = c->entries[e - 1];
            c->entries[pos].index = row;
            c->entries[pos].value = 0.0;
            c->count++;
            return &c->entries[pos].value;
        }

        // sets element (_i, _j) to _d, creating it if needed
        public static void tk(C_sparse_matrixsym* _m, uint _i, uint _j, double _d)
        {
            double* v = th(_m, _i, _j);
            if (v != null)
                *v = _d;
        }

        // the column holding element (_i, _j) and the row index within it
        static bool Locate(C_sparse_matrixsym* _m, uint _i, uint _j, out S_column* _c, out uint _row)
        {
            uint col = Math.Max(_i, _j);
            _row = Math.Min(_i, _j);
            _c = null;
            if (_m == null || col >= _m->n)
                return false;
            _c = &_m->columns[col];
            return true;
        }

        // first position in the column whose index is >= _row
        static uint Find(S_column* _c, uint _row)
        {
            uint lo = 0, hi = _c->count;
            while (lo < hi)
            {
                uint mid = (lo + hi) / 2;
                if (_c->entries[mid].index < _row)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        static void FreeCompressed(C_sparse_matrixsym* _m)
        {
            delete(_m->colptr);
            delete(_m->rowind);
            delete(_m->values);
            _m->colptr = null;
            _m->rowind = null;
            _m->values = null;
        }
    }
}
