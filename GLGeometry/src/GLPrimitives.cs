/*
 * Draws fixed-size OpenGL shapes in immediate mode. Most shapes sit on the unit circle around the
 * origin, so callers size and place them through the model matrix. Each of those shapes is
 * recorded once into a display list on its first call. Its name is kept in a static field that
 * starts at -1, and the list is replayed with GL.CallList on every call. The two squares take a
 * centre and side length, so they are sent vertex by vertex on each call instead. A GL context
 * must be current, and a display list name is valid only in the context or share group that
 * generated it.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using CGeometrica;

namespace GLGeometry
{
    public class GLPrimitives
    {
        /// <summary>
        /// Display list name for the circle; -1 means the list has not been built yet.
        /// </summary>
        static int CIRCLELIST = -1;
        public static void DrawCircle()
        {
            if (CIRCLELIST < 0)
            {
                // NewList in Compile mode records the commands without drawing them, which is why
                // CallList below also runs on the first call.
                CIRCLELIST = GL.GenLists(1);
                GL.NewList(CIRCLELIST, OpenTK.Graphics.OpenGL.ListMode.Compile);
                
                // 32 segments. Vertex i sits at angle 2πi/32, so i = 8 gives π/2, which is the
                // point (0, 1, 0). LineLoop joins the last vertex back to the first, so the loop
                // stops at i < n and no vertex is repeated.
                int n = 32;
                GL.Begin(PrimitiveType.LineLoop);
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 0);
                }
                GL.End();
                GL.EndList();
            }
            GL.CallList(CIRCLELIST);
        }

        static int DISKLIST = -1;
        public static void DrawDisk()
        {
            if (DISKLIST < 0)
            {
                DISKLIST = GL.GenLists(1);
                GL.NewList(DISKLIST, OpenTK.Graphics.OpenGL.ListMode.Compile);
                
                int n = 32;
                // The normal is set once before Begin and is recorded in the list, so every vertex
                // of the fan faces +z.
                GL.Normal3(0, 0, 1);
                GL.Begin(PrimitiveType.TriangleFan);
                // Centre of the triangle fan. The rim loop runs to i <= n so that angle 2π repeats
                // the first rim point and closes the fan: 33 rim vertices give 32 triangles.
                GL.Vertex3(0, 0, 0);
                for (int i = 0; i <= n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 0);
                }
                GL.End();
                GL.EndList();
            }
            GL.CallList(DISKLIST);
        }

        static int WIRESPHERE = -1;
        public static void DrawWireSphere()
        {
            if (WIRESPHERE < 0)
            {
                WIRESPHERE = GL.GenLists(1);
                GL.NewList(WIRESPHERE, OpenTK.Graphics.OpenGL.ListMode.Compile);
                
                // Three great circles of radius 1, in the XY, XZ and YZ planes, with 20 segments
                // each.
                int n = 20;

                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineLoop);
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 0);
                }
                GL.End();

                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineLoop);
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(Math.Cos(a), 0, Math.Sin(a));
                }
                GL.End();

                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineLoop);
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(0, Math.Cos(a), Math.Sin(a));
                }
                GL.End();
                GL.EndList();
            }
            GL.CallList(WIRESPHERE);
        }

        /// <summary>
        /// _p0 is the centre and the corners lie half a side away. For example, centre (1, 1) with
        /// side 2 gives corners (0, 0) and (2, 2). Vertex2 puts every corner at z = 0. No display
        /// list is used because the corners depend on the arguments.
        /// </summary>
        public static void DrawSolidSquare(CVector _p0, double _side)
        {
            GL.Normal3(0,0,1);
            GL.Begin(PrimitiveType.Quads);
            GL.Vertex2(_p0.x - _side * 0.5, _p0.y - _side * 0.5);
            GL.Vertex2(_p0.x + _side * 0.5, _p0.y - _side * 0.5);
            GL.Vertex2(_p0.x + _side * 0.5, _p0.y + _side * 0.5);
            GL.Vertex2(_p0.x - _side * 0.5, _p0.y + _side * 0.5);
            GL.End();
        }

        /// <summary>
        /// Same four corners as DrawSolidSquare, drawn as a closed outline.
        /// </summary>
        public static void DrawWireSquare(CVector _p0, double _side)
        {
            GL.Begin(PrimitiveType.LineLoop);
            GL.Vertex2(_p0.x - _side * 0.5, _p0.y - _side * 0.5);
            GL.Vertex2(_p0.x + _side * 0.5, _p0.y - _side * 0.5);
            GL.Vertex2(_p0.x + _side * 0.5, _p0.y + _side * 0.5);
            GL.Vertex2(_p0.x - _side * 0.5, _p0.y + _side * 0.5);
            GL.End();
        }

        /// <summary>
        /// Unit cylinder of radius 1 that runs from z = 0 to z = 1, so it is not centred in z. It
        /// is drawn as two rings plus four vertical lines at +x, -x, +y and -y.
        /// </summary>
        static int WIRECYLINDER = -1;
        public static void DrawWireCylinder()
        {
            if (WIRECYLINDER < 0)
            {
                WIRECYLINDER = GL.GenLists(1);
                GL.NewList(WIRECYLINDER, OpenTK.Graphics.OpenGL.ListMode.Compile);
                int n = 20;

                GL.Begin(PrimitiveType.LineLoop);
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 0);
                }
                GL.End();

                GL.Begin(PrimitiveType.LineLoop);
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 1);
                }
                GL.End();

                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(1, 0, 0);
                GL.Vertex3(1, 0, 1);
                GL.Vertex3(-1, 0, 0);
                GL.Vertex3(-1, 0, 1);
                GL.Vertex3(0, 1, 0);
                GL.Vertex3(0, 1, 1);
                GL.Vertex3(0, -1, 0);
                GL.Vertex3(0, -1, 1);
                GL.End();
                GL.EndList();
            }
            GL.CallList(WIRECYLINDER);
        }

        static int SOLIDCYLINDER = -1;
        public static void DrawSolidCylinder()
        {
            if (SOLIDCYLINDER < 0)
            {
                SOLIDCYLINDER = GL.GenLists(1);
                GL.NewList(SOLIDCYLINDER, OpenTK.Graphics.OpenGL.ListMode.Compile);
                int n = 20;

                // Each step emits a bottom vertex and then a top vertex, with an outward radial
                // normal. Running to i <= n repeats the first pair to close the seam. The list
                // holds only the side wall, so the ends stay open.
                GL.Begin(PrimitiveType.QuadStrip);
                for (int i = 0; i <= n; i++)
                {
                    double a = 2 * Math.PI * i / (double)n;
                    GL.Normal3(Math.Cos(a), Math.Sin(a), 0);
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 0);
                    GL.Vertex3(Math.Cos(a), Math.Sin(a), 1);
                }
                GL.End();


                GL.EndList();
            }
            GL.CallList(SOLIDCYLINDER);
        }

        /// <summary>
        /// Wire cube spanning -1 to 1 on every axis, so each edge is 2 long. It is drawn as the z =
        /// -1 and z = 1 faces plus the four edges that join them.
        /// </summary>
        static int WIRECUBECEN = -1;
        public static void DrawWireCubeCentered()
        {
            if (WIRECUBECEN < 0)
            {
                WIRECUBECEN = GL.GenLists(1);
                GL.NewList(WIRECUBECEN, OpenTK.Graphics.OpenGL.ListMode.Compile);
                GL.Begin(PrimitiveType.LineLoop);
                GL.Vertex3(-1, -1, -1);
                GL.Vertex3(1, -1, -1);
                GL.Vertex3(1, 1, -1);
                GL.Vertex3(-1, 1, -1);
                GL.End();
                GL.Begin(PrimitiveType.LineLoop);
                GL.Vertex3(-1, -1, 1);
                GL.Vertex3(1, -1, 1);
                GL.Vertex3(1, 1, 1);
                GL.Vertex3(-1, 1, 1);
                GL.End();
                GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(-1, -1, -1);
                GL.Vertex3(-1, -1, 1);
                GL.Vertex3(1, -1, -1);
                GL.Vertex3(1, -1, 1);
                GL.Vertex3(1, 1, -1);
                GL.Vertex3(1, 1, 1);
                GL.Vertex3(-1, 1, -1);
                GL.Vertex3(-1, 1, 1);
                GL.End();
                GL.EndList();
            }
            GL.CallList(WIRECUBECEN);
        }
    }
}
