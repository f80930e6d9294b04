using System;

namespace MonolithLib
{
    /// <summary>
    /// Merges a new value into an existing destination value. With a mask the result is blended
    /// toward the old value by the mask weight: weight 1 gives the full result, weight 0 keeps the
    /// destination.
    /// </summary>
    public abstract class VoxelCompositionFunction : VObjectNotifySerializeBase
    {
        public static readonly VoxelCompositionFunction Copy = new VoxelCompositionFunctionCopy();
        public static readonly VoxelCompositionFunction Add = new VoxelCompositionFunctionAdd();

        public abstract double Apply(double _src, double _dst);

        public virtual double Apply(double _src, double _dst, double _mask)
        {
            return _dst + (Apply(_src, _dst) - _dst) * _mask;
        }

        /// <summary>
        /// Composes the whole source channel into the destination voxel by voxel. The channels and
        /// the mask share the destination's flat layout.
        /// </summary>
        public virtual void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask)
        {
            double[] s = _src.Data;
            double[] d = _dst.Data;
            if (_mask != null)
            {
                double[] m = _mask.Data;
                for (int n = 0; n < _dst.RTotal; n++)
                    d[n] = Apply(s[n], d[n], m[n]);
            }
            else
            {
                for (int n = 0; n < _dst.RTotal; n++)
                    d[n] = Apply(s[n], d[n]);
            }
            _dst.VoxelsChanged();
        }
    }

    /// <summary>
    /// The new value replaces the destination.
    /// </summary>
    public class VoxelCompositionFunctionCopy : VoxelCompositionFunction
    {
        public override double Apply(double _src, double _dst)
        {
            return _src;
        }
    }

    /// <summary>
    /// The new value is added to the destination.
    /// </summary>
    public class VoxelCompositionFunctionAdd : VoxelCompositionFunction
    {
        public override double Apply(double _src, double _dst)
        {
            return _dst + _src;
        }
    }
}
