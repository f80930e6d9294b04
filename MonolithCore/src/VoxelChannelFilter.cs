using System;
using WPFControlExtensions;

namespace MonolithLib
{
    /// <summary>
    /// Base of the filters that work on one channel at a time: Apply reads the source channel and
    /// composes its result into the destination channel through a composition function and an
    /// optional mask. A filter layer keeps one filter per channel (or one shared by all), and any
    /// setting change calls FilterUpdate so the owner recomposes.
    /// </summary>
    public abstract class VoxelChannelFilter : VoxelToolBase
    {
        public class VoxelChannelFilterUpdateEventArgs : EventArgs
        {
        }

        public delegate void FilterUpdateHandler(object sender, VoxelChannelFilterUpdateEventArgs e);

        public event FilterUpdateHandler OnFilterUpdate;

        protected string applicationChannel = "";

        // scratch channel reused by GetTempChannel
        VoxelChannel tempChannel = null;

        bool disposed = false;

        /// <summary>
        /// A new filter of the same type with its default settings.
        /// </summary>
        public VoxelChannelFilter Create()
        {
            return (VoxelChannelFilter)Activator.CreateInstance(GetType());
        }

        /// <summary>
        /// The channel this filter is applied to, as set by its filter layer ("Common Settings"
        /// when one filter serves every channel).
        /// </summary>
        public string ApplicationChannel
        {
            get { return applicationChannel; }
            set
            {
                applicationChannel = value;
                NotifyPropertyChanged("ApplicationChannel");
            }
        }

        /// <summary>
        /// Filters have settings to show unless they say otherwise.
        /// </summary>
        public override bool HasUI
        {
            get { return true; }
        }

        public virtual VoxelCompositionFunction DefaultCompositionFunction
        {
            get { return new VoxelCompositionFunctionCopy(); }
        }

        /// <summary>
        /// Adds the filter's controls to the context; returns false when nothing was added.
        /// </summary>
        public virtual bool BuildUI(UICreationContext uiContext)
        {
            return false;
        }

        public abstract void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f);

        /// <summary>
        /// Tells the owner that a setting changed and the filter has to run again.
        /// </summary>
        public void FilterUpdate()
        {
            FilterUpdateHandler handler = OnFilterUpdate;
            if (handler != null)
                handler(this, new VoxelChannelFilterUpdateEventArgs());
        }

        /// <summary>
        /// A scratch channel with the resolution of _like. Its values are left from the last use,
        /// so callers write every voxel before reading.
        /// </summary>
        protected VoxelChannel GetTempChannel(VoxelChannel _like)
        {
            return GetTempChannel(_like.Rx, _like.Ry, _like.Rz);
        }

        protected VoxelChannel GetTempChannel(int _rx, int _ry, int _rz)
        {
            if (tempChannel == null)
                tempChannel = new VoxelChannel(_rx, _ry, _rz);
            else
                tempChannel.SetResolution(_rx, _ry, _rz);
            return tempChannel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
                tempChannel = null;
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
