/*
 * Implements the rendering context on Direct3D 11 through the SharpDX Toolkit: it creates one
 * hardware device, renders into a shared off-screen back buffer that the viewport element
 * displays, and builds fixed blend and rasterizer states that the public switch methods select.
 * The constructor must run in order: device first, then the presenter and back buffer, then the
 * helper objects and shaders that take this context. Resizing the viewport resizes that back
 * buffer and rebuilds the CPU-readable staging copies, which ReadDepth maps to read depth values
 * around a screen point. Depth test and depth mask share two flags and together pick one of three
 * depth-stencil states.
 */
using System.Drawing;
using System.IO;
using CGeometrica;
using RenderingGeneric;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using Matrix=SharpDX.Matrix;
using Vector2=SharpDX.Vector2;
using Vector3=SharpDX.Vector3;
using Vector4=SharpDX.Vector4;
using Texture=RenderingGeneric.Texture;
using Texture3D=RenderingGeneric.Texture3D;
using BlendState=SharpDX.Toolkit.Graphics.BlendState;
using RasterizerState=SharpDX.Toolkit.Graphics.RasterizerState;
using MapFlags=SharpDX.Direct3D11.MapFlags;

namespace RenderingEngineDX
{
    // =========================================================================
    public class DXRenderingContext : RenderingContext
    {
        #region Fields
        /// <summary>
        /// Starts as transparent black until SetClearColor replaces its four channels.
        /// </summary>
        Color4 ClearColor = new Color4(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Also exposed through DefaultShader; ActivateShader falls back to it when the given
        /// program is not a DXShaderProgramFX.
        /// </summary>
        public ShaderProgram defaultShader;
        private ShaderProgram spriteShader;
        RasterizerState CULLFRONT;
        RasterizerState CULLBACK;
        RasterizerState CULLNONE;
        RasterizerState CULLFRONTANDBACK;

        public DXTextureText TextTexture;
        public RenderTargetGraphicsPresenter presenter;

        private  BlendState BlendSubtract;
        private  BlendState BlendMultiply;

        private   BlendState BlendNormal;
        private GraphicsDevice device;

        /// <summary>
        /// CPU-readable copies of the presenter's depth and color buffers, sized to match them;
        /// SetBackBufferSize rebuilds both after each resize and ReadDepth creates them if still
        /// null.
        /// </summary>
        public SharpDX.Toolkit.Graphics.Texture DepthStaging;
        public SharpDX.Toolkit.Graphics.Texture ColorStaging;
        private DXSelectionEngine selectionEngine;
        private DXRenderingPrimitives draw;

        CMatrix viewModelMatrix = new CMatrix();
        #endregion

        public DXRenderingContext(SharpDXElement _viewport)
            : base(new DXViewport(_viewport))
        {
            // Every state, texture and shader below is created on this device, so it must exist
            // first; it requires feature level 11.0 hardware.
            this.device = GraphicsDevice.New(DriverType.Hardware, DeviceCreationFlags.None, FeatureLevel.Level_11_0);

            // Result is destination * 1 minus source * source alpha, so the source darkens what is
            // already drawn; alpha adds source alpha squared to the destination alpha.
            BlendSubtract = BlendState.New(
           device,
           BlendOption.SourceAlpha,
           BlendOption.One,
           BlendOperation.ReverseSubtract,
           BlendOption.SourceAlpha,
           BlendOption.One,
           BlendOperation.Add,
           ColorWriteMaskFlags.All);


            // Color result is source * destination color, with the destination term weighted by
            // zero.
            BlendMultiply = BlendState.New(
                device,
                BlendOption.DestinationColor,
                BlendOption.Zero,
                BlendOperation.Add,
                BlendOption.SourceAlpha,
                BlendOption.One,
                BlendOperation.Add,
                ColorWriteMaskFlags.All);

            // Standard alpha blending: source * alpha + destination * (1 - alpha).
            BlendNormal = BlendState.New(
                device,
                BlendOption.SourceAlpha,
                BlendOption.InverseSourceAlpha,
                BlendOperation.Add,
                BlendOption.SourceAlpha,
                BlendOption.One,
                BlendOperation.Add,
                ColorWriteMaskFlags.All);


            // The back buffer starts at 1024x1024 BGRA and is both render target and shader
            // resource; the Shared flag lets the viewport element display it, and ViewportResized
            // later sets the real size.
            Texture2DDescription td = RenderTarget2D.CreateDescription(device, 1024, 1024, SharpDX.Toolkit.Graphics.PixelFormat.B8G8R8A8.UNorm, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
            td.OptionFlags |= ResourceOptionFlags.Shared;
            presenter = new RenderTargetGraphicsPresenter(device, td, DepthFormat.D32_Float, true, true);
            device.Presenter = presenter;
            // The element receives this buffer now and again after every resize, because Resize
            // replaces the buffer object.
            _viewport.SetBackbuffer(presenter.BackBuffer);

            // Both helpers take this context, so they are built only after the device and
            // presenter exist.
            selectionEngine = new DXSelectionEngine(this);
            draw = new DXRenderingPrimitives(this);

            TextTexture = new DXTextureText(this, "TEXT", 512, 512);
            this.Initialize();

            // AddShader registers each program under its name in Shaders, so a later call with the
            // same name replaces the entry.
            defaultShader = AddShader("default", RenderingEngineDX.Properties.Resources._default);
            spriteShader = AddShader("sprite", RenderingEngineDX.Properties.Resources.sprite);
            // Links the sprite program as the SPRITE variant of the default program; the
            // depth-normal pair below is linked the same way.
            defaultShader.SetVariant(spriteShader, SHADERVARIANTS.SPRITE);

            ShaderProgram depthNormalShader = AddShader("depthnormal", RenderingEngineDX.Properties.Resources.depthnormal);
            ShaderProgram depthNormalSpriteShader = AddShader("depthnormalsprite", RenderingEngineDX.Properties.Resources.depthnormalSprite);
            depthNormalShader.SetVariant(depthNormalSpriteShader, SHADERVARIANTS.SPRITE);

            // The selection program is compiled from the same effect source as the default program
            // but is held as a separate entry.
            AddShader("selection", RenderingEngineDX.Properties.Resources._default);
            AddShader("shadow", RenderingEngineDX.Properties.Resources.shadow);
            AddShader("shadowsoft", RenderingEngineDX.Properties.Resources.shadowsoft);
            AddShader("shadowsoftnoisy", RenderingEngineDX.Properties.Resources.shadowsoftnoisy);
            AddShader("edge", RenderingEngineDX.Properties.Resources.edge);
            AddShader("shadowcomposite", RenderingEngineDX.Properties.Resources.shadow_composite);
            AddShader("edgecomposite", RenderingEngineDX.Properties.Resources.edge_composite);
            AddShader("blurx", RenderingEngineDX.Properties.Resources.blurX);
            AddShader("blury", RenderingEngineDX.Properties.Resources.blurY);

            // IsFrontCounterClockwise makes counter-clockwise triangles the front faces in every
            // state here; all also fill solid and antialias lines.
            CULLFRONT = RasterizerState.New(Device, new RasterizerStateDescription()
            {
                CullMode = CullMode.Front,
                FillMode = FillMode.Solid,
                IsFrontCounterClockwise = true,
                IsAntialiasedLineEnabled = true
            });

            CULLBACK = RasterizerState.New(Device, new RasterizerStateDescription()
            {
                CullMode = CullMode.Back,
                FillMode = FillMode.Solid,
                IsFrontCounterClockwise = true,
                IsAntialiasedLineEnabled = true
            });

            CULLNONE = RasterizerState.New(Device, new RasterizerStateDescription()
            {
                CullMode = CullMode.None,
                FillMode = FillMode.Solid,
                IsFrontCounterClockwise = true,
                IsAntialiasedLineEnabled = true
            });

            CULLFRONTANDBACK = RasterizerState.New(Device, new RasterizerStateDescription()
            {
                CullMode = CullMode.Back,
                FillMode = FillMode.Solid,
                IsFrontCounterClockwise = true,
                IsAntialiasedLineEnabled = true
            });
        }

        /// <summary>
        /// Always true for this context.
        /// </summary>
        protected override bool FlipY
        {
            get { return true; }
        }

        public override ShaderProgram DefaultShader {get { return defaultShader; }}
        public override ShaderProgram SpriteShader { get { return spriteShader; } }
        /// <summary>
        /// Points the device back at the presenter's back buffer, depth buffer and full-size
        /// viewport, undoing whatever render targets were bound since.
        /// </summary>
        public void ResetRenderTargets()
        {
            device.Presenter = presenter;
            device.SetViewport(presenter.DefaultViewport);
            device.SetRenderTargets(presenter.DepthStencilBuffer, presenter.BackBuffer);
        }

        public GraphicsDevice Device
        {
            get { return this.device; }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Width and height are truncated to int before the back buffer is resized.
        /// </summary>
        public override void ViewportResized(double w, double h)
        {
            base.ViewportResized(w, h);
            SetBackBufferSize((int)w, (int)h);
        }

        /// <summary>
        /// Clears with the stored ClearColor; the color and depth flags are not read.
        /// </summary>
        public override void Clear(bool color, bool depth)
        {
            Device.Clear(ClearColor);
        }

        public override void SetClearColor(double r, double g, double b, double a)
        {
            ClearColor[0] = (float)r;
            ClearColor[1] = (float)g;
            ClearColor[2] = (float)b;
            ClearColor[3] = (float)a;
        }

        /// <summary>
        /// Each side is raised to at least 2 before use; e.g. a 0x700 request becomes 2x700.
        /// </summary>
        private void SetBackBufferSize(int _w, int _h)
        {
            int w = _w, h = _h;
            if (w < 2) w = 2;
            if (h < 2) h = 2;

            if (presenter == null) return;
            // Same size means nothing to rebuild, so repeated resize events cost nothing.
            if (this.presenter.BackBuffer.Width == w && this.presenter.BackBuffer.Height == h) return;
            this.presenter.Resize(w, h, this.presenter.BackBuffer.Format);
            ((Viewport as DXViewport).DXElement).SetBackbuffer(this.presenter.BackBuffer);

            // Staging copies are sized from the buffers they copy, so the old ones are disposed
            // and new ones made from the resized buffers.
            if (DepthStaging != null) DepthStaging.Dispose();
            DepthStaging = presenter.DepthStencilBuffer.ToStaging();

            if (ColorStaging != null) ColorStaging.Dispose();
            ColorStaging = presenter.BackBuffer.ToStaging();
        }

        /// <summary>
        /// Fills z with width*height depth values from a box centred on (x, y), row by row; z must
        /// already hold at least that many entries.
        /// </summary>
        public override void ReadDepth(int x, int y, int width, int height, ref float[] z)
        {
            if (presenter == null) return;
            // Lazy creation covers calls made before the first resize has built the staging
            // copies.
            if (DepthStaging == null) DepthStaging = presenter.DepthStencilBuffer.ToStaging();
            if (ColorStaging == null) ColorStaging = presenter.BackBuffer.ToStaging();

            // Flips y from a bottom-origin coordinate to buffer rows; with a 100-row buffer, y = 5
            // becomes row 94.
            y = this.DepthStaging.Height - y - 1;
            // The GPU depth buffer is copied into staging first, since only the staging texture
            // can be mapped for reading.
            Device.Copy(presenter.DepthStencilBuffer, DepthStaging);
            DataStream s;
            DataBox b = ((SharpDX.Direct3D11.Device)Device).ImmediateContext.MapSubresource(DepthStaging, 0, MapMode.Read, MapFlags.None, out s);

            int i = 0;
            int px = 0, py = 0;
            // Rows run from the highest buffer row down: for width = height = 3 at x = 10 and
            // flipped row 94, rows 95, 94, 93 are read, each at columns 9, 10, 11.
            for (int v = height - 1; v >= 0; --v)
            {
                py = v + y - height / 2;
                for (int u = 0; u < width; ++u)
                {
                    px = u + x - width / 2;
                    // Pixels outside the buffer report 1.
                    if (py < 0 || py >= DepthStaging.Height || px < 0 || px >= DepthStaging.Width)
                        z[i] = 1;
                    else
                    {
                        // Each D32 float takes 4 bytes, and RowPitch may exceed width * 4, so the
                        // byte offset uses the pitch.
                        s.Seek(py * b.RowPitch + px * 4, SeekOrigin.Begin);
                        // Maps a stored value d to (d + 1) / 2, e.g. 0 becomes 0.5 and 1 stays 1.
                        z[i] = (s.Read<float>() + 1) * 0.5f;
                    }
                    ++i;
                }
            }

            // The stream is closed before the subresource is unmapped.
            s.Close();
            ((DeviceContext)Device).UnmapSubresource(DepthStaging, 0);
        }

        /// <summary>
        /// Creates a 3D texture.
        /// </summary>
        public override Texture3D CreateTexture3D(string _name, int _rx, int _ry, int _rz)
        {
            // Build allocates the texture at the given three sizes before it is returned.
            DXtexture3D t = new DXtexture3D(this, _name);
            t.Build(_rx, _ry, _rz);
            return t;
        }

        public override Texture CreateTexture2D(string _name, string _filename)
        {
            return new DXTexture(this, _name, _filename);
        }

        public Texture CreateTexture2D(string _name, Bitmap _bitmap)
        {
            return new DXTexture(this, _name, _bitmap);
        }

        public override Texture CreateTexture2D(string _name, int _w, int _h)
        {
            return new DXTexture(this, _name, _w, _h);
        }

        public override Texture CreateTexture2D(string _name, int _w, int _h, double _r, double _g, double _b, double _a)
        {
            // The texture is filled with the given color right after creation.
            DXTexture t = new DXTexture(this, _name, _w, _h);
            t.Clear(_r, _g, _b, _a);
            return t;
        }

        public override Texture CreateTexture2D(string _name, int _w, int _h, byte[] _data)
        {
            DXTexture t = new DXTexture(this, _name, _w, _h);
            t.Build(_w, _h, _data);
            return t;
        }

        public Texture AddTexture(string _name, System.Drawing.Bitmap _bitmap)
        {
            // Creates the texture from the bitmap and registers it under the same name through the
            // base class.
            return base.AddTexture(_name, CreateTexture2D(_name, _bitmap));
        }

        public override ShaderProgram CreateShader(string _name, string _resourceDX, string _resourceGLVS, string _resourceGLFS)
        {
            // Only the DirectX effect source is used; the two GL arguments are ignored.
            ShaderProgram shader = new DXShaderProgramFX(this, _name);
            shader.Initialize(_resourceDX);
            Shaders[_name] = shader;

            return shader;
        }

        public override ShaderProgram CreateShader(string _name)
        {
            ShaderProgram shader = new DXShaderProgramFX(this, _name);
            // Registers an uninitialized program; AddShader calls Initialize with effect source
            // afterwards.
            Shaders[_name] = shader;

            return shader;
        }

        protected override void ActivateShader(ShaderProgram shader)
        {
            DXShaderProgramFX vp = shader as DXShaderProgramFX;

            // A null or non-FX shader falls back to the default program; without a usable default
            // effect nothing is applied.
            if (vp == null) vp = defaultShader as DXShaderProgramFX;
            if (vp == null || vp.FX == null) return;

            try
            {
                // Clears all bound shader stages before the first pass of the current technique is
                // applied.
                Device.ResetShaderStages();
                if (vp == null || vp.FX == null || vp.FX.CurrentTechnique == null || vp.FX.CurrentTechnique.Passes == null || vp.FX.CurrentTechnique.Passes.Count == 0 || vp.FX.CurrentTechnique.Passes[0] == null) return;
                vp.FX.CurrentTechnique.Passes[0].Apply();
            }
            catch (System.Exception e)
            {
                // Errors during apply are written to the console and the previous bind is left as
                // it is.
                System.Console.WriteLine(e.Message);
            }
        }

        public override Shader CreateFragmentShader(string _code, string _name)
        {
            return new DXFragmentShader(this, _code, _name, "PS", "ps_4_0");
        }

        public override Shader CreateVertexShader(string _code, string _name)
        {
            return new DXVertexShader(this, _code, _name, "VS", "vs_4_0");
        }

        public virtual ShaderProgram AddShader(string _name, string _fx)
        {
            ShaderProgram f = CreateShader(_name);
            f.Initialize(_fx);

            return f;
        }

        public virtual ShaderProgram AddShaderFromFile(string _name, string _fx)
        {
            // Reads the whole file as effect source text.
            StreamReader sr = new StreamReader(_fx);
            ShaderProgram p = AddShader(_name, sr.ReadToEnd());
            sr.Close();
            return p;
        }

        public override RenderingMesh CreateRenderableMesh()
        {
            return new DXMesh();
        }

        public override void BindViewportFBO()
        {
            // Returning to the viewport means restoring the presenter's own targets.
            this.ResetRenderTargets();
        }

        public override RenderingFBO CreateFBO(int w, int h, int bcount, bool isfloat, bool interpolate)
        {
            return new DXFBO(this, w, h, bcount, isfloat, interpolate);
        }

        public override RenderingFBO CreateFBO(int w, int h, bool interpolate)
        {
            return new DXFBO(this, w, h, interpolate);
        }

        /// <summary>
        /// Shared state for DepthTest and DepthMask: test and mask on gives Default, test on with
        /// mask off gives DepthRead, test off gives None.
        /// </summary>
        bool dstate=true;
        bool dmask=true;
        public override bool DepthTest
        {
            get
            {
                return dstate; }
            set
            {
                dstate = value;

                if (dstate)
                {
                    if(dmask)
                        Device.SetDepthStencilState(Device.DepthStencilStates.Default);
                    else
                        Device.SetDepthStencilState(Device.DepthStencilStates.DepthRead);
                }
                else
                    Device.SetDepthStencilState(Device.DepthStencilStates.None);
            }
        }

        public override bool DepthMask
        {
            set
            {
                dmask = value;
                
                // Turning the mask on selects Default only while the test is on; with the test off
                // it stays None.
                if (dmask)
                {
                  Device.SetDepthStencilState(dstate ? Device.DepthStencilStates.Default : Device.DepthStencilStates.None);
                }
                else
                {
                    if(dstate)
                        Device.SetDepthStencilState(Device.DepthStencilStates.DepthRead);
                    else
                        Device.SetDepthStencilState(Device.DepthStencilStates.None);
                }
             }
        }

        /// <summary>
        /// Both always report false and ignore assignments.
        /// </summary>
        public override bool Lighting { get { return false; } set { } }

        public override bool Texture2D { get { return false; } set { } }

        public override void SetAdditiveBlend()
        {
            // Uses the device's built-in additive state rather than one built in the constructor.
            device.SetBlendState(this.device.BlendStates.Additive);
        }

        public override void SetSubtractiveBlend()
        {
            device.SetBlendState(BlendSubtract);
        }

        public override void SetMultiplyBlend()
        {
            device.SetBlendState(BlendMultiply);
        }

        public override void SetNormalBlend()
        {
            device.SetBlendState(BlendNormal);
        }

        public override void DisableBlend()
        {
            // Opaque turns blending off.
            device.SetBlendState(this.device.BlendStates.Opaque);
        }

        public override void EnableFaceCulling(bool front, bool back)
        {
            // Checks the combined case first so a request for both faces does not fall into the
            // single-face branches.
            if (front && back) device.SetRasterizerState(CULLFRONTANDBACK);
            else if (front) device.SetRasterizerState(CULLFRONT);
            else if (back) device.SetRasterizerState(CULLBACK);
            else device.SetRasterizerState(CULLNONE);
        }

        public override void DisableFaceCulling()
        {
            device.SetRasterizerState(CULLNONE);
        }

        public override void ResetStates()
        {
            base.ResetStates();
        }

        protected override RenderingPass CreateRenderingPass(string name, RenderingSwitch _switch)
        {
            return new RenderingPass(this, name, _switch); 
        }

        public override SelectionEngine SelectionEngine
        {
            get
            {
                return selectionEngine;
            }
        }

        public override RenderingPrimitives Draw
        {
            get { return draw; }
        }

        /// <summary>
        /// The three matrix update hooks do nothing in this context.
        /// </summary>
        protected override void UpdateProjectionMatrix() {}
        protected override void UpdateViewMatrix() {}
        protected override void UpdateModelMatrix() {}
    }
}
