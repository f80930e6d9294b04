/*
 * Builds triangle geometry in two ways. DXTriangles appends three vertices per triangle, each with
 * position, normal and texture coordinate, and splits quads into two triangles; overloads without
 * a normal compute one from the winding and pass it on to the full overload. DXTriangleMesh and
 * DXLineGraph instead add indices into vertices stored separately, writing into the growable idata
 * array after bumping IndexCount, and flag NeedUpdate so the index buffer is refreshed before the
 * next draw.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using CGeometrica;
using SharpDX.Toolkit;
using SharpDX.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace RenderingEngineDX
{
    public class DXTriangles : DXVertexGroup
    {
        public DXTriangles()
            : base(PrimitiveType.TriangleList)
        {
        }

        public void AddQuad(CVector p0, CVector p1, CVector p2, CVector p3)
        {
            // The face normal comes from the winding order, for example p0=(0,0,0), p1=(1,0,0),
            // p2=(0,1,0) gives (1,0,0)×(0,1,0)=(0,0,1); reversing the order flips it.
            CVector n = CVector.CrossProduct(p1 - p0, p2 - p0);
            n.Normalize();
            AddQuad(p0, p1, p2, p3, n);
        }
        public void AddQuad(CVector p0, CVector p1, CVector p2, CVector p3, CVector n)
        {
            AddTriangle(p0, p1, p2, n);
            // The quad is split along the p0–p2 diagonal as (p0,p1,p2) and (p0,p2,p3), so six
            // vertices are emitted and the single normal suits only a flat quad.
            AddTriangle(p0, p2, p3, n);
        }

        public void AddTriangle(CVector p0, CVector p1, CVector p2)
        {
            CVector n = CVector.CrossProduct(p1 - p0, p2 - p0);
            n.Normalize();
            AddTriangle(p0, p1, p2, n);
        }
        public void AddTriangle(CVector p0, CVector p1, CVector p2, CVector n)
        {
            // Untextured triangles get texture coordinate (0,0) at every corner.
            AddVertex(p0, n, new CVector2(0.0, 0.0));
            AddVertex(p1, n, new CVector2(0.0, 0.0));
            AddVertex(p2, n, new CVector2(0.0, 0.0));
        }

        public void AddQuad(CVector p0, CVector p1, CVector p2, CVector p3, CVector2 t0, CVector2 t1, CVector2 t2, CVector2 t3)
        {
            CVector n = CVector.CrossProduct(p1 - p0, p2 - p0);
            n.Normalize();
            AddQuad(p0, p1, p2, p3, n, t0, t1, t2, t3);
        }
        public void AddQuad(CVector p0, CVector p1, CVector p2, CVector p3, CVector n, CVector2 t0, CVector2 t1, CVector2 t2, CVector2 t3)
        {
            AddTriangle(p0, p1, p2, n, t0, t1, t2);
            // The texture coordinates follow the same corner split as the positions, so t0 and t2
            // are each used twice.
            AddTriangle(p0, p2, p3, n, t0, t2, t3);
        }

        public void AddTriangle(CVector p0, CVector p1, CVector p2, CVector2 t0, CVector2 t1, CVector2 t2)
        {
            CVector n = CVector.CrossProduct(p1 - p0, p2 - p0);
            n.Normalize();
            AddTriangle(p0, p1, p2, n, t0, t1, t2);
        }
        public void AddTriangle(CVector p0, CVector p1, CVector p2, CVector n, CVector2 t0, CVector2 t1, CVector2 t2)
        {
            AddVertex(p0, n, t0);
            AddVertex(p1, n, t1);
            AddVertex(p2, n, t2);
        }
    }

    /// <summary>
    /// Indexed triangle list whose indices refer to vertices added through the base class.
    /// </summary>
    public class DXTriangleMesh : DXVertexGroupWithIndices
    {
        public DXTriangleMesh()
            : base(PrimitiveType.TriangleList)
        {
        }

        public void AddTriangle(int i0, int i1, int i2)
        {
            // Raising IndexCount first grows idata through IndexCapacity, so the three writes
            // below fall within the array.
            IndexCount += 3;
            idata[IndexCount - 3] = i0;
            idata[IndexCount - 2] = i1;
            idata[IndexCount - 1] = i2;
            NeedUpdate = true;
        }

        public void AddQuad(int i0, int i1, int i2, int i3)
        {
            // Six indices are written for the same p0–p2 diagonal split used by
            // DXTriangles.AddQuad.
            IndexCount += 6;
            idata[IndexCount - 6] = i0;
            idata[IndexCount - 5] = i1;
            idata[IndexCount - 4] = i2;
            idata[IndexCount - 3] = i0;
            idata[IndexCount - 2] = i2;
            idata[IndexCount - 1] = i3;
            NeedUpdate = true;
        }
    }

    /// <summary>
    /// Indexed line list in which each edge is a pair of vertex indices, so vertices can be shared
    /// by many edges.
    /// </summary>
    public class DXLineGraph : DXVertexGroupWithIndices
    {
        public DXLineGraph()
            : base(PrimitiveType.LineList)
        {
        }

        public void AddEdge(int i0, int i1)
        {
            IndexCount += 2;
            idata[IndexCount - 2] = i0;
            idata[IndexCount - 1] = i1;
            NeedUpdate = true;
        }
    }
}
