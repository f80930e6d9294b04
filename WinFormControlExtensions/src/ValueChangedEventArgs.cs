/*
 * Immutable event data carrying one double, set once in the constructor and exposed read-only
 * through Value.
 */
using System;
namespace WinFormControlExtensions
{
    public class ValueChangedEventArgs : EventArgs
    {
        readonly double mValue;
        public ValueChangedEventArgs(double _v)
        {
            mValue = _v;
        }
        public double Value
        {
            get
            {
                return mValue;
            }
        }
    }
    
}
