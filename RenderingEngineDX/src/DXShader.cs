/*
 * Holds one shader's source with its entry point and profile. Build compiles it into bytecode with
 * the D3D compiler, and Dispose releases that bytecode once, with the disposed flag making later
 * calls no-ops.
 */
using System;
using SharpDX.D3DCompiler;
using RenderingGeneric;

namespace RenderingEngineDX
{
    public class DXShader : Shader
    {
        protected ShaderBytecode ByteCode;
        protected string Entry;
        protected string Version;

        bool disposed;

        public DXShader(DXRenderingContext rc, string code, string name, string entry, string version)
            : base(rc, code, name)
        {
            Entry = entry;
            Version = version;
        }

        /// <summary>
        /// ByteCode stays null until Build runs, and each call compiles again.
        /// </summary>
        public override void Build(RenderingContext rc)
        {
            // compile the shader
            ByteCode = ShaderBytecode.Compile(Code, Entry, Version);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // dispose managed objects
                if (ByteCode != null) ByteCode.Dispose();
                ByteCode = null;
            }

            // call base
            disposed = true;
            base.Dispose(disposing);

        }





    }
}
