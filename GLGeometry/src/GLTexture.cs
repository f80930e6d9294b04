using System;
using System.Runtime.InteropServices;

using OpenTK.Graphics.OpenGL;

using RenderingGeneric;

namespace GLGeometry
{
    /// <summary>
    /// 2D RGBA texture kept in a GDI bitmap and uploaded to GL on the next Bind after a change.
    /// The bitmap's first row in memory is the bottom row of the image, as GL reads it; ID -1
    /// means no GL texture exists yet.
    /// </summary>
    public class GLTexture : Texture
    {
        public int ID = -1;

        public System.Drawing.Bitmap GDIBitmap;
        public System.Drawing.Graphics GDIGraphics;

        protected TEXTUREWRAPMODE wrap;
        protected TextureWrapMode glwrap = TextureWrapMode.Clamp;

        public GLTexture(RenderingContext rc, string _name, string _filename)
            : base(rc, _name)
        {
            this.FromFile(_filename);
        }

        public GLTexture(RenderingContext rc, string _name, System.Drawing.Bitmap _bmp)
            : base(rc, _name)
        {
            this.Build(_bmp);
        }

        public GLTexture(RenderingContext rc, string _name, int _w, int _h)
            : base(rc, _name)
        {
            this.Build(_w, _h);
        }

        public override TEXTUREWRAPMODE WrapMode
        {
            get { return wrap; }
            set
            {
                wrap = value;
                // GL sees the mode on the next Bind.
                glwrap = GLColorFBO.ConvertWrapMode(value);
            }
        }

        /// <summary>
        /// A load failure leaves the texture as it was and is only written to the console.
        /// </summary>
        public override void FromFile(string _filename)
        {
            if (_filename == null) return;
            try
            {
                System.Drawing.Bitmap tmp = System.Drawing.Image.FromFile(_filename) as System.Drawing.Bitmap;
                if (tmp == null) return;
                this.Build(tmp);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The image is drawn upside down into the bitmap, so its top row goes last in memory.
        /// </summary>
        public void Build(System.Drawing.Bitmap _bmp)
        {
            this.Build(_bmp.Width, _bmp.Height);
            GDIGraphics.ScaleTransform(1.0f, -1.0f);
            GDIGraphics.TranslateTransform(0.0f, -GDIBitmap.Height);
            GDIGraphics.DrawImage(_bmp, 0, 0, _bmp.Width, _bmp.Height);
            GDIGraphics.ResetTransform();
            NeedUpdate = true;
        }

        /// <summary>
        /// A bitmap of another size is made anew; the content is cleared to transparent white.
        /// </summary>
        public void Build(int _w, int _h)
        {
            if (GDIBitmap == null || GDIBitmap.Width != _w || GDIBitmap.Height != _h)
            {
                GDIBitmap = new System.Drawing.Bitmap(_w, _h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                GDIGraphics = System.Drawing.Graphics.FromImage(GDIBitmap);
            }
            GDIGraphics.Clear(System.Drawing.Color.FromArgb(0, 255, 255, 255));
            NeedUpdate = true;
        }

        /// <summary>
        /// _data holds 4 bytes a pixel in the bitmap's order (B, G, R, A), bottom row first; data
        /// of another length leaves the bitmap cleared to transparent white.
        /// </summary>
        public void Build(int _w, int _h, byte[] _data)
        {
            this.Build(_w, _h);
            if (_data.Length == _w * _h * 4)
            {
                var bd = GDIBitmap.LockBits(new System.Drawing.Rectangle(0, 0, _w, _h),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int row = 0; row < _h; row++)
                    Marshal.Copy(_data, row * _w * 4, bd.Scan0 + row * bd.Stride, _w * 4);
                GDIBitmap.UnlockBits(bd);
            }
            NeedUpdate = true;
        }

        /// <summary>
        /// Channels 0..1, clamped to 0..255.
        /// </summary>
        public void Clear(double _r, double _g, double _b, double _a)
        {
            GDIGraphics.Clear(System.Drawing.Color.FromArgb(
                Math.Max(0, Math.Min(255, (int)(_a * 255.0))),
                Math.Max(0, Math.Min(255, (int)(_r * 255.0))),
                Math.Max(0, Math.Min(255, (int)(_g * 255.0))),
                Math.Max(0, Math.Min(255, (int)(_b * 255.0)))));
            NeedUpdate = true;
        }

        public override void BindAt(int i)
        {
            // The unit is made active first, so the texture lands on unit i.
            GL.ActiveTexture(TextureUnit.Texture0 + i);
            this.Bind();
        }

        protected override void Bind()
        {
            base.Bind();
            GL.BindTexture(TextureTarget.Texture2D, ID);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)glwrap);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)glwrap);
        }

        /// <summary>
        /// Uploads the whole bitmap; called through Bind, so on the unit being bound.
        /// </summary>
        public override void Update()
        {
            if (ID < 0)
            {
                ID = GL.GenTexture();
            }
            GL.BindTexture(TextureTarget.Texture2D, ID);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

            var bd = GDIBitmap.LockBits(new System.Drawing.Rectangle(0, 0, GDIBitmap.Width, GDIBitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.PixelStore(PixelStoreParameter.UnpackRowLength, bd.Stride / 4);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8, bd.Width, bd.Height, 0,
                OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, bd.Scan0);
            GL.PixelStore(PixelStoreParameter.UnpackRowLength, 0);
            GDIBitmap.UnlockBits(bd);

            base.Update();
        }

        /// <summary>
        /// GL objects can only be deleted on the thread of their context, so the GL texture goes
        /// with Dispose, not with the finalizer.
        /// </summary>
        public override void DestroyManaged()
        {
            if (ID >= 0)
            {
                GL.DeleteTexture(ID);
                ID = -1;
            }
            if (GDIGraphics != null) GDIGraphics.Dispose();
            GDIGraphics = null;
            if (GDIBitmap != null) GDIBitmap.Dispose();
            GDIBitmap = null;
        }

        public override void DestroyUnManaged()
        {
        }
    }

    /// <summary>
    /// Texture that text is written into, through GDIGraphics, before it is drawn.
    /// </summary>
    public class GLTextureText : GLTexture
    {
        public GLTextureText(RenderingContext rc, string _name, int _w, int _h)
            : base(rc, _name, _w, _h)
        {
        }
    }
}
