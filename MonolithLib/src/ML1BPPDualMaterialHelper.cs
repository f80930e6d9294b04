using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace MonolithLib
{
    /// <summary>
    /// One print layer as a pair of 1 bit per pixel images, one per material. A set pixel (white)
    /// places that material there; a cleared pixel (black) leaves it empty. Rows are packed as in a
    /// 1bpp bitmap, most significant bit first, so Write copies them straight into the images.
    /// </summary>
    public class ML1BPPDualMaterialHelper
    {
        protected int width;
        protected int height;
        protected int stride;
        protected byte[] material1 = new byte[0];
        protected byte[] material2 = new byte[0];

        public ML1BPPDualMaterialHelper(int _width, int _height)
        {
            SetResolution(_width, _height);
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// Resizing drops the pixels; the same size keeps them.
        /// </summary>
        public void SetResolution(int _width, int _height)
        {
            if (_width == width && _height == height) return;
            width = _width;
            height = _height;
            // Bitmap rows are padded to whole 32 bit words.
            stride = ((width + 31) / 32) * 4;
            material1 = new byte[stride * height];
            material2 = new byte[stride * height];
        }

        public void Clear()
        {
            Array.Clear(material1, 0, material1.Length);
            Array.Clear(material2, 0, material2.Length);
        }

        public void SetPixel1(int i, int j)
        {
            material1[j * stride + (i >> 3)] |= (byte)(0x80 >> (i & 7));
        }

        public void SetPixel2(int i, int j)
        {
            material2[j * stride + (i >> 3)] |= (byte)(0x80 >> (i & 7));
        }

        /// <summary>
        /// Writes the two materials as 1bpp bmp files.
        /// </summary>
        public void Write(string _fileName1, string _fileName2)
        {
            WriteBitmap(material1, _fileName1);
            WriteBitmap(material2, _fileName2);
        }

        protected void WriteBitmap(byte[] _bits, string _fileName)
        {
            using (Bitmap b = new Bitmap(width, height, PixelFormat.Format1bppIndexed))
            {
                ColorPalette pal = b.Palette;
                pal.Entries[0] = Color.Black;
                pal.Entries[1] = Color.White;
                b.Palette = pal;

                BitmapData bd = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
                for (int j = 0; j < height; j++)
                    Marshal.Copy(_bits, j * stride, bd.Scan0 + j * bd.Stride, stride);
                b.UnlockBits(bd);
                using (FileStream fs = File.Create(_fileName))
                    b.Save(fs, ImageFormat.Bmp);
            }
        }
    }
}
