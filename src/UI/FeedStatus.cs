namespace Torrent.UI
{
    /// <summary>
    /// Active feeds are checked for new links; a new feed starts Active.
    /// </summary>
    public enum FeedStatus
    {
        Active,
        Paused
    }
}
