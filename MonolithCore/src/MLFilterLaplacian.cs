/*
 * Runs LaplacianFilter on the source channel into a temporary channel and normalizes that channel
 * with NormalizeValues(false). It then blends the result into the destination voxel by voxel
 * through a composition function, defaulting to Copy, with an optional mask. It has no settings of
 * its own beyond the base controls.
 */
using CSerializer;
using MonolithLib;
using System;
using System.Windows.Media.Imaging;
using WPFControlExtensions;

namespace MonolithCore
{
    public class MLFilterLaplacian : VoxelChannelFilter
    {
        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName { get { return "Laplacian"; } }
        public override string Description { get { return "Laplacian Filter"; } }

        public override Guid GUID
        {
            get { return new Guid("{28972582-B6F0-4852-ADB8-68E880EEBCB1}"); }
        }

        public override string CategoryName
        {
            get { return TOOLCATEGORIES.FILTER; }
        }

        public override bool BuildUI(UICreationContext uiContext)
        {
            //base controls
            base.BuildUI(uiContext);
            return true;
        }

        /// <summary>
        /// Does nothing if either channel is null. The source channel is read only through
        /// LaplacianFilter; every write lands in temp and then in _dst.
        /// </summary>
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            var dst = _dst.Data;
            VoxelChannel temp = GetTempChannel(_src);
            _src.LaplacianFilter(temp);
            // Normalization happens before composition, so the composition function sees the
            // rescaled Laplacian rather than its raw values.
            temp.NormalizeValues(false);
            var src = temp.Data;
            var f = _f == null ? VoxelCompositionFunction.Copy : _f;

            if (_mask != null)
            {
                var msk = _mask.Data;
                // The loop runs to _dst.RTotal and indexes temp and the mask the same way, so both
                // must hold at least that many values.
                for (int n = 0; n < _dst.RTotal; n++)
                {
                    dst[n] = f.Apply(src[n], dst[n], msk[n]);
                }
            }
            else
            {
                for (int n = 0; n < _dst.RTotal; n++)
                {
                    dst[n] = f.Apply(src[n], dst[n]);
                }
            }
            _dst.VoxelsChanged();
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_laplacian.png", "MonolithCore"); }
        }
    }
}
