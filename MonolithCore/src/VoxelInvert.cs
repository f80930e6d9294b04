/*
 * Writes 1 minus each source value into the destination through the composition function, with an
 * optional per-voxel mask. The filter has no settings of its own, so HasUI is false and BuildUI
 * adds nothing beyond the base controls.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using MonolithLib;
using CSerializer;
using WPFControlExtensions;

namespace MonolithCore
{
    public class VoxelInvert : VoxelChannelFilter
    {
        public VoxelInvert() { }
        public override Guid GUID { get { return new Guid("{F96CAC04-6B57-49A4-8BAE-2B12E2052A6A}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Invert"; } }
        public override string Description { get { return "Invert filter"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.CHANNELTRANSFORM; } }
        public override bool HasUI { get { return false; } }
        public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionCopy(); } }
        public override bool BuildUI(UICreationContext uiContext)
        {
            return base.BuildUI(uiContext);
        }
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;
            double[] data_dst = _dst.Data;
            double[] data_src = _src.Data;
            VoxelCompositionFunction composite = _f == null ? VoxelCompositionFunction.Copy : _f;
            if (_mask != null)
            {
                double[] data_mask = _mask.Data;
                // Source and mask are indexed by the destination's count, so both must hold at
                // least RTotal values.
                for (int i = 0; i < _dst.RTotal; i++) data_dst[i] = composite.Apply(1-data_src[i], data_dst[i], data_mask[i]);
            }
            else
            {
                // The result is not clamped. A source value of 0.3 becomes 0.7, and -1 becomes 2.
                for (int i = 0; i < _dst.RTotal; i++) data_dst[i] = composite.Apply(1-data_src[i], data_dst[i]);
            }
            // Apply calls VoxelsChanged once after all voxels are written.
            _dst.VoxelsChanged();
        }
        public override BitmapImage Icon
        {
            get
            {
                return WPFHelper.GetImageFromResource("Resources/tool_invert.png", "MonolithCore");
            }
        }
    }
}
