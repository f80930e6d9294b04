using System;
using System.Windows;
using System.Windows.Data;

namespace WPFControlExtensions
{
    /// <summary>
    /// Converts a boolean visibility value to something usable in other places (e.g. show a control only if visible, etc), as well as back to a valid
    /// visibility value.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Only a boxed true gives Visible. False, null and any non-bool value give Collapsed,
        /// never Hidden.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // for the time being, only caring about visibility
            if (value is bool && (bool)value == true)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true. Hidden, Collapsed and non-Visibility values give
            // false.
            if (value is Visibility && (Visibility)value == Visibility.Visible)
                return true;
            else
                return false;
        }

        #endregion
    }
}
