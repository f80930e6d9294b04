using System;
using MonolithLib;

namespace MonolithCore
{
    /// <summary>
    /// Makes the kernel mask of a kernel filter from its half-sizes along x, y and z. Providers are
    /// registered as prototypes and picked by GUID.
    /// </summary>
    public abstract class KernelProviderBase : VoxelObject
    {
        public abstract KernelMask CreateKernel(int _sizeX, int _sizeY, int _sizeZ);
    }

    /// <summary>
    /// Every voxel within the half-sizes counts with weight 1; the multiplier averages them, so a
    /// weighted sum over the box is its mean.
    /// </summary>
    public class BoxKernelProvider : KernelProviderBase
    {
        public override Guid GUID { get { return new Guid("{3B0C5E2A-7F41-4C8D-9A36-1E5D2B7C9F04}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Box"; } }
        public override string Description { get { return "box kernel"; } }

        public override KernelMask CreateKernel(int _sizeX, int _sizeY, int _sizeZ)
        {
            int sx = Math.Max(_sizeX, 0);
            int sy = Math.Max(_sizeY, 0);
            int sz = Math.Max(_sizeZ, 0);
            KernelMask k = new KernelMask();
            k.Mask = new KernelVoxel[(2 * sx + 1) * (2 * sy + 1) * (2 * sz + 1)];
            int n = 0;
            for (int kk = -sz; kk <= sz; kk++)
                for (int jj = -sy; jj <= sy; jj++)
                    for (int ii = -sx; ii <= sx; ii++)
                        k.Mask[n++] = new KernelVoxel(ii, jj, kk, 1.0);
            k.Multiplier = 1.0 / k.Mask.Length;
            return k;
        }
    }
}
