/*
 * Keeps a 32-bit ARGB GDI+ bitmap as a CPU-side drawing surface and copies it into a dynamic
 * Direct3D texture. The constructors and Build methods create or resize the bitmap and its
 * Graphics object. They fill it by clearing, by drawing a source image or by copying raw bytes,
 * and each sets NeedUpdate. Update then recreates the GPU texture when its size no longer matches
 * the bitmap and uploads the locked pixels. GDI+ stores Format32bppArgb as B, G, R, A bytes, so
 * the texture uses B8G8R8A8_UNorm.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;
using RenderingGeneric;
using SamplerState=SharpDX.Toolkit.Graphics.SamplerState;
using Texture2D=SharpDX.Toolkit.Graphics.Texture2D;

using System.Runtime.InteropServices;




namespace RenderingEngineDX
{
    public class DXTexture : DXTextureBase
    {
        /// <summary>
        /// CPU-side pixels that Update copies into Texture; replaced whenever Build is asked for a
        /// different size.
        /// </summary>
        public System.Drawing.Bitmap GDIBitmap;
        /// <summary>
        /// Recreated together with GDIBitmap, so references held elsewhere go stale after a resize.
        /// </summary>
        public System.Drawing.Graphics GDIGraphics;
        /// <summary>
        /// Used by the parameterless Clear: alpha 0 with white RGB, so a fresh Build leaves the
        /// bitmap fully transparent.
        /// </summary>
        public System.Drawing.Color ClearColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
        /// <summary>
        /// Set to the full bitmap extent whenever the bitmap is recreated, e.g. (0, 0, 512, 256)
        /// for a 512x256 build.
        /// </summary>
        public System.Drawing.RectangleF Rectangle = new System.Drawing.RectangleF();
        private bool disposed;

        public DXTexture(RenderingContext rc, string _name, SamplerState _state = null)
            : base(rc, _name, _state)
        {
            this.Name = _name;
        }

        public DXTexture(RenderingContext rc, string _name, string _filename, SamplerState _state = null)
            : base(rc, _name, _state)
        {
            this.Name = _name;
            this.FromFile(_filename);
        }

        public DXTexture(RenderingContext rc, string _name, System.Drawing.Bitmap _bmp, SamplerState _state = null)
            : base(rc, _name, _state)
        {
            this.Name = _name;
            this.Build(_bmp);
        }

        public DXTexture(RenderingContext rc, string _name, int _rx, int _ry, SamplerState _state = null)
            : base(rc, _name, _state)
        {
            this.Name = _name;
            this.Build(_rx, _ry);
        }

        /// <summary>
        /// Reports the GPU texture's width, not the bitmap's; it is 0 until the first Update
        /// creates Texture, which makes Update's size check force creation.
        /// </summary>
        public int Width
        {
            get
            {
                if (Texture != null)
                    return (Texture as Texture2D).Width;

                return 0;
            }
        }


        public int Height
        {
            get
            {
                if (Texture != null)
                    return (Texture as Texture2D).Height;

                return 0;
            }
        }
        ///////////////////////////////////////////////////////////////////////
        // FromFile
        public override void FromFile(string _filename)
        {
            if (_filename == null) return;

            try
            {
                // A file that decodes to a non-Bitmap image gives null and is ignored; load errors
                // are printed and swallowed, leaving the texture as it was.
                System.Drawing.Bitmap tmp = System.Drawing.Image.FromFile(_filename) as System.Drawing.Bitmap;
                if (tmp == null) return;
                this.Build(tmp);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // Build
        // N.B. Params are corrected, and must have origin in lower left corner
        public void Build(System.Drawing.Bitmap _bmp)
        {
            this.Build(_bmp.Width, _bmp.Height);

            if (GDIBitmap == null) return;


            // Drawn through the current Graphics transform, which ResetGraphicsTransform sets to a
            // vertical flip, so the source's top row lands at the bottom of GDIBitmap.
            GDIGraphics.DrawImage(_bmp, 0, 0, _bmp.Width, _bmp.Height);
            this.NeedUpdate = true;
            return;
        }


        public void Build(int _rx, int _ry)
        {
            // Create GDI bitmap
            if (GDIBitmap == null ||
                GDIBitmap.Width != _rx
                || GDIBitmap.Height != _ry)
            {
                // Only a missing or differently sized bitmap is recreated; a same-size rebuild
                // keeps the existing bitmap and Graphics.
                this.GDIBitmap = new System.Drawing.Bitmap(_rx, _ry, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                this.GDIGraphics = System.Drawing.Graphics.FromImage(this.GDIBitmap);
                // A new Graphics starts with an identity transform, so the Y flip has to be
                // applied again here.
                this.ResetGraphicsTransform();
                // Reset rendering hints
                this.GDIGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                this.Rectangle.X = 0;
                this.Rectangle.Y = 0;
                this.Rectangle.Width = _rx;
                this.Rectangle.Height = _ry;

            }


            // Every Build(width, height) wipes the contents, even when the bitmap is reused.
            this.Clear();
            this.NeedUpdate = true;

        }

        public void Build(int _rx, int _ry, byte[] _data)
        {
            // Create GDI bitmap
            if (GDIBitmap == null ||
                GDIBitmap.Width != _rx
                || GDIBitmap.Height != _ry)
            {
                this.GDIBitmap = new System.Drawing.Bitmap(_rx, _ry, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                this.GDIGraphics = System.Drawing.Graphics.FromImage(this.GDIBitmap);
                this.ResetGraphicsTransform();
                // Reset rendering hints
                this.GDIGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                this.Rectangle.X = 0;
                this.Rectangle.Y = 0;
                this.Rectangle.Width = _rx;
                this.Rectangle.Height = _ry;

            }

            // Raw bytes are copied only when they give exactly four bytes per pixel, e.g. 8192
            // bytes for 64x32; any other length leaves the pixels unchanged but still flags an
            // upload. The copy bypasses the Graphics transform, so rows are not flipped.
            if (_data.Length == _rx * _ry * 4)
            {
                var bitmapData = GDIBitmap.LockBits(
                        new System.Drawing.Rectangle(0, 0, GDIBitmap.Width, GDIBitmap.Height),
                        System.Drawing.Imaging.ImageLockMode.WriteOnly,
                        System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                int bytes = Math.Abs(bitmapData.Stride) * GDIBitmap.Height;

                Marshal.Copy(_data, 0, bitmapData.Scan0, bytes);
                GDIBitmap.UnlockBits(bitmapData);

            }

            this.NeedUpdate = true;

        }

        public void ResetGraphicsTransform()
        {
            if (this.GDIGraphics == null || this.GDIBitmap == null) return;
            this.GDIGraphics.ResetTransform();
            // Combined, these map y to Height - y: with Height 256, y = 0 is drawn on row 256 and
            // y = 256 on row 0, so y grows upward from the bottom edge.
            this.GDIGraphics.ScaleTransform(1.0f, -1.0f);
            this.GDIGraphics.TranslateTransform(0.0f, -this.GDIBitmap.Height);
        }


        public virtual void Clear(float _r, float _g, float _b, float _a)
        {
            // Scales 0..1 components to 0..255 by truncation, e.g. 0.5 becomes 127; out-of-range
            // results are clamped by the int overload.
            this.Clear((int)(_r * 255.0f), (int)(_g * 255.0f), (int)(_b * 255.0f), (int)(_a * 255.0f));
        }
        public virtual void Clear(double _r, double _g, double _b, double _a)
        {
            this.Clear((int)(_r * 255.0), (int)(_g * 255.0), (int)(_b * 255.0), (int)(_a * 255.0));
        }

        public virtual void Clear(int _r, int _g, int _b, int _a)
        {
            // Clamps each component, e.g. 300 becomes 255 and -5 becomes 0, because Color.FromArgb
            // rejects values outside 0..255.
            if (_r < 0) _r = 0; else if (_r > 255) _r = 255;
            if (_g < 0) _g = 0; else if (_g > 255) _g = 255;
            if (_b < 0) _b = 0; else if (_b > 255) _b = 255;
            if (_a < 0) _a = 0; else if (_a > 255) _a = 255;

            this.GDIGraphics.Clear(System.Drawing.Color.FromArgb(_a, _r, _g, _b));
            this.NeedUpdate = true;
        }

        public virtual void Clear()
        {
            if (this.GDIGraphics == null) return;
            this.GDIGraphics.Clear(this.ClearColor);
            this.NeedUpdate = true;
        }

        public override void Update()
        {
            if (this.NeedUpdate)
            {
                if (this.Texture == null ||
                    this.Width != this.GDIBitmap.Width ||
                    this.Height != this.GDIBitmap.Height)
                {
                    if (this.Texture != null)
                    {
                        this.Texture.Dispose();
                        this.Texture = null;
                    }

                    this.Texture = Texture2D.New(
                            this.DX.Device,
                                this.GDIBitmap.Width,
                                this.GDIBitmap.Height,
                            PixelFormat.B8G8R8A8_UNorm,
                            TextureFlags.ShaderResource,
                            1, ResourceUsage.Dynamic);

                }



                // The bitmap's locked memory is uploaded directly as Stride * Height bytes and
                // unlocked right after.
                var bitmapData = this.GDIBitmap.LockBits(
               new System.Drawing.Rectangle(0, 0, this.GDIBitmap.Width, this.GDIBitmap.Height),
               System.Drawing.Imaging.ImageLockMode.ReadOnly,
               System.Drawing.Imaging.PixelFormat.Format32bppArgb);


                this.Texture.SetData(
                     this.DX.Device,
                        new DataPointer(bitmapData.Scan0, bitmapData.Height * bitmapData.Stride), 
                        0, 0);

                this.GDIBitmap.UnlockBits(bitmapData);
                    
            }

            // NeedUpdate is cleared only after the upload, so one upload covers every change made
            // since the last Update.
            base.Update();
            this.NeedUpdate = false;
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing; the texture, Graphics and bitmap are
        /// released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                if (this.Texture != null)
                {
                    this.Texture.Dispose();
                }
                this.Texture = null;

                if (this.GDIGraphics != null)
                {
                    this.GDIGraphics.Dispose();
                }
                this.GDIGraphics = null;

                if (this.GDIBitmap != null)
                {
                    this.GDIBitmap.Dispose();
                }
                this.GDIBitmap = null;
            }

            disposed = true;
            base.Dispose(disposing);
        }


    }
}
