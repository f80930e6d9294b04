/*
 * Tests the renderer-independent base classes: the matrix stack, camera projection, pass
 * sequencing, shader selection, mouse picking and 3D texture mapping. The doubles fill every
 * abstract member with no-ops or nulls, so only base-class logic runs. TestContext records the
 * last program the base activates and serves the selection engine a test assigns. TestEngine picks
 * from a per-pass table, and TestSelectable logs its mouse callbacks in order.
 */
using System.Collections.Generic;
using CGeometrica;
using RenderingGeneric;
using Xunit;

namespace Monolith.Tests.RenderingGeneric
{
    // Test doubles for the renderer side: they draw nothing and record what the base asks of them.
    class TestViewport : RenderingViewport { }

    class TestContext : RenderingContext
    {
        /// <summary>
        /// Set each time the base context activates a program, so a test can see which program
        /// would draw.
        /// </summary>
        public ShaderProgram LastActivated;
        /// <summary>
        /// Assigned after construction, because the engine itself takes the context in its
        /// constructor.
        /// </summary>
        public SelectionEngine Engine;
        public TestContext() : base(new TestViewport()) { }
        public override ShaderProgram DefaultShader => null;
        public override ShaderProgram SpriteShader => null;
        protected override bool FlipY => false;
        public override ShaderProgram CreateShader(string n, string dx, string vs, string fs) => null;
        public override ShaderProgram CreateShader(string n) => null;
        protected override void ActivateShader(ShaderProgram s) { LastActivated = s; }
        public override Shader CreateFragmentShader(string c, string n) => null;
        public override Shader CreateVertexShader(string c, string n) => null;
        public override Texture3D CreateTexture3D(string n, int x, int y, int z) => null;
        public override Texture CreateTexture2D(string n, string f) => null;
        public override Texture CreateTexture2D(string n, int w, int h) => null;
        public override Texture CreateTexture2D(string n, int w, int h, double r, double g, double b, double a) => null;
        public override Texture CreateTexture2D(string n, int w, int h, byte[] d) => null;
        public override RenderingMesh CreateRenderableMesh() => null;
        public override void BindViewportFBO() { }
        public override RenderingFBO CreateFBO(int w, int h, int c, bool f, bool i) => null;
        public override RenderingFBO CreateFBO(int w, int h, bool i) => null;
        public override void ReadDepth(int x, int y, int w, int h, ref float[] z) { }
        public override void Clear(bool c, bool d) { }
        public override void SetClearColor(double r, double g, double b, double a) { }
        public override bool DepthTest { get; set; }
        public override bool DepthMask { set { } }
        public override bool Lighting { get; set; }
        public override bool Texture2D { get; set; }
        public override void SetAdditiveBlend() { }
        public override void SetSubtractiveBlend() { }
        public override void SetMultiplyBlend() { }
        public override void SetNormalBlend() { }
        public override void DisableBlend() { }
        public override void EnableFaceCulling(bool f, bool b) { }
        public override void DisableFaceCulling() { }
        public override SelectionEngine SelectionEngine => Engine;
        public override RenderingPrimitives Draw => null;
        /// <summary>
        /// One of the few factories that returns a real object here, so AddRenderingPass builds
        /// passes that actually run their steps.
        /// </summary>
        protected override RenderingPass CreateRenderingPass(string n, RenderingSwitch s) => new RenderingPass(this, n, s);
        protected override void UpdateProjectionMatrix() { }
        protected override void UpdateViewMatrix() { }
        protected override void UpdateModelMatrix() { }
    }

    class TestShader : ShaderProgram
    {
        public TestShader(RenderingContext rc, string n) : base(rc, n) { }
        public override void Initialize(string vs, string fs) { }
        public override void Initialize(string fx) { }
        public override void Prepare() { }
        public override void Commit() { }
        public override void SetTexture(int reg, ITexture t) { }
    }

    class TestTexture3D : Texture3D
    {
        public TestTexture3D() : base(null, "t") { }
        public override TEXTUREWRAPMODE WrapMode { get; set; }
        public override void BindAt(int i) { }
        public override void FromFile(string f) { }
        public override void DestroyManaged() { }
        public override void DestroyUnManaged() { }
    }

    // Pick returns whatever the test says lies under the mouse in each pass.
    class TestEngine : SelectionEngine
    {
        /// <summary>
        /// Pass number to the selectable the test places under the mouse in that pass.
        /// </summary>
        public Dictionary<int, ISelectable> Under = new Dictionary<int, ISelectable>();
        public TestEngine(RenderingContext rc) : base(rc) { }
        public override void RenderSelectable(ISelectable s) { }
        public override SelectablePass CreateSelectablePass() => new SelectablePass();
        public override ISelectable Pick(int pass, double x, double y, double w, double h, Viewer camera)
        {
            ISelectable s;
            // Returns the preset only while it is still registered under its id in that pass. A
            // selectable removed from its pass, as after Dispose below, is therefore not picked.
            return Under.TryGetValue(pass, out s) && Selectables[pass].GetSelectable(s.SelectionID) == s ? s : null;
        }
    }

    class TestSelectable : Selectable
    {
        /// <summary>
        /// Order of mouse callbacks received, compared whole in the tests.
        /// </summary>
        public List<string> Log = new List<string>();
        public TestSelectable(RenderingContext rc, int pass) : base(rc, pass) { }
        public override void RenderForSelection(RenderingContext rc) { }
        public override void MouseEnter() { Log.Add("enter"); }
        public override void MouseLeave() { Log.Add("leave"); }
        public override void MouseClick(SelectableMouse3dEvent e) { Log.Add("click"); }
    }

    public class RenderingGenericTests
    {
        static void Near(CVector a, double x, double y, double z)
        {
            Assert.Equal(x, a.x, 6);
            Assert.Equal(y, a.y, 6);
            Assert.Equal(z, a.z, 6);
        }

        [Fact]
        public void MatrixStack_PushMultiplyAndPop_ComposeAndRestore()
        {
            var ms = new MatrixStack();
            var t = CMatrix.TranslateTransform(1, 0, 0);
            ms.Push(t);
            ms.Multiply(CMatrix.ScaleTransform(2));
            Near(t.TransformPoint(new CVector(0, 0, 0)), 1, 0, 0);   // pushed as a copy
            // The scale acts first, then the translation: (1,1,1) becomes (2,2,2) and then
            // (3,2,2).
            Near(ms.Current.TransformPoint(new CVector(1, 1, 1)), 3, 2, 2);

            ms.PushMultiply(CMatrix.TranslateTransform(0, 1, 0));
            // The new translation acts innermost: (0,0,0) goes to (0,1,0), is scaled to (0,2,0)
            // and is shifted to (1,2,0).
            Near(ms.Current.TransformPoint(new CVector(0, 0, 0)), 1, 2, 0);

            ms.Pop();
            // Popping returns to translate-after-scale, so the origin maps to (1,0,0) again.
            Near(ms.Current.TransformPoint(new CVector(0, 0, 0)), 1, 0, 0);
            ms.Pop();
            ms.Pop();   // the base entry stays, as identity
            Near(ms.Current.TransformPoint(new CVector(5, 6, 7)), 5, 6, 7);
        }

        [Fact]
        public void Viewer_ProjectsToScreenAndBack_AsItsMatricesDo()
        {
            var cam = new Viewer(null) { Width = 800, Height = 600, Tpoint = new CVector(1, 2, 3), Distance = 10, AngleXY = 0.3, AngleZ = 0.4 };
            CVector s = new CVector(), target = cam.Tpoint;
            cam.Project(ref s, ref target);
            // The target lands at the centre of the 800 by 600 screen, with depth between 0 and 1.
            Near(new CVector(s.x, s.y, 0), 400, 300, 0);
            Assert.InRange(s.z, 0.0, 1.0);

            // Right of and above the target on screen means right and up in the picture.
            CVector w = cam.Tpoint + cam.VX * 0.5 + cam.VY * 0.25 + cam.VZ * 1.5;
            cam.Project(ref s, ref w);
            Assert.True(s.x > 400 && s.y > 300);

            // The matrix handed to the renderer puts the point at the same place.
            double[] m = cam.PVMatrix.M;
            // M is read column-major: row one of the matrix is at indices 0, 4, 8 and 12. After
            // the divide by w, clip x and y in -1..1 map to pixels and z maps to 0..1.
            double cx = m[0] * w.x + m[4] * w.y + m[8] * w.z + m[12];
            double cy = m[1] * w.x + m[5] * w.y + m[9] * w.z + m[13];
            double cz = m[2] * w.x + m[6] * w.y + m[10] * w.z + m[14];
            double cw = m[3] * w.x + m[7] * w.y + m[11] * w.z + m[15];
            Near(s, (cx / cw + 1) * 400, (cy / cw + 1) * 300, (cz / cw + 1) * 0.5);

            CVector back = new CVector();
            cam.UnProject(ref s, ref back);
            // UnProject inverts Project, depth included, and gives back the original world point.
            Near(back, w.x, w.y, w.z);
        }

        [Fact]
        public void RunRenderingPasses_RunsActivePassesInOrder_SkipsSwitchedOffStepsAndStopsAtHalt()
        {
            var rc = new TestContext();
            var log = new List<string>();
            var off = new RenderingSwitch { IsActive = false };
            // Builds a step delegate that logs its label and reports OK.
            RenderingStep.PassDelegate say(string s) => p => { log.Add(s); return RenderingStep.PASSCODES.OK; };

            rc.AddRenderingPass("a").Execute(say("a"));
            rc.AddRenderingPass("b", off).Execute(say("b"));
            // Pass c runs "c", then a step gated by the off switch, then a Halt that keeps "c
            // halted" from ever running.
            rc.AddRenderingPass("c").Execute(say("c")).Execute(say("c off"), off).Halt().Execute(say("c halted"));
            rc.RunRenderingPasses();
            Assert.Equal(new[] { "a", "c" }, log);

            off.IsActive = true;
            log.Clear();
            rc.RunRenderingPasses();
            // With the switch on, pass b and the gated step run, but the Halt still stops pass c.
            Assert.Equal(new[] { "a", "b", "c", "c off" }, log);
        }

        [Fact]
        public void UseShader_OverrideAndVariantPickTheDrawingProgram_AndLiftCleanly()
        {
            var rc = new TestContext();
            var a = new TestShader(rc, "a");
            var aSprite = new TestShader(rc, "a sprite");
            // aSprite is registered as a's SPRITE variant.
            a.SetVariant(aSprite, SHADERVARIANTS.SPRITE);
            var o = new TestShader(rc, "override");

            rc.UseShader(a);
            rc.ShaderVariant = SHADERVARIANTS.SPRITE;
            // Changing the variant while a is in use activates its sprite variant at once.
            Assert.Same(aSprite, rc.LastActivated);

            rc.CurrentShaderOverride = o;
            rc.UseShader(rc.CurrentShaderVariant);   // what a mesh does before drawing
            // An override takes precedence over the shader and its variant.
            Assert.Same(o, rc.LastActivated);

            rc.CurrentShaderOverride = null;
            Assert.Same(a, rc.CurrentShader);
            // Clearing the override keeps a as the current shader and reactivates its sprite
            // variant, because the variant is still SPRITE.
            Assert.Same(aSprite, rc.LastActivated);

            rc.ShaderVariant = SHADERVARIANTS.NORMAL;
            rc.PushShader(o);
            rc.PopShader();
            // Popping restores a, which now draws as itself because the variant is back to NORMAL.
            Assert.Same(a, rc.LastActivated);
        }

        [Fact]
        public void SelectionEngine_PicksLowerPassFirst_ClicksOnPressAndRelease_ForgetsDisposed()
        {
            var rc = new TestContext();
            var engine = new TestEngine(rc);
            rc.Engine = engine;
            var back = new TestSelectable(rc, 2);
            var front = new TestSelectable(rc, 1);
            // Each selectable gets a nonzero id that no other selectable shares.
            Assert.NotEqual(0u, front.SelectionID);
            Assert.NotEqual(front.SelectionID, back.SelectionID);

            engine.Under[1] = front;
            engine.Under[2] = back;
            var cam = new Viewer(rc);
            engine.SUpdatePick(10, 10, 3, 3, cam);
            // Both passes have something under the mouse, and pass 1 wins.
            Assert.True(front.IsUnderMouse && front.IsMouseOver);

            var e = new ViewportMouseEventArgs(new CVector2(10, 10), new CVector2(10, 10), ViewportMouseEventArgs.BUTTON.Left);
            engine.SMouseDown(e, cam);
            engine.SMouseUp(e, cam);
            // Enter comes from the pick alone, and the click is reported only after both press and
            // release.
            Assert.Equal(new[] { "enter", "click" }, front.Log);

            front.Dispose();
            // Disposing the hovered selectable sends it a leave.
            Assert.Equal(new[] { "enter", "click", "leave" }, front.Log);
            engine.SUpdatePick(10, 10, 3, 3, cam);
            // The next pick skips the disposed selectable and falls through to the one in pass 2.
            Assert.Same(back, engine.MouseOver);
        }

        [Fact]
        public void Texture3D_MapsBoxOntoUnitCube_AndValuesOntoBytes()
        {
            var tex = new TestTexture3D();
            CMatrix m = tex.GetSpatialTextureMatrix(new CVector(2, 0, -1), new CVector(6, 4, 1));
            Near(m.TransformPoint(new CVector(2, 0, -1)), 0, 0, 0);
            // The box from (2,0,-1) to (6,4,1) maps onto the unit cube: (4,1,0) gives (2/4, 1/4,
            // 1/2).
            Near(m.TransformPoint(new CVector(4, 1, 0)), 0.5, 0.25, 0.5);
            Near(m.TransformPoint(new CVector(6, 4, 1)), 1, 1, 1);

            tex.Build(new double[] { -1, 4, 20 }, 3, 1, 1, 7, 8, 9, 0, 10);
            // Each texel takes four bytes: the value scaled from the range 0..10 to 0..255 and
            // clamped (-1 to 0, 4 to 102, 20 to 255), followed by 7, 8 and 9 as given.
            Assert.Equal(new byte[] { 0, 7, 8, 9, 102, 7, 8, 9, 255, 7, 8, 9 }, tex.TextureData);
        }
    }
}
