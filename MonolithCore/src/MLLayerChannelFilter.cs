/*
 * Applies one filter type per channel of a voxel image as a layer, or one shared filter for all
 * channels, and saves, draws and builds editing UI for those filters. A prototype filter supplies
 * the type, and RebuildFilters fits the channel-to-filter map to the current layout and to the
 * common-settings flag whenever the prototype, layout or flag changes. Filter updates raise a
 * recompose request, and Apply then runs each filter on its channel. A tab control shows one tab
 * per filter, whose wrapper builds that filter's controls. Two structs describe a triangle and its
 * crossings with lines parallel to the x axis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CGeometrica;
using CSerializer;
using MonolithCore;
using MonolithLib;
using RenderingGeneric;
using UICreationContext = WPFControlExtensions.UICreationContext;
using WPFHelper = WPFControlExtensions.WPFHelper;

namespace MonolithCore
{
	public class MLLayerChannelFilter : MLLayer
	{

        /// <summary>
        /// Maps a channel name, or "Common Settings" in shared mode, to its filter instance.
        /// </summary>
        private Dictionary<string, VoxelChannelFilter> Filters = new Dictionary<string,VoxelChannelFilter>();
        /// <summary>
        /// Holds the same filters as Filters for UI binding, so every add, remove or rename updates
        /// both together.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<VoxelChannelFilter> oFilters = new System.Collections.ObjectModel.ObservableCollection<VoxelChannelFilter>();

        /// <summary>
        /// Marked for attribute serialization; when true, a single filter serves every channel.
        /// </summary>
        [CFileSerializableAttr]
        protected bool hasCommonChannelSettings = false;

        VoxelChannelFilter mFilterPrototype = null;
        bool disposed = false;


		public MLLayerChannelFilter()
		{}

        /// <summary>
        /// Setting FilterPrototype through the initializer runs RebuildFilters, which creates
        /// filters only if a layout is already set.
        /// </summary>
        public static MLLayerChannelFilter Create(VoxelChannelFilter _filterPrototype)
        {
            return new MLLayerChannelFilter() { FilterPrototype = _filterPrototype };
        }
        
        public override int MaxChildren { get { return 0; } }
        public override bool AppearsInUI { get { return false; } }
        /// <summary>
        /// Copies the keys first because RemoveFilter deletes from Filters, and deleting during
        /// enumeration of the dictionary would throw.
        /// </summary>
        public override void Clear()
        {
            List<string> clist = new List<string>();
            clist.AddRange(Filters.Keys);
            foreach (string c in clist)
                RemoveFilter(c);
            base.Clear();
        }

        /// <summary>
        /// TypeName, Description, Icon and DefaultCompositionFunction all come from the prototype,
        /// with fixed fallbacks when it is null.
        /// </summary>
        public override string TypeName
        {
            get
            {
                if (FilterPrototype != null)
                    return FilterPrototype.TypeName;
                return "Filter";
            }
        }
        public override System.Guid GUID { get { return new Guid("{4341A3AF-FD8F-4F4F-AEAD-475888C638A6}"); } }
        /// <summary>
        /// Lets each channel filter gather its own resources before the base layer does.
        /// </summary>
        public override void GatherResources(string rootfolder, string folder)
        {
            foreach (KeyValuePair<string, VoxelChannelFilter> pair in this.Filters)
                pair.Value.GatherResources(rootfolder, folder);
            base.GatherResources(rootfolder, folder);
        }

        public override string Description { get { if (FilterPrototype != null) return FilterPrototype.Description; else return "filter"; } }
        #region Serialization
        protected override VoxelCompositionFunction DefaultCompositionFunction
        {
            get
            {
                if (this.FilterPrototype != null)
                    return FilterPrototype.DefaultCompositionFunction;
                return base.DefaultCompositionFunction;
            }
        }
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);

            // Without a prototype nothing beyond the base data is written. DeSerialize then
            // finds no GUID token and restores only the base data.
            if (this.FilterPrototype == null)
                return;

            // The type name token is written, but DeSerialize reads only the GUID token to find
            // the prototype.
            _parent.AddToken("FilterPrototypeType", this.FilterPrototype.GetType().Name);
            _parent.AddToken("FilterPrototypeGUID", FilterPrototype.GUID.ToString());
            // Each filter's fields go into a child group named after its channel key, which
            // DeSerialize uses to recreate the filter.
            CRasterFileChunkGroup filters = _parent.AddGroup("Filters");
            CRasterFileChunkGroup cg;
            foreach (KeyValuePair<string, VoxelChannelFilter> pair in Filters)
            {
                cg = filters.AddGroup(pair.Key);
                CFileSerializableAttr.AutoSerialize(pair.Value, cg);
            }
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);

            // An absent GUID, or one not found among the registered prototypes, leaves the layer
            // with only its base data.
            string guidText = _parent.GetDataByName<string>("FilterPrototypeGUID");
            if (string.IsNullOrEmpty(guidText))
                return;
            Guid guid = new Guid(guidText);
            if (!VoxelObject.GUIDPrototypes.ContainsKey(guid))
                return;
            // Setting the prototype runs RebuildFilters first, so filters for the layout's
            // channels may already exist before the saved groups are read.
            this.FilterPrototype = VoxelObject.GUIDPrototypes[guid] as VoxelChannelFilter;

            CRasterFileChunkGroup filters = _parent.GetGroup("Filters");
            foreach (CRasterFileChunkGroup cg in from element in filters.Children where element is CRasterFileChunkGroup select element as CRasterFileChunkGroup)
            {
                // AddFilter returns an existing filter for that name or creates one, and the saved
                // settings are loaded into it in either case.
                CFileSerializableAttr.AutoDeSerialize(AddFilter((cg as CRasterFileChunk).Name), cg);
            }


        }
        #endregion
        #region Properties
        public bool HasCommonChannelSettings
        {
            get { return this.hasCommonChannelSettings; }
            // Rebuilds the filter set before requesting a recompose, so the recomposed image uses
            // the new arrangement.
            set
            {
                if (hasCommonChannelSettings == value)
                    return;
                this.hasCommonChannelSettings = value;
                this.RebuildFilters();
                this.RequestRecompose();
                NotifyPropertyChanged("HasCommonChannelSettings");
            }
        }

        public VoxelChannelFilter FilterPrototype
        {
            get
            {
                return mFilterPrototype;
            }
            // Assigning the same prototype again does nothing, so existing filters and their
            // settings survive.
            set
            {
                if (mFilterPrototype == value)
                    return;
                mFilterPrototype = value;
                this.RebuildFilters();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<VoxelChannelFilter> OFilters
        {
            get { return oFilters; }
        }
        #endregion
        #region Derived Load/Save
        /// <summary>
        /// Only the prototype is passed on; the target's filters come from its own RebuildFilters,
        /// which runs only when the prototype differs.
        /// </summary>
        public override void CopyPropertiesTo(MLLayer _other)
		{
            MLLayerChannelFilter mlr = _other as MLLayerChannelFilter;
            if (mlr != null)
            {
                mlr.FilterPrototype = FilterPrototype;
            }
            base.CopyPropertiesTo(_other);
        }
        #endregion

        #region Derived MLLayer interfaces
        public override VoxelImageLayout Layout
        {
            get
            {
                return base.Layout;
            }
            // Rebuilding after the base stores the layout makes the filters follow the new channel
            // list.
            set
            {
                base.Layout = value;
                this.RebuildFilters();
            }
        }


        /// <summary>
        /// Requires a non-null FilterPrototype, since each new filter comes from its Create method.
        /// The filter is tied to this layer and subscribed to updates, and for an existing channel
        /// the same instance is returned unchanged.
        /// </summary>
        VoxelChannelFilter AddFilter(string channel)
        {
            if (Filters.ContainsKey(channel))
                return Filters[channel];
            Filters[channel] = this.FilterPrototype.Create();
            Filters[channel].ApplicationChannel = channel;
            Filters[channel].TParent = this;
            Filters[channel].OnFilterUpdate += new VoxelChannelFilter.FilterUpdateHandler(MLLayerChannelFilter_OnFilterUpdate);
            oFilters.Add(Filters[channel]);
            return Filters[channel];
        }

        /// <summary>
        /// Detaches, clears and disposes the filter, then takes it out of both collections; an
        /// unknown channel returns null.
        /// </summary>
        VoxelChannelFilter RemoveFilter(string channel)
        {
            if (!Filters.ContainsKey(channel))
                return null;
            VoxelChannelFilter ret = Filters[channel];
            ret.Clear();
            ret.TParent = null;
            ret.OnFilterUpdate -= MLLayerChannelFilter_OnFilterUpdate;
            ret.Dispose();
            Filters.Remove(channel);
            oFilters.Remove(ret);
            return ret;
        }

        /// <summary>
        /// Does nothing until both a layout and a prototype exist. Shared mode keeps one filter
        /// under "Common Settings". Per-channel mode reuses filters of vanished channels for new
        /// ones before creating any. So settings carry over when the layout or mode changes.
        /// </summary>
        public void RebuildFilters()
        {
            List<string> toremove = new List<string>();
            if (this.mLayout != null && this.mFilterPrototype != null)
            {
                if (this.hasCommonChannelSettings)
                {
                    // With no filters yet, a single new shared filter is enough and nothing else
                    // needs fitting.
                    if (Filters.Count == 0)
                    {
                        this.AddFilter("Common Settings");
                        return;
                    }
                    // Keeps the filter of the layout's first channel when there is one, else
                    // whichever filter comes first in the map.
                    string channel = mLayout.Channels[0];
                    if (!Filters.ContainsKey(channel))
                        channel = Filters.Keys.First();
                    VoxelChannelFilter prototype = Filters[channel];
                    // Removal is collected first and done after the loop, because RemoveFilter
                    // changes Filters.
                    foreach (string filterchannel in Filters.Keys)
                    {
                        if (Filters[filterchannel] != prototype)
                            toremove.Add(filterchannel);
                    }
                    foreach (string c in toremove)
                        RemoveFilter(c);
                    // By now only the kept filter is left, so clearing both collections and adding
                    // it back renames it to the shared key.
                    Filters.Clear();
                    oFilters.Clear();
                    Filters["Common Settings"] = prototype;
                    prototype.ApplicationChannel = "Common Settings";
                    oFilters.Add(prototype);
                }
                else
                {
                    // Any filter whose key is not a layout channel, including "Common Settings",
                    // becomes a candidate for reuse.
                    foreach (string channel in Filters.Keys)
                        if ( !Enumerable.Contains(mLayout.Channels, channel))
                            toremove.Add(channel);
                    foreach (string channel in mLayout.Channels)
                    {
                        if (!Filters.ContainsKey(channel))
                        {
                            // Example: layout R, G, B with filters for R and "Common Settings". G
                            // takes over the shared filter, renamed to G. B finds no candidate
                            // left and gets a new filter. Nothing remains to remove.
                            if (toremove.Count != 0)
                            {
                                string ch = toremove[0];
                                toremove.RemoveAt(0);
                                VoxelChannelFilter filter = Filters[ch];
                                Filters.Remove(ch);
                                oFilters.Remove(filter);
                                Filters[channel] = filter;
                                filter.ApplicationChannel = channel;
                                oFilters.Add(filter);
                            }
                            else
                            {
                                AddFilter(channel);
                            }
                        }
                    }
                    // Candidates not reused by a new channel are disposed here.
                    foreach (string c in toremove)
                        RemoveFilter(c);
                }
            }
        }
        /// <summary>
        /// Any change inside a filter marks the layer for recomposition.
        /// </summary>
        void MLLayerChannelFilter_OnFilterUpdate(object sender, VoxelChannelFilter.VoxelChannelFilterUpdateEventArgs e)
        {
            this.RequestRecompose();
        }



		protected override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
		{
            // Without a prototype or any filter the destination is left as it is.
            if (this.FilterPrototype == null || Filters.Count == 0)
                return;

            if (this.hasCommonChannelSettings)
            {
                // In shared mode Filters holds one entry, which is applied to every channel of the
                // source layout in turn.
                VoxelChannelFilter filter = Filters.First().Value;
                foreach (string channel in _src.Layout.Channels)
                {
                    VoxelChannel srcchannel = _src.GetChannel(channel);
                    VoxelChannel dstchannel = _dst.GetChannel(channel);
                    VoxelCompositionFunction comp = CompositionFs.GetFunction(channel);
                    // Channels missing from the source or destination, or whose composition
                    // function is the disabled one, are skipped.
                    if (srcchannel == null || dstchannel == null || comp is VoxelCompositionFunctionDisabled)
                        continue;
                    filter.Apply(srcchannel, dstchannel, _mask, comp);
                }
            }
            else
            {
                // Per-channel filters run in parallel, one task per map entry, each writing only
                // its own destination channel.
                Parallel.ForEach(Filters, (FPair) =>
                    {
                        string channel = FPair.Key;
                        VoxelChannel srcchannel = _src.GetChannel(channel);
                        VoxelChannel dstchannel = _dst.GetChannel(channel);
                        VoxelCompositionFunction comp = CompositionFs.GetFunction(channel);
                        if (srcchannel == null || dstchannel == null || comp is VoxelCompositionFunctionDisabled)
                            return;
                        Filters[channel].Apply(srcchannel, dstchannel, _mask, comp);
                    });
            }
		}

		/// <summary>
		/// The base layer draws first, then each filter adds its own drawing; RenderOverlay follows
		/// the same order.
		/// </summary>
		public override void Render(RenderingContext rc)
		{
            base.Render(rc);
            foreach (string channel in Filters.Keys)
            {
                Filters[channel].Render(rc);
            }

        }

		public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
		{
            base.RenderOverlay(v, rc);
            foreach (string channel in Filters.Keys)
            {
                Filters[channel].RenderOverlay(v, rc);
            }
		}
        #endregion

        #region UI
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
            // No panel is built without a prototype or when the filter type has no UI.
            if (FilterPrototype == null || !FilterPrototype.HasUI)
                return;
            BitmapImage img = WPFHelper.GetImageFromResource("Resources/properties.png", "MonolithCoreWPFControls");
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = img;
            // Opens a pop-out panel behind a properties icon; the controls below go into it until
            // PopPanel closes it.
            ui.PopLauncherPanel.PushPopButtonPanel(image, null);

            // Two-way binding to HasCommonChannelSettings, so ticking the box runs the property
            // setter and rebuilds the filters.
            System.Windows.Controls.CheckBox CCheckBox = ui.PopLauncherPanel.AddCCheckBox(this.HasCommonChannelSettings,
                "common settings", "HasCommonChannelSettings", this, System.Windows.Data.BindingMode.TwoWay);
            CCheckBox.ToolTip = "set to true to use common filter settings for all channels";

            FilterTabControl tabControl = new FilterTabControl();
            tabControl.UiBuilder = ui;
            // Tabs follow oFilters, so renames and rebuilds show at once, each headed by the
            // filter's ApplicationChannel.
            tabControl.ItemsSource = this.oFilters;
            tabControl.DisplayMemberPath = "ApplicationChannel";
            ui.PopLauncherPanel.AddControl(tabControl);
        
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

        #region IDisposable Members
        /// <summary>
        /// Clearing the prototype first is harmless, since RebuildFilters does nothing without one.
        /// The flag makes a second call return early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                this.FilterPrototype = null;
                foreach (string key in Filters.Keys)
                    Filters[key].Dispose();
                Filters = null;
                oFilters = null;
            }
            disposed = true;

            base.Dispose(disposing);
        }
        #endregion

	}

    /// <summary>
    /// Tab control whose tab content is a wrapper building the selected filter's controls with the
    /// UiBuilder set on this control.
    /// </summary>
    public class FilterTabControl : TabControl
    {
        public static readonly DependencyProperty UiBuilderProperty =
         DependencyProperty.Register("UiBuilder", typeof(MLLayerUIBuilder), typeof(FilterTabControl));
        public MLLayerUIBuilder UiBuilder
        {
            get { return (MLLayerUIBuilder)GetValue(UiBuilderProperty); }
            set { SetValue(UiBuilderProperty, value); }
        }

        public FilterTabControl() : base()
        {

            this.TabStripPlacement = System.Windows.Controls.Dock.Top;
            // Each tab's content is the selected filter (its DataContext) shown through a wrapper
            // that builds the filter's controls with this tab control's UiBuilder.
            FrameworkElementFactory wrapper = new FrameworkElementFactory(typeof(VoxelChannelFilterControlWrapper));
            // The wrapper finds its UiBuilder by searching up the visual tree for the nearest
            // FilterTabControl.
            wrapper.SetBinding(VoxelChannelFilterControlWrapper.UiBuilderProperty, new System.Windows.Data.Binding("UiBuilder")
            {
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(FilterTabControl), 1)
            });
            this.ContentTemplate = new DataTemplate() { VisualTree = wrapper };
        }

        /// <summary>
        /// When selection is lost, for example after oFilters is cleared and refilled in a rebuild,
        /// the first tab is selected again.
        /// </summary>
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (this.SelectedItem == null && this.SelectedIndex != 0)
                this.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Hosts the controls of one filter, rebuilt whenever either the filter in its DataContext or
    /// the UiBuilder changes.
    /// </summary>
    public class VoxelChannelFilterControlWrapper : System.Windows.Controls.StackPanel
    {

        public static readonly DependencyProperty UiBuilderProperty =
            DependencyProperty.Register("UiBuilder", typeof(MLLayerUIBuilder), typeof(VoxelChannelFilterControlWrapper), new PropertyMetadata(UiBuilderChangedCallBack));



        public MLLayerUIBuilder UiBuilder
        {
            get { return (MLLayerUIBuilder)GetValue(UiBuilderProperty); }
            set { SetValue(UiBuilderProperty, value); }
        }
        private static void UiBuilderChangedCallBack(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
        {
            VoxelChannelFilterControlWrapper control = (VoxelChannelFilterControlWrapper)controlInstance;
            if (control == null)
                return;
            // Either value may arrive first through binding, and each arrival triggers a rebuild;
            // ReBuildFilter waits until both are present.
            if (args.NewValue != args.OldValue)
                control.ReBuildFilter();
        }

        protected VoxelChannelFilter VCFilter = null;

        public VoxelChannelFilterControlWrapper()
            : base()
        {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(VoxelChannelFilterControlWrapper_DataContextChanged);
        }

        void VoxelChannelFilterControlWrapper_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VoxelChannelFilter nfilter = this.DataContext as VoxelChannelFilter;
            if (nfilter == VCFilter)
                return;
            VCFilter = nfilter;
            ReBuildFilter();
        }

        /// <summary>
        /// Old controls are removed first, so a cleared filter or builder leaves the panel empty.
        /// </summary>
        protected void ReBuildFilter()
        {
            this.Children.Clear();

            if (VCFilter == null || UiBuilder == null)
                return;
            // Controls for the filter go into this panel, with the pop-out target panel passed as
            // the context's first argument.
            UICreationContext context = new UICreationContext(UiBuilder.PopLauncherPanel.PopTargetPanel, this, VCFilter);
            VCFilter.BuildUI(context);


        }
    }
    /// <summary>
    /// One crossing found by IntersectXaxis: the x coordinate and the x component of the triangle's
    /// normal, whose sign tells which way the triangle faces along x.
    /// </summary>
    public struct MLTriangleXCut
    {
        public double X, Orientation;
        public MLTriangleXCut(double _x, double _orientation)
        {
            X = _x;
            Orientation = _orientation;
        }
    }
    public struct MLTriangle
    {
        public CBBox Bbox;
        public CVector N, V0, V1, V2;

        /// <summary>
        /// Used as the degeneracy threshold and as slack on the bounding box and barycentric
        /// bounds, so points on edges count as hits.
        /// </summary>
        public static double Tolerance = 0.00000001;

        public MLTriangle(CVector v0, CVector v1, CVector v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;

            // Normal is not normalized; its length is twice the triangle's area.
            N = CVector.CrossProduct(v1 - v0, v2 - v0);

            this.Bbox = new CBBox(V0, V0);
            Bbox.Min.FindMin(V1);
            Bbox.Min.FindMin(V2);
            Bbox.Max.FindMax(V1);
            Bbox.Max.FindMax(V2);
            Bbox.Expand(Tolerance, Tolerance, Tolerance);
        }

        /// <summary>
        /// Intersects the line through (y, z) parallel to the x axis with the triangle, using the
        /// yz projection and Cramer's rule for barycentric weights u, v. det equals minus N.x, so
        /// triangles edge-on to x give no hit. Example: V0=(0,0,0), V1=(0,1,0), V2=(0,0,1),
        /// y=z=0.25 gives det -1, u=v=0.25 and x=0, and adds the cut (0, 1).
        /// </summary>
        public bool IntersectXaxis(double y, double z, List<MLTriangleXCut> xs)
        {
            CVector e0 = V1 - V0;
            CVector e1 = V2 - V0;

            double det = e0.z * e1.y - e0.y * e1.z;

            if (Math.Abs(det) < Tolerance)
                return false;
            det = 1 / det;
            double ty = y - V0.y;
            double tz = z - V0.z;
            double u = (e1.y * tz - e1.z * ty) * det;

            if (u < -Tolerance)
                return false;

            double v = (e0.z * ty - e0.y * tz) * det;

            if (v < -Tolerance)
                return false;

            if (u + v > 1 + Tolerance)
                return false;

            // Solves the line and plane equations for x using the same inverse determinant as u
            // and v.
            double x = V0.x - (-e0.z * e1.x * ty + e0.x * e1.z * ty + e0.y * e1.x * tz - e0.x * e1.y * tz) * det;
            xs.Add(new MLTriangleXCut(x, N.x));
            return true;
        }


        /// <summary>
        /// MinZ and MaxZ include the tolerance added to the bounding box.
        /// </summary>
        public double MinZ { get { return Bbox.Min.z; } }
        public double MaxZ { get { return Bbox.Max.z; } }
    }
}
