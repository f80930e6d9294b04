/*
 * Wraps one shared, registered filter prototype and a private filter instance made from it. The
 * prototype supplies the layer's name, description, icon and default composition function, while
 * the instance does the work: it applies the filter, draws, gathers resources, builds the UI and
 * holds the saved settings. When the layer stack composes, it calls Apply with source, destination
 * and mask, and the layer passes its composition functions on to the instance. A saved project
 * names the prototype by GUID, so loading finds it in the registry first and then reads the
 * settings onto a fresh instance.
 */
using System;
using System.Windows.Media.Imaging;
using CSerializer;
using MonolithLib;
using RenderingGeneric;
using WPFHelper = WPFControlExtensions.WPFHelper;

namespace MonolithCore
{
    /// <summary>
    /// Layer that runs one whole-image filter (VoxelFilter) on the image below it, composing each
    /// channel with the layer's composition function for that channel. The filter is made from a
    /// prototype, and a change of its settings recomposes the layer stack.
    /// </summary>
    public class MLLayerFilter : MLLayer
    {
        /// <summary>
        /// Only the instance in filter is cleared and disposed by this layer; the prototype is just
        /// referenced and dropped.
        /// </summary>
        VoxelFilter mFilterPrototype = null;
        VoxelFilter filter = null;
        /// <summary>
        /// Keeps a second Dispose from running RemoveFilter and base.Dispose again.
        /// </summary>
        bool disposed = false;

        public MLLayerFilter()
        { }

        public static MLLayerFilter Create(VoxelFilter _filterPrototype)
        {
            // The object initializer goes through the FilterPrototype setter, so the returned
            // layer already holds its filter. A null prototype gives a layer with no filter, named
            // "Filter".
            return new MLLayerFilter() { FilterPrototype = _filterPrototype };
        }

        public override int MaxChildren { get { return 0; } }
        public override bool AppearsInUI { get { return false; } }
        public override Guid GUID { get { return new Guid("{6E2F9B41-3A7C-4D58-B0E1-8C4A5D9F2B63}"); } }

        public override string TypeName
        {
            get
            {
                if (FilterPrototype != null)
                    return FilterPrototype.TypeName;
                return "Filter";
            }
        }

        public override string Description { get { if (FilterPrototype != null) return FilterPrototype.Description; else return "filter"; } }

        protected override VoxelCompositionFunction DefaultCompositionFunction
        {
            get
            {
                if (FilterPrototype != null)
                    return FilterPrototype.DefaultCompositionFunction;
                return base.DefaultCompositionFunction;
            }
        }

        /// <summary>
        /// Setting a prototype replaces the running filter by a new one of the prototype's type.
        /// </summary>
        public VoxelFilter FilterPrototype
        {
            get { return mFilterPrototype; }
            set
            {
                // Setting the same prototype again keeps the running filter and its settings;
                // setting null removes the filter and leaves the layer inert.
                if (mFilterPrototype == value)
                    return;
                mFilterPrototype = value;
                RemoveFilter();
                if (mFilterPrototype != null)
                {
                    filter = mFilterPrototype.Create();
                    filter.TParent = this;
                    filter.OnFilterUpdate += Filter_OnFilterUpdate;
                }
            }
        }

        void RemoveFilter()
        {
            if (filter == null)
                return;
            // Unhooked before disposal so the old filter can no longer request a recompose.
            filter.OnFilterUpdate -= Filter_OnFilterUpdate;
            filter.Clear();
            filter.TParent = null;
            filter.Dispose();
            filter = null;
        }

        void Filter_OnFilterUpdate(object sender, VoxelChannelFilter.VoxelChannelFilterUpdateEventArgs e)
        {
            RequestRecompose();
        }

        #region Serialization
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
            // With no filter, only the base layer data is written, so loading finds no GUID and
            // leaves the layer empty.
            if (filter == null)
                return;
            // The type name is written, but DeSerialize looks up the prototype by GUID alone.
            _parent.AddToken("FilterPrototypeType", FilterPrototype.GetType().Name);
            _parent.AddToken("FilterPrototypeGUID", FilterPrototype.GUID.ToString());
            CFileSerializableAttr.AutoSerialize(filter, _parent.AddGroup("Filter"));
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            // A layer saved without a filter, or with one that is no registered prototype, stays
            // empty.
            string guid = _parent.GetDataByName<string>("FilterPrototypeGUID");
            if (guid == null)
                return;
            VoxelObject proto;
            if (!VoxelObject.GUIDPrototypes.TryGetValue(new Guid(guid), out proto))
                return;
            // The prototype must be set before the settings are read, because a new prototype
            // makes a fresh filter that AutoDeSerialize then fills. If the registered object is
            // not a VoxelFilter, `as` gives null and any filter is removed.
            FilterPrototype = proto as VoxelFilter;
            if (filter != null)
                CFileSerializableAttr.AutoDeSerialize(filter, _parent.GetGroup("Filter"));
        }
        #endregion

        public override void GatherResources(string rootfolder, string folder)
        {
            if (filter != null)
                filter.GatherResources(rootfolder, folder);
            base.GatherResources(rootfolder, folder);
        }

        public override void CopyPropertiesTo(MLLayer _other)
        {
            MLLayerFilter mlf = _other as MLLayerFilter;
            // Only the prototype is handed over here; if the other layer already had the same
            // prototype, the setter returns early and its filter is kept as it was.
            if (mlf != null)
                mlf.FilterPrototype = FilterPrototype;
            base.CopyPropertiesTo(_other);
        }

        protected override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
        {
            // Without a filter, nothing is written to _dst.
            if (filter == null)
                return;
            filter.Apply(_src, _dst, _mask, CompositionFs);
        }

        public override void Render(RenderingContext rc)
        {
            // The base layer draws first, so the filter's own drawing comes on top.
            base.Render(rc);
            if (filter != null)
                filter.Render(rc);
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            base.RenderOverlay(v, rc);
            if (filter != null)
                filter.RenderOverlay(v, rc);
        }

        #region UI
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
            // A filter without UI adds no properties button at all.
            if (filter == null || !filter.HasUI)
                return;
            BitmapImage img = WPFHelper.GetImageFromResource("Resources/properties.png", "MonolithCoreWPFControls");
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = img;
            // The pushes and pops must pair up in reverse order: the button panel, then the data
            // context, then the context is popped, then the panel.
            ui.PopLauncherPanel.PushPopButtonPanel(image, null);
            // The filter is the data context while it builds, so bindings without an explicit
            // source target it.
            ui.PopLauncherPanel.PushDataContext(filter);
            filter.BuildUI(ui.PopLauncherPanel);
            ui.PopLauncherPanel.PopDataContext();
            ui.PopLauncherPanel.PopPanel();
        }

        public override BitmapImage Icon
        {
            get
            {
                if (FilterPrototype != null)
                    return FilterPrototype.Icon;
                return null;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            // On the finalizer path (disposing false) the filter is not touched; the layer is only
            // marked disposed.
            if (disposing)
            {
                mFilterPrototype = null;
                RemoveFilter();
            }
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
