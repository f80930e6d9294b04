/*
 * A shader program keeps its uniforms in a name-keyed map and writes values to them through typed
 * Set overloads. Each overload silently does nothing when the name is absent. Double inputs are
 * narrowed to float before reaching Uniform. The program also holds three variant slots indexed by
 * SHADERVARIANTS, all pointing to itself until replaced. Subclasses supply Initialize, Prepare,
 * Commit and SetTexture.
 */
using System;
using System.Collections.Generic;
using CGeometrica;

namespace RenderingGeneric {

    public abstract class ShaderProgram : IDisposable {
    
        private RenderingContext context;

        public string Name;


        public Dictionary<string, Uniform> Uniforms = new Dictionary<string, Uniform>();

        /// <summary>
        /// Scratch slot reused as the out target of every lookup in the Set overloads. After a call
        /// it holds the last uniform found, or the default value when the name was missing.
        /// </summary>
        protected Uniform GU;//=null

        /// <summary>
        /// The model, view, projection and combined matrix helpers write to these fixed uniform
        /// names. A shader that declares a matrix under another name is simply not updated by those
        /// helpers.
        /// </summary>
        private string UModelMatrix = "uMMatrix4";

        private string UViewMatrix = "uVMatrix4";

        private string UProjectionMatrix = "uPMatrix4";

        private string UProjectionViewMatrix = "uPVMatrix4";


        private bool disposed;

        /// <summary>
        /// There is one slot per SHADERVARIANTS value, reached by casting the enum to int. The
        /// fixed size of 3 assumes the enum's values fall in 0 to 2; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        private ShaderProgram[] Variants = new ShaderProgram[3];
        public ShaderProgram GetVariant(SHADERVARIANTS sv) { return Variants[(int)sv]; }
        public void SetVariant(ShaderProgram s, SHADERVARIANTS v) { Variants[(int)v] = s; }

        public string ShaderDebug = "";

        public ShaderProgram(RenderingContext rc, string _name) {
            context = rc;
            Name = _name;
            // Every slot starts as this program, so GetVariant falls back to the base program
            // until SetVariant assigns another.
            for (int n = 0; n < 3; n++)
                Variants[n] = this;
        }

        public abstract void Initialize(string _vs, string _fs);

        public abstract void Initialize(string _fx);

        public abstract void Prepare();

        public abstract void Commit();

        public abstract void SetTexture(int reg, ITexture t);

        public virtual RenderingContext Context {
            get { return context; }
        }

        public virtual void SetModelMatrix(CMatrix m, bool transpose=false) {
            Set(UModelMatrix, m, transpose);
        }

        public virtual void SetViewMatrix(CMatrix m, bool transpose=false) {
            Set(UViewMatrix, m, transpose);
        }

        public virtual void SetProjectionMatrix(CMatrix m, bool transpose =false) {
            Set(UProjectionMatrix, m, transpose);
        }

        public virtual void SetProjectionViewMatrix(CMatrix m, bool transpose=false) {
            Set(UProjectionViewMatrix, m, transpose);
        }

        /// <summary>
        /// Writes a freshly constructed CMatrix, untransposed, to the model matrix uniform.
        /// </summary>
        public virtual void ReSetModelMatrix() {
            Set(UModelMatrix, new CMatrix(), false);
        }

        public virtual void Set(string _name, CMatrix m, bool transpose) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(m, transpose);
        }

        /// <summary>
        /// Only x, y and z of the CVector are sent, each cast to float. For example (1.5, 2, 3)
        /// becomes Set(1.5f, 2f, 3f).
        /// </summary>
        public virtual void Set(string _name, CVector v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set((float)v.x, (float)v.y, (float)v.z);
        }

        public virtual void Set(string _name, CVector2 v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(v);
        }

        public virtual void Set(string _name, CVector4 v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(v);
        }

        public virtual void Set(string _name, float [] v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(v);
        }

        public virtual void Set(string _name, float v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(v);
        }

        /// <summary>
        /// Narrowing to float loses precision: 0.1 becomes the nearest float, about 0.100000001.
        /// </summary>
        public virtual void Set(string _name, double v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set((float)v);
        }

        public virtual void Set(string _name, int v) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(v);
        }

        public virtual void Set(string _name, float x, float y, float z, float w) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(x, y, z, w);
        }

        public virtual void Set(string _name, float x, float y, float z) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(x, y, z);
        }

        public virtual void Set(string _name, float x, float y) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set(x, y);
        }

        public virtual void Set(string _name, double x, double y, double z, double w) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set((float)x, (float)y, (float)z, (float)w);
        }

        public virtual void Set(string _name, double x, double y, double z) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set((float)x, (float)y, (float)z);
        }

        public virtual void Set(string _name, double x, double y) {
            if (Uniforms.TryGetValue(_name, out GU))
                GU.Set((float)x, (float)y);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposed)
                return;
            disposed = true;
        }

        ~ShaderProgram() {
            Dispose(false);
        }
    }
}
