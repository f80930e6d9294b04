/*
 * Wraps an OpenGL 3D texture. The first Update call (ID < 0) creates the GL object, allocates
 * Rx×Ry×Rz RGBA bytes from TextureData and sets linear filtering. Every Update call then rebinds
 * the texture, reapplies the wrap mode to S, T and R, re-uploads the volume and clears NeedUpdate.
 * Setting WrapMode only records the converted GL mode, so the change takes effect at the next
 * Update. DestroyUnManaged deletes the GL object and resets ID, so a later Update recreates it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using PixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;

using RenderingGeneric;

namespace GLGeometry {
    public class GLtexture3D : Texture3D {

        protected TEXTUREWRAPMODE wrap;
        protected OpenTK.Graphics.OpenGL.TextureWrapMode glwrap = OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat;
       
        /// <summary>
        /// -1 means no GL texture object exists yet; Update and DestroyUnManaged both test for it.
        /// </summary>
        public int ID = -1;

        public GLtexture3D(RenderingContext rc, String name)
            : base(rc,name) {
        }

        public override void FromFile(String fname) {           
        }

        public override void BindAt(int i) {         
                // Texture0 + i selects unit i, so i = 2 gives Texture2, and the following bind
                // attaches the texture to that unit.
                GL.ActiveTexture(TextureUnit.Texture0 + i);
                this.Bind();
        }
        override protected void Bind() {
            base.Bind();
            GL.BindTexture(TextureTarget.Texture3D, ID);
        }

        /// <summary>
        /// Any value other than REPEAT, CLAMP or MIRRORED falls back to Repeat.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.TextureWrapMode ConvertWrapMode(RenderingGeneric.TEXTUREWRAPMODE m) {
            if (m == RenderingGeneric.TEXTUREWRAPMODE.REPEAT)
                return OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat;
            if (m == RenderingGeneric.TEXTUREWRAPMODE.CLAMP)
                return OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge;
            if (m == RenderingGeneric.TEXTUREWRAPMODE.MIRRORED)
                return OpenTK.Graphics.OpenGL.TextureWrapMode.MirroredRepeat;
            return OpenTK.Graphics.OpenGL.TextureWrapMode.Repeat;
        }
        public override TEXTUREWRAPMODE WrapMode {
            set {
                wrap = value;
                glwrap = ConvertWrapMode(value);
            }
            get { return wrap; }
        }
        public override void Update() {
            base.Update();
            if (ID < 0) {
                ID = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture3D, ID);
                GL.TexImage3D<Byte>(TextureTarget.Texture3D, 0, PixelInternalFormat.Rgba, Rx, Ry, Rz, 0, PixelFormat.Rgba, PixelType.UnsignedByte, TextureData);
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            }

            GL.BindTexture(TextureTarget.Texture3D, ID);

            GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureWrapS, (int)this.glwrap);
            GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureWrapT, (int)this.glwrap);
            GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureWrapR, (int)this.glwrap);
            // Zero offsets and the full Rx×Ry×Rz extent rewrite the whole volume on each call,
            // including the one that just created it.
            GL.TexSubImage3D<Byte>(TextureTarget.Texture3D, 0, 0, 0, 0, Rx, Ry, Rz, PixelFormat.Rgba, PixelType.UnsignedByte, TextureData);
            NeedUpdate = false;
        }

        public override void DestroyManaged() {         
        }

        public override void DestroyUnManaged() {
            if (ID >= 0) {
                GL.DeleteTexture(ID);
                ID = -1;
            }

        }
    };


}
