/*
 * Holds the Direct3D texture and sampler shared by the DX texture classes and turns generic wrap
 * modes into the device's anisotropic sampler states.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;
using RenderingGeneric;
using SamplerState=SharpDX.Toolkit.Graphics.SamplerState;
using Texture2D=SharpDX.Toolkit.Graphics.Texture2D;

namespace RenderingEngineDX
{
    public class DXTextureBase : RenderingGeneric.Texture
    {
        public SamplerState Sampler;
        public Texture2D Texture;

        protected TEXTUREWRAPMODE wrap;
        private bool disposed;

        public DXTextureBase(RenderingContext rc, string _name, SamplerState _state = null)
            : base(rc, _name)
        {
            if (_state != null) this.Sampler = _state;
        }

        /// <summary>
        /// Null when the context is not a DXRenderingContext.
        /// </summary>
        protected DXRenderingContext DX
        {
            get
            {
                return this.Context as DXRenderingContext;
            }
        }

        /// <summary>
        /// The slot index is ignored; binding goes through the generic Bind.
        /// </summary>
        public override void BindAt(int i)
        {
            this.Bind();
        }

        public override void FromFile(string fname)
        {
        }

        /// <summary>
        /// The reference is nulled so a repeated call or a later Dispose does not dispose the
        /// texture twice.
        /// </summary>
        public override void DestroyManaged()
        {
            if (Texture != null) Texture.Dispose();
            Texture = null;
        }

        public override void DestroyUnManaged()
        {
        }

        /// <summary>
        /// CLAMP_TO_EDGE, MIRROR and REPEAT map to anisotropic clamp, mirror and wrap; any other
        /// mode falls back to clamp.
        /// </summary>
        public SamplerState ConvertWrapMode(TEXTUREWRAPMODE m)
        {
            if (m == TEXTUREWRAPMODE.CLAMP_TO_EDGE)
            {
                return (Context as DXRenderingContext).Device.SamplerStates.AnisotropicClamp;
            }
            else if (m == TEXTUREWRAPMODE.MIRROR)
            {
                return (Context as DXRenderingContext).Device.SamplerStates.AnisotropicMirror;
            }
            else if (m == TEXTUREWRAPMODE.REPEAT)
            {
                return (Context as DXRenderingContext).Device.SamplerStates.AnisotropicWrap;
            }

            return (Context as DXRenderingContext).Device.SamplerStates.AnisotropicClamp;
        }

        public override TEXTUREWRAPMODE WrapMode
        {
            get { return wrap; }
            set
            {
                // Setting a mode replaces Sampler, overriding any sampler passed to the
                // constructor.
                wrap = value;
                this.Sampler = this.ConvertWrapMode(value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing before they reach the base class.
            if (disposed) return;

            disposed = true;
            base.Dispose(disposing);
        }


    }
}
