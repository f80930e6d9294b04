using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// Renderer-neutral drawing state: the matrix stacks, the shader in use (with its override
    /// and variant), bound textures, the cameras, the shared meshes and sprite textures, and the
    /// rendering passes. A renderer (OpenGL, DirectX) supplies the device work through the
    /// abstract members.
    /// </summary>
    public abstract class RenderingContext
    {
        #region static

        /// <summary>
        /// The context of the running program, set by the last context built; objects made without
        /// a context at hand (field generators, gizmos, meshes) take it from here.
        /// </summary>
        public static RenderingContext TheContext;

        public static void SScheduleRedraw()
        {
            if (TheContext != null)
                TheContext.ScheduleRedraw();
        }

        #endregion

        #region fields

        private RenderingViewport viewport;
        private Viewer viewportCamera;
        private Viewer currentCamera;

        public int ViewWidth;
        public int ViewHeight;

        public MatrixStack ModelTransform = new MatrixStack();
        public MatrixStack ViewTransform = new MatrixStack();
        public MatrixStack ProjectionTransform = new MatrixStack();
        private CMatrix projectionView = new CMatrix();

        public Dictionary<string, ShaderProgram> Shaders = new Dictionary<string, ShaderProgram>();
        public Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        public Dictionary<string, Material> Materials = new Dictionary<string, Material>();

        /// <summary>
        /// Passes by name; passOrder keeps the order they were added in, which is the order they
        /// run in.
        /// </summary>
        public Dictionary<string, RenderingPass> renderingPasses = new Dictionary<string, RenderingPass>();
        private List<RenderingPass> passOrder = new List<RenderingPass>();
        public RenderingPass CurrentPass;

        private ShaderProgram currentShader;
        private ShaderProgram currentShaderOverride;
        private UniformSettings uniformsOverride;
        private SHADERVARIANTS shaderVariant = SHADERVARIANTS.NORMAL;
        private Stack<ShaderProgram> shaderStack = new Stack<ShaderProgram>();

        /// <summary>
        /// Textures by register, handed to every shader taken into use.
        /// </summary>
        private Dictionary<int, ITexture> boundTextures = new Dictionary<int, ITexture>();

        public Light Light;

        /// <summary>
        /// Quad from (-1,-1) to (1,1) at z 0 (sprites, full-target passes) and the unit box from
        /// (0,0,0) to (1,1,1); both built by Initialize.
        /// </summary>
        public RenderingMesh QUADMesh;
        public RenderingMesh BOXMesh;

        public Texture PointTexture;
        public Texture BlurPointTexture;
        public Texture GripTexture;

        public RenderingFBO BlurFBO;

        /// <summary>
        /// RGBA colours of the gizmos: at rest, under the mouse, active and dragged.
        /// </summary>
        public double[] GizmoColor = new double[] { 0.5, 0.5, 0.5, 0.7 };
        public double[] GizmoMouseOverColor = new double[] { 1.0, 0.6, 0.0, 1.0 };
        public double[] GizmoActiveColor = new double[] { 0.0, 0.6, 1.0, 1.0 };
        public double[] GizmoDragColor = new double[] { 1.0, 0.3, 0.0, 1.0 };

        /// <summary>
        /// Plane equation (a, b, c, d) sent as uClipPlane to every shader while UseClipPlane is on.
        /// </summary>
        public CVector4 ClipPlane = new CVector4(0, 0, 1, 0);
        public bool UseClipPlane = false;

        public bool NeedRedraw = true;

        #endregion

        #region lifecycle

        public RenderingContext(RenderingViewport _viewport)
        {
            viewport = _viewport;
            ViewWidth = (int)viewport.ViewportWidth;
            ViewHeight = (int)viewport.ViewportHeight;

            viewportCamera = new Viewer(this);
            viewportCamera.Width = viewport.ViewportWidth;
            viewportCamera.Height = viewport.ViewportHeight;

            viewport.SizeChanged += Viewport_SizeChanged;

            TheContext = this;
        }

        void Viewport_SizeChanged(object sender, EventArgs e)
        {
            ViewportResized(viewport.ViewportWidth, viewport.ViewportHeight);
        }

        /// <summary>
        /// Builds the shared meshes and sprite textures; the renderer calls it once its device
        /// is ready.
        /// </summary>
        public virtual void Initialize()
        {
            QUADMesh = CreateRenderableMesh();
            QUADMesh.AddVertex(-1, -1, 0, 0, 0, 1, 0, 0, 0);
            QUADMesh.AddVertex(1, -1, 0, 0, 0, 1, 1, 0, 0);
            QUADMesh.AddVertex(1, 1, 0, 0, 0, 1, 1, 1, 0);
            QUADMesh.AddVertex(-1, 1, 0, 0, 0, 1, 0, 1, 0);
            QUADMesh.AddFace(0, 1, 2);
            QUADMesh.AddFace(0, 2, 3);
            QUADMesh.NeedUpdate = true;

            // Each face: a corner and two edges; the edges' cross product is the outward normal,
            // so the faces wind counter-clockwise seen from outside.
            double[,] faces = new double[,] {
                { 0, 0, 0,  0, 1, 0,  1, 0, 0 },
                { 0, 0, 1,  1, 0, 0,  0, 1, 0 },
                { 0, 0, 0,  0, 0, 1,  0, 1, 0 },
                { 1, 0, 0,  0, 1, 0,  0, 0, 1 },
                { 0, 0, 0,  1, 0, 0,  0, 0, 1 },
                { 0, 1, 0,  0, 0, 1,  1, 0, 0 } };
            BOXMesh = CreateRenderableMesh();
            for (int f = 0; f < 6; f++)
            {
                CVector p = new CVector(faces[f, 0], faces[f, 1], faces[f, 2]);
                CVector a = new CVector(faces[f, 3], faces[f, 4], faces[f, 5]);
                CVector b = new CVector(faces[f, 6], faces[f, 7], faces[f, 8]);
                CVector n = CVector.CrossProduct(a, b);
                CVector p1 = p + a, p2 = p + a + b, p3 = p + b;
                CVertex v0 = BOXMesh.AddVertex(p.x, p.y, p.z, n.x, n.y, n.z, 0, 0, 0);
                CVertex v1 = BOXMesh.AddVertex(p1.x, p1.y, p1.z, n.x, n.y, n.z, 1, 0, 0);
                CVertex v2 = BOXMesh.AddVertex(p2.x, p2.y, p2.z, n.x, n.y, n.z, 1, 1, 0);
                CVertex v3 = BOXMesh.AddVertex(p3.x, p3.y, p3.z, n.x, n.y, n.z, 0, 1, 0);
                BOXMesh.AddFace(v0, v1, v2);
                BOXMesh.AddFace(v0, v2, v3);
            }
            BOXMesh.NeedUpdate = true;

            int s = 32;
            PointTexture = AddTexture("point", CreateTexture2D("point", s, s, MakeDiskImage(s, false)));
            BlurPointTexture = AddTexture("blurpoint", CreateTexture2D("blurpoint", s, s, MakeDiskImage(s, true)));
            GripTexture = AddTexture("grip", CreateTexture2D("grip", s, s, MakeGripImage(s)));

            ViewportResized(viewport.ViewportWidth, viewport.ViewportHeight);
            CurrentCamera = viewportCamera;
        }

        /// <summary>
        /// White image, 4 bytes a pixel, whose alpha is a disk filling the square: a sharp one
        /// with a one-pixel soft rim, or a gaussian falling to zero at the rim.
        /// </summary>
        private static byte[] MakeDiskImage(int _size, bool _soft)
        {
            byte[] data = new byte[_size * _size * 4];
            double c = (_size - 1) * 0.5;
            int index = 0;
            for (int j = 0; j < _size; j++)
                for (int i = 0; i < _size; i++)
                {
                    double r = Math.Sqrt((i - c) * (i - c) + (j - c) * (j - c)) / c;
                    double a;
                    if (_soft) a = (r >= 1) ? 0 : Math.Exp(-4.0 * r * r);
                    else a = Math.Max(0.0, Math.Min(1.0, (1.0 - r) * c));
                    data[index++] = 255;
                    data[index++] = 255;
                    data[index++] = 255;
                    data[index++] = (byte)(a * 255.0);
                }
            return data;
        }

        /// <summary>
        /// Opaque square with a two-pixel black frame; the inside takes the drawing colour.
        /// </summary>
        private static byte[] MakeGripImage(int _size)
        {
            byte[] data = new byte[_size * _size * 4];
            int index = 0;
            for (int j = 0; j < _size; j++)
                for (int i = 0; i < _size; i++)
                {
                    bool frame = i < 2 || j < 2 || i >= _size - 2 || j >= _size - 2;
                    byte g = frame ? (byte)0 : (byte)255;
                    data[index++] = g;
                    data[index++] = g;
                    data[index++] = g;
                    data[index++] = 255;
                }
            return data;
        }

        public virtual void ViewportResized(double w, double h)
        {
            ViewWidth = (int)w;
            ViewHeight = (int)h;
            viewportCamera.Width = w;
            viewportCamera.Height = h;
            ScheduleRedraw();
        }

        /// <summary>
        /// Starts a frame. False when nothing asked for a redraw since the last frame, and then no
        /// frame is drawn. A viewport whose size changed is resized first.
        /// </summary>
        public virtual bool BeginRendering()
        {
            if (ViewWidth != (int)viewport.ViewportWidth || ViewHeight != (int)viewport.ViewportHeight)
                ViewportResized(viewport.ViewportWidth, viewport.ViewportHeight);
            if (!NeedRedraw)
                return false;
            // Cleared before drawing, so a redraw asked for during the frame gives another frame.
            NeedRedraw = false;
            return true;
        }

        /// <summary>
        /// Ends a frame: the next one starts from empty matrix and shader stacks, whatever this one
        /// left pushed.
        /// </summary>
        public virtual void EndRendering()
        {
            shaderStack.Clear();
            ModelTransform.Reset();
            ViewTransform.Reset();
            ProjectionTransform.Reset();
        }

        public void ScheduleRedraw()
        {
            NeedRedraw = true;
        }

        /// <summary>
        /// Renderer error check at the named spot; the base has nothing to check.
        /// </summary>
        public virtual void CheckError(string _where)
        {
        }

        #endregion

        #region viewport and cameras

        public RenderingViewport Viewport
        {
            get { return viewport; }
        }

        /// <summary>
        /// The camera of the viewport, kept at the viewport's size.
        /// </summary>
        public Viewer ViewportCamera
        {
            get { return viewportCamera; }
        }

        /// <summary>
        /// The camera drawn with. Setting it starts the projection and view stacks afresh from the
        /// camera's matrices.
        /// </summary>
        public Viewer CurrentCamera
        {
            get { return currentCamera; }
            set
            {
                currentCamera = value;
                if (currentCamera == null) return;
                ProjectionTransform.Reset();
                ProjectionTransform.Replace(currentCamera.ProjectionMatrix);
                ViewTransform.Reset();
                ViewTransform.Replace(currentCamera.ViewMatrix);
                ProjectionMatrixChanged();
                ViewMatrixChanged();
            }
        }

        /// <summary>
        /// D3D reads render targets top row first, GL bottom row first.
        /// </summary>
        protected abstract bool FlipY { get; }

        #endregion

        #region matrices

        public void PushModelMatrix(CMatrix m)
        {
            ModelTransform.Push(m);
            ModelMatrixChanged();
        }

        /// <summary>
        /// The new model matrix is the current one times m, so m acts in the current model space.
        /// </summary>
        public void PushMultiplyModelMatrix(CMatrix m)
        {
            ModelTransform.PushMultiply(m);
            ModelMatrixChanged();
        }

        public void PopModelMatrix()
        {
            ModelTransform.Pop();
            ModelMatrixChanged();
        }

        public void PushViewMatrix(CMatrix m)
        {
            ViewTransform.Push(m);
            ViewMatrixChanged();
        }

        public void PopViewMatrix()
        {
            ViewTransform.Pop();
            ViewMatrixChanged();
        }

        public void PushProjectionMatrix(CMatrix m)
        {
            ProjectionTransform.Push(m);
            ProjectionMatrixChanged();
        }

        /// <summary>
        /// The new projection is m times the current one, so m acts on the projected image (a pick
        /// window, for example).
        /// </summary>
        public void PushPreMultiplyProjectionMatrix(CMatrix m)
        {
            ProjectionTransform.PushPreMultiply(m);
            ProjectionMatrixChanged();
        }

        public void PopProjectionMatrix()
        {
            ProjectionTransform.Pop();
            ProjectionMatrixChanged();
        }

        private void ModelMatrixChanged()
        {
            UpdateModelMatrix();
            ShaderProgram s = CurrentShaderVariant;
            if (s == null) return;
            s.SetModelMatrix(ModelTransform.Current);
            s.Commit();
        }

        private void ViewMatrixChanged()
        {
            UpdateViewMatrix();
            ShaderProgram s = CurrentShaderVariant;
            if (s == null) return;
            s.SetViewMatrix(ViewTransform.Current);
            projectionView.Product(ProjectionTransform.Current, ViewTransform.Current);
            s.SetProjectionViewMatrix(projectionView);
            s.Commit();
        }

        private void ProjectionMatrixChanged()
        {
            UpdateProjectionMatrix();
            ShaderProgram s = CurrentShaderVariant;
            if (s == null) return;
            s.SetProjectionMatrix(ProjectionTransform.Current);
            projectionView.Product(ProjectionTransform.Current, ViewTransform.Current);
            s.SetProjectionViewMatrix(projectionView);
            s.Commit();
        }

        /// <summary>
        /// Renderer hooks run after the stack changed, for renderers that keep their own copy.
        /// </summary>
        protected abstract void UpdateProjectionMatrix();
        protected abstract void UpdateViewMatrix();
        protected abstract void UpdateModelMatrix();

        #endregion

        #region shaders

        public abstract ShaderProgram DefaultShader { get; }
        public abstract ShaderProgram SpriteShader { get; }

        public ShaderProgram ShadowSoftShader
        {
            get
            {
                ShaderProgram s = null;
                Shaders.TryGetValue("shadowsoft", out s);
                return s;
            }
        }

        /// <summary>
        /// The shader last taken into use.
        /// </summary>
        public ShaderProgram CurrentShader
        {
            get { return currentShader; }
        }

        /// <summary>
        /// While set, this shader draws in place of every shader taken into use.
        /// </summary>
        public ShaderProgram CurrentShaderOverride
        {
            get { return currentShaderOverride; }
            set
            {
                currentShaderOverride = value;
                UseShader(currentShader);
            }
        }

        /// <summary>
        /// While set, applied after every other uniform, so its values win.
        /// </summary>
        public UniformSettings UniformsOverride
        {
            get { return uniformsOverride; }
            set
            {
                uniformsOverride = value;
                ShaderProgram s = CurrentShaderVariant;
                if (uniformsOverride == null || s == null) return;
                uniformsOverride.Apply(s);
                s.Commit();
            }
        }

        public SHADERVARIANTS ShaderVariant
        {
            get { return shaderVariant; }
            set
            {
                if (shaderVariant == value) return;
                shaderVariant = value;
                UseShader(currentShader);
            }
        }

        /// <summary>
        /// The program actually drawing: the override if there is one, else the current shader,
        /// in the current variant.
        /// </summary>
        public ShaderProgram CurrentShaderVariant
        {
            get
            {
                ShaderProgram s = (currentShaderOverride != null) ? currentShaderOverride : currentShader;
                if (s == null) return null;
                return s.GetVariant(shaderVariant);
            }
        }

        /// <summary>
        /// Takes shader into use and gives the drawing program the matrices, bound textures,
        /// light, clip plane and override uniforms. Null means no shader.
        /// </summary>
        public virtual void UseShader(ShaderProgram shader)
        {
            // Meshes hand back the program already drawing; that one does not replace the current
            // shader, so an override or a variant never sticks once it is lifted.
            if (shader != CurrentShaderVariant)
                currentShader = shader;
            ShaderProgram s = CurrentShaderVariant;
            if (s != null)
                s.Prepare();
            ActivateShader(s);
            if (s == null) return;

            s.SetModelMatrix(ModelTransform.Current);
            s.SetViewMatrix(ViewTransform.Current);
            s.SetProjectionMatrix(ProjectionTransform.Current);
            projectionView.Product(ProjectionTransform.Current, ViewTransform.Current);
            s.SetProjectionViewMatrix(projectionView);
            foreach (KeyValuePair<int, ITexture> t in boundTextures)
                s.SetTexture(t.Key, t.Value);
            if (Light != null)
                Light.ApplyToShader(s);
            if (UseClipPlane)
                s.Set("uClipPlane", ClipPlane);
            if (uniformsOverride != null)
                uniformsOverride.Apply(s);
            s.Commit();
        }

        public void PushShader(ShaderProgram shader)
        {
            shaderStack.Push(currentShader);
            currentShader = shader;
            UseShader(shader);
        }

        /// <summary>
        /// Takes back the shader in use before the matching PushShader; without one nothing
        /// changes.
        /// </summary>
        public void PopShader()
        {
            if (shaderStack.Count == 0) return;
            currentShader = shaderStack.Pop();
            UseShader(currentShader);
        }

        /// <summary>
        /// Applies _uniforms, then the override uniforms, to the drawing program.
        /// </summary>
        public void ApplyUniforms(UniformSettings _uniforms)
        {
            ShaderProgram s = CurrentShaderVariant;
            if (s == null) return;
            if (_uniforms != null)
                _uniforms.Apply(s);
            if (uniformsOverride != null)
                uniformsOverride.Apply(s);
            s.Commit();
        }

        protected abstract void ActivateShader(ShaderProgram shader);

        public abstract ShaderProgram CreateShader(string _name, string _resourceDX, string _resourceGLVS, string _resourceGLFS);
        public abstract ShaderProgram CreateShader(string _name);
        public abstract Shader CreateFragmentShader(string _code, string _name);
        public abstract Shader CreateVertexShader(string _code, string _name);

        #endregion

        #region textures

        public abstract Texture3D CreateTexture3D(string _name, int _rx, int _ry, int _rz);

        public Texture3D CreateTexture3D(string _name)
        {
            return CreateTexture3D(_name, 2, 2, 2);
        }

        public abstract Texture CreateTexture2D(string _name, string _filename);
        public abstract Texture CreateTexture2D(string _name, int _w, int _h);
        public abstract Texture CreateTexture2D(string _name, int _w, int _h, double _r, double _g, double _b, double _a);

        /// <summary>
        /// _data holds 4 bytes a pixel as a 32 bpp ARGB bitmap keeps them, bottom row first.
        /// </summary>
        public abstract Texture CreateTexture2D(string _name, int _w, int _h, byte[] _data);

        /// <summary>
        /// Texture from an image built into an assembly as a WPF resource (_resource is its path
        /// in the project, e.g. "Resources/base.jpg"). Read without WPF from the assembly's
        /// ".g.resources".
        /// </summary>
        public Texture CreateTexture2D(string _name, string _resource, string _assembly)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.Load(_assembly);
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(_assembly + ".g", asm);
            System.IO.Stream stream = rm.GetStream(_resource.Replace('\\', '/').ToLowerInvariant());
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream))
            {
                int w = bmp.Width, h = bmp.Height;
                System.Drawing.Imaging.BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                byte[] data = new byte[w * h * 4];
                // The bitmap's top row goes last, so the image's origin is its lower left corner.
                for (int row = 0; row < h; row++)
                    Marshal.Copy(bd.Scan0 + row * bd.Stride, data, (h - 1 - row) * w * 4, w * 4);
                bmp.UnlockBits(bd);
                return CreateTexture2D(_name, w, h, data);
            }
        }

        public Texture AddTexture(string _name, Texture _texture)
        {
            Textures[_name] = _texture;
            return _texture;
        }

        /// <summary>
        /// Binds _texture at register _at and hands it to the drawing program; null unbinds it.
        /// </summary>
        public void BindTexture(ITexture _texture, int _at)
        {
            if (_texture == null)
            {
                DisableTexture(_at);
                return;
            }
            _texture.BindAt(_at);
            boundTextures[_at] = _texture;
            ShaderProgram s = CurrentShaderVariant;
            if (s == null) return;
            s.SetTexture(_at, _texture);
            s.Commit();
        }

        public void DisableTexture(int _at)
        {
            boundTextures.Remove(_at);
            Texture2D = false;
        }

        public void DisableTexture()
        {
            boundTextures.Clear();
            Texture2D = false;
        }

        #endregion

        #region materials and meshes

        public Material AddMaterial(string _name, ShaderProgram _shader, UniformSettings _uniforms)
        {
            // The material files itself under its name in Materials.
            return new Material(this, _name, _shader, _uniforms);
        }

        public abstract RenderingMesh CreateRenderableMesh();

        /// <summary>
        /// Draws QUADMesh over the whole target with identity matrices and no depth test.
        /// </summary>
        public virtual void DrawQuadNoDepth()
        {
            bool depthTest = DepthTest;
            DepthTest = false;
            PushModelMatrix(new CMatrix());
            PushViewMatrix(new CMatrix());
            // Upside down where targets are read top row first, so they show the right way up.
            PushProjectionMatrix(FlipY ? CMatrix.ScaleTransform(1, -1, 1) : new CMatrix());
            QUADMesh.Render(this);
            PopProjectionMatrix();
            PopViewMatrix();
            PopModelMatrix();
            DepthTest = depthTest;
        }

        #endregion

        #region render targets

        public abstract void BindViewportFBO();
        public abstract RenderingFBO CreateFBO(int w, int h, int bcount, bool isfloat, bool interpolate);
        public abstract RenderingFBO CreateFBO(int w, int h, bool interpolate);

        public RenderingFBO CreateFBO(int w, int h)
        {
            return CreateFBO(w, h, true);
        }

        /// <summary>
        /// Makes BlurFBO at least w by h.
        /// </summary>
        public void AddBlurCapacity(int w, int h)
        {
            if (BlurFBO == null)
            {
                BlurFBO = CreateFBO(w, h, true);
                return;
            }
            if (BlurFBO.Width < w || BlurFBO.Height < h)
                BlurFBO.SetSize(Math.Max(BlurFBO.Width, w), Math.Max(BlurFBO.Height, h));
        }

        public abstract void ReadDepth(int x, int y, int width, int height, ref float[] z);

        #endregion

        #region states

        public abstract void Clear(bool color, bool depth);
        public abstract void SetClearColor(double r, double g, double b, double a);

        public abstract bool DepthTest { get; set; }
        public abstract bool DepthMask { set; }
        public abstract bool Lighting { get; set; }
        public abstract bool Texture2D { get; set; }

        public abstract void SetAdditiveBlend();
        public abstract void SetSubtractiveBlend();
        public abstract void SetMultiplyBlend();
        public abstract void SetNormalBlend();
        public abstract void DisableBlend();

        public abstract void EnableFaceCulling(bool front, bool back);
        public abstract void DisableFaceCulling();

        /// <summary>
        /// Depth test and writes on, no culling, normal shader variant, identity model matrix; the
        /// renderer's copies of the matrices are refreshed.
        /// </summary>
        public virtual void ResetStates()
        {
            DepthTest = true;
            DepthMask = true;
            DisableFaceCulling();
            ShaderVariant = SHADERVARIANTS.NORMAL;
            ModelTransform.Reset();
            ProjectionMatrixChanged();
            ViewMatrixChanged();
            ModelMatrixChanged();
        }

        public abstract SelectionEngine SelectionEngine { get; }
        public abstract RenderingPrimitives Draw { get; }

        #endregion

        #region passes

        protected abstract RenderingPass CreateRenderingPass(string name, RenderingSwitch _switch);

        /// <summary>
        /// Adds a pass at the end of the run order; a pass of the same name is replaced.
        /// </summary>
        public RenderingPass AddRenderingPass(string _name, RenderingSwitch _switch = null)
        {
            RenderingPass pass = CreateRenderingPass(_name, _switch);
            RenderingPass old;
            if (renderingPasses.TryGetValue(_name, out old))
                passOrder.Remove(old);
            renderingPasses[_name] = pass;
            passOrder.Add(pass);
            return pass;
        }

        /// <summary>
        /// Runs the active passes once each, in the order they were added; then each target
        /// bound by a pass that ran is unbound once (in GL, popping what its Bind pushed), and
        /// the viewport is the target.
        /// </summary>
        public virtual void RunRenderingPasses()
        {
            foreach (RenderingPass pass in passOrder)
                pass.Reset();
            foreach (RenderingPass pass in passOrder)
            {
                if (pass.IsActive && !pass.HasExecuted)
                    pass.Run();
            }
            foreach (RenderingPass pass in passOrder)
                if (pass.HasExecuted && pass.TargetFBO != null) pass.TargetFBO.UnBind();
            BindViewportFBO();
        }

        /// <summary>
        /// Draws _models seen by _camera into _target with the "depthnormal" shader.
        /// </summary>
        public RenderingPass AddDepthNormalMapPass(string _name, RenderingSwitch _switch, IEnumerable<IRenderable> _models, Viewer _camera, RenderingFBO _target)
        {
            RenderingPass pass = AddRenderingPass(_name, _switch)
                .SetTarget(_target)
                .Camera(_camera)
                .ClearColor(0, 0, 0, 1)
                .Clear()
                .EnableDepthTest()
                .ShaderOverride("depthnormal", null)
                .RenderModels(_models)
                .ClearShaderOverride();
            pass.NoBlending = true;
            return pass;
        }

        /// <summary>
        /// Draws _models seen by _camera into _target with _shader, which reads the light's depth
        /// map (the target of _lightDepthPass) at register 4 and the light's matrices.
        /// </summary>
        public RenderingPass EnableShadowPass(string _name, RenderingSwitch _switch, IEnumerable<IRenderable> _models, Viewer _camera, Light _light, RenderingPass _lightDepthPass, RenderingFBO _target, ShaderProgram _shader, UniformSettings _uniforms)
        {
            RenderingPass pass = AddRenderingPass(_name, _switch)
                .SetTarget(_target)
                .Camera(_camera)
                .Light(_light)
                .ClearColor(0, 0, 0, 0)
                .Clear()
                .EnableDepthTest()
                .Requires(_lightDepthPass.Name, 4)
                .ShaderOverride(_shader, _uniforms)
                .RenderModels(_models)
                .ClearShaderOverride();
            pass.NoBlending = true;
            return pass;
        }

        /// <summary>
        /// Filters the depth and normal map of _depthPass (bound at register 4) into _target with
        /// _shader, "edge" when empty.
        /// </summary>
        public RenderingPass EnableEdgePass(string _name, RenderingSwitch _switch, IEnumerable<IRenderable> _models, Viewer _camera, RenderingPass _depthPass, RenderingFBO _target, string _shader, UniformSettings _uniforms)
        {
            RenderingPass pass = AddRenderingPass(_name, _switch)
                .SetTarget(_target)
                .Camera(_camera)
                .Requires(_depthPass.Name, 4)
                .ClearColor(0, 0, 0, 0)
                .Clear()
                .DisableDepthTest()
                .Shader(_shader == "" ? "edge" : _shader, _uniforms)
                .RenderQuad();
            pass.NoBlending = true;
            return pass;
        }

        #endregion
    }
}
