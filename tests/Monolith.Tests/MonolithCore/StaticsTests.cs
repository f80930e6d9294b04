using System;
using System.Threading;
using System.Windows.Forms;
using CGeometrica;
using GLGeometry;
using MonolithCore;
using OpenTK;
using OpenTK.Graphics;
using RenderingGeneric;
using SyneRia;
using Xunit;

namespace Monolith.Tests.MonolithCore
{
    /// <summary>
    /// The renderer the field generators and render meshes are made with: a GL context on a small
    /// form under Xvfb, made once.
    /// </summary>
    static class TestContext
    {
        static Form form;
        static GLControl gl;
        static RenderingContext rc;

        /// <summary>
        /// One GL context for these tests, made the current one again each time (other tests set their own).
        /// </summary>
        public static RenderingContext Get()
        {
            if (rc == null)
            {
                form = new Form();
                gl = new GLControl(new GraphicsMode(32, 24)) { Width = 32, Height = 32 };
                form.Controls.Add(gl);
                form.Show();
                Application.DoEvents();
                rc = new GLRenderingContext(gl);
            }
            gl.MakeCurrent();
            // The workers' completion comes back through the calling thread's context: a queue
            // that Wait runs on this thread, as the program's UI loop would.
            SynchronizationContext.SetSynchronizationContext(pump);
            RenderingContext.TheContext = rc;
            return rc;
        }

        /// <summary>
        /// Lets the UI thread run the workers' completion while waiting.
        /// </summary>
        public static bool Wait(WaitHandle h)
        {
            DateTime t0 = DateTime.Now;
            while (!h.WaitOne(10))
            {
                if ((DateTime.Now - t0).TotalSeconds > 60) return false;
                pump.RunQueued();
                Application.DoEvents();
            }
            return true;
        }

        static readonly QueueContext pump = new QueueContext();

        class QueueContext : SynchronizationContext
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<Action> queue = new System.Collections.Concurrent.ConcurrentQueue<Action>();
            public override void Post(SendOrPostCallback d, object state) { queue.Enqueue(() => d(state)); }
            public override SynchronizationContext CreateCopy() { return this; }
            public void RunQueued() { Action a; while (queue.TryDequeue(out a)) a(); }
        }
    }

    /// <summary>
    /// Load and support regions selecting the nodes with x (inches) in [X0, X1]; the geometry
    /// objects the UI gives a generator cannot load under Mono, so the region is given here.
    /// </summary>
    class LoadSlab : MLStatLoadGenerator
    {
        double x0, x1;
        public LoadSlab(MLStatica s, double _x0, double _x1) : base(s) { x0 = _x0; x1 = _x1; }
        public override double ApplicationStrengthAt(CVector p) { return p.x >= x0 && p.x <= x1 ? 1 : 0; }
    }

    class SupportSlab : MLStatSupportGenerator
    {
        double x0, x1;
        public SupportSlab(MLStatica s, double _x0, double _x1) : base(s) { x0 = _x0; x1 = _x1; }
        public override double ApplicationStrengthAt(CVector p) { return p.x >= x0 && p.x <= x1 ? 1 : 0; }
    }

    /// <summary>
    /// Static analysis of a voxel block: load cases, supports and loads applied through their
    /// generators and solved by SyneRia's StatSystem3D.
    /// </summary>
    public class StaticsTests
    {
        /// <summary>
        /// The default block spans -1..1 inch on each axis, 4 cubes along each; clamped at x = -1,
        /// 1 kN down on the x = +1 face.
        /// </summary>
        internal static MLStatica Block()
        {
            TestContext.Get();
            var st = new MLStatica();
            st.MaxResolution = 4;
            MLStatLoadCase lc = st.LoadCases.CurrentLoadCase;
            var load = new LoadSlab(st, 0.9, 1.1);
            load.Load = new CVector(0, 0, -1000);
            lc.Loads.AddGenerator(load);
            lc.Supports.AddGenerator(new SupportSlab(st, -1.1, -0.9));
            return st;
        }

        [Fact]
        public void Analysis_BlockClampedAtOneEndLoadedAtTheOther_SolvesThroughStatSystem()
        {
            MLStatica st = Block();
            Assert.Equal(64, st.StatSystem.Cubes.Count);

            var done = new ManualResetEvent(false);
            st.PropertyChanged += (s, e) => { if (e.PropertyName == "MaxDeflection") done.Set(); };
            st.AnalyzeCurrent();
            Assert.True(TestContext.Wait(done));
            Assert.False(st.Working);

            // the load is spread over the 25 nodes of the x = +1 face, the supports hold x = -1
            double fz = 0;
            foreach (StatNode3D n in st.StatSystem.Nodes.Values)
            {
                fz += n.AppliedLoad.z;
                bool clamped = Math.Abs(n.p.x - (-0.0254)) < 1e-9;
                Assert.Equal(clamped, n.SupportType == BOUNDARYCONDITIONS.ALL);
                if (clamped) Assert.Equal(0.0, n.u.Length);
            }
            Assert.Equal(-1000, fz, 9);

            // 2 in block, E = 1 GPa, 1 kN: about 0.15 mm, largest at the loaded end, bending
            // stress largest at the clamped end
            Assert.Equal(st.StatSystem.MaxDeflection, st.MaxDeflection);
            Assert.InRange(st.MaxDeflectionMM, 0.1, 0.2);
            Assert.Equal(1.0, st.MaxDeflectionPoint.x, 9);
            Assert.Equal(-1.0, st.MaxStressPoint.x, 9);
            Assert.True(st.MinStress <= st.MedianStress && st.MedianStress <= st.MaxStress && st.MaxStress > 0);
            Assert.Equal(st.MaxStress, Max(st.ResultsImage.GetChannel(MLStatica.VONMISESCHANNEL).Data));
        }

        [Fact]
        public void Optimization_MovesDensitiesTowardsTheTargetWithinTheStepLimit()
        {
            MLStatica st = Block();
            st.TargetPercentage = 0.5;

            var done = new ManualResetEvent(false);
            st.PropertyChanged += (s, e) => { if (e.PropertyName == "Working" && !st.Working) done.Set(); };
            st.OptimizeShape(2);
            Assert.True(TestContext.Wait(done));

            // two steps of at most 0.1 each from the solid 1.0
            double sum = 0;
            foreach (StatCube c in st.StatSystem.Cubes.Values) sum += c.Density;
            Assert.Equal(0.8, sum / st.StatSystem.Cubes.Count, 6);
            // the results images follow: densities and the stresses of the final solve
            Assert.Equal(0.8, Max(st.ResultsImage.GetChannel(MLStatica.DENSITYCHANNEL).Data), 6);
            Assert.True(st.MaxStress > 0);
        }

        [Fact]
        public void RemovingTheCurrentLoadCase_LeavesNoCaseAndNoLoads()
        {
            MLStatica st = Block();
            st.LoadCases.RemoveLoadCase(st.LoadCases.CurrentLoadCase);
            st.UpdateLoads();

            Assert.Null(st.LoadCases.CurrentLoadCase);
            foreach (StatNode3D n in st.StatSystem.Nodes.Values)
                Assert.Equal(0.0, n.AppliedLoad.Length);
        }

        [Fact]
        public void Render_LeavesTheCallersModelMatrix()
        {
            MLStatica st = Block();
            // the volume is left out: its 3D textures are freed by a finalizer that has no GL context
            st.VolumeSprite.IsVisible = false;
            RenderingContext rc = TestContext.Get();
            var m = new CMatrix();
            m.SetTranslation(1, 2, 3);
            rc.PushModelMatrix(m);
            st.Render(rc);
            Assert.Equal(new CVector(1, 2, 3).ToString(), rc.ModelTransform.Current.Translation.ToString());
            rc.PopModelMatrix();
        }

        [Fact]
        public void Materials_MixByTheStrengthGraph()
        {
            var m = new MLStatBiMaterial();
            // linear graph: half of each, 1 and 4 GPa
            Assert.Equal(2.5e9, m.MaterialAtMix(0.5).Em, 3);
            m.StrengthGraph.ControlPoints[1].Y = 0.2;
            Assert.Equal(0.2 * 1e9 + 0.8 * 4e9, m.MaterialAtMix(0.5).Em, 3);
            Assert.Equal(0.6 * 1e9 + 0.4 * 4e9, m.MaterialAtMix(0.75).Em, 3);

            // a cube's ratio counts material 1
            var c = new StatCube(new StatSystem3D()) { inputMaterialRatio = 1.0 };
            m.Apply(c);
            Assert.Equal(4e9, c.MatElasticModulus, 3);
        }

        static double Max(double[] d)
        {
            double m = double.MinValue;
            foreach (double x in d) m = Math.Max(m, x);
            return m;
        }
    }
}
