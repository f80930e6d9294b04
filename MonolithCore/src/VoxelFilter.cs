using System;
using WPFControlExtensions;

namespace MonolithLib
{
    /// <summary>
    /// Base of the filters that work on a whole image at once, reading and writing several
    /// channels together; each destination channel is composed with its own function from the
    /// bundle. A filter layer holds one such filter.
    /// </summary>
    public abstract class VoxelFilter : VoxelToolBase
    {
        public event VoxelChannelFilter.FilterUpdateHandler OnFilterUpdate;

        /// <summary>
        /// A new filter of the same type with its default settings.
        /// </summary>
        public VoxelFilter Create()
        {
            return (VoxelFilter)Activator.CreateInstance(GetType());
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

        public abstract void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask, CompositionFunctionsBundle _cfun);

        /// <summary>
        /// Tells the owner that a setting changed and the filter has to run again.
        /// </summary>
        public void FilterUpdate()
        {
            VoxelChannelFilter.FilterUpdateHandler handler = OnFilterUpdate;
            if (handler != null)
                handler(this, new VoxelChannelFilter.VoxelChannelFilterUpdateEventArgs());
        }
    }
}
