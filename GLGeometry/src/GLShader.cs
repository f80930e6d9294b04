/*
 * Compiles GLSL source for the fragment and vertex stages. Build creates a GL shader object,
 * uploads Code, compiles it, and stores the info log in ShaderDebug. ID stays -1 until Build runs,
 * and a GL context must be current during Build.
 */
using System;
using RenderingGeneric;
using OpenTK.Graphics.OpenGL;

namespace GLGeometry
{
    public class GLFragmentShader : Shader
    {

        public int ID = -1;

        public GLFragmentShader (RenderingContext rc, String code, String name):base(rc, code,name){
            
        }

        public override void Build(RenderingContext rc)
        {

            ID = GL.CreateShader(ShaderType.FragmentShader);
            GL.ShaderSource(ID, Code);
            GL.CompileShader(ID);
            Int32 compileStatus = 0;
            GL.GetShader(ID, ShaderParameter.CompileStatus, out compileStatus);
            ShaderDebug = GL.GetShaderInfoLog(ID);
            // A status of 1 is GL_TRUE. A failed compile does not throw; it only prints the log,
            // so callers must check ShaderDebug themselves. The log is stored even after success,
            // when it may hold warnings.
            if ( compileStatus != 1)
            {
                Console.WriteLine( ShaderDebug );
            }

        }

        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes Dispose safe to repeat, so base.Dispose runs only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            this.disposed = true;

            base.Dispose(disposing);
        }

    }
    public class GLVertexShader : Shader
    {
        public int ID = -1;

        public GLVertexShader(RenderingContext rc, String code, String name)
            : base(rc, code, name)
        {
            
        }

        public override void Build(RenderingContext rc)
        {

            ID = GL.CreateShader(ShaderType.VertexShader);
            GL.ShaderSource(ID, Code);
            GL.CompileShader(ID);
            Int32 compileStatus = 0;
            GL.GetShader(ID, ShaderParameter.CompileStatus, out compileStatus);
            ShaderDebug = GL.GetShaderInfoLog(ID);
            if (compileStatus != 1)
            {
                Console.WriteLine(ShaderDebug);
            }

        }

        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            // Same guard as in GLFragmentShader: repeated Dispose calls return early.
            if (this.disposed)

                return;
            this.disposed = true;
            base.Dispose(disposing);

        }
    }
}
