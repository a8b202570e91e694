/*
 * Shows a flag image for a country code. Setting CountryCode runs a change callback that looks up
 * the image through the Flags.Instance indexer and stores it in Flag. Flag has a private setter,
 * so the template can bind to it but outside code cannot set it.
 */
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Torrent.UI
{
    public class FlagView : Control
    {
        public FlagView()
        {
            this.DefaultStyleKey = typeof(FlagView);
        }

        /// <summary>
        /// The callback runs only when the value changes; a null code clears Flag without a lookup.
        /// </summary>
        public static readonly DependencyProperty CountryCodeProperty = DependencyProperty.Register("CountryCode", typeof(string), typeof(FlagView), new PropertyMetadata(null, (d, e) => ((FlagView)d).Flag = e.NewValue == null ? null : Flags.Instance[(string)e.NewValue]));
        public string CountryCode
        {
            get { return (string)GetValue(CountryCodeProperty); }
            set { SetValue(CountryCodeProperty, value); }
        }

        /// <summary>
        /// The flag of CountryCode, for the template to show.
        /// </summary>
        public static readonly DependencyProperty FlagProperty = DependencyProperty.Register("Flag", typeof(ImageSource), typeof(FlagView), new PropertyMetadata(null));
        public ImageSource Flag
        {
            get { return (ImageSource)GetValue(FlagProperty); }
            private set { SetValue(FlagProperty, value); }
        }
    }
}
