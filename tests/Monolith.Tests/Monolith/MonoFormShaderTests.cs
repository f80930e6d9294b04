using System;
using System.Resources;
using System.Windows.Forms;
using GLGeometry;
using Monolith;
using OpenTK.Graphics.OpenGL;
using RenderingGeneric;
using Xunit;

namespace Monolith.Tests.Monolith
{
    /// <summary>
    /// The program's GL side on its own main form, on Mesa under Xvfb.
    /// </summary>
    public class MonoFormShaderTests
    {
        /// <summary>
        /// The shaders MonoForm's load gives the iso-surface and the field view (lit and section
        /// sets): name, vertex and fragment resource, as it pairs them.
        /// </summary>
        static readonly string[][] Shaders =
        {
            new[] { "isosurface", "isovs", "isofs" },
            new[] { "texture3d", "cloudvs", "cloudfs" },
            new[] { "texture3dD", "cloudvs", "cloudfsD" },
            new[] { "texture3dM", "cloudvs", "cloudfsM" },
            new[] { "raster", "cloudvs", "cloudfsR" },
            new[] { "mask", "cloudvs", "cloudfsMask" },
            new[] { "texture3dNoLight", "cloudvs", "cloudfsNoLight" },
            new[] { "texture3dNoLightD", "cloudvs", "cloudfsDNoLight" },
            new[] { "texture3dNoLightM", "cloudvs", "cloudfsMNoLight" },
            new[] { "texture3dNoLightRaster", "cloudvs", "cloudfsRNoLight" },
            new[] { "texture3dNoLightMask", "cloudvs", "cloudfsMaskNoLight" },
        };

        [Fact]
        public void ShadersFromTheResources_CompileAndLink_OnTheContextOfTheFormsGLControl()
        {
            using (var f = new MonoForm())
            {
                // The form's handle and its GL control's context, without showing it: its load
                // goes on to the WPF control window, which Mono cannot load.
                IntPtr handle = f.GLViewport.Handle;
                f.GLViewport.MakeCurrent();
                var rc = new GLRenderingContext(f.GLViewport);
                var res = new ResourceManager("Monolith.Properties.Resources", typeof(MonoForm).Assembly);

                foreach (string[] s in Shaders)
                {
                    ShaderProgram sp = rc.CreateShader(s[0]);
                    sp.Initialize(res.GetString(s[1]), res.GetString(s[2]));
                    int linked;
                    GL.GetProgram(((GLShaderProgram)sp).ID, GetProgramParameterName.LinkStatus, out linked);
                    Assert.True(linked == 1, s[0] + ": " + sp.ShaderDebug);
                    // Uniforms the field and iso-surface code set each frame.
                    Assert.True(sp.Uniforms.ContainsKey("uPVMatrix4"), s[0] + ": no uPVMatrix4");
                }
            }
        }
    }
}
