/*
 * Extension methods on any object that forward by-name property wiring and setting to COPointer,
 * returning its result from the set.
 */
namespace WinFormControlExtensions
{
	public static class Extentions
	{
		public static void _WIREPROP(this object _object, string _property, object _target, string _targetproperty)
		{
			COPointer.ConnectPointers(_object, _property, _target, _targetproperty);
		}

		public static COPointer _SETPROP(this object _object, string _property, object _value)
		{
			return COPointer.SetValue(_object, _property, _value);
		}
	}
}
