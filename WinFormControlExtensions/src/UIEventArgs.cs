/*
 * Defines the event-argument classes that the custom controls pass to their handlers. Each class
 * carries an old and a new value taken from its constructor, plus a public CancelEvent flag that
 * starts false and that a handler may set.
 */
using System;

using System.Windows.Forms;


namespace WinFormControlExtensions
{
    #region Event Args
    /// <summary>
    /// Holds either a double pair or an int pair, depending on the constructor used; the other pair
    /// stays 0. For example, new ValueChangedEventArgs(3, 5) picks the int overload, fills
    /// OldIntValue and NewIntValue, and leaves both double fields at 0.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public bool CancelEvent = false;

        public double OldDoubleValue;
        public int OldIntValue;
        public double NewDoubleValue;
        public int NewIntValue;
        

        public ValueChangedEventArgs(double _oldValue, double _newValue)
        {
            OldDoubleValue = _oldValue;
            NewDoubleValue = _newValue;
        }

        public ValueChangedEventArgs(int _oldValue, int _newValue)
        {
            OldIntValue = _oldValue;
            NewIntValue = _newValue;
        }
    }

    /// <summary>
    /// Color is a struct, so OldValue and NewValue are copies that stay fixed whatever the control
    /// does later.
    /// </summary>
    public class ColorValueChanedEventArgs : EventArgs
    {
        public bool CancelEvent = false;

        public System.Drawing.Color OldValue;
        public System.Drawing.Color NewValue;
        

        public ColorValueChanedEventArgs(System.Drawing.Color _oldValue, System.Drawing.Color _newValue)
        {
            OldValue = _oldValue;
            NewValue = _newValue;
        }
    }
    /// <summary>
    /// Index pair for selection changes, with the same shape as ItemSelectedEventArgs.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public bool CancelEvent = false;

        public int OldValue;
        public int NewValue;

        public SelectionChangedEventArgs(int _oldvalue, int _newvalue)
        {
            OldValue = _oldvalue;
            NewValue = _newvalue;
        }
    }

    public class TextEnteredEventArgs : EventArgs
    {
        public bool CancelEvent = false;

        public string OldText;
        public string NewText;
        

        public TextEnteredEventArgs(string _oldText, string _newText)
        {
            OldText = _oldText;
            NewText = _newText;
        }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        public bool CancelEvent = false;

        public int OldIndex;
        public int NewIndex;

        public ItemSelectedEventArgs(int _oldIndex, int _newIndex)
        {
            OldIndex = _oldIndex;
            NewIndex = _newIndex;
        }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public bool CancelEvent = false;

        public int OldValue;
        public int NewValue;

        public ScrolledEventArgs(int _oldIndex, int _newIndex)
        {
            OldValue = _oldIndex;
            NewValue = _newIndex;
        }
    }
    #endregion
}
