/*
 * Implements the RenderingPrimitives operations with OpenGL immediate mode. Overloads that take a
 * centre, radius or scale wrap a unit shape from GLPrimitives in a push-multiply and a pop of the
 * context's model matrix, so the transform affects only that shape. The Begin methods, Vertex and
 * End map onto glBegin, glVertex and glEnd, so callers can stream their own vertices. Every Begin
 * must be closed by End before any other call that opens its own Begin/End pair.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using CGeometrica;
using RenderingGeneric;

namespace GLGeometry
{
    /// <summary>
    ///  Rendering primitives in OpenGL.
    /// </summary>
    public class GLRenderingPrimitives : RenderingPrimitives
    {
        /// <summary>
        /// The context is kept by the base class and reached through Context, whose model matrix
        /// stack the transformed overloads use.
        /// </summary>
        public GLRenderingPrimitives (RenderingContext rc)
            :base(rc)
        {
        }

        public override void Circle()
        {
            GLPrimitives.DrawCircle();
        }

        public override void Circle(CVector _cen, double _r)
        {
            // Combined uniform scale by _r and translation to _cen, applied on top of the current
            // model matrix.
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTranslateTransform(
                _r, _cen.x, _cen.y, _cen.z)
            );
            GLPrimitives.DrawCircle();
            // This pop must match the push above. Without it, every later draw would inherit this
            // circle's transform and the matrix stack would keep growing.
            this.Context.PopModelMatrix();
        }

        /// <summary>
        /// Scale only, so the circle stays centred on the current model-space origin.
        /// </summary>
        public override void Circle(double _r)
        {
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTransform(
                _r)
            );
            GLPrimitives.DrawCircle();
            this.Context.PopModelMatrix();
        }

        public override void Disk()
        {
            GLPrimitives.DrawDisk();
        }

        /// <summary>
        /// Same push, draw, pop pattern as Circle(_cen, _r), applied to the filled disk.
        /// </summary>
        public override void Disk(CGeometrica.CVector _cen, double _r)
        {
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTranslateTransform(
                _r, _cen.x, _cen.y, _cen.z)
            );
            GLPrimitives.DrawDisk();
            this.Context.PopModelMatrix();
        }

        public override void WireSphere()
        {
            GLPrimitives.DrawWireSphere();
        }

        /// <summary>
        /// Same push, draw, pop pattern, applied to the three-circle wire sphere.
        /// </summary>
        public override void WireSphere(CVector _cen, double _r)
        {
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTranslateTransform(
                _r, _cen.x, _cen.y, _cen.z)
            );
            GLPrimitives.DrawWireSphere();
            this.Context.PopModelMatrix();
        }

        /// <summary>
        /// No matrix push is needed, because DrawSolidSquare already computes its corners from _p0
        /// and _side.
        /// </summary>
        public override void SolidSquare(CVector _p0, double _side)
        {
            GLPrimitives.DrawSolidSquare(_p0, _side);
        }

        public override void WireSquare(CVector _p0, double _side)
        {
            GLPrimitives.DrawWireSquare(_p0, _side);
        }

        public override void WireCylinder()
        {
            GLPrimitives.DrawWireCylinder();
        }

        /// <summary>
        /// The unit cylinder has radius 1 and height 1 along z, so scaling x and y by _r and z by h
        /// gives radius _r and height h from z = 0. Note that h comes first in the parameter list.
        /// </summary>
        public override void WireCylinder(double h, double _r)
        {
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTransform(
                _r, _r, h)
            );
            GLPrimitives.DrawWireCylinder();
            this.Context.PopModelMatrix();
        }

        public override void SolidCylinder()
        {
            GLPrimitives.DrawSolidCylinder();
        }

        public override void SolidCylinder(double h, double _r)
        {
            // Same non-uniform scale as WireCylinder(h, _r); the solid wall's normals pass through
            // this scaled model matrix too.
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTransform(
                _r, _r, h)
            );
            GLPrimitives.DrawSolidCylinder();
            this.Context.PopModelMatrix();
        }

        public override void WireCubeCentered()
        {
            GLPrimitives.DrawWireCubeCentered();
        }

        public override void WireCubeCentered(CVector _cen, double _sx, double _sy, double _sz)
        {
            // The unit cube spans -1 to 1, so each scale factor acts as a half-extent along its
            // own axis. For example, _sx = 3 gives a width of 6 in x.
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTranslateTransform(
                _sx, _sy, _sz, _cen.x, _cen.y, _cen.z)
            );
            GLPrimitives.DrawWireCubeCentered();
            this.Context.PopModelMatrix();
        }

        public override void WireCubeCentered(CVector _cen, double _s)
        {
            // Single-scale form of the overload above: _s is the half-extent on all three axes.
            this.Context.PushMultiplyModelMatrix(
                CGeometrica.CMatrix.ScaleTranslateTransform(
                _s, _cen.x, _cen.y, _cen.z)
            );
            GLPrimitives.DrawWireCubeCentered();
            this.Context.PopModelMatrix();
        }

        /// <summary>
        /// Drawn on every call without a display list, as six quads. Each face sets its normal
        /// before its four vertices, and the box spans 0 to 0.5 on every axis, with one corner at
        /// the origin.
        /// </summary>
        public override void SolidUnitBox()
        {
            
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.Quads);

            // -z
            OpenTK.Graphics.OpenGL.GL.Normal3(0, 0, -0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0.5, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0.5, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0, 0);

            // +z
            OpenTK.Graphics.OpenGL.GL.Normal3(0, 0, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0.5, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0.5, 0.5);

            // +x
            OpenTK.Graphics.OpenGL.GL.Normal3(0.5, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0.5, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0.5, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0, 0.5);

            // -x
            OpenTK.Graphics.OpenGL.GL.Normal3(-0.5, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0.5, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0.5, 0);

            // +y
            OpenTK.Graphics.OpenGL.GL.Normal3(0, 0.5, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0.5, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0.5, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0.5, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0.5, 0);

            // -y
            OpenTK.Graphics.OpenGL.GL.Normal3(0, -0.5, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0.5, 0, 0.5);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0.5);

            OpenTK.Graphics.OpenGL.GL.End();
        }

        /// <summary>
        /// Box from 0 to 1 on every axis, drawn as two closed loops at z = 0 and z = 1 plus four
        /// vertical edges. No normals are sent.
        /// </summary>
        public override void WireUnitBox()
        {
            
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.LineLoop);

            // -z
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 1, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 1, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 0, 0);
            OpenTK.Graphics.OpenGL.GL.End();

            // +z
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.LineLoop);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 1);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 1, 1);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 1, 1);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 0, 1);

            OpenTK.Graphics.OpenGL.GL.End();

            // sides
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.Lines);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 0, 1);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 1, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(0, 1, 1);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 1, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 1, 1);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 0, 0);
            OpenTK.Graphics.OpenGL.GL.Vertex3(1, 0, 1);
            OpenTK.Graphics.OpenGL.GL.End();
        }

        /// <summary>
        /// Opens a batch. The caller follows with Vertex calls and closes it with End. Between
        /// Begin and End, GL accepts only per-vertex calls such as vertex, normal, color and
        /// attribute.
        /// </summary>
        public override void BeginPoints()
        {
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.Points);
        }

        public override void BeginPolyline()
        {
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.LineStrip);
        }

        public override void BeginLines()
        {
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.Lines);
        }

        public override void BeginQuads()
        {
            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Quads);
        }

        public override void BeginTriangles()
        {
            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Triangles);
        }

        /// <summary>
        /// This method carries its own Begin/End, so it must not be called while a Begin batch is
        /// open, because GL rejects a nested glBegin. The same applies to Line and to the shape
        /// methods.
        /// </summary>
        public override void Quad(CVector p0, CVector p1, CVector p2, CVector p3)
        {
            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Quads);
            OpenTK.Graphics.OpenGL.GL.Vertex3(p0.x, p0.y, p0.z);
            OpenTK.Graphics.OpenGL.GL.Vertex3(p1.x, p1.y, p1.z);
            OpenTK.Graphics.OpenGL.GL.Vertex3(p2.x, p2.y, p2.z);
            OpenTK.Graphics.OpenGL.GL.Vertex3(p3.x, p3.y, p3.z);
            OpenTK.Graphics.OpenGL.GL.End();
        }

        public override void Line(CVector p0, CVector p1)
        {
            OpenTK.Graphics.OpenGL.GL.Begin(PrimitiveType.Lines);
            OpenTK.Graphics.OpenGL.GL.Vertex3(p0.x, p0.y, p0.z);
            OpenTK.Graphics.OpenGL.GL.Vertex3(p1.x, p1.y, p1.z);
            OpenTK.Graphics.OpenGL.GL.End();
        }

        /// <summary>
        /// Closes whichever Begin batch is currently open.
        /// </summary>
        public override void End()
        {
            OpenTK.Graphics.OpenGL.GL.End();
        }

        public override void Vertex(double x, double y, double z)
        {
            OpenTK.Graphics.OpenGL.GL.Vertex3(x, y, z);
        }

        /// <summary>
        /// Sends a generic vertex attribute at index attr, for shader inputs, instead of the
        /// fixed-function position.
        /// </summary>
        public override void Vertex(int attr, double x, double y, double z)
        {
            OpenTK.Graphics.OpenGL.GL.VertexAttrib3(attr, x, y, z);
        }
        public override void Vertex(CVector p)
        {
            OpenTK.Graphics.OpenGL.GL.Vertex3(p.x, p.y, p.z);
        }

        /// <summary>
        /// Passes the colour to the base class first, then sets the GL current colour, which
        /// applies to every vertex sent after it.
        /// </summary>
        public override void Color(double r, double g, double b, double a)
        {
            base.Color(r, g, b, a);
            OpenTK.Graphics.OpenGL.GL.Color4(r, g, b, a);
        }

        public override void LineWidth(double w)
        {
            // GL takes the line width as a float, so the double is narrowed here.
            OpenTK.Graphics.OpenGL.GL.LineWidth((float)w);
        }

    }
}
