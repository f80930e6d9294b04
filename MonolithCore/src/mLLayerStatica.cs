/*
 * Wraps an MLStatica solver in a layer. The solver's input comes either from the current document
 * (PasteFromCurrent) or from a volume file (Import). Both paths rebuild the solver, then refit the
 * layer's box to mImage and request recomposition. OutputDensities writes the solver's density
 * channel into the layer image. BakeStressLines turns the solver's stress lines into curves on the
 * document root. Rendering and overlay calls reach the solver only while the layer is visible, and
 * the layer image is serialized under its own "Image" group.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using MonolithLib;
using RenderingGeneric;
using System.Windows.Media.Imaging;
using WPFControlExtensions;
using CGeometrica;
using CSerializer;
using SyneRia;

namespace MonolithCore
{
    public class MLLayerStatica : VoxelLayerWithAffineTransformAndImage
    {
        /// <summary>
        /// Serialized together with the layer. The constructor points its TParent back at this
        /// layer.
        /// </summary>
        [CFileSerializableAttr()] private MLStatica statica = new MLStatica();

        //stresslines
        [CFileSerializableAttr()]
        protected double stressLinesWidth = 0.02;
        /// <summary>
        /// Material index assigned to each curve that BakeStressLines creates.
        /// </summary>
        [CFileSerializableAttr()]
        protected int stressLinesMaterial = 1;
        public MLLayerStatica()
            : base()
        {
            statica.TParent = this;
        }

        public override Guid GUID { get { return new Guid("{8BCF912A-8925-4FE3-8782-06E19A9F67D2}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Static Analysis Layer"; } }


        public override string Description { get { return "Static Analysis Layer"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.ANALYSIS; } }

        public MLStatica Statica { get { return statica; } }
        public VoxelImage InputImage { get { return statica.InputImage; } }
        /// <summary>
        /// Refits Box to the corners P0 and P1 of mImage, the layer's own image, and not to the
        /// solver's input.
        /// </summary>
        public void BoxUpdateAndRecompose()
        {
            Box.SetDimensions(mImage.P0, mImage.P1);
            RequestRecompose();
        }

        public void PasteFromCurrent()
        {
            // Without a layer manager there is no document to read, so nothing changes.
            if (LayerMan == null)
                return;
            statica.BuildFromVoxelImage(LayerMan.VoxelDataObject);

            BoxUpdateAndRecompose();
        }

        public void OutputDensities()
        {
            // mImage is resized to match the results first so the channel copies line up. The same
            // density channel then fills both the shape and the material-ratio channel.
            mImage.MatchDimensions(statica.ResultsImage);
            statica.ResultsImage.CloneSingleChannelTo(mImage, MLStatica.DENSITYCHANNEL, VoxelImageLayout.SHAPECHANNEL);
            statica.ResultsImage.CloneSingleChannelTo(mImage, MLStatica.DENSITYCHANNEL, VoxelImageLayout.MATERIALRATIOCHANNEL);
            RequestRecompose();
        }

        public void Import(string _filename)
        {
            VoxelImage vi = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
            vi.LoadVolFile(_filename);
            // Clamps the loaded values into [0, 1] before the solver is built from them.
            vi.CapValues(0.0, 1.0);
            statica.BuildFromVoxelImage(vi);
            BoxUpdateAndRecompose();
        }
        public double StressLinesWidth
        {
            get
            {
                return stressLinesWidth;
            }
            set
            {
                stressLinesWidth = value;
                NotifyPropertyChanged("StressLinesWidth");
            }
        }

        public int StressLinesMaterial
        {
            get
            {
                return stressLinesMaterial;
            }
            set
            {
                stressLinesMaterial = value;
                NotifyPropertyChanged("StressLinesMaterial");
            }
        }

        public void BakeStressLines()
        {
            if (LayerMan == null)
                return;
            MLRoot r = LayerMan.VoxelDataObject;

            // Each stress line becomes one MLCurve, with one vertex per point.
            foreach (StressLine3D sl in statica.StressLines)
            {
                MLCurve mlc = new MLCurve();
                mlc.Material = stressLinesMaterial;
                foreach (StressLine3DPoint p in sl.Points)
                {
                    StressLine3DPoint pt = (StressLine3DPoint)p;
                    // Each coordinate is multiplied by 39.37007874015748, so x = 0.5 becomes about
                    // 19.685. The width is applied unscaled.
                    mlc.AddVertex(pt.p.x * 39.37007874015748, pt.p.y * 39.37007874015748, pt.p.z * 39.37007874015748, stressLinesWidth);
                }

                r.Curves.Curves.Add(mlc);
            }
            // The slicer is updated once, after every curve has been added, and then a redraw is
            // scheduled.
            r.Curves.Slicer.UpdateCurves(r.Curves);
            RenderingContext.SScheduleRedraw();
        }

        /// <summary>
        /// Clamps each axis to [2, 1024] before resampling. For example, (1, 500, 4096) becomes (2,
        /// 500, 1024).
        /// </summary>
        public void SetResolution(int rx, int ry, int rz)
        {
            if (rx < 2) rx = 2;
            else if (rx > 1024) rx = 1024;

            if (ry < 2) ry = 2;
            else if (ry > 1024) ry = 1024;


            if (rz < 2) rz = 2;
            else if (rz > 1024) rz = 1024;
            mImage.Resample(rx, ry, rz);
            RequestRecompose();
        }

        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
            MLStaticaControl ctrl = new MLStaticaControl();
            ctrl.DataContext = this;
            UICreationContext c = ui.PopLauncherPanel;
            // Opens a pop-up group on the launcher panel with the analysis icon as its button and
            // puts the control inside it. PopPanel closes the group, so the push and the pop must
            // stay paired.
            c.PushPopButtonPanel(new System.Windows.Controls.Image() { Source = WPFHelper.GetImageFromResource("Resources/analysis.png", "MonolithCore") }, new StackPanel(), false);
            c.AddControl(ctrl, false);

            ui.PopLauncherPanel.PopPanel();
        }

        protected override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
        {
            base.Apply(_src, _dst, _mask);
        }

        public override void Render(RenderingContext rc)
        {
            base.Render(rc);
            // The base rendering runs regardless of visibility. Only the solver's drawing depends
            // on IsVisible.
            if (!IsVisible)
                return;
            statica.Render(rc);
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            base.RenderOverlay(v, rc);
            if (!IsVisible)
                return;
            statica.RenderOverlay(v, rc);

        }
        public override BitmapImage Icon
        {
            get
            {
                return WPFHelper.GetImageFromResource("Resources/analysis.png", "MonolithCore");
            }
        }

        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
            // Writes mImage under an "Image" group. DeSerialize reads the same group name, so the
            // two names must match.
            CFileSerializableAttr.AutoSerialize(mImage, _parent.AddGroup("Image"));
        }
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            CFileSerializableAttr.AutoDeSerialize(mImage, _parent.GetGroup("Image"));
        }
    }
}
