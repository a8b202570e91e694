/*
 * Runs the whole program end to end for each user job. Every Helpers.RunApp call starts the app on
 * the test's data folder, optionally with an activation argument (a torrent file path or a URI),
 * feeds it the listed commands and returns what it printed. Tests that call RunApp more than once
 * rely on state kept in that folder between runs, so the order of the runs inside a test matters.
 * Lines such as "#sleep 2500" give background work time before the next command. Bare lines after
 * a command answer the prompt that command opened.
 */
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Torrent.Tests
{
    /// <summary>
    /// One test a job, each through the program as the README starts it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The magnet carries two x.pe peers, so the torrent it adds starts with two peer entries.
        /// The country-filter test blocks the first peer's country and expects only the second peer
        /// to remain.
        /// </summary>
        const string Magnet = "magnet:?xt=urn:btih:0123456789abcdef0123456789abcdef01234567&dn=Mag&x.pe=1.0.1.5:6881&x.pe=1.0.16.9:6881";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own empty data folder
        /// and never sees another test's saved state.
        /// </summary>
        readonly string data = Helpers.NewFolder();

        (string Path, string Hash) Torrent(string name, int length = 100)
        {
            // Builds a torrent in a folder apart from the data folder, whose single file is length
            // bytes of 'x' under the given name. Returns its path and the hash that the share test
            // expects as its stored file name.
            return Helpers.MakeTorrent(Helpers.NewFolder(), name, Encoding.ASCII.GetBytes(new string('x', length)));
        }

        [Fact]
        public void Launch_ShowsTheModelWithTheStartedLine()
        {
            var output = Helpers.RunApp(this.data, null, "view");

            Assert.Contains("[0] Metro torrent started", output);
            Assert.Contains("Torrents: [0 items]", output);
            Assert.DoesNotContain("ad: start", output);
            // Each run ends by suspending the app; the relaunch test depends on this to carry
            // state into the next run.
            Assert.EndsWith("suspended", output.Trim());
        }

        [Fact]
        public void FileActivation_ListsTheTorrentWithItsFiles_SeedingWhenTheDataIsComplete()
        {
            var torrent = this.Torrent("movie.bin");
            // This empty first run must come first, because it creates Downloads/Torrents in the
            // data folder; without that folder WriteAllText would throw. Writing all 100 bytes of
            // 'x' before the second run lets the app find the data complete, so the torrent seeds
            // at 100 percent instead of downloading.
            Helpers.RunApp(this.data, null);
            File.WriteAllText(Path.Combine(this.data, "Downloads", "Torrents", "movie.bin"), new string('x', 100));

            // The sleep gives the app time to check the existing data before the torrent's state
            // is read.
            var output = Helpers.RunApp(this.data, torrent.Path, "#sleep 2500", "view Torrents[0]");

            Assert.Contains("Name: movie.bin", output);
            Assert.Contains("[0] DisplayPath=movie.bin Size=100 Percent=1 Priority=Normal", output);
            Assert.Contains("TorrentState: Seeding", output);
            Assert.Contains("PercentCompleted: 1", output);
        }

        [Fact]
        public void ProtocolActivation_AddsTheMagnetWithItsPeers_BadLinksAndFilesOnlyLog()
        {
            // The file has a .torrent name but is not a usable torrent, so opening it must only be
            // logged.
            var bad = Path.Combine(Helpers.NewFolder(), "bad.torrent");
            File.WriteAllText(bad, "d4:infoi1e");

            // The magnet without an xt hash and the bad file are both refused. Only the activation
            // magnet is listed, with no metadata yet and with its two peers.
            var output = Helpers.RunApp(this.data, Magnet, "uri magnet:?dn=nohash", "open " + bad, "view Torrents", "view Torrents[0].Peers", "view Log");

            Assert.Contains("[0] Files=[0 items] Peers=[2 items] Torrent=null Name=Mag TorrentState=Metadata HasMetadata=False", output);
            Assert.Contains("[0] IP=1.0.1.5:6881 CountryCode=CN", output);
            Assert.Contains("Could not add magnet:?dn=nohash", output);
            Assert.Contains("Could not open bad.torrent", output);
            Assert.DoesNotContain("[1] Files=", output);
        }

        [Fact]
        public void SuspendAndRelaunch_RestoresPositionsFlagsAndPriorities()
        {
            // The first run builds the state: two torrent files and a magnet, with the first
            // torrent stopped, the second paused and the second's file set to High.
            Helpers.RunApp(this.data, null, "open " + this.Torrent("a").Path, "open " + this.Torrent("b").Path, "uri " + Magnet,
                "click Torrents[0].StopCommand", "click Torrents[1].PauseCommand", "set Torrents[1].Files[0].Priority High");

            // The second run has no activation argument, so everything it shows was restored from
            // the data folder.
            var output = Helpers.RunApp(this.data, null, "view Torrents", "view Torrents[1].Files");

            Assert.Contains("Name=a TorrentState=Stopped HasMetadata=True PercentCompleted=0 BytesLeft=100 Stopped=True IsSuspendedByUser=False", output);
            Assert.Contains("Name=b TorrentState=Stopped HasMetadata=True PercentCompleted=0 BytesLeft=100 Stopped=False IsSuspendedByUser=True PushPriority=True", output);
            // A restored magnet without metadata is listed under its hash in upper case
            // (0123…abcdef… becomes 0123…ABCDEF…), not under its dn name Mag.
            Assert.Contains("[2] Files=[0 items] Peers=[0 items] Torrent=null Name=0123456789ABCDEF0123456789ABCDEF01234567 TorrentState=Metadata", output);
            Assert.Contains("[0] DisplayPath=b Size=100 Percent=0 Priority=High", output);
        }

        [Fact]
        public void SettingsCharm_OpensEachPanel()
        {
            // This folder is typed in as the answer to the folder picker that ChangeDownload
            // opens, and "1" answers the dialog that follows. DownloadFolder must then show this
            // path.
            var folder = Helpers.NewFolder();

            var output = Helpers.RunApp(this.data, null, "settings", "settings privacyPolicy",
                "settings generalSettings", "click ChangeDownload", folder, "1", "view Settings", "close",
                "settings proxySettings", "view Socks5Host", "close", "settings countryFilter");

            // Removing \r lets one expected string joined with \n match whatever line endings the
            // output uses.
            Assert.Contains("setting: privacyPolicy (Privacy Policy)\nsetting: generalSettings (Settings)\nsetting: proxySettings (Proxy Settings)\nsetting: countryFilter (Country Filtering)", output.Replace("\r", ""));
            Assert.Contains("launch: http://jujubasoftware.example/privacy/", output);
            Assert.Contains("popup: UserSettings", output);
            Assert.Contains("dialog: Download folder changed", output);
            Assert.Contains("DownloadFolder: " + folder, output);
            Assert.Contains("popup: ContentControl\nproxy.btguard.com", output.Replace("\r", ""));
            Assert.Contains("popup: CountryFilter", output);
        }

        [Fact]
        public void CountryFilter_RefusesBlockedPeers_AndFollowsTheSelection()
        {
            // CN is blocked before the magnet is added, so its peer is refused on arrival.
            // Clearing the selection in the panel must write an empty list back to the settings.
            var output = Helpers.RunApp(this.data, null, "set Settings.BlockCountryList CN", "uri " + Magnet, "view Torrents[0].Peers", "view Log",
                "settings countryFilter", "view Selection", "click ClearSelection", "close", "view Settings");

            Assert.Contains("Peer 1.0.1.5 refused: CN is blocked", output);
            Assert.Contains("[0] IP=1.0.16.9:6881 CountryCode=JP", output);
            Assert.DoesNotContain("IP=1.0.1.5", output);
            Assert.Contains("[0] Name=China Code=CN", output);
            // With Multiline, $ requires the BlockCountryList line to end right after the colon
            // and space, so only an empty value passes. \r is removed because $ matches only
            // before \n.
            Assert.Matches(new Regex("^BlockCountryList: $", RegexOptions.Multiline), output.Replace("\r", ""));
        }

        [Fact]
        public void Share_OffersTheTorrentFiles_OrSaysThereAreNone()
        {
            var torrent = this.Torrent("shared");

            // The first share runs when only a magnet is present, which has no .torrent file, so
            // it fails. After the file is opened, the second share offers it under its hash.
            var output = Helpers.RunApp(this.data, Magnet, "share", "open " + torrent.Path, "share");

            Assert.Contains("share failed: There are no torrent files to share yet.", output);
            Assert.Contains("share: Torrent files | 1 torrent file(s) | " + torrent.Hash + ".torrent", output);
        }

        [Fact]
        public void HideWhileDownloading_Toasts_AndTheNoticeCanBeTurnedOff()
        {
            // The torrent is running by the first hide, so each hide that toasts counts one
            // download to be paused.
            var output = Helpers.RunApp(this.data, this.Torrent("running").Path, "#sleep 2500", "hide", "show", "hide", "show", "toast", "2", "toast",
                "hide", "show", "dismiss", "hide");

            // The second hide comes while the first toast is up; after it is clicked, and after it is dismissed, the next hide toasts.
            Assert.Equal(3, Regex.Matches(output, "toast: 1 downloads will be paused").Count);
            Assert.Single(Regex.Matches(output, "dialog: Downloads paused"));
            Assert.Contains("2) Don't tell me again", output);
        }

        [Fact]
        public void About_AndTheRemoveAdsPurchaseStaysUnpaid()
        {
            // The line "2" answers the About dialog, after which the output must show the support
            // page being launched. The remove-ads purchase is then attempted and left unpaid.
            var output = Helpers.RunApp(this.data, null, "click AboutCommand", "2", "click RemoveAdsCommand", "view Log");

            Assert.Contains("dialog: Torrent 1.0.0.0 | By Garsavex software", output);
            Assert.Contains("launch: http://jujubasoftware.example/support/", output);
            Assert.Contains("store: purchase of remove-ads not completed", output);
            Assert.Contains("Ads not removed", output);
        }

        [Fact]
        public void Queue_RunsAtMostMaxActiveTorrents_AndStartsTheNextWhenOneStops()
        {
            // The limit of 1 is set before any torrent is added, so the second torrent waits as
            // Stopped. Stopping the first frees the slot, and the queue starts the second within
            // the sleep.
            var output = Helpers.RunApp(this.data, null, "set Settings.MaxActiveTorrents 1", "open " + this.Torrent("first").Path, "open " + this.Torrent("second").Path,
                "#sleep 2500", "view Torrents", "click Torrents[0].StopCommand", "#sleep 2500", "view Torrents");

            Assert.Contains("Name=first TorrentState=Downloading", output);
            Assert.Contains("Name=second TorrentState=Stopped", output);
            Assert.Contains("Name=first TorrentState=Stopped HasMetadata=True PercentCompleted=0 BytesLeft=100 Stopped=True", output);
            Assert.Contains("Name=second TorrentState=Downloading", output);
        }

        [Fact]
        public void UnhandledException_IsReportedToTelemetry()
        {
            // OpenFileCommand is given a plain string it cannot cast. The InvalidCastException
            // that follows must reach the telemetry log as an unhandled error.
            Helpers.RunApp(this.data, null, "click OpenFileCommand not-a-file");

            // The telemetry log is kept under local in the data folder, with tab-separated fields.
            var log = File.ReadAllText(Path.Combine(this.data, "local", "telemetry.log"));
            Assert.Contains("\tERROR\tUNHANDLED\tSystem.InvalidCastException", log);
        }

        [Fact]
        public void RssFeed_AddsNewLinks_RemembersTheNewest_SkipsPausedFeeds_AndForgetsOnDelete()
        {
            var torrent = this.Torrent("enclosed");
            var items = new List<string> { "<item><title>m</title><link>magnet:?xt=urn:btih:1111111111111111111111111111111111111111&amp;dn=FromFeed</link></item>" };
            // The server builds the feed from items on every request, so each Insert below changes
            // what the next run fetches. Insert(0) puts the newest item first, as feeds list them.
            var (server, address) = Helpers.Serve(path => path == "/a.torrent" ? File.ReadAllBytes(torrent.Path)
                : Encoding.UTF8.GetBytes("<rss><channel><title>My Feed</title>" + string.Concat(items) + "</channel></rss>"));
            var feed = address + "feed.xml";
            // This item has both an enclosure and a link; the Name=enclosed check shows the
            // torrent is taken from the enclosure.
            items.Insert(0, string.Format("<item><title>t</title><enclosure url=\"{0}a.torrent\" /><link>{0}page</link></item>", address));
            // The newest link fails to download, and its text is not in the form Uri gives it.
            items.Insert(0, "<item><enclosure url=\"http://127.0.0.1:1/gone.torrent?name=The File\" /></item>");

            // First run: the feed is added and both reachable items become torrents, while the
            // unreachable newest item fails.
            var added = Helpers.RunApp(this.data, null, "click AddRssUrlCommand " + feed, "#sleep 2000", "view Feeds", "view Torrents");
            // Second run, with no new items: nothing is added and nothing is reported as a
            // duplicate, so the feed remembered its newest item across runs.
            var again = Helpers.RunApp(this.data, null, "#sleep 2000", "view Log");
            items.Insert(0, "<item><link>magnet:?xt=urn:btih:2222222222222222222222222222222222222222&amp;dn=Newer</link></item>");
            // Third run: only the item inserted just above is picked up, and then the feed is
            // paused.
            var newer = Helpers.RunApp(this.data, null, "#sleep 2000", "view Log", "set Feeds[0].FeedStatus Paused");
            items.Insert(0, "<item><link>magnet:?xt=urn:btih:3333333333333333333333333333333333333333&amp;dn=WhilePaused</link></item>");
            // Fourth run: the paused feed is not read, so WhilePaused appears only after the feed
            // is deleted and added again. The re-added feed starts with no memory of what it saw
            // and meets Newer as a duplicate.
            var paused = Helpers.RunApp(this.data, null, "#sleep 2000", "view Log", "click Feeds[0].DeleteRssCommand", "view Feeds",
                "click AddRssUrlCommand " + feed, "#sleep 2000", "view Log");
            server.Stop();

            Assert.Contains("[0] Name=My Feed Url=" + feed + " FeedStatus=Active", added);
            Assert.Contains("Name=enclosed", added);
            Assert.Contains("Name=FromFeed", added);
            Assert.DoesNotContain("Added", again);
            Assert.DoesNotContain("already", again);
            Assert.Contains("Added Newer", newer);
            // Only the log before the feed is re-added, up to "Added feed", is checked here.
            Assert.DoesNotContain("WhilePaused is already", paused.Substring(0, paused.IndexOf("Added feed")));
            Assert.DoesNotContain("Added WhilePaused", paused.Substring(0, paused.IndexOf("Added feed")));
            Assert.Contains("Added WhilePaused", paused);
            Assert.Contains("Newer is already in the list", paused);
        }
    }
}
