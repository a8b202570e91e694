/*
 * Formats a byte count as text with at most one decimal. Each unit is kept until the size reaches
 * ten of the next unit, so 10239 still shows as bytes.
 */
using System;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class LengthToHumanViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var size = (long)value;
            if (size < 1024 * 10)
                return string.Format("{0} bytes", size);
            if (size < 1024 * 1024 * 10)
                return string.Format("{0} kb", Math.Round(size / 1024.0, 1).ToString());
            // The L suffix makes the product a long, which avoids int overflow. Example: 15728640
            // is past 10 MiB, divides by 1048576 to 15, and shows as "15 Mb".
            if (size < 1024 * 1024 * 1024 * 10L)
                return string.Format("{0} Mb", Math.Round(size / 1024.0 / 1024.0, 1).ToString());

            return string.Format("{0} Gb", Math.Round(size / 1024.0 / 1024.0 / 1024.0, 1).ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
