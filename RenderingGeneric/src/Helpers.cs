/*
 * Helper types for a rendering layer: abstract bases for shader uniforms and 3D textures, uniform
 * setters that convert loosely typed values and push them to a shader, and time-driven transitions
 * that interpolate a property on an owner object. Texture3D packs volume data into an RGBA byte
 * array with four bytes per voxel and raises NeedUpdate so the base Texture can upload it later.
 * Each UniformSetter normalizes what its ValueObject setter receives, stores it, passes it on to
 * the base setter, and Apply sends it to a ShaderProgram by Name. A TransitionVariable is ticked
 * with the current time: it advances its TransitionAnimation, computes an interpolated value,
 * writes it to the owner's property through reflection, and notifies the owner if it is a
 * TransitionListener.
 */
using System;
using System.Linq;
using System.Windows;

using CGeometrica;

namespace RenderingGeneric
{
    #region helpers
    #region UniformCollection
    public abstract class UniformCollection
    {
        protected UniformCollection()
        {
        }
    }
    #endregion
    #region Uniform
    /// <summary>
    /// Binds a uniform name to a ShaderProgram; the rc argument is not kept, and each typed Set
    /// overload is left to subclasses to deliver to that shader.
    /// </summary>
    public abstract class Uniform
    {
        public string Name;
        public ShaderProgram Shader;
        public Uniform(RenderingContext rc, string _name, ShaderProgram _shader)
        {
            Name = _name;
            Shader = _shader;
        }

        public abstract void Set(CMatrix m, bool transpose);
        public abstract void Set(CVector v);
        public abstract void Set(CVector4 v);
        public abstract void Set(CVector2 v);
        public abstract void Set(float[] v);
        public abstract void Set(float v);
        public abstract void Set(double v);
        public abstract void Set(int v);
        public abstract void Set(float x, float y, float z, float w);
        public abstract void Set(float x, float y, float z);
        public abstract void Set(float x, float y);
        public abstract void Set(double x, double y, double z, double w);
        public abstract void Set(double x, double y, double z);
        public abstract void Set(double x, double y);
    }
    #endregion
    #region Texture3D
    public abstract class Texture3D : Texture, IDisposable
    {
        public byte[] TextureData;
        public int Rx;
        public int Ry;
        public int Rz;
        /// <summary>
        /// Maps d from [_min,_max] onto 0..255: below _min gives 0, above _max gives 255, otherwise
        /// (d-_min)*_mul plus 0.5, truncated to round. With _min 0, _max 10 and _mul 25.5, d 5
        /// gives 127.5+0.5, which becomes 128.
        /// </summary>
        int Clamp(double d, double _min, double _max, double _mul)
        {
            if (d < _min) return 0;
            if (d > _max) return 255;
            return (byte)((d - _min) * _mul + 0.5d);
        }
        public Texture3D(RenderingContext rc, string _name)
            : base(rc, _name)
        {
            // The size fields start at 0, so this first Build always allocates 2*2*2*4 = 32 bytes.
            Build(2, 2, 2);
        }
        public Texture3D(RenderingContext rc, string _name, int _rx, int _ry, int _rz)
            : base(rc, _name)
        {
            Build(_rx, _ry, _rz);
        }
        public void Build(int _rx, int _ry, int _rz)
        {
            // Same size keeps the existing data and GPU object and does not set NeedUpdate; if all
            // three sizes are 0 on a fresh texture, this returns before TextureData is ever
            // allocated.
            if (_rx == Rx && _ry == Ry && _rz == Rz)
                return;
            Rx = _rx;
            Ry = _ry;
            Rz = _rz;
            TextureData = new byte[Rx * Ry * Rz * 4];
            // Releasing both managed and unmanaged resources makes the next update recreate the
            // texture at the new size instead of reusing the old one.
            DestroyManaged();
            DestroyUnManaged();
            NeedUpdate = true;
        }
        /// <summary>
        /// Fills red from _data and green from _data1, both scaled over [_min,_max]. Blue and alpha
        /// are constants. The size comes from _data alone, so _data1 must be at least as large in
        /// every dimension. Voxel (i,j,k) lands at byte 4*(i + Rx*(j + Ry*k)), with x varying
        /// fastest.
        /// </summary>
        public void Build(double[,,] _data, double[,,] _data1, byte _b, byte _a, double _min, double _max)
        {
            if (_data == null || _data1 == null)
                return;
            Build(_data.GetLength(0), _data.GetLength(1), _data.GetLength(2));
            // Scale factor for Clamp: _min -1 and _max 1 give 127.5 per unit, so 0 maps to 128.
            double cc = 255.0d / (_max - _min);
            int index = 0;
            for (int k = 0; k < Rz; k++)
                for (int j = 0; j < Ry; j++)
                    for (int i = 0; i < Rx; i++)
                    {
                        TextureData[index++] = (byte)Clamp(_data[i, j, k], _min, _max, cc);
                        TextureData[index++] = (byte)Clamp(_data1[i, j, k], _min, _max, cc);
                        TextureData[index++] = _b;
                        TextureData[index++] = _a;
                    }
            NeedUpdate = true;
        }
        /// <summary>
        /// Single-volume variant: only red carries data, and green, blue and alpha are fixed bytes.
        /// </summary>
        public void Build(double[,,] _data, byte _g, byte _b, byte _a, double _min, double _max)
        {
            if (_data == null)
                return;
            Build(_data.GetLength(0), _data.GetLength(1), _data.GetLength(2));
            double cc = 255.0d / (_max - _min);
            int index = 0;
            for (int k = 0; k < Rz; k++)
                for (int j = 0; j < Ry; j++)
                    for (int i = 0; i < Rx; i++)
                    {
                        TextureData[index++] = (byte)Clamp(_data[i, j, k], _min, _max, cc);
                        TextureData[index++] = _g;
                        TextureData[index++] = _b;
                        TextureData[index++] = _a;
                    }
            NeedUpdate = true;
        }
        /// <summary>
        /// Flat arrays are read in their stored order, one per channel in R,G,B,A order. A null
        /// array writes 0 to its channel. Each non-null array must hold at least _rx*_ry*_rz
        /// values.
        /// </summary>
        public void Build(double[] _data, double[] _data1, double[] _data2, double[] _data3, int _rx, int _ry, int _rz, double _min, double _max)
        {
            Build(_rx, _ry, _rz);
            double cc = 255.0d / (_max - _min);
            int count = Rx * Ry * Rz;
            byte z = (byte)0;
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                TextureData[index++] = (_data == null) ? z : (byte)Clamp(_data[i], _min, _max, cc);
                TextureData[index++] = (_data1 == null) ? z : (byte)Clamp(_data1[i], _min, _max, cc);
                TextureData[index++] = (_data2 == null) ? z : (byte)Clamp(_data2[i], _min, _max, cc);
                TextureData[index++] = (_data3 == null) ? z : (byte)Clamp(_data3[i], _min, _max, cc);
            }
            NeedUpdate = true;
        }
        /// <summary>
        /// Flat single-channel variant: red from _data, and the other three channels are constants.
        /// </summary>
        public void Build(double[] _data, int _rx, int _ry, int _rz, byte _g, byte _b, byte _a, double _min, double _max)
        {
            if (_data == null)
                return;
            Build(_rx, _ry, _rz);
            double cc = 255.0d / (_max - _min);
            int count = Rx * Ry * Rz;
            int index = 0;
            for (int i = 0; i < count; i++)
            {
                TextureData[index++] = (byte)Clamp(_data[i], _min, _max, cc);
                TextureData[index++] = _g;
                TextureData[index++] = _b;
                TextureData[index++] = _a;
            }
            NeedUpdate = true;
        }
        protected override void Bind()
        {
            base.Bind();
        }
        /// <summary>
        /// Builds a matrix whose per-axis scale is 1/d and offset is -p0/d, so applied as x/d -
        /// p0/d it sends _p0 to 0 and _p1 to 1. With p0.x 2 and p1.x 6, d is 4, and x 6 gives
        /// 1.5-0.5 = 1. A zero extent on any axis divides by zero.
        /// </summary>
        public CMatrix GetSpatialTextureMatrix(CVector _p0, CVector _p1)
        {
            CVector d = _p1 - _p0;
            CMatrix m = new CMatrix();
            m.SetTranslation(-_p0.x / d.x, -_p0.y / d.y, -_p0.z / d.z);
            m.SetDiagonal(1.0d / d.x, 1.0d / d.y, 1.0d / d.z, 1.0d);
            return m;
        }
    }
    #endregion

    #region Utility

    #region UniformSetters
    public class UniformSetterInt : UniformSetter
    {
        private int m;
        public UniformSetterInt(string _name, object _value) : base(_name, _value) { }
        /// <summary>
        /// Floats and doubles are truncated, so 2.9f becomes 2, and strings go through int.Parse,
        /// which throws on bad text. Any other type leaves the value unchanged. An unchanged value
        /// returns early, so the base setter is not called.
        /// </summary>
        public override object ValueObject { get { return m; } set { int k = m; if (value is float) k = (int)((float)value); else if (value is int) k = (int)value; else if (value is double) k = (int)((double)value); else if (value is string) k = int.Parse((string)value); if (k == m) return; m = k; base.ValueObject = m; } }
        /// <summary>
        /// Sends the stored int, not the last object assigned.
        /// </summary>
        public override void Apply(ShaderProgram _shader) { _shader.Set(Name, m); }
    }
    public class UniformSetterFloat : UniformSetter
    {
        private double m;
        public UniformSetterFloat(string _name, object _value) : base(_name, _value) { }
        /// <summary>
        /// Floats and ints are widened and strings parsed with double.Parse. An unchanged value
        /// returns early before the base setter is reached.
        /// </summary>
        public override object ValueObject { get { return m; } set { double k = m; if (value is float) k = (float)value; else if (value is double) k = (double)value; else if (value is int) k = (int)value; else if (value is string) k = double.Parse((string)value); if (k == m) return; m = k; base.ValueObject = m; } }
        public override void Apply(ShaderProgram _shader) { _shader.Set(Name, m); }
    }
    public class UniformSetterMatrix4 : UniformSetter
    {
        private CMatrix m = new CMatrix();
        public UniformSetterMatrix4(string _name, object _value) : base(_name, _value) { }
        /// <summary>
        /// A CMatrix is pasted into this setter's own matrix instance rather than replacing it.
        /// Other types leave it unchanged, but the base setter still receives it.
        /// </summary>
        public override object ValueObject { get { return m; } set { if (value is CMatrix) m.PasteFrom(value as CMatrix); base.ValueObject = m; } }
        public override void Apply(ShaderProgram _shader) { _shader.Set(Name, m, false); }
    }
    public class UniformSetterFloat3 : UniformSetter
    {
        private CVector v = new CVector();
        public UniformSetterFloat3(string _name, object _value) : base(_name, _value) { }
        public override object ValueObject
        {
            get { return v; }
            set
            {
                // Arrays shorter than 3 and unrecognized types leave v as it was; the base setter
                // is reached in every case.
                if (value is CVector)
                    v = (CVector)value;
                else if (value is float[])
                {
                    float[] k = (float[])value;
                    if (k.Length >= 3)
                        v.Set(k[0], k[1], k[2]);
                }
                else if (value is double[])
                {
                    double[] k = (double[])value;
                    if (k.Length >= 3)
                        v.Set(k[0], k[1], k[2]);
                }
                base.ValueObject = v;
            }
        }
        /// <summary>
        /// Edits v in place and raises change notices for both ValueObject and the axis, without
        /// going through the ValueObject setter.
        /// </summary>
        public virtual double X { get { return v.x; } set { v.x = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("X"); } }
        public virtual double Y { get { return v.y; } set { v.y = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("Y"); } }
        public virtual double Z { get { return v.z; } set { v.z = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("Z"); } }
        public override void Apply(ShaderProgram _shader) { _shader.Set(Name, v); }
    }
    public class UniformSetterFloat2 : UniformSetter
    {
        private double[] v = new double[2];
        public UniformSetterFloat2(string _name, object _value) : base(_name, _value) { }
        /// <summary>
        /// Takes x and y from a CVector2 or a CVector, dropping z, or from the first two entries of
        /// a float or double array. Shorter arrays are ignored.
        /// </summary>
        public override object ValueObject { get { return v; } set { if (value is CVector2) { CVector2 k = (CVector2)value; v[0] = k.x; v[1] = k.y; } else if (value is CVector) { CVector k = (CVector)value; v[0] = k.x; v[1] = k.y; } else if (value is float[]) { float[] k = (float[])value; if (k.Length >= 2) { v[0] = k[0]; v[1] = k[1]; } } else if (value is double[]) { double[] k = (double[])value; if (k.Length >= 2) { v[0] = k[0]; v[1] = k[1]; } } base.ValueObject = v; } }
        public virtual double X { get { return v[0]; } set { v[0] = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("X"); } }
        public virtual double Y { get { return v[1]; } set { v[1] = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("Y"); } }
        /// <summary>
        /// The two components go to the shader as separate doubles.
        /// </summary>
        public override void Apply(ShaderProgram _shader) { _shader.Set(Name, v[0], v[1]); }
    }
    public class UniformSetterFloat4 : UniformSetter
    {
        private double[] v = new double[4];
        public UniformSetterFloat4(string _name, object _value) : base(_name, _value) { }
        /// <summary>
        /// Accepts a CVector4 or an array of at least four numbers. Anything else leaves the
        /// components unchanged.
        /// </summary>
        public override object ValueObject { get { return v; } set { if (value is CVector4) { CVector4 k = (CVector4)value; v[0] = k.x; v[1] = k.y; v[2] = k.z; v[3] = k.w; } else if (value is float[]) { float[] k = (float[])value; if (k.Length >= 4) { v[0] = k[0]; v[1] = k[1]; v[2] = k[2]; v[3] = k[3]; } } else if (value is double[]) { double[] k = (double[])value; if (k.Length >= 4) { v[0] = k[0]; v[1] = k[1]; v[2] = k[2]; v[3] = k[3]; } } base.ValueObject = v; } }
        public virtual double X { get { return v[0]; } set { v[0] = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("X"); } }
        public virtual double Y { get { return v[1]; } set { v[1] = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("Y"); } }
        public virtual double Z { get { return v[2]; } set { v[2] = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("Z"); } }
        public virtual double W { get { return v[3]; } set { v[3] = value; NotifyPropertyChanged("ValueObject"); NotifyPropertyChanged("W"); } }
        public override void Apply(ShaderProgram _shader) { _shader.Set(Name, v[0], v[1], v[2], v[3]); }
    }
    #endregion

    #region Transition
    #region TransitionAnimation
    /// <summary>
    /// Tracks progress t from 0 to 1 as elapsed seconds divided by Duration, measured from
    /// StartTime.
    /// </summary>
    public class TransitionAnimation
    {
        public double t;
        public DateTime StartTime;
        public double Duration;
        public TransitionAnimation(double duration, DateTime now)
        {
            Duration = duration;
            Reset(now);
        }
        public virtual void Reset(DateTime now)
        {
            StartTime = now;
            t = 0;
        }
        public virtual void End()
        {
            t = 1.0d;
        }
        /// <summary>
        /// With Duration 2 and 0.5 s elapsed, t is 0.25. At 3 s t is capped at 1 and this call
        /// still returns true; only the next call returns false.
        /// </summary>
        public virtual bool Tick(DateTime now)
        {
            if (t == 1.0d)
                return false;
            t = (now - StartTime).TotalSeconds / Duration;
            if (t > 1)
                t = 1;
            return true;
        }
        /// <summary>
        /// True once t reaches 1, either by ticking past Duration or through End.
        /// </summary>
        public virtual bool IsOver
        {
            get
            {
                return t >= 1;
            }
        }
    }
#endregion

    #region TransitionVariable
    /// <summary>
    /// Holds the owner through a WeakReference so a running transition does not keep it alive. The
    /// target property is found by name with reflection. If no public property has that name, Pinfo
    /// is null, Name is empty, Current reads null and writes are dropped.
    /// </summary>
    public abstract class TransitionVariable
    {
        public TransitionAnimation Animation;
        public WeakReference Owner;
        System.Reflection.PropertyInfo Pinfo;
        public abstract void Reset(DateTime now, object _from, object _to);
        public abstract void ResetFromCurrent(DateTime now, object _to);
        protected abstract object ComputeCurrentValue();
        public abstract void Stop();
        public abstract void End();

        public TransitionVariable(object _owner, string _name, TransitionAnimation _animation)
        {
            Owner = new WeakReference(_owner);
            Pinfo = _owner.GetType().GetProperty(_name);
            Animation = _animation;
        }
        /// <summary>
        /// Stops once the owner is collected or the animation is over. The animation is advanced
        /// before the value is computed so the value uses the new t. The tick that reaches t = 1
        /// still writes the final value and notifies the owner.
        /// </summary>
        public bool Tick(DateTime now)
        {
            if (Owner == null || !Owner.IsAlive || Animation.IsOver)
                return false;
            Animation.Tick(now);
            Current = ComputeCurrentValue();
            if (Owner.Target is TransitionListener)
                (Owner.Target as TransitionListener).TransitionVariableChanged(this);
            return true;
        }
        public void Reset(DateTime now)
        {
            Animation.Reset(now);
        }
        public string Name { get{ if (Pinfo == null) return ""; return Pinfo.Name;}}
        /// <summary>
        /// Reads and writes the owner's property through reflection, and does nothing while the
        /// owner is collected or the property was not found.
        /// </summary>
        public object Current { get { if(Pinfo != null && Owner.IsAlive) return Pinfo.GetValue(Owner.Target, null); return null; } set { if(Pinfo != null && Owner.IsAlive) Pinfo.SetValue(Owner.Target, value, null); } }
    }
    #endregion
    #region TransitionVariableTyped
    public abstract class TransitionVariableTyped<T> : TransitionVariable
    {
        protected T from, to;
        public TransitionVariableTyped(object _owner, string _name, TransitionAnimation _animation, T _from, T _to)
            : base(_owner, _name, _animation)
        {
            from = _from;
            to = _to;
        }
        public override void Stop()
        {
        }
        /// <summary>
        /// Finishes at once: marks the animation complete and writes the target value to the owner.
        /// </summary>
        public override void End()
        {
            Animation.End();
            Current = to;
        }
        /// <summary>
        /// The arguments are cast to T, so values of another type throw. Restarting also resets
        /// StartTime and t to 0.
        /// </summary>
        public override void Reset(DateTime now, object _from, object _to)
        {
            from = (T)_from;
            to = (T)_to;
            Reset(now);
        }
        /// <summary>
        /// Starts from the owner's present property value, so a transition interrupted midway
        /// continues from where it stands. A missing property makes Current null, and casting that
        /// to a value type such as double throws.
        /// </summary>
        public override void ResetFromCurrent(DateTime now, object _to)
        {
            from = (T)Current;
            to = (T)_to;
            Reset(now);
        }
        public T From { get { return from; } }
        public T To { get { return to; } }
    }
    public class TransitionVariableDouble : TransitionVariableTyped<double>
    {
        public TransitionVariableDouble(object _owner, string _name, TransitionAnimation _animation, double _from, double _to) : base(_owner, _name, _animation, _from, _to) { }
        /// <summary>
        /// Linear interpolation: from 10 to 20 at t 0.25 gives 12.5.
        /// </summary>
        protected override object ComputeCurrentValue()
        {
            return from + (to - from) * Animation.t;
        }
    }
    public class TransitionVariableCVector : TransitionVariableTyped<CVector>
    {
        public TransitionVariableCVector(object _owner, string _name, TransitionAnimation _animation, CVector _from, CVector _to) : base(_owner, _name, _animation, _from, _to) { }
        protected override object ComputeCurrentValue()
        {
            // Same linear blend, using the CVector subtraction, scaling and addition operators.
            return from + (to - from) * Animation.t;
        }
    }
    #endregion

#endregion


    #endregion
    #endregion
}
