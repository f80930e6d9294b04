/*
 * A name-keyed collection of uniform setters that can be built from name/value pairs, updated in
 * place, merged with another collection and applied to a shader in one pass. Setters added as
 * observable are also listed in UISetters for display.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RenderingGeneric {

    /// <summary>
    /// called once and sets uniforms to shader. mostly subclass it for specific needs
    /// </summary>
    public class UniformSettings : Dictionary<string, UniformSetter>, INotifyPropertyChanged {

        /// <summary>
        /// Arguments are read as alternating name and value. A pair whose name is not a string is
        /// skipped. A trailing unpaired element is ignored: with 5 arguments the loop uses indices
        /// 0 to 3 and drops index 4.
        /// </summary>
        public static UniformSettings Make(params object[] _par) {
            UniformSettings s = new UniformSettings();
            if (_par == null)
                return s;
            for (int n = 0; n < _par.Length-1; n+=2) {
                if (_par[n] is string)
                    s.Set(_par[n] as string, _par[n+1], false);
            }
            return s;
        }


        /// <summary>
        /// only 
        /// </summary>
        private ObservableCollection<UniformSetter> mUISetters = new ObservableCollection<UniformSetter>();

        public ObservableCollection<UniformSetter> UISetters {
            get {
                return mUISetters;
            }
            set {
                mUISetters = value;
                NotifyPropertyChanged("UISetters");
            }
        }

        /// <summary>
        /// An existing name keeps its setter object and only its ValueObject changes, so a value of
        /// a different type still goes to the original setter, and _isObservable is ignored. A new
        /// name goes through UniformSetter.Create; a null result, meaning an unsupported type, adds
        /// nothing.
        /// </summary>
        public void Set(string _name, object _value, bool _isObservable = false) {
            UniformSetter us = null;
            if (TryGetValue(_name, out us)) {
                us.ValueObject = _value;
                return;
            }
            us = UniformSetter.Create(_name, _value);
            if (us != null) {
                //this is how we add a value
                this[_name] = us;
                if (_isObservable)
                    UISetters.Add(us);
            }
        }

        public void SetIfNotThere(string _name, object _value, bool _isObservable = false) {
            if (ContainsKey(_name))
                return;
            Set(_name, _value, _isObservable);
        }

        /// <summary>
        /// Each setter is applied in dictionary enumeration order. A null shader is a no-op.
        /// </summary>
        public void Apply(ShaderProgram _shader) {
            if (_shader == null)
                return;
            foreach (KeyValuePair<string, UniformSetter> de in this)
                de.Value.Apply(_shader);
        }

        /// <summary>
        /// For keys already present, only the value is copied into the existing setter. Missing
        /// keys receive the other collection's setter instance itself, so both collections then
        /// share it and later changes show in both. That setter is added to UISetters only if it
        /// was observable in the source.
        /// </summary>
        public void Merge(UniformSettings _other) {
            if (_other == null)
                return;
            foreach (KeyValuePair<string, UniformSetter> de in _other) {
                if (ContainsKey(de.Key)) {
                    this[de.Key].ValueObject = de.Value.ValueObject;
                } else {
                    this[de.Key] = de.Value;
                    if (_other.UISetters.Contains(de.Value))
                        UISetters.Add(de.Value);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
