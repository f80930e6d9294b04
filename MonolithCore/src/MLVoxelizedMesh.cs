/*
 * Keeps a triangle mesh and a voxel grid whose channel 0 holds the share of each voxel's samples
 * that fall inside the mesh, or 1 everywhere while the mesh is empty. UpdateVoxelization builds
 * that channel by slicing the mesh with MLMeshSlicing at three samples per voxel step on each
 * axis. The grid's resolution and bounds are serialized as tokens and restored through
 * SetDimensions. LoadRhino replaces the mesh without re-voxelizing, so callers run
 * UpdateVoxelization afterwards.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using CSerializer;
using CGeometrica;
using RenderingGeneric;
using MonolithLib;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;

namespace MonolithCore
{
    public class MLVoxelizedMesh : VObjectNotifySerializeBase
    {
        [CFileSerializableAttr]
        protected RenderingMesh mesh;
        protected VoxelImage voxels = new VoxelImage(VoxelImageLayout.SHAPE);


        public MLVoxelizedMesh()
        {
            mesh = RenderingContext.TheContext.CreateRenderableMesh();
            // Starts as a 4 by 4 by 4 grid over the cube from -1 to 1.
            voxels.SetDimensions(4, 4, 4, -1, -1, -1, 1, 1, 1);
            Clear();
        }

        public override void Serialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);

            _parent.AddToken("Rx", voxels.Rx);
            _parent.AddToken("Ry", voxels.Ry);
            _parent.AddToken("Rz", voxels.Rz);
            _parent.AddToken("X0", voxels.X0);
            _parent.AddToken("Y0", voxels.Y0);
            _parent.AddToken("Z0", voxels.Z0);
            _parent.AddToken("X1", voxels.X1);
            _parent.AddToken("Y1", voxels.Y1);
            _parent.AddToken("Z1", voxels.Z1);

        }

        public override void DeSerialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            int rx = _parent.GetDataByName<int>("Rx");
            int ry = _parent.GetDataByName<int>("Ry");
            int rz = _parent.GetDataByName<int>("Rz");
            double x0 = _parent.GetDataByName<double>("X0");
            double y0 = _parent.GetDataByName<double>("Y0");
            double z0 = _parent.GetDataByName<double>("Z0");
            double x1 = _parent.GetDataByName<double>("X1");
            double y1 = _parent.GetDataByName<double>("Y1");
            double z1 = _parent.GetDataByName<double>("Z1");

            SetDimensions(rx, ry, rz, x0, y0, z0, x1, y1, z1);

        }

        public VoxelImage Voxels { get { return voxels; } set { voxels = value; NotifyPropertyChanged("Voxels"); } }
        public RenderingMesh Mesh { get { return mesh; } set { mesh = value; UpdateVoxelization(); NotifyPropertyChanged("Mesh"); } }

        public void SetResolution(int _resolution)
        {
            voxels.SetDimensions(_resolution, voxels.X0, voxels.Y0, voxels.Z0, voxels.X1, voxels.Y1, voxels.Z1);
        }

        public virtual void SetDimensions(int rx, int ry, int rz, double _x0, double _y0, double _z0, double _x1, double _y1, double _z1)
        {
            // Each axis keeps at least 2 samples.
            if (rx < 2) rx = 2;
            if (ry < 2) ry = 2;
            if (rz < 2) rz = 2;
            voxels.SetDimensions(rx, ry, rz, _x0, _y0, _z0, _x1, _y1, _z1);
        }

        public virtual void SetDimensions(int resolution, double _x0, double _y0, double _z0, double _x1, double _y1, double _z1)
        {
            voxels.SetDimensions(resolution, _x0, _y0, _z0, _x1, _y1, _z1);
        }

        public virtual void SetDimensions(VoxelImage vi)
        {
            SetDimensions(vi.Rx, vi.Ry, vi.Rz, vi.X0, vi.Y0, vi.Z0, vi.X1, vi.Y1, vi.Z1);
        }

        public virtual void SetDimensions(int resolution, CBBox box)
        {
            SetDimensions(resolution, box.Min.x, box.Min.y, box.Min.z, box.Max.x, box.Max.y, box.Max.z);
        }

        /// <summary>
        /// Pads the mesh bounds by expansionVoxels voxel sizes. Example: a diagonal of 10 at
        /// resolution 101 gives a voxelSize of 0.1, so with the default of 1, Expand gets 0.1 per
        /// axis. A zero diagonal is replaced by 0.1 so the size is never zero.
        /// </summary>
        public virtual void SetDimensionsToMeshBounds(int resolution, double expansionVoxels = 1)
        {
            CBBox box = mesh.GetBBox();
            double diag = box.Diagonal.Length;
            if (diag == 0) diag = 0.1;
            double voxelSize = diag / (resolution - 1.0);
            box.Expand(voxelSize * expansionVoxels, voxelSize * expansionVoxels, voxelSize * expansionVoxels);
            SetDimensions(resolution, box);
        }

        public void UpdateVoxelization()
        {
            if (mesh.F.Count == 0)
            {
                voxels.channels[0].Fill(1);
                return;
            }

            int aa = 3;
            int aah = (aa / 2);
            double aav = 1.0 / (aa * aa * aa);
            // Adds aa - 1 samples between neighbouring voxels, so every third sample lands on a
            // voxel. Example: Rx = 4 gives xx = 10.
            int xx = (voxels.Rx - 1) * aa + 1;
            int yy = (voxels.Ry - 1) * aa + 1;
            int zz = (voxels.Rz - 1) * aa + 1;

            MLMeshSlicing s = new MLMeshSlicing(mesh, voxels.X0, voxels.Y0, voxels.X1, voxels.Y1, xx, yy);
            VoxelChannel m = voxels.channels[0];

            // Reset, because samples are accumulated below.
            m.Fill(0);

            // z loop
            double dz = (voxels.Z1 - voxels.Z0) / (zz - 1.0);
            // Slab thickness equals the z sample step; slices with no spans are skipped.
            for (int k = 0; k < zz; k++)
            {
                double z = voxels.Z0 + k * dz;
                int c = s.SliceAt(z, dz);
                if (c == 0) continue;

                for (int j = 0; j < yy; j++)
                {
                    for (int i = 0; i < xx; i++)
                    {
                        if (s.GetPixel(i, j) == MLMeshSlicing.InResult)
                        {
                            // Each sample goes to the nearest voxel. With xx = 10, (i + 1) / 3
                            // sends i = 0..1 to 0, 2..4 to 1, 5..7 to 2 and 8..9 to 3. An interior
                            // voxel collects up to 27 samples of weight 1 / 27 and reaches 1.0
                            // when fully inside, while a corner voxel reaches at most 8 / 27.
                            m.Dadd((i + aah) / aa, (j + aah) / aa, (k + aah) / aa, aav);
                        }
                    }

                }

            }
        }

        public void Clear()
        {
            mesh.Clear();
            mesh.NeedUpdate = true;
            // Every voxel reads 1 while the mesh is empty.
            voxels.channels[0].Fill(1);
        }

        public void LoadRhino(string file)
        {

            File3dm m = File3dm.Read(file);
            // A null result leaves the current mesh unchanged.
            if (m == null) return;

            this.mesh.Clear();
            // This local shadows the field. this.mesh is the mesh being filled, and mesh is the
            // merged Rhino mesh.
            Rhino.Geometry.Mesh mesh = new Rhino.Geometry.Mesh();
            // ome meshes in rhino are not made of triangles, resulting artifacts
            foreach (File3dmObject o in m.Objects)
            {
                if (o.Geometry == null || !(o.Geometry is Rhino.Geometry.Mesh)) continue;
                mesh.Append(o.Geometry as Rhino.Geometry.Mesh);
            }

            // Every face is a triangle afterwards, so A, B and C cover each face. Normals are
            // recomputed only when their count differs from the vertex count, so Normals[i] exists
            // for each vertex.
            mesh.Faces.ConvertQuadsToTriangles();
            if (mesh.Normals.Count != mesh.Vertices.Count) mesh.Normals.ComputeNormals();

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // Texture coordinates are copied only when every vertex has one.
                if (mesh.TextureCoordinates.Count == mesh.Vertices.Count)
                {
                    this.mesh.AddVertex(mesh.Vertices[i].X, mesh.Vertices[i].Y, mesh.Vertices[i].Z,
                        mesh.Normals[i].X, mesh.Normals[i].Y, mesh.Normals[i].Z,
                        mesh.TextureCoordinates[i].X, mesh.TextureCoordinates[i].Y, 0);
                }
                else
                {
                    this.mesh.AddVertex(mesh.Vertices[i].X, mesh.Vertices[i].Y, mesh.Vertices[i].Z,
                        mesh.Normals[i].X, mesh.Normals[i].Y, mesh.Normals[i].Z);

                }

            }

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                this.mesh.AddFace(mesh.Faces[i].A, mesh.Faces[i].B, mesh.Faces[i].C);
            }
            this.mesh.NeedUpdate = true;
        }


    }
}
