/*
 * Turns a bool into "Yes" or "No" for display; any non-bool value, including null, shows "-".
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ObleNia.Pages
{
    public class YesNoToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var b = (bool)value;
                if (b == false)
                {
                    return "No";
                }
                return "Yes";
            }
            return "-";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported: any input yields null.
            return null;
        }
    }
}
