/*
 * Stores one value of type T per voxel of a 3-D grid in a flat array, with x varying fastest.
 * SetResolution is the single place that fixes the grid size: it reallocates Data and derives the
 * normalized spacing 1/(r-1), so along each axis the first voxel sits at 0 and the last at 1. When
 * the channel is linked to a VoxelImage, its geometry properties and point lookups use that image
 * and its change notifications reach it; unlinked, they fall back to a unit cube. Subclasses
 * supply interpolation at normalized coordinates and the Create factory, which Clone and
 * CopyResampledTo depend on.
 */
using System;
using CGeometrica;
using CSerializer;

namespace   MonolithLib
{
    /// <summary>
    /// Flat index of voxel (i,j,k) is k*Rxy + j*Rx + i; every getter, setter and loop below follows
    /// this layout.
    /// </summary>
    public abstract class VoxelChannelBase<T> : ICFileSerializable, IDisposable
    {
        /// <summary>
        /// Owning image, possibly null; when set, geometry comes from it and VoxelsChanged is
        /// forwarded to it.
        /// </summary>
        protected VoxelImage VoxelImageObject;

        // channel - scalar value
        protected string channelType = VoxelImageLayout.SHAPECHANNEL;

        // voxel resolution (x,y,z)
        [CFileSerializableAttr]
        protected int mRx;

        /// <summary>
        /// Derived from the three resolutions and not serialized; SetResolution and DeSerialize
        /// recompute both.
        /// </summary>
        protected int mRTotal;
        protected int mRxy;
        [CFileSerializableAttr]
        protected int mRy;
        [CFileSerializableAttr]
        protected int mRz;
        /// <summary>
        /// Holds RTotal values once a resolution has been set; the one-element initial array is
        /// replaced by the first effective SetResolution.
        /// </summary>
        [CFileSerializableAttr]
        public T[] Data = new T[1]; // scalar channel - values consist of 1 x 1 x 1

        /// <summary>
        /// Normalized spacing per axis, for example rx = 5 gives 0.25, so voxel 4 lies at 1.0.
        /// </summary>
        protected double ddx = 1.0;
        protected double ddy = 1.0;
        protected double ddz = 1.0;

        /// <summary>
        /// Coordinates are normalized 0..1 grid positions, as CopyResampledTo passes index times
        /// spacing.
        /// </summary>
        public abstract T GetDataAtNormalizedCoordinates(double nx, double ny, double nz);

        /// <summary>
        /// Must return a fresh instance of the concrete type; Clone fills it through CopyTo.
        /// </summary>
        public abstract VoxelChannelBase<T> Create();

        /// <summary>
        /// Starts at 2x2x2, the smallest grid for which 1/(r-1) is finite on every axis.
        /// </summary>
        public VoxelChannelBase(string _channeltype)
        {
            channelType = _channeltype;
            SetResolution(2, 2, 2);
            // VoxelsChanged is virtual, so a subclass override runs here before the subclass
            // constructor body.
            VoxelsChanged();
        }

        [CFileSerializableAttr]
        public string ChannelType
        {
            get => channelType;
            set => channelType = value;
        }
        /// <summary>
        /// A null _data leaves the resolution at zero and Data at its one-element array, because
        /// CopyFrom returns before SetResolution.
        /// </summary>
        public VoxelChannelBase(T[] _data, int _rx, int _ry, int _rz)
        {
            CopyFrom(_data, _rx, _ry, _rz);
            VoxelsChanged();
        }

        /// <summary>
        /// Takes its size from the image; a null image gives an unlinked 2x2x2 channel.
        /// </summary>
        public VoxelChannelBase(VoxelImage _vb)
        {
            VoxelImageObject = _vb;
            if (_vb != null)
                SetResolution(_vb.Rx, _vb.Ry, _vb.Rz);
            else
                SetResolution(2, 2, 2);
            VoxelsChanged();
        }

        public VoxelChannelBase(int _rx, int _ry, int _rz)
        {
            SetResolution(_rx, _ry, _rz);
            VoxelsChanged();
        }

        #region region identical to voxelimage    

        /// <summary>
        /// Unlinked defaults describe the unit cube: origin 0, far corner 1, center 0.5.
        /// </summary>
        public CVector Center
        {
            get
            {
                if (VoxelImageObject == null)
                    return new CVector(0.5, 0.5, 0.5);
                else
                    return VoxelImageObject.Center;
            }
        }
        public double X0
        {
            get
            {
                if (VoxelImageObject == null)
                    return 0.0;
                else
                    return VoxelImageObject.X0;
            }
        }
        public double Y0
        {
            get
            {
                if (VoxelImageObject == null)
                    return 0.0;
                else
                    return VoxelImageObject.Y0;
            }
        }
        public double Z0
        {
            get
            {
                if (VoxelImageObject == null)
                    return 0.0;
                else
                    return VoxelImageObject.Z0;
            }
        }
        public double X1
        {
            get
            {
                if (VoxelImageObject == null)
                    return 1.0;
                else
                    return VoxelImageObject.X1;
            }
        }
        public double Y1
        {
            get
            {
                if (VoxelImageObject == null)
                    return 1.0;
                else
                    return VoxelImageObject.Y1;
            }
        }
        public double Z1
        {
            get
            {
                if (VoxelImageObject == null)
                    return 1.0;
                else
                    return VoxelImageObject.Z1;
            }
        }

        /// <summary>
        /// Unlinked, the world spacing equals the normalized spacing because the cube has extent 1.
        /// </summary>
        public double DDX
        {
            get
            {
                if (VoxelImageObject == null)
                    return ddx;
                else
                    return VoxelImageObject.DDX;
            }
        }
        public double DDY
        {
            get
            {
                if (VoxelImageObject == null)
                    return ddy;
                else
                    return VoxelImageObject.DDY;
            }
        }
        public double DDZ
        {
            get
            {
                if (VoxelImageObject == null)
                    return ddz;
                else
                    return VoxelImageObject.DDZ;
            }
        }
        public CVector P0
        {
            get
            {
                if (VoxelImageObject == null)
                    return new CVector(0.0, 0.0, 0.0);
                else
                    return VoxelImageObject.P0;
            }
        }
        public CVector P1
        {
            get
            {
                if (VoxelImageObject == null)
                    return new CVector(1.0, 1.0, 1.0);
                else
                    return VoxelImageObject.P1;
            }
        }
        /// <summary>
        /// Unlinked extent of the unit cube along each axis.
        /// </summary>
        public CVector DP
        {
            get
            {
                if (VoxelImageObject == null)
                    return new CVector(1.0, 1.0, 1.0);
                else
                    return VoxelImageObject.DP;
            }
        }
        public CVector DDP
        {
            get
            {
                if (VoxelImageObject == null)
                    return new CVector(ddx, ddy, ddz);
                else
                    return VoxelImageObject.DDP;
            }
        }

        #endregion


        #region Serialization
        /// <summary>
        /// The base adds nothing beyond the attributed fields.
        /// </summary>
        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }
        /// <summary>
        /// Rebuilds the derived sizes and spacings from mRx, mRy and mRz, which must already hold
        /// the serialized values; Data is not reallocated here.
        /// </summary>
        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null)
                return;
            mRxy = mRx * mRy;
            mRTotal = mRx * mRy * mRz;
            ddx = 1.0 / (mRx - 1.0);
            ddy = 1.0 / (mRy - 1.0);
            ddz = 1.0 / (mRz - 1.0);
        }
        #endregion

        public virtual void VoxelsChanged()
        {
            if (VoxelImageObject != null)
                VoxelImageObject.VoxelsChanged();
        }

        // VoxelChannelBase<T> members
        public virtual VoxelChannelBase<T> Clone(VoxelImage _vb, bool copyChannelType)
        {
            // The clone is linked to _vb rather than to this channel's image, and its size is not
            // checked against _vb.
            VoxelChannelBase<T> vd = Create();

            CopyTo(vd, copyChannelType );
            vd.VoxelImageObject = _vb;
            return vd;
        }

        public virtual VoxelChannelBase<T> Clone()
        {
            VoxelChannelBase<T> vd = Create();
            CopyTo(vd,true);
            // Unlike Clone(VoxelImage, bool), this keeps the link to the same owning image. The
            // other overload links the clone to its _vb argument instead.
            vd.VoxelImageObject = VoxelImageObject;
            return vd;
        }

        // copy data to vd
        public void CopyTo(VoxelChannelBase<T> vd, bool copyChannelType)
        {
            // SetResolution reallocates vd.Data only if its size differs, so the copy below always
            // fits exactly; earlier values in vd are overwritten.
            vd.SetResolution(Rx, Ry, Rz);
            if (copyChannelType)
                vd.ChannelType = ChannelType;
            Array.Copy(Data, vd.Data, Data.Length);
        }

        // resample data to fit vd
        public void CopyResampledTo(VoxelChannelBase<T> vd, bool copyChannelType)
        {
            // Same size needs no interpolation, so values are copied exactly.
            if (vd.Rx == Rx && vd.Ry == Ry && vd.Rz == Rz)
            {
                CopyTo(vd, copyChannelType);
                return;
            }

            if (copyChannelType)
                vd.ChannelType = ChannelType;

            int i0;
            int j0;
            int k0;
            // The target keeps its own resolution; only its values are replaced.
            int Rxd = vd.mRx;
            int Ryd = vd.mRy;
            int Rzd = vd.mRz;
            int iRxdyd = Rxd * Ryd;
            int Rxyz = Rxd * Ryd * Rzd;
            T[] vdd = vd.Data;

            // The pre-decrement visits flat indices from Rxyz-1 down to 0 and stops after 0.
            while (-1 != --Rxyz)
            {
                // Splits the flat index back into i,j,k; for a 2x2x2 target, index 7 gives k0 =
                // 7/4 = 1, j0 = (7%4)/2 = 1, i0 = 7%2 = 1, sampled at (1,1,1).
                k0 = Rxyz / iRxdyd;
                j0 = (Rxyz % iRxdyd) / Rxd;
                i0 = (Rxyz % Rxd);

                // interpolate
                vdd[Rxyz] = GetDataAtNormalizedCoordinates(i0 * vd.ddx, j0 * vd.ddy, k0 * vd.ddz);
            }
        }

        public bool CopyTo(T[,,] _dest)
        {
            // _dest is indexed [x,y,z], and each of its lengths must equal Rx, Ry and Rz.
            if (_dest.GetLength(0) != Rx || _dest.GetLength(1) != Ry || _dest.GetLength(2) != Rz)
                return false;
            // Copied voxel by voxel, since the source is 1-D and the destination is 3-D. This
            // path only returns false when the sizes do not match.
            for (int k = 0; k < Rz; ++k)
                for (int j = 0; j < Ry; ++j)
                    for (int i = 0; i < Rx; ++i)
                        _dest[i, j, k] = D(i, j, k);
            return true;
        }

        /// <summary>
        /// Copies exactly rx*ry*rz values; extra source values are ignored, and a shorter _src
        /// makes Array.Copy throw.
        /// </summary>
        public void CopyFrom(T[] _src, int rx, int ry, int rz)
        {
            if (_src == null)
                return;

            SetResolution(rx, ry, rz);

            Array.Copy(_src, Data, Data.Length);
        }

        public int Rx
        {
            get
            {
                return mRx;
            }
        }

        public int RTotal
        {
            get
            {
                return mRTotal;
            }
        }
        public int Rxy
        {
            get
            {
                return mRxy;
            }
        }

        public int Ry
        {
            get
            {
                return mRy;
            }
        }

        public int Rz
        {
            get
            {
                return mRz;
            }
        }


        #region //*********************************** CUBE GETTERS ************************

        // return channel value at int index, clamped to the boundary
        public T DClamp(int i, int j, int k)
        {
            // Each axis is clamped on its own, for example i = -3 reads column 0 and i = Rx+2
            // reads column Rx-1.
            return Data[((k >= mRz) ? (mRz - 1) : ((k < 0) ? 0 : k)) * mRxy + ((j >= mRy) ? (mRy - 1) : ((j < 0) ? 0 : j)) * mRx + ((i >= mRx) ? (mRx - 1) : ((i < 0) ? 0 : i))];
        }

        // return channel value at int index, wrapped around the resolution
        public T DWrap(int i, int j, int k)
        {
            // The % operator keeps the sign of its operand, so the resolution is added and the
            // remainder taken again to fold negative indices into range as well.
            return Data[(((k % mRz) + mRz) % mRz) * mRxy + (((j % mRy) + mRy) % mRy) * mRx + (((i % mRx) + mRx) % mRx)];
        }

        // return channel value at int index without boundary check
        public T D(int i, int j, int k)
        {
            // An out-of-row index spills into a neighbour, for example i = Rx reads (0, j+1, k);
            // only indices beyond the whole array throw.
            return Data[k * mRxy + j * mRx + i];
        }
        #endregion

        #region //*********************************** CUBE SETTERS ************************

        // set voxel value without boundary check
        public void D(int i, int j, int k, T v)
        {
            // Uses the same unchecked layout as the getter.
            Data[k * mRxy + j * mRx + i] = v;
        }

        #endregion

        // set the voxel resolution (x,y,z) and reserve memory for data 
        public void SetResolution(int rx, int ry, int rz)
        {
            // Existing values are discarded rather than resampled, and notification happens only
            // when the size actually changes; because the fields start at zero, a first call with
            // 0,0,0 changes nothing.
            if ((rx != Rx) || (ry != Ry) || (rz != Rz))
            {
                mRx = rx;
                mRy = ry;
                mRz = rz;
                mRxy = rx * ry;
                mRTotal = rx * ry * rz;
                ddx = 1.0 / (rx - 1.0);
                ddy = 1.0 / (ry - 1.0);
                ddz = 1.0 / (rz - 1.0);
                Data = new T[mRTotal];
                VoxelsChanged();
            }
        }

        /// <summary>
        /// Writes mRTotal entries, then notifies once.
        /// </summary>
        public void Fill(T d)
        {
            for (int i = 0; i < mRTotal; ++i)
            {
                Data[i] = d;
            }
            VoxelsChanged();
        }
        public void SetBoundaryValuesTo(T val)
        {
            // Loop order matches the layout, so iterator always equals k*Rxy + j*Rx + i; in a
            // 3x3x3 grid only index 13, the center, stays untouched.
            int iterator = 0;
            for (int k = 0; k < Rz; ++k)
                for (int j = 0; j < Ry; ++j)
                    for (int i = 0; i < Rx; ++i)
                    {
                        if (i == 0 || i == (Rx - 1) || j == 0 || j == (Ry - 1) || k == 0 || k == (Rz - 1))
                            Data[iterator] = val;
                        ++iterator;
                    }
            VoxelsChanged();
        }

        #region //*********************************** POINT related stuff ************************

        // return point coordinates in uniform grid at i,j,k
        public CVector GetPointAt(int i, int j, int k)
        {
            // Linked, the image gives world coordinates; unlinked, the result is in normalized
            // units.
            if (VoxelImageObject != null)
                return VoxelImageObject.GetPointAt(i, j, k);
            else
                return new CVector(i * ddx, j * ddy, k * ddz);
        }

        // return point coordinates in uniform grid at i,j,k
        public CVector GetNormPointAt(int i, int j, int k)
        {
            // Always normalized, even when an image is linked.
            return new CVector(i * ddx, j * ddy, k * ddz);
        }

        // return value at point using nearest voxel
        public bool GetDataAtPointNN(ref CVoxelData1C<T> vx)
        {
            // Converts world position to fractional index, for example X0 = 0, DDX = 0.25, x = 0.6
            // gives di = 2.4 and then i = floor(2.9) = 2.
            vx.di = (vx.x - X0) / DDX;
            vx.dj = (vx.y - Y0) / DDY;
            vx.dk = (vx.z - Z0) / DDZ;

            // Rounding to the nearest integer picks the nearest voxel; positions more than half a
            // voxel below the origin map to a negative index and fail the range check.
            vx.i = (int)Math.Floor(vx.di + 0.5);
            vx.j = (int)Math.Floor(vx.dj + 0.5);
            vx.k = (int)Math.Floor(vx.dk + 0.5);

            if (vx.i < 0 || vx.i >= Rx ||
                vx.j < 0 || vx.j >= Ry ||
                vx.k < 0 || vx.k >= Rz)
                return false;
            // Flat index in the same k*Rxy + j*Rx + i layout.
            vx.v = Data[vx.i + vx.j * mRx + vx.k * mRxy];
            return true;

        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Guards against running the release step twice.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dropping the array releases it to the garbage collector; afterwards any
                    // access to Data fails with a null reference.
                    if (Data != null)
                        Data = null;
                }
                disposed = true;
            }
        }
        #endregion

    };
}
