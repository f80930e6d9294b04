using System;

using CGeometrica;
using RenderingGeneric;
using MonolithLib;

namespace MonolithCore
{
    /// <summary>
    /// The surface of the root's shape between its two iso values (marching cubes), drawn with
    /// Shader in the root's first material colour. The mesh is rebuilt on the next draw after the
    /// voxels or the iso values changed. The program supplies the shader once its rendering
    /// context is up.
    /// </summary>
    public class MLIsoSurface : IRenderable
    {
        public ShaderProgram Shader;

        protected MLRoot root;
        protected RenderingMesh mesh;
        protected bool needUpdate = true;

        public MLIsoSurface(MLRoot _root)
        {
            root = _root;
            root.OnVoxelsChanged += root_OnVoxelsChanged;
            root.OnIsoValuesAltered += root_OnIsoValuesAltered;
        }

        void root_OnVoxelsChanged(VoxelImage sender)
        {
            NeedUpdate = true;
        }

        void root_OnIsoValuesAltered(MLRoot sender)
        {
            NeedUpdate = true;
        }

        public bool NeedUpdate
        {
            get { return needUpdate; }
            set
            {
                needUpdate = value;
                if (needUpdate)
                    root.ScheduleRedraw();
            }
        }

        /// <summary>
        /// The surface as the exports write it: shape channel between IsoValue1 and IsoValue2,
        /// closed by caps, the material ratio carried as first texture coordinate.
        /// </summary>
        public CMesh BuildMesh()
        {
            return root.GetIsoMesh(root.IsoValue1, root.IsoValue2, VoxelImageLayout.SHAPECHANNEL, VoxelImageLayout.MATERIALRATIOCHANNEL);
        }

        protected void UpdateMesh(RenderingContext rc)
        {
            if (mesh == null)
                mesh = rc.CreateRenderableMesh();
            mesh.Clear();
            mesh.AddMesh(BuildMesh());
            mesh.NeedUpdate = true;
            needUpdate = false;
        }

        public void Render(RenderingContext rc)
        {
            if (Shader == null)
                return;

            if (needUpdate || mesh == null)
                UpdateMesh(rc);
            if (mesh.F.Count == 0)
                return;

            rc.UseShader(Shader);
            rc.CurrentShaderVariant.Set("uColor", root.Red1, root.Green1, root.Blue1, 1.0);
            rc.CurrentShaderVariant.Commit();
            mesh.Render(rc);
            rc.UseShader(null);
        }
    }
}
