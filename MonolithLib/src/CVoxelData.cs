using System;

namespace MonolithLib
{
    /// <summary>
    /// A sampling query into a VoxelImage. The caller sets x, y, z; the lookup fills the cell index
    /// (i, j, k), the fractions inside the cell (di, dj, dk) and one value per channel in v.
    /// </summary>
    public struct CVoxelData
    {
        public double x, y, z;
        public double di, dj, dk;
        public int i, j, k;
        public double[] v;

        public CVoxelData(int _channels)
        {
            x = y = z = 0;
            di = dj = dk = 0;
            i = j = k = 0;
            v = new double[_channels];
        }
    }

    /// <summary>
    /// A sampling query into a single channel: as CVoxelData, with one value of the channel's type.
    /// </summary>
    public struct CVoxelData1C<T>
    {
        public double x, y, z;
        public double di, dj, dk;
        public int i, j, k;
        public T v;
    }

    /// <summary>
    /// A voxel index.
    /// </summary>
    public struct Index3
    {
        public int i, j, k;
    }
}
