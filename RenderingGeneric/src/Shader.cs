/*
 * A named block of shader source is kept for a subclass to compile in Build. Dispose only marks
 * the instance as disposed.
 */
using System;

namespace RenderingGeneric {

    /// <summary>
    /// vertex or fragment shader
    /// </summary>
    public abstract class Shader : IDisposable {

        /// <summary>
        /// The context argument is accepted but not stored.
        /// </summary>
        public Shader(RenderingContext rc, string _s, string _name) {
            Name = _name;
            Code = _s;
        }

        public abstract void Build(RenderingContext rc);

        public string Code = "";
        public string Name = "";
        public string ShaderDebug = "";

        private bool disposed;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposed)
                return;
            disposed = true;
        }

        ~Shader() {
            Dispose(false);
        }
    }
}
