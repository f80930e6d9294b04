using System;
using CGeometrica;
using OpenTK.Graphics.OpenGL;
using RenderingGeneric;

namespace GLGeometry
{
    /// <summary>
    /// GLSL program linked from one vertex and one fragment shader; each active uniform is
    /// exposed as a GLUniform under its own name. ID is -1 until the program is built.
    /// </summary>
    public class GLShaderProgram : ShaderProgram
    {
        public int ID = -1;

        private string VSCode;
        private string FSCode;

        public GLShaderProgram(GLRenderingContext _context, string _name)
            : base(_context, _name)
        {
        }

        /// <summary>
        /// Builds at once when a GL context is current; a program given new sources is built
        /// afresh.
        /// </summary>
        public override void Initialize(string _vs, string _fs)
        {
            VSCode = _vs;
            FSCode = _fs;
            if (ID >= 0)
            {
                GL.DeleteProgram(ID);
                ID = -1;
            }
            Prepare();
        }

        /// <summary>
        /// A single effect source is the DirectX form; GL programs take the two-source Initialize.
        /// </summary>
        public override void Initialize(string _fx)
        {
        }

        /// <summary>
        /// Compiles and links once. Failures are only printed and kept in ShaderDebug, as the
        /// shaders do; the program then has no uniforms.
        /// </summary>
        public override void Prepare()
        {
            if (ID >= 0 || VSCode == null || FSCode == null) return;

            GLVertexShader vs = Context.CreateVertexShader(VSCode, Name + "_vs") as GLVertexShader;
            GLFragmentShader fs = Context.CreateFragmentShader(FSCode, Name + "_fs") as GLFragmentShader;
            vs.Build(Context);
            fs.Build(Context);

            ID = GL.CreateProgram();
            GL.AttachShader(ID, vs.ID);
            GL.AttachShader(ID, fs.ID);
            // The attribute slots GLMesh feeds; bindings only take effect at link, so they are
            // made before it.
            GL.BindAttribLocation(ID, 0, "aVertex");
            GL.BindAttribLocation(ID, 1, "aNormal");
            GL.BindAttribLocation(ID, 2, "aTexCoord");
            GL.LinkProgram(ID);

            int status = 0;
            GL.GetProgram(ID, GetProgramParameterName.LinkStatus, out status);
            ShaderDebug = vs.ShaderDebug + fs.ShaderDebug + GL.GetProgramInfoLog(ID);
            if (status != 1)
            {
                Console.WriteLine(Name + ": " + ShaderDebug);
                return;
            }

            int count = 0;
            GL.GetProgram(ID, GetProgramParameterName.ActiveUniforms, out count);
            int previous = Enter();
            Uniforms.Clear();
            for (int i = 0; i < count; i++)
            {
                int size;
                ActiveUniformType type;
                string name = GL.GetActiveUniform(ID, i, out size, out type);
                // Arrays are listed as "name[0]" and set through their plain name.
                int bracket = name.IndexOf('[');
                if (bracket >= 0) name = name.Substring(0, bracket);
                GLUniform u = new GLUniform(Context as GLRenderingContext, name, this, type);
                Uniforms[name] = u;

                // Sampler uTextureN reads texture unit N, the unit BindTexture puts register N at.
                int unit;
                if (name.StartsWith("uTexture") && type.ToString().StartsWith("Sampler") && int.TryParse(name.Substring(8), out unit))
                    u.Set(unit);
            }
            Leave(previous);
        }

        /// <summary>
        /// GL writes uniforms to the program in use, while callers set them on whichever program
        /// they hold (the selection engine sets the sprite variant's ID too): this program is used
        /// for the time of the write, then the one in use before is taken back.
        /// </summary>
        private int Enter()
        {
            int previous = GL.GetInteger(GetPName.CurrentProgram);
            if (previous != ID) GL.UseProgram(ID);
            return previous;
        }

        private void Leave(int previous)
        {
            if (previous != ID) GL.UseProgram(previous);
        }

        public override void Set(string _name, CMatrix m, bool transpose)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, m, transpose); Leave(p);
        }

        public override void Set(string _name, CVector v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, CVector2 v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, CVector4 v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, float[] v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, float v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, double v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, int v)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, v); Leave(p);
        }

        public override void Set(string _name, float x, float y, float z, float w)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, x, y, z, w); Leave(p);
        }

        public override void Set(string _name, float x, float y, float z)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, x, y, z); Leave(p);
        }

        public override void Set(string _name, float x, float y)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, x, y); Leave(p);
        }

        public override void Set(string _name, double x, double y, double z, double w)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, x, y, z, w); Leave(p);
        }

        public override void Set(string _name, double x, double y, double z)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, x, y, z); Leave(p);
        }

        public override void Set(string _name, double x, double y)
        {
            if (!Uniforms.ContainsKey(_name)) return;
            int p = Enter(); base.Set(_name, x, y); Leave(p);
        }

        /// <summary>
        /// GL takes each uniform as it is set, so nothing is left to send.
        /// </summary>
        public override void Commit()
        {
        }

        /// <summary>
        /// Texture units are shared by all programs, so the texture of register reg is bound at
        /// its unit again, whatever was bound there since; sampler uTextureN reads unit N.
        /// </summary>
        public override void SetTexture(int reg, ITexture t)
        {
            t.BindAt(reg);
        }
    }
}
