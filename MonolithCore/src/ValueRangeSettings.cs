using System;

using CSerializer;
using MonolithLib;

namespace MonolithCore
{
    /// <summary>
    /// How values are brought into the range [Min, Max] after a layer or filter computed them.
    /// Nothing is changed while IsActive is false.
    /// </summary>
    public class ValueRangeSettings : VObjectNotifySerializeBase
    {
        public enum VALUERANGETYPE
        {
            /// <summary>
            /// Values outside [Min, Max] are clamped to it.
            /// </summary>
            INTERVAL,
            /// <summary>
            /// The data range, widened to be symmetric around zero, is mapped onto [Min, Max].
            /// </summary>
            VALUERANGE_SYMMETRIC,
            /// <summary>
            /// The data range is mapped onto [Min, Max].
            /// </summary>
            CUSTOM,
            /// <summary>
            /// As CUSTOM, with the data range taken from the values as they are previewed.
            /// </summary>
            MINMAXPREVIEW
        }

        [CFileSerializableAttr]
        protected double min;
        [CFileSerializableAttr]
        protected double max;
        // Stored as its number, since the file format has no enum type.
        [CFileSerializableAttr]
        protected int rangeType;
        [CFileSerializableAttr]
        protected bool isActive;

        // Data range of the channel last sampled by ApplyToSample.
        private VoxelChannel sampledChannel = null;
        private double sampledMin;
        private double sampledMax;

        public ValueRangeSettings(double _min, double _max, VALUERANGETYPE _type)
            : this(_min, _max, _type, false)
        {
        }

        public ValueRangeSettings(double _min, double _max, VALUERANGETYPE _type, bool _isActive)
        {
            min = _min;
            max = _max;
            rangeType = (int)_type;
            isActive = _isActive;
        }

        public double Min
        {
            get { return min; }
            set { min = value; NotifyPropertyChanged("Min"); }
        }

        public double Max
        {
            get { return max; }
            set { max = value; NotifyPropertyChanged("Max"); }
        }

        public VALUERANGETYPE RangeType
        {
            get { return (VALUERANGETYPE)rangeType; }
            set { rangeType = (int)value; NotifyPropertyChanged("RangeType"); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; NotifyPropertyChanged("IsActive"); }
        }

        /// <summary>
        /// Applies the settings to every channel of the image.
        /// </summary>
        public void Apply(VoxelImage _image)
        {
            if (!isActive || _image == null)
                return;
            for (int i = 0; i < _image.ChannelCount; i++)
                Apply(_image.Channels[i]);
        }

        public void Apply(VoxelChannel _channel)
        {
            if (!isActive || _channel == null)
                return;

            if (RangeType == VALUERANGETYPE.INTERVAL)
            {
                _channel.CapValues(min, max);
                return;
            }

            _channel.ReMapValues(RangeType == VALUERANGETYPE.VALUERANGE_SYMMETRIC, min, max);
        }

        /// <summary>
        /// The value of voxel _i of _channel brought into the range. The channel's data range is
        /// taken when sampling starts at index 0 or moves to another channel.
        /// </summary>
        public double ApplyToSample(VoxelChannel _channel, int _i)
        {
            double v = _channel.Data[_i];
            if (!isActive)
                return v;

            if (RangeType == VALUERANGETYPE.INTERVAL)
            {
                double lo = Math.Min(min, max);
                double hi = Math.Max(min, max);
                if (v < lo) return lo;
                if (v > hi) return hi;
                return v;
            }

            if (_i == 0 || _channel != sampledChannel)
            {
                sampledChannel = _channel;
                _channel.ComputeMinMax(out sampledMin, out sampledMax);
            }

            double smin = sampledMin;
            double smax = sampledMax;
            if (RangeType == VALUERANGETYPE.VALUERANGE_SYMMETRIC)
            {
                smax = Math.Max(Math.Abs(smin), Math.Abs(smax));
                smin = -smax;
            }
            // A flat field keeps its value, as ReMapValues leaves a constant in [0,1].
            if (smax - smin == 0.0)
                return v;
            return min + (v - smin) * (max - min) / (smax - smin);
        }
    }
}
