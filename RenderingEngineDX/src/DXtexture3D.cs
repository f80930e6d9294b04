/*
 * Wraps a volume texture whose voxel bytes are held in the generic TextureData with dimensions Rx,
 * Ry and Rz, and pushes them to a dynamic Direct3D 3D texture on Update. tx, ty and tz report the
 * GPU texture's current size, so Update can tell when it must be rebuilt. WrapMode selects the
 * matching anisotropic sampler in the same way as DXTextureBase.
 */
using SharpDX;
using SharpDX.Direct3D11;

using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;
using RenderingGeneric;
using SamplerState=SharpDX.Toolkit.Graphics.SamplerState;

namespace RenderingEngineDX
{
    public class DXtexture3D : RenderingGeneric.Texture3D
    {
        public SharpDX.Toolkit.Graphics.Texture3D Texture;
        public SamplerState Sampler;
        protected TEXTUREWRAPMODE wrap;

        public DXtexture3D(RenderingContext rc, string name, SamplerState _state = null)
            : base(rc, name)
        {
            if (_state != null) this.Sampler = _state;
        }
        public override void FromFile(string fname)
        {
        }

        protected DXRenderingContext DX
        {
            get
            {
                return this.Context as DXRenderingContext;
            }
        }

        public override void BindAt(int i)
        {
            this.Bind();
        }


        /// <summary>
        /// Width of the GPU texture, 0 before one exists; ty and tz do the same for height and
        /// depth.
        /// </summary>
        public int tx
        {
            get
            {
                if (Texture != null)
                    return (Texture as SharpDX.Toolkit.Graphics.Texture3D).Width;

                return 0;
            }
        }


        public int ty
        {
            get
            {
                if (Texture != null)
                    return (Texture as SharpDX.Toolkit.Graphics.Texture3D).Height;

                return 0;
            }
        }


        public int tz
        {
            get
            {
                if (Texture != null)
                    return (Texture as SharpDX.Toolkit.Graphics.Texture3D).Depth;

                return 0;
            }
        }


        /// <summary>
        /// Same mapping as DXTextureBase: unknown modes fall back to clamp.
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
                wrap = value;
                // Overrides any sampler given to the constructor.
                this.Sampler = this.ConvertWrapMode(value);
            }
        }


        public override void Update()
        {
            // The base update runs first, before TextureData is read.
            base.Update();

            // A missing texture is built even when NeedUpdate is false.
            if (this.NeedUpdate || this.Texture == null)
            {
                // Only a missing texture or a change in Rx, Ry or Rz causes a rebuild, and the new
                // texture is filled from TextureData when it is created. R8G8B8A8_UNorm takes four
                // bytes per voxel, so a 16x16x16 volume needs 16384 bytes.
                if (this.Texture == null || this.Rx != this.tx || Ry != ty || Rz != tz)
                {
                    // Dispose tegraphics resource
                    if (Texture != null)
                    {
                        Texture.Dispose(); Texture = null;
                    }
                    // Rebuild new one
                    this.Texture = SharpDX.Toolkit.Graphics.Texture3D.New<byte>(
                         this.DX.Device, this.Rx, this.Ry, this.Rz,
                         PixelFormat.R8G8B8A8_UNorm, TextureData,
                         TextureFlags.ShaderResource, ResourceUsage.Dynamic
                         );
                }
            }
            else
            {
                // When nothing is flagged and the texture exists, TextureData is uploaded into it
                // again on each call.
                this.Texture.SetData<byte>(TextureData);
            }
            this.NeedUpdate = false;
        }


        ////////////////////////////////////////////////////////////////////////
        // DestroyManage
        public override void DestroyManaged()
        {
            // Nulling the reference lets the next Update rebuild the texture, since a null Texture
            // forces creation.
            if (Texture != null) Texture.Dispose();
            Texture = null;
        }


        ////////////////////////////////////////////////////////////////////////
        // DestroyUnManage
        public override void DestroyUnManaged()
        {

        }
    }
}
