using System;

namespace MonolithLib
{
    /// <summary>
    /// How VoxelChannel.ApplyNormalization treats values: Cap clamps them to [Min, Max]; otherwise
    /// Normalize remaps them linearly onto [Min, Max], around zero when Symmetric.
    /// </summary>
    public class NormalizationParams
    {
        public bool Cap = false;
        public bool Normalize = false;
        public bool Symmetric = false;
        public double Min = 0.0;
        public double Max = 1.0;
    }
}
