/*
 * Shows a torrent's completion as a percentage followed by the bytes still left. The byte count
 * goes through a shared LengthToHumanViewConverter.
 */
using System;
using MonoTorrent.Client;
using Torrent.ViewModel;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class TorrentProgressToHumanViewConverter : IValueConverter
    {
        private static LengthToHumanViewConverter conv = new LengthToHumanViewConverter();

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var model = (TorrentModel)value;
            var ret = 0.0f;

            var ratio = (float)model.PercentCompleted;

            // The ratio is treated as a fraction from 0 to 1. It is floored to a tenth of a
            // percent, so 0.4567 shows as 45.6, and anything under 0.001 shows as 0. Only an exact
            // 1 shows "100%", with no size after it.
            if (ratio < 0.001f)
                ret = 0.0f;
            else if (ratio == 1.0f)
                return "100%";
            else
                ret = (float)Math.Floor(ratio * 10.0f * 100.0f) * 0.1f;
            return string.Format("{0}% ( {1} )", ret, conv.Convert(model.BytesLeft, null, null, null));
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
