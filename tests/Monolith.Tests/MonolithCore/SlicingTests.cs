/*
 * Slices meshes and curves into pixel grids and checks voxel storage of meshes. A Box helper
 * builds a closed triangulated box. MLMeshSlicing cuts the box at a height, marking each pixel in
 * or out. MLCurves' slicer draws tubes by radius and hairlines as lines, writing material numbers
 * into pixels. An MLVoxelizedMesh is written to a CRasterFile through the attribute serializer,
 * read back and compared, and is then voxelized. The two MLVoxelizedMesh tests make the GL test
 * context current first.
 */
using System;
using System.IO;
using System.Linq;
using CGeometrica;
using CSerializer;
using MonolithCore;
using Xunit;

namespace Monolith.Tests.MonolithCore
{
    /// <summary>
    /// Slices of meshes and curves cut for printing, one layer at a time.
    /// </summary>
    public class SlicingTests
    {
        /// <summary>
        /// Closed box with outward faces (counter-clockwise seen from outside).
        /// </summary>
        static CMesh Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var m = new CMesh();
            double[] xs = { x0, x1 }, ys = { y0, y1 }, zs = { z0, z1 };
            // Vertex index is i + 2j + 4k, so vertex 0 is (x0, y0, z0) and vertex 7 is (x1, y1,
            // z1).
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                    for (int i = 0; i < 2; i++)
                        m.AddVertex(xs[i], ys[j], zs[k], 0, 0, 0);
            // These are the same six outward quads used for the Rhino box, listed by the vertex
            // order above.
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 },
                              new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            foreach (var q in quads)
            {
                // Each quad a, b, c, d becomes triangles a, b, c and a, c, d, which share the
                // diagonal a to c and keep the quad's winding; six quads give 12 triangles.
                m.AddFace(q[0], q[1], q[2]);
                m.AddFace(q[0], q[2], q[3]);
            }
            return m;
        }

        [Fact]
        public void MeshSlice_FillsTheSectionInsideTheSolidOnly()
        {
            // 10 x 10 pixels over [0,10]^2, pixel i at x = i; the box spans x 2..6, y 3..7, ends
            // included
            var s = new MLMeshSlicing(Box(2, 3, 1, 6, 7, 5), 0, 0, 10, 10, 10, 10);

            // z = 3 lies between the box's z = 1 and z = 5, so the cut crosses it and returns a
            // positive count.
            Assert.True(s.SliceAt(3, 0.1) > 0);
            for (int j = 0; j < 10; j++)
                for (int i = 0; i < 10; i++)
                {
                    // Pixel i sits at x = i, so the box's x 2..6 covers pixels 2 to 6, ends
                    // included, five columns; rows 3 to 7 likewise.
                    bool inside = i >= 2 && i <= 6 && j >= 3 && j <= 7;
                    // The i, j message names the pixel that fails.
                    Assert.True((inside ? MLMeshSlicing.InResult : MLMeshSlicing.OutResult) == s.GetPixel(i, j), i + "," + j);
                }

            // above the box nothing is cut and every pixel is outside
            Assert.Equal(0, s.SliceAt(8, 0.1));
            // Pixel (4, 5) was inside at z = 3, so reading it as outside here shows each slice
            // clears the previous one.
            Assert.Equal(MLMeshSlicing.OutResult, s.GetPixel(4, 5));

            // a clone slices into its own pixels
            var c = s.Clone();
            c.SliceAt(3, 0.1);
            Assert.Equal(MLMeshSlicing.InResult, c.GetPixel(4, 5));
            // s was last sliced at z = 8, so it still reads outside while the clone reads inside:
            // the two do not share pixels.
            Assert.Equal(MLMeshSlicing.OutResult, s.GetPixel(4, 5));
        }

        [Fact]
        public void CurveSlice_DrawsTubesByRadiusAndMaterialAndHairlinesAsLines()
        {
            var curves = new MLCurves(null);
            // vertical tube of radius 1.5 at (5, 5), material 2
            var tube = new MLCurve { Material = 2 };
            // The fourth argument is the tube radius at that vertex.
            tube.AddVertex(5, 5, 0, 1.5);
            tube.AddVertex(5, 5, 10, 1.5);
            curves.Curves.Add(tube);
            // hairline rising along x at y = 1, material 1
            var hair = new MLCurve { Material = 1 };
            hair.AddVertex(0, 1, 0, 0);
            hair.AddVertex(10, 1, 10, 0);
            curves.Curves.Add(hair);
            curves.Slicer.UpdateCurves(curves);

            // A layer at z = 5, 1 thick, over 0..10 in 10 by 10 pixels; both curves cross it, so
            // the count is 2.
            Assert.Equal(2, curves.SliceAt(5, 1, 0, 0, 10, 10, 10, 10));
            var s = curves.Slicer;
            // Pixel values are material numbers: (4, 5) and (5, 6) lie 1 from the tube's axis,
            // within its 1.5 radius; (8, 5) and (5, 8) lie 3 away.
            Assert.Equal(2, s.GetPixel(5, 5));
            Assert.Equal(2, s.GetPixel(4, 5));
            Assert.Equal(2, s.GetPixel(5, 6));
            Assert.Equal(MLCurvesSlicing.OutResult, s.GetPixel(8, 5));
            Assert.Equal(MLCurvesSlicing.OutResult, s.GetPixel(5, 8));
            // the hairline piece inside the layer, x from 4.5 to 5.5, lies on row 1
            Assert.Equal(1, s.GetPixel(5, 1));
            Assert.Equal(MLCurvesSlicing.OutResult, s.GetPixel(2, 1));

            // outside the curves' heights nothing is drawn
            Assert.Equal(0, curves.SliceAt(20, 1, 0, 0, 10, 10, 10, 10));
        }

        [Fact]
        public void VoxelizedMesh_SavedAndLoaded_KeepsItsVerticesAndFaces()
        {
            TestContext.Get();
            var a = new MLVoxelizedMesh();
            a.Mesh.AddMesh(Box(1, 1, 1, 3, 3, 3));
            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".crf");
            try
            {
                CRasterFile f = new CRasterFile();
                // The object's serializable members go into a group named mesh, and are read back
                // from the group of the same name.
                CFileSerializableAttr.AutoSerialize(a, f.Root.AddGroup("mesh"));
                f.Write(fname);
                CRasterFile g = new CRasterFile();
                g.Read(fname);
                var b = new MLVoxelizedMesh();
                CFileSerializableAttr.AutoDeSerialize(b, g.Root.GetGroup("mesh"));

                // Vertices are compared by position in order and faces by their vertex Ids, so the
                // round trip must keep both orders and the Ids.
                Assert.Equal(a.Mesh.V.Select(v => v.P), b.Mesh.V.Select(v => v.P));
                Assert.Equal(a.Mesh.F.Select(t => Tuple.Create(t.V[0].Id, t.V[1].Id, t.V[2].Id)),
                             b.Mesh.F.Select(t => Tuple.Create(t.V[0].Id, t.V[1].Id, t.V[2].Id)));
            }
            finally
            {
                File.Delete(fname);
            }
        }

        [Fact]
        public void MeshVoxelization_GivesEachVoxelTheShareOfItsSamplesInsideTheMesh()
        {
            TestContext.Get();
            var vm = new MLVoxelizedMesh();
            vm.SetDimensions(5, 5, 5, 0, 0, 0, 4, 4, 4);
            vm.Mesh.AddMesh(Box(1, 1, 1, 3, 3, 3));
            vm.UpdateVoxelization();

            var v = vm.Voxels.Channels[0];
            // The box's 1..3 inside the 0..4 extent: voxel (2, 2, 2) is fully inside, (0, 2, 2)
            // and (2, 2, 4) lie outside, and (1, 2, 2) sits on the box's x = 1 face, so only part
            // of its samples fall inside.
            Assert.Equal(1.0, v.D(2, 2, 2), 9);
            Assert.Equal(0.0, v.D(0, 2, 2));
            Assert.Equal(0.0, v.D(2, 2, 4));
            Assert.InRange(v.D(1, 2, 2), 0.1, 0.9);

            // an empty mesh counts as solid everywhere
            vm.Clear();
            // v was taken before Clear, so this reads the same channel object that Clear fills.
            Assert.Equal(1.0, v.D(0, 0, 0));
        }
    }
}
