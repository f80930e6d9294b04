/*
 * A vertex group whose vertices are each drawn as a separate point, with no connections between
 * them.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using CGeometrica;
using System.Windows.Controls;

namespace RenderingEngineDX
{
    public class DXPointCloud : DXVertexGroup
    {
        public DXPointCloud()
            : base(PrimitiveType.PointList)
        {
        }
    }
}
