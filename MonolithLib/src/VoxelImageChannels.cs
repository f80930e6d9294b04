/*
 * Stores 3D scalar grids as a flat Double array in x-fastest order and offers indexed, clamped and
 * wrapped access, value remapping, gradients, resampling and sampling at world or normalized
 * positions by nearest-voxel, trilinear or periodic trilinear rules. A channel may be bound to a
 * VoxelImage, which then supplies origin, extent and spacing and receives the change notice from
 * VoxelsChanged; unbound channels use the unit cube and their own spacing. SetResolution must run
 * before Data is written, because a change of resolution replaces the array and recomputes the
 * cached products and spacings that every index expression uses. The generic vector channel
 * repeats the sampling rules for element types that interpolate themselves, with CVector and
 * symmetric tensor specializations.
 */
using System;
using System.IO;
using CSerializer;
using CGeometrica;
using SyneRia;

namespace MonolithLib
{
    #region Channel Based

    /// <summary>
    ///  A channel of 3D data (a 3D image if you will).
    /// </summary>
    public class VoxelChannelOld : ICFileSerializable
    {
        /// <summary>
        /// Owning image, or null. When set, the origin, extent and spacing properties and
        /// GetPointAt read from it, and VoxelsChanged forwards to it.
        /// </summary>
        protected VoxelImage VoxelImageObject;

        /// <summary>
        /// Data
        /// </summary>
        [CFileSerializableAttr]
        public Double[] Data = new double[1];

        /// <summary>
        /// Fallback spacing for unbound channels, recomputed as 1/(R-1) by SetResolution and
        /// DeSerialize so that sample R-1 lands on 1.0; with Rx = 5 it is 0.25.
        /// </summary>
        protected Double ddx = 1;
        protected Double ddy = 1;
        protected Double ddz = 1;

        /// <summary>
        /// Only the three resolutions, the data and the channel type carry the serialization
        /// attribute; mRxy and mRTotal are derived from them.
        /// </summary>
        [CFileSerializableAttr]
        protected int mRx;
        /// <summary>
        /// Cached mRx*mRy*mRz, the loop bound of the bulk operations; kept in step with the
        /// resolutions by SetResolution and DeSerialize.
        /// </summary>
        protected int mRTotal;
        /// <summary>
        /// Cached mRx*mRy, the stride between z slices in every index expression.
        /// </summary>
        protected int mRxy;
        [CFileSerializableAttr]
        protected int mRy;
        [CFileSerializableAttr]
        protected int mRz;

        /// <summary>
        /// Default channel type, kept by every constructor except the one taking a type string,
        /// unless CopyTo or a setter replaces it.
        /// </summary>
        string channelType = VoxelImageLayout.SHAPECHANNEL;
        [CFileSerializableAttr]
        public String ChannelType
        {
            get { return channelType; }
            set { channelType = value; }
        }
        /// <summary>
        /// Starts as a 2x2x2 grid of zeros, the smallest grid the interpolation code can address
        /// without reading past Data.
        /// </summary>
        public VoxelChannelOld(String _channeltype)
        {
            channelType = _channeltype;
            SetResolution(2, 2, 2);
            VoxelsChanged();
        }

        /// <summary>
        /// Builds an unbound channel from a flat array; _data must hold at least _rx*_ry*_rz values
        /// or the copy in CopyFrom throws.
        /// </summary>
        public VoxelChannelOld(Double[] _data, int _rx, int _ry, int _rz)
        {
            CopyFrom(_data, _rx, _ry, _rz);
            VoxelsChanged();
        }

        /// <summary>
        /// Takes its resolution from the image when one is given, so the grid matches the image it
        /// belongs to; a null image gives a 2x2x2 grid.
        /// </summary>
        public VoxelChannelOld(VoxelImage _vb)
        {
            VoxelImageObject = _vb;
            if (_vb != null)
            {
                SetResolution(_vb.Rx, _vb.Ry, _vb.Rz);
            }
            else
            {
                SetResolution(2, 2, 2);
            }
            VoxelsChanged();
        }
        public VoxelChannelOld(int _rx, int _ry, int _rz)
        {
            SetResolution(_rx, _ry, _rz);
            VoxelsChanged();
        }
        /// <summary>
        /// The origin and extent properties fall back to the unit cube [0,1] on each axis when no
        /// image is bound.
        /// </summary>
        public Double X0
        {
            get
            {
                if (VoxelImageObject == null)
                    return 0;
                return VoxelImageObject.X0;
            }
        }
        public Double Y0
        {
            get
            {
                if (VoxelImageObject == null)
                    return 0;
                return VoxelImageObject.Y0;
            }
        }
        public Double Z0
        {
            get
            {
                if (VoxelImageObject == null)
                    return 0;
                return VoxelImageObject.Z0;
            }
        }
        public Double X1
        {
            get
            {
                if (VoxelImageObject == null)
                    return 1;
                return VoxelImageObject.X1;
            }
        }
        public Double Y1
        {
            get
            {
                if (VoxelImageObject == null)
                    return 1;
                return VoxelImageObject.Y1;
            }
        }
        public Double Z1
        {
            get
            {
                if (VoxelImageObject == null)
                    return 1;
                return VoxelImageObject.Z1;
            }
        }

        /// <summary>
        /// Spacing between samples along x, in the image's units when bound and in normalized units
        /// otherwise.
        /// </summary>
        public Double DDX
        {
            get
            {
                if (VoxelImageObject == null)
                    return ddx;
                return VoxelImageObject.DDX;
            }
        }
        public Double DDY
        {
            get
            {
                if (VoxelImageObject == null)
                    return ddy;
                return VoxelImageObject.DDY;
            }
        }
        public Double DDZ
        {
            get
            {
                if (VoxelImageObject == null)
                    return ddz;
                return VoxelImageObject.DDZ;
            }
        }

        #region File Serialization
        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        /// <summary>
        /// Rebuilds the values not stored with the data from the loaded resolutions, so indexing
        /// and sampling work right after loading.
        /// </summary>
        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null)
                return;

            mRxy = mRx * mRy;
            mRTotal = mRx * mRy * mRz;

            ddx = 1.0 / (Double)(mRx - 1.0);
            ddy = 1.0 / (Double)(mRy - 1.0);
            ddz = 1.0 / (Double)(mRz - 1.0);
        }
        #endregion

        #region Access / Clone
        /// <summary>
        /// Call after arbitrary changes to Data.<br/>
        /// For example - normailzation
        /// </summary>
        public virtual void VoxelsChanged()
        {
            if (VoxelImageObject != null)
                VoxelImageObject.VoxelsChanged();
        }

        /// <summary>
        /// The new channel is bound to _vb and may first take _vb's resolution, but CopyTo then
        /// resets it to this channel's resolution before copying the values.
        /// </summary>
        public virtual VoxelChannelOld Clone(VoxelImage _vb, bool copyChannelType)
        {
            VoxelChannelOld vd = new VoxelChannelOld(_vb);
            CopyTo(vd, copyChannelType);
            return vd;
        }

        /// <summary>
        /// SetResolution keeps vd's array when the sizes already match, so the copy overwrites in
        /// place; otherwise vd gets a new array sized to this channel.
        /// </summary>
        public void CopyTo(VoxelChannelOld vd, bool copyChannelType)
        {
            vd.SetResolution(Rx, Ry, Rz);
            if (copyChannelType)
                vd.ChannelType = ChannelType;

            Array.Copy(Data, vd.Data, Data.Length);
        }

        /// <summary>
        /// Unlike CopyTo, the target keeps its own resolution; each target voxel is filled by
        /// trilinear sampling of this channel at the same normalized position.
        /// </summary>
        public void CopyResampledTo(VoxelChannelOld vd, bool copyChannelType)
        {
            if (vd.Rx == Rx && vd.Ry == Ry && vd.Rz == Rz)
            {
                CopyTo(vd, copyChannelType);
                return;
            }
            if (copyChannelType)
                vd.ChannelType = ChannelType;

            // The target's fields are read directly, so vd's spacing must reflect its current
            // resolution.
            int x_RES = vd.mRx;
            int y_RES = vd.mRy;
            int z_RES = vd.mRz;
            int xy = x_RES * y_RES;
            int xyz = x_RES * y_RES * z_RES;
            int x, y, z;
            Double[] D = vd.Data;

            // Walks the flat target index from the last voxel down to 0 and splits it into x, y,
            // z. With a 3x3x3 target, xyz = 14 gives z = 1, y = 1, x = 2, sampled at normalized
            // (1.0, 0.5, 0.5).
            while ((xyz--) != 0)
            {
                z = xyz / xy;
                y = (xyz % (xy)) / x_RES;
                x = (xyz % (x_RES));
                D[xyz] = GetDataAtNormalizedCoordinates(x * vd.ddx, y * vd.ddy, z * vd.ddz);
            }
        }
        /// <summary>
        /// Fills a [x,y,z] array from the flat data; a shape mismatch returns false before anything
        /// is written.
        /// </summary>
        public Boolean CopyTo(Double[,,] _dest)
        {
            if (_dest.GetLength(0) != Rx || _dest.GetLength(1) != Ry || _dest.GetLength(2) != Rz)
                return false;

            int c = 0;
            for (int k = 0; k < Rz; k++)
                for (int j = 0; j < Ry; j++)
                    for (int i = 0; i < Rx; i++)
                        _dest[i, j, k] = Data[c++];
            return true;
        }
        /// <summary>
        /// A null source leaves the channel unchanged. Exactly Rx*Ry*Rz values are copied from the
        /// front of _src.
        /// </summary>
        public void CopyFrom(Double[] _src, int rx, int ry, int rz)
        {
            if (_src == null)
                return;
            SetResolution(rx, ry, rz);

            Array.Copy(_src, Data, Data.Length);
        }

        #endregion

        #region Data acces

        public int Rx
        {
            get { return mRx; }
        }

        /// <summary>
        /// Total voxel count, used as the loop bound by the bulk operations.
        /// </summary>
        public int RTotal
        {
            get { return mRTotal; }
        }

        public int Rxy
        {
            get { return mRxy; }
        }

        public int Ry
        {
            get { return mRy; }
        }

        public int Rz
        {
            get { return mRz; }
        }

        /// <summary>
        /// Clamped data access
        /// </summary>
        public Double DClamp(int i, int j, int k)
        {
            // Each index is clamped into its range before flattening, so requests outside the grid
            // return the nearest edge voxel; D(-3, 0, 0) reads voxel (0, 0, 0).
            return Data[
                (k < 0 ? 0 : k >= mRz ? mRz - 1 : k) * mRxy +
                (j < 0 ? 0 : j >= mRy ? mRy - 1 : j) * mRx +
                (i < 0 ? 0 : i >= mRx ? mRx - 1 : i)];
        }

        /// <summary>
        /// Wrapped data access
        /// </summary>
        public Double DWrap(int i, int j, int k)
        {
            // The C# remainder keeps the sign of a negative index, so the resolution is added and
            // the remainder taken again to wrap negative indices as well.
            return Data[
                ((((k % mRz) + mRz) % mRz) * mRxy) +
                ((((j % mRy) + mRy) % mRy) * mRx) +
                (((i % mRx) + mRx) % mRx)];
        }

        /// <summary>
        /// Data access
        /// </summary>
        public Double D(int i, int j, int k)
        {
            // Unchecked flat index k*Rxy + j*Rx + i. With Rx = 4 and Ry = 3, voxel (1, 2, 1) is at
            // 12 + 8 + 1 = 21; out-of-range indices may alias another voxel or throw.
            return Data[k * mRxy + j * mRx + i];
        }
        /// <summary>
        /// Data access
        /// </summary>
        public void D(int i, int j, int k, Double v)
        {
            Data[k * mRxy + j * mRx + i] = v;
        }
        /// <summary>
        /// Data access
        /// </summary>
        public Double Dadd(int i, int j, int k, Double v)
        {
            // Adds v in place and returns the stored sum; these in-place helpers do not call
            // VoxelsChanged.
            Double d = Data[k * mRxy + j * mRx + i] + v;
            Data[k * mRxy + j * mRx + i] = d;
            return d;
        }
        /// <summary>
        /// Data access
        /// </summary>
        public Double Dmul(int i, int j, int k, Double v)
        {
            // Scales the voxel by v in place and returns the new value.
            Double d = Data[k * mRxy + j * mRx + i] * v;
            Data[k * mRxy + j * mRx + i] = d;
            return d;
        }
        /// <summary>
        /// Data access
        /// </summary>
        public Double Dmin(int i, int j, int k, Double v)
        {
            // Lowers the voxel to v when v is smaller, returning the stored result.
            Double d = Math.Min(Data[k * mRxy + j * mRx + i], v);
            Data[k * mRxy + j * mRx + i] = d;
            return d;
        }
        #endregion

        /// <summary>
        /// Inverts channel data in the range of 0 to 1
        /// </summary>
        public void Invert()
        {
            // Applies 1 - v to every value; values outside 0..1 are mirrored the same way, so 1.5
            // becomes -0.5.
            for (int i = 0; i < mRTotal; i++)
                Data[i] = 1.0 - Data[i];

            VoxelsChanged();
        }
        /// <summary>
        /// Clamp all values to be within the given range
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void Clamp(Double min = 0, Double max = 1)
        {
            // The bounds are used as given; CapValues does the same job but first sorts its two
            // bounds.
            for (int i = 0; i < mRTotal; i++)
            {
                if (Data[i] < min)
                    Data[i] = min;
                else if (Data[i] > max)
                    Data[i] = max;
            }

            VoxelsChanged();
        }

        /// <summary>
        /// Writes zero into each voxel on the six outer faces of the grid, using a running flat
        /// index that follows the same x-fastest loop order.
        /// </summary>
        public void SetBoundaryToZero()
        {
            int i = 0;
            for (int z = 0; z < Rz; z++)
                for (int y = 0; y < Ry; y++)
                    for (int x = 0; x < Rx; x++)
                    {
                        if (x == 0 || y == 0 || z == 0 || x == Rx - 1 || y == Ry - 1 || z == Rz - 1)
                            Data[i] = 0.0;
                        i++;
                    }
        }

        /// <summary>
        /// Capping takes precedence over normalizing; when neither flag is set the data is left as
        /// it is.
        /// </summary>
        public void ApplyNormalization(NormalizationParams _params)
        {
            if (_params.Cap)
                CapValues(_params.Min, _params.Max);
            else
                if (_params.Normalize)
                ReMapValues(_params.Symmetric, _params.Min, _params.Max);
        }
        /// <summary>
        /// Normalizes channel values to be between 0.0 and 1.0
        /// </summary>
        public void NormalizeValues(Boolean _symmetric)
        {
            // Both branches remap to the range 0..1 and differ only in whether the source range is
            // made symmetric about zero first.
            if (_symmetric)
                ReMapValues(true, 0, 1);
            else
                ReMapValues(false, 0, 1);
        }

        /// <summary>
        /// Scans every voxel once. With no voxels the outputs stay at Double.MaxValue and
        /// Double.MinValue.
        /// </summary>
        public void ComputeMinMax(out Double _min, out Double _max)
        {
            _min = Double.MaxValue;
            _max = Double.MinValue;
            for (int i = 0; i < mRTotal; i++)
            {
                if (_min > Data[i]) _min = Data[i];
                if (_max < Data[i]) _max = Data[i];
            }
        }

        /// <summary>
        /// Normalizes channel values to be between -1.0 and 1.0
        /// </summary>
        public void ReMapValues(Boolean _symmetric, Double _targetMin = -1, Double _targetMax = 1)
        {
            //Get Min/Max Values
            Double _min = Double.MaxValue, _max = Double.MinValue;
            // Maps the data's own range linearly onto the target range, so the smallest value
            // becomes _targetMin and the largest _targetMax.
            ComputeMinMax(out _min, out _max);
            //Check for symmetric
            if (_symmetric)
            {
                // The symmetric case widens the source range to [-m, m] with m the largest
                // magnitude, so zero maps to the middle of the target. With min -2, max 4 and
                // target 0..1, the range becomes [-4, 4] and -2 maps to 0.25.
                _max = Math.Max(Math.Abs(_min), Math.Abs(_max));
                _min = -_max;
            }
            //Compute ranges
            Double _minmax = _max - _min;
            if (_minmax != 0.0)
            {
                // With min 2, max 6 and target -1..1 the factor is 0.5, so the value 4 maps to -1
                // + 2*0.5 = 0.
                Double _mT = _targetMax - _targetMin;
                Double _mTD = _mT  / _minmax;
                //Normalize
                for (int i = 0; i < mRTotal; i++)
                    Data[i] = _targetMin + (Data[i] - _min) * _mTD;
            }
            else
            {
                // A constant channel cannot be stretched: values below 0 become _targetMin, values
                // above 1 become _targetMax, and values within 0..1 are left unchanged.
                if (_min < 0)
                    Fill(_targetMin);
                else if (_min > 1)
                    Fill(_targetMax);
            }

            VoxelsChanged();
        }
        public void CapValues(Double _min = -1, Double _max = 1)
        {
            // The bounds may be passed in either order; they are sorted before each value is
            // limited to them.
            Double _mi = Math.Min(_min, _max);
            Double _ma = Math.Max(_min, _max);

            for (int i = 0; i < mRTotal; ++i)
            {
                if (_mi > Data[i])
                    Data[i] = _mi;
                if (_ma < Data[i])
                    Data[i] = _ma;
            }

            VoxelsChanged();
        }

        /// <summary>
        /// Sets the Resolution of this channel
        /// </summary>
        public void SetResolution(int rx, int ry, int rz)
        {
            // Nothing changes when the resolution is the same, so the current data survives.
            // Otherwise the derived sizes and spacings are recomputed and Data becomes a new
            // zero-filled array, and the old values are lost.
            if (rx != Rx || ry != Ry || rz != Rz)
            {
                mRx = rx; mRy = ry; mRz = rz;
                mRxy = rx * ry;
                mRTotal = rx * ry * rz;
                ddx = 1.0 / (Double)(rx - 1.0);
                ddy = 1.0 / (Double)(ry - 1.0);
                ddz = 1.0 / (Double)(rz - 1.0);
                Data = new Double[mRTotal];
                VoxelsChanged();
            }
        }

        /// <summary>
        /// Sets every voxel to d and then reports the change.
        /// </summary>
        public void Fill(Double d)
        {
            for (int i = 0; i < mRTotal; ++i) Data[i] = d;
            VoxelsChanged();
        }

        /// <summary>
        /// Calculates the gradient at the specified integer index
        /// </summary>
        public CVector GetGradientAt(int i, int j, int k)
        {
            // Central differences of neighbouring samples; at a grid face the missing neighbour is
            // replaced by the voxel itself, giving a one-sided difference there.
            int c = k * mRxy + j * mRx + i;
            CVector g = new CVector(
                Data[(i < mRx - 1) ? c + 1 : c] - Data[(i > 0) ? c - 1 : c],
                Data[(j < mRy - 1) ? c + mRx : c] - Data[(j > 0) ? c - mRx : c],
                Data[(k < mRz - 1) ? c + mRxy : c] - Data[(k > 0) ? c - mRxy : c]);
            // Unbound channels return the raw differences in sample units, without division by any
            // spacing.
            if (VoxelImageObject == null)
                return g;
            // Inside the grid the difference spans two samples and is divided by twice the spacing.
            // With values 1 and 3 around the sample and DDX = 0.5, this gives 2.
            g.x = g.x / (((i > 0 && i < mRx - 1) ? 2 : 1) * DDX);
            g.y = g.y / (((j > 0 && j < mRy - 1) ? 2 : 1) * DDY);
            g.z = g.z / (((k > 0 && k < mRz - 1) ? 2 : 1) * DDZ);
            return g;
        }

        /// <summary>
        /// Fills g in the same x-fastest order as Data; an array that is null or shorter than Data
        /// is left untouched.
        /// </summary>
        public void ComputeGradientField(CVector[] g)
        {
            if (g == null || g.Length < Data.Length)
                return;
            int c = 0;
            for (int k = 0; k < Rz; k++)
                for (int j = 0; j < Ry; j++)
                    for (int i = 0; i < Rx; i++)
                    {
                        g[c] = GetGradientAt(i, j, k);
                        c++;
                    }
        }

        #region Get data at normalized coordinates
        /// <summary>
        /// Coordinates run 0..1 across the grid, and the result is trilinear interpolation of the
        /// eight surrounding samples. With Rx = 5 and nx = 0.6, x = 2.4 gives cell 2 with weight
        /// 0.4 on sample 3.
        /// </summary>
        public Double GetDataAtNormalizedCoordinates(Double nx, Double ny, Double nz)
        {
            Double x = nx * (Rx - 1);
            Double y = ny * (Ry - 1);
            Double z = nz * (Rz - 1);

            int ix = (int)x;
            int iy = (int)y;
            int iz = (int)z;

            // Negative coordinates select cell 0; the fraction is still computed from the
            // unclamped x below.
            if (ix < 0)
                ix = 0;
            if (iy < 0)
                iy = 0;
            if (iz < 0)
                iz = 0;
            // At or past the last sample the cell moves back to the last full cell and the
            // fraction becomes 1, so nx = 1 with Rx = 5 returns sample 4 exactly while the +1
            // offsets stay inside the array.
            if (ix >= Rx - 1)
            {
                ix = Rx - 2;
                x = 1.0;
            }
            else
                x = x - ix;
            if (iy >= Ry - 1)
            {
                iy = Ry - 2;
                y = 1.0;
            }
            else
                y = y - iy;
            if (iz >= Rz - 1)
            {
                iz = Rz - 2;
                z = 1.0;
            }
            else
                z = z - iz;

            Double _x = 1.0 - x;
            Double _y = 1.0 - y;
            Double _z = 1.0 - z;

            // Interpolates along x on the four cell edges, then along y, then along z.
            int zadd = iz * mRxy + iy * mRx + ix;
            Double xy00 = (Data[zadd] * _x + Data[zadd + 1] * x);
            Double xy10 = (Data[zadd + mRx] * _x + Data[zadd + mRx + 1] * x);
            Double xy01 = (Data[zadd + mRxy] * _x + Data[zadd + mRxy + 1] * x);
            Double xy11 = (Data[zadd + mRxy + mRx] * _x + Data[zadd + mRxy + mRx + 1] * x);
            xy00 = xy00 * _y + xy10 * y;
            xy01 = xy01 * _y + xy11 * y;
            return xy00 * _z + xy01 * z;
        }
        #endregion

        /// <summary>
        /// Sets the six outer faces of the grid to val and then reports the change.
        /// </summary>
        public void SetBoundaryValuesTo(Double val)
        {
            int i = 0;
            for (int k = 0; k < Rz; k++)
                for (int j = 0; j < Ry; j++)
                    for (int l = 0; l < Rx; l++)
                    {
                        if (l == 0 || l == Rx - 1 || j == 0 || j == Ry - 1 || k == 0 || k == Rz - 1)
                            Data[i] = val;
                        i++;
                    }
            VoxelsChanged();
        }

        #region Triliniear interpolation sampling

        /// <summary>
        /// Converts the world position to fractional voxel indices using the origin and spacing,
        /// and stores both the fractional and integer indices in vx for the caller.
        /// </summary>
        public Boolean GetDataAtPointNN(ref CVoxelData1C<Double> vx)
        {
            vx.di = (vx.x - X0) / DDX;
            vx.dj = (vx.y - Y0) / DDY;
            vx.dk = (vx.z - Z0) / DDZ;
            // Rounding picks the nearest voxel; positions more than half a voxel below the origin
            // get a negative index and are refused.
            vx.i = (int)Math.Floor(vx.di + 0.5);
            vx.j = (int)Math.Floor(vx.dj + 0.5);
            vx.k = (int)Math.Floor(vx.dk + 0.5);
            // Positions outside the grid return false and leave vx.v unchanged.
            if (vx.i < 0 || vx.i >= Rx || vx.j < 0 || vx.j >= Ry || vx.k < 0 || vx.k >= Rz)
                return false;

            vx.v=Data[vx.i +vx.j*mRx +vx.k*mRxy];
            return true;
        }

        /// <summary>
        /// Truncates to the cell index and refuses positions whose cell lies outside the grid; on
        /// success vx.di, vx.dj and vx.dk are left holding the fractions within the cell.
        /// </summary>
        public Boolean GetDataAtPointTriL(ref CVoxelData1C<Double> vx)
        {
            vx.di = (vx.x - X0) / DDX;
            vx.dj = (vx.y - Y0) / DDY;
            vx.dk = (vx.z - Z0) / DDZ;
            vx.i = (int)vx.di;
            vx.j = (int)vx.dj;
            vx.k = (int)vx.dk;

            if (vx.i < 0 || vx.i >= Rx || vx.j < 0 || vx.j >= Ry || vx.k < 0 || vx.k >= Rz)
                return false;

            // Positions on the last sample use the last full cell with fraction 1, as in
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
                vx.dk -= vx.k;

            Double _x = 1.0 - vx.di;
            Double _y = 1.0 - vx.dj;
            Double _z = 1.0 - vx.dk;
            Double xy00, xy10, xy01, xy11, _xy00, _xy01;

            int zadd = vx.k * mRxy + vx.j * mRx + vx.i;
            xy00 = (Data[zadd] * _x + Data[zadd + 1] * vx.di);
            xy10 = (Data[zadd + mRx] * _x + Data[zadd + mRx + 1] * vx.di);
            xy01 = (Data[zadd + mRxy] * _x + Data[zadd + mRxy + 1] * vx.di);
            xy11 = (Data[zadd + mRxy + mRx] * _x + Data[zadd + mRxy + mRx + 1] * vx.di);
            _xy00 = xy00 * _y + xy10 * vx.dj;
            _xy01 = xy01 * _y + xy11 * vx.dj;
            vx.v = _xy00 * _z + _xy01 * vx.dk;
            return true;
        }

        /// <summary>
        /// Bound channels delegate to the image; unbound ones place sample i at i/(Rx-1) in the
        /// unit cube.
        /// </summary>
        public CVector GetPointAt(int i, int j, int k)
        {
            if (VoxelImageObject != null)
                return VoxelImageObject.GetPointAt(i, j, k);

            return new CVector(i * ddx, j * ddy, k * ddz);
        }

        /// <summary>
        /// Always uses the channel's own normalized spacing, even when an image is bound.
        /// </summary>
        public CVector GetNormPointAt(int i, int j, int k)
        {
            return new CVector(i * ddx, j * ddy, k * ddz);
        }

        /// <summary>
        /// Same as the other overload but with an explicit origin p0 and spacing ddp instead of the
        /// channel's or image's.
        /// </summary>
        public Boolean GetDataAtPointTriL(ref CVoxelData1C<Double> vx, CVector p0, CVector ddp)
        {
            vx.di = (vx.x - p0.x) / ddp.x;
            vx.dj = (vx.y - p0.y) / ddp.y;
            vx.dk = (vx.z - p0.z) / ddp.z;
            vx.i = (int)vx.di;
            vx.j = (int)vx.dj;
            vx.k = (int)vx.dk;
            if (vx.i < 0 || vx.i >= Rx || vx.j < 0 || vx.j >= Ry || vx.k < 0 || vx.k >= Rz)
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
                vx.dk -= vx.k;

            Double _x = 1.0 - vx.di;
            Double _y = 1.0 - vx.dj;
            Double _z = 1.0 - vx.dk;
            Double xy00, xy10, xy01, xy11, _xy00, _xy01;

            int zadd = vx.k * mRxy + vx.j * mRx + vx.i;
            xy00 = (Data[zadd] * _x + Data[zadd + 1] * vx.di);
            xy10 = (Data[zadd + mRx] * _x + Data[zadd + mRx + 1] * vx.di);
            xy01 = (Data[zadd + mRxy] * _x + Data[zadd + mRxy + 1] * vx.di);
            xy11 = (Data[zadd + mRxy + mRx] * _x + Data[zadd + mRxy + mRx + 1] * vx.di);
            _xy00 = xy00 * _y + xy10 * vx.dj;
            _xy01 = xy01 * _y + xy11 * vx.dj;
            vx.v = _xy00 * _z + _xy01 * vx.dk;
            return true;
        }

        /// <summary>
        /// Returns 0 and false for positions outside the grid, otherwise the trilinear value at
        /// world position p.
        /// </summary>
        public Boolean GetDataAtPointTriL(CVector p,out Double vx)
        {
            Double x = (p.x - X0) / DDX;
            Double y = (p.y - Y0) / DDY;
            Double z = (p.z - Z0) / DDZ;
            int ix = (int)x;
            int iy = (int)y;
            int iz = (int)z;

            if (ix < 0 || ix >= Rx || iy < 0 || iy >= Ry || iz < 0 || iz >= Rz)
            {
                vx = 0;
                return false;
            }

            if (ix >= Rx - 1)
            {
                ix = Rx - 2;
                x = 1.0;
            }
            else
                x = x - ix;
            if (iy >= Ry - 1)
            {
                iy = Ry - 2;
                y = 1.0;
            }
            else
                y = y - iy;
            if (iz >= Rz - 1)
            {
                iz = Rz - 2;
                z = 1.0;
            }
            else
                z = z - iz;

            Double _x = 1.0 - x;
            Double _y = 1.0 - y;
            Double _z = 1.0 - z;
            Double xy00, xy10, xy01, xy11, _xy00, _xy01;

            int zadd = iz * mRxy + iy * mRx + ix;
            xy00 = (Data[zadd] * _x + Data[zadd + 1] * x);
            xy10 = (Data[zadd + mRx] * _x + Data[zadd + mRx + 1] * x);
            xy01 = (Data[zadd + mRxy] * _x + Data[zadd + mRxy + 1] * x);
            xy11 = (Data[zadd + mRx + mRxy] * _x + Data[zadd + mRx + mRxy + 1] * x);
            _xy00 = xy00 * _y + xy10 * y;
            _xy01 = xy01 * _y + xy11 * y;
            vx = _xy00 * _z + _xy01 * z;
            return true;
        }

        /// <summary>
        /// Treats the grid as periodic with period R-1 samples per axis, so the last sample plays
        /// the part of the first. With Rx = 5, x = -0.5 wraps to cell 3 with fraction 0.5, and x =
        /// 4.2 wraps to cell 0 with fraction 0.2.
        /// </summary>
        public Boolean GetDataAtPointTriLPeriodic(CVector p, out Double vx)
        {
            Double x = (p.x - X0) / DDX;
            Double y = (p.y - Y0) / DDY;
            Double z = (p.z - Z0) / DDZ;
            int ix = ((int)Math.Floor(x)) % (Rx - 1);
            if (ix < 0) ix += (Rx - 1);
            int iy = ((int)Math.Floor(y)) % (Ry - 1);
            if (iy < 0) iy += (Ry - 1);
            int iz = ((int)Math.Floor(z)) % (Rz - 1);
            if (iz < 0) iz += (Rz - 1);

            // Floor keeps the fraction in [0,1) for negative positions as well.
            x -= Math.Floor(x);
            y -= Math.Floor(y);
            z -= Math.Floor(z);

            // Since the cell index is at most R-2, the next index is at most R-1 and stays inside
            // the grid.
            int ix2 = (ix + 1) % Rx;
            int iy2 = (iy + 1) % Ry;
            int iz2 = (iz + 1) % Rz;

            Double _x = 1.0 - x;
            Double _y = 1.0 - y;
            Double _z = 1.0 - z;
            Double xy00, xy10, xy01, xy11;

            xy00 = Data[iz * mRxy + iy * mRx + ix] * _x + Data[iz * mRxy + iy * mRx + ix2] * x;
            xy10 = Data[iz * mRxy + iy2 * mRx + ix] * _x + Data[iz * mRxy + iy2 * mRx + ix2] * x;
            xy01 = Data[iz2 * mRxy + iy * mRx + ix] * _x + Data[iz2 * mRxy + iy * mRx + ix2] * x;
            xy11 = Data[iz2 * mRxy + iy2 * mRx + ix] * _x + Data[iz2 * mRxy + iy2 * mRx + ix2] * x;
            xy00 = xy00 * _y + xy10 * y;
            xy01 = xy01 * _y + xy11 * y;
            vx = xy00 * _z + xy01 * z;
            return true;
        }
        #endregion
    }
    #endregion

    #region 3D vector fields

    /// <summary>
    /// Element-generic counterpart of the scalar channel; storage, resolution and indexing come
    /// from VoxelChannelBase&lt;T&gt;, and interpolation is left to T's TrilinearInterpolation,
    /// which receives eight corner values and three fractions.
    /// </summary>
    public class VoxelChannelVectorGeneric<T>: VoxelChannelBase<T> where T : IVectorField<T>, new()
    {
        public VoxelChannelVectorGeneric(String _channeltype) : base(_channeltype) { }

        public VoxelChannelVectorGeneric(T[] _data, int _rx, int _ry, int _rz): base(_data, _rx, _ry, _rz) { }

        public VoxelChannelVectorGeneric(VoxelImage _vb): base(_vb) { }

        public VoxelChannelVectorGeneric(int _rx, int _ry, int _rz) : base(_rx, _ry, _rz) { }

        #region File Serialization
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null)
                return;

            base.DeSerialize(_parent);
        }
        #endregion

        #region virtual ovverider
        /// <summary>
        /// Call after arbitrary changes to Data.<br/>
        /// For example - normailzation
        /// </summary>
        public override void VoxelsChanged()
        {
        }
        #endregion

        #region Get data at normalized coordinates
        /// <summary>
        /// Builds a fresh T and fills it through the ref overload, so each call returns its own
        /// value.
        /// </summary>
        public override T GetDataAtNormalizedCoordinates(double nx, double ny, double nz)
        {
            T ret = new T();
            GetDataAtNormalizedCoordinates(nx, ny, nz, ref ret);
            return ret;
        }
        /// <summary>
        /// Returns a new channel of the same element type and channel type.
        /// </summary>
        public override VoxelChannelBase<T> Create()
        {
            return new VoxelChannelVectorGeneric<T>(ChannelType);
        }
        /// <summary>
        /// Uses the same cell and fraction rules as the scalar version and hands the eight corners
        /// to T, x-fastest, then y, then z.
        /// </summary>
        public void GetDataAtNormalizedCoordinates(Double nx, Double ny, Double nz, ref T result)
        {
            Double x = nx * (Rx - 1);
            Double y = ny * (Ry - 1);
            Double z = nz * (Rz - 1);

            int ix = (int)x;
            int iy = (int)y;
            int iz = (int)z;

            if (ix < 0)
                ix = 0;
            if (iy < 0)
                iy = 0;
            if (iz < 0)
                iz = 0;
            if (ix >= Rx - 1)
            {
                ix = Rx - 2;
                x = 1.0;
            }
            else
                x = x - ix;
            if (iy >= Ry - 1)
            {
                iy = Ry - 2;
                y = 1.0;
            }
            else
                y = y - iy;
            if (iz >= Rz - 1)
            {
                iz = Rz - 2;
                z = 1.0;
            }
            else
                z = z - iz;

            int zadd = iz * mRxy + iy * mRx + ix;

            result.TrilinearInterpolation(
                Data[zadd], Data[zadd + 1], Data[zadd + mRx], Data[zadd + mRx + 1],
                Data[zadd + mRxy], Data[zadd + mRxy + 1], Data[zadd + mRxy + mRx], Data[zadd + mRxy + mRx + 1],
                x, y, z);
        }
        #endregion
        #region Triliniear interpolation sampling
        /// <summary>
        /// Returns false and leaves result untouched for positions outside the grid; otherwise
        /// result receives the interpolated value at world position p.
        /// </summary>
        public bool GetDataAtPointTriL(CVector p, ref T result)
        {
            Double x = ( p.x - X0) / DDX;
            Double y = ( p.y - Y0) / DDY;
            Double z = ( p.z - Z0) / DDZ;
            int ix = (int)x;
            int iy = (int)y;
            int iz = (int)z;

            if (ix < 0 || ix >= Rx || iy < 0 || iy >= Ry || iz < 0 || iz >= Rz)
                return false;

            if (ix >= Rx - 1)
            {
                ix = Rx - 2;
                x = 1.0;
            }
            else
                x = x - ix;
            if (iy >= Ry - 1)
            {
                iy = Ry - 2;
                y = 1.0;
            }
            else
                y = y - iy;
            if (iz >= Rz - 1)
            {
                iz = Rz - 2;
                z = 1.0;
            }
            else
                z = z - iz;

            int zadd = iz * mRxy + iy * mRx + ix;

            result.TrilinearInterpolation(
                Data[zadd], Data[zadd + 1], Data[zadd + mRx], Data[zadd + mRx + 1],
                Data[zadd + mRxy], Data[zadd + mRxy + 1], Data[zadd + mRxy + mRx], Data[zadd + mRxy + mRx + 1],
                x, y, z);
            return true;
        }

        /// <summary>
        /// Wraps positions with period R-1 per axis like the scalar periodic sampler and always
        /// returns true.
        /// </summary>
        public bool GetDataAtPointTriLPeriodic(CVector p, ref T result)
        {
            Double x = (p.x - X0) / DDX;
            Double y = (p.y - Y0) / DDY;
            Double z = (p.z - Z0) / DDZ;
            int ix = ((int)Math.Floor(x)) % (Rx - 1);
            if (ix < 0) ix += (Rx - 1);
            int iy = ((int)Math.Floor(y)) % (Ry - 1);
            if (iy < 0) iy += (Ry - 1);
            int iz = ((int)Math.Floor(z)) % (Rz - 1);
            if (iz < 0) iz += (Rz - 1);

            x -= Math.Floor(x);
            y -= Math.Floor(y);
            z -= Math.Floor(z);

            int ix2 = (ix + 1) % Rx;
            int iy2 = (iy + 1) % Ry;
            int iz2 = (iz + 1) % Rz;

            result.TrilinearInterpolation(
               Data[iz * mRxy + iy * mRx + ix], Data[iz * mRxy + iy * mRx + ix2], Data[iz * mRxy + iy2 * mRx + ix], Data[iz * mRxy + iy2 * mRx + ix2],
               Data[iz2 * mRxy + iy * mRx + ix], Data[iz2 * mRxy + iy * mRx + ix2], Data[iz2 * mRxy + iy2 * mRx + ix], Data[iz2 * mRxy + iy2 * mRx + ix2],
               x, y, z);
            return true;
        }
        #endregion
    }
    /// <summary>
    /// Field of CVector values, with helpers that split each vector into scalar channels.
    /// </summary>
    public class VoxelChannelVectorField : VoxelChannelVectorGeneric<CVector>
    {
        public VoxelChannelVectorField(String _channeltype): base(_channeltype) {}
        public VoxelChannelVectorField(CVector[] _data, int _rx, int _ry, int _rz): base(_data, _rx, _ry, _rz) {}
        public VoxelChannelVectorField(VoxelImage _vb) : base(_vb) { }
        public VoxelChannelVectorField(int _rx, int _ry, int _rz) : base(_rx, _ry, _rz) { }

        #region File Serialization
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null)
                return;

            base.DeSerialize(_parent);
        }
        #endregion

        public void NormalizeVectors()
        {
        }
        /// <summary>
        /// c is given this field's resolution first, so each flat index addresses the same voxel in
        /// both; a null c is ignored.
        /// </summary>
        public void VectorLength(VoxelChannel c)
        {
            if (c == null)
                return;
            c.SetResolution(mRx, mRy, mRz);
            for (int i = 0; i < mRTotal; i++)
                c.Data[i] = Data[i].Length;
        }
        /// <summary>
        /// As VectorLength but stores the squared length of each vector.
        /// </summary>
        public void VectorLengthSquared(VoxelChannel c)
        {
            if (c == null)
                return;
            c.SetResolution(mRx, mRy, mRz);
            for (int i = 0; i < mRTotal; i++)
                c.Data[i] = Data[i].LengthSquared;
        }
        /// <summary>
        /// Writes the x, y and z components into three channels of matching resolution; nothing is
        /// written unless all three are non-null.
        /// </summary>
        public void SplitField(VoxelChannel cx, VoxelChannel cy, VoxelChannel cz)
        {
            if (cx == null || cy == null || cz == null)
                return;
            cx.SetResolution(mRx, mRy, mRz);
            cy.SetResolution(mRx, mRy, mRz);
            cz.SetResolution(mRx, mRy, mRz);
            for (int i = 0; i < mRTotal; i++)
            {
                cx.Data[i] = Data[i].x;
                cy.Data[i] = Data[i].y;
                cz.Data[i] = Data[i].z;
            }
        }

    }
    /// <summary>
    /// Field of symmetric 3D tensors, which adds only serialization pass-throughs to the generic
    /// vector channel.
    /// </summary>
    public class VoxelChannelTensorField3DSym : VoxelChannelVectorGeneric<TensorSym3D>
    {
        public VoxelChannelTensorField3DSym(String _channeltype) : base(_channeltype) { }
        public VoxelChannelTensorField3DSym(TensorSym3D[] _data, int _rx, int _ry, int _rz) : base(_data, _rx, _ry, _rz) { }
        public VoxelChannelTensorField3DSym(VoxelImage _vb) : base(_vb) { }
        public VoxelChannelTensorField3DSym(int _rx, int _ry, int _rz) : base(_rx, _ry, _rz) { }
        #region File Serialization
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null)
                return;

            base.DeSerialize(_parent);
        }
        #endregion
    }
    #endregion
}
