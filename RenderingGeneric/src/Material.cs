/*
 * A named set of shader, uniform settings and slot-indexed textures that registers itself in its
 * context's material table when constructed. Apply binds the textures and activates the shader
 * unless the context has a shader override, and it applies the uniforms in every case.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CGeometrica;

namespace RenderingGeneric
{
    using System.Collections.Generic;

    public class Material
    {
        public RenderingContext Context;

        public string Name;

        // Textures stored by slot index
        public Dictionary<int, ITexture> Textures = new Dictionary<int, ITexture>();

        public ShaderProgram Shader;

        public UniformSettings Uniforms;

        public Material(RenderingContext rc, string _name, ShaderProgram _shader, UniformSettings _uniforms)
        {
			Context = rc;
			Name = _name;
            Uniforms = _uniforms;
            this.Shader = _shader;
            // A later material with the same name replaces this entry in the context table.
            Context.Materials[Name] = this;
        }

        public void SetTexture(string _textureName, int _index) 
        {
            // Unknown names are ignored, leaving the slot as it was.
            if (Context.Textures.ContainsKey(_textureName)) {
                SetTexture((ITexture)Context.Textures[_textureName], _index);
            }
        }

        public void SetTexture(ITexture _texture, int _index)
        {
            // Passing null clears the slot; otherwise the texture replaces whatever the slot held.
            if(_texture == null)
            {
                if (Textures.ContainsKey(_index))
                    Textures.Remove(_index);
            }
            else
                Textures[_index] = _texture;
        }

        public void Apply(RenderingContext rc)
        {
            if (rc.CurrentShaderOverride == null)
            {
                foreach (KeyValuePair<int, ITexture> pair in Textures)
                    rc.BindTexture(pair.Value, pair.Key);

                rc.UseShader(Shader);
            }

			rc.ApplyUniforms(Uniforms);
        
        }

    }
}
