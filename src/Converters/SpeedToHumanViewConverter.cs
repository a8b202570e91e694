/*
 * Formats a rate in bytes per second. The value is divided by 1024 at each step until it rounds
 * below 1000, and fewer decimals are shown as the number grows.
 */
using System;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class SpeedToHumanViewConverter : IValueConverter
    {
        private static string[] formatStr = new string[] { "{0} b/s", "{0} kb/s", "{0} Mb/s", "{0} Gb/s", "{0} Tb/s", "{0} Pb/s", "{0} Eb/s" };

        private const double mul = 1.0 / 1024.0;

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var speed = System.Convert.ToInt64(value);

            // The cut is 1000, not 1024, so 1000 to 1023 moves up a unit and shows as 0.98 kb/s.
            if (speed < 1000)
                return string.Format(formatStr[0], speed);

            var factor = mul;


            // factor is 1/1024 raised to the power x. Example: 1536000 gives 1500 at kb, which is
            // too big, then 1.46484375 at Mb, shown as "1.46 Mb/s".
            for (int x = 1; x < formatStr.Length; ++x, factor *= mul)
            {
                var num = speed * factor;

                if (Math.Round(num) < 1000.0)
                {
                    if (Math.Round(num, 1) > 100)
                        return string.Format(formatStr[x], Math.Round(num));
                    if (Math.Round(num, 2) > 10)
                        return string.Format(formatStr[x], Math.Round(num, 1));

                    return string.Format(formatStr[x], Math.Round(num, 2));
                }
            }

            throw new ArgumentOutOfRangeException("Value too large", "value");
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
