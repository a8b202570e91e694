/*
 * Downloads an RSS feed once per instance and turns its newest items into torrent and magnet
 * links. The constructor starts the feed download, and both FetchAsync and GetFeedInfoAsync await
 * that same task before reading the cached text. FetchTorrentLinks scans up to 20 items with
 * regular expressions and stops at the link remembered in local settings under "feed_" plus the
 * feed URL, so only items newer than the previous fetch are returned. FetchAsync hands magnet
 * links to one callback and saves the other links as temporary .torrent files for the other
 * callback. CleanupFeed clears the remembered link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.IO;
using Torrent.ViewModel;
using Windows.Storage;
using Torrent.UI;
using System.Threading.Tasks;

namespace Torrent.Utils
{
    class RssManager
    {
        private readonly static RegexOptions _regOptions = RegexOptions.Singleline | RegexOptions.Multiline;
        private readonly static Regex regGetTorrents = new Regex("<link>(.+?)</link>", _regOptions);
        /// <summary>
        /// The lookbehind rejects a title that directly follows &lt;item&gt;, so the first match is
        /// normally the channel title rather than an item's.
        /// </summary>
        private readonly static Regex regGetFeedInfo = new Regex(@"(?<!<item>)<title>(.*?)</title>", _regOptions);
        private readonly static Regex regGetItems = new Regex("<item>(.+?)</item>", _regOptions);
        private readonly static Regex regEnclosure = new Regex("<enclosure url=\"(.+?)\"", _regOptions);
        private const int LINKS_COUNT = 20;

        private Uri uri;
        private string rssContent;
        /// <summary>
        /// Started once by the constructor and awaited by FetchAsync and GetFeedInfoAsync, so
        /// rssContent is set before either reads it.
        /// </summary>
        private Task initTask;
        private static ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;


        public RssManager(Uri uri)
        {
            this.uri = uri;
            initTask = GetRssContentAsync(uri);
        }

        private async Task GetRssContentAsync(Uri uri)
        {
            using (GZipHttpClient httpClient = new GZipHttpClient())
                this.rssContent = await httpClient.GetStringAsync(uri);
        }

        private List<Uri> FetchTorrentLinks()
        {
            // Null on a feed's first fetch or after CleanupFeed; then no item matches it, and up
            // to 20 links are taken.
            string lastLink = settings.Values["feed_" + uri.AbsoluteUri] as string;
            Match matchItems = regGetItems.Match(rssContent);
            List<Uri> result = new List<Uri>();
            // Because i++ is compared before incrementing, i passes at 0 through 19, so at most 20
            // items are read; the loop also ends when no further item matches.
            for (int i = 0; matchItems.Success && i++ < LINKS_COUNT; matchItems = matchItems.NextMatch())
            {
                var torrentItem = matchItems.Groups[1];

                var torrentLink = regEnclosure.Match(rssContent.Substring(torrentItem.Index, torrentItem.Length));

                // An enclosure URL is preferred, and the item's <link> is the fallback.
                if (!torrentLink.Success)
                {
                    torrentLink = regGetTorrents.Match(rssContent.Substring(torrentItem.Index, torrentItem.Length));
                }

                if (torrentLink.Success)
                {
                    // The inner match ran on a substring, so its group index is relative to the
                    // item. For example, an item at 100 with the URL at 15 inside it puts the URL
                    // at 115 in rssContent.
                    int linkIndex = torrentItem.Index + torrentLink.Groups[1].Index;
                    int linkLength = torrentLink.Groups[1].Length;

                    // Decoding turns entities such as &amp; back into characters, so the value
                    // compares with the stored link and parses as a URI.
                    string link = System.Net.WebUtility.HtmlDecode(rssContent.Substring(linkIndex, linkLength));
                    // Reaching the link saved by the last fetch means this item and all later ones
                    // were already seen.
                    if (link == lastLink) break;

                    Uri uri;
                    if (Uri.TryCreate(link, UriKind.Absolute, out uri))
                    {
                        // The first valid link is the newest, so it becomes the marker for the
                        // next fetch. It is saved here, before any download runs.
                        if (result.Count() == 0)
                        {
                            settings.Values["feed_" + this.uri.AbsoluteUri] = link; //first is new download link
                        }
                        result.Add(uri);
                    }
                }
            }

            return result;
        }

        private async Task<byte[]> DownloadTorrentContent(Uri url)
        {
            using (GZipHttpClient httpClient = new GZipHttpClient())
                return await httpClient.GetByteArrayAsync(url);
        }

        public async Task FetchAsync(Action<IStorageFile, Uri> torrentRecieved, Action<string> magnetRecieved, Action<Exception> exceptionOccured = null)
        {
            // Awaited outside the try, so a failed feed download throws to the caller instead of
            // reaching exceptionOccured.
            await initTask;

            try
            {
                List<Uri> torrentLinks = this.FetchTorrentLinks();
                if (magnetRecieved != null)
                {
                    foreach (Uri uri in torrentLinks.Where(l => l.Scheme == "magnet"))
                        magnetRecieved(uri.AbsoluteUri);
                }
                if (torrentRecieved != null)
                {
                    // The foreach body handles one link at a time; the parallel query only
                    // filters, and without ordering the links may arrive in any order.
                    foreach (Uri uri in torrentLinks.Where(l => l.Scheme != "magnet").AsParallel().WithDegreeOfParallelism(4))
                    {
                        // A failed download is reported like a failed save, and the remaining links
                        // are still fetched.
                        Exception exception = null;
                        // A new GUID name keeps files from repeated fetches from colliding in the
                        // temporary folder.
                        string name = Guid.NewGuid() + ".torrent";
                        try
                        {
                            byte[] content = await this.DownloadTorrentContent(uri);
                            StorageFile file = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(name);
                            await FileIO.WriteBytesAsync(file, content);
                            torrentRecieved(file, uri);
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }

                        if (exception != null && exceptionOccured != null)
                        {
                            exceptionOccured(exception);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (exceptionOccured != null)
                {
                    exceptionOccured(ex);
                }
            }
        }

        public async Task<FeedModel> GetFeedInfoAsync()
        {
            await initTask;
            var feedNameMatch = regGetFeedInfo.Match(rssContent);
            return new FeedModel()
            {
                Name = feedNameMatch.Success ? feedNameMatch.Groups[1].Value : "New feed",
                Url = uri.AbsoluteUri
            };
        }

        /// <summary>
        /// With the marker cleared, the next fetch for this feed takes up to 20 items again.
        /// </summary>
        public static void CleanupFeed(string absoluteUri)
        {
            settings.Values["feed_" + absoluteUri] = null;
        }
    }
}
