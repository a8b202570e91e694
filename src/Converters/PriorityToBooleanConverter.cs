/*
 * Lets four toggles, with parameters High, Normal, Low and DoNotDownload, stand for the finer
 * MonoTorrent priorities. Convert checks the toggle whose group holds the current priority, and
 * ConvertBack returns that toggle's parameter only when it becomes checked.
 */
using MonoTorrent.Common;
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class PriorityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var requestedPriority = (Priority)parameter;
            var currentPriority = (Priority)value;
            // High also covers Highest and Immediate, and Low covers Lowest. A file set to any of
            // these therefore still checks one toggle, and a High request with value Highest gives
            // true.
            if (requestedPriority == Priority.High &&
                (currentPriority == Priority.High ||
                 currentPriority == Priority.Highest ||
                 currentPriority == Priority.Immediate))
                return true;
            if (requestedPriority == Priority.Normal && currentPriority == Priority.Normal)
                return true;
            if (requestedPriority == Priority.Low &&
                (currentPriority == Priority.Low || currentPriority == Priority.Lowest))
                return true;
            if (requestedPriority == Priority.DoNotDownload && currentPriority == Priority.DoNotDownload)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (!true.Equals(value))
                return DependencyProperty.UnsetValue;

            return parameter;
        }
    }
}
