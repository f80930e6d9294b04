/*
 * Rescales or clamps each source sample by passing it to a ValueRangeSettings object, then
 * composes the result into the destination. The settings are serialized and default to a custom
 * range of -1 to 1. The constructor subscribes to their PropertyChanged event, so any edit to the
 * settings triggers FilterUpdate. The UI places the settings object directly into a
 * ContentControl.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using MonolithLib;
using CSerializer;
using WPFControlExtensions;

namespace MonolithCore
{
    public class VoxelNormalize : VoxelChannelFilter
    {
        [CFileSerializableAttr]
        protected ValueRangeSettings imageRenormalizationSettings = new ValueRangeSettings(-1, 1, ValueRangeSettings.VALUERANGETYPE.CUSTOM, true);
        public VoxelNormalize()
        {
            // The subscription is made once, on the settings instance created with the field.
            imageRenormalizationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(imageRenormalizationSettings_PropertyChanged);
        }

        void imageRenormalizationSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FilterUpdate();
        }
        public override Guid GUID { get { return new Guid("{3D54B881-6CB1-4023-8DF7-D93101B9DE8B}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Normalize"; } }
        public override string Description { get { return "Normalize or clamp field values"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.CHANNELTRANSFORM; } }
        public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionCopy(); } }
        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            System.Windows.Controls.ContentControl cc = new System.Windows.Controls.ContentControl();
            
            // The settings object itself becomes the content, so its presentation depends on
            // whatever template WPF resolves for that type.
            cc.Content = imageRenormalizationSettings;
            uiContext.AddControl(cc, false);
            return true;
        }
        public ValueRangeSettings ImageRenormalizationSettings
        {
            get { return imageRenormalizationSettings; }
        }
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;
            double[] data_dst = _dst.Data;
            VoxelCompositionFunction composite = _f == null ? VoxelCompositionFunction.Copy : _f;
            if (_mask != null)
            {
                double[] data_mask = _mask.Data;
                // ApplyToSample receives the whole source channel and an index rather than a
                // single value, so the source must hold at least _dst.RTotal samples.
                for (int i = 0; i < _dst.RTotal; i++) data_dst[i] = composite.Apply(imageRenormalizationSettings.ApplyToSample(_src,i), data_dst[i], data_mask[i]);
            }
            else
            {
                // This is the same per-sample mapping as the masked branch, composed without a
                // mask.
                for (int i = 0; i < _dst.RTotal; i++) data_dst[i] = composite.Apply(imageRenormalizationSettings.ApplyToSample(_src,i), data_dst[i]);
            }
            _dst.VoxelsChanged();
        }
        public override BitmapImage Icon
        {
            get
            {
                return WPFHelper.GetImageFromResource("Resources/tool_normalize.png", "MonolithCore");
            }
        }
    }
}
