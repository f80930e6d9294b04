// Stand-in for SharpDX.Toolkit.Graphics effects and the Toolkit's effect compiler (not served by
// any registry). DirectX is a renderer and a device and is not rebuilt here: the HLSL compiler is a
// Windows library and an effect lives on the device, so compiling, making or using one throws
// NotSupportedException. Only the members RenderingEngineDX calls are declared.
using System;
using System.Collections.ObjectModel;
using SharpDX.Toolkit.Diagnostics;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Compiled effect bytecode and reflection.
    /// </summary>
    public sealed class EffectData
    {
        private EffectData()
        {
        }
    }

    public class EffectCompiler
    {
        public EffectCompilerResult Compile(string sourceCode, string filePath)
        {
            throw new NotSupportedException("SharpDX.Toolkit stand-in: no HLSL effect compiler here (DirectX needs Windows).");
        }
    }

    public sealed class EffectCompilerResult
    {
        private EffectCompilerResult()
        {
        }

        public EffectData EffectData { get; private set; }

        public Logger Logger { get; private set; }

        public bool HasErrors { get; private set; }
    }

    public class Effect : Component
    {
        public Effect(GraphicsDevice device, EffectData effectData)
        {
            throw StandIn.NoDevice();
        }

        public ReadOnlyCollection<EffectConstantBuffer> ConstantBuffers { get; private set; }

        public ReadOnlyCollection<EffectParameter> Parameters { get; private set; }

        public ReadOnlyCollection<EffectTechnique> Techniques { get; private set; }

        public EffectTechnique CurrentTechnique { get; private set; }
    }

    public class EffectTechnique
    {
        private EffectTechnique()
        {
        }

        public ReadOnlyCollection<EffectPass> Passes { get; private set; }
    }

    public class EffectPass
    {
        private EffectPass()
        {
        }

        public void Apply()
        {
            throw StandIn.NoDevice();
        }
    }

    public class EffectConstantBuffer
    {
        private EffectConstantBuffer()
        {
        }

        public bool IsDirty { get; private set; }

        public void Update()
        {
            throw StandIn.NoDevice();
        }
    }

    public class EffectParameter
    {
        private EffectParameter()
        {
        }

        public string Name { get; private set; }

        public void SetResource<T>(T resourceValue) where T : class
        {
            throw StandIn.NoDevice();
        }

        public void SetValue<T>(T value) where T : struct
        {
            throw StandIn.NoDevice();
        }

        public void SetValue<T>(T[] values) where T : struct
        {
            throw StandIn.NoDevice();
        }

        public void SetValue(ref Matrix value)
        {
            throw StandIn.NoDevice();
        }
    }
}
