/*
 * Implements the rendering context, colour-ID picking and a depth renderbuffer on OpenGL through
 * OpenTK. GLRenderingContext builds its selection engine, draw primitives and text texture, runs
 * Initialize, then compiles every built-in shader from embedded resources. GLSelectionEngine.Pick
 * creates its own small FBO and selection shaders on first use. It draws the selectables of one
 * class with each object's ID encoded as a colour, reads back the centre pixel and maps that
 * colour to an object. CRenderFBO wraps a depth renderbuffer whose GL name is allocated lazily on
 * the first Bind.
 */
using System;
using System.Text;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;

using CGeometrica;
using RenderingGeneric;


namespace GLGeometry
{
    /// <summary>
    /// Picks objects by drawing each one in a colour built from its 32-bit SelectionID and reading
    /// the colour back from a tiny offscreen target.
    /// </summary>
    public class GLSelectionEngine : SelectionEngine
    {
        /// <summary>
        /// Both selection shaders stay null until the first Pick that gets past its empty-pass
        /// checks, and RenderSelectable sets uniforms on them directly.
        /// </summary>
        public RenderingGeneric.ShaderProgram SelectionShader;
        public RenderingGeneric.ShaderProgram SelectionShaderSprite;
        
        /// <summary>
        /// Offscreen target of TextureSize by TextureSize pixels. It is created in the same block
        /// as the shaders, so the null check on SelectionShader guards it too.
        /// </summary>
        public RenderingGeneric.RenderingFBO FBO;

        /// <summary>
        /// A 3x3 pick area gives a single centre pixel at row 1, column 1, which is the only pixel
        /// Pick inspects.
        /// </summary>
        const int TextureSize = 3; 

        public int SelectionColorTextureTarget = -1 ;

        /// <summary>
        /// One RGBA byte quadruple per pixel: 3 * 3 * 4 = 36 bytes.
        /// </summary>
        byte[] TextureData = new byte[TextureSize * TextureSize * 4];
        /// <summary>
        /// One 32-bit unsigned depth value per pixel, nine in all.
        /// </summary>
        uint[] TextureDataDepth = new uint[TextureSize * TextureSize];
        /// <summary>
        /// Uniform set installed as Context.UniformsOverride during Pick, so its "Index" value
        /// reaches whatever draws in the selection pass.
        /// </summary>
        RenderingGeneric.UniformSettings SelectionU = RenderingGeneric.UniformSettings.Make("Index", new CVector4(0.0, 0.0, 0.0, 0.0));


        public GLSelectionEngine(RenderingGeneric.RenderingContext _context) : base(_context)
        {
            

        }

        //
        // RENDERING
        //

        public override void RenderSelectable(RenderingGeneric.ISelectable s)
        {
            // GetBytes uses the machine's byte order, and Pick decodes with BitConverter.ToUInt32
            // in the same order, so the ID survives the round trip. Example: ID 258 becomes bytes
            // [2,1,0,0] on a little-endian machine, which draws as R=2, G=1, B=0, A=0 and reads
            // back as 258.
            Byte[] id = System.BitConverter.GetBytes(s.SelectionID);
            // Texture unit 0 is turned off so a bound texture cannot alter the ID colour.
            Context.DisableTexture(0);
            Context.Draw.Color((int)id[0], (int)id[1], (int)id[2], (int)id[3]);
            // The same normalised index goes into the override uniforms and into both shaders.
            // Plain and sprite geometry therefore write identical bytes whichever program ends up
            // active.
            SelectionU.Set("Index", new CVector4(id[0] / 255.0, id[1]/255.0, id[2] / 255.0 , id[3] / 255.0));

            SelectionShader.Set("Index", id[0] / 255.0, id[1] / 255.0, id[2] / 255.0, id[3] / 255.0);
            SelectionShaderSprite.Set("Index", id[0] / 255.0, id[1] / 255.0, id[2] / 255.0, id[3] / 255.0);

            // The object draws itself with the ID colour already in place.
            s.RenderForSelection(Context);
        }


        /// <summary>
        /// Returns null when the selection class is unknown, when its pass is empty, or when the
        /// centre pixel holds ID 0. ID 0 is the clear colour, so an object whose ID is 0 can never
        /// be picked.
        /// </summary>
        public override ISelectable Pick(int _selectionclass, double x, double y, double pickwidth, double pickheight,  Viewer camera)
        {
            RenderingGeneric.SelectablePass selectables;
               
             if (!Selectables.TryGetValue(_selectionclass, out selectables)) return null;
             if(selectables.Count == 0) return null;

             Context.CheckError("START PICKING");
         
          
             // Lazy one-time setup of the 3x3 FBO and the two selection programs. The sprite
             // program shares the selection fragment shader but uses the sprite vertex shader.
             if (SelectionShader == null)
             {
                 FBO = Context.CreateFBO(TextureSize, TextureSize, false);
                SelectionShader = Context.CreateShader("SELECTOR");
                SelectionShader.Initialize(
                   GLGeometry.Properties.Resources.selection_vs, 
                   GLGeometry.Properties.Resources.selection_fs);

                SelectionShaderSprite = Context.CreateShader("SELECTORSPRITE");
                SelectionShaderSprite.Initialize(
                    GLGeometry.Properties.Resources.rsprite_vs,
                    GLGeometry.Properties.Resources.selection_fs);

                // Registers the sprite program as the SPRITE variant of the selection shader, so
                // sprite geometry drawn under the override still writes ID colours.
                SelectionShader.SetVariant(SelectionShaderSprite, SHADERVARIANTS.SPRITE);


             }

             Context.CheckError("CREATE ");

            UInt32 o = 0x00000000;
            ISelectable s = null;
             
             // ResetStates enables blending and resets the matrices and viewport. Blending is
             // switched off again further down before anything is drawn.
             Context.ResetStates();

                 
             // From here on, clears and draws go into the 3x3 selection FBO until UnBind near the
             // end.
             FBO.Bind(true);
             


                 // PUSH  MATRICE 
                 CMatrix viewportTrans = new CMatrix();
                 // This matrix is built from the pick rectangle and the view size. It is
                 // pre-multiplied onto the projection for the selection render only and popped
                 // straight after.
                 viewportTrans.MakePickMatrix(x,y, pickwidth, pickheight, Context.ViewWidth, Context.ViewHeight);
              
                 
                 // CLEAR BUFFER
                 Context.SetClearColor(0.0, 0.0, 0.0, 0.0);
                 // Clearing colour to zero makes empty pixels decode as ID 0, the no-hit value.
                 // Clearing depth lets the nearest object win the centre pixel.
                 Context.Clear(true, true);
                  
                   
                Context.CheckError("BUILT ATTACH  ");
                   
                 
                 // These overrides send all drawing through the selection shader and uniforms.
                 // They must be cleared once the pass is done, or normal rendering would keep
                 // drawing ID colours.
                 Context.CurrentShaderOverride = SelectionShader;
                 Context.CurrentCamera = camera;
                 Context.UniformsOverride = SelectionU;
                 Context.PushPreMultiplyProjectionMatrix(viewportTrans);
                 // Depth testing keeps the nearest surface. Blending is disabled because the alpha
                 // byte carries the high byte of the ID and must be written unmixed.
                 Context.DepthTest = true;
                Context.DisableBlend();
                 // Points and lines are widened to 4 pixels so thin primitives are easier to hit
                 // inside the tiny pick area.
                 GL.LineWidth(4.0f);
                 
                 Context.Draw.PointSize(4);
                 Context.Draw.LineWidth(4);
              

                 // RENDER SCENE

                 selectables.RenderForSelection(Context);
                 // Matches the PushPreMultiplyProjectionMatrix above, so the camera projection is
                 // restored before returning.
                 Context.PopProjectionMatrix();
              
                 GL.Flush();

                 // Resets the overrides set before the render.
                 Context.CurrentShaderOverride = null;
                 Context.UniformsOverride = null;

              

                    UInt32 z = 0xFFFFFFFF;

                  
                    // Colour is read from the FBO's first colour attachment. Depth comes back as
                    // 32-bit unsigned integers from the same 3x3 region.
                    GL.ReadBuffer(ReadBufferMode.ColorAttachment0);
                    GL.ReadPixels<byte>(0, 0, TextureSize, TextureSize, PixelFormat.Rgba, PixelType.UnsignedByte, TextureData);
                    GL.ReadPixels<UInt32>(0, 0, TextureSize, TextureSize, PixelFormat.DepthComponent, PixelType.UnsignedInt, TextureDataDepth);

                    Context.CheckError("Selection");
                    
                    // Index 1 selects the centre pixel. Its element index is 1 * 3 + 1 = 4, which
                    // is byte offset 16 in the RGBA array.
                    int index = 1;
                    z = TextureDataDepth[index * TextureSize + index];
                    o = BitConverter.ToUInt32(TextureData, (index * TextureSize + index) * 4);
                      
                    // A non-zero value means some object covered the centre pixel.
                    if (o != 0)
                     {
                         // Normalises the integer depth to the range 0..1. For example, 0x7FFFFFFF
                         // gives about 0.5. The camera then unprojects Mouse2D to fill Mouse3D
                         // with the hit point.
                         Mouse2D.z = z / 4294967295.0;
                         camera.UnProject(ref Mouse2D, ref Mouse3D); 
                         // Maps the decoded ID back to the selectable that carries it within this
                         // pass.
                         s = selectables.GetSelectable(o);
                     }

              
                 // The FBO is unbound on both the hit and the miss path. The early returns above
                 // happen before it is ever bound.
                 FBO.UnBind();
                 
             return s;

        }



        public override RenderingGeneric.SelectablePass CreateSelectablePass()
        {
            return new RenderingGeneric.SelectablePass();
        }

    }

  



    /// <summary>
    /// OpenGL rendering context. It maps the generic state, blend, matrix, texture, shader and FBO
    /// calls onto OpenTK GL calls.
    /// </summary>
    public class GLRenderingContext : RenderingGeneric.RenderingContext
    {


        /// <summary>
        /// Text texture of 256 by 256 pixels, created in the constructor.
        /// </summary>
        public GLTextureText TextTexture;
       

        /// <summary>
        /// Public field behind DefaultShader, assigned in the constructor after Initialize.
        /// </summary>
        public RenderingGeneric.ShaderProgram defaultShader;
        public override RenderingGeneric.ShaderProgram DefaultShader
        { get { return defaultShader; } }

        RenderingGeneric.ShaderProgram spriteShader;
        public override RenderingGeneric.ShaderProgram SpriteShader
        { get { return spriteShader; } }


        protected override bool FlipY
        {
            get
            {
                return false;
            }
        }


        GLSelectionEngine selectionEngine;

        /// <summary>
        /// The construction order is: selection engine, draw primitives and text texture, then
        /// Initialize, then the shaders. No shader exists while Initialize runs.
        /// </summary>
        public GLRenderingContext (OpenTK.GLControl _viewport) : base(new GLViewport(_viewport))
        {


            

            selectionEngine = new GLSelectionEngine(this);

            draw = new GLRenderingPrimitives(this);

            TextTexture = new GLTextureText(this, "TEXT", 256, 256);


            Initialize();

            // The default program uses default_vs and default_fs. The sprite program is attached
            // below as its SPRITE variant.
            defaultShader = AddShader("default",
                 GLGeometry.Properties.Resources.default_vs,
                 GLGeometry.Properties.Resources.default_fs);

            spriteShader = AddShader("sprite",
                 GLGeometry.Properties.Resources.rsprite_vs,
                 GLGeometry.Properties.Resources.rsprite_fs);


            defaultShader.SetVariant(spriteShader, SHADERVARIANTS.SPRITE);

             // These programs are kept only in the Shaders map under their names; the value
             // AddShader returns is discarded.
             AddShader("defaultpoint",
              GLGeometry.Properties.Resources.defaultpoint_vs,
              GLGeometry.Properties.Resources.defaultpoint_fs);

              AddShader("defaultline",
              GLGeometry.Properties.Resources.defaultline_vs,
              GLGeometry.Properties.Resources.defaultline_fs);

             AddShader("phong",
              GLGeometry.Properties.Resources.default_vs,
              GLGeometry.Properties.Resources.phong_fs);

             AddShader("orennayar",
             GLGeometry.Properties.Resources.default_vs,
             GLGeometry.Properties.Resources.oren_nayar_fs);

             AddShader("cell",
             GLGeometry.Properties.Resources.default_vs,
             GLGeometry.Properties.Resources.cell_fs);

             AddShader("nolight",
            GLGeometry.Properties.Resources.default_vs,
            GLGeometry.Properties.Resources.nolight_fs);

              AddShader("falloff",
           GLGeometry.Properties.Resources.default_vs,
           GLGeometry.Properties.Resources.falloff_fs);


              AddShader("normal",
           GLGeometry.Properties.Resources.default_vs,
           GLGeometry.Properties.Resources.normal_fs);


             AddShader("depthnormal",
           GLGeometry.Properties.Resources.default_vs,
           GLGeometry.Properties.Resources.depthnormal_fs);

             AddShader("selection",
        GLGeometry.Properties.Resources.default_vs,
        GLGeometry.Properties.Resources.selection_fs);


            AddShader("uvcoord",
        GLGeometry.Properties.Resources.default_vs,
        GLGeometry.Properties.Resources.uvcoord_fs);


              AddShader("shadow",
      GLGeometry.Properties.Resources.default_vs,
      GLGeometry.Properties.Resources.shadow_fs);


            AddShader("shadowsoft",
     GLGeometry.Properties.Resources.default_vs,
     GLGeometry.Properties.Resources.shadowsoft_fs);

            AddShader("shadowsoftnoisy",
    GLGeometry.Properties.Resources.default_vs,
    GLGeometry.Properties.Resources.shadowsoftnoisy_fs);


             // This group and the blur programs below use trivial_vs instead of default_vs.
             AddShader("edge",
        GLGeometry.Properties.Resources.trivial_vs,
        GLGeometry.Properties.Resources.edge_fs); 


             AddShader("shadowcomposite",
       GLGeometry.Properties.Resources.trivial_vs,
       GLGeometry.Properties.Resources.shadow_composite_fs); 


              AddShader("shadowcompositecell",
       GLGeometry.Properties.Resources.trivial_vs,
       GLGeometry.Properties.Resources.shadow_composite_cell_fs); 


             AddShader("lightcomposite",
       GLGeometry.Properties.Resources.trivial_vs,
       GLGeometry.Properties.Resources.light_composite_fs);


             AddShader("edgecomposite",
       GLGeometry.Properties.Resources.trivial_vs,
       GLGeometry.Properties.Resources.edge_composite_fs);

             AddShader("blurx",
      GLGeometry.Properties.Resources.trivial_vs,
      GLGeometry.Properties.Resources.blurX_fs);

            AddShader("blury",
GLGeometry.Properties.Resources.trivial_vs,
GLGeometry.Properties.Resources.blurY_fs);

        }



        public override void Initialize()
        {
            base.Initialize();
           
        }



        public override void ViewportResized(double w, double h)
        {
            base.ViewportResized(w, h);
        }



        /// <summary>
        /// With both flags false the mask stays 0, and GL.Clear clears nothing.
        /// </summary>
        public override void Clear(bool color, bool depth)
        {
            ClearBufferMask mask = 0;
            if (color) mask |= ClearBufferMask.ColorBufferBit;
            if (depth) mask |= ClearBufferMask.DepthBufferBit;
            GL.Clear(mask);

        }

        public override void SetClearColor(double r, double g, double b, double a)
        {
            GL.ClearColor((float)r, (float)g, (float)b, (float)a);
        }



        /// <summary>
        /// The caller's array must already hold width * height floats; it is filled in place, not
        /// reallocated.
        /// </summary>
        public override void ReadDepth(int x, int y, int width, int height, ref float[] z)
        {
            GL.ReadPixels<float>(x, y, width, height, PixelFormat.DepthComponent, PixelType.Float, z);
        }



        /// <summary>
        /// The 3D texture is built to the given resolution before it is returned.
        /// </summary>
        public override RenderingGeneric.Texture3D CreateTexture3D(string _name, int _rx, int _ry, int _rz)
        {
            var texture = new GLtexture3D(this, _name);
            texture.Build(_rx, _ry, _rz);
            return texture;
        }


        public override RenderingGeneric.Texture CreateTexture2D(string _name, string _filename)
        {
            return new GLTexture(this, _name, _filename);
        }


        public RenderingGeneric.Texture CreateTexture2D(string _name, System.Drawing.Bitmap _bitmap)
        {
            return new GLTexture(this, _name, _bitmap);
        }



        public override RenderingGeneric.Texture CreateTexture2D(string _name, int _w, int _h)
        {
            return new GLTexture(this, _name, _w, _h);
        }

        /// <summary>
        /// The texture is allocated at _w by _h and then filled with one RGBA colour.
        /// </summary>
        public override RenderingGeneric.Texture CreateTexture2D(string _name, int _w, int _h, double _r, double _g, double _b, double _a)
        {

            var texture = new GLTexture(this, _name, _w, _h);
            texture.Clear(_r, _g, _b, _a);
            return texture;

        }

        /// <summary>
        /// The texture is built from caller bytes. _w and _h are passed both to the constructor and
        /// to Build.
        /// </summary>
        public override RenderingGeneric.Texture CreateTexture2D(string _name, int _w, int _h, Byte[] _data)
        {
            var texture = new GLTexture(this, _name, _w, _h);
            texture.Build(_w, _h, _data);
            return texture;
        }



        /// <summary>
        /// Creates a GL texture from the bitmap and hands it to the inherited AddTexture overload
        /// under the same name.
        /// </summary>
        public RenderingGeneric.Texture AddTexture(string _name, System.Drawing.Bitmap _bitmap)
        {
            return AddTexture(_name, CreateTexture2D(_name, _bitmap));
        }


        /// <summary>
        /// _resourceDX is not used here. Only the GL vertex and fragment sources are compiled. A
        /// program already stored under _name is replaced.
        /// </summary>
        public override RenderingGeneric.ShaderProgram CreateShader(string _name,
            string _resourceDX, string _resourceGLVS, string _resourceGLFS)
        {
            RenderingGeneric.ShaderProgram tmpprog = new GLShaderProgram(this, _name);
            tmpprog.Initialize(_resourceGLVS, _resourceGLFS);
            Shaders[_name] = tmpprog;
            return tmpprog;
        }

        /// <summary>
        /// Registers an uncompiled program under _name, replacing any earlier one. The caller must
        /// call Initialize, as AddShader and Pick do.
        /// </summary>
        public override RenderingGeneric.ShaderProgram CreateShader(string _name)
        {
            RenderingGeneric.ShaderProgram tmpprog = new GLShaderProgram(this, _name);
            Shaders[_name] = tmpprog;
            return tmpprog;
        }


        /// <summary>
        /// A null shader selects program 0. Any non-null shader must be a GLShaderProgram, because
        /// its ID is read through an as cast.
        /// </summary>
        protected override void ActivateShader(RenderingGeneric.ShaderProgram shader)
        {
            if (shader == null)
            {
                GL.UseProgram(0);
            }
            else
            {
                GL.UseProgram((shader as GLShaderProgram).ID);
            }
        }

        public override RenderingGeneric.Shader CreateFragmentShader(string _code, string _name)
        {
            return new GLFragmentShader(this, _code, _name);
        }

        public override RenderingGeneric.Shader CreateVertexShader(string _code, string _name)
        {
            return new GLVertexShader(this, _code, _name);
        }



        /// <summary>
        /// Creates and registers the program first, then compiles it from the given source strings.
        /// </summary>
        public virtual RenderingGeneric.ShaderProgram AddShader(string _name, string _vertexShader, string _fragmentshader)
        {
            var shader = CreateShader(_name);
            shader.Initialize(_vertexShader, _fragmentshader);
            return shader;
        }

        /// <summary>
        /// The two arguments are file paths. Their full contents become the shader sources for
        /// AddShader.
        /// </summary>
        public virtual RenderingGeneric.ShaderProgram AddShaderFromFile(string _name, string _vertexShader, string _fragmentshader)
        {

            var f_vs = new System.IO.StreamReader(_vertexShader);
            var f_fs = new System.IO.StreamReader(_fragmentshader);

            var shader = AddShader(_name, f_vs.ReadToEnd() , f_fs.ReadToEnd());
           
            f_vs.Close();
            f_fs.Close();

            return shader;
        }

        public override RenderingGeneric.RenderingMesh CreateRenderableMesh()
        {
            return new GLMesh();
        }


        //
        // FRAME  AND RENDER BUFFERS
        //
        public override void BindViewportFBO()
        {
            // Framebuffer 0 is the window's own buffer. The viewport is reset because rendering
            // into an FBO may have changed it.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.Viewport(0, 0, ViewWidth, ViewHeight);
        }


        /// <summary>
        /// The two overloads differ only in how many parameters they pass on to GLColorFBO.
        /// </summary>
        public override RenderingGeneric.RenderingFBO CreateFBO(int w, int h, int bcount, bool isfloat, bool interpolate)
        {
            return new GLColorFBO(this, w, h, bcount, isfloat, interpolate, null);
        }

        public override RenderingGeneric.RenderingFBO CreateFBO(int w, int h, bool interpolate)
        {
            return new GLColorFBO(this, w, h, interpolate);
        }



        //
        // GL STATES
        //

        public override bool DepthTest
        {
            // The getter asks GL directly, so it also reflects changes made by raw GL calls
            // elsewhere.
            set
            {
                if (value)
                    GL.Enable(EnableCap.DepthTest);
                else
                    GL.Disable(EnableCap.DepthTest);
            }

            get
            {
                return GL.IsEnabled(EnableCap.DepthTest);
            }
        }

        /// <summary>
        /// Write-only: there is no getter for the depth-write flag.
        /// </summary>
        public override bool DepthMask
        {
            set
            {
                if (value)
                    GL.DepthMask(true);
                else
                    GL.DepthMask(false);
            }
        }



        public override bool Lighting
        {
            set
            {
                if (value)
                    GL.Enable(EnableCap.Lighting);
                else
                    GL.Disable(EnableCap.Lighting);
            }

            get
            {
                return GL.IsEnabled(EnableCap.Lighting);
            }
        }


        public override bool Texture2D
        {
            set
            {
                if (value)
                    GL.Enable(EnableCap.Texture2D);
                else
                    GL.Disable(EnableCap.Texture2D);
            }

            get
            {
                return GL.IsEnabled(EnableCap.Texture2D);
            }
        }


        /// <summary>
        /// Colour = src + dst. Alpha = srcA * (1 - srcA) + dstA, the same alpha rule used by all
        /// four blend modes. Example: srcA 0.5 over dstA 0.3 gives 0.25 + 0.3 = 0.55.
        /// </summary>
        public override void SetAdditiveBlend()
        {
            GL.BlendEquationSeparate(BlendEquationMode.FuncAdd, BlendEquationMode.FuncAdd);
            GL.BlendFuncSeparate(BlendingFactorSrc.One, BlendingFactorDest.One, BlendingFactorSrc.OneMinusSrcAlpha, BlendingFactorDest.One);
            GL.Enable(EnableCap.Blend);
        }

        /// <summary>
        /// Reverse subtract computes dst * factor - src * factor. Here the colour is (dst - src) *
        /// (1 - srcA), while alpha still adds.
        /// </summary>
        public override void SetSubtractiveBlend()
        {
            GL.BlendEquationSeparate(BlendEquationMode.FuncReverseSubtract, BlendEquationMode.FuncAdd);
            GL.BlendFuncSeparate(BlendingFactorSrc.OneMinusSrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.OneMinusSrcAlpha, BlendingFactorDest.One);
            GL.Enable(EnableCap.Blend);
        }

        /// <summary>
        /// Colour = src * dst, since the destination factor is zero.
        /// </summary>
        public override void SetMultiplyBlend()
        {
            GL.BlendEquationSeparate(BlendEquationMode.FuncAdd, BlendEquationMode.FuncAdd);
            GL.BlendFuncSeparate(BlendingFactorSrc.DstColor, BlendingFactorDest.Zero, BlendingFactorSrc.OneMinusSrcAlpha, BlendingFactorDest.One);
            GL.Enable(EnableCap.Blend);
        }

        /// <summary>
        /// Standard alpha-over for colour: src * srcA + dst * (1 - srcA).
        /// </summary>
        public override void SetNormalBlend()
        {
           
            GL.BlendEquationSeparate(BlendEquationMode.FuncAdd, BlendEquationMode.FuncAdd);
            GL.BlendFuncSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.OneMinusSrcAlpha, BlendingFactorDest.One);
            GL.Enable(EnableCap.Blend);
        }

        public override void DisableBlend()
        {
            GL.Disable(EnableCap.Blend);
        }


        /// <summary>
        /// Both flags false turns culling off. Both true selects FrontAndBack, which culls every
        /// polygon but still lets points and lines through.
        /// </summary>
        public override void EnableFaceCulling(bool front, bool back)
        {
            if (!front && !back) { DisableFaceCulling(); return; }
            GL.Enable(EnableCap.CullFace);
            if (front && back) GL.CullFace(CullFaceMode.FrontAndBack);
            else if (front) GL.CullFace(CullFaceMode.Front);
            else GL.CullFace(CullFaceMode.Back);
        }

        public override void DisableFaceCulling()
        {
            GL.Disable(EnableCap.CullFace);
        }

        //
        // states
        //


        public override void ResetStates()
        {
            GL.Enable(EnableCap.PointSmooth);
            GL.Enable(EnableCap.LineSmooth);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Viewport(0, 0, (int)Viewport.ViewportWidth, (int)Viewport.ViewportHeight);
            GL.MatrixMode(MatrixMode.Texture);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.ActiveTexture(TextureUnit.Texture0);
            DisableFaceCulling();
            GL.Enable(EnableCap.DepthTest);


            base.ResetStates();
        }




        protected override RenderingGeneric.RenderingPass CreateRenderingPass(string name, RenderingGeneric.RenderingSwitch _switch)
        {
            return new RenderingGeneric.RenderingPass(this, name, _switch); 
        }

        /// <summary>
        /// Exposes the engine created in the constructor.
        /// </summary>
        public override RenderingGeneric.SelectionEngine SelectionEngine
        {
            get { return selectionEngine; }
        }

        GLRenderingPrimitives draw;

        public override RenderingGeneric.RenderingPrimitives Draw
        {
            get { return draw; }
        }




        //
        // Transform and matrices
        //
        protected override void UpdateProjectionMatrix()
        {
            // Loads the current projection, then switches back to modelview so later matrix calls
            // do not touch the projection.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ProjectionTransform.Current.M);
            GL.MatrixMode(MatrixMode.Modelview);
        }

        /// <summary>
        /// Scratch matrix reused on every view or model update to hold the combined view-model
        /// product.
        /// </summary>
        CMatrix viewModelMatrix = new CMatrix();

        protected override void UpdateViewMatrix()
        {
            // GL has a single modelview matrix, so a change to either the view or the model
            // transform reloads the full product.
            viewModelMatrix.Product(ViewTransform.Current, ModelTransform.Current);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadMatrix(viewModelMatrix.M);
        }

        protected override void UpdateModelMatrix()
        {
            viewModelMatrix.Product(ViewTransform.Current, ModelTransform.Current);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadMatrix(viewModelMatrix.M);
          
           
        }




    }


    /// <summary>
    /// Wrapper for one depth renderbuffer. An Id of 0 means no GL renderbuffer is allocated yet.
    /// </summary>
    public class CRenderFBO
    {
        public UInt32 Id = 0;
        public int Width;
        public int Height;


        public CRenderFBO(int w, int h)
        {
            Width = w;
            Height = h;
        }


        /// <summary>
        /// Allocates storage on the first call, then binds the renderbuffer.
        /// </summary>
        public void Bind()
        {

            BuildBuffer();
            GL.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, Id);

        }

        /// <summary>
        /// Bind makes sure a buffer exists, allocating it at the old size if needed. Storage is
        /// then redefined at the new size, and the buffer is left unbound.
        /// </summary>
        public void SetSize(int w, int h)
        {

            Bind();
           

            Width = w;
            Height = h;
            GL.RenderbufferStorage(RenderbufferTarget.RenderbufferExt, RenderbufferStorage.DepthComponent, Width, Height);
            UnBind();

        }

        /// <summary>
        /// Runs only while Id is 0, generating the GL name and allocating depth storage of Width by
        /// Height.
        /// </summary>
        void BuildBuffer()
        {
            if (Id != 0) return;
            GL.GenRenderbuffers(1, out Id);
            GL.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, Id);

            GL.RenderbufferStorage(RenderbufferTarget.RenderbufferExt, RenderbufferStorage.DepthComponent, Width, Height);
        }

        public void UnBind()
        {
            GL.BindRenderbuffer(RenderbufferTarget.RenderbufferExt,0);
        }

        /// <summary>
        /// Resetting Id to 0 means a later Bind allocates a fresh renderbuffer.
        /// </summary>
        public void Destroy()
        {
            GL.DeleteRenderbuffers(1, ref Id);
            Id = 0;
        }
    }


}
