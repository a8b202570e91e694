/*
 * Ties a FeedStatus to a radio button. Convert compares the value with the parameter turned into a
 * FeedStatus, and ConvertBack gives that FeedStatus only when the button is checked.
 */
using System;
using Torrent.UI;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class FeedStatusToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            return value.Equals(Enum.ToObject(typeof(FeedStatus), parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            // null   = value was reset
            // false  = radiobutton was checked off
            // true   = radiobutton was checked
            if (!true.Equals(value))
            {
                // UnsetValue leaves the source alone, so a button being unchecked does not
                // overwrite the status that another button set.
                return Windows.UI.Xaml.DependencyProperty.UnsetValue;
            }

            return Enum.ToObject(typeof(FeedStatus), parameter);
        }
    }
}
