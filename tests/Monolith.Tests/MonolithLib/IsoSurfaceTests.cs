using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CGeometrica;
using MonolithLib;
using Xunit;

namespace Monolith.Tests.MonolithLib
{
    public class IsoSurfaceTests
    {
        static VoxelImage Field(int r, Func<CVector, double> f)
        {
            VoxelImage vi = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
            vi.SetDimensions(r, r, r, -1, -1, -1, 1, 1, 1);
            for (int k = 0; k < r; k++)
                for (int j = 0; j < r; j++)
                    for (int i = 0; i < r; i++)
                        vi.Channels[0].D(i, j, k, f(vi.GetPointAt(i, j, k)));
            return vi;
        }

        static double Area(CMesh m)
        {
            double a = 0;
            foreach (CFace f in m.F) a += f.Normal.Length * 0.5;
            return a;
        }

        /// <summary>
        /// Signed volume by the divergence theorem: positive when the faces point outward.
        /// </summary>
        static double Volume(CMesh m)
        {
            double v = 0;
            foreach (CFace f in m.F) v += f.P0 * CVector.CrossProduct(f.P1, f.P2) / 6;
            return v;
        }

        [Fact]
        public void SphereGivesClosedOutwardMeshAndStlWithItsTriangles()
        {
            const double r = 0.6;
            VoxelImage vi = Field(33, p => r - p.Length);

            CMesh m = vi.GetIsoMesh(0.0, 10.0, VoxelImageLayout.SHAPECHANNEL, "");
            Assert.InRange(Area(m), 4 * Math.PI * r * r * 0.98, 4 * Math.PI * r * r * 1.01);
            Assert.InRange(Volume(m), 4.0 / 3 * Math.PI * r * r * r * 0.97, 4.0 / 3 * Math.PI * r * r * r * 1.01);

            // closed: every edge is walked once each way
            HashSet<Tuple<int, int>> edges = new HashSet<Tuple<int, int>>();
            foreach (CFace f in m.F)
                for (int e = 0; e < 3; e++)
                    Assert.True(edges.Add(Tuple.Create(f.V[e].Id, f.V[(e + 1) % 3].Id)));
            foreach (Tuple<int, int> e in edges)
                Assert.Contains(Tuple.Create(e.Item2, e.Item1), edges);

            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".stl");
            try
            {
                vi.SaveSTLFile(fname, 0.0, 10.0, VoxelImageLayout.SHAPECHANNEL);
                using (BinaryReader rd = new BinaryReader(File.OpenRead(fname)))
                {
                    rd.ReadBytes(80);
                    Assert.Equal((uint)m.F.Count, rd.ReadUInt32());
                    Assert.Equal(84 + 50 * m.F.Count, rd.BaseStream.Length);
                }
            }
            finally
            {
                File.Delete(fname);
            }
        }

        [Fact]
        public void ShellCutByTheGridIsClosedByCaps()
        {
            // values grow with z: the shell between 0.3 and 0.6 is a slab 0.3 thick across the box
            VoxelImage vi = Field(9, p => (p.z + 1) * 0.5);
            CMesh m = vi.GetIsoMesh(0.3, 0.6, VoxelImageLayout.SHAPECHANNEL, "");

            Assert.Equal(2 * 4 + 4 * 2 * 0.6, Area(m), 6);
            Assert.Equal(4 * 0.6, Volume(m), 6);
        }

        [Fact]
        public void SliceMeshesCarryTheGradientChannelForSplitting()
        {
            // material ratio grows with x, so the iso mesh of the shape channel splits by it
            VoxelImage vi = Field(16, p => 0.6 - p.Length);
            for (int n = 0; n < vi.Channels[1].RTotal; n++)
                vi.Channels[1].Data[n] = (n % vi.Rx) / (vi.Rx - 1.0);

            CMesh m = vi.GetIsoMesh(0.0, VoxelImageLayout.SHAPECHANNEL, VoxelImageLayout.MATERIALRATIOCHANNEL);
            CMesh below = null, above = null;
            m.SplitAtContour(0.5, ref below, ref above);
            Assert.Equal(Area(m), Area(below) + Area(above), 6);
            // the pieces keep the faces' winding, and each cut point is made once per side
            Assert.Equal(Volume(m), Volume(below) + Volume(above), 6);
            foreach (CMesh side in new[] { below, above })
                Assert.Equal(side.V.Count, side.V.Select(v => v.P).Distinct().Count());
            foreach (CVertex v in below.V) Assert.True(v.P.x <= 1e-9);
            foreach (CVertex v in above.V) Assert.True(v.P.x >= -1e-9);
        }

        [Fact]
        public void SolidBallAtTheUpperIsoValueIsMeshedWholeAndSlicedByMaterial()
        {
            // shape 1 in the ball: voxels equal to the upper iso value are solid
            const double r = 0.6, ball = 4.0 / 3 * Math.PI * r * r * r;
            VoxelImage vi = Field(33, p => p.Length < r ? 1 : 0);
            Assert.InRange(Volume(vi.GetIsoMesh(0.5, 1.0, VoxelImageLayout.SHAPECHANNEL, "")), ball * 0.95, ball * 1.05);

            // material ratio 0 for x < -1/16, 1 for x > 1/16: two slices of half the ball each
            for (int n = 0; n < vi.Channels[1].RTotal; n++)
                vi.Channels[1].Data[n] = Math.Max(0, Math.Min(1, 0.5 + 8 * vi.GetPointAt(n % vi.Rx, 0, 0).x));
            List<CMesh> parts = vi.GetSliceMeshes(0.5, 1.0, 3);
            Assert.Equal(2, parts.Count);
            foreach (CMesh part in parts)
                Assert.InRange(Volume(part), ball / 2 * 0.95, ball / 2 * 1.05);
        }
    }
}
