using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Torrent.UI
{
    /// <summary>
    /// Shows a flag for CountryCode; the look comes from the default style for this type.
    /// </summary>
    public class FlagView : Control
    {
        public FlagView()
        {
            this.DefaultStyleKey = typeof(FlagView);
        }

        /// <summary>
        /// Defaults to null, so a new FlagView has no country until one is bound or set.
        /// </summary>
        public static readonly DependencyProperty CountryCodeProperty = DependencyProperty.Register("CountryCode", typeof(string), typeof(FlagView), new PropertyMetadata(null));
        public string CountryCode
        {
            get { return (string)GetValue(CountryCodeProperty); }
            set { SetValue(CountryCodeProperty, value); }
        }
    }
}
