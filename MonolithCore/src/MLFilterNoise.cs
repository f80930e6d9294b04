/*
 * Blends each destination voxel with a uniform random value and composes the result back into the
 * destination. Apply creates a new random generator from Seed on every call, so the same seed
 * gives the same noise sequence each time. Seed and Strength are serialized, and changing either
 * one triggers FilterUpdate.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CSerializer;
using MonolithLib;
using WPFControlExtensions;
using System.Windows.Media.Imaging;

namespace MonolithCore
{
    public class MLFilterNoise : VoxelChannelFilter
    {
        protected int seed;
        protected double strength = 0.25;
        public MLFilterNoise()
        {
            
        }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Noise"; } }
        public override Guid GUID { get { return new Guid("{CDDFBDF9-A9BB-4939-A70A-A874868041BA}"); } }
        public override string Description { get { return "Noise"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.NOISE; } }
        public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionCopy(); } }

        /// <summary>
        /// The serialization attribute sits on the properties here, not on the fields.
        /// </summary>
        [CFileSerializableAttr]
        public int Seed
        {
            get { return seed; }
            set { seed = value; FilterUpdate(); NotifyPropertyChanged("Seed"); }
        }
        [CFileSerializableAttr]
        public double Strength
        {
            get { return strength; }
            set { strength = value; FilterUpdate(); NotifyPropertyChanged("Strength"); }
        }
        
        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            uiContext.AddTextBoxEditableCommit(seed.ToString() , "Seed", "Seed", this, BindingMode.TwoWay, null);
            // The slider limits strength to the range 0 to 1, where the blend works as an
            // interpolation.
            uiContext.AddSliderWithText(strength, 0.0, 1.0, "Strength", "Strength", this, BindingMode.TwoWay, null);
            return true;
        }
        
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            // _src is only checked for null; the noise is blended with the existing destination
            // values instead.
            if (_dst == null || _src == null) return;
            double[] data_dst = _dst.Data;
            VoxelCompositionFunction composite = _f == null ? VoxelCompositionFunction.Copy : _f;


            // The generator is recreated on each Apply, so results are reproducible for a given
            // Seed and voxel count.
            Random r = new Random(Seed);


            // The blend is noise * strength + (1 - strength) * current. For example, with strength
            // 0.25, current value 0.8 and noise 0.4, the result is 0.1 + 0.6 = 0.7. Strength 0
            // leaves the value as it is, and strength 1 gives pure noise in [0, 1).
            double oneminStrength = 1 - strength;
            if (_mask != null)
            {
                double[] data_mask = _mask.Data;
                for (int i = 0; i < _dst.RTotal; i++)
                    data_dst[i] = composite.Apply(r.NextDouble() * strength + oneminStrength * data_dst[i], data_dst[i], data_mask[i]);
            }
            else
            {
                for (int i = 0; i < _dst.RTotal; i++)
                    data_dst[i] = composite.Apply(r.NextDouble() * strength + oneminStrength * data_dst[i], data_dst[i]);
            }
            _dst.VoxelsChanged();
        }

        public override BitmapImage Icon
        {
            get
            {
                return WPFHelper.GetImageFromResource("Resources/tool_noise.png", "MonolithCore");
            }
        }
    }
}
