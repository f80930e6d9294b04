/*
 * Transformed layer with no image of its own that composites another layer's image under its own
 * box transform. The source layer is found by GUID through the layer manager whenever the GUID or
 * the manager changes. If no image layer matches, Image is null and Apply does nothing. It cannot
 * be cloned itself.
 */
using System;
using System.Windows.Media.Imaging;

using CSerializer;
using MonolithLib;

namespace MonolithCore
{
    public class VoxelLayerWithAffineTransformAndImageClone : VoxelLayerWithAffineTransform
    {
        #region attributes
        /// <summary>
        /// The GUID is the serialized link. cloneSource holds the result of the last lookup and is
        /// null when nothing matched.
        /// </summary>
        protected Guid cloneSourceGUID = Guid.Empty;
        protected VoxelLayerWithAffineTransformAndImage cloneSource = null;
        bool disposed = false;
        #endregion

        #region methods
        public VoxelLayerWithAffineTransformAndImageClone()
            : base()
        {
        }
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
                return new System.Guid("{54E49DBD-D3CC-4C6E-8F2E-5B86E302B14D}");
            }
        }
        protected override VoxelImage GetSourceCompositingImage(VoxelImage _dst)
        {
            return Image;
        }

        public VoxelLayerWithAffineTransformAndImage CloneSource
        {
            get { 
                return cloneSource; 
            }
        }
        /// <summary>
        /// Read through the source on every access, so a source whose image is replaced, for
        /// example by Undo, is seen at once.
        /// </summary>
        public virtual VoxelImage Image
        {
            get
            {
                if (CloneSource != null)
                    return CloneSource.Image;
                else
                    return null;
            }
        }

        [CFileSerializableAttr]
        public Guid CloneSourceGUID
        {
            get
            {
                return cloneSourceGUID;
            }
            set
            {
                // Assigning the same GUID is ignored. Otherwise the layer notifies, resolves the
                // source, then recomposes.
                if (cloneSourceGUID == value)
                    return;

                cloneSourceGUID = value;
                NotifyPropertyChanged("CloneSourceGUID");
                UpdateCloneSource();
                RequestRecompose();
            }
        }

        /// <summary>
        /// Without a manager, or when the match is not an image layer, the `as` cast leaves the
        /// source null. CloneSource change is notified every time.
        /// </summary>
        protected void UpdateCloneSource()
        {
            VoxelLayerWithAffineTransformAndImage cs = null;

            if (LayerMan != null)
                cs = LayerMan.FindLayer(cloneSourceGUID) as VoxelLayerWithAffineTransformAndImage;
            else
                cs = null;

            if (cs != cloneSource)
                cloneSource = cs;

            NotifyPropertyChanged("CloneSource");            
        }
        public override MLLayerManager LayerMan
        {
            get
            {
                return base.LayerMan;
            }
            set
            {
                base.LayerMan = value;
                // Resolves again after the manager changes, so a GUID assigned while no manager
                // was attached is resolved once one is.
                UpdateCloneSource();
            }
        }

        override public string TypeName
        {
            get { return "Image Layer Clone"; }
        }       

        public override int MaxChildren
        {
            get { return 0; }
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

        public override bool IsCloneAble { get { return false; } }

        public override MLLayer CreateClone()
        {
            return null;
        }

        public override void CopyPropertiesTo(MLLayer _other)
        {
            base.CopyPropertiesTo(_other);
            VoxelLayerWithAffineTransformAndImageClone o = _other as VoxelLayerWithAffineTransformAndImageClone;
            // Going through the setter makes the target resolve the same source in its own
            // manager.
            o.CloneSourceGUID = this.CloneSourceGUID;
        }

        protected override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
        {
            if (Image == null)
                return;
            base.Apply(Image, _dst, _mask);
        }
        override public BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/clone.png", "MonolithCore");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                // Only the reference is dropped. The source's image belongs to the source layer
                // and is not disposed here.
                cloneSource = null;
            }
            disposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
