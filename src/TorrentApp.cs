namespace Torrent
{
    using Windows.UI.Xaml;

    /// <summary>
    /// The app as published: ads shown to users without the premium product, SOCKS proxy settings
    /// offered.
    /// </summary>
    sealed class TorrentApp : App
    {
        public TorrentApp()
        {
            this.ShowAds = true;
            this.EnableSocks = true;
        }

        static void Main(string[] args)
        {
            Application.Start(p => new TorrentApp());
        }
    }
}
