/*
 * Turns a MonoTorrent Priority into a display label. DoNotDownload reads as "Exclude", and each
 * other listed priority shows its own name.
 */
using MonoTorrent.Common;
using System;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class PriorityToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var priority = (Priority)value;
            switch (priority)
            {
            case Priority.DoNotDownload:
                return "Exclude";
            case Priority.Lowest:
                return "Lowest";
            case Priority.Low:
                return "Low";
            case Priority.Normal:
                return "Normal";
            case Priority.High:
                return "High";
            case Priority.Highest:
                return "Highest";
            case Priority.Immediate:
                return "Immediate";
            default:
                // A Priority value outside these cases throws instead of showing a blank label.
                // ConvertBack is not supported, so the label cannot be edited back.
                throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
