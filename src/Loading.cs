using Windows.UI.Xaml.Controls;

namespace Torrent
{
    /// <summary>
    /// Shown in the root frame while the main model initializes.
    /// </summary>
    public sealed class Loading : Page
    {
    }
}
