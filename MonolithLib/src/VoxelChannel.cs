/*
 * Stores a 3D grid of doubles in a flat array, with x varying fastest, then y, then z, and
 * operates on it in several ways. It edits values in place, filters neighbourhoods, computes
 * finite-difference derivatives and samples values by trilinear interpolation. Whole-field edits
 * such as invert, clamp, remap and cap rewrite Data and then call VoxelsChanged. Filters read this
 * channel and write a destination channel of equal size, visiting voxels in flat order so a
 * running counter matches each voxel's index. Box-window filters are passed as delegates to
 * ApplyKernel, while mask-driven filters run their own loops and either clamp or wrap at the
 * borders.
 */
using System;
using System.Collections.Generic;
using CSerializer;
using CGeometrica;
using RenderingGeneric;
using System.Windows.Media.Media3D;
using SyneRia;

namespace MonolithLib
{
    /// <summary>
    /// A double-valued voxel channel; the grid extents, strides and spacings (mRx, mRxy, mRTotal,
    /// DDX and the rest) come from VoxelChannelBase&lt;double&gt;, and voxel reads here use the
    /// flat index k*mRxy + j*mRx + i.
    /// </summary>
    public class VoxelChannel : VoxelChannelBase<double>
    {
        /// <summary>
        /// Signature for box-window filters: gets a voxel's grid indices, the source channel and a
        /// half-width, and returns that voxel's filtered value; ApplyKernel(ImageKernel, ...) calls
        /// it once per voxel.
        /// </summary>
        public delegate double ImageKernel( int i, int j, int k, VoxelChannel src, int size);
        /// <summary>
        /// Like ImageKernel but with no window size, for operators that read a fixed stencil around
        /// the voxel, such as LaplacianKernel.
        /// </summary>
        public delegate double ImageKernelSingleVoxel( int i, int j, int k, VoxelChannel src);
        /// <summary>
        /// Variant that takes a KernelMask in place of an integer half-width.
        /// </summary>
        public delegate double ImageKernelWithMask(int i, int j, int k, VoxelChannel src, KernelMask kernel);

        public VoxelChannel( string _channeltype )
            : base( _channeltype )
        {
        }

        public VoxelChannel( double[] _data, int _rx, int _ry, int _rz)
            : base( _data, _rx, _ry, _rz)
        {
        }

        public VoxelChannel( VoxelImage _vb)
            : base( _vb )
        {
        }

        public VoxelChannel( int _rx, int _ry, int _rz)
            : base( _rx, _ry, _rz)
        {
        }

        #region virtual methods
        /// <summary>
        /// Writes nothing of its own into the chunk group; the channel's state is written by the
        /// base class.
        /// </summary>
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            #region serialize base type
            base.Serialize(_parent);
            #endregion
        } // serialize

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // A null parent returns before the base class is reached, so the channel keeps its
            // current contents.
            if (_parent == null)
                return;

            #region deserialize base type
            base.DeSerialize(_parent);
            #endregion
        } // deserialize

        /// <summary>
        /// Builds a new channel from ChannelType alone; no voxel data or resolution is handed to
        /// it.
        /// </summary>
        public override VoxelChannelBase<double> Create()
        {
            return new VoxelChannel(ChannelType);
        }

        public override void VoxelsChanged()
        {
            base.VoxelsChanged();
        }
        #endregion

        /// <summary>
        /// Adds v to the voxel at (i, j, k) in place and returns the new value. Indices are not
        /// range-checked here, and this method does not call VoxelsChanged.
        /// </summary>
        public double Dadd(int i, int j, int k, double v)
        {
            double res = Data[k * mRxy + j * mRx + i] + v;
            Data[k * mRxy + j * mRx + i] = res;
            return res;
        }

        /// <summary>
        /// Multiplies in place; same indexing and change-notification behaviour as Dadd.
        /// </summary>
        public double Dmul(int i, int j, int k, double v)
        {
            double res = Data[k * mRxy + j * mRx + i] * v;
            Data[k * mRxy + j * mRx + i] = res;
            return res;
        }
        /// <summary>
        /// Lowers the voxel to v if v is smaller and returns the stored value: stored 0.8 with v =
        /// 0.5 gives 0.5, while v = 0.9 leaves 0.8.
        /// </summary>
        public double Dmin(int i, int j, int k, double v)
        {
            double res = Math.Min(Data[k * mRxy + j * mRx + i], v);
            Data[k * mRxy + j * mRx + i] = res;
            return res;
        }

        /// <summary>
        /// Mirrors values about 0.5, so 0 and 1 swap and 0.25 becomes 0.75; values outside [0,1]
        /// are mirrored too, e.g. 1.5 becomes -0.5.
        /// </summary>
        public void Invert()
        {
            for (int n = 0; n < mRTotal; n++)
                Data[n] = 1.0 - Data[n];
            VoxelsChanged();
        }

        /// <summary>
        /// Unlike CapValues, the bounds are used as given, with min tested first; values already
        /// inside [min, max] are left untouched.
        /// </summary>
        public void Clamp(double min = 0.0, double max = 1.0)
        {
            for (int n = 0; n < mRTotal; n++)
            {
                if (Data[n] < min)
                    Data[n] = min;
                else if (Data[n] > max)
                    Data[n] = max;
            }
            VoxelsChanged();
        }

        public void SetBoundaryToZero()
        {
            SetBoundaryValuesTo(0.0);
        }

        /// <summary>
        /// Cap takes precedence over Normalize when both are set. If neither is set, the field is
        /// left as is and VoxelsChanged is not raised. Symmetric only matters on the remap path.
        /// </summary>
        public void ApplyNormalization(NormalizationParams _params)
        {
            if (_params.Cap)
            {
                CapValues(_params.Min, _params.Max);
            }
            else if (_params.Normalize)
            {
                ReMapValues(_params.Symmetric, _params.Min, _params.Max);
            }
        }

        /// <summary>
        /// Remaps the field linearly onto [0,1]. With _symmetric, the source range widens to [-m,
        /// m], where m is the largest magnitude, so zero lands on 0.5. For values spanning -2..4
        /// the range used is -4..4, mapping -2 to 0.25 and 4 to 1.
        /// </summary>
        public void NormalizeValues(bool _symmetric = false)
        {
            if (_symmetric)
                ReMapValues(true, 0.0, 1.0);
            else
                ReMapValues(false, 0.0, 1.0);
        }

        /// <summary>
        /// Makes a single pass over all mRTotal voxels. With no voxels the outputs stay at
        /// double.MaxValue and double.MinValue. Comparisons with NaN are false, so a NaN sample
        /// never becomes the min or max.
        /// </summary>
        public void ComputeMinMax(out double _min, out double _max)
        {
            _min = double.MaxValue;
            _max = double.MinValue;
            for (int n = 0; n < mRTotal; n++)
            {
                if (_min > Data[n])
                    _min = Data[n];
                if (_max < Data[n])
                    _max = Data[n];
            }
        }

        /// <summary>
        /// Maps the field's own range [min, max] linearly onto [_targetMin, _targetMax]. Example:
        /// range 2..6 onto -1..1 gives a ratio of 2/4 = 0.5, so a voxel of 4 becomes -1 + (4-2)*0.5
        /// = 0. Passing the targets in reverse order flips the field.
        /// </summary>
        public void ReMapValues(bool _symmetric, double _targetMin= -1.0, double _targetMax = 1.0)
        {
            // find extrema of the field
            double min = double.MaxValue;
            double max = double.MinValue;
            ComputeMinMax(out min, out max);

            if (_symmetric)
            {// if symmetric, the min/max are to be symmetric around zero
              // Takes the larger magnitude of the two extrema so the range is centred on zero:
              // -3..1 becomes -3..3.
              max = Math.Max( Math.Abs(min), Math.Abs(max));
              min = -max;
            }

            double denom = max - min;
            
            // A zero span means every voxel holds the same value; dividing by it would give
            // infinities or NaN, so the linear map is skipped.
            if (denom != 0.0) 
            {
                double targetDenom = _targetMax - _targetMin; 
                double denomRatio = targetDenom / denom;
                for (int n = 0; n < mRTotal; n++)
                    Data[n] = _targetMin + (Data[n] - min) * denomRatio;
            }
            else
            {
                if (min < 0)
                    this.Fill(_targetMin);
                else if( min > 1.0)
                    this.Fill(_targetMax);
            }

            // Raised on both branches, whether or not any value was changed.
            VoxelsChanged();
        }


        // caps the values between 2 range values[Min;Max]
        public void CapValues(double _min = -1.0, double _max = 1.0)
        {
            // Ordering the two bounds first lets callers pass them in either order: CapValues(1,
            // -1) caps to [-1, 1] just like CapValues(-1, 1).
            double minTreshold = Math.Min(_min, _max);
            double maxTreshold = Math.Max(_min, _max);

            for( int n=0 ; n < mRTotal; n++)
            {
                if (minTreshold > Data[n])
                    Data[n] = minTreshold;
                if (maxTreshold < Data[n])
                    Data[n] = maxTreshold;
            }

            VoxelsChanged();
        }

        /// <summary>
        /// Runs one smoothing pass over the whole volume in place. Voxels are visited in flat
        /// order, with ptr as the Data index and ptrbk as the index within the current slice.
        /// </summary>
        public void Soften()
        {
            int ptr = 0;
            // Holds one slice of saved original values. Slot ptrbk holds this slice's original if
            // that (i, j) has already been visited, otherwise the previous slice's original at the
            // same (i, j).
            double[] bk = new double[mRxy];

            // Seven samples: the centre plus its six face neighbours, each weighted equally.
            double mult = 1.0 / 7.0;
            for( int k=0 ; k < mRz ; k++ )
            {
                // Reset for each slice so ptrbk tracks (i, j) within the slice. bk itself is not
                // cleared, which is what carries the previous slice's originals into the -z read.
                int ptrbk = 0;
                for (int j = 0; j < mRy; j++)
                {
                    for (int i = 0; i < mRx; i++)
                    {
                        // sc is the voxel's original value. It serves both as the border
                        // substitute and to refill bk after Data[ptr] has been overwritten.
                        double sc = Data[ptr];

                        // Six-neighbour average over 7 samples, done in place. Voxels ahead (+x,
                        // +y, +z) are still unmodified in Data. Voxels behind come from bk, which
                        // keeps this slice's pre-soften values for -x and -y. At -z, bk[ptrbk]
                        // still holds the previous slice's original value until it is
                        // overwritten below, after the read. At the volume border, a missing
                        // neighbour is replaced by the centre value.
                        Data[ptr] = (sc +
                                (i == mRx - 1 ? sc : Data[ptr + 1]) +
                                (j == mRy - 1 ? sc : Data[ptr + mRx]) +
                                (k == mRz - 1 ? sc : Data[ptr + mRxy]) +
                                (i == 0 ? sc : bk[ptrbk - 1]) +
                                (j == 0 ? sc : bk[ptrbk - mRx]) +
                                (k == 0 ? sc :  bk[ptrbk]) ) * mult;
                        bk[ptrbk] = sc;

                        ++ptr;
                        ++ptrbk;
                    }
                }
            }
        }

        #region image kernels
        // functions for image kernels
        static double MinKernel(int i, int j, int k, VoxelChannel src, int size)
        {
            // Returns the minimum over the cube of (2*size+1)^3 voxels centred on (i, j, k); size
            // 1 scans 27 voxels, and size 0 returns the voxel itself.
            double min = double.MaxValue;

            for (int w = -size; w <= size; ++w)
            {
                for (int v = -size; v <= size; ++v)
                {
                    for (int u = -size; u <= size; ++u)
                    {
                        // Out-of-range neighbours are clamped to the nearest edge index, so border
                        // voxels are read again rather than skipped.
                        int ii = i + u;
                        if (ii < 0) ii = 0;
                        else if (ii >= src.mRx) ii = src.mRx - 1;
                        int jj = j + v;
                        if (jj < 0) jj = 0;
                        else if (jj >= src.mRy) jj = src.mRy - 1;
                        int kk = k + w;
                        if (kk < 0) kk = 0;
                        else if (kk >= src.mRz) kk = src.mRz - 1;

                        double val = src.Data[kk * src.mRxy + jj * src.mRx + ii];
                        if (min > val) min = val;
                    }
                }
            }

            return min;
        }

        /// <summary>
        /// Grey-scale erosion with a cubic window of half-width size. It writes into dst, which
        /// must have the same RTotal as this channel or nothing is written.
        /// </summary>
        public void MinFilter(VoxelChannel dst, int size)
        {
            ApplyKernel(MinKernel, dst, size);
        }
        /// <summary>
        /// Takes the minimum over the mask entries whose weight v is at least 0.7, adding each
        /// entry's offsets ii, jj and kk to the voxel's indices. If no entry qualifies, dst
        /// receives double.MaxValue. A null dst or a size mismatch returns without writing.
        /// </summary>
        public void MinFilter(VoxelChannel dst, KernelMask kernel, bool periodic)
        {
            if (dst == null || dst.RTotal != this.RTotal)
                return;

            // cnt advances in the same k, j, i order as the flat layout, so it equals k*mRxy +
            // j*mRx + i in dst.
            int cnt = 0;
            KernelVoxel[] kright = kernel.Mask;
            if (periodic)
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            double min = double.MaxValue;

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                if (kright[v].v < 0.7)
                                    continue;

                                // C# remainder keeps the sign of the dividend, so a negative
                                // result is shifted by the extent. With mRx = 8, i = 0 and offset
                                // -1, -1 % 8 = -1 becomes 7, wrapping to the opposite face.
                                int ii = (i + kright[v].ii) % mRx;
                                if (ii < 0) ii += mRx;
                                int jj = (j + kright[v].jj) % mRy;
                                if (jj < 0) jj += mRy;
                                int kk = (k + kright[v].kk) % mRz;
                                if (kk < 0) kk += mRz;

                                double val = Data[kk * mRxy + jj * mRx + ii];
                                min = Math.Min(min, val);
                            }

                            dst.Data[cnt] = min;
                            ++cnt;
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            double min = double.MaxValue;

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                if (kright[v].v < 0.7)
                                    continue;

                                // The non-periodic branch clamps to the edge instead, so i = 0
                                // with offset -2 reads index 0.
                                int ii = i + kright[v].ii;
                                if (ii < 0) ii = 0;
                                else if (ii >= mRx) ii = mRx - 1;
                                int jj = j + kright[v].jj;
                                if (jj < 0) jj = 0;
                                else if (jj >= mRy) jj = mRy - 1;
                                int kk = k + kright[v].kk;
                                if (kk < 0) kk = 0;
                                else if (kk >= mRz) kk = mRz - 1;

                                double val = Data[kk * mRxy + jj * mRx + ii];
                                min = Math.Min(min, val);
                            }

                            dst.Data[cnt] = min;
                            ++cnt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of MinKernel: returns the maximum over the same clamped cube.
        /// </summary>
        static double MaxKernel(int i, int j, int k, VoxelChannel src, int size)
        {
            double max = double.MinValue;

            for (int w = -size; w <= size; ++w)
            {
                for (int v = -size; v <= size; ++v)
                {
                    for (int u = -size; u <= size; ++u)
                    {
                        int ii = i + u;
                        if (ii < 0) ii = 0;
                        else if (ii >= src.mRx) ii = src.mRx - 1;
                        int jj = j + v;
                        if (jj < 0) jj = 0;
                        else if (jj >= src.mRy) jj = src.mRy - 1;
                        int kk = k + w;
                        if (kk < 0) kk = 0;
                        else if (kk >= src.mRz) kk = src.mRz - 1;

                        double val = src.Data[kk * src.mRxy + jj * src.mRx + ii];
                        if (max < val) max = val;
                    }
                }
            }

            return max;
        }


        /// <summary>
        /// Grey-scale dilation counterpart of MinFilter(dst, size), with the same dst size rule.
        /// </summary>
        public void MaxFilter(VoxelChannel dst, int size)
        {
            ApplyKernel(MaxKernel, dst, size);
        }
        /// <summary>
        /// Same traversal, 0.7 weight threshold and border handling as the mask-based MinFilter,
        /// but keeps the maximum; a mask with no qualifying entry writes double.MinValue.
        /// </summary>
        public void MaxFilter(VoxelChannel dst, KernelMask kernel, bool periodic)
        {
            if (dst == null || dst.RTotal != this.RTotal)
                return;

            int cnt = 0;
            KernelVoxel[] kright = kernel.Mask;
            if (periodic)
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            double max = double.MinValue;

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                if (kright[v].v < 0.7)
                                    continue;

                                int ii = (i + kright[v].ii) % mRx;
                                if (ii < 0) ii += mRx;
                                int jj = (j + kright[v].jj) % mRy;
                                if (jj < 0) jj += mRy;
                                int kk = (k + kright[v].kk) % mRz;
                                if (kk < 0) kk += mRz;

                                double val = Data[kk * mRxy + jj * mRx + ii];
                                max = Math.Max(max, val);
                            }

                            dst.Data[cnt] = max;
                            ++cnt;
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            double max = double.MinValue;

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                if (kright[v].v < 0.7)
                                    continue;

                                int ii = i + kright[v].ii;
                                if (ii < 0) ii = 0;
                                else if (ii >= mRx) ii = mRx - 1;
                                int jj = j + kright[v].jj;
                                if (jj < 0) jj = 0;
                                else if (jj >= mRy) jj = mRy - 1;
                                int kk = k + kright[v].kk;
                                if (kk < 0) kk = 0;
                                else if (kk >= mRz) kk = mRz - 1;

                                double val = Data[kk * mRxy + jj * mRx + ii];
                                max = Math.Max(max, val);
                            }

                            dst.Data[cnt] = max;
                            ++cnt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects all (2*size+1)^3 clamped samples, sorts them and returns the element at
        /// Count/2. For size 1 the 27 samples give index 13, the true middle. Near the border,
        /// clamped voxels enter the list more than once and so carry extra weight.
        /// </summary>
        static double MedianKernel(int i, int j, int k, VoxelChannel src, int size)
        {
            // A new list is allocated on each call, so once per voxel when run through
            // ApplyKernel.
            List<double> vals = new List<double>();

            for (int w = -size; w <= size; ++w)
            {
                for (int v = -size; v <= size; ++v)
                {
                    for (int u = -size; u <= size; ++u)
                    {
                        int ii = i + u;
                        if (ii < 0) ii = 0;
                        else if (ii >= src.mRx) ii = src.mRx - 1;
                        int jj = j + v;
                        if (jj < 0) jj = 0;
                        else if (jj >= src.mRy) jj = src.mRy - 1;
                        int kk = k + w;
                        if (kk < 0) kk = 0;
                        else if (kk >= src.mRz) kk = src.mRz - 1;

                        vals.Add(src.Data[kk * src.mRxy + jj * src.mRx + ii]);
                    }
                }
            }

            vals.Sort();
            return vals[vals.Count / 2];
        }

        public void MedianFilter(VoxelChannel dst, int size)
        {
            ApplyKernel(MedianKernel, dst, size);
        }

        /// <summary>
        /// Takes the median over the mask entries weighted at least 0.7, with wrapped or clamped
        /// borders. With an even count the upper of the two middle values is taken, so 1, 2, 5, 9
        /// gives 5.
        /// </summary>
        public void MedianFilter(VoxelChannel dst, KernelMask kernel, bool periodic)
        {
            // actually median is not linear, thus you can not convolve with a median kernel
            // but, to have some sort of median deformation, you can move the median kernel around
            if (dst == null || dst.RTotal != this.RTotal)
                return;

            int cnt = 0;
            KernelVoxel[] kright = kernel.Mask;
            // One list is reused for every voxel and cleared before each voxel's samples are
            // gathered.
            List<double> vals = new List<double>();
            if (periodic)
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            vals.Clear();

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                if (kright[v].v < 0.7)
                                    continue;

                                int ii = (i + kright[v].ii) % mRx;
                                if (ii < 0) ii += mRx;
                                int jj = (j + kright[v].jj) % mRy;
                                if (jj < 0) jj += mRy;
                                int kk = (k + kright[v].kk) % mRz;
                                if (kk < 0) kk += mRz;

                                vals.Add(Data[kk * mRxy + jj * mRx + ii]);
                            }

                            vals.Sort();
                            dst.Data[cnt] = vals[vals.Count / 2];
                            ++cnt;
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            vals.Clear();

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                if (kright[v].v < 0.7)
                                    continue;

                                int ii = i + kright[v].ii;
                                if (ii < 0) ii = 0;
                                else if (ii >= mRx) ii = mRx - 1;
                                int jj = j + kright[v].jj;
                                if (jj < 0) jj = 0;
                                else if (jj >= mRy) jj = mRy - 1;
                                int kk = k + kright[v].kk;
                                if (kk < 0) kk = 0;
                                else if (kk >= mRz) kk = mRz - 1;

                                vals.Add(Data[kk * mRxy + jj * mRx + ii]);
                            }

                            vals.Sort();
                            dst.Data[cnt] = vals[vals.Count / 2];
                            ++cnt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the unweighted average of the clamped cube. ttlkernel counts the samples and
        /// equals (2*size+1)^3, e.g. 27 for size 1. Clamping makes edge voxels count several times
        /// near the border.
        /// </summary>
        static double MeanKernel(int i, int j, int k, VoxelChannel src, int size)
        {
            double ttlv = 0.0;
            double ttlkernel = 0.0;

            for (int w = -size; w <= size; ++w)
            {
                for (int v = -size; v <= size; ++v)
                {
                    for (int u = -size; u <= size; ++u)
                    {
                        int ii = i + u;
                        if (ii < 0) ii = 0;
                        else if (ii >= src.mRx) ii = src.mRx - 1;
                        int jj = j + v;
                        if (jj < 0) jj = 0;
                        else if (jj >= src.mRy) jj = src.mRy - 1;
                        int kk = k + w;
                        if (kk < 0) kk = 0;
                        else if (kk >= src.mRz) kk = src.mRz - 1;

                        ttlv += src.Data[kk * src.mRxy + jj * src.mRx + ii];
                        ++ttlkernel;
                    }
                }
            }

            return  ttlv / ttlkernel;
        }

        public void MeanFilter(VoxelChannel dst, int size)
        {
            ApplyKernel(MeanKernel, dst, size);
        }

        /// <summary>
        /// Sums the three axial second differences, each divided by its squared spacing, and
        /// returns the absolute value, so the sign of the curvature is lost. At a border the
        /// missing neighbour is replaced by the centre, giving a one-sided term: at i = 0 the x
        /// term is (Data[c+1] - Data[c]) / DDX².
        /// </summary>
        static double LaplacianKernel(int i, int j, int k, VoxelChannel src)
        {
            int center = k * src.mRxy + j * src.mRx + i;

            double scval = src.Data[center];

            double ddx = (src.Data[(i == 0 ? center : center - 1)] +
                        src.Data[(i == src.mRx - 1 ? center : center + 1)] -
                        2.0 * scval) / (src.DDX * src.DDX);

            double ddy = (src.Data[(j == 0 ? center : center - src.mRx)] +
                        src.Data[(j == src.mRy - 1 ? center : center + src.mRx)] -
                        2.0 * scval) / (src.DDY * src.DDY);


            double ddz = (src.Data[(k == 0 ? center : center - src.mRxy)] +
                        src.Data[(k == src.mRz - 1 ? center : center + src.mRxy)] -
                        2.0 * scval) / (src.DDZ * src.DDZ);


            double res = Math.Abs( (ddx + ddy + ddz) );
            return res;
        }

        /// <summary>
        /// Writes the absolute Laplacian of each voxel into dst in flat order, using the
        /// single-voxel ApplyKernel.
        /// </summary>
        public void LaplacianFilter(VoxelChannel dst)
        {
            ApplyKernel(LaplacianKernel, dst);
        }


        /// <summary>
        /// Computes a discrete correlation with the mask. Each output is the sum of neighbour value
        /// times entry weight v over all entries, with no weight threshold, scaled by
        /// kernel.Multiplier. A three-entry mask along x with weights 1, 1, 1 and Multiplier 1/3
        /// gives a three-point moving average.
        /// </summary>
        public void ApplyKernel(KernelMask kernel, VoxelChannel dst, bool periodic)
        {
            if (dst == null || dst.RTotal != this.RTotal)
                return;


            int cnt = 0;
            KernelVoxel[] kright = kernel.Mask;
            if (periodic)
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            double sum = 0.0;

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                int ii = (i + kright[v].ii) % mRx;
                                if (ii < 0) ii += mRx;
                                int jj = (j + kright[v].jj) % mRy;
                                if (jj < 0) jj += mRy;
                                int kk = (k + kright[v].kk) % mRz;
                                if (kk < 0) kk += mRz;

                                sum += Data[kk * mRxy + jj * mRx + ii] * kright[v].v;
                            }

                            dst.Data[cnt] = sum * kernel.Multiplier;
                            ++cnt;
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < mRz; k++)
                {
                    for (int j = 0; j < mRy; j++)
                    {
                        for (int i = 0; i < mRx; i++)
                        {
                            double sum = 0.0;

                            for (int v = 0; v < kright.Length; ++v)
                            {
                                int ii = i + kright[v].ii;
                                if (ii < 0) ii = 0;
                                else if (ii >= mRx) ii = mRx - 1;
                                int jj = j + kright[v].jj;
                                if (jj < 0) jj = 0;
                                else if (jj >= mRy) jj = mRy - 1;
                                int kk = k + kright[v].kk;
                                if (kk < 0) kk = 0;
                                else if (kk >= mRz) kk = mRz - 1;

                                sum += Data[kk * mRxy + jj * mRx + ii] * kright[v].v;
                            }

                            dst.Data[cnt] = sum * kernel.Multiplier;
                            ++cnt;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Evaluates the delegate at every voxel with this channel as the source and stores each
        /// result in dst at the matching flat index. dst must be non-null with the same RTotal, or
        /// nothing is written.
        /// </summary>
        public void ApplyKernel(ImageKernel kernel, VoxelChannel dst, int size)
        {
            if (dst == null || dst.RTotal != this.RTotal)
                return;

            int cnt = 0;
            for (int k = 0; k < mRz; k++)
            {
                for (int j = 0; j < mRy; j++)
                {
                    for (int i = 0; i < mRx; i++)
                    {
                        dst.Data[cnt] = kernel(i, j, k, this, size);
                        ++cnt;
                    }
                }
            }
        }

        /// <summary>
        /// Same traversal without a size argument and without the null or RTotal check. dst must
        /// therefore be non-null and hold at least as many voxels as this channel.
        /// </summary>
        public void ApplyKernel(ImageKernelSingleVoxel kernel, VoxelChannel dst)
        {
            int cnt = 0;
            for (int k = 0; k < mRz; k++)
            {
                for (int j = 0; j < mRy; j++)
                {
                    for (int i = 0; i < mRx; i++)
                    {
                        dst.Data[cnt] = kernel(i, j, k, this);
                        ++cnt;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Fills t with the six second-derivative entries at (i, j, k) from central differences.
        /// The mixed terms combine the four diagonal corners and divide by 4 times the product of
        /// the two spacings.
        /// </summary>
        public void HessianAt(int i, int j, int k, ref TensorSym3D t)
        {
                int center = k * mRxy + j * mRx + i;
                // Neighbour indices are clamped, so at a face the axial term is one-sided: at i =
                // 0, im is 0 and XX becomes (Data[i+1] - Data[i]) / DDX².
                int im = i == 0 ? 0 : i - 1;
                int ip = i == mRx - 1 ? mRx - 1 : i + 1;
                int jm = j == 0 ? 0 : j - 1;
                int jp = j == mRy - 1 ? mRy - 1 : j + 1;
                int km = k == 0 ? 0 : k - 1;
                int kp = k == mRz - 1 ? mRz - 1 : k + 1;

                double scval = Data[center];

                t.XX = (Data[k * mRxy + j * mRx + ip] + Data[k * mRxy + j * mRx + im] - 2.0 * scval) / (DDX * DDX);
                t.YY = (Data[k * mRxy + jp * mRx + i] + Data[k * mRxy + jm * mRx + i] - 2.0 * scval) / (DDY * DDY);
                t.ZZ = (Data[kp * mRxy + j * mRx + i] + Data[km * mRxy + j * mRx + i] - 2.0 * scval) / (DDZ * DDZ);

                // Corner combination (++ plus --) minus (+- plus -+). For f = x*y sampled at unit
                // spacing around the origin this gives (1 + 1 - (-1) - (-1)) / 4 = 1.
                t.XY = (Data[k * mRxy + jp * mRx + ip] + Data[k * mRxy + jm * mRx + im] - Data[k * mRxy + jm * mRx + ip] - Data[k * mRxy + jp * mRx + im]) 
                         / (4.0 * DDX * DDY);

                t.YZ = (Data[kp * mRxy + jp * mRx + i] + Data[km * mRxy + jm * mRx + i] - Data[kp * mRxy + jm * mRx + i] - Data[km * mRxy + jp * mRx + i])
                         / (4.0 * DDY * DDZ);

                t.ZX = (Data[kp * mRxy + j * mRx + ip] + Data[km * mRxy + j * mRx + im] - Data[km * mRxy + j * mRx + ip] - Data[kp * mRxy + j * mRx + im]) 
                         / (4.0 * DDZ * DDX);
        }

        /// <summary>
        /// Fills g in flat order with one Hessian per voxel; returns without writing if g is null
        /// or shorter than Data.
        /// </summary>
        public void ComputeHessianField(TensorSym3D[] g)
        {
            if (g == null || g.Length < Data.Length)
                return;

            // TensorSym3D is a class, so each voxel is given a tensor of its own before
            // HessianAt fills it.
            TensorSym3D t;

            int total = 0;
            for( int k=0; k < Rz ; k++)
                for (int j = 0; j < Ry; j++)
                    for (int i = 0; i < Rx; i++)
                    {
                        t = new TensorSym3D();
                        HessianAt(i, j, k, ref t );

                        g[total] = t;
                        total++;
                    }
        }


        /// <summary>
        /// Sets g to this channel's resolution, then fills g.Data through the array overload, whose
        /// null and length check applies to that array.
        /// </summary>
        public void ComputeHessianField(VoxelChannelTensorField3DSym g)
        {
            if (g == null)
                return;

            g.SetResolution(mRx, mRy, mRz);
            ComputeHessianField(g.Data);
        }


        /// <summary>
        /// Central-difference gradient. At a face the outer neighbour is replaced by the centre,
        /// but the divisor stays 2*DDX. So at i = 0, with Data values 1 then 3 and DDX = 1, the x
        /// component is (3 - 1) / 2 = 1.
        /// </summary>
        public CVector GradientAt(int i, int j, int k)
        {
            int center = k * mRxy + j * mRx + i;

            double ddx = (Data[(i < mRx - 1 ? center + 1 : center)] -
                        Data[(i > 0 ? center - 1 : center)]) / (2.0 * DDX);

            double ddy = (Data[(j < mRy -1  ? center + mRx : center)] -
                        Data[(j > 0  ? center - mRx : center)]) / (2.0 * DDY);

            double ddz = (Data[(k < mRz -1  ? center + mRxy : center)] -
                        Data[(k > 0 ? center - mRxy : center)]) / (2.0 * DDZ);

            return new CVector(ddx, ddy, ddz);
        }
        /// <summary>
        /// One CVector per voxel in flat order; a null or short array is left untouched.
        /// </summary>
        public void ComputeGradientField(CVector[] g)
        {
            if (g == null || g.Length < Data.Length)
                return;

            int total = 0;
            for (int k = 0; k < Rz; k++)
                for (int j = 0; j < Ry; j++)
                    for (int i = 0; i < Rx; i++)
                    {
                        g[total] = GradientAt(i, j, k);
                        total++;
                    }
        }

        /// <summary>
        /// Sets g's resolution to match this channel before filling g.Data.
        /// </summary>
        public void ComputeGradientField(VoxelChannelVectorField g)
        {
            if (g == null)
                return;

            g.SetResolution(mRx, mRy, mRz);
            ComputeGradientField(g.Data);
        }

        /// <summary>
        /// Normalized coordinates in [0,1] scale over Rx-1 cells. Any value mapping at or
        /// past the second-to-last index is pinned to the last cell with a weight of 1, so the top
        /// of the range returns the last voxel. Negative input clamps to index 0, but its fraction
        /// can still be negative. Each axis needs at least 2 voxels.
        /// </summary>
        public override double GetDataAtNormalizedCoordinates(double nx, double ny, double nz)
        {
            // Fractional grid coordinate along x: with Rx = 5, nx = 0.6 gives 2.4, so i = 2 and
            // the fraction becomes 0.4.
            double dx = nx * (Rx - 1);
            int i = (int)dx;
            if (i < 0)
                i = 0;
            double dy = ny * (Ry - 1);
            int j = (int)dy;
            if (j < 0)
                j = 0;
            double dz = nz * (Rz - 1);
            int k = (int)dz;
            if (k < 0)
                k = 0;

            // At or past the last index the cell moves back one so that i+1 stays inside the grid,
            // and a weight of 1 selects that i+1 sample: nx = 1 with Rx = 5 reads x index 4.
            if (i >= Rx - 1)
            {
                i = Rx - 2;
                dx = 1.0;
            }
            else
                dx -= i;

            if (j >= Ry - 1)
            {
                j = Ry - 2;
                dy = 1.0;
            }
            else
                dy -= j;

            if (k >= Rz-1)
            {
                k = Rz -2;
                dz = 1.0;
            }
            else
            {
                dz -= k;
            }

            // Complementary weights for the lower corner of the cell.
            double o_dx = 1.0 - dx;
            double o_dy = 1.0 - dy;
            double o_dz = 1.0 - dz;

            int vcubefirst = k * mRxy + j * mRx + i;

            // Trilinear blend: four interpolations along x, then two along y, then one along z. In
            // the example, each x step gives 0.6*Data[2] + 0.4*Data[3] on its edge.
            double res_d0a = Data[vcubefirst] * o_dx + Data[vcubefirst + 1] * dx;
            double res_d0b = Data[vcubefirst + mRx] * o_dx + Data[vcubefirst + mRx + 1] * dx;
            double res_d0c = Data[vcubefirst + mRxy] * o_dx + Data[vcubefirst + mRxy + 1] * dx;
            double res_d0d = Data[vcubefirst + mRxy + mRx] * o_dx + Data[vcubefirst + mRxy + mRx + 1] * dx;

            res_d0a = res_d0a * o_dy + res_d0b * dy;
            res_d0c = res_d0c * o_dy + res_d0d * dy;

            return res_d0a * o_dz + res_d0c * dz;
        }

        /// <summary>
        /// Treats each axis as periodic with a period of R-1 cells, so the last sample sits one
        /// period after the first. Cell indices wrap into 0..R-2, and the fraction is the distance
        /// above the floor, in [0,1) even for negative input. Example with Rx = 5: nx = 1.1 gives
        /// tx = 4.4, i = 4 % 4 = 0 and fraction 0.4, blending x indices 0 and 1.
        /// </summary>
        public double GetDataAtNormalizedCoordinatesPeriodic( double nx, double ny, double nz)
        {
            double tx = nx * (Rx - 1);
            double ty = ny * (Ry - 1);
            double tz = nz * (Rz - 1);

            // Math.Floor before the cast rounds negatives down (-0.2 becomes -1), and the sign fix
            // then maps -1 to R-2.
            int i = ((int)Math.Floor(tx)) % (Rx - 1);
            if (i < 0)
                i += (Rx - 1);
            int j = ((int)Math.Floor(ty)) % (Ry - 1);
            if (j < 0)
                j += (Ry - 1);
            int k = ((int)Math.Floor(tz)) % (Rz - 1);
            if (k < 0)
                k += (Rz - 1);

            tx -=  Math.Floor(tx);
            ty -=  Math.Floor(ty);
            tz -=  Math.Floor(tz);

            // i is at most Rx-2 here, so ip equals i+1.
            int ip = (i + 1) % Rx;
            int jp = (j + 1) % Ry;
            int kp = (k + 1) % Rz;

            double t_nx = 1.0 - tx;
            double t_ny = 1.0 - ty;
            double t_nz = 1.0 - tz;

            double res_d0a = Data[k * mRxy + j * mRx + i] * t_nx + Data[k * mRxy + j * mRx + ip] * tx;
            double res_d0b = Data[k * mRxy + jp * mRx + i] * t_nx + Data[k * mRxy + jp * mRx + ip] * tx;
            
            double res_d0c = Data[kp * mRxy + j * mRx + i] * t_nx + Data[kp * mRxy + j * mRx + ip] * tx;
            double res_d0d = Data[kp * mRxy + jp * mRx + i] * t_nx + Data[kp * mRxy + jp * mRx + ip] * tx;

            res_d0a = res_d0a * t_ny + res_d0b * ty;
            res_d0c = res_d0c * t_ny + res_d0d * ty;

            return res_d0a * t_nz + res_d0c * tz;
        }

        /// <summary>
        /// Samples at a world position, storing its working state in vx. di, dj and dk first hold
        /// continuous grid coordinates from (x - X0)/DDX, while i, j and k take their truncated
        /// values. After the range check di, dj and dk hold the blend fractions. Returns false,
        /// leaving vx.v unchanged, when an index falls outside the grid.
        /// </summary>
        public bool GetDataAtPointTriL(ref CVoxelData1C<double> vx)
        {
            vx.di = (vx.x - X0) / DDX;
            vx.dj = (vx.y - Y0) / DDY;
            vx.dk = (vx.z - Z0) / DDZ;

            // The cast truncates toward zero, so a coordinate between -1 and 0 gives index 0 and
            // passes the range check, carrying a negative fraction into the blend.
            vx.i = (int)vx.di;
            vx.j = (int)vx.dj;
            vx.k = (int)vx.dk;

            if (vx.i < 0 || vx.i >= Rx)
                return false;

            if (vx.j < 0 || vx.j >= Ry)
                return false;

            if (vx.k < 0 || vx.k >= Rz)
                return false;

            // Points in the last cell are pinned to the final sample, the same rule as in
            // GetDataAtNormalizedCoordinates.
            if (vx.i >= Rx - 1)
            {
                vx.i = Rx - 2;
                vx.di = 1.0;
            }
            else
                vx.di -= vx.i;

            if (vx.j >= Ry - 1)
            {
                vx.j = Ry - 2;
                vx.dj = 1.0;
            }
            else
                vx.dj -= vx.j;

            if (vx.k >= Rz - 1)
            {
                vx.k = Rz - 2;
                vx.dk = 1.0;
            }
            else
            {
                vx.dk -= vx.k;
            }

            double one_minus_dx = 1.0 - vx.di;
            double one_minus_dy = 1.0 - vx.dj;
            double one_minus_dz = 1.0 - vx.dk;

            int vcubefirst = vx.k * mRxy + vx.j * mRx + vx.i;
            double res_d0a = Data[vcubefirst] * one_minus_dx + Data[vcubefirst + 1] * vx.di;
            double res_d0b = Data[vcubefirst + mRx] * one_minus_dx + Data[vcubefirst + mRx + 1] * vx.di;
            double res_d0c = Data[vcubefirst + mRxy] * one_minus_dx + Data[vcubefirst + mRxy + 1] * vx.di;
            double res_d0d = Data[vcubefirst + mRx + mRxy] * one_minus_dx + Data[vcubefirst + mRx + mRxy + 1] * vx.di;

            res_d0a = res_d0a * one_minus_dy + res_d0b * vx.dj;
            res_d0c = res_d0c * one_minus_dy + res_d0d * vx.dj;

            vx.v = res_d0a * one_minus_dz + res_d0c * vx.dk;
            return true;
        }


        /// <summary>
        /// Samples the same way as the overload above, but takes origin and spacing from p0 and ddp
        /// instead of X0/Y0/Z0 and DDX/DDY/DDZ; Rx, Ry and Rz still bound the indices.
        /// </summary>
        public bool GetDataAtPointTriL(ref CVoxelData1C<double> vx, CVector p0, CVector ddp)
        {
            vx.di = (vx.x - p0.x) / ddp.x;
            vx.dj = (vx.y - p0.y) / ddp.y;
            vx.dk = (vx.z - p0.z) / ddp.z;

            vx.i = (int)vx.di;
            vx.j = (int)vx.dj;
            vx.k = (int)vx.dk;

            if (vx.i < 0 || vx.i >= Rx)
                return false;

            if (vx.j < 0 || vx.j >= Ry)
                return false;

            if (vx.k < 0 || vx.k >= Rz)
                return false;

            if (vx.i >= Rx - 1)
            {
                vx.i = Rx - 2;
                vx.di = 1.0;
            }
            else
                vx.di -= vx.i;

            if (vx.j >= Ry - 1)
            {
                vx.j = Ry - 2;
                vx.dj = 1.0;
            }
            else
                vx.dj -= vx.j;

            if (vx.k >= Rz - 1)
            {
                vx.k = Rz - 2;
                vx.dk = 1.0;
            }
            else
            {
                vx.dk -= vx.k;
            }

            double one_minus_dx = 1.0 - vx.di;
            double one_minus_dy = 1.0 - vx.dj;
            double one_minus_dz = 1.0 - vx.dk;

            int vcubefirst = vx.k * mRxy + vx.j * mRx + vx.i;
            double res_d0a = Data[vcubefirst] * one_minus_dx + Data[vcubefirst + 1] * vx.di;
            double res_d0b = Data[vcubefirst + mRx] * one_minus_dx + Data[vcubefirst + mRx + 1] * vx.di;
            double res_d0c = Data[vcubefirst + mRxy] * one_minus_dx + Data[vcubefirst + mRxy + 1] * vx.di;
            double res_d0d = Data[vcubefirst + mRx + mRxy] * one_minus_dx + Data[vcubefirst + mRx + mRxy + 1] * vx.di;

            res_d0a = res_d0a * one_minus_dy + res_d0b * vx.dj;
            res_d0c = res_d0c * one_minus_dy + res_d0d * vx.dj;

            vx.v = res_d0a * one_minus_dz + res_d0c * vx.dk;
            return true;
        }


  
        /// <summary>
        /// Returns the voxel at (i, j, k), or 0.0 for any index outside the grid.
        /// </summary>
        private double GetSample( int i, int j, int k )
        {
            if (i < 0 || i >= mRx || j < 0 || j >= mRy || k < 0 || k >= mRz)
                return 0.0;
            return Data[k * mRxy + j * mRx + i];
        }

        /// <summary>
        /// Same world-to-grid trilinear scheme without a CVoxelData1C carrier. When the point falls
        /// outside the grid, vx is set to 0.0 and false is returned.
        /// </summary>
        public  bool GetDataAtPointTriL( CVector p, out double vx)
        {
            double dx = (p.x - X0) / DDX;
            double dy = (p.y - Y0) / DDY;
            double dz = (p.z - Z0) / DDZ;

            int i = (int)dx;
            int j = (int)dy;
            int k = (int)dz;

            if (i < 0 || i >= mRx || j < 0 || j >= mRy || k < 0 || k >= mRz)
            {
                vx = 0.0;
                return false;
            }

            if (i >= Rx - 1)
            {
                i = Rx - 2;
                dx = 1.0;
            }
            else
                dx -= i;

            if (j >= Ry - 1)
            {
                j = Ry - 2;
                dy = 1.0;
            }
            else
                dy -= j;

            if (k >= Rz - 1)
            {
                k = Rz - 2;
                dz = 1.0;
            }
            else
            {
                dz -= k;
            }

            double dxc = 1.0 - dx;
            double dyc = 1.0 - dy;
            double dzc = 1.0 - dz;

            int vcubefirst = k * mRxy + j * mRx + i;
            double res_d0a = Data[vcubefirst] * dxc + Data[vcubefirst + 1] * dx;
            double res_d0b = Data[vcubefirst + mRx] * dxc + Data[vcubefirst + mRx + 1] * dx;
            double res_d0c = Data[vcubefirst + mRxy] * dxc + Data[vcubefirst + mRxy + 1] * dx;
            double res_d0d = Data[vcubefirst + mRx + mRxy] * dxc + Data[vcubefirst + mRx + mRxy + 1] * dx;

            res_d0a = res_d0a * dyc + res_d0b * dy;
            res_d0c = res_d0c * dyc + res_d0d * dy;

            vx = res_d0a * dzc + res_d0c * dz;

            return true;
        }

        /// <summary>
        /// World-space version of GetDataAtNormalizedCoordinatesPeriodic. The position is converted
        /// to grid units with X0 and DDX, then wrapped with a period of R-1 cells on each axis, so
        /// out-of-range points wrap instead of failing and true is returned.
        /// </summary>
        public bool GetDataAtPointTriLPeriodic(CVector p, out double vx)
        {
            double tx = (p.x - X0) / DDX;
            double ty = (p.y - Y0) / DDY;
            double tz = (p.z - Z0) / DDZ;

            int i = ((int)Math.Floor(tx)) % (Rx -1);
            if (i < 0)
                i += (Rx - 1);
            int j = ((int)Math.Floor(ty)) % (Ry - 1);
            if (j < 0)
                j += (Ry - 1);
            int k = ((int)Math.Floor( tz)) % (Rz - 1);
            if (k < 0)
                k += (Rz - 1);

            tx -=  Math.Floor(tx);
            ty -=  Math.Floor(ty);
            tz -= Math.Floor(tz);

            int ip = (i + 1) % Rx;
            int jp = (j + 1) % Ry;
            int kp = (k + 1) % Rz;

            double t_nx = 1.0 - tx;
            double t_ny = 1.0 - ty;
            double t_nz = 1.0 - tz;

            double res_d0a = Data[k * mRxy + j * mRx + i] * t_nx + Data[k * mRxy + j * mRx + ip] * tx;
            double res_d0b = Data[k * mRxy + jp * mRx + i] * t_nx + Data[k * mRxy + jp * mRx + ip] * tx;

            double res_d0c = Data[kp * mRxy + j * mRx + i] * t_nx + Data[kp * mRxy + j * mRx + ip] * tx;
            double res_d0d = Data[kp * mRxy + jp * mRx + i] * t_nx + Data[kp * mRxy + jp * mRx + ip] * tx;

            res_d0a = res_d0a * t_ny + res_d0b * ty;
            res_d0c = res_d0c * t_ny + res_d0d * ty;

            vx = res_d0a * t_nz + res_d0c * tz;

            return true;
        }

    }
}
