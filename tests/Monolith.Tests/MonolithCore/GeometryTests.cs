using System;
using CGeometrica;
using MonolithCore;
using RenderingGeneric;
using Monolith.Tests.RenderingGeneric;
using Xunit;
using DrawlessContext = Monolith.Tests.RenderingGeneric.TestContext;

namespace Monolith.Tests.MonolithCore
{
    /// <summary>
    /// Geometry objects, gizmos and their grips on a rendering context that draws nothing; the
    /// selection engine hands the mouse to them as the viewer does. The program's context is put
    /// back after each test.
    /// </summary>
    public class GeometryTests : IDisposable
    {
        readonly RenderingContext saved = RenderingContext.TheContext;

        public void Dispose()
        {
            RenderingContext.TheContext = saved;
        }

        static DrawlessContext Context()
        {
            var rc = new DrawlessContext();
            rc.Engine = new TestEngine(rc);
            return rc;
        }

        /// <summary>
        /// The k-th grip an object made, found as the selection engine finds it: grips are
        /// registered right after their owner, one pass below it unless given another.
        /// </summary>
        static CManipulator Grip(DrawlessContext rc, Selectable owner, int k, int pass)
        {
            return rc.Engine.Selectables[pass].GetSelectable(owner.SelectionID + (uint)k + 1) as CManipulator;
        }

        static void Near(CVector a, double x, double y, double z)
        {
            Assert.Equal(x, a.x, 6);
            Assert.Equal(y, a.y, 6);
            Assert.Equal(z, a.z, 6);
        }

        /// <summary>
        /// A left press on target at screen point from, with press3d as the picked point, then a
        /// move to screen point to and the release, all through the selection engine.
        /// </summary>
        static void DragOnScreen(DrawlessContext rc, ISelectable target, CVector press3d, CVector2 from, CVector2 to)
        {
            Viewer cam = rc.ViewportCamera;
            rc.Engine.MouseOver = target;
            rc.Engine.Mouse3D = press3d;
            rc.Engine.SMouseDown(new ViewportMouseEventArgs(from, from, ViewportMouseEventArgs.BUTTON.LEFT), cam);
            rc.Engine.SMouseMove(new ViewportMouseEventArgs(to, to, ViewportMouseEventArgs.BUTTON.LEFT), cam);
            rc.Engine.SMouseUp(new ViewportMouseEventArgs(to, to, ViewportMouseEventArgs.BUTTON.LEFT), cam);
        }

        /// <summary>
        /// Camera looking straight down on the origin over a 200 by 200 viewport.
        /// </summary>
        static Viewer TopCamera(DrawlessContext rc)
        {
            Viewer cam = rc.ViewportCamera;
            cam.Width = 200;
            cam.Height = 200;
            cam.Tpoint = new CVector(0, 0, 0);
            cam.Distance = 10;
            cam.AngleXY = 0;
            cam.AngleZ = Math.PI / 2;
            return cam;
        }

        static CVector2 Screen(Viewer cam, CVector world)
        {
            CVector s = new CVector();
            cam.Project(ref s, ref world);
            return new CVector2(s.x, s.y);
        }

        [Fact, Trait("Native", "Rhino3dm")]
        public void Box4P_FromFourPoints_SquaresItsEdges_AndMeasuresInsideAndOutside()
        {
            Context();
            var box = new CGeometryObjectBox4P();
            box.P0 = new CVector(0, 0, 0);
            box.P1 = new CVector(2, 0, 0);
            box.P2 = new CVector(1, 3, 0);
            box.P3 = new CVector(1, 1, 4);

            // The grips are held square to P1 - P0 and to the base plane.
            Near(box.P2, 0, 3, 0);
            Near(box.P3, 0, 0, 4);

            Assert.True(box.IsInside(new CVector(1, 1, 1)));
            Assert.False(box.IsInside(new CVector(1, 1, 4.5)));
            Assert.Equal(1.0, box.Distance(new CVector(1, 1, 5)), 9);
            // Inside, the nearest face is x = 2, half a unit away.
            Assert.Equal(-0.5, box.Distance(new CVector(1.5, 1.5, 2)), 9);

            var q = new CGeometryDistanceQuery { p = new CVector(1, 1, 1) };
            box.DistanceQuery(q);
            Assert.Equal(0.25, q.t, 9);
        }

        [Fact, Trait("Native", "Rhino3dm")]
        public void Circle3P_ThroughThreePoints_IsTheirCircumcircle()
        {
            Context();
            var c = new CGeometryObjectCircle3P();
            c.P0 = new CVector(0, 0, 0);
            c.P1 = new CVector(2, 0, 0);
            c.P2 = new CVector(0, 2, 0);

            // Centre (1, 1, 0), radius sqrt(2).
            Near(c.Plane.Origin, 1, 1, 0);
            Assert.Equal(2 - Math.Sqrt(2), c.Distance(new CVector(3, 1, 0)), 9);
            Assert.Equal(Math.Sqrt(2), c.Distance(new CVector(1, 1, 0)), 9);

            // t runs round the circle from P1; (3, 1, 0) lies an eighth of a turn on.
            var q = new CGeometryDistanceQuery { p = new CVector(3, 1, 0) };
            c.DistanceQuery(q);
            Near(q.cp, 1 + Math.Sqrt(2), 1, 0);
            Assert.Equal(0.125, q.t, 9);
        }

        [Fact, Trait("Native", "Rhino3dm")]
        public void Plane3P_ThroughThreePoints_MeasuresFromTheirPlane_SignedAsHalfSpace()
        {
            Context();
            var pl = new CGeometryObjectPlane3P();
            pl.P0 = new CVector(0, 0, 0);
            pl.P1 = new CVector(3, 0, 0);
            pl.P2 = new CVector(0, 3, 0);

            Near(pl.Plane.Origin, 1, 1, 0);
            Near(pl.ClosestPoint(new CVector(5, 5, 2)), 5, 5, 0);
            Assert.Equal(2.0, pl.Distance(new CVector(5, 5, -2)), 9);
            Assert.False(pl.IsInside(new CVector(0, 0, -1)));

            pl.IsHalfSpaceSolid = true;
            Assert.Equal(-1.0, pl.Distance(new CVector(0, 0, -1)), 9);
            Assert.True(pl.IsInside(new CVector(0, 0, -1)));
        }

        [Fact, Trait("Native", "Rhino3dm")]
        public void Nurbs_ClosestPoint_LiesOnTheCurve_AndFollowsAMovedGrip()
        {
            var rc = Context();
            var n = new CGeometryObjectNURBS();
            n.IsClosed = false;
            n.RemoveControlPoint(Grip(rc, n, 4, 0));
            n.RemoveControlPoint(Grip(rc, n, 3, 0));
            n.RemoveControlPoint(Grip(rc, n, 2, 0));
            // Two points: a straight line of degree 1 from (-0.5, 0, 0) to (0, 0, 0.5).
            var q = new CGeometryDistanceQuery { p = new CVector(0, 0, 0) };
            n.DistanceQuery(q);
            Near(q.cp, -0.25, 0, 0.25);
            Assert.Equal(Math.Sqrt(0.125), q.d, 6);
            Assert.Equal(0.5, q.t, 6);

            // Moving a grip moves the curve.
            Grip(rc, n, 1, 0).OffsetLocal = new CVector(0.5, 0, 0);
            Assert.Equal(0.0, n.Distance(new CVector(0.25, 0, 0)), 6);
        }

        [Fact, Trait("Native", "Rhino3dm")]
        public void DraggingABox_MovesBothCornerGripsAlongTheDragPlane()
        {
            var rc = Context();
            var box = new CGeometryObjectBox();
            Viewer cam = TopCamera(rc);

            // Pressed on the top face at z = 0.2, then dragged to the point above x = 1.
            CVector top = new CVector(0, 0, 0.2);
            DragOnScreen(rc, box, top, Screen(cam, top), Screen(cam, new CVector(1, 0, 0.2)));

            Near(box.P0, 0.8, -0.2, -0.2);
            Near(box.P1, 1.2, 0.2, 0.2);
            Assert.True(box.IsInside(new CVector(1, 0, 0)));
            Assert.False(box.IsInside(new CVector(0, 0, 0)));
            Assert.False(box.IsDragging);
        }

        [Fact]
        public void ClipPlaneGizmo_EquationFollowsItsGrips_AndAGripDragIsReported()
        {
            var rc = Context();
            var g = new ClipPlaneGizmo(rc, 2);
            CVector4 e = g.Equation;
            Assert.Equal(new double[] { 0, 0, 1, 0 }, new[] { e.x, e.y, e.z, e.w });

            string changed = null;
            g.PropertyChanged += (o, a) => { if (a.PropertyName == "Equation") changed = a.PropertyName; };

            // The origin grip is dragged to (1, 0, 0) and the normal grip put at (2, 0, 0): the
            // plane x = 1, keeping x > 1.
            Viewer cam = TopCamera(rc);
            CManipulator origin = Grip(rc, g, 0, 1);
            CVector o0 = new CVector(0, 0, 0);
            DragOnScreen(rc, origin, o0, Screen(cam, o0), Screen(cam, new CVector(1, 0, 0)));
            Grip(rc, g, 1, 1).OffsetLocal = new CVector(2, 0, 0);

            e = g.Equation;
            Assert.Equal("Equation", changed);
            Assert.Equal(1.0, e.x, 6);
            Assert.Equal(0.0, e.y, 6);
            Assert.Equal(0.0, e.z, 6);
            Assert.Equal(-1.0, e.w, 6);
            Assert.Same(origin, g.SelectedManipulator);
        }

        [Fact]
        public void TogglingHasTransform_RecomputesTheNodeAndItsChildren()
        {
            var rc = Context();
            var parent = new CVisual3dBaseWithTransform(rc, 0, true);
            parent.OffsetLocal = new CVector(10, 0, 0);
            var child = new CVisual3dBaseWithTransform(rc, 0, false);
            child.TParent = parent;

            // Given its own transform, the child sits in its parent's space.
            child.HasTransform = true;
            Near(child.TCompleteMatrix.TransformPoint(new CVector(0, 0, 0)), 10, 0, 0);

            // The root without a transform no longer moves its child.
            parent.HasTransform = false;
            Near(child.TCompleteMatrix.TransformPoint(new CVector(0, 0, 0)), 0, 0, 0);
        }

        [Fact]
        public void GridVolume_NewResolution_SpreadsItsNodesOverTheExtent()
        {
            var g = new MLGridVolume(Context(), 3, 3, 3);
            g.SetDimensions(new CVector(0, 0, 0), new CVector(1, 1, 1));
            g.ResolutionX = 5;
            Near(g.IndexToPoint(4, 2, 2), 1, 1, 1);
        }
    }
}
