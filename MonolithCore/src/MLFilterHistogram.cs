/*
 * Remaps a voxel channel's values with a linear stretch whose output range comes from a histogram
 * of the source. Each Apply first rebuilds the histogram from the source channel. It then maps the
 * interval [NewMin, NewMax] onto the histogram's [HMin, HMax] and clamps the result to that range.
 * The NewMin and NewMax setters bound each value against the other and against the histogram's
 * limits, then trigger FilterUpdate. The UI control edits these properties through data binding to
 * the filter itself.
 */
using System;
using MonolithLib;
using WPFControlExtensions;
using CSerializer;
using System.Windows.Media.Imaging;
using System.Windows;

namespace MonolithCore
{
    public class MLHistogram : VoxelHistogram
    {
        public MLHistogram() : base() { }
    }

    public class MLFilterHistogram : VoxelChannelFilter
    {
        /// <summary>
        /// Serialized ends of the source interval that Apply stretches onto [HMin, HMax]. They
        /// default to -1 and 1 until a setter clamps them.
        /// </summary>
        [CFileSerializableAttr]
        double newmin = -1;
        [CFileSerializableAttr]
        double newmax = 1;
        MLHistogram histogram = new MLHistogram();
        public MLFilterHistogram() { }
        public override Guid GUID { get { return new Guid("{A35E97B5-50BD-427C-973C-F9D8654CF3BA}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName{ get{ return "Histogram";}}
        public override string Description { get { return "Histogram Adjustment";} }
        public override VoxelCompositionFunction DefaultCompositionFunction{ get{ return new VoxelCompositionFunctionCopy();} }
        public override string CategoryName { get { return TOOLCATEGORIES.CHANNELTRANSFORM; } }
        public override bool HasUI { get { return true; } }

        public double NewMin
        {
            get { return newmin; }
            set
            {
                // The value is first capped at newmax and then raised to HMin of the histogram as
                // last built, so HMin wins when the two limits conflict.
                newmin = value;
                if (newmin > newmax) newmin = newmax;
                if (newmin < histogram.HMin) newmin = histogram.HMin;
                FilterUpdate();
                NotifyPropertyChanged("NewMin");
            }
        }
        public double NewMax
        {
            get { return newmax; }
            set
            {
                // This mirrors NewMin: the value is floored at newmin and then capped at HMax, so
                // HMax wins on conflict.
                newmax = value;
                if (newmax < newmin) newmax = newmin;
                if (newmax > histogram.HMax) newmax = histogram.HMax;
                FilterUpdate();
                NotifyPropertyChanged("NewMax");
            }
        }
        public MLHistogram Histogram
        {
            get{return histogram;}
            set{
                histogram = value;
                NotifyPropertyChanged("Histogram");
            }
        }

        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            MLHistrogramControl hc = new MLHistrogramControl();
            // Binding the control to the filter itself lets it read and write NewMin, NewMax and
            // Histogram directly.
            hc.DataContext = this;
            uiContext.AddControl(hc, false);
            hc.MinWidth = 150;
            return true;
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;
            double[] data_dst = _dst.Data;
            double[] data_src = _src.Data;
            VoxelCompositionFunction composite = _f == null ? VoxelCompositionFunction.Copy : _f;

            // The histogram is rebuilt on every Apply, so HMin and HMax follow the current source
            // data, and the setters bound against these latest values.
            histogram.Build(_src, 128);

            double hmin = histogram.HMin;
            double hmax = histogram.HMax;
            double renormf = newmax - newmin;
            // A zero-width interval leaves renormf at 0, so every voxel's v becomes 0 and is then
            // clamped into [HMin, HMax].
            if (renormf != 0) renormf = 1.0 / renormf;

            if (_mask != null)
            {
                double[] data_mask = _mask.Data;
                // Source and mask are indexed with the same i as the destination, so each of them
                // must hold at least _dst.RTotal values.
                for (int i = 0; i < _dst.RTotal; i++)
                {
                    // The formula maps newmin to hmin and newmax to hmax. For example, with hmin
                    // 0, hmax 1, newmin 0.25 and newmax 0.75, a source value of 0.5 gives (0 -
                    // 0.25 + 0.5) * 2 = 0.5, and 0.9 gives 1.3, which the clamp then cuts to 1.
                    double v = (hmin * newmax - hmax * newmin + hmax * data_src[i] - hmin * data_src[i]) * renormf;
                    if (v < hmin) v = hmin;
                    else if (v > hmax) v = hmax;
                    data_dst[i] = composite.Apply(v, data_dst[i], data_mask[i]);
                }
            }
            else
            {
                for (int i = 0; i < _dst.RTotal; i++)
                {
                    double v = (hmin * newmax - hmax * newmin + hmax * data_src[i] - hmin * data_src[i]) * renormf;
                    if (v < hmin) v = hmin;
                    else if (v > hmax) v = hmax;
                    data_dst[i] = composite.Apply(v, data_dst[i]);
                }
            }
            _dst.VoxelsChanged();
        }
        public override BitmapImage Icon
        {
            get
            {
                return WPFHelper.GetImageFromResource("Resources/tool_histogram.png", "MonolithCore");
            }
        }
    }
}
