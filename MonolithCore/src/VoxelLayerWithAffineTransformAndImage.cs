/*
 * Transformed layer that owns its voxel image and supplies it as the compositing source. Apply
 * ignores the incoming source and samples mImage through the inherited box transform. Changes
 * reported by the image request a recompose. A list of per-channel editing options follows the
 * image's layout, keeping existing option objects by channel name. CreateClone returns a linked
 * layer that refers to this one only by instance GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

using CSerializer;
using MonolithLib;

namespace MonolithCore
{
    public class VoxelLayerWithAffineTransformAndImage  : VoxelLayerWithAffineTransform
    {
        #region attributes
        protected VoxelImage mImage = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
        bool disposed = false;

        private ObservableCollection<ChannelEditingOptions> editingOptions = new ObservableCollection<ChannelEditingOptions>();
        #endregion

        #region construction
        public VoxelLayerWithAffineTransformAndImage() 
        {
            // The default image is 32³ voxels spanning -1..1 on each axis.
            mImage.SetDimensions(32, 32, 32, -1, -1, -1, 1, 1, 1);
            SyncChannelEditingOptions();
            mImage.PropertyChanged += new PropertyChangedEventHandler(mImage_PropertyChanged);
        }
        /// <summary>
        /// Every image property change recomposes. A layout change also rebuilds the channel
        /// options.
        /// </summary>
        void mImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Layout")
                SyncChannelEditingOptions();
            RequestRecompose();
        }
        #endregion

        #region methods
        public override bool AppearsInUI
        {
            get
            {
                return false;
            }
        }
        public override System.Guid GUID
        {
            get
            {
                return new System.Guid("{D7C89642-63F0-4F05-B691-6B3ECA212DF4}");
            }
        }
        protected override VoxelImage GetSourceCompositingImage(VoxelImage _dst)
        {
            return mImage;
        }
        override public string TypeName
        {
            get { return "Transform Layer with Image"; }
        } 
        public override int MaxChildren
        {
            get { return 0; }
        }

        /// <summary>
        /// Rebuilds the list in layout order and reuses option objects by name so user settings
        /// survive. For example, old [A, B] and new [B, C] keep B's object, add C with defaults,
        /// and drop A. A null layout leaves the list empty.
        /// </summary>
        private void SyncChannelEditingOptions()
        {
            Dictionary<string, ChannelEditingOptions> oldOptions = editingOptions.ToDictionary(o => o.Name);
            editingOptions.Clear();
            if (mImage.Layout == null)
                return;
            foreach (var el in mImage.Layout.Channels)
            {
                ChannelEditingOptions channeledit;
                if (oldOptions.TryGetValue(el, out channeledit))
                    editingOptions.Add(channeledit);
                else
                    editingOptions.Add(new ChannelEditingOptions(el, true));
            }
        }

        public ObservableCollection<ChannelEditingOptions> EditingOptions
        {
            get { return editingOptions; }
            // Replacing the collection means later syncs rebuild the new collection, not the old
            // one.
            set 
            { 
                editingOptions = value;
                NotifyPropertyChanged("EditingOptions");
            }
        }

        public override VoxelImageLayout Layout
        {
            get
            {
                return base.Layout;
            }
            set
            {
                base.Layout = value;
            }
        }

        public override bool IsCloneAble{get{return true;}}

        /// <summary>
        /// The clone carries only this layer's GUID and reads this layer's image when it
        /// composites.
        /// </summary>
        public override MLLayer CreateClone()
        {
            VoxelLayerWithAffineTransformAndImageClone ret = new VoxelLayerWithAffineTransformAndImageClone();
            ret.CloneSourceGUID = InstanceGUID;
            return ret;
        }

        public virtual VoxelImage Image
        {
            get
            {
                return mImage;
            }
            set
            {
                // Replacing the image moves the PropertyChanged subscription to the new image.
                if (mImage != null)
                    mImage.PropertyChanged -= mImage_PropertyChanged;
                mImage = value;
                if (mImage != null)
                {
                    mImage.PropertyChanged += mImage_PropertyChanged;
                    // With a null image the subscription is dropped and the options list is left
                    // as it was.
                    SyncChannelEditingOptions();
                }
                NotifyPropertyChanged("Image");
            }
        }
        public override void CopyPropertiesTo(MLLayer _other)
        {
            base.CopyPropertiesTo(_other);
            VoxelLayerWithAffineTransformAndImage o = _other as VoxelLayerWithAffineTransformAndImage;
            // Copies the content into the other layer's existing image, so the two layers do not
            // share an image object.
            mImage.CloneTo(o.mImage);
        }
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
        }
        override public BitmapImage Icon
        {
            get
            {
                return null;
            }
        }
        protected override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
        {
            // After disposal mImage is null, and compositing does nothing.
            if (mImage == null)
                return;
            base.Apply(mImage, _dst, _mask);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                // The image is owned by this layer and is disposed once; the disposed flag blocks
                // repeats.
                mImage.Dispose();
                mImage = null;
            }
            disposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
