/*
 * Keeps two layer trees, one composed into the voxel data and one into its selection mask, and
 * rebuilds both lazily. ReCompose only sets a flag and schedules a redraw, and UpdateCheck later
 * runs ExecuteReCompose once for any number of such requests. That rebuild clears the voxels,
 * applies the tissue tree, clamps values to 0..1, masks the shape channel with the mesh's shape
 * channel, then rebuilds or fills the selection mask. After each rebuild, and whenever the section
 * level changes, one 2D slice per channel plus one for the mask is refreshed. Rendering, overlays
 * and update checks do nothing while the voxel object is frozen.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MonolithLib;
using CSerializer;
using RenderingGeneric;
using MonolithWCF;

namespace MonolithCore
{
    /// <summary>
    /// Holds the layer tree strucuture of its tissue shape
    /// </summary>
    public class MLLayerManager:ICFileSerializable,INotifyPropertyChanged,IOverlayGraphic
    {

        /// <summary>
        /// Currently active layer
        /// </summary>
        private MLLayer selectedLayer;

        protected MLRoot voxelDataObject;
        /// <summary>
        /// The voxel data object this tree structure belongs to.
        /// </summary>
        public MLRoot VoxelDataObject { get { return voxelDataObject; } }


        private MLLayer mRoot;

        /// <summary>
        /// The Root object that entails all Tissue primitives
        /// </summary>
        public MLLayer Root { get { return mRoot; } }

        private MLLayer mSelectionMaskRoot;

        /// <summary>
        /// The Root object that entails all Selectionmask primitives
        /// </summary>
        public MLLayer SelectionMaskRoot { get { return mSelectionMaskRoot; } }

        /// <summary>
        /// Indicates that the selectionmask is active, i.e. the count of its child layers is more than 0.
        /// </summary>
        public bool SelectionMaskIsActive 
        { 
            get 
            {
                // Same condition that ExecuteReCompose uses to decide between composing the mask
                // tree and filling the mask with 1.
                return mSelectionMaskRoot.Children.Count >0 && voxelDataObject.UseSelectionMask; 
            } 
        }


        /// <summary>
        /// Holds ChannelCount images followed by one extra image, so the last element is always the
        /// selection mask slice.
        /// </summary>
        ObservableCollection<MLImage2D> channelSections = new ObservableCollection<MLImage2D>();
        private ObservableCollection<MLLayer> mAllLayers = new ObservableCollection<MLLayer>();

        /// <summary>
        /// FindLayer searches only this flat collection, not the Root and SelectionMaskRoot trees;
        /// the setter replaces the whole collection and raises a change notice.
        /// </summary>
        public ObservableCollection<MLLayer> AllLayers
        {
            get
            {
                return mAllLayers;
            }
            set
            {
                mAllLayers = value;
                NotifyPropertyChanged("AllLayers");
            }
        }
        /// <summary>
        /// The voxel object must already have its Layout and SelectionMask set, because both roots
        /// copy a layout from it here.
        /// </summary>
        public MLLayerManager(MLRoot _voxelDataObject)
        {
            voxelDataObject = _voxelDataObject;

            mRoot = new MLLayer();
            mRoot.LayerName = "RootLayer";
            mRoot.LayerMan = this;
            mRoot.Layout = VoxelDataObject.Layout;

            mSelectionMaskRoot = new MLLayer();
            mSelectionMaskRoot.LayerName = "RootSelectionLayer";
            mSelectionMaskRoot.LayerMan = this;

            // The mask root takes the mask's own layout, so its layers are applied to the mask
            // rather than to the main voxel channels.
            mSelectionMaskRoot.Layout = VoxelDataObject.SelectionMask.Layout;

            // Any change of section level refreshes the atlas slices without a full recompose.
            VoxelDataObject.OnSectionLevelAltered+=new MLRoot.SectionLevelAlteredHandler(VoxelDataObject_OnSectionLevelAltered);
        }

        void VoxelDataObject_OnSectionLevelAltered(MLRoot sender)
        {
            UpdateSections();
        }

        public virtual void GatherResources(string rootfolder, string folder)
        {
            Root.GatherResources(rootfolder, folder);
            SelectionMaskRoot.GatherResources(rootfolder, folder);
        }


        public MLLayer SelectedLayer
        {
            get { return selectedLayer; }
            set { selectedLayer = value; NotifyPropertyChanged("SelectedLayer"); }
        }

        /// <summary>
        /// Linear scan that returns the first layer with a matching GUID, or null if none matches.
        /// </summary>
        public MLLayer FindLayer(Guid instguid)
        {
            foreach(var l in mAllLayers)
            {
                if (l.InstanceGUID == instguid) return l;
            }
            return null;
        }

        void UpdateSections()
        {
            // The images are rebuilt only when the count is wrong; for example, 3 channels need 4
            // images, and if 4 already exist they are reused.
            if (channelSections.Count!=VoxelDataObject.ChannelCount+1)
            {
                channelSections.Clear();
                for(int i=0; i<VoxelDataObject.ChannelCount;i++)
                    channelSections.Add(new MLImage2D());
                channelSections.Add(new MLImage2D());
            }
            for (int i = 0; i < VoxelDataObject.ChannelCount; i++)
                channelSections[i].FromChannelSection(VoxelDataObject, i, (int)(VoxelDataObject.SectionZNorm * VoxelDataObject.Rz + 0.5));
            // The mask slice reads channel 0 of the selection mask at the same slice index as the
            // data channels.
            channelSections.Last().FromChannelSection(voxelDataObject.SelectionMask, 0, (int)(VoxelDataObject.SectionZNorm * VoxelDataObject.Rz + 0.5));
        }


        /// <summary>
        /// Availible sections for the atlas view
        /// </summary>
        public ObservableCollection<MLImage2D> ChannelSections { get { return channelSections; } }

        /// <summary>
        /// The group names "Root" and "SelectionMaskRoot" must match those read in DeSerialize.
        /// </summary>
        public void Serialize(CRasterFileChunkGroup _parent)
        {
            CFileSerializableAttr.AutoSerialize(Root, _parent.AddGroup("Root"));
            CFileSerializableAttr.AutoSerialize(SelectionMaskRoot, _parent.AddGroup("SelectionMaskRoot"));
        }
        public void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // Both trees are emptied first so layers from the previous state do not remain
            // alongside the loaded ones.
            Root.Clear();
            SelectionMaskRoot.Clear();
            CFileSerializableAttr.AutoDeSerialize(Root, _parent.GetGroup("Root"));
            CFileSerializableAttr.AutoDeSerialize(SelectionMaskRoot, _parent.GetGroup("SelectionMaskRoot"));
            // Unlike ReCompose, this sets only the flag and does not call ScheduleRedraw.
            NeedRecompose = true;
        }

        /// <summary>
        /// Streaming and lookup by name go through the tissue tree only, never the selection mask
        /// tree.
        /// </summary>
        public bool StreamData(VoxelImageRemoteData v)
        {
            return Root.StreamData(v);
        }

        public VoxelImageRemoteData GetVoxelData(string name)
        {
            return Root.GetVoxelData(name);
        }

        protected void ExecuteReCompose()
        {
            // Order matters: clearing, then applying every layer, then clamping to 0..1 gives
            // results that do not depend on earlier contents.
            VoxelDataObject.Clear();
            Root.Apply(VoxelDataObject);
            VoxelDataObject.CapValues(0, 1);

            //If the voxel-data object has mesh data the layer structure might include some shapes that form its boundary
            //Apply the shape define mask combination

            if (voxelDataObject.Meshes.HasMesh)
            {

                VoxelChannel shapechannel = voxelDataObject.GetChannel(VoxelImageLayout.SHAPECHANNEL);
                VoxelChannel masterchannel = voxelDataObject.Meshes.VMesh.Voxels.GetChannel(VoxelImageLayout.SHAPECHANNEL);

                // Element-wise multiply only when both channels exist and have the same total
                // size; a composed 0.8 over a master value of 0 becomes 0.
                if (shapechannel != null && masterchannel != null && shapechannel.RTotal == masterchannel.RTotal)
                {
                    for (int i = 0; i < shapechannel.RTotal; i++)
                    {
                        shapechannel.Data[i] *= masterchannel.Data[i];
                    }


                }
            }



            // Raised after the mesh masking so listeners see the final shape channel.
            VoxelDataObject.VoxelsChanged();

            //Do selectionmask if nescessary
            if (SelectionMaskRoot.Children.Count > 0 && voxelDataObject.UseSelectionMask)
            {
                voxelDataObject.SelectionMask.Clear();
                SelectionMaskRoot.Apply(voxelDataObject.SelectionMask);
                voxelDataObject.SelectionMask.CapValues(0, 1);
                voxelDataObject.SelectionMask.VoxelsChanged();
            }
            else
                voxelDataObject.SelectionMask.Channels[0].Fill(1d);
            // Slices are refreshed last so they show the newly composed voxels and mask.
            UpdateSections();

        }

        /// <summary>
        /// ReCompose is called after emptying both trees so the voxels are rebuilt from the empty
        /// trees on the next check.
        /// </summary>
        public void Clear()
        {
            Root.Clear();
            SelectionMaskRoot.Clear();
            ReCompose();
        }

        private bool NeedRecompose = true;

        /// <summary>
        /// Will recalculate the voxels during next update loop
        /// </summary>
        public void ReCompose()
        {
            // Repeated calls before the next UpdateCheck result in a single recompose.
            NeedRecompose = true;
            VoxelDataObject.ScheduleRedraw();
            Console.WriteLine("Recompose()");
        }



        #region IRenderable Members

        public void Render(RenderingContext rc)
        {
            if (VoxelDataObject.Frozen)
                return;

            Root.Render(rc);

            SelectionMaskRoot.Render(rc);
        }

        #endregion


        public virtual void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            if (VoxelDataObject.Frozen)
                return;
            Root.RenderOverlay(v, rc);
            SelectionMaskRoot.RenderOverlay(v, rc);
        }

        public void UpdateCheck()
        {
            if (VoxelDataObject.Frozen)
                return;
            if (NeedRecompose)
            {
                ExecuteReCompose();
                // The flag is reset only after the rebuild returns, so if ExecuteReCompose throws,
                // the next check tries again.
                NeedRecompose = false;
            }
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Needed to notify GUI about changes that require a redraw
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
