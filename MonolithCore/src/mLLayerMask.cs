/*
 * Defines a mask layer that stays out of the UI, cannot carry a mask of its own, and keeps its
 * layout at MASK. When compositing, it hands back an internal mask image resized to the
 * destination and filled with 1.0. Apply is empty. What the layer supplies is the image from
 * GetSourceCompositingImage and its first channel through MaskChannel. CopyPropertiesTo expects
 * the target to be another MLLayerMask.
 */
using System;
using System.Windows.Controls;
using MonolithLib;
using RenderingGeneric;
using System.Windows.Media.Imaging;
using WPFControlExtensions;
using CGeometrica;
using Rhino;

namespace MonolithCore
{
    public class MLLayerMask : MLLayer
    {
        /// <summary>
        /// Holds the mask values. MaskChannel returns channel 0 of this image.
        /// </summary>
        protected VoxelImage maskImage = new VoxelImage(VoxelImageLayout.MASK);
        public MLLayerMask()
            : base()
        {
            // Assigns through the base setter, because this class's own Layout setter discards
            // every value.
            base.Layout = VoxelImageLayout.MASK;
        }

        public override bool AppearsInUI { get { return false; } }
        public override Guid GUID { get { return new Guid("{81F51D37-6F65-48D7-A19B-AAF98D1F5D9A}"); } }
        public override bool CanHaveMask { get { return false; } }
        /// <summary>
        /// Read-only in effect: the getter returns mLayout and the setter ignores what it is given.
        /// </summary>
        public override VoxelImageLayout Layout
        {
            get
            {
                return mLayout;
            }
            set
            {
            }
        }

        public override VoxelChannel MaskChannel
        {
            get
            {
                return maskImage.Channels[0];
            }
        }
        public override MLLayerMask Mask
        {
            get
            {
                return null;
            }
        }

        protected override VoxelImage GetSourceCompositingImage(VoxelImage _dst)
        {
            // Copies the destination's resolution and bounds, then overwrites channel 0 with 1.0.
            // Each call therefore returns a fully-on mask that matches _dst, and any earlier
            // contents are lost.
            maskImage.SetDimensions(_dst.Rx, _dst.Ry, _dst.Rz, _dst.X0, _dst.Y0, _dst.Z0, _dst.X1, _dst.Y1, _dst.Z1);
            MaskChannel.Fill(1.0);

            return maskImage;
        }

        public override string TypeName { get { return "Mask Layer"; } }
        public override int MaxChildren
        {
            get
            {
                return int.MaxValue;
            }
        }

        public override void CopyPropertiesTo(MLLayer _other)
        {
            base.CopyPropertiesTo(_other);
            MLLayerMask other = _other as MLLayerMask;
            // Requires _other to be an MLLayerMask, because the as-cast result is dereferenced
            // here.
            maskImage.CloneTo(other.maskImage);
        }
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
        }

        public override System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                return null;
            }
        }

        protected override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
        {
        }
    }
}
