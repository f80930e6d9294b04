/*
 * A base light with an empty shader hook, and a spot light that owns a Viewer and passes its
 * Vpoint and PVMatrix to a shader as light uniforms.
 */
using System.Windows;
using System.Windows.Controls;

using CGeometrica;

namespace RenderingGeneric
{
    public class Light
    {
        public Light(RenderingContext rc)
		{
		}

		public virtual void ApplyToShader(ShaderProgram shader)
		{
		}
    }

    public class SpotLight : Light
    {
		private Viewer viewer;

        public SpotLight(RenderingContext rc) : base(rc)
		{
			viewer = new Viewer(rc);
		}

		public Viewer Viewer
		{
			get { return viewer; }
		}

		public override void ApplyToShader(ShaderProgram shader)
		{
			// A null shader is ignored, so no uniforms are set.
			if (shader == null) 
				return;
			shader.Set("uLightPosition", viewer.Vpoint);
			shader.Set("uLPVMatrix4", viewer.PVMatrix, false);

		}

    }
}
