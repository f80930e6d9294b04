/*
 * Manages the curves of the voxel model: loading them from a Rhino 3dm file, saving and restoring
 * them through the chunk serializer, drawing them, and slicing them with an MLCurvesSlicing
 * instance. The constructor creates the slicer. Each change made here to the curve list (load,
 * deserialize, clear) is followed by Slicer.UpdateCurves, so the slicer works on the current list.
 * Bounds, resolution, colors and redraw scheduling all come from the shared MLRoot given at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Xml.Serialization;

using CSerializer;
using CGeometrica;

using RenderingGeneric;

using MonolithLib;

namespace MonolithCore
{
    public class MLCurves :  IRenderable, INotifyPropertyChanged, ICFileSerializable
    {
        #region MProperties

        /// <summary>
        /// Editing this list directly does not refresh Slicer. Call Slicer.UpdateCurves afterwards,
        /// as the members below do.
        /// </summary>
        public List<MLCurve> Curves = new List<MLCurve>();

        bool mIsVisible = true;
        public bool IsVisible
        {
            get { return mIsVisible; }
            set { mIsVisible = value; NotifyPropertyChanged("IsVisible"); VoxelsRoot.ScheduleRedraw(); }
        }
        #endregion

        #region MVariables

        public MLCurvesSlicing Slicer;
        public MLRoot VoxelsRoot;

        #endregion


        public MLCurves(MLRoot _VoxelsRoot)
        {
            VoxelsRoot = _VoxelsRoot;
            // Starts with placeholder bounds and a 2 by 2 grid. SliceAt replaces these before each
            // slice.
            Slicer = new MLCurvesSlicing(this, 0, 0, 1, 1, 2, 2);

        }

        /// <summary>
        /// On every call, applies the given XY bounds and rx by ry resolution to the shared slicer.
        /// It then slices at height _z with thickness _dz and returns the slicer's integer result.
        /// </summary>
        public int SliceAt(double _z, double _dz,  double x0, double y0, double x1, double y1, int rx, int ry)
        {
            if (Slicer == null)
            {
                Slicer = this.BeginSlicing(x0,y0, x1,y1, rx,ry);
            }
            Slicer.SetDimensions(x0, y0, x1, y1, rx, ry);

            return Slicer.SliceAt(_z, _dz);
        }

        /// <summary>
        /// Creates a separate slicer that is not stored, so the shared Slicer is left as it is. The
        /// overload below takes its bounds and dot counts from VoxelsRoot.
        /// </summary>
        public MLCurvesSlicing BeginSlicing(double x0, double y0, double x1, double y1, int rx, int ry)
        {
            var slicer = new MLCurvesSlicing(this, x0, y0, x1, y1, rx, ry);
            return slicer;
        }

        public MLCurvesSlicing BeginSlicing()
        {
            var slicer = new MLCurvesSlicing(this, VoxelsRoot.X0, VoxelsRoot.Y0, VoxelsRoot.X1, VoxelsRoot.Y1, VoxelsRoot.DotsAlongX, VoxelsRoot.DotsAlongY);
            return slicer;
        }


        #region MSerialization

        #region MSerialization.Basic

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
            var chunk = _parent.AddGroup("Curves");
            foreach (var crv in Curves)
            {
                // Each curve is written to a subgroup named after its runtime type, so a subclass
                // is saved under its own type name.
                CFileSerializableAttr.AutoSerialize(crv, chunk.AddGroup(crv.GetType().Name));
            }
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // Clears the existing curves first. Each child group is read back as a plain MLCurve,
            // whatever its name.
            Clear();

            var chunk = _parent.GetGroup("Curves");
            if (chunk != null)
            {
                foreach (var gr in chunk.Children.OfType<CRasterFileChunkGroup>())
                {
                    var crv = new MLCurve();
                    Curves.Add(crv);
                    CFileSerializableAttr.AutoDeSerialize(crv, gr);
                }
            }

            // Refreshes the slicer after the list is rebuilt, including when no "Curves" group was
            // found.
            Slicer.UpdateCurves(this);
        }

        #endregion

        #endregion

        #region MRendering

        public void Render(RenderingContext rc)
        {
            if (!mIsVisible) return;

            // Lines are drawn without lighting or texture. Depth testing is on but depth writes
            // are off, so solids hide the lines but the lines do not hide each other. The depth
            // mask is restored at the end.
            rc.DisableTexture();
            rc.Lighting = false;
            rc.Draw.Color(0, 0, 0, 0.8);
            rc.Draw.LineWidth(1);
            rc.DepthMask = false;
            rc.DepthTest = true;

            foreach(var crv in Curves)
            {
                // Material 1 selects the root's first color set. Any other value, including 0,
                // uses the second set.
                if (crv.Material == 1)
                {
                    rc.Draw.Color(VoxelsRoot.Red1, VoxelsRoot.Green1, VoxelsRoot.Blue1, VoxelsRoot.Alpha1);
                }
                else
                {
                    rc.Draw.Color(VoxelsRoot.Red2, VoxelsRoot.Green2, VoxelsRoot.Blue2, VoxelsRoot.Alpha2);
                }
                crv.Render(rc);
            }
            rc.DepthMask = true;
        }

        #endregion

        #region MIO

        public void Clear()
        {
            foreach (var c in Curves)
            {
                c.Clear();
            }
            Curves.Clear();
            Slicer.UpdateCurves(this);
        }

        //  Load rhino curves, apply a material and thickness
        public void LoadRhino(string file, byte material, double thickness)
        {
            // If the read fails, the method returns without touching the list. Otherwise new
            // curves are appended to the existing ones instead of replacing them.
            var file3dm = Rhino.FileIO.File3dm.Read(file);
            if (file3dm == null) return;

            // Plot weights are multiplied by this factor to get thickness. For example, a weight
            // of 0.5 becomes about 0.0197.
            double factor = 0.0393701;

            foreach (var o in file3dm.Objects)
            {
                if (o.Geometry != null)
                {
                    if (o.Geometry is Rhino.Geometry.Curve)
                    {
                        // The object's own weight is used only when its weight source says so.
                        // Otherwise the weight of the object's layer is used.
                        double plotWeight = 0;
                        if (o.Attributes.PlotWeightSource == Rhino.DocObjects.ObjectPlotWeightSource.PlotWeightFromObject)
                        {
                            plotWeight = o.Attributes.PlotWeight * factor;
                        }
                        else
                        {
                            plotWeight = file3dm.Layers[o.Attributes.LayerIndex].PlotWeight * factor;
                        }
                        // Very small results are set to zero. A weight of 0.05 times the factor
                        // gives about 0.00197, which is below 0.002, so it becomes 0.
                        if (plotWeight < 0.002) plotWeight = 0.00;

                        MLCurve crv = new MLCurve();
                        crv.FromRhinoCurve(o.Geometry as Rhino.Geometry.Curve, plotWeight, 0.001, 0.01);
                        // The byte material is widened to the int Material property.
                        crv.Material = material;
                        Curves.Add( crv );
                    }
                }
            }
            Slicer.UpdateCurves(this);
            VoxelsRoot.ScheduleRedraw();
        }

        #endregion

        #region MNotifications

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
