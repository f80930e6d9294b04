/*
 * A named texture defers its upload work through the NeedUpdate flag: Bind and UpdateIfNeeded call
 * Update only while the flag is set, and the base Update clears it. Disposal splits cleanup into
 * managed and unmanaged parts. The unmanaged part also runs from the finalizer.
 */
using System;

namespace RenderingGeneric {

    /// <summary>
    /// texture for b(in)d to shader
    /// </summary>
    public abstract class Texture : ITexture, IDisposable {

        /// <summary>
        /// Starts true, so the first Bind or UpdateIfNeeded always runs Update. Setting it again
        /// schedules another Update.
        /// </summary>
        public bool NeedUpdate = true;

        public RenderingContext Context = null;

        public string Name;

        public Texture(RenderingContext rc, string _name) {
            Name = _name;
            Context = rc;
            // This calls the derived WrapMode setter before the derived constructor body runs, so
            // that setter sees the derived fields at their default values.
            WrapMode = TEXTUREWRAPMODE.CLAMPTOEDGE;
        }

        public abstract TEXTUREWRAPMODE WrapMode { get; set; }

        public abstract void BindAt(int i);

        public abstract void FromFile(string fname);

        protected virtual void Bind() {
            if (NeedUpdate)
                Update();
        }

        /// <summary>
        /// Overrides must call this base or clear NeedUpdate themselves; otherwise every Bind
        /// repeats Update.
        /// </summary>
        public virtual void Update() {
            NeedUpdate = false;
        }

        public virtual void UpdateIfNeeded() {
            if (NeedUpdate)
                Update();
        }

        public abstract void DestroyManaged();

        public abstract void DestroyUnManaged();

        private bool disposed;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// DestroyManaged runs only on an explicit Dispose. DestroyUnManaged runs on both the
        /// Dispose and finalizer paths, exactly once thanks to the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposed)
                return;
            if (disposing) {
                DestroyManaged();
            }
            DestroyUnManaged();
            disposed = true;
        }

        ~Texture() {
            Dispose(false);
        }
    }
}
