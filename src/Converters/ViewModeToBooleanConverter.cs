using System;
using Torrent.UI;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class ViewModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            return value.Equals(Enum.ToObject(value.GetType(), parameter));
        }

        /// <summary>
        /// As in the other radio-button converters, an unchecked button returns UnsetValue, so that
        /// button can't overwrite the mode chosen by the checked one.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            // null   = value was reset
            // false  = radiobutton was checked off
            // true   = radiobutton was checked
            if (!true.Equals(value))                  // Prevent the state of inactive radiobutton
                return Windows.UI.Xaml.DependencyProperty.UnsetValue;

            // The parameter must already be a ViewMode. Unlike Convert, this line doesn't cast
            // from a number or other form.
            return (ViewMode)parameter;
        }
    }
}
