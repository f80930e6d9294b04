using System;
using CGeometrica;
using CSerializer;

namespace RenderingGeneric
{
    /// <summary>
    /// A mesh the renderer can draw. The renderer keeps its own copy of the vertices and faces
    /// and refreshes it while NeedUpdate is set.
    /// </summary>
    public abstract class RenderingMesh : CMesh, IRenderable, IDisposable
    {
        public RenderingMesh()
        {
        }

        public abstract bool NeedUpdate { get; set; }

        /// <summary>
        /// A loaded mesh goes to the renderer again on its next draw.
        /// </summary>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            NeedUpdate = true;
        }

        public abstract void Render(RenderingContext rc);

        public abstract void DestroyManaged();

        public abstract void DestroyUnManaged();

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No finalizer calls this: the renderer's buffers can only be freed on its own thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                DestroyManaged();
            }
            DestroyUnManaged();
            disposed = true;
        }
    }
}
