/*
 * Wraps a SharpDX Toolkit effect. Initialize(string) only stores the effect source; Prepare
 * compiles it the first time, builds the Effect and registers a DXUniform in Uniforms for every
 * effect parameter under its name. The Set overloads look a name up there and write through the
 * matching DXUniform, ignoring names the effect does not declare. Commit then uploads any constant
 * buffers marked dirty, so values set earlier reach the GPU only after it runs.
 */
using System;
using System.Text;
using System.IO;
using SharpDX.Toolkit.Graphics;
using RenderingGeneric;
using SharpDX;

namespace RenderingEngineDX
{
    public class DXShaderProgramFX : ShaderProgram
    {
        private string FXCode;
        public SharpDX.Toolkit.Graphics.Effect FX;

        bool disposed;

        public DXShaderProgramFX(DXRenderingContext _context, string _name)
            : base(_context, _name)
        {

        }

        public override void Initialize(string _fx)
        {
            FXCode = _fx;
        }

        public override void Initialize(string _vs, string _fs)
        {
        }

        public override void Commit()
        {
            // Before a successful Prepare there is no effect, so nothing is uploaded.
            if (FX == null) return;
            for (int i = 0; i < FX.ConstantBuffers.Count; i++)
            {
                if (FX.ConstantBuffers[i].IsDirty) FX.ConstantBuffers[i].Update();
            }
        }

        private MemoryStream GenerateStreamFromString(string value)
        {
            // Null is treated as an empty string, and the bytes are UTF-8.
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));
        }

        public override void Prepare()
        {
            // Compiles once; later Initialize calls do not replace a built effect.
            if (FX != null) return;
            var rc = Context as DXRenderingContext;

            try
            {
                EffectCompilerResult result = new EffectCompiler().Compile(FXCode, Path.GetTempPath());
                // Compiler messages are printed and construction is still attempted. If the Effect
                // constructor throws, the catch below prints the message, FX stays null and the
                // next Prepare tries again.
                if (result.HasErrors)
                {
                    for(int i=0;i<result.Logger.Messages.Count;i++)
                        Console.WriteLine(result.Logger.Messages[i].Text);
                }
                FX = new SharpDX.Toolkit.Graphics.Effect(rc.Device, result.EffectData);
                

              

                foreach (var p in FX.Parameters)
                {
                    Uniforms[p.Name] = new DXUniform(rc, p.Name, this, p);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public void Set(string _name, ref SharpDX.Matrix m)
        {
            if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(ref m);
        }

        public void Set(string _name, Vector3 v)
        {
            if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(v);
        }

        public void Set(string _name, Vector4 v)
        {
            if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(v);
        }

        public void Set(string _name, Vector2 v)
        {
            if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(v);
        }

        public void Set(string _name, SharpDX.Toolkit.Graphics.Texture t)
        {
            if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(t);
        }

        public void Set(string _name, SharpDX.Toolkit.Graphics.SamplerState t)
        {
            if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(t);
        }

        public void Set(string _name, int reg, ITexture t)
        {
            // The texture goes to _name and its sampler to _name + "Sampler", and a render target
            // binds its first colour target. Other texture types set nothing.
            if (t is DXTextureBase)
            {
                var txt = t as DXTextureBase;
                if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(txt.Texture);
                if (Uniforms.TryGetValue(_name + "Sampler", out GU)) (GU as DXUniform).Set(txt.Sampler);
            }
            else if (t is DXtexture3D)
            {
                var txt = t as DXtexture3D;
                if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(txt.Texture);
                if (Uniforms.TryGetValue(_name + "Sampler", out GU)) (GU as DXUniform).Set(txt.Sampler);
            }
            else if (t is DXFBO)
            {
                var txt = t as DXFBO;
                if (Uniforms.TryGetValue(_name, out GU)) (GU as DXUniform).Set(txt.RTarget[0]);
                if (Uniforms.TryGetValue(_name + "Sampler", out GU)) (GU as DXUniform).Set(txt.Sampler);
            }

        }

        public override void SetTexture(int reg, ITexture t)
        {
            // The register number picks the name, e.g. reg 1 binds "uTexture1" and
            // "uTexture1Sampler".
            Set("uTexture" + reg.ToString(), reg, t);
        }

          protected override void Dispose(bool disposing)
            {
                // Repeated Dispose calls return here, and the effect is released only on the
                // disposing path.
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    // dispose managed objects
                    if (FX != null) FX.Dispose();
                    FX = null;
                }

                // call base
                disposed = true;
                base.Dispose(disposing);
            }

    }
}
