/*
 * Holds the app's user settings in the local application data container, and every property setter
 * writes its new value through to storage and raises a change notification. Construction runs
 * Initialize, which fills in defaults for missing keys, copies the stored values into backing
 * fields and then resolves the download folder asynchronously. That folder is remembered through a
 * future-access-list token. If the entry is missing or the folder is gone, a new folder is created
 * under Downloads. Commands let the user pick another folder or open an external proxy
 * registration page.
 */
using Common.ComponentModel;
using Common.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.Pickers;

namespace Torrent.ViewModel
{
    class Settings : ViewModelBase
    {
        /// <summary>
        /// Fixed key under which the chosen download folder stays accessible between runs.
        /// </summary>
        private const string DownloadFolderToken = "B1907944-9DD0-46F5-BF3A-71BEEC7BDC32";
        /// <summary>
        /// Static, so every Settings object reads and writes the same stored values.
        /// </summary>
        static ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;
        static Random rnd = new Random();
        TorrentAppModel mvm;

        public Settings()
        {
            Initialize();
        }
        public Settings(TorrentAppModel torrentAppModel)
            : this()
        {
            mvm = torrentAppModel;
        }
        /// <summary>
        /// Runs synchronously up to its first await, so every backing field except the download
        /// folder is loaded before the constructor returns. DownloadFolder is filled in later,
        /// after the folder lookup completes.
        /// </summary>
        async void Initialize()
        {
            ChangeDownloadFolderCommand = new RoutedCommand(ChangeDownloadFolderCommandExecute);
            ObtainProxyCommand = new RoutedCommand(ObtainProxyCommandExecute);
            GetMoreInfoCommand = new RoutedCommand(GetMoreInfoCommandExecute);
            // Defaults are written only for keys never stored, so user changes survive restarts.
            // Every key read below therefore exists, apart from the proxy login, password and
            // enabled flag.
            if(settings.Values["MaxDownloadSpeed"]==null)
                settings.Values["MaxDownloadSpeed"] = 5000;
            if (settings.Values["MaxUploadSpeed"] == null)
                settings.Values["MaxUploadSpeed"] = 1000;
            if (settings.Values["MaxConnections"]==null)
                settings.Values["MaxConnections"] = 150;
            if (settings.Values["DownloadSeedRatio"] == null)
                settings.Values["DownloadSeedRatio"] = float.NaN;
            if (settings.Values["MaxActiveTorrents"]==null)
                settings.Values["MaxActiveTorrents"] = 3;
            // A first run picks a random port from 2050 to 65534 and stores it, so later runs keep
            // the same port.
            if (settings.Values["Port"] == null)
                settings.Values["Port"] = rnd.Next(2050, 65535);
            // Goes through the property, so the value is both stored and announced.
            if (settings.Values["UseUpnp"] == null)
                UseUpnp = true;
            if (settings.Values["BlockCountryList"] == null)
                settings.Values["BlockCountryList"] = string.Empty;
            if (settings.Values["Socks5Host"] == null)
                settings.Values["Socks5Host"] = "proxy.btguard.com";
            if (settings.Values["Socks5Port"] == null)
                settings.Values["Socks5Port"] = 1025;


            _Socks5Host = (string)settings.Values["Socks5Host"];

            _Socks5Port = settings.Values["Socks5Port"] == null ? 0 : (int)settings.Values["Socks5Port"];

            // No default exists for the login and password, so these casts yield null until the
            // user sets them.
            _Socks5Login = (string)settings.Values["Socks5Login"];

            _Socks5Password = (string)settings.Values["Socks5Password"];
            // Uses Equals instead of a cast, so a missing key reads as false rather than throwing.
            _Socks5Enabled = (true).Equals(settings.Values["Socks5Enabled"]);
            _MaxDownloadSpeed = (int)settings.Values["MaxDownloadSpeed"];
            _MaxUploadSpeed = (int)settings.Values["MaxUploadSpeed"];
            _MaxConnections = (int)settings.Values["MaxConnections"];
            _DownloadSeedRatio = (float)settings.Values["DownloadSeedRatio"];
            _MaxActiveTorrents = (int)settings.Values["MaxActiveTorrents"];
            _Port = (int)settings.Values["Port"];
            _UseUpnp = (bool)settings.Values["UseUpnp"];
            _BlockCountryList = (string)settings.Values["BlockCountryList"];
            // Mirrors the comma-separated list as a set for IsBlockedCountry lookups.
            blockedCountries = new HashSet<string>(_BlockCountryList.Split(','));
            var dlFolder = await GetDownloadFolderAsync();
            DownloadFolder = dlFolder.Path;
        }
        void ObtainProxyCommandExecute(object obj)
        {
            // Logs an event before opening the page. GetMoreInfoCommand does the same under its
            // own event name.
            App.Current.LogInformation("BTGUARD_CLICK2_1", string.Empty);
            LaunchRegistrationForProxyLink();
        }
        /// <summary>
        /// The launch task is not awaited, so the command returns as soon as the launch has
        /// started.
        /// </summary>
        static void LaunchRegistrationForProxyLink()
        {
            var launch = Windows.System.Launcher.LaunchUriAsync(new Uri("http://btguard.com/?a=AFFILIATE_ID"));
        }
        void GetMoreInfoCommandExecute(object obj)
        {
            App.Current.LogInformation("BTGUARD_CLICK2_2", string.Empty);
            LaunchRegistrationForProxyLink();
        }
        bool _Socks5Enabled;

        public bool Socks5Enabled
        {
            get { return _Socks5Enabled; }
            set
            {
                settings.Values["Socks5Enabled"] = _Socks5Enabled = value;
                OnPropertyChanged("Socks5Enabled");
            }
        }
        string _Socks5Host;

        public string Socks5Host
        {
            get { return _Socks5Host; }
            set
            {
                settings.Values["Socks5Host"]=_Socks5Host = value;
                OnPropertyChanged("Socks5Host");
            }
        }
        int _Socks5Port;

        public int Socks5Port
        {
            get { return _Socks5Port; }
            set 
            {
                settings.Values["Socks5Port"] = _Socks5Port = value;
                OnPropertyChanged("Socks5Port");
            }
        }
        string _Socks5Login;

        public string Socks5Login
        {
            get { return _Socks5Login; }
            set 
            {
                settings.Values["Socks5Login"] = _Socks5Login = value;
                OnPropertyChanged("Socks5Login");
            }
        }
        string _Socks5Password;

        public string Socks5Password
        {
            get { return _Socks5Password; }
            set 
            {
                settings.Values["Socks5Password"] = _Socks5Password = value;
                OnPropertyChanged("Socks5Password");
            }
        }
        async void ChangeDownloadFolderCommandExecute(object obj)
        {
            var picker = new FolderPicker();
            picker.FileTypeFilter.Add(".torrent");
            picker.CommitButtonText = "Set download folder";
            // PickSingleFolderAsync returns null when the user cancels, and in that case the
            // current folder is kept.
            StorageFolder folder = await picker.PickSingleFolderAsync();
            if (folder != null)
                SetDownloadFolder(folder);           
        }     
           
        HashSet<string> blockedCountries;

        string _BlockCountryList;

        public string BlockCountryList
        {
            get { return _BlockCountryList; }
            set 
            {
                // Returning on an unchanged value avoids rewriting storage and rebuilding the set.
                if (_BlockCountryList == value)
                    return;
                settings.Values["BlockCountryList"]=_BlockCountryList = value;
                // Entries are split on commas without trimming, so "US,DE" gives {"US","DE"} while
                // "US, DE" gives {"US"," DE"}.
                blockedCountries = string.IsNullOrEmpty(value) ? new HashSet<string>() : new HashSet<string>(value.Split(','));
                OnPropertyChanged("BlockCountryList");
            }
        }
        /// <summary>
        /// Exact, case-sensitive match against the set built from BlockCountryList. With "US,DE"
        /// stored, IsBlockedCountry("DE") is true and IsBlockedCountry("de") is false.
        /// </summary>
        public bool IsBlockedCountry(string countryCode)
        {
            return blockedCountries.Contains(countryCode);
        }
        int _MaxDownloadSpeed;
        /// <summary>
        /// Like the other limit setters below, this stores whatever it is given, with no range
        /// check.
        /// </summary>
        public int MaxDownloadSpeed
        {
            get { return _MaxDownloadSpeed; }
            set
            {
                settings.Values["MaxDownloadSpeed"]=_MaxDownloadSpeed = value;
                OnPropertyChanged("MaxDownloadSpeed");
            }
        }
        int _MaxUploadSpeed;

        public int MaxUploadSpeed
        {
            get { return _MaxUploadSpeed; }
            set
            {
                settings.Values["MaxUploadSpeed"]=_MaxUploadSpeed = value;
                OnPropertyChanged("MaxUploadSpeed");
            }
        }
        int _MaxConnections;

        public int MaxConnections
        {
            get { return _MaxConnections; }
            set
            {
                settings.Values["MaxConnections"]=_MaxConnections = value;
                OnPropertyChanged("MaxConnections");
            }
        }
        float _DownloadSeedRatio;

        public float DownloadSeedRatio
        {
            get { return _DownloadSeedRatio; }
            set
            {
                settings.Values["DownloadSeedRatio"]=_DownloadSeedRatio = value;
                OnPropertyChanged("DownloadSeedRatio");
            }
        }
        int _MaxActiveTorrents;

        public int MaxActiveTorrents
        {
            get { return _MaxActiveTorrents; }
            set
            {
                settings.Values["MaxActiveTorrents"] = _MaxActiveTorrents = value;
                OnPropertyChanged("MaxActiveTorrents");
            }
        }
        int _Port;
        public int Port
        {
            get { return _Port; }
            set
            {
                // Values from 2049 to 65535 are kept as given; anything else is replaced by a
                // random port from 2050 to 65534.
                if (value > 65535 || value < 2049)
                {
                    value = rnd.Next(2050, 65535);
                }
                // The possibly replaced value is the one stored, so storage and field always
                // match.
                _Port = value;
                settings.Values["Port"]=_Port;
                OnPropertyChanged("Port");
            }
        }
        bool _UseUpnp;

        public bool UseUpnp
        {
            get { return _UseUpnp; }
            set
            {
                settings.Values["UseUpnp"]= _UseUpnp = value;
                OnPropertyChanged("UseUpnp");
            }
        }

        /// <summary>
        /// Returns the remembered folder when its token is present and the folder still opens.
        /// Otherwise it creates and registers a fresh default folder.
        /// </summary>
        public async Task<StorageFolder> GetDownloadFolderAsync()
        {
            if (!StorageApplicationPermissions.FutureAccessList.ContainsItem(DownloadFolderToken))
            {
                return await CreateDefaultDownloadFolder();
            }
            else
            {
                try
                {
                    return await StorageApplicationPermissions.FutureAccessList.GetFolderAsync(DownloadFolderToken);
                }
                catch (System.IO.FileNotFoundException) // file may have been deleted, no problem
                { }              
                // Reached only after the lookup threw FileNotFoundException. The new folder then
                // replaces the stale token entry.
                return await CreateDefaultDownloadFolder();
            }
        }

        string _DownloadFolder;

        public string DownloadFolder
        {
            get { return _DownloadFolder; }
            // Outside code changes the folder through SetDownloadFolder, which also records access
            // to it.
            private set { _DownloadFolder = value; OnPropertyChanged("DownloadFolder"); }
        }

        async Task<StorageFolder> CreateDefaultDownloadFolder()
        {
            // GenerateUniqueName picks a new name such as "Torrents (2)" when "Torrents" already
            // exists, so an earlier default folder is never reused.
            var downloads = await DownloadsFolder.CreateFolderAsync("Torrents", CreationCollisionOption.GenerateUniqueName);
            SetDownloadFolder(downloads);
            return downloads;
        }

        /// <summary>
        /// AddOrReplace overwrites the entry under the fixed token, so only the latest folder is
        /// remembered, and GetDownloadFolderAsync returns it next time.
        /// </summary>
        public void SetDownloadFolder(StorageFolder folder)
        {

            StorageApplicationPermissions.FutureAccessList.AddOrReplace(DownloadFolderToken, folder);
            DownloadFolder = folder.Path;
        }

        public ICommand ChangeDownloadFolderCommand
        {
            get; private set;
        }
        public ICommand ObtainProxyCommand
        {
            get;
            private set;
        }
        public ICommand GetMoreInfoCommand
        {
            get;
            private set;
        }
    }
}
