/*
 * Maps true to Visible and anything else, including null or a non-bool, to Hidden, which keeps the
 * element's layout space. ConvertBack gives true only for Visible; Hidden, Collapsed or any other
 * value gives false.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace DRAVOLIX.WPF.WPFTools
{
    public class BooleanToVisibileHiddenConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            if (value is Boolean)
            {
                result = (Boolean)value;
            }
            return result ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }

        #endregion
    }
}
