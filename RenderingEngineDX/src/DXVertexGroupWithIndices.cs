/*
 * Keeps a growable int index array next to the base vertex data and mirrors it into a GPU index
 * buffer. Setting IndexCount or calling SetIndex grows idata through IndexCapacity and sets
 * NeedUpdate. ValidateBuffers then creates or refreshes the index buffer before the base
 * validation, and RenderRaw draws the first IndexCount indices. DestroyManaged releases the buffer
 * and drops the array.
 */
using CGeometrica;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace RenderingEngineDX
{
    public class DXVertexGroupWithIndices : DXVertexGroup
    {
        public int[] idata;
        protected bool Is32BitIndex = true;

        protected SharpDX.Toolkit.Graphics.Buffer IndexBuffer { get; set; }


        private int indexcount;
        public int IndexCount
        {
            get
            {
                return indexcount;
            }
            set
            {
                if (indexcount == value)
                    return;
                indexcount = value;
                // Growing here lets callers write at IndexCount-1 right after raising the count;
                // lowering the count never shrinks the array.
                if (indexcount > IndexCapacity)
                    IndexCapacity = indexcount;
                NeedUpdate = true;
            }
        }

        public int IndexCapacity
        {
            get
            {
                if (idata == null)
                    return 0;
                return idata.Length;
            }
            set
            {
                // Capacity only grows; a smaller request is ignored.
                if (IndexCapacity >= value)
                    return;
                if (idata == null)
                    idata = new int[value + 12];
                else
                {
                    int[] old = idata;
                    // Twelve spare slots are added, so a request for 10 gives a length of 22, and
                    // the old indices are copied across.
                    idata = new int[value + 12];
                    Array.Copy(old, idata, old.Length);
                }
            }
        }

        public DXVertexGroupWithIndices(PrimitiveType ptype)
            : base(ptype)
        {
        }

        public virtual void SetIndex(int i, int idx)
        {
            // Writing past the current end raises IndexCount to i+1, so setting index 5 on an
            // empty group gives a count of 6.
            IndexCount = Math.Max(i + 1, IndexCount);
            idata[i] = idx;
            NeedUpdate = true;
        }
        public override void Clear()
        {
            // This method leaves idata allocated and only resets the count.
            IndexCount = 0;
            base.Clear();
        }

        public override void DestroyManaged()
        {
            if (IndexBuffer != null)
                IndexBuffer.Dispose();
            IndexBuffer = null;
            idata = null;
            IndexCount = 0;
            base.DestroyManaged();
        }
        public virtual void DestroyUnManaged()
        {
            base.DestroyUnManaged();
        }


        void UpdateIndexBuffer(DXRenderingContext dx)
        {
            if (idata == null)
            {
                if (IndexBuffer != null)
                    IndexBuffer.Dispose();
                IndexBuffer = null;
                return;
            }
            if (IndexBuffer != null)
            {
                // The buffer is rebuilt only when the array has outgrown it; otherwise the
                // existing buffer is refilled in place.
                if (idata.Length > IndexBuffer.ElementCount)
                {
                    IndexBuffer.Dispose();
                    IndexBuffer = null;
                }
            }
            if (IndexBuffer == null)
            {
                IndexBuffer = SharpDX.Toolkit.Graphics.Buffer.Index.New<int>(dx.Device, idata, SharpDX.Direct3D11.ResourceUsage.Dynamic);
            }
            else
            {
                // The whole array is uploaded, including unused slots past IndexCount, and Discard
                // drops the buffer's previous contents.
                IndexBuffer.SetData<int>(idata, 0, 0, 0, SetDataOptions.Discard);
            }
        }



        protected override void RenderRaw(DXRenderingContext dx)
        {
            // Drawing is skipped until at least one index exists and ValidateBuffers has created
            // the buffer.
            if (IndexCount <= 0 || IndexBuffer == null)
                return;
            RenderRaw(dx, PrimitiveType, IndexBuffer, IndexCount, Is32BitIndex);
        }

        protected override void ValidateBuffers(DXRenderingContext dx)
        {
            // The index buffer is refreshed before the base class validates its vertex data.
            if (NeedUpdate || IndexBuffer == null)
                UpdateIndexBuffer(dx);
            base.ValidateBuffers(dx);
        }
    }
}
