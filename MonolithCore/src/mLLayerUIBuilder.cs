/*
 * Provides WPF-facing models for the layer tree and the tool palette. MLLayerUIManager listens to
 * the layer manager's AllLayers and keeps one MLLayerUIBuilder per layer, in a dictionary and in
 * an observable list. It creates builders for new layers and destroys builders whose layers have
 * gone. Each builder creates three UICreationContext panels, lets its layer fill them through
 * BuildUI, and mirrors the layer's Children as a collection of builders fetched from the manager.
 * Tools are grouped into MLToolCategory objects by category name, and each tool is wrapped in a
 * precursor chosen by its type. The pre-control classes pair a UI element with the builder it
 * belongs to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MonolithLib;
using System.Collections.ObjectModel;
using WPFControlExtensions;
using Microsoft.Win32;
using System.Collections.Specialized;

namespace MonolithCore
{
    /// <summary>
    /// Base for UI items tied to one builder. UiManager and Layer are read through that builder on
    /// every access, not stored.
    /// </summary>
    public class MLLayerPreControl: INotifyPropertyChanged
    {
        private MLLayerUIBuilder uiBuilder;
        public MLLayerPreControl(MLLayerUIBuilder _uiBuilder)
        {
            uiBuilder = _uiBuilder;
        }

        public MLLayerUIBuilder UiBuilder
        {
            get
            {
                return uiBuilder;

            }
        }
        public MLLayerUIManager UiManager
        {
            get
            {
                return UiBuilder.UiManager;

            }
        }
        public MLLayer Layer
        {
            get
            {
                return UiBuilder.Layer;

            }
        }

        public MLMasterStyler Styler { get { return MLMasterStyler.Styler; } }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs a single UI element with its builder, for use as a tab.
    /// </summary>
    public class MLLayerTabControl:MLLayerPreControl
    {
        private System.Windows.UIElement element;

        public MLLayerTabControl(System.Windows.UIElement _element,  MLLayerUIBuilder _uiBuilder):
        base(_uiBuilder)
        {
            element = _element;
        }

        public System.Windows.UIElement Element
        {
            get { return element; }
        }

    }
    /// <summary>
    /// Pairs a named options element with its builder.
    /// </summary>
    public class MLLayerOptionsPanel : MLLayerPreControl
    {
        private System.Windows.UIElement element;
        private string name;
        public MLLayerOptionsPanel(string _name,System.Windows.UIElement _element, MLLayerUIBuilder _uiBuilder) :
        base(_uiBuilder)
        {
            element = _element;
            name = _name;
        }

        public System.Windows.UIElement Element
        {
            get { return element; }
        }

        public string Name
        {
            get { return name; }
        }

    }
    /// <summary>
    /// Holds a pop-up's button content, header and body element together with its builder.
    /// </summary>
    public class MLLayerPopUp : MLLayerPreControl
    {
        private System.Windows.UIElement element;
        private object header;
        private object popButtonContent;
        public MLLayerPopUp(object _popButtonContent, object _header, System.Windows.UIElement _element, MLLayerUIBuilder _uiBuilder) : 
            base(_uiBuilder)
        {
            element = _element;
            header = _header;
            popButtonContent = _popButtonContent;
        }

        public System.Windows.UIElement Element
        {
            get { return element; }
        }
        public object Header
        {
            get { return header; }
        }
        public object PopButtonContent
        {
            get { return popButtonContent; }
        }
    }

    
    public class MLLayerUIBuilder:INotifyPropertyChanged
    {
        /// <summary>
        /// Builder for the layer's mask, null when the layer has none. It is constructed directly
        /// and is not registered in the manager's dictionary.
        /// </summary>
        private MLLayerUIBuilder maskUI;
        /// <summary>
        /// Stored and returned exactly as set. Nothing in this class fills it.
        /// </summary>
        private FrameworkElement cachedTab;
        //Properties
        private ObservableCollection<MLLayerUIBuilder> children = null;

        private MLLayer layer;
        private MLLayerUIManager uiManager;

        private UICreationContext mainOptionsPanel;
        private UICreationContext popLauncherPanel;
        private UICreationContext expansionPanel;
        public MLLayerUIBuilder(MLLayerUIManager _uiManager, MLLayer _layer)
        {
            uiManager = _uiManager;
            layer = _layer;
            // The children mirror is built and subscribed before BuildUI runs. At construction it
            // holds only children whose builders are already registered with the manager.
            if (layer.CanHaveChildren)
            {
                children = new ObservableCollection<MLLayerUIBuilder>();
                RebuildChildrenCollection();
                layer.Children.CollectionChanged += Children_CollectionChanged;

            }

            // All three contexts target the manager's TargetPanel but each has its own root: a
            // vertical stack, a horizontal stack and a wrap panel.
            mainOptionsPanel = new UICreationContext(UiManager.TargetPanel, new StackPanel(), Layer);
            popLauncherPanel = new UICreationContext(UiManager.TargetPanel, new StackPanel(), Layer);
            (popLauncherPanel.UIRootPanel as StackPanel).Orientation = Orientation.Horizontal;
            expansionPanel = new UICreationContext(UiManager.TargetPanel, new WrapPanel(), Layer);

            // Must run after the panels exist, because layers add controls to them.
            // MLLayerStatica, for one, pushes into PopLauncherPanel.
            _layer.BuildUI(this);
            if (_layer.Mask != null)
                maskUI = new MLLayerUIBuilder(_uiManager, _layer.Mask);


        }
        #region Properties
        public MLMasterStyler Styler { get { return MLMasterStyler.Styler; } }
        public MLLayerUIBuilder MaskUI
        {
            get
            {
                return maskUI;
            }
        }

        public FrameworkElement CachedTab
        {
            get
            {
                return cachedTab;
            }
            set
            {
                cachedTab = value;
                
            }
        }

        /// <summary>
        /// Checks the mirror against layer.Children after an incremental update. If the layer has
        /// no children, it clears the mirror. Otherwise it rebuilds on a count mismatch or on the
        /// first index whose builder belongs to a different layer.
        /// </summary>
        private void ValidateChildrenCollection()
        {
            if (children == null)
                return;

            // Zero children case
            if (layer == null || layer.Children.Count == 0)
            {
                if (children.Count != 0)
                {
                    children.Clear();
                }
                return;
            }

            // Count mismatch
            if (children.Count != layer.Children.Count)
            {
                RebuildChildrenCollection();
                return;
            }

            // Check order and identity
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].layer != layer.Children[i])
                {
                    RebuildChildrenCollection();
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the mirror and refills it in the layer's order. Layers without a registered
        /// builder are skipped, which can leave the mirror shorter than layer.Children.
        /// </summary>
        private void RebuildChildrenCollection()
        {
            if (children == null || layer == null)
                return;

            Console.WriteLine("Rebuilding");
            children.Clear();

            for (int i = 0; i < layer.Children.Count; i++)
            {
                MLLayerUIBuilder childLUM = uiManager.GetUiBuilder(layer.Children[i]);
                if (childLUM != null)
                {
                    children.Add(childLUM);
                }
            }
        }
        public ObservableCollection<MLLayerUIBuilder> Children
        {
            get
            {
                return children;
            }
        }
        /// <summary>
        /// Applies each change incrementally, using only the first item of the event, and then
        /// always validates. Anything the switch skipped or got out of step with is repaired by a
        /// rebuild.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (children == null)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems != null && e.NewItems.Count > 0)
                        {
                            MLLayerUIBuilder newLUM = uiManager.GetUiBuilder(
                                e.NewItems[0] as MLLayer);
                            // Inserts only when the index lies within 0..Count. Otherwise nothing
                            // is inserted and the count mismatch triggers a rebuild.
                            if (newLUM != null && e.NewStartingIndex <= children.Count)
                                children.Insert(e.NewStartingIndex, newLUM);
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        System.Console.WriteLine("Move from:" + e.OldStartingIndex + " to " + e.NewStartingIndex);
                        if (e.NewItems != null && e.NewItems.Count > 0)
                        {
                            MLLayerUIBuilder movedLUM = uiManager.GetUiBuilder(e.NewItems[0] as MLLayer);

                            // In either direction, the builder moves only if it currently sits at
                            // OldStartingIndex. For example, a move from 0 to 2 is applied only
                            // when the builder is at index 0.
                            if (e.OldStartingIndex != e.NewStartingIndex)
                            {
                                if (e.OldStartingIndex < e.NewStartingIndex)
                                {
                                    // Don't move if not expected for whatever reason.
                                    if (children.Contains(movedLUM) &&
                                       children.IndexOf(movedLUM) == e.OldStartingIndex)
                                    {
                                        children.Move(e.OldStartingIndex, e.NewStartingIndex);
                                    }
                                }
                                else
                                {
                                    // Don't move if not expected for whatever reason.
                                    if (children.Contains(movedLUM) &&
                                       children.IndexOf(movedLUM) == e.OldStartingIndex)
                                    {
                                        children.Move(e.OldStartingIndex, e.NewStartingIndex);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        if (e.OldItems != null && e.OldItems.Count > 0)
                        {
                            // Do a sanity check on position
                            MLLayerUIBuilder oldLUM = uiManager.GetUiBuilder(
                                e.OldItems[0] as MLLayer);

                            // Removes only when the builder sits at the reported old index.
                            // Otherwise validation rebuilds the mirror.
                            if (children.Contains(oldLUM) &&
                                children.IndexOf(oldLUM) == e.OldStartingIndex)
                            {
                                children.RemoveAt(e.OldStartingIndex);
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Replaces the entry at NewStartingIndex in place. Other actions, such as
                        // Reset, are handled only by the validation below.
                        if (e.NewItems != null && e.NewItems.Count > 0)
                        {
                            MLLayerUIBuilder newLUM = uiManager.GetUiBuilder(
                                e.NewItems[0] as MLLayer);
                            if (newLUM != null)
                                children[e.NewStartingIndex] = newLUM;
                        }
                        break;
                    }
            }

            ValidateChildrenCollection();

        }
        public MLLayer Layer
        {
            get
            {
                return layer;
            }
        }
        public MLLayerUIManager UiManager
        {
            get
            {
                return uiManager;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Unsubscribes from the layer's Children. Without this, the layer's event keeps the
        /// builder reachable and keeps invoking its handler.
        /// </summary>
        public void Destroy()
        {
            if (layer.CanHaveChildren)
                layer.Children.CollectionChanged -= Children_CollectionChanged;
        }

        public UICreationContext MainOptionsPanel
        {
            get
            {
                return mainOptionsPanel;
            }
        }
        public UICreationContext PopLauncherPanel
        {
            get
            {
                return popLauncherPanel;
            }
        }
        public UICreationContext ExpansionPanel
        {
            get
            {
                return expansionPanel;
            }
        }
        


        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the precursors for one category. The manager finds categories by comparing Name.
    /// </summary>
    public class MLToolCategory : INotifyPropertyChanged
    {
        ObservableCollection<MLUIToolPrecursor> toolPrototypes = new ObservableCollection<MLUIToolPrecursor>();
        protected string name;
        protected int priority;
        private MLLayerUIManager uiManager;

        public MLToolCategory(MLLayerUIManager _uiManager, string _name)
        {
            uiManager = _uiManager;
            name = _name;
        }

        public MLMasterStyler Styler { get { return MLMasterStyler.Styler; } }

        /// <summary>
        /// Returns null for tools hidden from the UI, and the existing precursor when this same
        /// tool instance was added before. Otherwise it tests the types in the order shown, and the
        /// first match wins. A tool matching none of them yields null and adds nothing.
        /// </summary>
        public MLUIToolPrecursor AddToolUI(VoxelToolBase t)
        {
            if (!t.AppearsInUI)
                return null;

            MLUIToolPrecursor newPrecursor = GetToolUI(t);
            if (newPrecursor != null)
                return newPrecursor;

            if (t is VoxelChannelFilter)
                newPrecursor = new MLChannelFilterConstructorUI(uiManager, (t as VoxelChannelFilter));
            else if (t is VoxelFilter)
                newPrecursor = new MLFilterConstructorUI(uiManager, (t as VoxelFilter));
            else if (t is MLLayer)
                newPrecursor = new MLLayerConstructorUI(uiManager, (t as MLLayer) );

            if (newPrecursor != null)
                toolPrototypes.Add(newPrecursor);
            return newPrecursor;
        }
        /// <summary>
        /// Linear search that matches by reference on ToolPrototype.
        /// </summary>
        public MLUIToolPrecursor GetToolUI(VoxelToolBase t)
        {
            foreach (MLUIToolPrecursor tp in toolPrototypes)
            {
                if (tp.ToolPrototype == t)
                    return tp;
            }
            return null;
        }
        public MLLayerUIManager UiManager
        {
            get { return uiManager; }
        }

        public string Name { get { return name; } set { name = value;  NotifyPropertyChanged("Name"); } }
        public int Priority { get { return priority; } set { priority = value; NotifyPropertyChanged("Priority"); } }

        public ObservableCollection<MLUIToolPrecursor> ToolPrototypes { get { return toolPrototypes; } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Owns the builders for every layer of one layer manager, the trash heap of detached layers,
    /// and the tool categories.
    /// </summary>
    public class MLLayerUIManager:INotifyPropertyChanged
    {
        private System.Windows.Controls.Panel targetPanel;
        private MLLayerManager layMan;
        /// <summary>
        /// uiBuilders serves lookups and uiBuildersCollection serves binding. AddLayer, RemoveLayer
        /// and Clear keep the two in step.
        /// </summary>
        Dictionary<MLLayer, MLLayerUIBuilder> uiBuilders = new Dictionary<MLLayer, MLLayerUIBuilder>();
        /// <summary>
        /// Layers detached from their parent but not disposed. AddLayer takes a layer out again
        /// when it reappears in AllLayers.
        /// </summary>
        ObservableCollection<MLLayer> uiLayerTrashHeap = new ObservableCollection<MLLayer>();

        ObservableCollection<MLLayerUIBuilder> uiBuildersCollection = new ObservableCollection<MLLayerUIBuilder>();
        ObservableCollection<MLUIToolPrecursor> toolPrototypes = new ObservableCollection<MLUIToolPrecursor>();
        ObservableCollection<MLToolCategory> toolCategories = new ObservableCollection<MLToolCategory>();
        #region ctor
        public MLLayerUIManager(MLLayerManager _layMan, System.Windows.Controls.Panel _targetPanel)
        {
            // TargetPanel must be set before LayMan, because the LayMan setter runs ReSync, which
            // builds panels from UiManager.TargetPanel.
            TargetPanel = _targetPanel;
            LayMan = _layMan;
            ReSync();

            // Creates the default categories first, in TOOLCATEGORIES.Defaults order, so they come
            // before categories first seen on tools.
            for (int i = 0; i < TOOLCATEGORIES.Defaults.Count; i++)
                GetToolCategory(TOOLCATEGORIES.Defaults[i], true);
            UpdateToolPrototypes();
        }
        public MLMasterStyler Styler { get { return MLMasterStyler.Styler; } }
        #endregion ctor
        #region toolPrototypes
        public void UpdateToolPrototypes()
        {
            // Walks every registered prototype and passes on the ones that are VoxelToolBase.
            ICollection<VoxelObject> proto = VoxelObject.GUIDPrototypes.Values;
            foreach( VoxelToolBase o in proto.OfType<VoxelToolBase>())
            {
                AddToolUI(o);
            }
        }
        public MLUIToolPrecursor GetToolUI(VoxelToolBase t)
        {
            foreach (MLUIToolPrecursor tp in toolPrototypes)
            {
                if (tp.ToolPrototype == t)
                    return tp;
            }
            return null;
        }
        public MLUIToolPrecursor AddToolUI(VoxelToolBase t)
        {
            if (!t.AppearsInUI)
                return null;

            // Finds or creates the category by the tool's CategoryName, and the category creates
            // the precursor.
            MLToolCategory tc = GetToolCategory(t.CategoryName, true);
            MLUIToolPrecursor newPrecursor = tc.AddToolUI(t);
            if(newPrecursor != null)
                toolPrototypes.Add(newPrecursor);
            return newPrecursor;
        }
        /// <summary>
        /// Linear search by name. When nothing matches, a new category is created and appended.
        /// </summary>
        public MLToolCategory GetToolCategory(string name, bool CanCreateNew)
        {
            foreach (MLToolCategory tc in toolCategories)
            {
                if (tc.Name == name)
                    return tc;
            }
            MLToolCategory newCategory = new MLToolCategory(this, name);
            toolCategories.Add(newCategory);
            return newCategory;
        }
        

        #endregion

        #region Commands
        public System.Windows.Controls.Panel TargetPanel
        {
            get
            {
                return targetPanel;
            }
            set
            {
                targetPanel = value;
                NotifyPropertyChanged("TargetPanel");
            }
        }

        public ObservableCollection<MLLayer> UiLayerTrashHeap
        {
            get
            {
                return uiLayerTrashHeap;
            }
        }

        /// <summary>
        /// Detaches the layer from its parent before the duplicate check, so a layer already in the
        /// heap is still detached. at must lie within 0..Count for Insert.
        /// </summary>
        public void MoveLayerToTrash(MLLayer layer, int at)
        {
            if(layer==null)
                return;
            if(layer.Parent!=null)
                layer.Parent.RemoveLayer(layer);
            if (uiLayerTrashHeap.Contains(layer))
                return;

            /*calling notify property changed on layermanager with noheavy for selection etc. happens when uilayertrashheap 
             does a collectionchanged inside of that collectionchanged notification . So instead of this move the notify property changed to scheduled refresh in the viewports*/
            UiLayerTrashHeap.Insert(at, layer); 
            
        }

        /// <summary>
        /// Detaches the layer, drops it from the heap and disposes it. Its builder is removed only
        /// when ReSync finds the layer missing from AllLayers.
        /// </summary>
        public void DestroyLayer(MLLayer layer)
        {
            if (layer == null)
                return;
            if (layer.Parent != null)
                layer.Parent.RemoveLayer(layer);

            if (uiLayerTrashHeap.Contains(layer))
                uiLayerTrashHeap.Remove(layer);

            layer.Dispose();
        }

        public ObservableCollection<MLLayerUIBuilder> UiBuildersCollection
        {
            get
            {
                return uiBuildersCollection;
            }
        }

        /// <summary>
        /// Destroys each builder before both collections are emptied, so no builder stays
        /// subscribed to its layer.
        /// </summary>
        void Clear()
        {
            foreach (MLLayerUIBuilder l in uiBuilders.Values)
            {
                l.Destroy();
            }

            uiBuilders.Clear();
            uiBuildersCollection.Clear();
        }

        public ObservableCollection<MLUIToolPrecursor> ToolPrototypes { get { return toolPrototypes; } }
        public ObservableCollection<MLToolCategory> ToolCategories { get { return toolCategories; } }

        /// <summary>
        ///  Sync builders to all layers, but does not build a UI.
        ///  Relies on the layer manager's AllLayers to gather actual layers. 
        /// </summary>
        void ReSync()
        {
            // Remove any layers that no longer exist in the project
            List<MLLayer> layersToRemove = new List<MLLayer>();

            // Collects the stale layers first, because removing entries from uiBuilders while
            // enumerating Keys would throw.
            foreach (MLLayer l in uiBuilders.Keys)
            {
                if (!layMan.AllLayers.Contains(l))
                {
                    layersToRemove.Add(l);
                }
            }

            // Remove layers after enumeration
            foreach (MLLayer l in layersToRemove)
            {
                RemoveLayer(l);
            }

            // Add any new layers
            foreach (MLLayer l in layMan.AllLayers)
            {
                // Layers that already have a builder keep it, so ReSync can run repeatedly without
                // creating duplicates.
                AddLayer(l);
            }
        }
        /// <summary>
        /// Returns null for a null layer or a layer with no registered builder.
        /// </summary>
        public MLLayerUIBuilder GetUiBuilder(MLLayer _layer)
        {
            if (_layer == null)
                return null;
            MLLayerUIBuilder lum;
            if (uiBuilders.TryGetValue(_layer, out lum))
                return lum;
            else
                return null;
        }
        void RemoveLayer(MLLayer layer)
        {
            MLLayerUIBuilder lum = GetUiBuilder(layer);
            if (lum != null)
            {
                lum.Destroy();
                uiBuildersCollection.Remove(lum);
            }

            uiBuilders.Remove(layer);
        }
        /// <summary>
        /// Besides creating a missing builder, this pulls the layer out of the trash heap, since
        /// AllLayers lists it again.
        /// </summary>
        MLLayerUIBuilder AddLayer(MLLayer layer)
        {
            MLLayerUIBuilder lum = GetUiBuilder(layer);
            if (lum == null)
            {
                lum = new MLLayerUIBuilder(this, layer);
                uiBuilders[layer] = lum;
                uiBuildersCollection.Add(lum);
            }
            if(uiLayerTrashHeap.Contains(layer))
                uiLayerTrashHeap.Remove(layer);
            return lum;
        }
        public MLLayerManager LayMan
        {
            get
            {
                return layMan;
            }
            // Assigning the same manager does nothing. Otherwise the old builders are destroyed
            // and the old subscription is dropped. A non-null manager is then synced and
            // subscribed, while null leaves the manager empty.
            set
            {
                if (layMan == value)
                    return;
                Clear();

                if (layMan != null)
                    layMan.AllLayers.CollectionChanged -= AllLayers_CollectionChanged;

                layMan = value;

                if (layMan != null)
                {
                    ReSync();
                    layMan.AllLayers.CollectionChanged += AllLayers_CollectionChanged;
                }
                NotifyPropertyChanged("LayMan");
            }
        }
        /// <summary>
        /// Null when no layer manager is set or its root has no registered builder.
        /// </summary>
        public MLLayerUIBuilder Root
        {
            get
            {
                if (layMan != null)
                    return GetUiBuilder(layMan.Root);
                else
                    return null;
            }
        }
        public MLLayerUIBuilder SelectionMaskRoot
        {
            get
            {
                if (layMan != null)
                    return GetUiBuilder(layMan.SelectionMaskRoot);
                else
                    return null;
            }
        }
        
        /// <summary>
        /// Every change to AllLayers, whatever its action, triggers a full ReSync.
        /// </summary>
        private void AllLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReSync();
        }
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
