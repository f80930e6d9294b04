/*
 * Wraps a set of same-sized Direct3D 11 colour render targets and one depth buffer so the renderer
 * can draw off screen and read pixels back. A constructor creates or accepts the depth buffer,
 * then Initialize builds the colour targets and picks the sampler. Bind attaches all targets to
 * the device and sets blending, and UnBind resets the device's targets. ReadDepth and ReadColor
 * copy a target into a staging texture made on first use, map it, and copy a rectangle into the
 * caller's array, with y measured from the bottom edge. Destroy, reached through Dispose, releases
 * the targets but leaves a shared depth buffer alone.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using System;
using RenderingGeneric;
using Texture=SharpDX.Toolkit.Graphics.Texture;
using MapFlags=SharpDX.Direct3D11.MapFlags;


namespace RenderingEngineDX
{
    /// <summary>
    /// Framebuffer object: encapsulates rendering to a given texture.
    /// Optional support for multiple-render targets (up to 8) and depth testing.
    /// </summary>
    public class DXFBO : RenderingGeneric.RenderingFBO, IDisposable
    {
        #region public
        /// <summary>
        /// The main render target 
        /// </summary>
        public RenderTarget2D[] RTarget = null;

        /// <summary>
        /// The main render target 
        /// </summary>
        public RenderTargetView[] RViews = null;

        /// <summary>
        /// The depth target 
        /// </summary>
        public DepthStencilBuffer DTarget = null;

        /// <summary>
        /// The sampler associated with it
        /// </summary>
        public SharpDX.Toolkit.Graphics.SamplerState Sampler = null;
        #endregion

        #region Protected
        /// <summary>
        /// Last mode set through WrapMode; Sampler is replaced at the same time.
        /// </summary>
        protected TEXTUREWRAPMODE wrap;
        /// <summary>
        /// Staging textures are created on the first read and kept for later reads: DepthStaging
        /// for ReadDepth, and ColorStaging with one slot per colour target for ReadColor.
        /// </summary>
        protected Texture DepthStaging=null;
        protected Texture[] ColorStaging = null;
        #endregion

        private bool disposed;
        /// <summary>
        /// True when the caller passed in the depth buffer; Destroy then does not dispose it.
        /// </summary>
        private bool sharedDepth;

        #region Initialization
        /// <summary>
        /// Sets the base properties, then creates bcount colour targets from one shared
        /// description, usable both as render target and as shader resource. They are 8-bit BGRA
        /// normalised by default or 32-bit float RGBA when isfloat. Sampler is linear-clamp when
        /// interpolating, point-clamp otherwise.
        /// </summary>
        private void Initialize(DXRenderingContext context, int w, int h, int bcount, bool isfloat, bool interpolate)
        {
            BufferCount = bcount;
            IsFloat = isfloat;
            Width = w;
            Height = h;
            Interpolate = interpolate;
            Texture2DDescription tD = RenderTarget2D.CreateDescription(context.Device, w, h, PixelFormat.B8G8R8A8.UNorm, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
            if (isfloat) tD.Format = (Format)PixelFormat.R32G32B32A32.Float;

            if (interpolate) Sampler = context.Device.SamplerStates.LinearClamp;
            else Sampler = context.Device.SamplerStates.PointClamp;

            RTarget = new RenderTarget2D[BufferCount];
            RViews = new RenderTargetView[BufferCount];

            for (int k = 0; k < BufferCount; k++)
            {
                RTarget[k] = RenderTarget2D.New(context.Device, tD);
                // RenderTarget2D converts implicitly to its view; keeping the views in RViews lets
                // Bind set every target in one call.
                RViews[k] = RTarget[k];
            }

        }

        /// <summary>
        /// Multiple-target constructor: bcount colour targets and a 32-bit depth buffer of w by h
        /// unless renderFBO is given.
        /// </summary>
        public DXFBO(DXRenderingContext context, int w, int h, int bcount, bool isfloat, bool interpolate,DepthStencilBuffer renderFBO = null)
            : base(context, w, h,bcount,isfloat, interpolate)
        {
            // A supplied depth buffer is shared rather than owned, so Destroy leaves it to its
            // owner.
            if (renderFBO == null)
                DTarget = DepthStencilBuffer.New(context.Device, w, h, DepthFormat.Depth32);
            else { DTarget = renderFBO; sharedDepth = true; }

            Initialize(context, w, h, bcount, isfloat, interpolate);
        }


        /// <summary>
        /// One 8-bit colour target with its own 32-bit depth buffer.
        /// </summary>
        public DXFBO(DXRenderingContext context, int w, int h,bool interpolate)
            : base(context, w, h, interpolate)
        {
            DTarget = DepthStencilBuffer.New(context.Device, w, h, DepthFormat.Depth32);
            Initialize(context, w, h, 1, false,interpolate);

        }

        /// <summary>
        /// One colour target, float or 8-bit according to isfloat, with its own depth buffer.
        /// </summary>
        public DXFBO(DXRenderingContext context, int w, int h,bool isfloat, bool interpolate)
            : base(context, w, h,isfloat, interpolate)
        {
            DTarget = DepthStencilBuffer.New(context.Device, w, h, DepthFormat.Depth32);
            Initialize(context, w, h, 1,isfloat, interpolate);
        }

        #endregion

        #region IRenderingFBO interface
        /// <summary>
        /// Returns at once after Destroy has cleared RTarget. Otherwise binds every colour view
        /// together with the depth buffer, so one pass can write all targets, then either disables
        /// blending or restores the context's normal blend.
        /// </summary>
        public override void Bind(bool DeactivateBlending)
        {
            if (RTarget == null) return;

            (Context as DXRenderingContext).Device.SetRenderTargets(DTarget, RViews);

            if (DeactivateBlending)
                (Context as DXRenderingContext).DisableBlend();
            else (Context as DXRenderingContext).SetNormalBlend();
        }
        /// <summary>
        /// Has no effect; targets keep the size given at construction.
        /// </summary>
        public override void SetSize(int w, int h) { }

        public override void UnBind()
        {
            (Context as DXRenderingContext).ResetRenderTargets();
        }

        public override void BindAt(int i)
        {
            if (Interpolate) { }
            else { }
        }
        public override void BindTextureAt(int texId, int i) { }

        /// <summary>
        /// Disposes each colour target and nulls the array, so a later Bind returns early and
        /// ReadColor does nothing. A second call finds null fields and skips the disposal.
        /// </summary>
        public override void Destroy()
        {
            if (RTarget != null)
                for (int k = 0; k < RTarget.Length; k++)
                {
                    if (RTarget[k] != null) RTarget[k].Dispose();
                    RTarget[k] = null;
                }
            RTarget = null;

            if (DTarget != null && !sharedDepth)
                DTarget.Dispose();
            DTarget = null;
        }
        #endregion
        #region Texture interface
        /// <summary>
        /// Maps a wrap mode to one of the device's shared linear sampler states. CLAMP_TO_BORDER
        /// gets the same clamp state as CLAMP_TO_EDGE, and any other value falls back to clamp; for
        /// example REPEAT gives LinearWrap.
        /// </summary>
        public SharpDX.Toolkit.Graphics.SamplerState ConvertWrapMode(TEXTUREWRAPMODE m)
        {
            if (m == TEXTUREWRAPMODE.CLAMP_TO_BORDER) return (Context as DXRenderingContext).Device.SamplerStates.LinearClamp;
            if (m == TEXTUREWRAPMODE.CLAMP_TO_EDGE) return (Context as DXRenderingContext).Device.SamplerStates.LinearClamp;
            if (m == TEXTUREWRAPMODE.REPEAT) return (Context as DXRenderingContext).Device.SamplerStates.LinearWrap;
            if (m == TEXTUREWRAPMODE.MIRROR) return (Context as DXRenderingContext).Device.SamplerStates.LinearMirror;
            return (Context as DXRenderingContext).Device.SamplerStates.LinearClamp;
        }


        /// <summary>
        /// Setting this replaces Sampler with a linear state, so the point sampling chosen for a
        /// non-interpolating target is no longer used.
        /// </summary>
        public override TEXTUREWRAPMODE WrapMode { get { return wrap; } set { wrap = value; Sampler = ConvertWrapMode(value); } }

        #endregion        

        #region Off screen pixel reading
        /// <summary>
        /// Fills z with width*height depth values, row by row, so z must hold at least that many.
        /// Each stored depth d becomes (d+1)/2, for example 0.5 becomes 0.75, and pixels outside
        /// the texture read 1.
        /// </summary>
        public void ReadDepth(int x,int y,int width,int height, ref float[] z)
        {
            if (DTarget == null) return;

            if (DepthStaging == null)
                DepthStaging = DTarget.ToStaging();
           

            // Flips the rectangle so y counts from the bottom edge. Example: texture height 600,
            // y=0, height=10 gives py from 590 to 599.
            y = DepthStaging.Height - y - height;

            
            GraphicsDevice device = (Context as DXRenderingContext).Device;

            // The copy must come before mapping so the staging texture holds the current depth
            // contents.
            device.Copy(DTarget, DepthStaging);

            SharpDX.DataStream dataStream = null;
            SharpDX.DataBox db = ((SharpDX.Direct3D11.Device)device).ImmediateContext.MapSubresource(DepthStaging, 0, MapMode.Read, MapFlags.None, out dataStream);
                int p = 0;
                int px = 0, py = 0;

                for (int j = 0; j < height; j++)
                    for (int i = 0; i < width; i++)
                    {
                        px = i + x; py = j + y;
                        if (py < 0 || py >= DepthStaging.Height || px < 0 || px >= DepthStaging.Width)
                            z[p] = 1;
                        else
                        {
                            // Rows are addressed by RowPitch, which can exceed the row's pixel
                            // bytes because of padding; each Depth32 value takes 4 bytes.
                            dataStream.Seek((py * db.RowPitch) + (px * 4), System.IO.SeekOrigin.Begin);
                            z[p] = (dataStream.Read<float>() + 1.0f) * 0.5f;
                        }
                        p++;
                    }

            // The stream is closed and the staging texture unmapped so it can be copied into and
            // mapped again on the next read.
            dataStream.Close();
            ((SharpDX.Direct3D11.DeviceContext)device).UnmapSubresource(DepthStaging, 0);
        }

        /// <summary>
        /// Same path as ReadDepth for one colour target, returning silently for a bad index or
        /// after Destroy. Writes 4 bytes per pixel in the texture's own byte order, so B, G, R, A
        /// for the default format, and zeros outside the texture; z needs width*height*4 bytes.
        /// </summary>
        public void ReadColor(int target,int x, int y, int width, int height, ref byte[] z)
        {
            if (target < 0 || RTarget==null || RTarget.Length <= target || RTarget[target] == null)
                return;

            // Sized to the number of targets; slots fill as each target is first read.
            if (ColorStaging == null)
                ColorStaging = new Texture[RTarget.Length];

            // As in ReadDepth, the staging texture is made on the first read of this target and
            // reused.
            if (ColorStaging[target] == null)
                ColorStaging[target] = RTarget[target].ToStaging();

            Texture CStaging = ColorStaging[target];
            RenderTarget2D HDRrt = RTarget[target];

            // Same bottom-origin flip as in ReadDepth.
            y = CStaging.Height - y - height;

            GraphicsDevice device = (Context as DXRenderingContext).Device;
            
            device.Copy(HDRrt, CStaging);

            SharpDX.DataStream dataStream = null;
            SharpDX.DataBox db = ((SharpDX.Direct3D11.Device)device).ImmediateContext.MapSubresource(CStaging, 0, MapMode.Read, MapFlags.None, out dataStream);
            int p = 0;
            int px = 0, py = 0;
                for (int j = 0; j < height; j++)
                    for (int i = 0; i < width; i++)
                    {
                        px = i + x; py = j + y;
                        if (py < 0 || py >= CStaging.Height || px < 0 || px >= CStaging.Width)
                        {
                            z[p++] = 0;
                            z[p++] = 0;
                            z[p++] = 0;
                            z[p++] = 0;
                        }
                        else
                        {
                            
                            dataStream.Seek((py * db.RowPitch) + (px * 4), System.IO.SeekOrigin.Begin);                            
                            z[p++] = (byte)dataStream.ReadByte();
                            z[p++] = (byte)dataStream.ReadByte();
                            z[p++] = (byte)dataStream.ReadByte();
                            z[p++] = (byte)dataStream.ReadByte();
                        }
                    }

            dataStream.Close();
            ((SharpDX.Direct3D11.DeviceContext)device).UnmapSubresource(CStaging, 0);

        }

        #endregion
        #region IDispose implementation

        /// <summary>
        /// Calls Destroy only on explicit disposal; the disposed flag makes later calls return
        /// before reaching base.Dispose again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Destroy();
            }

            disposed = true;

            // Call Dispose on your base class.
            base.Dispose(disposing);
        }

        #endregion
    }
}
