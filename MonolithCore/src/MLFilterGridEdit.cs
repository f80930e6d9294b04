/*
 * Edits a voxel channel through a small lattice of density values that the user drags in the
 * viewport. The filter owns an MLGridVolume whose control points are its on-screen handles, and
 * any property change on that grid calls FilterUpdate, so each edit re-runs the filter. Apply
 * stretches the grid over the destination channel's bounds and samples it at every voxel into a
 * temporary buffer. It then composes that buffer into the destination, additively by default.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using CSerializer;
using MonolithLib;

namespace MonolithCore
{
    public class MLFilterGridEdit : VoxelChannelFilter
    {
        [CFileSerializableAttr]
        protected MLGridVolume grid;

        public MLFilterGridEdit()
        {
            // The grid starts at 3 by 3 by 3 nodes. Its bounds are replaced by the destination's
            // bounds on each Apply.
            grid = new MLGridVolume(RenderingGeneric.RenderingContext.TheContext, 3, 3, 3);
            grid.TParent = this;
            grid.PropertyChanged += new PropertyChangedEventHandler(grid_PropertyChanged);
            // This goes through the overridden IsVisible setter, which touches grid, so it must
            // stay after grid is assigned. The filter and its handles start hidden.
            this.IsVisible = false;
        }

        override public bool IsVisible
        {
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
                // The grid and its drag handles are shown and hidden together with the filter.
                this.grid.IsVisible = value;
                grid.ManipulatorVisibility = value;
            }
        }

        void grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.FilterUpdate();
        }

        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName
        {
            get { return "Grid edit"; }
        }

        public override Guid GUID
        {
            get
            {
                return new Guid("{E73ED317-D615-4713-81CB-EC36BA2A73BC}");
            }
        }

        public override string Description
        {
            get
            {
                return "Grid density editor";
            }
        }

        public override string CategoryName
        {
            get
            {
                return MonolithLib.TOOLCATEGORIES.FREEFORM;
            }
        }

        override public MonolithLib.VoxelCompositionFunction DefaultCompositionFunction
        {
            get { return MonolithLib.VoxelCompositionFunction.Add; }
        }

        public MLGridVolume Grid
        {
            get
            {
                return grid;
            }
        }

        override public void Render( RenderingGeneric.RenderingContext rc)
        {
            // When the filter is hidden, neither the base rendering nor the grid draws anything.
            if (this.IsVisible == false)
                return;

            base.Render(rc);
            grid.Render(rc);
        }

        override public void RenderOverlay( RenderingGeneric.MLOverlayManager v,  RenderingGeneric.RenderingContext rc)
        {
            if (this.IsVisible == false)
                return;
            base.RenderOverlay(v, rc);
            grid.RenderOverlay(v, rc);
        }

        override public bool BuildUI(WPFControlExtensions.UICreationContext uiContext)
        {
            base.BuildUI(uiContext);

            MLFilterGridEditControl control = new MLFilterGridEditControl();
            control.DataContext = this;
            uiContext.AddControl(control);

            return true;
        }

        override public void Apply(MonolithLib.VoxelChannel _src, MonolithLib.VoxelChannel _dst, MonolithLib.VoxelChannel _mask, MonolithLib.VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            // Maps the grid's corner nodes onto the destination's corners, so normalized
            // coordinates 0 and 1 on each axis land on the channel's bounds.
            grid.SetDimensions(_dst.P0, _dst.P1);
            
            MonolithLib.VoxelChannel bufferChannel = GetTempChannel(_dst);
            double[] bufferData = bufferChannel.Data;


            int curIndex = 0;

            // The loops run z outermost and x innermost (k is the x index, passed first to
            // GetNormPointAt). curIndex therefore follows the x-fastest order that the composition
            // loops below use when they index the buffer with destination positions.
            for (int i = 0; i < bufferChannel.Rz; i++)
            {
                for (int j = 0; j < bufferChannel.Ry; j++)
                {
                    for (int k = 0; k < bufferChannel.Rx; k++)
                    {
                        bufferData[curIndex] = grid.ValueAtNCoords(bufferChannel.GetNormPointAt(k, j, i));
                        curIndex++;
                    }
                }
            }
            
            double[] dstData = _dst.Data;

            // A null composition function falls back to a plain copy, not to the Add default.
            MonolithLib.VoxelCompositionFunction func = _f == null ? MonolithLib.VoxelCompositionFunction.Copy : _f;

            if (_mask != null)
            {
                double[] maskDataD = _mask.Data;
                for (int j = 0; j < _dst.RTotal; j++)
                {
                    // Each buffer value is composed with the existing destination value, and the
                    // mask value at the same voxel is passed as the third argument.
                    dstData[j] = func.Apply(bufferData[j], dstData[j], maskDataD[j]);
                }
            }
            else
            {
                for (int j = 0; j < _dst.RTotal; j++)
                {
                    dstData[j] = func.Apply(bufferData[j], dstData[j]);
                }
            }

            // Signals that the destination data was changed in place.
            _dst.VoxelsChanged();
        }

        public override BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/tool_grid.png", "MonolithCore");
            }
        }

        bool disposed;
        protected override void Dispose(bool disposing)
        {
            // Prevents a second call from disposing the grid twice. base.Dispose also runs only on
            // the first call.
            if (disposed) return;

            if (disposing)
            {
                grid.Dispose();
            }
            disposed = true;

            base.Dispose(disposing);
        }


    }
}
