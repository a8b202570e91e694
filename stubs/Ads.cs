// Stand-in for the ad service's banner control (SimpleAdManagerControl): Start and Stop print one
// line each; no ad is fetched.
using Windows.UI.Xaml.Controls;

namespace SimpleAdManagerControl
{
    public sealed class SimpleAdControl : Control
    {
        public void Start()
        {
            Windows.UI.Xaml.Host.Print("ad: start");
        }

        public void Stop()
        {
            Windows.UI.Xaml.Host.Print("ad: stop");
        }
    }
}
