using CGeometrica;
using RenderingGeneric;
using MonolithLib;

namespace MonolithCore
{
    /// <summary>
    /// What the field view shows; each value picks the shader of the same index in
    /// MLFieldTexture.VoxelShaders and VoxelShadersSection.
    /// </summary>
    public enum FIELDRENDERING
    {
        /// <summary>
        /// The shape between the iso values, in grey.
        /// </summary>
        SHAPE = 0,
        /// <summary>
        /// The shape value itself as grey level and opacity.
        /// </summary>
        DENSITY = 1,
        /// <summary>
        /// The material ratio blending the two material colours.
        /// </summary>
        MATERIAL = 2,
        /// <summary>
        /// One material per voxel, as printed.
        /// </summary>
        RASTER = 3,
        /// <summary>
        /// The selection mask over the shape.
        /// </summary>
        MASK = 4
    }

    /// <summary>
    /// The root's field view: the voxels (texture slot 0) drawn as a cloud of slices with the
    /// shader of the current rendering mode, the selection mask in slot 1, and the z section at
    /// the root's section level drawn unlit. The program supplies both shader sets once its
    /// rendering context is up.
    /// </summary>
    public class MLFieldTexture : MLVolumeSprite
    {
        public ShaderProgram[] VoxelShaders;
        public ShaderProgram[] VoxelShadersSection;

        protected MLRoot root;
        protected FIELDRENDERING renderingMode = FIELDRENDERING.SHAPE;

        public MLFieldTexture(MLRoot _root)
            : base(_root)
        {
            root = _root;
            SetImage(1, _root.SelectionMask);
        }

        public FIELDRENDERING RenderingMode
        {
            get { return renderingMode; }
            set
            {
                if (renderingMode == value)
                    return;
                renderingMode = value;
                NotifyPropertyChanged("RenderingMode");
                RedrawNeeded();
            }
        }

        /// <summary>
        /// The shader of the current mode in _set; null while the set is not supplied.
        /// </summary>
        protected ShaderProgram GetShader(ShaderProgram[] _set)
        {
            int i = (int)renderingMode;
            if (_set == null || i < 0 || i >= _set.Length)
                return null;
            return _set[i];
        }

        /// <summary>
        /// Takes the shader into use and gives it the material colours of the image.
        /// </summary>
        protected void UseShader(RenderingContext rc, ShaderProgram _shader)
        {
            rc.UseShader(_shader);
            VoxelImage v = Image0;
            ShaderProgram sp = rc.CurrentShaderVariant;
            sp.Set("uColor1", v.Red1, v.Green1, v.Blue1, v.Alpha1);
            sp.Set("uColor2", v.Red2, v.Green2, v.Blue2, v.Alpha2);
            sp.Commit();
        }

        public override void Render(RenderingContext rc)
        {
            if (Image0 == null || IsVisible == false)
                return;

            ShaderProgram cloud = GetShader(VoxelShaders);
            if (cloud == null)
                return;

            rc.SetNormalBlend();
            UseShader(rc, cloud);
            PrepareTorRender(rc, null);
            RenderField(rc, null);

            ShaderProgram section = GetShader(VoxelShadersSection);
            if (section != null)
            {
                UseShader(rc, section);
                PrepareTorRender(rc, null);
                RenderZSection(rc, root.SectionZ, null);
            }

            rc.UseShader(null);
        }
    }
}
