/*
 * Wraps one effect parameter and converts the engine's math types into SharpDX float types,
 * writing them with SetValue, or with SetResource for textures and samplers. Doubles and ints are
 * narrowed to float, so an int 3 is written as 3.0f and double precision is lost. The component
 * overloads build a Vector2, 3 or 4 and reuse the vector setters.
 */
using SharpDX.Toolkit.Graphics;
using RenderingGeneric;
using CGeometrica;
using SharpDX;

namespace RenderingEngineDX
{
    // a uniform variable object for effect shader programs
    public class DXUniform : Uniform
    {
        EffectParameter Param;

        public DXUniform(DXRenderingContext rc, string _name, DXShaderProgramFX _shader, EffectParameter param)
            : base(rc, _name, _shader)
        {
            // Param belongs to the effect itself, so writes land in the effect's constant buffers
            // and reach the GPU after the owning program's Commit.
            Param=param;
        }

        public void Set(SharpDX.Toolkit.Graphics.Texture t)
        {
            Param.SetResource(t);
        }
        public void Set(SharpDX.Toolkit.Graphics.SamplerState t)
        {
            Param.SetResource(t);
        }

        /// <summary>
        /// One scratch matrix shared by every instance. Set(CMatrix) overwrites all sixteen entries
        /// before each write, so nothing carries over between calls.
        /// </summary>
        static SharpDX.Matrix mm = new SharpDX.Matrix();

        public override void Set(CMatrix m,bool transpose)
        {
            // Without transpose, M is read column by column: M[0..3] fill the first column and
            // M[12] lands in M14. With transpose, M[0..3] fill the first row and M[12] lands in
            // M41.
            if (!transpose)
            {
                mm.M11 = (float)m.M[0]; mm.M12 = (float)m.M[4]; mm.M13 = (float)m.M[8]; mm.M14 = (float)m.M[12];
                mm.M21 = (float)m.M[1]; mm.M22 = (float)m.M[5]; mm.M23 = (float)m.M[9]; mm.M24 = (float)m.M[13];
                mm.M31 = (float)m.M[2]; mm.M32 = (float)m.M[6]; mm.M33 = (float)m.M[10]; mm.M34 = (float)m.M[14];
                mm.M41 = (float)m.M[3]; mm.M42 = (float)m.M[7]; mm.M43 = (float)m.M[11]; mm.M44 = (float)m.M[15];
            }
            else
            {
                mm.M11 = (float)m.M[0]; mm.M12 = (float)m.M[1]; mm.M13 = (float)m.M[2]; mm.M14 = (float)m.M[3];
                mm.M21 = (float)m.M[4]; mm.M22 = (float)m.M[5]; mm.M23 = (float)m.M[6]; mm.M24 = (float)m.M[7];
                mm.M31 = (float)m.M[8]; mm.M32 = (float)m.M[9]; mm.M33 = (float)m.M[10]; mm.M34 = (float)m.M[11];
                mm.M41 = (float)m.M[12]; mm.M42 = (float)m.M[13]; mm.M43 = (float)m.M[14]; mm.M44 = (float)m.M[15];
            }

            Param.SetValue(ref mm);
        }

        public void Set(ref SharpDX.Matrix m)
        {
            // Already a SharpDX matrix, so no reordering or conversion is applied.
            Param.SetValue(m);
        }


        public override void Set(CVector v)
        {
            Param.SetValue(new Vector3((float)v.x, (float)v.y, (float)v.z));
        }
        public override void Set(CVector4 v)
        {
            Param.SetValue(new Vector4((float)v.x, (float)v.y, (float)v.z, (float)v.w));
        }
        public override void Set(CVector2 v)
        {
            Param.SetValue(new Vector2((float)v.x, (float)v.y));
        }



        public void Set(Vector3 v)
        {
            Param.SetValue(v);
        }

        public override void Set(float[] v)
        {
            // The array is passed straight through without conversion.
            Param.SetValue(v);
        }

        public void Set(Vector4 v)
        {
            Param.SetValue(v);
        }

        public void Set(Vector2 v)
        {
            Param.SetValue(v);
        }

        public override void Set(float v)
        {
            Param.SetValue(v);
        }

        public override void Set(double v)
        {
            Param.SetValue((float)v);
        }

        public override void Set(int v)
        {
            Param.SetValue((float)v);
        }

        public override void Set(float x,float y,float z,float w)
        {
            Set(new Vector4(x,y,z,w));
        }


        public override void Set(float x,float y, float z)
        {
            Set(new Vector3(x,y, z));
        }
        public override void Set(float x, float y)
        {
            Set(new Vector2(x, y));
        }

        public override void Set(double x, double y, double z, double w)
        {
            Set(new Vector4((float)x,(float)y,(float)z, (float)w));
        }
        public override void Set(double x, double y, double z)
        {
            Set(new Vector3((float)x,(float)y, (float)z));
        }
        public override void Set(double x, double y)
        {
            Set(new Vector2((float)x, (float)y));
        }

    }
}
