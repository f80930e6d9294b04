/*
 * Converts between int and CGeometryObjectLine.CAPSTYLE for WPF binding. Convert casts the
 * incoming boxed int to the enum, and ConvertBack casts the enum back to int.
 */
using System;

using System.Windows.Data;

namespace MonolithCore
{
    public class CAPSTYLEToIntConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (CGeometryObjectLine.CAPSTYLE)(int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)((CGeometryObjectLine.CAPSTYLE)value);
        }
    }


}
