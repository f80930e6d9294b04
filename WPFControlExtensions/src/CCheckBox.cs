using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    public class CheckChangedEventArgs : EventArgs
    {
        readonly bool isChecked;
        public CheckChangedEventArgs(bool _checked)
        {
            isChecked = _checked;
        }

        public bool Checked
        {
            get { return isChecked; }
        }
    }

    /// <summary>
    /// Check box that also reports each check and uncheck through OnCheckChanged with the new
    /// state, whether changed by a click, by code or by a binding.
    /// </summary>
    public class CCheckBox : CheckBox
    {
        public delegate void CheckChangedHandler(object sender, CheckChangedEventArgs e);
        public event CheckChangedHandler OnCheckChanged;

        public CCheckBox()
        {
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            CheckChanged(true);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            CheckChanged(false);
        }

        protected void CheckChanged(bool _checked)
        {
            if (OnCheckChanged != null)
            {
                OnCheckChanged(this, new CheckChangedEventArgs(_checked));
            }
        }
    }
}
