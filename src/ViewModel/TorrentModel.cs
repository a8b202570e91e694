using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.ComponentModel;
using Common.Input;
using MonoTorrent.Client;
using MonoTorrent.Common;

namespace Torrent.ViewModel
{
    /// <summary>
    /// View model for one torrent manager: state, progress, files and peers, refreshed by Update,
    /// and the start, pause and stop commands.
    /// </summary>
    class TorrentModel : ViewModelBase
    {
        internal readonly TorrentManager Manager;
        private readonly Action queueChanged;

        public TorrentModel(TorrentManager manager, string name, Action queueChanged)
        {
            this.Manager = manager;
            this.queueChanged = queueChanged;
            this.Name = name;
            this.Files = new ObservableCollection<TorrentFileModel>();
            this.Peers = new ObservableCollection<PeerModel>();
            // Start clears both flags and leaves the rest to the queue; pause and stop are kept
            // in the saved state.
            this.StartCommand = new RoutedCommand(o => { this.Stopped = false; this.IsSuspendedByUser = false; this.queueChanged(); });
            this.PauseCommand = new RoutedCommand(o => { this.IsSuspendedByUser = true; this.Manager.Pause(); this.queueChanged(); });
            this.StopCommand = new RoutedCommand(o => { this.Stopped = true; this.Manager.Stop(); this.queueChanged(); });
            this.Update();
        }

        public ObservableCollection<TorrentFileModel> Files { get; private set; }
        public ObservableCollection<PeerModel> Peers { get; private set; }
        public ICommand StartCommand { get; private set; }
        public ICommand PauseCommand { get; private set; }
        public ICommand StopCommand { get; private set; }

        public MonoTorrent.Common.Torrent Torrent
        {
            get { return this.Manager.Torrent; }
        }

        string _Name;
        public string Name
        {
            get { return _Name; }
            private set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        TorrentState _TorrentState;
        public TorrentState TorrentState
        {
            get { return _TorrentState; }
            private set
            {
                if (_TorrentState != value)
                {
                    _TorrentState = value;
                    OnPropertyChanged("TorrentState");
                }
            }
        }

        bool _HasMetadata;
        public bool HasMetadata
        {
            get { return _HasMetadata; }
            private set
            {
                if (_HasMetadata != value)
                {
                    _HasMetadata = value;
                    OnPropertyChanged("HasMetadata");
                }
            }
        }

        double _PercentCompleted;
        /// <summary>
        /// 0 to 1.
        /// </summary>
        public double PercentCompleted
        {
            get { return _PercentCompleted; }
            private set
            {
                if (_PercentCompleted != value)
                {
                    _PercentCompleted = value;
                    OnPropertyChanged("PercentCompleted");
                }
            }
        }

        long _BytesLeft;
        public long BytesLeft
        {
            get { return _BytesLeft; }
            private set
            {
                if (_BytesLeft != value)
                {
                    _BytesLeft = value;
                    OnPropertyChanged("BytesLeft");
                }
            }
        }

        bool _Stopped;
        public bool Stopped
        {
            get { return _Stopped; }
            private set { _Stopped = value; OnPropertyChanged("Stopped"); }
        }

        bool _IsSuspendedByUser;
        public bool IsSuspendedByUser
        {
            get { return _IsSuspendedByUser; }
            private set { _IsSuspendedByUser = value; OnPropertyChanged("IsSuspendedByUser"); }
        }

        /// <summary>
        /// Set when a file asks for its priority to be pushed (a priority change, or the file
        /// reaching 100%), so the saved priorities are applied again when the torrent is restored.
        /// </summary>
        public bool PushPriority { get; private set; }

        /// <summary>
        /// Runs or stops the manager for the queue; a stopped or user-paused torrent is left alone.
        /// </summary>
        internal void Queue(bool run)
        {
            if (this.Stopped || this.IsSuspendedByUser)
                return;
            if (run && (this.Manager.State == TorrentState.Stopped || this.Manager.State == TorrentState.Paused))
                this.Manager.Start();
            else if (!run && this.Manager.State != TorrentState.Stopped)
                this.Manager.Stop();
            this.Update();
        }

        internal void Update()
        {
            this.TorrentState = this.Manager.State;
            this.HasMetadata = this.Manager.HasMetadata;
            if (this.HasMetadata)
            {
                this.Name = this.Manager.Torrent.Name;
                if (this.Files.Count == 0)
                {
                    foreach (var file in this.Manager.Torrent.Files)
                        this.Files.Add(new TorrentFileModel(file) { TryPushPriority = f => this.PushPriority = true });
                }
                this.PercentCompleted = this.Manager.Progress / 100;
                this.BytesLeft = (long)(this.Manager.Torrent.Size * (1 - this.PercentCompleted));
            }
            foreach (var file in this.Files)
                file.UpdateInternal();

            var peers = this.Manager.GetPeers();
            foreach (var gone in this.Peers.Where(p => !peers.Contains(p.peer)).ToList())
                this.Peers.Remove(gone);
            foreach (var peer in peers)
            {
                var model = this.Peers.FirstOrDefault(p => p.peer == peer);
                if (model == null)
                    this.Peers.Add(model = new PeerModel(peer));
                model.UpdateInternal(peer);
            }
        }

        internal Torrent.State.TorrentState GetState(int position)
        {
            return new Torrent.State.TorrentState
            {
                Hash = this.Manager.InfoHash.ToHex(),
                Files = new Torrent.State.TorrentFileCollection(this.Files.Select(f => new Torrent.State.TorrentFile { Path = f.DisplayPath, Priority = f.Priority })),
                Stopped = this.Stopped,
                Position = position,
                IsSuspendedByUser = this.IsSuspendedByUser,
                Data = this.Manager.HashChecked ? this.Manager.SaveFastResume().Encode() : null,
                PushPriority = this.PushPriority
            };
        }

        internal void Restore(Torrent.State.TorrentState state)
        {
            this.Stopped = state.Stopped;
            this.IsSuspendedByUser = state.IsSuspendedByUser;
            if (state.PushPriority && state.Files != null)
            {
                Torrent.State.TorrentFile saved;
                foreach (var file in this.Files)
                    if (state.Files.TryGetValue(file.DisplayPath, out saved))
                        file.Priority = saved.Priority;
            }
        }
    }
}
