/*
 * Two vertex groups that draw lines: DXLines treats each consecutive pair of vertices as a
 * separate segment, while DXPolyline joins all its vertices into one connected strip.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using CGeometrica;
using System.Windows.Controls;

namespace RenderingEngineDX
{
    public class DXLines : DXVertexGroup
    {
        public DXLines()
            : base(PrimitiveType.LineList)
        {
        }

        public void AddLine(CVector p0, CVector p1)
        {
            // Both ends are added in order, so segments never share vertices.
            AddVertex(p0);
            AddVertex(p1);
        }
    }

    public class DXPolyline : DXVertexGroup
    {
        public DXPolyline()
            : base(PrimitiveType.LineStrip)
        {
        }
    }
}
