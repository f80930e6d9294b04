/*
 * Tests of GLRenderingContext on a real GLControl. Each test opens a Form, calls Open to show the
 * control and make its context current, draws through rc, and reads results straight back with
 * GL.ReadPixels or GL.GetTexImage. Most drawing goes into an FBO between Bind(true) and UnBind,
 * with identity view and projection matrices pushed so vertex coordinates are clip coordinates.
 * The flat shader pair FlatVS/FlatFS paints one uniform colour. The using block disposes the form,
 * and with it the context, at the end of each test.
 */
using System;
using System.Windows.Forms;
using CGeometrica;
using GLGeometry;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using RenderingGeneric;
using Xunit;

namespace Monolith.Tests.GLGeometry
{
    /// <summary>
    /// The OpenGL renderer on a GLControl in a form, on Mesa under Xvfb.
    /// </summary>
    public class GLRenderingContextTests
    {
        /// <summary>
        /// Shows a form holding a square GLControl, 32 by 32 unless given, and builds the context on
        /// it, as MonoForm does.
        /// </summary>
        static GLRenderingContext Open(Form f, int size = 32)
        {
            // Mode (32, 24) asks for 32-bit colour and a 24-bit depth buffer; the depth read-back
            // and the depth-tested draw below need the depth buffer.
            var gl = new GLControl(new GraphicsMode(32, 24)) { Width = size, Height = size };
            f.Controls.Add(gl);
            f.Show();
            // Pumping messages lets the shown form create the control's window before its context
            // is made current.
            Application.DoEvents();
            // The context is made current before the constructor runs, because the constructor
            // builds the shader library with GL calls.
            gl.MakeCurrent();
            return new GLRenderingContext(gl);
        }

        /// <summary>
        /// Reads one RGBA pixel as four bytes from the bound read framebuffer. GL counts y from the
        /// bottom row.
        /// </summary>
        static byte[] Pixel(int x, int y)
        {
            byte[] p = new byte[4];
            GL.ReadPixels(x, y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, p);
            return p;
        }

        [Fact]
        public void Frame_ClearedToAColour_ReadsBackThatColourAndTheFarDepth()
        {
            using (var f = new Form())
            {
                var rc = Open(f);
                // The constructor built the whole shader library from the resources.
                foreach (var s in rc.Shaders.Values)
                {
                    int linked;
                    // The cast exposes the GL program id. A LinkStatus of 1 means linked; the
                    // failure message carries the shader's debug text.
                    GL.GetProgram(((GLShaderProgram)s).ID, GetProgramParameterName.LinkStatus, out linked);
                    Assert.True(linked == 1, s.Name + ": " + s.ShaderDebug);
                }

                rc.SetClearColor(1, 0, 0, 1);
                Assert.True(rc.BeginRendering());
                rc.Clear(true, true);
                float[] z = new float[1];
                // Clearing depth should leave the far value 1 everywhere, which the first
                // assertion checks.
                rc.ReadDepth(16, 16, 1, 1, ref z);
                byte[] p = Pixel(16, 16);
                rc.EndRendering();

                Assert.Equal(1f, z[0]);
                // A clear colour of (1, 0, 0, 1) reads back as the bytes 255, 0, 0, 255.
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, p);
            }
        }

        [Fact]
        public void RunRenderingPasses_OffscreenPassFor40Frames_LeavesTheViewportBoundAndDrawable()
        {
            using (var f = new Form())
            {
                var rc = Open(f, 64);
                // The pass draws into a 32 by 32 offscreen target and clears it to blue each
                // frame.
                rc.AddRenderingPass("offscreen").SetTarget(rc.CreateFBO(32, 32, false)).ClearColor(0, 0, 1, 1).Clear();
                // Each Bind of the target pushes the viewport; 40 frames overflow GL's attribute
                // stack unless every one is popped.
                for (int i = 0; i < 40; i++)
                {
                    rc.ScheduleRedraw();
                    Assert.True(rc.BeginRendering());
                    rc.RunRenderingPasses();
                    rc.EndRendering();
                }

                // Binding 0 means the default framebuffer is bound again after the passes.
                Assert.Equal(0, GL.GetInteger(GetPName.FramebufferBinding));
                rc.SetClearColor(1, 0, 0, 1);
                rc.Clear(true, true);
                // (63, 63) is the last pixel of the 64 by 64 control, outside the 32 by 32 target
                // size.
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, Pixel(63, 63));
            }
        }

        /// <summary>
        /// Transforms aVertex by the model matrix, then by the combined projection-view matrix.
        /// </summary>
        const string FlatVS =
            "#version 110\n" +
            "attribute vec3 aVertex;\n" +
            "uniform mat4 uMMatrix4;\n" +
            "uniform mat4 uPVMatrix4;\n" +
            "void main() { gl_Position = uPVMatrix4 * (uMMatrix4 * vec4(aVertex, 1.0)); }\n";

        /// <summary>
        /// Paints every fragment in uColor, the colour the Draw.Color calls are expected to set.
        /// </summary>
        const string FlatFS =
            "#version 110\n" +
            "uniform vec4 uColor;\n" +
            "void main() { gl_FragColor = uColor; }\n";

        [Fact]
        public void Shaders_DrawAQuadAndAPointIntoAnFBO_OnlyWhereTheyLie()
        {
            using (var f = new Form())
            {
                var rc = Open(f);
                RenderingFBO fbo = rc.CreateFBO(8, 8, false);
                ShaderProgram flat = rc.CreateShader("flat");
                flat.Initialize(FlatVS, FlatFS);
                // uColor is used in the fragment shader, so it should be an active uniform after
                // linking.
                Assert.True(flat.Uniforms.ContainsKey("uColor"), flat.ShaderDebug);

                fbo.Bind(true);
                rc.SetClearColor(0, 0, 0, 1);
                rc.Clear(true, true);
                // With depth testing off, draw order alone decides what covers what.
                rc.DepthTest = false;
                // Identity view and projection: the quad is given in clip coordinates.
                rc.PushViewMatrix(new CMatrix());
                rc.PushProjectionMatrix(new CMatrix());
                rc.PushShader(flat);
                rc.Draw.Color(0.0, 1.0, 0.0, 1.0);
                // Clip x from -1 to 0 is the left half of the 8-pixel target, columns 0 to 3.
                rc.Draw.Quad(new CVector(-1, -1, 0), new CVector(0, -1, 0), new CVector(0, 1, 0), new CVector(-1, 1, 0));
                // A point is a sprite: the quad mesh drawn by the sprite shader with the point
                // texture, here a square of side 0.5 around (0.5, 0).
                rc.Draw.Color(1.0, 0.0, 0.0, 1.0);
                rc.Draw.PointSize(0.5);
                // The sprite spans clip x 0.25 to 0.75 and y -0.25 to 0.25. On 8 pixels that is
                // columns 5 and 6 and rows 3 and 4.
                rc.Draw.Point(0.5, 0.0, 0.0);
                // The pixel centre of (1, 4) lies in the quad, (5, 4) lies in the point, and (4,
                // 4) sits at clip x 0.125, which is in neither.
                byte[] quad = Pixel(1, 4);
                byte[] point = Pixel(5, 4);
                byte[] clear = Pixel(4, 4);
                rc.PopShader();
                fbo.UnBind();

                Assert.Equal(new byte[] { 0, 255, 0, 255 }, quad);
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, point);
                Assert.Equal(new byte[] { 0, 0, 0, 255 }, clear);
            }
        }

        [Fact]
        public void AddBlurCapacity_GrowingTheBlurTarget_DrawsWithDepthTestOverTheNewSize()
        {
            using (var f = new Form())
            {
                var rc = Open(f);
                // The second call asks for more room than the first. The target must grow to at
                // least 16 by 16 for the pixel read below to lie on it.
                rc.AddBlurCapacity(8, 8);
                rc.AddBlurCapacity(16, 16);
                RenderingFBO fbo = rc.BlurFBO;
                ShaderProgram flat = rc.CreateShader("flat");
                flat.Initialize(FlatVS, FlatFS);

                fbo.Bind(true);
                rc.SetClearColor(0, 0, 0, 1);
                rc.Clear(true, true);
                // Depth testing is on: the cleared far depth lets the quad at z = 0 pass, but only
                // if the grown target has depth storage of the new size.
                rc.DepthTest = true;
                rc.PushViewMatrix(new CMatrix());
                rc.PushProjectionMatrix(new CMatrix());
                rc.PushShader(flat);
                rc.Draw.Color(0.0, 1.0, 0.0, 1.0);
                rc.Draw.Quad(new CVector(-1, -1, 0), new CVector(1, -1, 0), new CVector(1, 1, 0), new CVector(-1, 1, 0));
                // (12, 12) lies outside the first 8 by 8 size.
                byte[] p = Pixel(12, 12);
                rc.PopShader();
                fbo.UnBind();

                Assert.Equal(new byte[] { 0, 255, 0, 255 }, p);
            }
        }

        [Fact]
        public void SetNormalBlend_QuadAtThreeQuartersAlphaOverBlack_ShowsThreeQuartersOfItsColour()
        {
            using (var f = new Form())
            {
                var rc = Open(f);
                RenderingFBO fbo = rc.CreateFBO(8, 8, false);
                ShaderProgram flat = rc.CreateShader("flat");
                flat.Initialize(FlatVS, FlatFS);

                fbo.Bind(true);
                rc.SetClearColor(0, 0, 0, 1);
                rc.Clear(true, true);
                rc.DepthTest = false;
                // Under source-alpha blending, green over black gives 0.75 times 255, that is
                // 191.25, so the assertion allows 190 to 192 for rounding.
                rc.SetNormalBlend();
                rc.PushViewMatrix(new CMatrix());
                rc.PushProjectionMatrix(new CMatrix());
                rc.PushShader(flat);
                rc.Draw.Color(0.0, 1.0, 0.0, 0.75);
                rc.Draw.Quad(new CVector(-1, -1, 0), new CVector(1, -1, 0), new CVector(1, 1, 0), new CVector(-1, 1, 0));
                byte[] p = Pixel(4, 4);
                rc.PopShader();
                fbo.UnBind();

                Assert.Equal(0, p[0]);
                Assert.InRange(p[1], 190, 192);
            }
        }

        /// <summary>
        /// A square of side 2 in the x = 0 plane, around the origin the viewport camera looks at.
        /// </summary>
        class Square : Selectable
        {
            public Square(RenderingContext rc) : base(rc, 0) { }

            public override void RenderForSelection(RenderingContext rc)
            {
                // The corners at plus and minus 1 in y and z make the side-2 square.
                rc.Draw.Quad(new CVector(0, -1, -1), new CVector(0, 1, -1), new CVector(0, 1, 1), new CVector(0, -1, 1));
            }
        }

        [Fact]
        public void SelectionEngine_PicksTheSelectableUnderTheMouse_AndNothingBesideIt()
        {
            using (var f = new Form())
            {
                var rc = Open(f);
                var square = new Square(rc);
                SelectionEngine engine = rc.SelectionEngine;

                // A 3 by 3 pick window at (16, 16), the centre of the 32 by 32 control, looks
                // straight at the square's centre, so the picked point should lie near the origin.
                engine.SUpdatePick(16, 16, 3, 3, rc.ViewportCamera);
                Assert.Same(square, engine.MouseOver);
                Assert.True(engine.Mouse3D.Length < 0.01, "picked point " + engine.Mouse3D.x + ", " + engine.Mouse3D.y + ", " + engine.Mouse3D.z);
                // The pick window is taken off the projection again.
                Assert.Equal(rc.ViewportCamera.ProjectionMatrix.M, rc.ProjectionTransform.Current.M);

                // A second pick reuses the selection buffer and shaders.
                engine.SUpdatePick(2, 2, 3, 3, rc.ViewportCamera);
                // (2, 2) is near the corner of the control, beside the square, so nothing should
                // be picked.
                Assert.Null(engine.MouseOver);
            }
        }

        [Fact]
        public void Texture3D_UploadsVoxelData_ThatReadsBackTheSame()
        {
            using (var f = new Form())
            {
                var rc = Open(f);
                // Disposed in the test: the GL texture can only be deleted while the context lives.
                using (Texture3D t = rc.CreateTexture3D("voxels", 4, 3, 2))
                {
                    // The read-back buffer holds 4 bytes per voxel, and the arrays are compared
                    // whole, so TextureData is expected to be 4 * 3 * 2 * 4 bytes long. The byte
                    // cast wraps: i = 37 gives 259, stored as 3.
                    for (int i = 0; i < t.TextureData.Length; i++)
                        t.TextureData[i] = (byte)(i * 7);
                    // The data is flagged as changed before binding. GetTexImage then reads the 3D
                    // texture bound by BindAt.
                    t.NeedUpdate = true;
                    t.BindAt(1);

                    byte[] back = new byte[4 * 3 * 2 * 4];
                    GL.GetTexImage(TextureTarget.Texture3D, 0, PixelFormat.Rgba, PixelType.UnsignedByte, back);
                    Assert.Equal(t.TextureData, back);
                }
            }
        }
    }
}
