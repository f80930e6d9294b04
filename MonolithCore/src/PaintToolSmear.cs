/*
 * Smear tool: each stroke step copies voxel values from where the brush was at the previous step
 * to where it is now, weighted by the brush falloff. BeginDrawAt seeds the previous point, and
 * DrawAt updates it after each applied step. Values are read from tempCopy, a snapshot taken
 * before the pass, so the parallel writes into the image never feed back into the samples.
 */
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

using MonolithLib;
using CGeometrica;

namespace MonolithCore
{
    public class PaintToolSmear : PaintToolDraw
    {
        protected CVector prePoint = CVector.Origin;

        public PaintToolSmear()
        {
        }

        public override void BeginDrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            prePoint = _center;
            base.BeginDrawAt(_center, paintContext); 
        }

        public override void DrawAt(CVector _center, CActiveToolPaint paintContext)
        {
            if (paintContext.Layer == null) { return; }
            VoxelLayerBaked Layer = paintContext.Layer;
            VoxelImage image = paintContext.Layer.Image;

            VoxelBrushBase brush = paintContext.CurrentBrush; if (brush == null) { return; }
            CVector dvLocal = prePoint - _center;
            // Steps shorter than 5% of brushStep are skipped without moving prePoint, so small
            // moves add up until the offset is large enough.
            if (dvLocal.Length < brushStep *0.05) { return; }

            // The offset is turned into layer-local space so it can be added to local voxel
            // positions.
            dvLocal = Layer.TCompleteMatrixInverse.TransformVector(dvLocal);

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
                    // Splits the flat index into x, y and z: with rx=4 and ry=3 (rxy=12), n=17
                    // gives x=1, y=1, z=1.
                    CVector p = image.GetPointAt(n % rxy % rx, n % rxy / rx, n / rxy);
                    CVector ps = Layer.TCompleteMatrix.TransformPoint(p);
                    double tw = brush.GetValue(_center, ps, paintContext);
                    if (tw > 0)
                    {
                        double s = 0;
                        // Samples the snapshot trilinearly; a voxel whose shifted point gives no
                        // sample keeps its value.
                        if (ch.GetDataAtPointTriL(p+dvLocal, out s))
                        {
                            d[n] = f.Apply(s, d[n], tw);
                        }
                    } 
                });        

                }
            }

            prePoint = _center;
            
        }

        public override bool IsVisibleInUI
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "smear"; }
        }
        
        public override BitmapImage Icon
        {
            get { return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/ptool_smear.png", "MonolithCore"); }
        }
    }
}
