/*
 * Keeps vertices in a growable float array, each taking DXMesh.VertexSizeFloats slots, with
 * position at offsets 0–2, normal at 3–5 and texture coordinates at 6–7, and mirrors that array
 * into a dynamic SharpDX vertex buffer. The setter and AddVertex methods write into the array,
 * raise VertexCount as needed and set NeedUpdate. Render calls ValidateBuffers, which uploads only
 * when no GPU buffer exists or the data changed, and then draws. DestroyManaged, reached through
 * Dispose, drops both the array and the GPU buffer.
 */
namespace RenderingEngineDX
{
    using CGeometrica;
    using RenderingGeneric;
    using System;
    using SharpDX.Toolkit.Graphics;
    using SharpDX.Direct3D11;
    using SharpDX;

    public class DXVertexGroup : IDisposable, IRenderable
    {

        /// <summary>
        /// Its length sets VertexCapacity and may exceed what VertexCount vertices need; the unused
        /// tail is still uploaded, because the upload sends the whole array.
        /// </summary>
        public float[] vdata;
        int vertexcount;
        bool disposed;

        protected PrimitiveType PrimitiveType = PrimitiveType.PointList;

        public DXVertexGroup(PrimitiveType ptype)
        {
            PrimitiveType = ptype;

            NeedUpdate = false;
            IsVisible = true;

        }

        /// <summary>
        /// Set by every write and cleared by ValidateBuffers after an upload.
        /// </summary>
        public bool NeedUpdate { get; set; }

        /// <summary>
        /// Null until the first Render that has vertices, and again after DestroyManaged.
        /// </summary>
        protected SharpDX.Toolkit.Graphics.Buffer VertexBuffer { get; private set; }

        public bool IsVisible { get; set; }

        /// <summary>
        /// Raising the count past capacity grows the array, while lowering it keeps the array and
        /// its old values. Assigning the current value returns early without setting NeedUpdate.
        /// </summary>
        public int VertexCount
        {
            get { return vertexcount; }
            set
            {
                if (vertexcount == value) return;
                vertexcount = value;
                if (vertexcount > VertexCapacity)
                    VertexCapacity = vertexcount;

                NeedUpdate = true;
            }
        }

        /// <summary>
        /// Grows only, so a request at or below the current capacity is ignored. A new array gets
        /// 10 spare vertices: asking for 5 when empty allocates (5 + 10) * VertexSizeFloats floats,
        /// and the old contents are copied to its front.
        /// </summary>
        public int VertexCapacity
        {
            get { return vdata == null ? 0 : vdata.Length / DXMesh.VertexSizeFloats; }
            set
            {
                if (VertexCapacity >= value) return;
                if (vdata == null)
                {
                    vdata = new float[(value + 10) * DXMesh.VertexSizeFloats];
                }
                else
                {
                    var tv = vdata;
                    vdata = new float[(value + 10) * DXMesh.VertexSizeFloats];
                    Array.Copy(tv, vdata, tv.Length);
                }
            }
        }

        /// <summary>
        /// Only the position is written, so the normal and texture slots keep their old values:
        /// zeros in a fresh array, earlier data after Clear. VertexCount is set first so the array
        /// is large enough for index j.
        /// </summary>
        public virtual void SetVertex(int i, CVector p)
        {
            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats;
            vdata[j++] = (float)p.x;
            vdata[j++] = (float)p.y;
            vdata[j++] = (float)p.z;

            NeedUpdate = true;
        }

        public virtual void SetVertex(int i, CVector p, CVector n)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats;
            vdata[j++] = (float)p.x;
            vdata[j++] = (float)p.y;
            vdata[j++] = (float)p.z;

            vdata[j++] = (float)n.x;
            vdata[j++] = (float)n.y;
            vdata[j++] = (float)n.z;

            NeedUpdate = true;
        }

        public virtual void SetVertex(int i, CVector p, CVector n, CVector2 uv)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats;
            vdata[j++] = (float)p.x;
            vdata[j++] = (float)p.y;
            vdata[j++] = (float)p.z;

            vdata[j++] = (float)n.x;
            vdata[j++] = (float)n.y;
            vdata[j++] = (float)n.z;

            vdata[j++] = (float)uv.x;
            vdata[j++] = (float)uv.y;

            NeedUpdate = true;
        }

        /// <summary>
        /// Copies at most 8 floats from f[start], or fewer if f ends sooner; slots that are not
        /// reached keep their old values.
        /// </summary>
        public virtual void SetVertex(int i, float[] f, int start = 0)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var k = i * DXMesh.VertexSizeFloats;
            for (var j = 0; j < 8 && start + j < f.Length; j++)
                vdata[k++] = f[start + j];

            NeedUpdate = true;
        }



        public virtual void SetVertex(int i, double x, double y, double z, double nx, double ny, double nz, double u, double v)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats;
            vdata[j++] = (float)x;
            vdata[j++] = (float)y;
            vdata[j++] = (float)z;

            vdata[j++] = (float)nx;
            vdata[j++] = (float)ny;
            vdata[j++] = (float)nz;

            vdata[j++] = (float)u;
            vdata[j++] = (float)v;

            NeedUpdate = true;
        }

        public virtual void SetVertex(int i, double x, double y, double z)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats;
            vdata[j++] = (float)x;
            vdata[j++] = (float)y;
            vdata[j++] = (float)z;

            NeedUpdate = true;
        }

        /// <summary>
        /// Offset 3 skips the position. VertexCount is raised even if this vertex's position was
        /// never written.
        /// </summary>
        public virtual void SetNormal(int i, CVector n)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats + 3;
            vdata[j++] = (float)n.x;
            vdata[j++] = (float)n.y;
            vdata[j++] = (float)n.z;

            NeedUpdate = true;
        }

        public virtual void SetNormal(int i, double x, double y, double z)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats + 3;
            vdata[j++] = (float)x;
            vdata[j++] = (float)y;
            vdata[j++] = (float)z;

            NeedUpdate = true;
        }

        public virtual void SetTexCoords(int i, CVector2 uv)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats + 6;
            vdata[j++] = (float)uv.x;
            vdata[j++] = (float)uv.y;

            NeedUpdate = true;
        }

        public virtual void SetTexCoords(int i, double x, double y)
        {

            VertexCount = Math.Max(i + 1, VertexCount);

            var j = i * DXMesh.VertexSizeFloats + 6;
            vdata[j++] = (float)x;
            vdata[j++] = (float)y;

            NeedUpdate = true;
        }

        /// <summary>
        /// Appends at index VertexCount, which the SetVertex call then raises by one.
        /// </summary>
        public virtual void AddVertex(CVector p)
        {
            SetVertex(VertexCount, p);
        }

        public virtual void AddVertex(CVector p, CVector n)
        {
            SetVertex(VertexCount, p, n);
        }

        public virtual void AddVertex(CVector p, CVector n, CVector2 uv)
        {
            SetVertex(VertexCount, p, n, uv);
        }

        public virtual void AddVertex(double x, double y, double z)
        {
            SetVertex(VertexCount, x, y, z);
        }

        public virtual void AddVertex(double x, double y, double z, double nx, double ny, double nz)
        {
            // Like SetVertex(i, p, n): the texture slots keep whatever they held.
            int i = VertexCount;
            SetVertex(i, x, y, z);
            SetNormal(i, nx, ny, nz);
        }


        public virtual void AddVertex(double x, double y, double z, double nx, double ny, double nz, double u, double v)
        {
            SetVertex(VertexCount, x, y, z, nx, ny, nz, u, v);
        }

        public virtual void AddVertex(float[] f, int start = 0)
        {
            SetVertex(VertexCount, f, start);
        }

        /// <summary>
        /// The argument is evaluated before SetVertex can grow the array, and growing copies the
        /// old floats into the new array. The source vertex therefore reads correctly even after a
        /// reallocation.
        /// </summary>
        public virtual void AddVertexDupicate(int index)
        {
            if (vdata == null) return;

            SetVertex(VertexCount, vdata, (index * DXMesh.VertexSizeFloats));
        }

        /// <summary>
        /// The explicit flag covers a count that was already 0, because the VertexCount setter
        /// returns early in that case.
        /// </summary>
        public virtual void Clear()
        {
            VertexCount = 0;
            NeedUpdate = true;
        }


        void UpdateVertexBuffer(DXRenderingContext dx)
        {

            if (vdata == null)
            {
                // если буфер удален, то при вызове Render() 
                // сработает ValidateBuffers()
                if (VertexBuffer != null)
                    VertexBuffer.Dispose();

                VertexBuffer = null;

                return;
            }

            // для обеспечения работы с большим количеством вершин,
            // выделяем новый буфер при необходимости.
            if (VertexBuffer != null && vdata.Length > VertexBuffer.ElementCount)
            {
                VertexBuffer.Dispose();
                VertexBuffer = null;
            }

            if (VertexBuffer == null)
            {
                // Dynamic usage allows the later SetData calls with Discard, which replace the
                // whole contents.
                VertexBuffer = SharpDX.Toolkit.Graphics.Buffer.Vertex.New(dx.Device, vdata, ResourceUsage.Dynamic);
            }
            else
            {
                VertexBuffer.SetData(vdata, 0, 0, 0, SetDataOptions.Discard);

            }

        }
        #region IRenderable Members

        public virtual void Render(RenderingContext rc)
        {
            if (!IsVisible || VertexCount == 0) return;

            var dx = rc as DXRenderingContext;
            ValidateBuffers(dx);


            if (VertexBuffer == null)
                return;

            // With an effect, each pass of its first technique is applied before a draw, so a
            // multi-pass effect draws the vertices once per pass. Without an effect, the draw uses
            // whatever shader state is already bound.
            var fx = rc.CurrentShaderVariant as DXShaderProgramFX;
            if (fx != null && fx.FX != null)
            {
                foreach (var p in fx.FX.Techniques[0].Passes)
                {
                    p.Apply();
                    RenderRaw(dx);
                }
            }
            else
            {
                RenderRaw(dx);
            }
        }


        #endregion

        protected virtual void RenderRaw(DXRenderingContext dx)
        {
            RenderRaw(dx, PrimitiveType, VertexCount);
        }

        protected virtual void RenderRaw(DXRenderingContext dx, PrimitiveType type, int count)
        {
            // Binds slot 0 with stride VertexSizeBytes; DXMesh.VertexLayout has to describe the
            // same float offsets the setters write.
            dx.Device.SetVertexBuffer(0, VertexBuffer, DXMesh.VertexSizeBytes, 0);
            dx.Device.SetVertexInputLayout(DXMesh.VertexLayout);
            dx.Device.Draw(type, count, 0);
        }

        /// <summary>
        /// Here count is a number of indices, drawn from index 0 with base vertex 0; index32bit
        /// chooses between 32-bit and 16-bit indices.
        /// </summary>
        protected virtual void RenderRaw(DXRenderingContext dx, PrimitiveType type, SharpDX.Toolkit.Graphics.Buffer idx, int count, bool index32bit = true)
        {
            dx.Device.SetVertexBuffer(0, VertexBuffer, DXMesh.VertexSizeBytes, 0);
            dx.Device.SetVertexInputLayout(DXMesh.VertexLayout);
            dx.Device.SetIndexBuffer(idx, index32bit, 0);
            dx.Device.DrawIndexed(type, count, 0, 0);


        }


        protected virtual void ValidateBuffers(DXRenderingContext dx)
        {
            // Also runs when the buffer is missing even though nothing changed, as on the first
            // Render after construction.
            if (VertexBuffer == null || NeedUpdate)
            {
                UpdateVertexBuffer(dx);
                NeedUpdate = false;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Setting VertexCount here sets NeedUpdate, which is why the flag is reset afterwards.
        /// Later writes reallocate the array through the capacity setter.
        /// </summary>
        public virtual void DestroyManaged()
        {
            vdata = null;
            VertexCount = 0;
            if (VertexBuffer != null)
                VertexBuffer.Dispose();
            VertexBuffer = null;


            NeedUpdate = false;
        }

        public virtual void DestroyUnManaged()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. Only an explicit Dispose reaches
        /// DestroyManaged; the finalizer path runs DestroyUnManaged alone, and that method is empty
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
                DestroyManaged();
            DestroyUnManaged();
            disposed = true;
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~DXVertexGroup()
        {
            Dispose(false);
        }
        #endregion


    }
}
