/*
 * Checks single rules of the app inside the test process, with the stub Windows types standing in
 * for the host. Covered are value converters, the GeoIP lookup, settings limits, the text box
 * number filters, the privacy page, the download folder picker and the two URL toolbars. Tests
 * that need a model build it with NewModelAsync, which awaits its initialization first. Tests
 * whose work finishes in the background poll with WaitUntil. Some tests redirect Console input and
 * output or set the current culture, which changes process-wide state the app reads.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Windows.Input;
using MonoTorrent.Client;
using MonoTorrent.Common;
using Torrent.Converters;
using Torrent.Extensions;
using Torrent.UI;
using Torrent.ViewModel;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace Torrent.Tests
{
    /// <summary>
    /// The rules the jobs rest on, in-process, with the stand-ins as the host.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Awaits EnsureInitializedAsync so the model is ready before a toolbar uses it.
        /// </summary>
        static async Task<TorrentAppModel> NewModelAsync()
        {
            var model = new TorrentAppModel();
            await model.EnsureInitializedAsync();
            return model;
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms (about 5 seconds), then asserts once more, so a condition
        /// that is still false fails the test.
        /// </summary>
        static async Task WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public void LengthAndSpeed_MoveUpAUnitAtTheirThresholds()
        {
            var length = new LengthToHumanViewConverter();
            var speed = new SpeedToHumanViewConverter();

            // Bytes switch to kb at 10 × 1024 = 10240, so 10239 stays in bytes. 10 Mb and 10 Gb
            // show each larger unit one factor of 1024 further up.
            Assert.Equal("10239 bytes", length.Convert(10239L, null, null, null));
            Assert.Equal("10 kb", length.Convert(10240L, null, null, null));
            Assert.Equal("10 Mb", length.Convert(10L * 1024 * 1024, null, null, null));
            Assert.Equal("10 Gb", length.Convert(10L * 1024 * 1024 * 1024, null, null, null));
            // Speeds keep three significant figures. For example, 150000 / 1024 = 146.48 gives 146
            // kb/s, 20000 / 1024 = 19.53 gives 19.5 kb/s, and 1500000 / 1048576 = 1.430 gives 1.43
            // Mb/s.
            Assert.Equal("999 b/s", speed.Convert(999, null, null, null));
            Assert.Equal("146 kb/s", speed.Convert(150000, null, null, null));
            Assert.Equal("19.5 kb/s", speed.Convert(20000, null, null, null));
            Assert.Equal("1.43 Mb/s", speed.Convert(1500000, null, null, null));
        }

        [Fact]
        public void Progress_ShowsPercentAndBytesLeft_AndPlain100WhenDone()
        {
            var path = Helpers.MakeTorrent(Helpers.NewFolder(), "two", new byte[32]).Path;
            var converter = new TorrentProgressToHumanViewConverter();
            Func<byte, object> show = bits =>
            {
                // Each call loads a fresh manager, so only the fast-resume bitfield in bits
                // decides which pieces count as done.
                var manager = new TorrentManager(MonoTorrent.Common.Torrent.Load(path), Helpers.NewFolder());
                manager.LoadFastResume(new FastResume(new[] { bits }));
                return converter.Convert(new TorrentModel(manager, "two", () => { }), null, null, null);
            };

            // The 32 bytes form two 16-byte pieces, marked from the high bit down. 0x80 marks the
            // first piece done, leaving 16 bytes, and 0xC0 marks both, shown as a bare 100%.
            Assert.Equal("0% ( 32 bytes )", show(0x00));
            Assert.Equal("50% ( 16 bytes )", show(0x80));
            Assert.Equal("100%", show(0xC0));
        }

        [Fact]
        public void Priorities_MapBothWays_AndGroupIntoFourButtons()
        {
            var value = new PriorityValueConverter();
            var button = new PriorityToBooleanConverter();

            // Every Priority must come back unchanged after Convert and then ConvertBack.
            foreach (Priority priority in Enum.GetValues(typeof(Priority)))
                Assert.Equal(priority, value.ConvertBack(value.Convert(priority, null, null, null), null, null, null));
            // ConvertBack also accepts a double: 3.0 maps to Normal, while 7 lies outside the
            // mapping and throws.
            Assert.Equal(Priority.Normal, value.ConvertBack(3.0, null, null, null));
            Assert.Throws<NotSupportedException>(() => value.ConvertBack(7, null, null, null));
            // The button converter groups neighbouring levels, so Immediate checks the High button
            // and Lowest checks the Low button.
            Assert.Equal(true, button.Convert(Priority.Immediate, null, Priority.High, null));
            Assert.Equal(true, button.Convert(Priority.Lowest, null, Priority.Low, null));
            Assert.Equal(false, button.Convert(Priority.Normal, null, Priority.High, null));
            // An unchecked button gives UnsetValue, which a binding takes as no value, so the
            // source priority is not overwritten.
            Assert.Same(DependencyProperty.UnsetValue, button.ConvertBack(false, null, Priority.High, null));
            Assert.Equal("Exclude", new PriorityToTextConverter().Convert(Priority.DoNotDownload, null, null, null));
        }

        [Fact]
        public void RadioButtonConverters_WriteBackOnlyTheCheckedValue()
        {
            var ratio = new DownloadSeedRatioConverter();

            // A ratio of 0 maps to button 0 and back; .5f maps to button 6 and back.
            Assert.Equal(0, ratio.Convert(0f, null, null, null));
            Assert.Equal(0, ratio.Convert(ratio.ConvertBack(0, null, null, null), null, null, null));
            Assert.Equal(6, ratio.Convert(.5f, null, null, null));
            Assert.Equal(.5f, ratio.ConvertBack(6, null, null, null));
            // The parameter is the button's index: checking button 1 writes Paused, while
            // unchecking a button writes nothing.
            Assert.Equal(FeedStatus.Paused, new FeedStatusToBooleanConverter().ConvertBack(true, null, 1, null));
            Assert.Same(DependencyProperty.UnsetValue, new FeedStatusToBooleanConverter().ConvertBack(false, null, 0, null));
            Assert.Equal(true, new FeedStatusToBooleanConverter().Convert(FeedStatus.Paused, null, 1, null));
            Assert.Same(DependencyProperty.UnsetValue, new EnumToBooleanConverter().ConvertBack(false, null, FeedStatus.Active, null));
            Assert.Same(DependencyProperty.UnsetValue, new ViewModeToBooleanConverter().ConvertBack(null, null, null, null));
            Assert.Equal('☰', new TorrentStateToHumanViewConverter().Convert(MonoTorrent.Common.TorrentState.Metadata, null, null, null));
        }

        [Fact]
        public async Task GeoIP_ResolvesKnownRanges_AndUnknownAsZZ()
        {
            await GeoIP.InitializeAsync();

            Assert.Equal("CN", GeoIP.ResolveIpToCountry(IPAddress.Parse("1.0.2.200")));
            Assert.Equal("JP", GeoIP.ResolveIpToCountry(IPAddress.Parse("1.0.31.255")));
            Assert.Equal("ZZ", GeoIP.ResolveIpToCountry(IPAddress.Parse("10.0.0.1")));
        }

        [Fact]
        public void Settings_ReplaceAnOutOfRangePort_AndBlockExactCodes()
        {
            var settings = new Settings();

            // Port 80 is refused and replaced with a port between 2050 and 65534, while 2049 is
            // kept exactly as given.
            settings.Port = 80;
            Assert.InRange(settings.Port, 2050, 65534);
            settings.Port = 2049;
            Assert.Equal(2049, settings.Port);
            // Codes are matched whole against the comma-separated list, and an empty list must not
            // block an empty code.
            settings.BlockCountryList = "CN,RU";
            Assert.True(settings.IsBlockedCountry("RU"));
            Assert.False(settings.IsBlockedCountry("US"));
            settings.BlockCountryList = string.Empty;
            Assert.False(settings.IsBlockedCountry(string.Empty));
        }

        [Fact]
        public void NumberFilters_KeepOnlyANumber()
        {
            // The invariant culture fixes '.' as the decimal separator that the float filter
            // accepts.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var integer = new TextBox();
            var real = new TextBox();
            TextBoxExtensions.SetIsInteger(integer, true);
            TextBoxExtensions.SetIsFloat(real, true);

            // Filtering runs on every Text assignment. Digits are kept ("a12b" gives 12), leading
            // zeros are dropped, and text with no number becomes 0.
            integer.Text = "a12b";
            Assert.Equal("12", integer.Text);
            integer.Text = "007";
            Assert.Equal("7", integer.Text);
            integer.Text = "x";
            Assert.Equal("0", integer.Text);
            // A trailing point is kept, so the user can go on typing the number after it.
            real.Text = "2.";
            Assert.Equal("2.", real.Text);
            real.Text = "2.5";
            Assert.Equal("2.5", real.Text);
            real.Text = "abc";
            Assert.Equal("0", real.Text);
        }

        [Fact]
        public async Task PrivacyPage_AcceptGivesOK_CancelThrows_AndTheContentComesBack()
        {
            var previous = new Grid();
            Window.Current.Content = previous;
            var page = new PrivacyPage();
            // AcceptCommand is read by reflection because the test knows the DataContext only as
            // an object.
            var accept = (ICommand)page.DataContext.GetType().GetProperty("AcceptCommand").GetValue(page.DataContext);

            // ShowAsync puts the page into Window.Current.Content and puts the previous content
            // back when the page closes, whether it was accepted or cancelled.
            var accepted = page.ShowAsync();
            Assert.Same(page, Window.Current.Content);
            accept.Execute(null);
            Assert.Equal(Common.UI.DialogResult.OK, await accepted);
            Assert.Same(previous, Window.Current.Content);

            var cancelled = new PrivacyPage().ShowAsync();
            // After cancelling, awaiting the operation throws OperationCanceledException or a
            // subclass such as TaskCanceledException, which ThrowsAnyAsync accepts.
            cancelled.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(async () => await cancelled);
            Assert.Same(previous, Window.Current.Content);
        }

        [Fact]
        public async Task DownloadFolderPicker_AsksAgainAfterACancel()
        {
            var folder = Helpers.NewFolder();
            var output = new StringWriter();
            // The scripted input runs in order. An empty line cancels the first folder picker, 1
            // answers the Create download folder dialog, and the folder path answers the second
            // picker.
            Console.SetIn(new StringReader("\n1\n" + folder + "\n"));
            Console.SetOut(output);

            var picked = await Utility.GetDownloadFolderAsync();

            // A Torrents subfolder is added under the picked folder and created on disk.
            Assert.Equal(Path.Combine(folder, "Torrents"), picked.Path);
            Assert.True(Directory.Exists(picked.Path));
            Assert.Contains("dialog: Create download folder | Please, set download folder for completed downloads", output.ToString());
            Assert.Equal(2, output.ToString().Split("folder picker:").Length - 1);
        }

        [Fact]
        public async Task MagnetToolbar_SubmitsOnlyMagnetLinks_ToTheModel()
        {
            var toolbar = new MagnetToolbar { DataContext = await NewModelAsync() };

            // Only magnet links enable the submit button; an http link to a .torrent file does
            // not.
            toolbar.Url = "http://example.invalid/file.torrent";
            Assert.False(toolbar.IsSubmitButtonEnabled);
            toolbar.Url = "magnet:?xt=urn:btih:4444444444444444444444444444444444444444&dn=Toolbar";
            Assert.True(toolbar.IsSubmitButtonEnabled);
            toolbar.GoUrlCommand.Execute(null);

            Assert.Equal("Toolbar", ((TorrentAppModel)toolbar.DataContext).Torrents.Single().Name);
            // Once the link is submitted, the button is disabled again.
            Assert.False(toolbar.IsSubmitButtonEnabled);
        }

        [Fact]
        public async Task RssToolbar_AddsTheFeedNamedFromTheChannel_AndItsLinks()
        {
            var (server, address) = Helpers.Serve(path => Encoding.UTF8.GetBytes(
                "<rss><channel><title>Channel</title><item><title>Item</title><link>magnet:?xt=urn:btih:5555555555555555555555555555555555555555&amp;dn=Linked</link></item></channel></rss>"));
            var model = await NewModelAsync();
            var toolbar = new RssToolbar { DataContext = model };

            // An ftp address does not enable the button.
            toolbar.Url = "ftp://127.0.0.1/feed.xml";
            Assert.False(toolbar.IsSubmitButtonEnabled);
            toolbar.Url = address + "feed.xml";
            toolbar.GoUrlCommand.Execute(null);

            // The feed is fetched in the background, so the test waits for its one torrent before
            // stopping the server and reading the model.
            await WaitUntil(() => model.Torrents.Count == 1);
            server.Stop();
            Assert.Equal("Channel", model.Feeds.Single().Name);
            Assert.Equal(FeedStatus.Active, model.Feeds.Single().FeedStatus);
            Assert.Equal("Linked", model.Torrents.Single().Name);
        }
    }
}
