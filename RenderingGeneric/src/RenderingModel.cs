using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// A mesh drawn with a material under its own model matrix.
    /// </summary>
    public class RenderingModel : IRenderable
    {
        public RenderingMesh Mesh;
        public Material Material;
        public CMatrix Matrix = new CMatrix();

        /// <summary>
        /// Culls the front faces while drawing, so only the far side of a closed mesh shows.
        /// </summary>
        public bool CullFront;
        public bool IsVisible = true;

        public RenderingModel(RenderingMesh _mesh)
        {
            Mesh = _mesh;
        }

        public virtual void Render(RenderingContext rc)
        {
            if (!IsVisible || Mesh == null) return;

            rc.PushMultiplyModelMatrix(Matrix);
            if (CullFront) rc.EnableFaceCulling(true, false);
            if (Material != null) Material.Apply(rc);

            Mesh.Render(rc);

            if (CullFront) rc.DisableFaceCulling();
            rc.PopModelMatrix();
        }
    }
}
