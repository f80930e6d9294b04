/*
 * A named uniform value raises PropertyChanged when its name or value changes, and a subclass
 * chosen from the value's runtime type pushes it to a shader in Apply. The base Apply does
 * nothing.
 */
using System.ComponentModel;
using CGeometrica;

namespace RenderingGeneric {
    /// <summary>
    /// base class for 
    /// </summary>
    public class UniformSetter : INotifyPropertyChanged {

        /// <summary>
        /// Picks the setter from the boxed value's runtime type. Both int and double map to their
        /// own setters, float shares the double setter, and the vector and matrix types map to
        /// their matching setters. A float array is routed by length: a length-1 array passes its
        /// single element, not the array, and lengths 2 to 4 pass the array itself. Any other type
        /// or array length, including null, returns null.
        /// </summary>
        public static UniformSetter Create(string _name, object _value) {
            if (_value is int)
                return new UniformSetterInt(_name, _value);
            if (_value is double)
                return new UniformSetterFloat(_name, _value);
            if (_value is float)
                return new UniformSetterFloat(_name, _value);
            if (_value is CMatrix)
                return new UniformSetterMatrix4(_name, _value);
            if (_value is CVector)
                return new UniformSetterFloat3(_name, _value);
            if (_value is CVector2)
                return new UniformSetterFloat2(_name, _value);
            if (_value is CVector4)
                return new UniformSetterFloat4(_name, _value);
            if (_value is float[]) {
                float[] x = _value as float[];
                if (x.Length == 1)
                    return new UniformSetterFloat(_name, x[0]);
                if (x.Length == 2)
                    return new UniformSetterFloat2(_name, x);
                if (x.Length == 3)
                    return new UniformSetterFloat3(_name, x);
                if (x.Length == 4)
                    return new UniformSetterFloat4(_name, x);
            }
            return null;
        }

        protected string mName = "";
        public string Name {
            get {
                return mName;
            }
            set {
                mName = value;
                NotifyPropertyChanged("Name");
            }
        }

        protected object mValueObject;

        public virtual object ValueObject {
            get {
                return mValueObject;
            }
            set {
                mValueObject = value;
                NotifyPropertyChanged("ValueObject");
            }
        }

        /// <summary>
        /// Both setters raise PropertyChanged here, but no handler can be attached yet, so nothing
        /// is notified.
        /// </summary>
        protected UniformSetter(string _name, object _value) {
            Name = _name;
            ValueObject = _value;
        }

        public virtual void Apply(ShaderProgram _shader) {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
