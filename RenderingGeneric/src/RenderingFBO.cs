using System;

namespace RenderingGeneric
{
    /// <summary>
    /// Off-screen render target with BufferCount colour buffers, usable as a texture once drawn.
    /// The renderer creates its objects; FBOId 0 means none exist yet.
    /// </summary>
    public abstract class RenderingFBO : ITexture, IDisposable
    {
        private RenderingContext context;

        public int Width;
        public int Height;
        public int BufferCount = 1;
        public bool IsFloat;
        public bool Interpolate;

        public uint FBOId = 0;
        /// <summary>
        /// One texture name per colour buffer.
        /// </summary>
        public uint[] TextureId;

        public RenderingFBO(RenderingContext rc, int w, int h, int bcount, bool isfloat, bool interpolate)
        {
            context = rc;
            Width = w;
            Height = h;
            BufferCount = bcount;
            IsFloat = isfloat;
            Interpolate = interpolate;
            TextureId = new uint[BufferCount];
        }

        public RenderingFBO(RenderingContext rc, int w, int h, bool interpolate)
            : this(rc, w, h, 1, false, interpolate)
        {
        }

        public RenderingFBO(RenderingContext rc, int w, int h, bool isfloat, bool interpolate)
            : this(rc, w, h, 1, isfloat, interpolate)
        {
        }

        public virtual RenderingContext Context
        {
            get { return context; }
        }

        /// <summary>
        /// Makes this the target of the following draws; with DeactivateBlending the draws
        /// replace what is there.
        /// </summary>
        public abstract void Bind(bool DeactivateBlending = false);

        public abstract void UnBind();

        public abstract void SetSize(int w, int h);

        /// <summary>
        /// Binds the first colour buffer as a texture at register i.
        /// </summary>
        public abstract void BindAt(int i);

        public abstract void BindTextureAt(int texId, int i);

        public abstract void Destroy();

        public abstract TEXTUREWRAPMODE WrapMode { get; set; }

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the flag is set here; the renderer's objects go with Destroy.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
        }
    }
}
