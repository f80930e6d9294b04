namespace MonolithLib
{
    /// <summary>
    /// Switches a channel off: the destination keeps its value, and layers and filters skip a
    /// channel that has this function.
    /// </summary>
    public class VoxelCompositionFunctionDisabled : VoxelCompositionFunction
    {
        public override double Apply(double _src, double _dst)
        {
            return _dst;
        }

        public override double Apply(double _src, double _dst, double _mask)
        {
            return _dst;
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask)
        {
        }
    }
}
