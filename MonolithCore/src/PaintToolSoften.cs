/*
 * Soften tool: within the brush, each editable channel is blended toward the average of a voxel
 * and its six face neighbours, weighted by the brush falloff. There is no snapshot, and ch and d
 * both come from the same image channel, so the sweep writes into the channel it is reading. The
 * forward flag alternates the sweep direction on each DrawAt call, so the order in which voxels
 * are read and written is reversed from one call to the next.
 */
using MonolithLib;
using CGeometrica;

namespace MonolithCore
{
    public class PaintToolSoften : PaintToolDraw
    {
        public PaintToolSoften() { }

        public override void DrawAt(CVector _center, CActiveToolPaint paintContext)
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
                    VoxelChannel ch = image.Channels[i];
                    double[] d = image.Channels[i].Data;

                    // At each border a missing neighbour is replaced by the voxel itself, because
                    // the index is clamped, so edge voxels still average seven values.
                    int rx = ch.Rx, ry = ch.Ry, rz = ch.Rz, rxy = ch.Rxy;
                    // Seven samples: the voxel plus its six face neighbours.
                    double K = 1.0 / 7.0;
                        

                    if (forward)
                    {
                        // n advances with x innermost, then y, then z, so it stays equal to x +
                        // y*rx + z*rx*ry throughout.
                        int n = 0;
                        for (int z = 0; z < rz; z++)
                        {
                            for (int y = 0; y < ry; y++)
                            {
                                for (int x = 0; x < rx; x++)
                                {
                                    CVector p = Layer.TCompleteMatrix.TransformPoint(image.GetPointAt(x, y, z));
                                    double tw = brush.GetValue(_center, p, paintContext);
                                    if (tw > 0) { d[n] = f.Apply((ch.D(x, y, z) + ch.D(x==0?0:x-1, y, z) + ch.D(x==rx-1?rx-1:x+1,y,z) 
                                        + ch.D(x, y==0?0:y-1, z) + ch.D(x, y==ry-1?ry-1:y+1, z)
                                        + ch.D(x, y, z==0?0:z-1) + ch.D(x, y, z==rz-1?rz-1:z+1))*K, d[n], tw); }
                                    n++;
                                }
                            }

                        }
                    }
                    else
                    {
                        // Starts at the last flat index and counts down in step with the reversed
                        // loops, so n still equals x + y*rx + z*rx*ry.
                        int n = rx * ry * rz - 1;
                        for (int z = rz - 1; z != -1; z--)
                        {
                            for (int y = ry - 1; y != -1; y--)
                            {
                                for (int x = rx - 1; x != -1; x--)
                                {
                                    CVector p = Layer.TCompleteMatrix.TransformPoint(image.GetPointAt(x, y, z));
                                    double tw = brush.GetValue(_center, p, paintContext);
                                    if (tw > 0)
                                    {
                                        d[n] = f.Apply((ch.D(x, y, z) + ch.D(x == 0 ? 0 : x - 1, y, z) + ch.D(x == rx - 1 ? rx - 1 : x + 1, y, z)
                                        + ch.D(x, y == 0 ? 0 : y - 1, z) + ch.D(x, y == ry - 1 ? ry - 1 : y + 1, z)
                                        + ch.D(x, y, z == 0 ? 0 : z - 1) + ch.D(x, y, z == rz - 1 ? rz - 1 : z + 1)) * K, d[n], tw);
                                    }
                                    n--;
                                }
                            }

                        }
                    }
                }
            }
            // Flipped on every call that gets past the layer and brush checks, even when no
            // channel is editable.
            forward = !forward;
        }

        protected bool forward = true;

        public override bool IsVisibleInUI
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "soften"; }
        }

        public override System.Windows.Media.Imaging.BitmapImage Icon
        {
            get { return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/ptool_soften.png", "MonolithCore"); }
        }        
    }
}
