using System;
using System.Drawing;
using MonolithLib;

namespace MonolithCore
{
    /// <summary>
    /// Pattern made from a picture read as a height field (BITMAPVOXELIZATIONMETHOD
    /// HEIGHTPIXELTHRESHOLD): each pixel's brightness in 0..1 is the threshold of its column, so a
    /// dot is set where the density rises above the pixel's brightness, in every z layer alike.
    /// </summary>
    public class PatternBitmapBased : PatternVoxelBased
    {
        public PatternBitmapBased()
        {
        }

        public PatternBitmapBased(string name, Bitmap _bitmap, BITMAPVOXELIZATIONMETHOD _method)
            : base(name)
        {
            FromBitmap(_bitmap);
        }

        public override Guid GUID
        {
            get { return new Guid("{8F3C1A27-64D9-4B0E-A5C2-3E7B9D1F6A84}"); }
        }

        public override string TypeName
        {
            get { return "Bitmap pattern"; }
        }

        /// <summary>
        /// One voxel column per pixel, two layers deep with the same values, so the pattern does
        /// not change along z.
        /// </summary>
        public void FromBitmap(Bitmap _bitmap)
        {
            if (_bitmap == null)
                return;
            int rx = _bitmap.Width;
            int ry = _bitmap.Height;
            double[] data = new double[rx * ry * 2];
            for (int j = 0; j < ry; j++)
            {
                for (int i = 0; i < rx; i++)
                {
                    Color c = _bitmap.GetPixel(i, j);
                    double v = (c.R + c.G + c.B) / (3.0 * 255.0);
                    data[j * rx + i] = v;
                    data[rx * ry + j * rx + i] = v;
                }
            }
            SetResolution(rx, ry, 2);
            Channel.CopyFrom(data, rx, ry, 2);
            UpdateIcon();
        }
    }
}
