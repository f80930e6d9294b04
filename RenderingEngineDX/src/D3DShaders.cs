/*
 * Wraps shader source in Direct3D 11 pixel and vertex shader objects. Each constructor passes
 * source, name, entry point and profile to DXShader. Build runs the base Build first and then
 * creates the device shader from ByteCode. Dispose releases that shader once and then defers to
 * the base.
 */
using System;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;

namespace RenderingEngineDX
{
    public class DXFragmentShader : DXShader
    {
        protected PixelShader PShader;

        public DXFragmentShader(DXRenderingContext rc, string code, string name, string entry = "PS", string version = "ps_4_0")
            : base(rc, code, name, entry, version)
        {

        }

        public override void Build(RenderingGeneric.RenderingContext rc)
        {
            base.Build(rc);
            // rc must be a DXRenderingContext: the "as" cast yields null for any other context,
            // and reading Device then throws.
            PShader = new PixelShader((Device)((rc as DXRenderingContext).Device), (byte[])ByteCode);
        }

        #region IDisposable Support

        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// The flag makes repeat calls return at once, so the base is never disposed twice. With
        /// disposing false, only the flag is set and the base is still called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (PShader != null)
                    PShader.Dispose();
                PShader = null;
            }

            disposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }

    public class DXVertexShader : DXShader
    {
        protected VertexShader VShader;

        public DXVertexShader(DXRenderingContext rc, string code, string name, string entry = "VS", string version = "vs_4_0")
            : base(rc, code, name, entry, version)
        {

        }

        public override void Build(RenderingGeneric.RenderingContext rc)
        {
            base.Build(rc);
            // Same requirement as the pixel shader: rc must be a DXRenderingContext.
            VShader = new VertexShader((Device)((rc as DXRenderingContext).Device), (byte[])ByteCode);
        }

        #region IDisposable Support

        private bool disposed = false; // To detect redundant calls

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (VShader != null)
                    VShader.Dispose();
                VShader = null;
            }

            disposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
