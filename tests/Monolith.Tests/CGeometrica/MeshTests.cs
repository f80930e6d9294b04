using System;
using CGeometrica;
using Xunit;

namespace Monolith.Tests.CGeometrica
{
    public class MeshTests
    {
        static double Area(CMesh m)
        {
            double a = 0;
            foreach (CFace f in m.F) a += CVector.TriangleArea(f.P0, f.P1, f.P2);
            return a;
        }

        [Fact]
        public void SplitAtContourCutsTheFacesAtTheVertexValue()
        {
            // A unit square in two triangles whose vertex value (texture u) is x.
            CMesh m = new CMesh();
            m.AddVertex(0, 0, 0, 0, 0, 1, 0, 0, 0);
            m.AddVertex(1, 0, 0, 0, 0, 1, 1, 0, 0);
            m.AddVertex(1, 1, 0, 0, 0, 1, 1, 0, 0);
            m.AddVertex(0, 1, 0, 0, 0, 1, 0, 0, 0);
            m.AddFace(0, 1, 2);
            m.AddFace(0, 2, 3);

            CMesh below = null, above = null;
            m.SplitAtContour(0.25, ref below, ref above);

            Assert.Equal(0.25, Area(below), 12);
            Assert.Equal(0.75, Area(above), 12);
            foreach (CVertex v in below.V) Assert.True(v.P.x <= 0.25 + 1e-12);
            foreach (CVertex v in above.V) Assert.True(v.P.x >= 0.25 - 1e-12);
            // Faces keep their winding, so every piece still faces +z.
            foreach (CFace f in below.F) Assert.True(f.Normal.z > 0);
            foreach (CFace f in above.F) Assert.True(f.Normal.z > 0);
            // The cut point on the shared diagonal is made once per side: each side has its two
            // corners and three cut points.
            Assert.Equal(5, below.V.Count);
            Assert.Equal(5, above.V.Count);
        }
    }
}
