// Stand-in for the engine (MonoTorrent): a started manager checks the data already in its save
// folder piece by piece (Hashing), then is Downloading, or Seeding when complete; a magnet link
// without metadata stays in Metadata. Peers named by x.pe are offered to the ban check when the
// torrent starts and, if not banned, are listed as connected. Nothing goes over the network, so
// speeds are 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
    /// <summary>
    /// Runs each torrent's life cycle in memory. A manager must be registered with a ClientEngine
    /// before Start, which asks that engine's ConnectionManager about each known peer. With
    /// metadata but no fast-resume data, Start hashes the saved files on a background task, which
    /// sets the final state under the manager's lock. Pause remembers the state it replaced so that
    /// Start can restore it, and a hash check that ends while paused updates that remembered state
    /// instead.
    /// </summary>
    public sealed class EngineSettings
    {
        /// <summary>
        /// Bytes a second; 0 is unlimited.
        /// </summary>
        public int GlobalMaxDownloadSpeed { get; set; }
        public int GlobalMaxUploadSpeed { get; set; }
        public int GlobalMaxConnections { get; set; }
        public int ListenPort { get; set; }
        public bool AllowPortForwarding { get; set; }
        public float DownloadSeedRatio { get; set; }
        public bool Socks5Enabled { get; set; }
        public string Socks5Host { get; set; }
        public int Socks5Port { get; set; }
        public string Socks5Login { get; set; }
        public string Socks5Password { get; set; }
    }

    public sealed class Peer
    {
        internal Peer(Uri connectionUri) { this.ConnectionUri = connectionUri; }
        public Uri ConnectionUri { get; private set; }
    }

    public sealed class AttemptConnectionEventArgs : EventArgs
    {
        internal AttemptConnectionEventArgs(Peer peer) { this.Peer = peer; }
        public Peer Peer { get; private set; }
        public bool BanPeer { get; set; }
    }

    public sealed class ConnectionManager
    {
        public event EventHandler<AttemptConnectionEventArgs> BanPeer;

        internal bool IsBanned(Peer peer)
        {
            var args = new AttemptConnectionEventArgs(peer);
            this.BanPeer?.Invoke(this, args);
            return args.BanPeer;
        }
    }

    public sealed class ConnectionMonitor
    {
        public int DownloadSpeed { get; internal set; }
        public int UploadSpeed { get; internal set; }
    }

    public enum ClientApp
    {
        Unknown,
    }

    public sealed class Software
    {
        public ClientApp Client { get; internal set; }
    }

    public sealed class PeerId
    {
        internal PeerId(Uri uri) { this.Uri = uri; }
        public Uri Uri { get; private set; }
        public Software ClientApp { get; } = new Software();
        public ConnectionMonitor Monitor { get; } = new ConnectionMonitor();
    }

    /// <summary>
    /// Fast-resume data: the piece bitfield, so a restart skips the check.
    /// </summary>
    public sealed class FastResume
    {
        private readonly byte[] data;

        public FastResume(byte[] data)
        {
            this.data = data;
        }

        internal FastResume(BitField bitfield)
        {
            this.data = bitfield.ToByteArray();
        }

        public byte[] Encode()
        {
            return this.data;
        }
    }

    public sealed class TorrentManager
    {
        private readonly List<Uri> knownPeers = new List<Uri>();
        private readonly List<PeerId> peers = new List<PeerId>();
        private readonly object sync = new object();
        private BitField bitfield;
        private TorrentState pausedState;

        public TorrentManager(Torrent torrent, string savePath)
        {
            this.Torrent = torrent;
            this.InfoHash = torrent.InfoHash;
            this.SavePath = savePath;
            this.bitfield = new BitField(torrent.PieceCount);
        }

        public TorrentManager(MagnetLink magnetLink, string savePath)
        {
            this.InfoHash = magnetLink.InfoHash;
            this.SavePath = savePath;
            this.knownPeers.AddRange(magnetLink.Peers);
        }

        public Torrent Torrent { get; private set; }
        public InfoHash InfoHash { get; private set; }
        internal string SavePath { get; private set; }
        public TorrentState State { get; private set; }
        public bool HashChecked { get; private set; }
        public ConnectionMonitor Monitor { get; } = new ConnectionMonitor();
        internal ClientEngine Engine { get; set; }

        public bool HasMetadata { get { return this.Torrent != null; } }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public double Progress { get { return this.HasMetadata ? this.bitfield.PercentComplete : 0; } }

        public List<PeerId> GetPeers()
        {
            lock (this.sync)
                return new List<PeerId>(this.peers);
        }

        public void Start()
        {
            if (this.Engine == null)
                throw new TorrentException("The manager must be registered with an engine before it starts.");
            lock (this.sync)
            {
                if (this.State == TorrentState.Paused)
                {
                    this.State = this.pausedState;
                    return;
                }
                if (this.State != TorrentState.Stopped)
                    return;
                foreach (var uri in this.knownPeers)
                    if (!this.Engine.ConnectionManager.IsBanned(new Peer(uri)))
                        this.peers.Add(new PeerId(uri));
                if (!this.HasMetadata)
                    this.State = TorrentState.Metadata;
                else if (this.HashChecked)
                    this.State = this.bitfield.AllTrue ? TorrentState.Seeding : TorrentState.Downloading;
                else
                {
                    this.State = TorrentState.Hashing;
                    Task.Run(() => this.HashCheck());
                }
            }
        }

        public void Pause()
        {
            lock (this.sync)
            {
                if (this.State == TorrentState.Stopped || this.State == TorrentState.Paused)
                    return;
                this.pausedState = this.State;
                this.State = TorrentState.Paused;
            }
        }

        public void Stop()
        {
            lock (this.sync)
            {
                this.State = TorrentState.Stopped;
                this.peers.Clear();
            }
        }

        public FastResume SaveFastResume()
        {
            if (!this.HashChecked)
                throw new InvalidOperationException("The torrent must be hash checked before fast resume data is saved.");
            return new FastResume(this.bitfield);
        }

        /// <summary>
        /// The stub's fast-resume data holds only the piece bits, with no info hash, and nothing
        /// here checks it against this torrent beyond cutting it to the piece count. MonoTorrent
        /// instead rejects fast-resume data whose info hash does not match the torrent.
        /// </summary>
        public void LoadFastResume(FastResume data)
        {
            this.SetBitfield(BitField.FromByteArray(data.Encode(), this.Torrent.PieceCount));
        }

        private void SetBitfield(BitField field)
        {
            this.bitfield = field;
            this.HashChecked = true;
            foreach (var file in this.Torrent.Files)
            {
                file.BitField = new BitField(file.EndPieceIndex - file.StartPieceIndex + 1);
                for (int i = file.StartPieceIndex; i <= file.EndPieceIndex; i++)
                    file.BitField[i - file.StartPieceIndex] = field[i];
            }
        }

        /// <summary>
        /// Compares each piece of the data on disk with its hash; a missing or short file fails its
        /// pieces.
        /// </summary>
        private void HashCheck()
        {
            var torrent = this.Torrent;
            var field = new BitField(torrent.PieceCount);
            var root = torrent.Files.Length == 1 && torrent.Files[0].Path == torrent.Name ? this.SavePath : Path.Combine(this.SavePath, torrent.Name);
            var buffer = new byte[torrent.PieceLength];
            for (int piece = 0; piece < torrent.PieceCount; piece++)
            {
                long start = (long)piece * torrent.PieceLength;
                int length = (int)Math.Min(torrent.PieceLength, torrent.Size - start);
                int read = 0;
                foreach (var file in torrent.Files.Where(f => f.Offset < start + length && f.Offset + f.Length > start))
                {
                    var path = Path.Combine(root, file.Path);
                    if (!File.Exists(path) || new FileInfo(path).Length != file.Length)
                        break;
                    using (var stream = File.OpenRead(path))
                    {
                        stream.Position = start + read - file.Offset;
                        read += stream.Read(buffer, read, (int)Math.Min(length - read, file.Length - stream.Position));
                    }
                }
                field[piece] = read == length && SHA1.HashData(buffer.AsSpan(0, length)).AsSpan().SequenceEqual(torrent.Pieces.AsSpan(piece * 20, 20));
            }
            lock (this.sync)
            {
                this.SetBitfield(field);
                var state = field.AllTrue ? TorrentState.Seeding : TorrentState.Downloading;
                if (this.State == TorrentState.Hashing)
                    this.State = state;
                else if (this.State == TorrentState.Paused && this.pausedState == TorrentState.Hashing)
                    this.pausedState = state;
            }
        }
    }

    public sealed class ClientEngine : IDisposable
    {
        public ClientEngine(EngineSettings settings)
        {
            this.Settings = settings;
        }

        public EngineSettings Settings { get; private set; }
        public ConnectionManager ConnectionManager { get; } = new ConnectionManager();
        internal List<TorrentManager> Torrents { get; } = new List<TorrentManager>();

        public int TotalDownloadSpeed { get { return this.Torrents.Sum(t => t.Monitor.DownloadSpeed); } }
        public int TotalUploadSpeed { get { return this.Torrents.Sum(t => t.Monitor.UploadSpeed); } }

        public void Register(TorrentManager manager)
        {
            if (this.Torrents.Any(t => t.InfoHash.Equals(manager.InfoHash)))
                throw new TorrentException("A manager for this torrent has already been registered.");
            manager.Engine = this;
            this.Torrents.Add(manager);
        }

        public void StopAll()
        {
            foreach (var manager in this.Torrents)
                manager.Stop();
        }

        public void Dispose()
        {
            this.StopAll();
        }
    }
}
