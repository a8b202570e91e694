// Stand-in for the engine (MonoTorrent): .torrent files decoded from bencode (name, files, piece
// length, piece hashes; the info hash is the SHA-1 of the info dictionary) and magnet links (hash,
// dn and x.pe peers). Bad data throws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace MonoTorrent.Common
{
    public enum Priority
    {
        DoNotDownload = 0,
        Lowest = 1,
        Low = 2,
        Normal = 4,
        High = 8,
        Highest = 16,
        Immediate = 32,
    }

    public enum TorrentState
    {
        Stopped,
        Paused,
        Downloading,
        Seeding,
        Hashing,
        Stopping,
        Error,
        Metadata,
    }

    public class TorrentException : Exception
    {
        public TorrentException(string message) : base(message) { }
        public TorrentException(string message, Exception innerException) : base(message, innerException) { }
    }

    public sealed class InfoHash
    {
        private const string Base32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        private readonly byte[] hash;

        public InfoHash(byte[] infoHash)
        {
            if (infoHash.Length != 20)
                throw new ArgumentException("An info hash is 20 bytes long.");
            this.hash = infoHash;
        }

        public static InfoHash FromHex(string infoHash)
        {
            return new InfoHash(Convert.FromHexString(infoHash));
        }

        public static InfoHash FromBase32(string infoHash)
        {
            if (infoHash.Length != 32)
                throw new FormatException("A base32 info hash is 32 characters long.");
            var bytes = new byte[20];
            int bits = 0, value = 0, index = 0;
            foreach (var c in infoHash.ToUpperInvariant())
            {
                int digit = Base32.IndexOf(c);
                if (digit < 0)
                    throw new FormatException("Invalid base32 character: " + c);
                value = (value << 5) | digit;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes[index++] = (byte)(value >> bits);
                }
            }
            return new InfoHash(bytes);
        }

        public string ToHex()
        {
            return Convert.ToHexString(this.hash);
        }

        public override bool Equals(object obj)
        {
            return obj is InfoHash other && other.hash.SequenceEqual(this.hash);
        }

        public override int GetHashCode()
        {
            return BitConverter.ToInt32(this.hash, 0);
        }
    }

    /// <summary>
    /// One bit a piece: set when the piece's data is on disk and checked.
    /// </summary>
    public sealed class BitField
    {
        private readonly bool[] bits;

        public BitField(int length)
        {
            this.bits = new bool[length];
        }

        public int Length { get { return this.bits.Length; } }

        internal bool this[int index]
        {
            get { return this.bits[index]; }
            set { this.bits[index] = value; }
        }

        internal int TrueCount { get { return this.bits.Count(b => b); } }

        internal bool AllTrue { get { return this.bits.All(b => b); } }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public double PercentComplete { get { return this.Length == 0 ? 100 : 100.0 * this.TrueCount / this.Length; } }

        internal byte[] ToByteArray()
        {
            var bytes = new byte[(this.Length + 7) / 8];
            for (int i = 0; i < this.Length; i++)
                if (this.bits[i])
                    bytes[i / 8] |= (byte)(0x80 >> (i % 8));
            return bytes;
        }

        internal static BitField FromByteArray(byte[] bytes, int length)
        {
            if (bytes.Length != (length + 7) / 8)
                throw new ArgumentException("The bitfield does not fit this torrent.");
            var field = new BitField(length);
            for (int i = 0; i < length; i++)
                field.bits[i] = (bytes[i / 8] & (0x80 >> (i % 8))) != 0;
            return field;
        }
    }

    public sealed class TorrentFile
    {
        internal TorrentFile(string path, long length, long offset, long pieceLength)
        {
            this.Path = path;
            this.Length = length;
            this.Offset = offset;
            this.StartPieceIndex = (int)(offset / pieceLength);
            this.EndPieceIndex = (int)((offset + Math.Max(length, 1) - 1) / pieceLength);
            this.BitField = new BitField(this.EndPieceIndex - this.StartPieceIndex + 1);
            this.Priority = Priority.Normal;
        }

        public string Path { get; private set; }
        public long Length { get; private set; }
        public Priority Priority { get; set; }
        public BitField BitField { get; internal set; }
        internal long Offset { get; private set; }
        internal int StartPieceIndex { get; private set; }
        internal int EndPieceIndex { get; private set; }
    }

    public sealed class Torrent
    {
        private Torrent()
        {
        }

        public string Name { get; private set; }
        public TorrentFile[] Files { get; private set; }
        internal int PieceLength { get; private set; }
        public long Size { get; private set; }
        public InfoHash InfoHash { get; private set; }
        public string TorrentPath { get; private set; }
        internal byte[] Pieces { get; private set; }
        internal int PieceCount { get { return this.Pieces.Length / 20; } }

        public static Torrent Load(string path)
        {
            var torrent = Load(System.IO.File.ReadAllBytes(path));
            torrent.TorrentPath = path;
            return torrent;
        }

        public static Torrent Load(byte[] data)
        {
            try
            {
                var reader = new BEncodeReader(data);
                var root = (Dictionary<string, object>)reader.Read();
                if (reader.Position != data.Length)
                    throw new FormatException("Data after the end of the torrent.");
                var info = (Dictionary<string, object>)root["info"];
                // Only the name, piece length, piece hashes and file lengths of the info
                // dictionary are read, and announce URLs and other root keys are ignored, whereas
                // MonoTorrent's Torrent also exposes the torrent's trackers.
                var torrent = new Torrent
                {
                    Name = Encoding.UTF8.GetString((byte[])info["name"]),
                    PieceLength = checked((int)(long)info["piece length"]),
                    Pieces = (byte[])info["pieces"],
                    InfoHash = new InfoHash(SHA1.HashData(data.AsSpan(reader.InfoStart, reader.InfoEnd - reader.InfoStart))),
                };
                var files = new List<TorrentFile>();
                if (info.TryGetValue("files", out var list))
                {
                    foreach (Dictionary<string, object> file in (List<object>)list)
                    {
                        var parts = ((List<object>)file["path"]).Select(p => Encoding.UTF8.GetString((byte[])p));
                        files.Add(new TorrentFile(string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), parts), (long)file["length"], torrent.Size, torrent.PieceLength));
                        torrent.Size += (long)file["length"];
                    }
                }
                else
                {
                    files.Add(new TorrentFile(torrent.Name, (long)info["length"], 0, torrent.PieceLength));
                    torrent.Size = (long)info["length"];
                }
                torrent.Files = files.ToArray();
                if (torrent.PieceLength <= 0 || torrent.Pieces.Length % 20 != 0 || torrent.PieceCount != (torrent.Size + torrent.PieceLength - 1) / torrent.PieceLength)
                    throw new FormatException("The piece hashes do not fit the files.");
                return torrent;
            }
            catch (Exception ex) when (!(ex is TorrentException))
            {
                throw new TorrentException("Invalid torrent file: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Reads bencoded values: integers as long, strings as bytes, lists and dictionaries; it
    /// remembers where the "info" dictionary stands.
    /// </summary>
    internal sealed class BEncodeReader
    {
        private readonly byte[] data;

        public BEncodeReader(byte[] data)
        {
            this.data = data;
        }

        public int Position { get; private set; }
        public int InfoStart { get; private set; }
        public int InfoEnd { get; private set; }

        public object Read()
        {
            switch ((char)this.data[this.Position])
            {
                case 'i':
                    this.Position++;
                    return long.Parse(this.ReadUntil('e'), System.Globalization.CultureInfo.InvariantCulture);
                case 'l':
                    this.Position++;
                    var list = new List<object>();
                    while (this.data[this.Position] != 'e')
                        list.Add(this.Read());
                    this.Position++;
                    return list;
                case 'd':
                    this.Position++;
                    var dictionary = new Dictionary<string, object>();
                    while (this.data[this.Position] != 'e')
                    {
                        var key = Encoding.UTF8.GetString((byte[])this.Read());
                        var start = this.Position;
                        dictionary[key] = this.Read();
                        if (key == "info")
                        {
                            this.InfoStart = start;
                            this.InfoEnd = this.Position;
                        }
                    }
                    this.Position++;
                    return dictionary;
                default:
                    var length = int.Parse(this.ReadUntil(':'), System.Globalization.CultureInfo.InvariantCulture);
                    var bytes = this.data.AsSpan(this.Position, length).ToArray();
                    this.Position += length;
                    return bytes;
            }
        }

        private string ReadUntil(char end)
        {
            var index = Array.IndexOf(this.data, (byte)end, this.Position);
            if (index < 0)
                throw new FormatException("Unexpected end of data.");
            var text = Encoding.ASCII.GetString(this.data, this.Position, index - this.Position);
            this.Position = index + 1;
            return text;
        }
    }

    /// <summary>
    /// magnet:?xt=urn:btih:HASH (hex or base32), with the name (dn) and peer addresses (x.pe).
    /// </summary>
    public sealed class MagnetLink
    {
        public MagnetLink(string url)
        {
            if (url == null || !url.StartsWith("magnet:?", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Not a magnet link: " + url);
            this.Peers = new List<Uri>();
            // Pairs other than xt, dn and x.pe, including tr, are skipped here, unlike
            // MonoTorrent's MagnetLink, which collects tr values as announce URLs.
            foreach (var pair in url.Substring(8).Split('&'))
            {
                var key = pair.Split('=')[0];
                var value = WebUtility.UrlDecode(pair.Substring(key.Length).TrimStart('='));
                if (key == "xt" && value.StartsWith("urn:btih:", StringComparison.OrdinalIgnoreCase))
                {
                    var hash = value.Substring(9);
                    // A second BitTorrent xt silently replaces the earlier hash in this stub,
                    // whereas MonoTorrent's MagnetLink throws a FormatException when a link
                    // carries more than one info hash.
                    this.InfoHash = hash.Length == 40 ? InfoHash.FromHex(hash) : InfoHash.FromBase32(hash);
                }
                else if (key == "dn")
                    this.Name = value;
                else if (key == "x.pe")
                {
                    var peer = IPEndPoint.Parse(value);
                    if (peer.Port == 0)
                        throw new FormatException("A peer needs a port: " + value);
                    this.Peers.Add(new Uri("ipv4://" + peer));
                }
            }
            if (this.InfoHash == null)
                throw new FormatException("The magnet link has no BitTorrent info hash.");
        }

        public InfoHash InfoHash { get; private set; }
        public string Name { get; private set; }
        internal List<Uri> Peers { get; private set; }
    }
}
