using System;
using MonoTorrent.Common;
using Windows.UI.Xaml.Data;
namespace Torrent.Converters
{
    public class TorrentStateToHumanViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var state = (TorrentState)value;
            switch (state)
            {
            case TorrentState.Stopped:
                return '⬛';
            case TorrentState.Paused:
                return '\uE103';
            case TorrentState.Downloading:
                return '\uE118';
            case TorrentState.Seeding:
                return '\uE110';
            case TorrentState.Hashing:
                return '░';
            case TorrentState.Stopping:
                return '▣';
            case TorrentState.Error:
                return '\uE171';
            case TorrentState.Metadata:
                return '☰';
            default:
                // An unlisted state returns null instead of throwing, unlike the priority
                // converters.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
