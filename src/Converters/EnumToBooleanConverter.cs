/*
 * Maps an enum to a checked state: true when the value equals the parameter read as the value's
 * enum type; ConvertBack returns the parameter only on true.
 */
using System;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            return value.Equals(Enum.ToObject(value.GetType(), parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            if (!true.Equals(value))
                return Windows.UI.Xaml.DependencyProperty.UnsetValue;

            return parameter;
        }
    }
}
