/*
 * Kernel-based voxel channel filters: a hidden base class holds a kernel provider, three kernel
 * sizes and a periodic flag, and four visible subclasses each run one kernel operation
 * (ApplyKernel, MinFilter, MaxFilter or MedianFilter) from the source channel into a temporary
 * channel. Each subclass then hands that temporary channel to the base Apply, which blends it into
 * the destination voxel by voxel with a composition function and an optional mask. Every property
 * setter raises a change notification and calls FilterUpdate, and the settings marked
 * CFileSerializableAttr are the ones saved with the filter.
 */
using CSerializer;
using MonolithLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using WPFControlExtensions;
namespace MonolithCore
{
    /// <summary>
    /// Base of the kernel filters; it stays out of the tool list because AppearsInUI is false, and
    /// its own Apply only composites _src into _dst without running any kernel.
    /// </summary>
    public class MLFilterKernelBased : VoxelChannelFilter
    {

        public override bool AppearsInUI
        {
            get { return false; }
        }

        public override string TypeName { get { return "Kernel Based Filter"; } }
        public override string Description { get { return "Kernel Based Filter"; } }

        public override Guid GUID
        {
            get { return new Guid("{9D2A07AE-5502-4A2B-86A1-A7CBD0200FEB}"); }
        }

        public override string CategoryName
        {
            get { return TOOLCATEGORIES.FILTER; }
        }
        
        /// <summary>
        /// Starts as a box kernel so that CreateKernel can be called on a freshly created filter;
        /// it can be replaced through KernelProvider or by GUID through KernelProviderGuid.
        /// </summary>
        protected KernelProviderBase kernelProvider = new BoxKernelProvider();

        public Guid KernelProviderGuid
        {
            // Returns an empty Guid when no provider is set, so the UI combo box still has a value
            // to bind to.
            get
            {
                if (kernelProvider == null) return new Guid();
                return kernelProvider.GUID;
            }
            // Setting the GUID of the current provider does nothing. Otherwise a new provider is
            // created from the registered prototype for that GUID. If creation returns null, the
            // old provider is kept and no notification is raised. On success, the KernelProvider
            // setter first notifies KernelProvider and reruns FilterUpdate, and only then is
            // KernelProviderGuid notified.
            set
            {
                if (kernelProvider != null)
                {
                    if (kernelProvider.GUID == value) return;
                }
                //Attempt to create a new instance
                var kP = VoxelObject.Instantiate<KernelProviderBase>(value);
                if (kP != null)
                {
                    KernelProvider = kP;
                    NotifyPropertyChanged("KernelProviderGuid");
                }
            }
        }

        [CFileSerializableAttr]
        public KernelProviderBase KernelProvider
        {
            get { return kernelProvider; }
            // The setter does not compare with the current value, so assigning the same instance
            // still notifies and reruns FilterUpdate.
            set
            {
                kernelProvider = value;
                NotifyPropertyChanged("KernelProvider");
                FilterUpdate();
            }
        }

        /// <summary>
        /// Kernel extent along X, which CreateKernel receives as given; the setter does not clamp,
        /// and only the UI slider limits it to 0..30. SizeY and SizeZ follow the same pattern.
        /// </summary>
        protected int sizeX = 2;
        [CFileSerializableAttr]
        public int SizeX
        {
            get { return sizeX; }
            set
            {
                sizeX = value;
                NotifyPropertyChanged("SizeX");
                FilterUpdate();
            }
        }

        protected int sizeY = 2;
        [CFileSerializableAttr]
        public int SizeY
        {
            get { return sizeY; }
            set
            {
                sizeY = value;
                NotifyPropertyChanged("SizeY");
                FilterUpdate();
            }
        }

        protected int sizeZ = 2;
        [CFileSerializableAttr]
        public int SizeZ
        {
            get { return sizeZ; }
            set
            {
                sizeZ = value;
                NotifyPropertyChanged("SizeZ");
                FilterUpdate();
            }
        }

        /// <summary>
        /// Passed as the boundary flag to ApplyKernel, MinFilter, MaxFilter and MedianFilter in the
        /// subclasses; the base Apply does not read it.
        /// </summary>
        protected bool periodic = false;
        [CFileSerializableAttr]
        public bool Periodic
        {
            get { return periodic; }
            set
            {
                periodic = value;
                NotifyPropertyChanged("Periodic");
                FilterUpdate();
            }
        }

        public override VoxelCompositionFunction DefaultCompositionFunction
        {
            get { return new VoxelCompositionFunctionCopy(); }
        }

        public override bool BuildUI(UICreationContext uiContext)
        {
            //base controls
            base.BuildUI(uiContext);

            //specific kernel items
            Dictionary<string, Guid> kernels = new Dictionary<string, Guid>();
            // Offers every registered kernel provider prototype that has AppearsInUI set, keyed by
            // its TypeName; if two providers share a TypeName, the one enumerated later wins.
            foreach (KernelProviderBase a in VoxelObject.GUIDPrototypes.Values.OfType<KernelProviderBase>())
            {
                if (a.AppearsInUI)
                    kernels[a.TypeName] = a.GUID;
            }

            // The combo box stores the Guid ("Value") and shows the name ("Key"); binding to
            // KernelProviderGuid sends a selection through the GUID setter, which instantiates the
            // provider.
            uiContext.AddComboBoxWithValues(KernelProviderGuid, kernels, "Value", "Key","kernel" ,"KernelProviderGuid");

            // The sliders start from the backing fields but bind to the public properties by name,
            // so slider edits go through the setters and trigger FilterUpdate.
            uiContext.AddSliderWithText(sizeX, 0, 30, "sizeX", "SizeX");
            uiContext.AddSliderWithText(sizeY, 0, 30, "sizeY", "SizeY");
            uiContext.AddSliderWithText(sizeZ, 0, 30, "sizeZ", "SizeZ");
            uiContext.AddCheckBox(Periodic, "periodic", "Periodic");

            return true;
        }

        /// <summary>
        /// Returns without touching anything if either channel is null. A null composition function
        /// means plain Copy. Both src and the mask are indexed with the destination's linear index
        /// up to _dst.RTotal, so each must hold at least that many values.
        /// </summary>
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            var dst = _dst.Data;
            var src = _src.Data;

            var f = _f==null?VoxelCompositionFunction.Copy:_f;

            if (_mask != null)
            {
                var msk = _mask.Data;
                // The mask value is passed to the composition function with each voxel, which then
                // decides how much of src replaces the existing dst value.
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
            // Raised once, after every voxel has been written, rather than per voxel.
            _dst.VoxelsChanged();
        }
        
        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/icons_03.png", "MonolithCore"); }
        }
    }

    /// <summary>
    /// Blur: runs ApplyKernel from _src into a temporary channel using the current kernel, then
    /// composites that channel into _dst through the base Apply.
    /// </summary>
    public class MLFilterKernelBasedBlur : MLFilterKernelBased
    {
        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName { get { return "Blur"; } }
        public override string Description { get { return "Kernel Based Blur Filter"; } }

        public override Guid GUID
        {
            get { return new Guid("{631B32A6-7690-4962-9A67-50A8552FE076}"); }
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            var dst = _dst.Data;
            var src = _src.Data;
            // The kernel result goes into a temporary channel rather than straight into _dst, so
            // the composition function can still combine it with the existing dst values and the
            // mask.
            VoxelChannel temp = GetTempChannel(_src);
            // The kernel is rebuilt on every Apply from the current sizes, so changes to the sizes
            // or provider take effect on the next run without any cached state.
            var kMask = this.kernelProvider.CreateKernel(sizeX, sizeY, sizeZ);
            _src.ApplyKernel(kMask, temp, periodic);

            base.Apply(temp, _dst, _mask, _f);
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_blurkernel.png", "MonolithCore"); }
        }
    }

    /// <summary>
    /// Minimum: runs MinFilter over the kernel neighbourhood into a temporary channel, then
    /// composites it like Blur; it is listed under the morphology category.
    /// </summary>
    public class MLFilterKernelBasedMin : MLFilterKernelBased
    {
        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName { get { return "Minimum"; } }
        public override string Description { get { return "Kernel Based Minimum Filter"; } }

        public override Guid GUID
        {
            get { return new Guid("{FFD58E14-7E5F-4480-B96F-EA131C0650D9}"); }
        }

        public override string CategoryName
        {
            get { return TOOLCATEGORIES.MORPHOLOGY; }
        }
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            var dst = _dst.Data;
            var src = _src.Data;
            VoxelChannel temp = GetTempChannel(_src);
            var kMask = this.kernelProvider.CreateKernel(sizeX, sizeY, sizeZ);
            _src.MinFilter(temp, kMask, periodic);

            base.Apply(temp, _dst, _mask, _f);
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_min.png", "MonolithCore"); }
        }
    }

    /// <summary>
    /// Maximum: the same flow as Minimum but uses MaxFilter; also listed under morphology.
    /// </summary>
    public class MLFilterKernelBasedMax : MLFilterKernelBased
    {
        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName { get { return "Maximum"; } }
        public override string Description { get { return "Kernel Based Maximum Filter"; } }

        public override Guid GUID
        {
            get { return new Guid("{CEA450A7-057B-4A88-B201-8FF732EC5AC2}"); }
        }

        public override string CategoryName
        {
            get { return TOOLCATEGORIES.MORPHOLOGY; }
        }
        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            var dst = _dst.Data;
            var src = _src.Data;
            VoxelChannel temp = GetTempChannel(_src);
            var kMask = this.kernelProvider.CreateKernel(sizeX, sizeY, sizeZ);
            _src.MaxFilter(temp, kMask, periodic);

            base.Apply(temp, _dst, _mask, _f);
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_max.png", "MonolithCore"); }
        }
    }

    /// <summary>
    /// Median: runs MedianFilter into a temporary channel and composites the result. It keeps the
    /// base FILTER category, unlike Minimum and Maximum.
    /// </summary>
    public class MLFilterKernelBasedMedian : MLFilterKernelBased
    {
        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName { get { return "Median"; } }
        public override string Description { get { return "Kernel Based Median Filter"; } }

        public override Guid GUID
        {
            get { return new Guid("{FB5DBEF8-0DB9-4A53-8338-284666EBB9C4}"); }
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            var dst = _dst.Data;
            var src = _src.Data;
            VoxelChannel temp = GetTempChannel(_src);
            var kMask = this.kernelProvider.CreateKernel(sizeX, sizeY, sizeZ);
            _src.MedianFilter(temp, kMask, periodic);

            base.Apply(temp, _dst, _mask, _f);
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_median.png", "MonolithCore"); }
        }
    }

}
