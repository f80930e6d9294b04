/*
 * Builds a fixed set of unit-sized meshes once at construction, including a circle, disk, wire
 * sphere, squares, cylinders and cubes, and draws them either as built or under a temporary model
 * transform that is pushed on the context and popped after rendering. Composite drawing goes
 * through one open group at a time. A Begin call clears one of five reusable vertex buffers and
 * makes it current, Vertex calls append to it, and End renders it through the DX context and
 * closes it. Starting a new group ends and renders any group still open, and vertices sent with no
 * group open are dropped.
 */
using System;
using CGeometrica;
using RenderingGeneric;
using SharpDX;
using SharpDX.Toolkit.Graphics;


namespace RenderingEngineDX
{
    public class DXRenderingPrimitives : RenderingPrimitives
    {
        DXRenderingContext DXContext;
        GraphicsDevice Device;

        // contains the current objects grouping
        DXVertexGroup DXgrp;

        // objects for static primitives
        DXPolyline DXCircle=new DXPolyline();
        /// <summary>
        /// Fan around a centre vertex at index 0 with rim vertices at 1..SubDiv.
        /// </summary>
        DXTriangleMesh DXDisk = new DXTriangleMesh();

        /// <summary>
        /// Three unit circles, one each in the XY, XZ and YZ planes, each a closed ring of SubDiv
        /// vertices in one shared vertex array.
        /// </summary>
        DXLineGraph DXWireSphere = new DXLineGraph();

        DXPolyline DXWireSquare = new DXPolyline();
        DXTriangleMesh DXSolidSquare = new DXTriangleMesh();

        /// <summary>
        /// Radius 1 and height 1: a ring at z = 0 (indices 0..SubDiv-1), a ring at z = 1
        /// (SubDiv..2*SubDiv-1) and four vertical edges.
        /// </summary>
        DXLineGraph DXWireCylinder = new DXLineGraph();
        /// <summary>
        /// Side wall only, with no end caps. Normals are radial, u follows the angle, and v is 0 at
        /// the bottom and 1 at the top.
        /// </summary>
        DXTriangleMesh DXSolidCylinder = new DXTriangleMesh();
        
        DXLineGraph DXWireCubeCentered = new DXLineGraph();
        /// <summary>
        /// Solid box spanning 0..1 on each axis, with a corner at the origin rather than centred.
        /// </summary>
        DXTriangles DXSolidUnitBox = new DXTriangles();
        DXLineGraph DXWireUnitBox = new DXLineGraph();

        // objects for grouping primitives
        DXPointCloud DXpts = new DXPointCloud();
        DXPolyline DXPoly = new DXPolyline();
        DXLines DXLines = new DXLines();
        DXTriangles DXTri = new DXTriangles();
        /// <summary>
        /// A triangle buffer; Vertex turns each run of four vertices into two triangles.
        /// </summary>
        DXTriangles DXQuad = new DXTriangles();

        /// <summary>
        /// rc must be a DXRenderingContext: the as-cast gives null for any other context, and the
        /// Device read then throws. All static meshes are built here, once per instance.
        /// </summary>
        public DXRenderingPrimitives(RenderingContext rc)
            : base(rc)
        {
            DXContext = rc as DXRenderingContext;
            Device = DXContext.Device;

            Init();
        }


        private void Init()
        {
            // 35 segments per ring. The meshes below that are filled by index get their vertex
            // counts up front because SetVertex writes by index: 105 for the sphere, 70 for the
            // wire cylinder and 72 for the solid cylinder.
            int SubDiv = 35;

            // disk
            DXDisk.AddVertex(0, 0, 0, 0, 0, 1, 0.5, 0.5);

            // wireshpere
            DXWireSphere.VertexCount = SubDiv * 3;

            // wirecylinder
            DXWireCylinder.VertexCount = SubDiv*2;

            // solidcylinder
            DXSolidCylinder.VertexCount = SubDiv * 2 + 2;

            double t, tr;
            double cc,ss;

            // Runs SubDiv+1 times, with t going 0..1 and tr going 0..2π. The last pass only adds
            // the circle's closing vertex, which repeats the first so the polyline ends where it
            // starts; the break keeps every other mesh at SubDiv vertices per ring.
            for (int i = 0; i <= SubDiv; i++)
            {
                t=(double)i/(double)SubDiv;
                tr=t*Math.PI*2.0;
                ss = Math.Sin(tr);cc = Math.Cos(tr);

                // circle;
                DXCircle.AddVertex(cc, ss, 0, cc, ss, 0, tr, 0);


                if (i == SubDiv) break;

                // disk
                DXDisk.AddVertex(cc, ss, 0, 0,0,1, (cc + 1) * 0.5, (ss + 1) * 0.5);
                // Fan triangle from the centre to rim vertex i+1 and the next one; the modulo
                // wraps the last, e.g. i = 34 gives (0, 35, 1).
                if (i < SubDiv) DXDisk.AddTriangle(0, i + 1, (i + 1) % SubDiv + 1);

                // wiresphere
                DXWireSphere.SetVertex(i, cc, ss, 0 , cc, ss, 0 , (cc + 1) * 0.5, (ss + 1) * 0.5);
                DXWireSphere.SetVertex(SubDiv+i, cc, 0, ss, cc, 0, ss, (cc + 1) * 0.5, (ss + 1) * 0.5);
                DXWireSphere.SetVertex(SubDiv*2+i, 0, cc, ss, 0, cc, ss, (cc + 1) * 0.5, (ss + 1) * 0.5);

                // The modulo closes each ring, e.g. i = 34 links back to 0 rather than to 35,
                // which belongs to the next ring.
                DXWireSphere.AddEdge(i, (i+1)%SubDiv);
                DXWireSphere.AddEdge(SubDiv+i, SubDiv+(i+1)%SubDiv);
                DXWireSphere.AddEdge(SubDiv*2+i, SubDiv*2+(i+1)%SubDiv);


                // wirecylinder
                DXWireCylinder.SetVertex(i, cc, ss, 0 , 0,0,-1, (cc + 1) * 0.5, (ss + 1) * 0.5);
                DXWireCylinder.SetVertex(SubDiv+i, cc, ss, 1, 0, 0, 1, (cc + 1) * 0.5, (ss + 1) * 0.5);
                DXWireCylinder.AddEdge(i, (i + 1) % SubDiv);
                DXWireCylinder.AddEdge(SubDiv + i, SubDiv + (i + 1) % SubDiv);

                // solidcylinder
                DXSolidCylinder.SetVertex(i, cc, ss, 0 , cc, ss, 0 , t, 0 );
                DXSolidCylinder.SetVertex(SubDiv+i, cc, ss, 1, cc, ss, 0, t, 1);
                // Side quads use the bottom pair and the matching top pair; the u coordinate is t,
                // and the last quad closes on a seam pair at index 2*SubDiv with u = 1.
                if (i + 1 == SubDiv)
                {
                    // Seam copies of vertices 0 and SubDiv at angle 0 carry u = 1, so the last
                    // quad's u runs from 34/35 up to 1 instead of falling back to 0.
                    DXSolidCylinder.SetVertex(SubDiv * 2, 1, 0, 0, 1, 0, 0, 1, 0);
                    DXSolidCylinder.SetVertex(SubDiv * 2 + 1, 1, 0, 1, 1, 0, 0, 1, 1);
                    DXSolidCylinder.AddQuad(i, SubDiv * 2, SubDiv * 2 + 1, i + SubDiv);
                }
                else
                    DXSolidCylinder.AddQuad(i, (i + 1) % SubDiv, (i + 1) % SubDiv + SubDiv, i + SubDiv);


            }

            // additional wirecylinder lines
            DXWireCylinder.AddEdge(0, SubDiv);
            // Together with the edge at index 0 above, these make four vertical edges at indices
            // 0, 8, 17 and 26 (integer division of 35), roughly a quarter turn apart.
            DXWireCylinder.AddEdge(SubDiv/4, SubDiv+SubDiv/4);
            DXWireCylinder.AddEdge(SubDiv / 2, SubDiv + SubDiv / 2);
            DXWireCylinder.AddEdge(SubDiv *3/4, SubDiv + SubDiv*3 / 4);


            // wiresquare
            DXWireSquare.AddVertex(-0.5, -0.5, 0, 0, 0, 1, 0, 0);
            // Five vertices for four sides: the last repeats the first so the polyline closes. The
            // square is 1 across and centred on the origin in the XY plane.
            DXWireSquare.AddVertex(0.5, -0.5, 0, 0, 0, 1, 1, 0);
            DXWireSquare.AddVertex(0.5, 0.5, 0, 0, 0, 1, 1, 1);
            DXWireSquare.AddVertex(-0.5, 0.5, 0, 0, 0, 1, 0, 1);
            DXWireSquare.AddVertex(-0.5, -0.5, 0, 0, 0, 1, 0, 0);

            // solidsquare;
            DXSolidSquare.AddVertex(-0.5, -0.5, 0, 0, 0, 1, 0, 0);
            DXSolidSquare.AddVertex(0.5, -0.5, 0, 0, 0, 1, 1, 0);
            DXSolidSquare.AddVertex(0.5, 0.5, 0, 0, 0, 1, 1, 1);
            DXSolidSquare.AddVertex(-0.5, 0.5, 0, 0, 0, 1, 0, 1);
            DXSolidSquare.AddQuad(0, 1, 2, 3);


            // WireCubeCentered
            DXWireCubeCentered.AddVertex(-0.5,-0.5,-0.5, 0,0,-1, 0,0);
            DXWireCubeCentered.AddVertex(0.5, -0.5, -0.5, 0, 0, -1, 1, 0);
            DXWireCubeCentered.AddVertex(0.5, 0.5, -0.5, 0, 0, -1, 1, 1);
            DXWireCubeCentered.AddVertex(-0.5, 0.5, -0.5, 0, 0, -1, 0, 1);
            DXWireCubeCentered.AddVertex(-0.5, -0.5, 0.5, 0, 0, 1, 0, 0);
            DXWireCubeCentered.AddVertex(0.5, -0.5, 0.5, 0, 0, 1, 1, 0);
            DXWireCubeCentered.AddVertex(0.5, 0.5, 0.5, 0, 0, 1, 1, 1);
            DXWireCubeCentered.AddVertex(-0.5, 0.5, 0.5, 0, 0, 1, 0, 1);
            // Twelve edges: the face loops 0-1-2-3 (z = -0.5) and 4-5-6-7 (z = +0.5), then the
            // four verticals joining corner k to k+4.
            DXWireCubeCentered.AddEdge(0, 1);
            DXWireCubeCentered.AddEdge(1, 2);
            DXWireCubeCentered.AddEdge(2, 3);
            DXWireCubeCentered.AddEdge(3, 0);
            DXWireCubeCentered.AddEdge(4, 5);
            DXWireCubeCentered.AddEdge(5, 6);
            DXWireCubeCentered.AddEdge(6, 7);
            DXWireCubeCentered.AddEdge(7, 4);
            DXWireCubeCentered.AddEdge(0, 4);
            DXWireCubeCentered.AddEdge(1, 5);
            DXWireCubeCentered.AddEdge(2, 6);
            DXWireCubeCentered.AddEdge(3, 7);

            // solidbox
            CVector p0 = new CVector(0, 0, 0);
            // Each face below is a sum of these axis vectors, so the box spans 0..1 on every axis.
            CVector px = new CVector(1, 0, 0);
            CVector py = new CVector(0, 1, 0);
            CVector pz = new CVector(0, 0, 1);
            CVector2 uv0= new CVector2(0, 0);
            CVector2 ux= new CVector2(1, 0);
            CVector2 uxy= new CVector2(1, 1);
            CVector2 uy= new CVector2(0, 1);
            // Every face gets the same four texture corners, so a texture maps whole onto each
            // face.
            DXSolidUnitBox.AddQuad(p0, p0 + py, p0 + px + py, p0 + px,uv0,ux,uxy,uy); // bottom
            DXSolidUnitBox.AddQuad(p0 + pz, p0 + px + pz, p0 + px + py + pz, p0 + py + pz, uv0, ux, uxy, uy); // top
            DXSolidUnitBox.AddQuad(py + p0, py + p0 + pz, py + p0 + px + pz, py + p0 + px, uv0, ux, uxy, uy); // right
            DXSolidUnitBox.AddQuad(p0, p0 + px, p0 + px + pz, p0 + pz, uv0, ux, uxy, uy); // left
            DXSolidUnitBox.AddQuad(p0, p0 + pz, p0 + py + pz, p0 + py, uv0, ux, uxy, uy); // front
            DXSolidUnitBox.AddQuad(px + p0, px + p0 + py, px + p0 + py + pz, px + p0 + pz, uv0, ux, uxy, uy); // back

            // wireunitbox 8 vertices, 4 bottom, 4 top
            DXWireUnitBox.AddVertex(p0, pz,uv0);
            DXWireUnitBox.AddVertex(p0 + px, pz, ux);
            DXWireUnitBox.AddVertex(p0 + px + py, pz, uxy);
            DXWireUnitBox.AddVertex(p0 + py, pz, uy);
            DXWireUnitBox.AddVertex(pz + p0, pz, uv0);
            DXWireUnitBox.AddVertex(pz + p0 + px, pz,ux);
            DXWireUnitBox.AddVertex(pz + p0 + px + py, pz, uxy);
            DXWireUnitBox.AddVertex(pz + p0 + py, pz, uy);
            DXWireUnitBox.AddEdge(0, 1);
            DXWireUnitBox.AddEdge(1, 2);
            DXWireUnitBox.AddEdge(2, 3);
            DXWireUnitBox.AddEdge(3, 0);
            DXWireUnitBox.AddEdge(4, 5);
            DXWireUnitBox.AddEdge(5, 6);
            DXWireUnitBox.AddEdge(6, 7);
            DXWireUnitBox.AddEdge(7, 4);
            DXWireUnitBox.AddEdge(0, 4);
            DXWireUnitBox.AddEdge(1, 5);
            DXWireUnitBox.AddEdge(2, 6);
            DXWireUnitBox.AddEdge(3, 7);

        }


        public override void Circle()
        {
            DXCircle.Render(DXContext);
        }

        public override void Circle(CVector _cen, double _r)
        {
            // The pushed matrix is popped after rendering so later primitives are not drawn under
            // it. The base circle has radius 1, so _r is the final radius.
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_r, _cen.x, _cen.y, _cen.z));
            DXCircle.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void Circle(double _r)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTransform(_r));
            DXCircle.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void Disk()
        {
            DXDisk.Render(DXContext);
        }

        public override void Disk(CVector _cen, double _r)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_r, _cen.x, _cen.y, _cen.z));
            DXDisk.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void WireSphere()
        {
            DXWireSphere.Render(DXContext);
        }

        public override void WireSphere(CVector _cen, double _r)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_r, _cen.x, _cen.y, _cen.z));
            DXWireSphere.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void SolidSquare(CVector _p0, double _side)
        {
            // The base square is 1 across and centred on the origin, so _side is its final side
            // length.
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_side, _p0.x, _p0.y, _p0.z));
            DXSolidSquare.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void WireSquare(CVector _p0, double _side)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_side, _p0.x, _p0.y, _p0.z));
            DXWireSquare.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void WireCylinder()
        {
            DXWireCylinder.Render(DXContext);
        }

        public override void WireCylinder(double h, double _r)
        {
            // The base cylinder has radius 1 and runs z = 0..1, so these factors give radius _r
            // and height h along z.
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTransform(_r, _r, h));
            DXWireCylinder.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void SolidCylinder()
        {
            DXSolidCylinder.Render(DXContext);
        }

        public override void SolidCylinder(double h, double _r)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTransform(_r, _r, h));
            DXSolidCylinder.Render(DXContext);
            DXContext.PopModelMatrix();
        }


        public override void WireCubeCentered()
        {
            DXWireCubeCentered.Render(DXContext);
        }

        public override void WireCubeCentered(CVector _cen, double _sx, double _sy, double _sz)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_sx, _sy, _sz, _cen.x, _cen.y, _cen.z));
            DXWireCubeCentered.Render(DXContext);
            DXContext.PopModelMatrix();
        }


        public override void WireCubeCentered(CVector _cen, double _s)
        {
            DXContext.PushMultiplyModelMatrix(CMatrix.ScaleTranslateTransform(_s, _cen.x, _cen.y, _cen.z));
            DXWireCubeCentered.Render(DXContext);
            DXContext.PopModelMatrix();
        }

        public override void SolidUnitBox()
        {
            DXSolidUnitBox.Render(DXContext);
        }


        public override void WireUnitBox()
        {
            DXWireUnitBox.Render(DXContext);
        }




        // composite primitives
        private void Begin(DXVertexGroup newGRP)
        {
            // Opening a group while another is open renders the open one first, so it is flushed
            // rather than lost.
            if (DXgrp != null) End();
            DXgrp = newGRP;
            if (newGRP == null) return;
            newGRP.Clear();
        }
        public override void BeginPoints()
        {
            Begin(DXpts);
        }
        public override void BeginPolyline()
        {
            Begin(DXPoly);
        }
        public override void BeginLines()
        {
            Begin(DXLines);
        }
        public override void BeginQuads()
        {
            Begin(DXQuad);
        }
        public override void BeginTriangles()
        {
            Begin(DXTri);
        }
        /// <summary>
        /// Self-contained: it flushes any open group through Begin, then ends its own. Afterwards
        /// no group is open, and Vertex calls are dropped until the next Begin.
        /// </summary>
        public override void Quad(CVector p0, CVector p1, CVector p2, CVector p3)
        {
            BeginQuads();
            Vertex(p0);
            Vertex(p1);
            Vertex(p2);
            Vertex(p3);
            End();
        }

        public override void Line(CVector p0, CVector p1)
        {
            BeginLines();
            Vertex(p0);
            Vertex(p1);
            End();
        }

        public override void End()
        {
            if (DXgrp != null)
                DXgrp.Render(DXContext);
            DXgrp = null;
        }

        public override void Vertex(double x, double y, double z)
        {
            if (DXgrp == null) return;

            // if grouping quad, replicate the vertices
            if (DXgrp == DXQuad && DXgrp.VertexCount % 6 == 3)
            {
                // On a quad's fourth vertex the buffer holds 3 mod 6 vertices, one full triangle.
                // Re-adding the quad's first and third vertices before the new one forms the
                // second triangle. Example: p0..p2 give a count of 3; p3 appends copies of p0 and
                // p2 and then p3, giving (p0,p1,p2) and (p0,p2,p3) and a count of 6 for the next
                // quad.
                int v2I = DXgrp.VertexCount - 1;
                int v0I = DXgrp.VertexCount - 3;
                DXgrp.AddVertexDupicate(v0I); 
                DXgrp.AddVertexDupicate(v2I);
                DXgrp.AddVertex(x, y, z);
            }
            else
            {

                DXgrp.AddVertex(x, y, z);
            }
        }

        public override void Vertex(int attr, double x, double y, double z)
        {
            Vertex(x, y, z);
        }

        public override void Vertex(CVector p)
        {
            Vertex(p.x, p.y, p.z);
        }

        public override void LineWidth(double w)
        {
        }
    }


}
