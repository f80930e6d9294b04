/*
 * Group layers that hand the compositor a blank scratch image matching the destination; this
 * layer's children are composited into it in the layer tree. The Temp image is created on first
 * use and then resized and cleared on later calls, rather than allocated anew. The second class
 * adds the affine box transform from its base and also recomposes whenever the box moves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;

using CSerializer;

using MonolithLib;

namespace MonolithCore
{
    // A layer that renders a stack of transformed layers
    // transformed layers are children in the layer tree
    public class VoxelLayerStack : MLLayer
    {
        #region attributes
        /// <summary>
        /// Scratch image reused across composites. It is null until the first
        /// GetSourceCompositingImage call.
        /// </summary>
        VoxelImage Temp;
        #endregion
        #region methods
        public VoxelLayerStack()
        {
        }
        public override System.Guid GUID
        {
            get
            {
                return new System.Guid("{9F1C8953-A5A3-447F-835D-396D8280E1DE}");
            }
        }

        #endregion

        #region properties
        /// <summary>
        /// The first call clones _dst, taking its layout, size and bounds, then clears it. Later
        /// calls resize the same object to _dst's resolution and bounds and clear it. The returned
        /// image is overwritten by the next call.
        /// </summary>
        protected override VoxelImage GetSourceCompositingImage(VoxelImage _dst)
        {
            if (Temp == null)
            {
                Temp = _dst.Clone();
                Temp.Clear();
            }
            else
            {
                Temp.SetDimensions(_dst.Rx, _dst.Ry, _dst.Rz, _dst.X0, _dst.Y0, _dst.Z0, _dst.X1, _dst.Y1, _dst.Z1);
                Temp.Clear();
            }
            return Temp;
        }

        public override bool AppearsInUI{get{return true;}}
        override public string TypeName
        {
            get { return "Stack"; }
        }
        public override string Description { get { return "Layer composition stack"; } }
        public override string CategoryName{get{return TOOLCATEGORIES.GROUP;}}
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
        }
        override public BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/tool_stack.png", "MonolithCore");
            }
        }
        #endregion

    }
    // A transformable stack of voxellayers
    public class VoxelLayerStackWithTransform : VoxelLayerWithAffineTransform 
    {
        /// <summary>
        /// Same reuse pattern as in VoxelLayerStack.
        /// </summary>
        VoxelImage Temp;

        #region methods
        public VoxelLayerStackWithTransform() : base()
        {
            // Runs alongside the handler the base constructor already attached, on every Box
            // transform change.
            Box.Visual3dTransformChanged += delegate(CVisual3dBase o, CVisual3dBaseWithTransform.Visual3dTransformChangedEventArgs e)
            {
                RequestRecompose();
            };
        }
        public override System.Guid GUID
        {
            get
            {
                return new System.Guid("{B936347D-5FA0-4E89-95AD-387C12F2BE67}");
            }
        }
        /// <summary>
        /// Cloned once, then resized to the destination's size and bounds and cleared on every call.
        /// </summary>
        protected override VoxelImage GetSourceCompositingImage(VoxelImage _dst)
        {
            if (Temp == null)
            {
                Temp = _dst.Clone();
            }
            else
            {
                // Only the resolution and bounds follow _dst here. The layout stays whatever the
                // first clone had.
                Temp.SetDimensions(_dst.Rx, _dst.Ry, _dst.Rz, _dst.X0, _dst.Y0, _dst.Z0, _dst.X1, _dst.Y1, _dst.Z1);
            }
            Temp.Clear();
            return Temp;
        }
        #endregion
        #region properties
        public override bool AppearsInUI { get { return true; } }
        override public string TypeName
        {
            get { return "Transform Stack Layer"; }
        }
        public override string Description { get { return "Layer composition stack with affine transform"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.GROUP; } }
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
        }
        override public BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/tool_stackwithtransform.png", "MonolithCore");
            }
        }
        #endregion
    }
}
