/*
 * Wraps one uniform of a linked shader program. The constructor looks up the uniform's location by
 * name once, and each Set overload narrows doubles to floats and calls the matching glUniform
 * function. These calls write to the program that is currently in use, so the owning program must
 * be bound first. A location of -1, meaning the name is not an active uniform, makes GL ignore the
 * write.
 */
using CGeometrica;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using RenderingGeneric;

namespace GLGeometry
{
    public class GLUniform : Uniform
    {
        public int Location;
        ActiveUniformType UType;

        public GLUniform(GLRenderingContext rc, string _name, GLShaderProgram _shader, ActiveUniformType _type)
            :base(rc, _name, _shader)
        {
            UType = _type;
            // Requires _shader.ID to be a linked program; the result is -1 when Name is not an
            // active uniform.
            Location = GL.GetUniformLocation(_shader.ID, Name);
        }

        /// <summary>
        /// Scratch buffer shared by all GLUniform instances; its contents matter only during a
        /// single Set call.
        /// </summary>
        static float[] mm = new float[16];
        public override void Set(CMatrix m, bool transpose)
        {
            
            // Copies the 16 entries of m.M in their stored order; the transpose flag tells GL
            // whether to read them as rows or as columns.
            for (int i = 0; i < 16; i++)
            {
                mm[i] = (float)m.M[i];
            }
            GL.UniformMatrix4(Location, 1, transpose, mm);
        }

        static Matrix4 mf = new Matrix4();
        public void Set(ref Matrix4 m)
        {
            GL.UniformMatrix4(Location, false, ref m);
        }
        /// <summary>
        /// Narrows each of the 16 double entries into the shared mf and then reuses the Matrix4
        /// overload, so the upload is never transposed.
        /// </summary>
        public void Set(ref Matrix4d m)
        {
            mf.M11 = (float)m.M11;
            mf.M12 = (float)m.M12;
            mf.M13 = (float)m.M13;
            mf.M14 = (float)m.M14;
            mf.M21 = (float)m.M21;
            mf.M22 = (float)m.M22;
            mf.M23 = (float)m.M23;
            mf.M24 = (float)m.M24;
            mf.M31 = (float)m.M31;
            mf.M32 = (float)m.M32;
            mf.M33 = (float)m.M33;
            mf.M34 = (float)m.M34;
            mf.M41 = (float)m.M41;
            mf.M42 = (float)m.M42;
            mf.M43 = (float)m.M43;
            mf.M44 = (float)m.M44;
            this.Set(ref mf);
        }

        public override void Set(CVector v)
        {
            GL.Uniform3(Location, (float)v.x, (float)v.y, (float)v.z);
        }

        public override void Set(CVector4 v)
        {
            GL.Uniform4(Location, (float)v.x, (float)v.y, (float)v.z, (float)v.w);
        }
        public override void Set(CVector2 v)
        {
            GL.Uniform2(Location, (float)v.x, (float)v.y);
        }
        public void Set(ref Vector3 v)
        {
            GL.Uniform3(Location, (float)v.X, (float)v.Y, (float)v.Z);
        }
        public void Set(ref Vector3d v)
        {
            GL.Uniform3(Location, (float)v.X, (float)v.Y, (float)v.Z);
        }

        /// <summary>
        /// The array length selects the uniform size: 4 sends a vec4, 3 a vec3 and 2 a vec2. Any
        /// other length, including 0 or 1, sends nothing.
        /// </summary>
        public override void Set(float[] v)
        {
            if (v.Length == 4)
            {
                GL.Uniform4(Location, 1, v);
            }
            else if (v.Length == 3)
            {
                GL.Uniform3(Location, 1, v);
            }
            else if (v.Length == 2)
            {
                GL.Uniform2(Location, 1, v);
            }
        }

        public void Set(ref Vector4 v)
        {
            GL.Uniform4(Location, ref v);
        }
        public void Set(string _name, ref Vector4d v)
        {
            GL.Uniform4(Location, (float)v.X, (float)v.Y, (float)v.Z, (float)v.W);
        }
        public void Set(ref Vector2 v)
        {
            GL.Uniform2(Location, ref v);
        }
        public void Set(ref Vector2d v)
        {
            GL.Uniform2(Location, (float)v.X, (float)v.Y);
        }
        public override void Set(float v)
        {
            GL.Uniform1(Location, v);
        }

        public override void Set(double v)
        {
            GL.Uniform1(Location, (float)v);
        }

        /// <summary>
        /// Uses the integer form of glUniform1, as needed for int and sampler uniforms.
        /// </summary>
        public override void Set(int v)
        {
            GL.Uniform1(Location, v);
        }

        public override void Set(float x, float y, float z, float w)
        {
            GL.Uniform4(Location, x, y, z, w);
        }
        public override void Set(float x, float y, float z)
        {
            GL.Uniform3(Location, x, y, z);
        }
        public override void Set(float x, float y)
        {
            GL.Uniform2(Location, x, y);
        }

        /// <summary>
        /// Double components are narrowed to float, so values beyond float precision are rounded
        /// before upload.
        /// </summary>
        public override void Set(double x, double y, double z, double w)
        {
            GL.Uniform4(Location, (float)x, (float)y, (float)z, (float)w);
        }
        public override void Set(double x, double y, double z)
        {
            GL.Uniform3(Location, (float)x, (float)y, (float)z);
        }
        public override void Set(double x, double y)
        {
            GL.Uniform2(Location, (float)x, (float)y);
        }
    }
}
