using System;
using System.Drawing;
using System.Windows.Media;

using MonolithLib;
using WPFControlExtensions;

namespace MonolithCore
{
    /// <summary>
    /// A grey image with values 0..1, row by row from the top. Filled from a picture file or from
    /// one z slice of a voxel channel, and sampled in normalized coordinates.
    /// </summary>
    public class MLImage2D
    {
        protected int width = 0;
        protected int height = 0;
        protected double[] data = new double[0];

        public MLImage2D()
        {
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public double[] Data { get { return data; } }

        protected void SetResolution(int _width, int _height)
        {
            width = _width;
            height = _height;
            if (data.Length != width * height)
                data = new double[width * height];
        }

        /// <summary>
        /// Reads the picture; each pixel's value is the mean of its red, green and blue.
        /// </summary>
        public void FromBitmap(string _filename)
        {
            using (Bitmap b = new Bitmap(_filename))
            {
                SetResolution(b.Width, b.Height);
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        System.Drawing.Color c = b.GetPixel(i, j);
                        data[j * width + i] = (c.R + c.G + c.B) / (3.0 * 255.0);
                    }
                }
            }
        }

        /// <summary>
        /// Copies slice _k of channel _channel, one pixel per voxel; _k is clamped to the image's
        /// z range.
        /// </summary>
        public void FromChannelSection(VoxelImage _image, int _channel, int _k)
        {
            if (_image == null || _channel < 0 || _channel >= _image.ChannelCount)
                return;
            if (_k < 0) _k = 0;
            if (_k >= _image.Rz) _k = _image.Rz - 1;

            SetResolution(_image.Rx, _image.Ry);
            double[] src = _image.Channels[_channel].Data;
            int o = _k * width * height;
            for (int n = 0; n < width * height; n++)
                data[n] = src[o + n];
        }

        /// <summary>
        /// Bilinear value at (u, v) in 0..1 across the image, v = 0 being the first row. Outside
        /// that square the edge pixels are repeated; an empty image gives 0.
        /// </summary>
        public double GetPixelAtN(double u, double v)
        {
            if (width == 0 || height == 0)
                return 0.0;

            double x = u * (width - 1);
            double y = v * (height - 1);
            if (x < 0) x = 0;
            if (x > width - 1) x = width - 1;
            if (y < 0) y = 0;
            if (y > height - 1) y = height - 1;

            int i0 = (int)x;
            int j0 = (int)y;
            int i1 = Math.Min(i0 + 1, width - 1);
            int j1 = Math.Min(j0 + 1, height - 1);
            double fx = x - i0;
            double fy = y - j0;

            double a = data[j0 * width + i0] * (1 - fx) + data[j0 * width + i1] * fx;
            double b = data[j1 * width + i0] * (1 - fx) + data[j1 * width + i1] * fx;
            return a * (1 - fy) + b * fy;
        }

        /// <summary>
        /// The image as an opaque grey WPF bitmap.
        /// </summary>
        public ImageSource BuildWPFImage()
        {
            int w = Math.Max(width, 1);
            int h = Math.Max(height, 1);
            byte[] b = new byte[w * h * 4];
            for (int n = 0; n < width * height; n++)
            {
                int g = (int)(data[n] * 255.0 + 0.5);
                if (g < 0) g = 0;
                if (g > 255) g = 255;
                b[n * 4] = (byte)g;
                b[n * 4 + 1] = (byte)g;
                b[n * 4 + 2] = (byte)g;
                b[n * 4 + 3] = 255;
            }
            return WPFHelper.CreateBGRA32Image(w, h, b);
        }
    }
}
