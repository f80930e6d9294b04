using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using CGeometrica;
using CSerializer;
using MonolithLib;
using MonolithWCF;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// The application root: the voxel image the layers are composed into, and the owner of
    /// everything that works on it (layer tree, viewer, field view, iso-surface, meshes, curves,
    /// comments, rasterizer, selection mask). Every job reaches the others through it. It also
    /// holds the print settings (DPI, pattern, raster size, iso values, section level) and
    /// raises an event when each of them changes.
    /// </summary>
    public class MLRoot : VoxelImage, IRenderable, IOverlayGraphic
    {
        /// <summary>
        /// Command line of the program; PostInitialization opens the project file named first.
        /// </summary>
        public static string[] StartUpArguments;

        #region owned parts
        protected RenderingContext renderingContext;
        protected MLViewer viewer;
        protected MLLayerManager layerMan;
        protected UIManager uiMan;
        protected MLFieldTexture fieldTexture;
        protected MLIsoSurface isoSurface;
        protected MLMeshes meshes;
        protected MLCurves curves;
        protected MLImageCommentCollection comments;
        protected MLRasterizer voxelRaster;
        protected VoxelImage selectionMask;
        #endregion

        #region settings
        [CFileSerializableAttr]
        protected double dpiX = 600;
        [CFileSerializableAttr]
        protected double dpiY = 300;
        // 30 micrometre layers, per inch.
        [CFileSerializableAttr]
        protected double dpiZ = 25.4 / 0.030;
        [CFileSerializableAttr]
        protected double rasterSizeX = 0.1;
        [CFileSerializableAttr]
        protected double rasterSizeY = 0.1;
        [CFileSerializableAttr]
        protected double rasterSizeZ = 0.1;
        [CFileSerializableAttr]
        protected double isoValue1 = 0.5;
        [CFileSerializableAttr]
        protected double isoValue2 = 1.0;
        [CFileSerializableAttr]
        protected double sectionZNorm = 0.5;
        [CFileSerializableAttr]
        protected bool useSelectionMask = true;

        protected PatternType selectedPattern = null;
        protected MLLayer editingLayer = null;
        protected CActiveTool activeTool = null;
        protected bool frozen = false;
        protected bool automaticUpdate = true;
        #endregion

        /// <summary>
        /// The parts are made in the order they read each other; the viewer comes last, since it
        /// sizes its camera and passes from the root and draws it.
        /// </summary>
        public MLRoot(VoxelImageLayout _layout, RenderingContext _rc)
            : base(_layout)
        {
            renderingContext = _rc;

            selectionMask = new VoxelImage(VoxelImageLayout.MASK);
            selectionMask.MatchDimensions(this);

            meshes = new MLMeshes(this);
            curves = new MLCurves(this);
            comments = new MLImageCommentCollection(this);
            layerMan = new MLLayerManager(this);
            voxelRaster = new MLRasterizer(this);
            fieldTexture = new MLFieldTexture(this);
            fieldTexture.IsoValue1 = isoValue1;
            fieldTexture.IsoValue2 = isoValue2;
            isoSurface = new MLIsoSurface(this);

            if (PatternType.Patterns.Count > 0)
                selectedPattern = PatternType.Patterns[0];

            Viewer = new MLViewer(this, _rc);

            // The comments are shown as WPF elements on the viewport's overlay.
            MLOverlayCanvas commentsCanvas = new MLOverlayCanvas();
            commentsCanvas.DataContext = comments;
            Viewer.Viewport.ViewOverlay.OverlayCanvas.Children.Add(commentsCanvas);
        }

        /// <summary>
        /// Runs once the program has given the field and iso-surface shaders: starts the host that
        /// other programs stream voxel images through and opens the project named on the command
        /// line.
        /// </summary>
        public virtual void PostInitialization()
        {
            MLWCFHost.Start(this);

            if (StartUpArguments != null && StartUpArguments.Length > 0 && File.Exists(StartUpArguments[0]))
            {
                // Resources gathered with the project are found relative to its folder.
                string directory = Path.GetDirectoryName(Path.GetFullPath(StartUpArguments[0]));
                Directory.SetCurrentDirectory(directory);
                LoadFile(StartUpArguments[0]);
            }

            LayerMan.ReCompose();
            ScheduleRedraw();
        }

        #region parts
        public RenderingContext RenderingContext
        {
            get { return renderingContext; }
        }

        public MLViewer Viewer
        {
            get { return viewer; }
            set { viewer = value; NotifyPropertyChanged("Viewer"); }
        }

        public MLLayerManager LayerMan
        {
            get { return layerMan; }
        }

        public UIManager UIMan
        {
            get { return uiMan; }
            set { uiMan = value; NotifyPropertyChanged("UIMan"); }
        }

        public MLFieldTexture FieldTexture
        {
            get { return fieldTexture; }
        }

        public MLIsoSurface IsoSurface
        {
            get { return isoSurface; }
        }

        public MLMeshes Meshes
        {
            get { return meshes; }
        }

        public MLCurves Curves
        {
            get { return curves; }
        }

        public MLImageCommentCollection Comments
        {
            get { return comments; }
        }

        public MLRasterizer VoxelRaster
        {
            get { return voxelRaster; }
        }

        /// <summary>
        /// One mask channel on the root's grid, composed from the selection layers; 1 everywhere
        /// while there is no selection.
        /// </summary>
        public VoxelImage SelectionMask
        {
            get { return selectionMask; }
        }

        public bool UseSelectionMask
        {
            get { return useSelectionMask; }
            set
            {
                useSelectionMask = value;
                NotifyPropertyChanged("UseSelectionMask");
                LayerMan.ReCompose();
            }
        }

        /// <summary>
        /// The layer being edited in the viewport; the layer that held it before is told it no
        /// longer does.
        /// </summary>
        public MLLayer EditingLayer
        {
            get { return editingLayer; }
            set
            {
                if (editingLayer == value)
                    return;
                MLLayer old = editingLayer;
                editingLayer = value;
                if (old != null)
                    old.IsEditing = false;
                NotifyPropertyChanged("EditingLayer");
            }
        }

        /// <summary>
        /// The tool that takes the viewport's mouse first; null gives the mouse back to selection
        /// and camera.
        /// </summary>
        public CActiveTool ActiveTool
        {
            get { return activeTool; }
            set
            {
                activeTool = value;
                CActiveTool.Current = value;
                NotifyPropertyChanged("ActiveTool");
                ScheduleRedraw();
            }
        }

        /// <summary>
        /// While frozen (the program is inactive) the layers are not recomposed and no redraw is
        /// asked for.
        /// </summary>
        public bool Frozen
        {
            get { return frozen; }
            set
            {
                if (frozen == value)
                    return;
                frozen = value;
                NotifyPropertyChanged("Frozen");
                if (!frozen)
                    ScheduleRedraw();
            }
        }

        /// <summary>
        /// With automatic update the layers are recomposed before each frame that follows a
        /// change; without it only UpdateCheck does so.
        /// </summary>
        public bool AutomaticUpdate
        {
            get { return automaticUpdate; }
            set { automaticUpdate = value; NotifyPropertyChanged("AutomaticUpdate"); }
        }
        #endregion

        #region events
        public delegate void SectionLevelAlteredHandler(MLRoot sender);
        public delegate void DPIAlteredHandler(MLRoot sender);
        public delegate void IsoValuesAlteredHandler(MLRoot sender);
        public delegate void PatternAlteredHandler(MLRoot sender);
        public delegate void RasterSizeAlteredHandler(MLRoot sender);
        public delegate void ColorsAlteredHandler(MLRoot sender);

        public event SectionLevelAlteredHandler OnSectionLevelAltered;
        public event DPIAlteredHandler OnDPIAltered;
        public event IsoValuesAlteredHandler OnIsoValuesAltered;
        public event PatternAlteredHandler OnPatternAltered;
        public event RasterSizeAlteredHandler OnRasterSizeAltered;
        public event ColorsAlteredHandler OnColorsAltered;

        protected void SectionLevelAltered()
        {
            NotifyPropertyChanged("SectionZNorm");
            NotifyPropertyChanged("SectionZ");
            if (OnSectionLevelAltered != null)
                OnSectionLevelAltered(this);
            ScheduleRedraw();
        }

        protected void DPIAltered()
        {
            NotifyPropertyChanged("DPIX");
            NotifyPropertyChanged("DPIY");
            NotifyPropertyChanged("DPIZ");
            NotifyPropertyChanged("DotsAlongX");
            NotifyPropertyChanged("DotsAlongY");
            if (OnDPIAltered != null)
                OnDPIAltered(this);
        }

        protected void IsoValuesAltered()
        {
            fieldTexture.IsoValue1 = isoValue1;
            fieldTexture.IsoValue2 = isoValue2;
            NotifyPropertyChanged("IsoValue1");
            NotifyPropertyChanged("IsoValue2");
            if (OnIsoValuesAltered != null)
                OnIsoValuesAltered(this);
            ScheduleRedraw();
        }

        protected void RasterSizeAltered()
        {
            NotifyPropertyChanged("RasterSizeX");
            NotifyPropertyChanged("RasterSizeY");
            NotifyPropertyChanged("RasterSizeZ");
            if (OnRasterSizeAltered != null)
                OnRasterSizeAltered(this);
        }

        protected void ColorsAltered()
        {
            if (OnColorsAltered != null)
                OnColorsAltered(this);
            ScheduleRedraw();
        }

        /// <summary>
        /// Tells everything showing the printed output (the raster preview) that it changed:
        /// the pattern, or the meshes and curves the slices are cut from.
        /// </summary>
        public void PatternAltered()
        {
            if (OnPatternAltered != null)
                OnPatternAltered(this);
            ScheduleRedraw();
        }
        #endregion

        #region print settings
        /// <summary>
        /// Dots per model unit along x, y and z (printer layers along z). Values of zero or less
        /// are ignored.
        /// </summary>
        public double DPIX
        {
            get { return dpiX; }
            set { if (value <= 0) return; dpiX = value; DPIAltered(); }
        }

        public double DPIY
        {
            get { return dpiY; }
            set { if (value <= 0) return; dpiY = value; DPIAltered(); }
        }

        public double DPIZ
        {
            get { return dpiZ; }
            set { if (value <= 0) return; dpiZ = value; DPIAltered(); }
        }

        /// <summary>
        /// Printer dots across the box; the slicers cut curves and meshes on this grid.
        /// </summary>
        public int DotsAlongX
        {
            get { return (int)(DX * dpiX); }
        }

        public int DotsAlongY
        {
            get { return (int)(DY * dpiY); }
        }

        /// <summary>
        /// Height of the middle of printer layer _layer, counted from Z0.
        /// </summary>
        public double PrinterLayerToZ(int _layer)
        {
            return Z0 + (_layer + 0.5) / dpiZ;
        }

        /// <summary>
        /// Size in model units of one tile of the pattern.
        /// </summary>
        public double RasterSizeX
        {
            get { return rasterSizeX; }
            set { rasterSizeX = value; RasterSizeAltered(); }
        }

        public double RasterSizeY
        {
            get { return rasterSizeY; }
            set { rasterSizeY = value; RasterSizeAltered(); }
        }

        public double RasterSizeZ
        {
            get { return rasterSizeZ; }
            set { rasterSizeZ = value; RasterSizeAltered(); }
        }

        public PatternType SelectedPattern
        {
            get { return selectedPattern; }
            set
            {
                selectedPattern = value;
                NotifyPropertyChanged("SelectedPattern");
                PatternAltered();
            }
        }

        /// <summary>
        /// The shape values from IsoValue1 to IsoValue2 are solid: shown, meshed and printed.
        /// </summary>
        public double IsoValue1
        {
            get { return isoValue1; }
            set
            {
                if (isoValue1 == value)
                    return;
                isoValue1 = value;
                IsoValuesAltered();
            }
        }

        public double IsoValue2
        {
            get { return isoValue2; }
            set
            {
                if (isoValue2 == value)
                    return;
                isoValue2 = value;
                IsoValuesAltered();
            }
        }

        /// <summary>
        /// Height of the section (raster preview, section view, atlas) as a fraction of the box
        /// height, clamped to 0..1.
        /// </summary>
        public double SectionZNorm
        {
            get { return sectionZNorm; }
            set
            {
                double v = value;
                if (v < 0) v = 0;
                if (v > 1) v = 1;
                sectionZNorm = v;
                SectionLevelAltered();
            }
        }

        public double SectionZ
        {
            get { return Z0 + sectionZNorm * DZ; }
            set
            {
                if (DZ == 0)
                    return;
                SectionZNorm = (value - Z0) / DZ;
            }
        }
        #endregion

        #region colors
        public override double Red1 { get { return base.Red1; } set { base.Red1 = value; ColorsAltered(); } }
        public override double Green1 { get { return base.Green1; } set { base.Green1 = value; ColorsAltered(); } }
        public override double Blue1 { get { return base.Blue1; } set { base.Blue1 = value; ColorsAltered(); } }
        public override double Alpha1 { get { return base.Alpha1; } set { base.Alpha1 = value; ColorsAltered(); } }
        public override double Red2 { get { return base.Red2; } set { base.Red2 = value; ColorsAltered(); } }
        public override double Green2 { get { return base.Green2; } set { base.Green2 = value; ColorsAltered(); } }
        public override double Blue2 { get { return base.Blue2; } set { base.Blue2 = value; ColorsAltered(); } }
        public override double Alpha2 { get { return base.Alpha2; } set { base.Alpha2 = value; ColorsAltered(); } }
        #endregion

        #region layers
        /// <summary>
        /// Puts the layer on top of the root layer's children.
        /// </summary>
        public void AddLayer(MLLayer _layer)
        {
            LayerMan.Root.AddLayerAt(_layer, -1);
        }

        /// <summary>
        /// The selection mask and the layers follow the root's grid.
        /// </summary>
        public override void Resized()
        {
            base.Resized();
            if (selectionMask != null)
                selectionMask.MatchDimensions(this);
            if (layerMan != null)
                layerMan.ReCompose();
            NotifyPropertyChanged("SectionZ");
            NotifyPropertyChanged("DotsAlongX");
            NotifyPropertyChanged("DotsAlongY");
        }

        /// <summary>
        /// Recomposes the voxels now if a layer changed since the last composition.
        /// </summary>
        public void UpdateCheck()
        {
            LayerMan.UpdateCheck();
        }

        /// <summary>
        /// Called by the viewer before each frame.
        /// </summary>
        public void PreRenderUpdate()
        {
            if (automaticUpdate)
                UpdateCheck();
        }

        public void ScheduleRedraw()
        {
            if (frozen)
                return;
            if (viewer != null)
                viewer.ScheduleRedraw();
            else
                RenderingContext.SScheduleRedraw();
        }
        #endregion

        #region rendering
        /// <summary>
        /// Passes that draw with a shader of their own (depth, shadow) get the solid iso-surface
        /// only; the main pass draws everything, the transparent field after the solid parts.
        /// </summary>
        public virtual void Render(RenderingContext rc)
        {
            if (rc.CurrentShaderOverride != null)
            {
                isoSurface.Render(rc);
                return;
            }

            layerMan.Render(rc);
            curves.Render(rc);
            comments.Render(rc);
            isoSurface.Render(rc);
            fieldTexture.Render(rc);
            meshes.Render(rc);
            rc.DepthTest = true;
        }

        public virtual void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            layerMan.RenderOverlay(v, rc);
            comments.RenderOverlay(v, rc);
        }
        #endregion

        #region remote data
        /// <summary>
        /// An image streamed in by another program goes to the layer named as its target.
        /// </summary>
        public bool StreamData(VoxelImageRemoteData v)
        {
            return LayerMan.StreamData(v);
        }

        public VoxelImageRemoteData GetVoxelData(string name)
        {
            return LayerMan.GetVoxelData(name);
        }
        #endregion

        #region files
        /// <summary>
        /// Writes the project: the print settings, the grid, the composed voxels, and the layers,
        /// curves, meshes and comments.
        /// </summary>
        public void SaveFile(string _filename)
        {
            CRasterFile f = new CRasterFile();
            f.BeginGroup("Header", true);
            f.AddToken("Version", 1.0);
            f.AddToken("FileType", "lith");
            f.EndGroup();

            CFileSerializableAttr.AutoSerialize(this, f.Root.AddGroup("Root"));

            f.WriteCompressed(_filename);
        }

        public void LoadFile(string _filename)
        {
            CRasterFile f = new CRasterFile();
            f.ReadCompressed(_filename);

            CFileSerializableAttr.AutoDeSerialize(this, f.Root.GetGroup("Root"));
        }

        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            // The channels too, so that SaveVolFile writes the composed voxels.
            base.Serialize(_parent);
            CFileSerializableAttr.AutoSerialize(layerMan, _parent.AddGroup("Layers"));
            CFileSerializableAttr.AutoSerialize(curves, _parent.AddGroup("Curves"));
            CFileSerializableAttr.AutoSerialize(meshes, _parent.AddGroup("Meshes"));
            CFileSerializableAttr.AutoSerialize(comments, _parent.AddGroup("Comments"));
        }

        /// <summary>
        /// Runs after the settings and the grid were read: sizes the channels to the grid, reads
        /// the parts, then tells every listener of the settings.
        /// </summary>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);

            CFileSerializableAttr.AutoDeSerialize(layerMan, _parent.GetGroup("Layers"));
            CFileSerializableAttr.AutoDeSerialize(curves, _parent.GetGroup("Curves"));
            CFileSerializableAttr.AutoDeSerialize(meshes, _parent.GetGroup("Meshes"));
            CFileSerializableAttr.AutoDeSerialize(comments, _parent.GetGroup("Comments"));

            NotifyPropertyChanged("UseSelectionMask");
            DPIAltered();
            RasterSizeAltered();
            IsoValuesAltered();
            SectionLevelAltered();
            ColorsAltered();
        }

        /// <summary>
        /// Copies the files the layers refer to into _folder, for a project saved in _rootfolder.
        /// </summary>
        public void GatherResources(string _rootfolder, string _folder)
        {
            LayerMan.GatherResources(_rootfolder, _folder);
        }
        #endregion

        #region exports
        /// <summary>
        /// Binary STL of the iso-surface.
        /// </summary>
        public void WriteSTLFile(string _filename)
        {
            SaveSTLFile(_filename, IsoValue1, IsoValue2, VoxelImageLayout.SHAPECHANNEL);
        }

        /// <summary>
        /// VRML 2.0 of the iso-surface, one indexed face set in the first material colour.
        /// </summary>
        public void WriteVRMLFile(string _filename)
        {
            CMesh m = isoSurface.BuildMesh();
            CultureInfo ci = CultureInfo.InvariantCulture;

            using (StreamWriter w = new StreamWriter(_filename))
            {
                w.WriteLine("#VRML V2.0 utf8");
                w.WriteLine("Shape {");
                w.WriteLine("  appearance Appearance {");
                w.WriteLine(string.Format(ci, "    material Material {{ diffuseColor {0} {1} {2} }}", Red1, Green1, Blue1));
                w.WriteLine("  }");
                w.WriteLine("  geometry IndexedFaceSet {");
                w.WriteLine("    solid FALSE");
                w.WriteLine("    coord Coordinate {");
                w.WriteLine("      point [");
                foreach (CVertex v in m.V)
                    w.WriteLine(string.Format(ci, "        {0} {1} {2},", v.P.x, v.P.y, v.P.z));
                w.WriteLine("      ]");
                w.WriteLine("    }");
                w.WriteLine("    normal Normal {");
                w.WriteLine("      vector [");
                foreach (CVertex v in m.V)
                    w.WriteLine(string.Format(ci, "        {0} {1} {2},", v.N.x, v.N.y, v.N.z));
                w.WriteLine("      ]");
                w.WriteLine("    }");
                w.WriteLine("    coordIndex [");
                foreach (CFace fc in m.F)
                    w.WriteLine(string.Format(ci, "      {0}, {1}, {2}, -1,", fc.V[0].Id, fc.V[1].Id, fc.V[2].Id));
                w.WriteLine("    ]");
                w.WriteLine("  }");
                w.WriteLine("}");
            }
        }

        /// <summary>
        /// Rhino file holding the iso-surface as one mesh.
        /// </summary>
        public void WriteRhinoFile(string _filename)
        {
            Rhino.FileIO.File3dm f = new Rhino.FileIO.File3dm();
            f.Objects.AddMesh(ToRhinoMesh(isoSurface.BuildMesh()));
            f.Write(_filename, 0);
        }

        /// <summary>
        /// Rhino file with the iso-surface cut into the parts between _count material ratio
        /// levels spread evenly from 0 to 1, each part on its own layer coloured between the two
        /// material colours.
        /// </summary>
        public void WriteRhinoSlicesFile(string _filename, int _count)
        {
            List<CMesh> slices = GetSliceMeshes(IsoValue1, IsoValue2, _count);
            Rhino.FileIO.File3dm f = new Rhino.FileIO.File3dm();
            for (int i = 0; i < slices.Count; i++)
            {
                double t = slices.Count > 1 ? i / (double)(slices.Count - 1) : 0.0;
                System.Drawing.Color c = System.Drawing.Color.FromArgb(
                    (int)(255 * (Red1 + (Red2 - Red1) * t)),
                    (int)(255 * (Green1 + (Green2 - Green1) * t)),
                    (int)(255 * (Blue1 + (Blue2 - Blue1) * t)));
                Rhino.DocObjects.ObjectAttributes a = new Rhino.DocObjects.ObjectAttributes();
                a.LayerIndex = f.AllLayers.AddLayer("slice " + i, c);
                f.Objects.AddMesh(ToRhinoMesh(slices[i]), a);
            }
            f.Write(_filename, 0);
        }

        /// <summary>
        /// The same parts as WriteRhinoSlicesFile, each as a binary STL named after _filename with
        /// its number appended: a.stl gives a_00.stl, a_01.stl, ...
        /// </summary>
        public void WriteSTLSlicesFile(string _filename, int _count)
        {
            List<CMesh> slices = GetSliceMeshes(IsoValue1, IsoValue2, _count);
            string dir = Path.GetDirectoryName(_filename);
            string name = Path.GetFileNameWithoutExtension(_filename);
            string ext = Path.GetExtension(_filename);
            for (int i = 0; i < slices.Count; i++)
                slices[i].ExportSTL(Path.Combine(dir, name + "_" + i.ToString("00") + ext));
        }

        protected static Rhino.Geometry.Mesh ToRhinoMesh(CMesh _m)
        {
            Rhino.Geometry.Mesh rm = new Rhino.Geometry.Mesh();
            foreach (CVertex v in _m.V)
            {
                rm.Vertices.Add(v.P.x, v.P.y, v.P.z);
                rm.Normals.Add(v.N.x, v.N.y, v.N.z);
            }
            foreach (CFace fc in _m.F)
                rm.Faces.AddFace(fc.V[0].Id, fc.V[1].Id, fc.V[2].Id);
            return rm;
        }
        #endregion
    }
}
