using System;
using Windows.UI.Xaml.Data;

namespace Torrent.Converters
{
    public class DownloadSeedRatioConverter: IValueConverter
    {
        /// <summary>
        /// Index 0 is NaN; float equality treats NaN as equal to itself, so IndexOf finds it.
        /// </summary>
        private static float[] ratios = new float[] { float.NaN, 0.09f, .17f, .2f, .25f, .33f, .5f, .66f, .75f, .80f, .83f, .91f};

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            float val = (float)value;

            // Zero maps to the NaN slot. A value not in the table gives -1 from IndexOf. The match
            // is exact float equality.
            if (val == 0)
                return 0;

            return Array.IndexOf(ratios, val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return ratios[(int)value];
        }
    }
}
