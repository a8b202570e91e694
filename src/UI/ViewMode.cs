namespace Torrent.UI
{
    /// <summary>
    /// How the torrent list is shown; the view's radio buttons pass the values.
    /// </summary>
    public enum ViewMode
    {
    }
}
