/*
 * Writes Rhino 3dm files to the temp folder with Rhino3dm, then reads them back through the
 * program's importers and exporter and checks what comes through. The first test writes a box
 * mesh, a polyline and an arc, voxelizes the mesh into an MLVoxelizedMesh and samples each curve
 * into an MLCurve. The second solves the shared block from StaticsTests, traces stress lines and
 * exports them, then reads the layers and objects back. Each test uses a file under a fresh GUID
 * name and deletes it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CGeometrica;
using MonolithCore;
using Xunit;

namespace Monolith.Tests.MonolithCore
{
    /// <summary>
    /// Meshes and curves read from Rhino files, and stress lines written to one, through Rhino3dm.
    /// Its native library loads on linux-x64; on Arm these fail.
    /// </summary>
    public class RhinoImportTests
    {
        [Fact, Trait("Native", "Rhino3dm")]
        public void MeshAndCurves_ReadFromA3dm_AreVoxelizedAndSampled()
        {
            string file = Path.Combine(Path.GetTempPath(), "mlimport_" + Guid.NewGuid().ToString("N") + ".3dm");
            var f = new Rhino.FileIO.File3dm();
            // a box 1..3 of six outward quads, with vertex normals as Rhino keeps them
            var box = new Rhino.Geometry.Mesh();
            // Vertex index is i + 2j + 4k, so vertex 0 is (1, 1, 1) and vertex 7 is (3, 3, 3); the
            // face index lists below depend on this order.
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                    for (int i = 0; i < 2; i++)
                        box.Vertices.Add(1 + 2 * i, 1 + 2 * j, 1 + 2 * k);
            // Face 0, 2, 3, 1 runs (1,1,1), (1,3,1), (3,3,1), (3,1,1): clockwise from above, so
            // counter-clockwise seen from below, outside the z = 1 face.
            box.Faces.AddFace(0, 2, 3, 1);
            box.Faces.AddFace(4, 5, 7, 6);
            box.Faces.AddFace(0, 1, 5, 4);
            box.Faces.AddFace(2, 6, 7, 3);
            box.Faces.AddFace(0, 4, 6, 2);
            box.Faces.AddFace(1, 3, 7, 5);
            box.Normals.ComputeNormals();
            f.Objects.AddMesh(box);
            f.Objects.AddPolyline(new[] { new Rhino.Geometry.Point3d(0, 0, 0), new Rhino.Geometry.Point3d(1, 2, 3), new Rhino.Geometry.Point3d(2, 2, 2) });
            f.Objects.AddArc(new Rhino.Geometry.Arc(new Rhino.Geometry.Point3d(1, 0, 0), new Rhino.Geometry.Point3d(0, 1, 0), new Rhino.Geometry.Point3d(-1, 0, 0)));
            // The 5 is the 3dm format version handed to Rhino3dm; Write reports success as a bool.
            Assert.True(f.Write(file, 5));

            try
            {
                // the quads of the box come in as 12 triangles, and voxelize solid inside
                TestContext.Get();
                var vm = new MLVoxelizedMesh();
                // The box spans 1..3 inside a 0..4 extent, so voxel (2, 2, 2) falls in it and (0,
                // 2, 2) outside it.
                vm.SetDimensions(5, 5, 5, 0, 0, 0, 4, 4, 4);
                vm.LoadRhino(file);
                // Six quads, each split into two triangles, give 12 faces.
                Assert.Equal(12, vm.Mesh.F.Count);
                vm.UpdateVoxelization();
                Assert.Equal(1.0, vm.Voxels.Channels[0].D(2, 2, 2), 9);
                Assert.Equal(0.0, vm.Voxels.Channels[0].D(0, 2, 2));

                // a polyline keeps its corners, other curves are sampled 100 times end to end
                var read = Rhino.FileIO.File3dm.Read(file);
                var curves = read.Objects.Select(o => o.Geometry).OfType<Rhino.Geometry.Curve>().ToList();
                var pl = new MLCurve();
                // The 0.5 passed here is the value the last vertex's T is checked against below.
                pl.FromRhinoCurve(curves.First(c => c.IsPolyline()), 0.5);
                Assert.Equal(3, pl.V.Count);
                Assert.Equal(new CVector(1, 2, 3).ToString(), pl.V[1].P.ToString());
                Assert.Equal(0.5, pl.V[2].T);
                var arc = new MLCurve();
                arc.FromRhinoCurve(curves.First(c => !c.IsPolyline()), 0);
                Assert.Equal(100, arc.V.Count);
                // The arc through (1,0,0), (0,1,0) and (-1,0,0) is half the unit circle: sample 99
                // is its end at x = -1, and sample 50, like every point on it, lies 1 from the
                // origin.
                Assert.Equal(-1, arc.V[99].P.x, 9);
                Assert.Equal(1, arc.V[50].P.Length, 9);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact, Trait("Native", "Rhino3dm")]
        public void StressLines_ExportToA3dmOnTheLayerOfTheirDirection()
        {
            // Block makes the GL test context current and sets up the 4 by 4 by 4 block, clamped
            // at one end and loaded at the other.
            MLStatica st = StaticsTests.Block();
            var done = new ManualResetEvent(false);
            // Subscribing before AnalyzeCurrent means the MaxDeflection change that marks the
            // finished solve cannot be missed.
            st.PropertyChanged += (s, e) => { if (e.PropertyName == "MaxDeflection") done.Set(); };
            st.AnalyzeCurrent();
            // Wait runs the queued completion on this thread and gives up after 60 seconds,
            // returning false.
            Assert.True(TestContext.Wait(done));

            st.StressLinesSeeds = 20;
            st.UpdateStressLines();
            Assert.NotEmpty(st.StressLines);

            string file = Path.Combine(Path.GetTempPath(), "mlstress_" + Guid.NewGuid().ToString("N") + ".3dm");
            try
            {
                st.ExportStressLines(file);
                var read = Rhino.FileIO.File3dm.Read(file);
                // Layers come back in the order stress1, stress2, stress3, so layer index d is
                // checked against lines of Direction d.
                Assert.Equal(new[] { "stress1", "stress2", "stress3" }, read.AllLayers.Select(l => l.Name).ToArray());
                Assert.Equal(st.StressLines.Count, read.Objects.Count);
                var counts = new int[3];
                // Direction is used as an index, so it must lie in 0..2.
                foreach (var sl in st.StressLines) counts[sl.Direction]++;
                for (int d = 0; d < 3; d++)
                    Assert.Equal(counts[d], read.Objects.Count(o => o.Attributes.LayerIndex == d));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
