/*
 * Maps priorities to the integers 0 to 6, in order from DoNotDownload to Immediate, for a numeric
 * control such as a slider, and maps them back. Convert and ConvertBack are inverses over these
 * cases, and any other value throws NotSupportedException.
 */
using MonoTorrent.Common;
using System;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class PriorityValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var priority = (Priority)value;
            switch (priority)
            {
            case Priority.DoNotDownload:
                return 0;
            case Priority.Lowest:
                return 1;
            case Priority.Low:
                return 2;
            case Priority.Normal:
                return 3;
            case Priority.High:
                return 4;
            case Priority.Highest:
                return 5;
            case Priority.Immediate:
                return 6;
            default:
                throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Convert.ToInt32 also takes a double and rounds it to the nearest integer, so a
            // slider value of 3.6 becomes 4, which is High. A result below 0 or above 6 throws.
            var numeric = System.Convert.ToInt32(value);
            switch (numeric)
            {
            case 0:
                return Priority.DoNotDownload;
            case 1:
                return Priority.Lowest;
            case 2:
                return Priority.Low;
            case 3:
                return Priority.Normal;
            case 4:
                return Priority.High;
            case 5:
                return Priority.Highest;
            case 6:
                return Priority.Immediate;
            default:
                throw new NotSupportedException();
            }
        }
    }
}
