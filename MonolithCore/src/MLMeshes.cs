/*
 * Holds the model's imported mesh and keeps the voxelized copy in VMesh, the z-slicer in Slicer
 * and the root's composed layers in step with it. MeshUpdated refreshes them in that order after a
 * clear, a load or deserialization. A resize of the root re-voxelizes VMesh on the new grid.
 * SliceAt re-frames and reruns Slicer for each requested plane.
 */
using System.Xml.Serialization;
using RenderingGeneric;

using CSerializer;
using CGeometrica;
using MonolithLib;

namespace MonolithCore
{
    public class MLMeshes : MonolithLib.VObjectNotifySerializeBase, RenderingGeneric.IRenderable
    {
        public MLMeshSlicing Slicer;
        [CFileSerializableAttr] public MLVoxelizedMesh VMesh;
        public MLRoot VoxelsRoot;

        bool mIsVisible = true;

        public MLMeshes(MLRoot _VoxelsRoot)
        {
            VoxelsRoot = _VoxelsRoot;
            VMesh = new MLVoxelizedMesh();
            VMesh.SetDimensions(VoxelsRoot);
            // Placeholder 2 by 2 grid over the unit square; SliceAt sets the real frame before
            // every slice.
            Slicer = new MLMeshSlicing(VMesh.Mesh, 0, 0, 1, 1, 2, 2);
            VoxelsRoot.OnResized += VoxelsRoot_OnResized;
        }

        void VoxelsRoot_OnResized(VoxelImage sender)
        {
            VMesh.SetDimensions(VoxelsRoot);
            VMesh.UpdateVoxelization();
        }

        public bool HasMesh { get { return VMesh.Mesh.F.Count != 0; } }

        public int SliceAt(double _z, double _dz, double x0, double y0, double x1, double y1, int rx, int ry)
        {
            if (Slicer == null) Slicer = BeginSlicing(x0, y0, x1, y1, rx, ry);
            Slicer.SetDimensions(x0, y0, x1, y1, rx, ry);
            return Slicer.SliceAt(_z, _dz);
        }

        public MLMeshSlicing BeginSlicing(double x0, double y0, double x1, double y1, int rx, int ry)
        {
            MLMeshSlicing ret = new MLMeshSlicing(VMesh.Mesh, x0, y0, x1, y1, rx, ry);
            return ret;
        }

        public MLMeshSlicing BeginSlicing()
        {
            MLMeshSlicing ret = new MLMeshSlicing(VMesh.Mesh, VoxelsRoot.X0, VoxelsRoot.Y0, VoxelsRoot.X1, VoxelsRoot.Y1, VoxelsRoot.DotsAlongX, VoxelsRoot.DotsAlongY);
            return ret;
        }

        protected void MeshUpdated()
        {
            VMesh.UpdateVoxelization();
            // Rebuilds the slicer's triangle index so later slices use the new mesh.
            Slicer.UpdateMeshes(VMesh.Mesh);

            VoxelsRoot.LayerMan.ReCompose();


        }

        public override void Serialize(CSerializer.CRasterFileChunkGroup _parent)
        {

        }

        public override void DeSerialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            MeshUpdated();
        }

        public void Clear()
        {
            VMesh.Clear();
            MeshUpdated();
        }

        public void LoadRhino(string file)
        {

            VMesh.LoadRhino(file);
            MeshUpdated();
            VoxelsRoot.ScheduleRedraw();
        }

        public bool IsVisible { get { return mIsVisible; } set { mIsVisible = value; NotifyPropertyChanged("IsVisible"); VoxelsRoot.ScheduleRedraw(); } }

        public void Render(RenderingContext rc)
        {
            if (mIsVisible == false) return;

            rc.DisableTexture();
            rc.Lighting = false;
            rc.Draw.Color(0, 0, 0, 0.1);
            // The mesh is drawn at 10 percent black with depth writes and depth test off, so it
            // shows over everything without occluding later geometry. Depth writing is turned back
            // on afterwards.
            rc.DepthMask = false;
            rc.DepthTest = false;

            VMesh.Mesh.Render(rc);

            rc.DepthMask = true;
        }
    }
}
