/*
 * Two concrete layers built on the transformed-image base. One holds a freely edited voxel image
 * with bounded undo and redo, paste from the scene, import, resampling and a paint tool. The other
 * reloads its image from a VOL file whenever its file name is assigned. Most of their
 * image-changing methods follow the same steps: change mImage, size the Box to the image bounds
 * P0..P1, then request a recompose. Undo and Redo swap whole image objects between two lists and
 * install them through the Image property. The paint tool is static and shared, and each layer
 * claims it with StartEditing and releases it with StopEditing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using CSerializer;
using CGeometrica;

using MonolithWCF;
using MonolithLib;
using RenderingGeneric;
using WPFControlExtensions;

namespace MonolithCore
{
    /// <summary>
    /// Paintable layer. Its image is edited in place, so history is kept as separate image objects
    /// rather than as changes.
    /// </summary>
    public class VoxelLayerBaked : VoxelLayerWithAffineTransformAndImage 
    {
        /// <summary>
        /// Undos holds snapshots with the newest last, and Redos holds images displaced by Undo.
        /// Both are trimmed from index 0, the oldest, once they exceed MaxUndos.
        /// </summary>
        protected List<VoxelImage> Undos = new List<VoxelImage>();
        protected List<VoxelImage> Redos = new List<VoxelImage>();
        /// <summary>
        /// History cap. With 10, an eleventh StoreUndo drops the oldest snapshot. With 0, each add
        /// is removed at once, so Undo and Redo find empty lists.
        /// </summary>
        public int MaxUndos = 10;
        /// <summary>
        /// Serialized with the layer. Any property change on it requests a recompose through the
        /// handler hooked up in the constructor.
        /// </summary>
        [CFileSerializableAttr]
        protected ValueRangeSettings imageRenormalizationSettings = new ValueRangeSettings(-1d, 1d, ValueRangeSettings.VALUERANGETYPE.VALUERANGE_SYMMETRIC, false);
        #region construction
        public VoxelLayerBaked() : base()
        {
            imageRenormalizationSettings.PropertyChanged += new PropertyChangedEventHandler(imageRenormalizationSettings_PropertyChanged);
        }

        void imageRenormalizationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RequestRecompose();
        }
        #endregion
        public override System.Guid GUID
        {
            get
            {
                return new System.Guid("{B1EF52CD-A855-402C-A9EE-D9F84C63AA20}");
            }
        }
        #region Properties
        public override bool AppearsInUI
        {
            get
            {
                return true;
            }
        }
        override public string TypeName
        {
            get { return "Free Paint Layer"; }
        }
        public override string Description { get { return "Free paint layer"; }}
        public override string CategoryName { get { return TOOLCATEGORIES.FREEFORM; } }

        [CFileSerializableAttr]
        public override VoxelImage Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                base.Image = value;
            }
        }
        /// <summary>
        /// Uses the base result, but when the data targets this layer by name it is applied to
        /// Image, the box is refreshed, and true is returned whatever the base said.
        /// </summary>
        public override bool StreamData(VoxelImageRemoteData v)
        {
            bool ret = base.StreamData(v);
            if (v.TargetLayerName == LayerName)
            {
                v.ApplyTo(Image);
                BoxUpdateAndRecompose();
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Answers only for this layer's own name and only when an image exists; other names, or a
        /// null image, fall through to the base.
        /// </summary>
        public override MonolithWCF.VoxelImageRemoteData GetVoxelData(string name)
        {
            if (name == LayerName && Image != null)
            {
                MonolithWCF.VoxelImageRemoteData vid = new VoxelImageRemoteData();
                vid.FromImage(name, Image);
                return vid;
            }
            else
                return base.GetVoxelData(name);
        }
        #endregion
        #region methods
        /// <summary>
        /// Call before modifying mImage. A clone is stored because mImage keeps being edited in
        /// place, and a stored reference would change along with it. A new edit also discards the
        /// redo branch.
        /// </summary>
        public void StoreUndo()
        {
            Redos.Clear();
            Undos.Add(mImage.Clone());
            if (Undos.Count > MaxUndos)
                Undos.RemoveAt(0);
        }
        public void BoxUpdateAndRecompose()
        {
            Box.SetDimensions(mImage.P0, mImage.P1);
            RequestRecompose();
        }
        /// <summary>
        /// The live image goes to Redos as it is, without a clone, because it stops being the live
        /// image once an older snapshot replaces it.
        /// </summary>
        public void Undo()
        {
            if (Undos.Count == 0)
                return;

            Redos.Add(mImage);
            if (Redos.Count > MaxUndos)
                Redos.RemoveAt(0);

            // Assigned through Image so the PropertyChanged subscription moves to the restored
            // image and the channel options resync.
            Image = Undos[Undos.Count - 1];
            Undos.RemoveAt(Undos.Count - 1);
            BoxUpdateAndRecompose();
        }
        public void Redo()
        {
            if (Redos.Count == 0)
                return;
            Undos.Add(mImage);
            if (Undos.Count > MaxUndos)
                Undos.RemoveAt(0);
            Image = Redos[Redos.Count - 1];
            Redos.RemoveAt(Redos.Count - 1);
            BoxUpdateAndRecompose();
        }
        /// <summary>
        /// Does nothing without a layer manager. Otherwise it snapshots for undo, copies the
        /// scene's voxel data into this image and, when a selection is active, switches to the mask
        /// layout and copies selection channel 0 into the mask channel.
        /// </summary>
        public void PasteFromCurrent()
        {
            if (LayerMan == null)
                return;
            StoreUndo();
            LayerMan.VoxelDataObject.CloneTo(mImage);
            if (LayerMan.SelectionMaskIsActive)
            {
                mImage.Layout = VoxelImageLayout.SHAPE_MATERIALRATIO_MASK;
                LayerMan.VoxelDataObject.SelectionMask.Channels[0].CopyTo(mImage.GetChannel(VoxelImageLayout.MASKCHANNEL), false);
            }
            BoxUpdateAndRecompose();
        }
        public override void CopyPropertiesTo(MLLayer _other)
        {
            base.CopyPropertiesTo(_other);
        }
        /// <summary>
        /// Loads a VOL file, caps values to 0..1 and fits the box to the loaded bounds. No undo
        /// snapshot is taken here, unlike PasteFromCurrent.
        /// </summary>
        public void Import(string _filename)
        {
            mImage.LoadVolFile(_filename);
            mImage.CapValues(0, 1);
            Box.SetDimensions(mImage.P0, mImage.P1);
            RequestRecompose();
        }
        /// <summary>
        /// Same as Import but loads a slice set. No capping is applied.
        /// </summary>
        public void ImportSlices(string _filename)
        {
            mImage.LoadSliceSet(_filename);
            Box.SetDimensions(mImage.P0, mImage.P1);
            RequestRecompose();
        }
        /// <summary>
        /// Each axis is clamped to 2..1024 before resampling. For example, (1, 500, 4000) becomes
        /// (2, 500, 1024).
        /// </summary>
        public void SetResolution(int rx, int ry, int rz)
        {
            if (rx < 2)
                rx = 2;
            else if (rx > 1024)
                rx = 1024;
            if (ry < 2)
                ry = 2;
            else if (ry > 1024)
                ry = 1024;
            if (rz < 2)
                rz = 2;
            else if (rz > 1024)
                rz = 1024;
            mImage.Resample(rx, ry, rz);
            RequestRecompose();
        }
        /// <summary>
        /// Keeps the current resolution and replaces only the world bounds p0..p1, then the box
        /// follows the new bounds.
        /// </summary>
        public void SetDimensions(CVector p0, CVector p1)
        {
            mImage.SetDimensions(this.Image.Rx, this.Image.Ry, this.Image.Rz, p0.x, p0.y, p0.z, p1.x, p1.y, p1.z);
            Box.SetDimensions(mImage.P0, mImage.P1);
            RequestRecompose();
        }
        #endregion
        #region Editing
        /// <summary>
        /// StopEditing runs while the old manager is still set when detaching, so it can clear that
        /// manager's active tool. When attaching, it runs after the new manager is set, so that
        /// manager's active tool is cleared if this layer holds the paint tool.
        /// </summary>
        public override MLLayerManager LayerMan
        {
            get
            {
                return base.LayerMan;
            }
            set
            {
                if (value == null)
                {
                    StopEditing();
                    base.LayerMan = value;
                }
                else
                {
                    base.LayerMan = value;
                    StopEditing();
                }
            }
        }

        public ValueRangeSettings ImageRenormalizationSettings
        {
            get { return imageRenormalizationSettings; }
        }

        /// <summary>
        /// Static, so one tool serves every instance. It is created lazily for the first layer that
        /// asks, and its Layer property records which layer currently owns it.
        /// </summary>
        private static CActiveToolPaint paintTool = null;
        public CActiveToolPaint PaintTool
        {
            get
            {
                if (paintTool == null)
                    paintTool = new CActiveToolPaint(this);
                return paintTool;
            }
        }
        /// <summary>
        /// Claims the shared tool for this layer and makes it the scene's active tool when a
        /// manager exists. IsEditing is set even without one.
        /// </summary>
        public void StartEditing()
        {
            PaintTool.Layer = this;
            if (LayerMan != null)
                LayerMan.VoxelDataObject.ActiveTool = paintTool;

            this.IsEditing = true;
        }
        /// <summary>
        /// Releases the tool only if this layer owns it, so stopping one layer cannot cut off
        /// another layer's editing session. IsEditing is always cleared.
        /// </summary>
        public void StopEditing()
        {
            if (PaintTool.Layer == this)
            {
                PaintTool.Layer = null;
                if (LayerMan != null)
                    LayerMan.VoxelDataObject.ActiveTool = null;
            }
            this.IsEditing = false;
        }
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
            var image = WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/edit.png", "MonolithCoreWPFControls");
            Image img = new Image() { Source = image, Width = 16, Height = 16 };
            Button btn = ui.PopLauncherPanel.AddButton(img, "", null, BindingMode.TwoWay, null);
            // Toggles editing. Clicks are ignored while the layer has no manager.
            btn.Click += delegate(object o, System.Windows.RoutedEventArgs e)
            {
                if (this.LayerMan == null)
                    return;

                if (this.IsEditing)
                    StopEditing();
                else
                    StartEditing();
            };
            // Paint tools, brush and the values painted into each channel.
            PaintTool.BuildUI(ui.ExpansionPanel);
        }
        public override void BuildContextMenu(ContextMenu _menu)
        {
            base.BuildContextMenu(_menu);
            // Each channel filter of the tool bar can be run on this layer's own image through the
            // filter dialog.
            MenuItem filters = new MenuItem();
            filters.Header = "Filter";
            foreach (VoxelChannelFilter f in VoxelObject.GUIDPrototypes.Values.OfType<VoxelChannelFilter>().Where(p => p.AppearsInUI))
            {
                // Copied to a local so each menu item's handler captures its own filter.
                VoxelChannelFilter prototype = f;
                MenuItem mi = new MenuItem();
                mi.Header = prototype.TypeName;
                mi.Click += (o, e) => { CFilterDialog.Show(this, prototype); };
                filters.Items.Add(mi);
            }
            _menu.Items.Add(filters);
        }
        override public BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/tool_paintlayer.png", "MonolithCore");
            }
        }
        #endregion
    }

    /// <summary>
    /// Layer whose image comes from a VOL file on disk.
    /// </summary>
    public class VoxelLayerFromFile : VoxelLayerWithAffineTransformAndImage 
    {
        /// <summary>
        /// Empty until assigned, and nothing is loaded before FileName is set.
        /// </summary>
        private string mFileName = "";

        #region methods
        public VoxelLayerFromFile()
            : base()
        {
        }

        public override System.Guid GUID
        {
            get
            {
                return new System.Guid("{0EF3F06B-B15C-4361-B3F3-2D30F1D29944}");
            }
        }
        #endregion
        #region properties
        public override bool AppearsInUI
        {
            get
            {
                return true;
            }
        }
        override public string TypeName
        {
            get { return "File"; }
        }
        public override string Description { get { return "layer from VOL file"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.IMPORT; } }
        #endregion
        #region methods
        /// <summary>
        /// The base call clones the image into the other layer first. Assigning FileName there then
        /// reloads the file into that image.
        /// </summary>
        public override void CopyPropertiesTo(MLLayer _other)
        {
            base.CopyPropertiesTo(_other);
            VoxelLayerFromFile o = _other as VoxelLayerFromFile;
            o.FileName = this.FileName;
        }
        public override void GatherResources(string rootfolder, string folder)
        {
            // The gathered path is stored in the field directly, bypassing the setter, so the file
            // is not reloaded.
            this.mFileName = VoxelObject.GatherFile(rootfolder, folder, mFileName);
            base.GatherResources(rootfolder, folder);
        }

        #endregion
        [CFileSerializableAttr]
        public string FileName
        {
            get
            {
                return mFileName;
            }
            set
            {
                // Every assignment, even of the same name, reloads the file, caps values to 0..1,
                // fits the box and recomposes.
                mFileName = value;
                mImage.LoadVolFile(mFileName);
                mImage.CapValues(0, 1);
                Box.SetDimensions(mImage.P0, mImage.P1);
                RequestRecompose();
            }
        }

        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
            UICreationContext uc = ui.ExpansionPanel;
            Button fb = uc.AddButton("file...", "", null, BindingMode.TwoWay, null);
            fb.Click += delegate(object _o, System.Windows.RoutedEventArgs _e)
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.FileName = "Document"; // Default file name
                dlg.DefaultExt = ".vol"; // Default file extension
                dlg.Filter = "Vol Files(*.vol)|*.vol"; // Filter files by extension
                // ShowDialog returns a nullable bool, and only true means the user confirmed a
                // file.
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    // Open document
                    this.FileName = dlg.FileName;
                    // The button shows just the file name without its folder.
                    fb.Content = "file:" + System.IO.Path.GetFileName(this.FileName);
                }
            };
        }

        override public BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/tool_fromvolfile.png", "MonolithCore");
            }
        }
    }
}
