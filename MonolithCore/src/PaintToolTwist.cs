/*
 * Twist tool: pulls voxel values inward or outward and rotates them around the stroke's starting
 * point, about the normal of the tangent plane taken when the stroke begins. BeginDrawAt stores
 * that plane with its origin at the first point, and each DrawAt works around this fixed origin
 * rather than the current cursor. Like the smear tool, it samples from the tempCopy snapshot so
 * the parallel writes do not disturb the reads. Render draws the brush at the fixed origin during
 * a stroke and at the paint point otherwise.
 */
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

using MonolithLib;
using CGeometrica;

using RenderingGeneric;

namespace MonolithCore
{
    public class PaintToolTwist : PaintToolDraw
    {
        private double pinch = 0.1;
        private double twist = 0.5;

        public PaintToolTwist()
        {
        }

        public double Pinch
        {
            get { return pinch; }
            set { pinch = value; NotifyPropertyChanged("Pinch"); }
        }

        public double Twist
        {
            get { return twist; }
            set { twist = value; NotifyPropertyChanged("Twist"); }
        }

        private CPlane tplane = new CPlane(0, 0, 0, 0, 0, 1);

        public override void BeginDrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            // The tangent plane's orientation is taken at stroke start, and its origin is then
            // replaced by the start point.
            paintContext.TangentPlane.CloneTo(tplane);
            tplane.Origin = _center;
            base.BeginDrawAt(_center, paintContext); 
        }

        public override void DrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            if (paintContext.Layer == null) { return; }
            VoxelLayerBaked Layer = paintContext.Layer;
            VoxelImage image = paintContext.Layer.Image;

            VoxelBrushBase brush = paintContext.CurrentBrush; if (brush == null) { return; }
            CVector axis = tplane.Normal;
            Layer.TCompleteMatrixInverse.TransformVector(axis);

            VoxelCompositionFunction f = VoxelCompositionFunction.Copy;

            image.CloneTo(tempCopy);

            for (int i = 0; i < image.Channels.Count; i++)
            {
                double v = paintContext.ChannelValues[i].Value;

                if (Layer.EditingOptions[i].IsEditable)
                { 
                    int rx = image.Rx, ry = image.Ry, rz = image.Rz;
                    int rxy = rx * ry;
                    int rxyz = rx * ry * rz;
                    VoxelChannel ch = tempCopy.Channels[i];
                    double[] d = image.Channels[i].Data;


                    System.Threading.Tasks.Parallel.For(0, rxyz, n =>
                    {
                        CVector p = image.GetPointAt(n % rxy % rx, n % rxy / rx, n / rxy);
                        CVector ps = Layer.TCompleteMatrix.TransformPoint(p);
                        double tw = brush.GetValue(tplane.Origin, ps, paintContext);
                        if (tw > 0)
                        {
                            CVector dp = ps - tplane.Origin ;
                            // Displacement grows with pinch along the radial offset and with twist
                            // perpendicular to it, scaled by brushStep and falloff: with pinch
                            // 0.1, twist 0.5, brushStep 1, tw 1, axis (0,0,1) and dp (1,0,0), the
                            // sample is taken from ps + (0.1, 0.5, 0).
                            CVector psd = ps + (dp * pinch + CVector.CrossProduct(axis, dp) * twist) * brushStep * tw;
                            // Brought back to layer-local space, since the snapshot is sampled at
                            // local positions.
                            CVector pst = Layer.TCompleteMatrixInverse.TransformPoint(psd);

                            double cn = 0;
                            // Points with no trilinear sample leave the voxel unchanged.
                            if (ch.GetDataAtPointTriL(pst, out cn))
                            {
                                d[n] = f.Apply(cn, d[n], tw);
                            }
                        }
                    });
                    

                }
            }

            
        }

        public override bool IsVisibleInUI
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "twist"; }
        }
        
        public override BitmapImage Icon
        {
            get { return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/ptool_twist.png", "MonolithCore"); }
        }

        public override void Render(RenderingContext rc, CActiveToolPaint paintContext)
        {
            VoxelBrushBase brush = paintContext.CurrentBrush; if (brush == null) { return; }

            if (isDrawing) { brush.Render(rc, tplane.Origin, paintContext); }
            else { brush.Render(rc, paintContext.PaintPoint, paintContext); }            
        }
    }
}
