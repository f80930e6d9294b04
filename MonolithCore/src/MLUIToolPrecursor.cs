/*
 * Turns a stored tool prototype into a new layer for the UI manager. GetLayerInstance asks the
 * CreateLayerInstance hook for a fresh layer and gives it the root layer's layout. When the layer
 * accepts a mask and a selection mask is active, it also attaches a baked mask layer holding a
 * copy of the selection. Each of the three subclasses casts the prototype to its own type and
 * builds a plain layer, a filter layer or a channel filter layer from it. The base hook returns
 * null, so the base class alone yields no layer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MonolithCore
{
    public class MLUIToolPrecursor : INotifyPropertyChanged
    {
        private MonolithLib.VoxelToolBase toolPrototype;
        private MLLayerUIManager uiManager;

        public MLUIToolPrecursor(MLLayerUIManager _uiManager, MonolithLib.VoxelToolBase _prototype)
        {
            uiManager = _uiManager;
            toolPrototype = _prototype;
        }

        public MLMasterStyler Styler
        {
            get { return MLMasterStyler.Styler; }
        }

        public MonolithLib.VoxelToolBase ToolPrototype
        {
            get { return toolPrototype; }
        }

        public MLLayerUIManager UiManager
        {
            get { return uiManager; }
        }

        public virtual MLLayer GetLayerInstance()
        {
            // A null result from the hook, such as when the prototype is null, returns here before
            // the layout and mask steps are applied.
            MLLayer result = CreateLayerInstance();
            if (result == null)
                return null;

            result.Layout = UiManager.LayMan.Root.Layout;

            //Check if we need to add mask
            if (result.CanHaveMask &&
                uiManager.LayMan.SelectionMaskIsActive)
            {
                // The mask is given the same P0/P1 bounds and Rx/Ry/Rz resolution as the voxel
                // data object, and then only channel 0 of the selection mask is copied into it.
                VoxelLayerBaked maskLayer = new VoxelLayerBaked();
                maskLayer.Image.Layout = MonolithLib.VoxelImageLayout.MASK;
                maskLayer.SetDimensions(
                    uiManager.LayMan.VoxelDataObject.P0,
                    uiManager.LayMan.VoxelDataObject.P1);
                maskLayer.SetResolution(
                    uiManager.LayMan.VoxelDataObject.Rx,
                    uiManager.LayMan.VoxelDataObject.Ry,
                    uiManager.LayMan.VoxelDataObject.Rz);

                uiManager.LayMan.VoxelDataObject.SelectionMask.Channels[0].CopyTo(
                    maskLayer.Image.Channels[0], false);

                result.Mask.AddLayerAt(maskLayer, -1);
            }

            return result;
        }

        /// <summary>
        /// Subclasses override this to build the layer. Returning null makes GetLayerInstance
        /// return null as well.
        /// </summary>
        protected virtual MLLayer CreateLayerInstance()
        {
            return null;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    public class MLLayerConstructorUI : MLUIToolPrecursor
    {
        public MLLayerConstructorUI(MLLayerUIManager _uiManager, MLLayer _prototype) : base(_uiManager, _prototype)
        {
        }


        public MLLayer LayerPrototype
        {
            // Because the constructor takes an MLLayer, this cast yields null only when the
            // prototype passed in was null.
            get { return ToolPrototype as MLLayer; }
        }


        protected override MLLayer CreateLayerInstance()
        {
            if (LayerPrototype == null)
                return null;

            MLLayer result = LayerPrototype.Create();

            return result;
        }
    }


    public class MLFilterConstructorUI : MLUIToolPrecursor
    {
        public MLFilterConstructorUI(MLLayerUIManager _uiManager, MonolithLib.VoxelFilter _prototype) 
            : base(_uiManager, _prototype)
        {
        }


        public MonolithLib.VoxelFilter FilterPrototype
        {
            // The cast yields null when the stored prototype is null, and CreateLayerInstance then
            // returns null.
            get { return ToolPrototype as MonolithLib.VoxelFilter; }
        }


        protected override MLLayer CreateLayerInstance()
        {
            if (FilterPrototype == null)
                return null;

            MLLayerFilter result = MLLayerFilter.Create(FilterPrototype);

            return result;
        }
    }


    public class MLChannelFilterConstructorUI : MLUIToolPrecursor
    {
        public MLChannelFilterConstructorUI(MLLayerUIManager _uiManager, MonolithLib.VoxelChannelFilter _prototype) : base(_uiManager, _prototype)
        {
        }


        public MonolithLib.VoxelChannelFilter ChannelFilterPrototype
        {
            // The cast yields null when the stored prototype is null, and CreateLayerInstance then
            // returns null.
            get { return ToolPrototype as MonolithLib.VoxelChannelFilter; }
        }


        protected override MLLayer CreateLayerInstance()
        {
            if (ChannelFilterPrototype == null)
                return null;

            MLLayerChannelFilter result = MLLayerChannelFilter.Create(ChannelFilterPrototype);

            return result;
        }
    }
}
