using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Common.ComponentModel;
using Common.Input;
using MonoTorrent.Client;
using MonoTorrent.Common;
using Torrent.State;
using Torrent.UI;
using Torrent.Utils;
using Windows.Storage;
using Windows.UI.Xaml;

namespace Torrent.ViewModel
{
    /// <summary>
    /// Main view model: the engine with its torrents, the feeds, the log the screen shows and the
    /// speed chart's data. Torrents and feeds are saved in the local folder by ShutdownAsync and
    /// read back by EnsureInitializedAsync.
    /// </summary>
    class TorrentAppModel : ViewModelBase
    {
        private const string StateFileName = "TorrentState.xml";
        private const string FeedsFileName = "Feeds.xml";

        private ClientEngine engine;
        private DispatcherTimer refreshTimer;
        private DispatcherTimer feedTimer;

        public TorrentAppModel()
        {
            this.Log = new ObservableCollection<string>();
            this.Torrents = new ObservableCollection<TorrentModel>();
            this.Feeds = new ObservableCollection<FeedModel>();
            this.VolumeDownPerSecond = new ObservableCollection<int>();
            this.VolumeUpPerSecond = new ObservableCollection<int>();
            this.OpenFileCommand = new RoutedCommand(async o => await this.OpenFileAsync((IStorageFile)o));
            this.AddMagnetCommand = new RoutedCommand(o => this.AddMagnet((string)o));
            this.AddRssUrlCommand = new RoutedCommand(async o => await this.AddRssUrlAsync((string)o));
            this.DeleteRssCommand = new RoutedCommand(o => this.DeleteRss((FeedModel)o));
            this.RemoveAdsCommand = new RoutedCommand(async o => await this.RemoveAdsAsync());
            this.AboutCommand = new RoutedCommand(async o => await App.Current.ShowAboutAsync());
        }

        public event EventHandler PremiumDialogDisplayed;

        public Settings Settings { get; private set; }
        public ObservableCollection<string> Log { get; private set; }
        public ObservableCollection<TorrentModel> Torrents { get; private set; }
        public ObservableCollection<FeedModel> Feeds { get; private set; }
        public ObservableCollection<int> VolumeDownPerSecond { get; private set; }
        public ObservableCollection<int> VolumeUpPerSecond { get; private set; }
        public RoutedCommand OpenFileCommand { get; private set; }
        public RoutedCommand AddMagnetCommand { get; private set; }
        public RoutedCommand AddRssUrlCommand { get; private set; }
        public RoutedCommand DeleteRssCommand { get; private set; }
        public RoutedCommand RemoveAdsCommand { get; private set; }
        public RoutedCommand AboutCommand { get; private set; }

        /// <summary>
        /// Starts the engine with the settings, restores the saved torrents and feeds, then starts
        /// the refresh and feed timers. Does nothing the second time.
        /// </summary>
        public async Task EnsureInitializedAsync()
        {
            if (this.engine != null)
                return;
            this.Settings = new Settings(this);
            if (this.Settings.DownloadFolder == null)
            {
                var folderSet = new TaskCompletionSource<bool>();
                this.Settings.PropertyChanged += (s, e) => folderSet.TrySetResult(true);
                await folderSet.Task;
            }
            await GeoIP.InitializeAsync();
            this.engine = new ClientEngine(new EngineSettings());
            this.engine.ConnectionManager.BanPeer += this.engine_BanPeer;
            this.ApplySettings();
            this.Settings.PropertyChanged += this.Settings_PropertyChanged;
            ShareManager.Instance.Initialize(this.Torrents);

            await this.LoadStateAsync();
            foreach (var feed in await LoadAsync<List<FeedModel>>(FeedsFileName) ?? new List<FeedModel>())
                this.Feeds.Add(feed);

            this.refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            this.refreshTimer.Tick += this.refreshTimer_Tick;
            this.refreshTimer.Start();
            this.feedTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(15) };
            this.feedTimer.Tick += this.feedTimer_Tick;
            this.feedTimer.Start();
            this.feedTimer_Tick(this.feedTimer, null);
        }

        /// <summary>
        /// Saves the torrents and feeds, then stops the engine.
        /// </summary>
        public async Task ShutdownAsync()
        {
            this.refreshTimer.Stop();
            this.feedTimer.Stop();
            var state = new TorrentStateDictionary();
            for (int i = 0; i < this.Torrents.Count; i++)
                state.Add(this.Torrents[i].GetState(i));
            await SaveAsync(StateFileName, state);
            await SaveAsync(FeedsFileName, this.Feeds.ToList());
            this.engine.Dispose();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaxActiveTorrents")
                this.UpdateQueue();
            else
                this.ApplySettings();
        }

        /// <summary>
        /// Hands the settings to the engine; Settings keeps the speeds in kilobytes a second, the
        /// engine takes bytes.
        /// </summary>
        private void ApplySettings()
        {
            var engineSettings = this.engine.Settings;
            engineSettings.GlobalMaxDownloadSpeed = this.Settings.MaxDownloadSpeed * 1024;
            engineSettings.GlobalMaxUploadSpeed = this.Settings.MaxUploadSpeed * 1024;
            engineSettings.GlobalMaxConnections = this.Settings.MaxConnections;
            engineSettings.ListenPort = this.Settings.Port;
            engineSettings.AllowPortForwarding = this.Settings.UseUpnp;
            engineSettings.DownloadSeedRatio = this.Settings.DownloadSeedRatio;
            engineSettings.Socks5Enabled = this.Settings.Socks5Enabled;
            engineSettings.Socks5Host = this.Settings.Socks5Host;
            engineSettings.Socks5Port = this.Settings.Socks5Port;
            engineSettings.Socks5Login = this.Settings.Socks5Login;
            engineSettings.Socks5Password = this.Settings.Socks5Password;
        }

        /// <summary>
        /// Refuses peers from the blocked countries.
        /// </summary>
        private void engine_BanPeer(object sender, AttemptConnectionEventArgs e)
        {
            var country = GeoIP.ResolveIpToCountry(IPAddress.Parse(e.Peer.ConnectionUri.Host));
            if (this.Settings.IsBlockedCountry(country))
            {
                e.BanPeer = true;
                this.Log.Add(string.Format("Peer {0} refused: {1} is blocked", e.Peer.ConnectionUri.Host, country));
            }
        }

        /// <summary>
        /// At most MaxActiveTorrents torrents run, taken in list order; stopped and user-paused
        /// ones are passed over, and the others wait stopped until a place is free.
        /// </summary>
        private void UpdateQueue()
        {
            int running = 0;
            foreach (var torrent in this.Torrents.Where(t => !t.Stopped && !t.IsSuspendedByUser))
                torrent.Queue(running++ < this.Settings.MaxActiveTorrents);
        }

        private void refreshTimer_Tick(object sender, object e)
        {
            foreach (var torrent in this.Torrents)
                torrent.Update();
            this.VolumeDownPerSecond.Add(this.engine.TotalDownloadSpeed);
            this.VolumeUpPerSecond.Add(this.engine.TotalUploadSpeed);
        }

        private async void feedTimer_Tick(object sender, object e)
        {
            foreach (var feed in this.Feeds.Where(f => f.FeedStatus == FeedStatus.Active).ToList())
                await this.CheckFeedAsync(feed);
        }

        private TorrentModel Add(TorrentManager manager, string name, Torrent.State.TorrentState state)
        {
            this.engine.Register(manager);
            var model = new TorrentModel(manager, name, this.UpdateQueue);
            if (state != null)
                model.Restore(state);
            this.Torrents.Add(model);
            this.UpdateQueue();
            return model;
        }

        private bool IsListed(InfoHash hash, string name)
        {
            if (this.Torrents.Any(t => t.Manager.InfoHash.Equals(hash)))
            {
                this.Log.Add(name + " is already in the list");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a .torrent; a copy named by its hash is kept in the local folder.
        /// </summary>
        private async Task OpenFileAsync(IStorageFile file)
        {
            try
            {
                byte[] data;
                using (var stream = await file.OpenStreamForReadAsync())
                using (var buffer = new MemoryStream())
                {
                    await stream.CopyToAsync(buffer);
                    data = buffer.ToArray();
                }
                var torrent = MonoTorrent.Common.Torrent.Load(data);
                if (this.IsListed(torrent.InfoHash, torrent.Name))
                    return;
                var copy = await ApplicationData.Current.LocalFolder.CreateFileAsync(torrent.InfoHash.ToHex() + ".torrent", CreationCollisionOption.ReplaceExisting);
                await FileIO.WriteBytesAsync(copy, data);
                this.Add(new TorrentManager(MonoTorrent.Common.Torrent.Load(copy.Path), this.Settings.DownloadFolder), torrent.Name, null);
                this.Log.Add("Added " + torrent.Name);
            }
            catch (Exception ex)
            {
                this.Log.Add(string.Format("Could not open {0}: {1}", file.Name, ex.Message));
            }
        }

        private void AddMagnet(string link)
        {
            try
            {
                var magnet = new MagnetLink(link);
                var name = magnet.Name ?? magnet.InfoHash.ToHex();
                if (this.IsListed(magnet.InfoHash, name))
                    return;
                this.Add(new TorrentManager(magnet, this.Settings.DownloadFolder), name, null);
                this.Log.Add("Added " + name);
            }
            catch (Exception ex)
            {
                this.Log.Add(string.Format("Could not add {0}: {1}", link, ex.Message));
            }
        }

        /// <summary>
        /// A torrent kept in the local folder comes back from its copy, one without metadata as
        /// the magnet link of its hash.
        /// </summary>
        private async Task LoadStateAsync()
        {
            var states = await LoadAsync<TorrentStateDictionary>(StateFileName);
            if (states == null)
                return;
            foreach (var state in states.OrderBy(s => s.Position))
            {
                try
                {
                    var copy = await ApplicationData.Current.LocalFolder.TryGetItemAsync(state.Hash + ".torrent");
                    TorrentManager manager;
                    if (copy != null)
                        manager = new TorrentManager(MonoTorrent.Common.Torrent.Load(copy.Path), this.Settings.DownloadFolder);
                    else
                        manager = new TorrentManager(new MagnetLink("magnet:?xt=urn:btih:" + state.Hash), this.Settings.DownloadFolder);
                    if (state.Data != null && manager.HasMetadata)
                        manager.LoadFastResume(new FastResume(state.Data));
                    this.Add(manager, state.Hash, state);
                }
                catch (Exception ex)
                {
                    this.Log.Add(string.Format("Could not restore {0}: {1}", state.Hash, ex.Message));
                }
            }
        }

        private async Task AddRssUrlAsync(string url)
        {
            FeedModel feed;
            try
            {
                feed = await new RssManager(new Uri(url)).GetFeedInfoAsync();
                this.Feeds.Add(feed);
                this.Log.Add("Added feed " + feed.Name);
            }
            catch (Exception ex)
            {
                this.Log.Add(string.Format("Could not read feed {0}: {1}", url, ex.Message));
                return;
            }
            await this.CheckFeedAsync(feed);
        }

        /// <summary>
        /// Magnets go the way of AddMagnetCommand, downloaded files the way of OpenFileCommand.
        /// </summary>
        private async Task CheckFeedAsync(FeedModel feed)
        {
            Action<Exception> logError = ex => this.Log.Add(string.Format("Feed {0}: {1}", feed.Name, ex.Message));
            try
            {
                await new RssManager(new Uri(feed.Url)).FetchAsync((file, uri) => this.OpenFileCommand.Execute(file), this.AddMagnetCommand.Execute, logError);
            }
            catch (Exception ex)
            {
                logError(ex);
            }
        }

        private void DeleteRss(FeedModel feed)
        {
            this.Feeds.Remove(feed);
            RssManager.CleanupFeed(feed.Url);
        }

        private async Task RemoveAdsAsync()
        {
            if (this.PremiumDialogDisplayed != null)
                this.PremiumDialogDisplayed(this, EventArgs.Empty);
            var bought = await PurchaseMonitor.Instance.PayProductAsync(App.PRODUCT_PREMIUM);
            this.Log.Add(bought ? "Ads removed" : "Ads not removed: the purchase was not completed");
        }

        private static async Task SaveAsync<T>(string name, T value)
        {
            var file = await ApplicationData.Current.LocalFolder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
            using (var stream = await file.OpenStreamForWriteAsync())
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        private static async Task<T> LoadAsync<T>(string name) where T : class
        {
            var file = await ApplicationData.Current.LocalFolder.TryGetItemAsync(name) as IStorageFile;
            if (file == null)
                return null;
            using (var stream = await file.OpenStreamForReadAsync())
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
