using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

using MonolithLib;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Paints the paint context's channel values into the editable channels of the edited layer,
    /// blended by the brush weight. Also the base of the other paint tools: a stroke is
    /// BeginDrawAt at the press, DrawAt at every move and EndDrawAt at the release.
    /// </summary>
    public class PaintToolDraw : INotifyPropertyChanged
    {
        /// <summary>
        /// Brush radius taken at the start of the stroke; the tools scale their moves by it.
        /// </summary>
        protected double brushStep = 0.1;
        protected bool isDrawing = false;
        /// <summary>
        /// Snapshot of the layer image for tools that sample the state before a dab.
        /// </summary>
        protected VoxelImage tempCopy = new VoxelImage(VoxelImageLayout.SHAPE);

        public PaintToolDraw()
        {
        }

        public virtual void BeginDrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            isDrawing = true;
            if (paintContext.CurrentBrush != null)
            {
                brushStep = paintContext.CurrentBrush.Radius;
            }
            DrawAt(_center, paintContext);
        }

        public virtual void DrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            if (paintContext.Layer == null) { return; }
            VoxelLayerBaked Layer = paintContext.Layer;
            VoxelImage image = paintContext.Layer.Image;

            VoxelBrushBase brush = paintContext.CurrentBrush; if (brush == null) { return; }

            VoxelCompositionFunction f = VoxelCompositionFunction.Copy;

            for (int i = 0; i < image.Channels.Count; i++)
            {
                double v = paintContext.ChannelValues[i].Value;

                if (Layer.EditingOptions[i].IsEditable)
                {
                    int rx = image.Rx, ry = image.Ry, rz = image.Rz;
                    int rxy = rx * ry;
                    int rxyz = rx * ry * rz;
                    double[] d = image.Channels[i].Data;

                    // Each iteration writes only its own d[n]; brush points are in world space,
                    // voxel points in layer space.
                    System.Threading.Tasks.Parallel.For(0, rxyz, n =>
                    {
                        CVector p = image.GetPointAt(n % rxy % rx, n % rxy / rx, n / rxy);
                        CVector ps = Layer.TCompleteMatrix.TransformPoint(p);
                        double tw = brush.GetValue(_center, ps, paintContext);
                        if (tw > 0)
                        {
                            d[n] = f.Apply(v, d[n], tw);
                        }
                    });
                }
            }
        }

        public virtual void EndDrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            isDrawing = false;
        }

        public virtual void Render(RenderingContext rc, CActiveToolPaint paintContext)
        {
            VoxelBrushBase brush = paintContext.CurrentBrush; if (brush == null) { return; }
            brush.Render(rc, paintContext.PaintPoint, paintContext);
        }

        public virtual bool IsVisibleInUI
        {
            get { return true; }
        }

        public virtual string Name
        {
            get { return "draw"; }
        }

        public virtual BitmapImage Icon
        {
            get { return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/ptool_draw.png", "MonolithCore"); }
        }

        #region INOTIFYPROPERTYCHANGED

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
