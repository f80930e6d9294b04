using System;

namespace MonolithLib
{
    /// <summary>
    /// One entry of a kernel mask: the offset (ii, jj, kk) from the centre voxel and its weight v.
    /// </summary>
    public struct KernelVoxel
    {
        public int ii, jj, kk;
        public double v;

        public KernelVoxel(int _ii, int _jj, int _kk, double _v)
        {
            ii = _ii;
            jj = _jj;
            kk = _kk;
            v = _v;
        }
    }

    /// <summary>
    /// A sparse 3D kernel: the weighted offsets a filter visits around each voxel, and the factor
    /// the weighted sum is scaled by.
    /// </summary>
    public class KernelMask
    {
        public KernelVoxel[] Mask = new KernelVoxel[0];
        public double Multiplier = 1.0;
    }
}
