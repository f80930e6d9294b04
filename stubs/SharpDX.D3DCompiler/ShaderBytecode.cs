// Stand-in for SharpDX.D3DCompiler (not served by any registry). The HLSL compiler is Microsoft's
// d3dcompiler library for Windows and is not rebuilt here: compiling throws NotSupportedException.
// Only the members RenderingEngineDX calls are declared.
using System;

namespace SharpDX.D3DCompiler
{
    /// <summary>
    /// Compiled shader code.
    /// </summary>
    public class ShaderBytecode : IDisposable
    {
        private ShaderBytecode()
        {
        }

        public static ShaderBytecode Compile(string shaderSource, string entryPoint, string profile)
        {
            throw new NotSupportedException("SharpDX.D3DCompiler stand-in: no HLSL compiler here (DirectX needs Windows).");
        }

        public static implicit operator byte[](ShaderBytecode shaderBytecode)
        {
            throw new NotSupportedException("SharpDX.D3DCompiler stand-in: no compiled shader code here (DirectX needs Windows).");
        }

        public void Dispose()
        {
        }
    }
}
