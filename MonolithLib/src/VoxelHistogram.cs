/*
 * Builds a normalized histogram of a voxel channel's data and exposes it, with its range and mean,
 * as bindable properties. Build refills the Values list so each bin holds the fraction of samples
 * in it. The property setters raise their own notifications, but Build writes the backing fields
 * directly and notifies once everything is computed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MonolithLib
{
    public class VoxelHistogram : INotifyPropertyChanged
    {
        /// <summary>
        /// The same list instance is kept across Build calls and refilled in place.
        /// </summary>
        private List<double> values = new List<double>();
        public List<double> Values
        {
            get { return values; }
        }

        private double min;
        public double Min
        {
            get { return min; }
            set 
            { 
                min = value;
                NotifyPropertyChanged("Min");
            }
        }

        private double max;
        public double Max
        {
            get { return max; }
            set 
            { 
                max = value;
                NotifyPropertyChanged("Max");
            }
        }

        private double hmin;
        public double HMin
        {
            get { return hmin; }
            set 
            { 
                hmin = value;
                NotifyPropertyChanged("HMin");
            }
        }

        private double hmax;
        public double HMax
        {
            get { return hmax; }
            set 
            { 
                hmax = value;
                NotifyPropertyChanged("HMax");
            }
        }


        private double mean;
        public double Mean
        {
            get { return mean; }
            set
            {
                mean = value;
                NotifyPropertyChanged("Mean");
            }
        }

 

        #region Public

        public void Build(VoxelChannel channel, int bins)
        {
            //clear the values
            if (bins != values.Count)
            {
                values.Clear(); 
                for (int i = 0; i < bins; ++i)
                    values.Add(0);
            }
            else
            {
                for (int i = 0; i < bins; ++i)
                    values[i] = 0;
            }

            // Starting at opposite extremes lets the first sample set both bounds. With no samples
            // they keep these values and mean becomes 0/0, which is NaN.
            min = double.MaxValue;
            max = double.MinValue;
            mean = 0;
            double[] channelData = channel.Data;
            for (int i = 0; i < channelData.Length; ++i)
            {
                if (min > channelData[i])
                    min = channelData[i];
                if (max < channelData[i])
                    max = channelData[i];
                mean += channelData[i];
            }
            mean /= channelData.Length;

            hmin = min;
            hmax = max;
            double hdelta = hmax - hmin;
            double stride = hdelta / bins;
            // When all samples are equal, hdelta is 0 and strideInv stays 0, so every sample maps
            // to index 0 instead of dividing by zero.
            double strideInv = 0;
            if (hdelta != 0)
                strideInv = 1 / stride;
            // Each sample adds 1/N, so the bins sum to 1 up to rounding.
            double numValuesInv = 1.0 / channelData.Length;
            for (int i = 0; i < channelData.Length; ++i)
            {
                // For example, hmin 0, hmax 10 and 5 bins give stride 2 and strideInv 0.5, so a
                // value of 7 lands at index 3.
                int index = (int)((channelData[i] - hmin) * strideInv);
                // Values below hmin go to the first bin and values of hmax or more go to the last, so
                // hmax itself counts in the top bin.
                if (index < 0) index = 0;
                else if (index >= bins) index = bins-1;
                values[index] += numValuesInv;
            }

            // These are raised only after every field is set, so a listener reacting to any one of
            // them reads finished values.
            NotifyPropertyChanged("Min");
            NotifyPropertyChanged("Max");

            NotifyPropertyChanged("HMin");
            NotifyPropertyChanged("HMax");
            NotifyPropertyChanged("Mean");

            NotifyPropertyChanged("Values");
        }

        #endregion

        #region Attributes

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
