/*
 * Presents one file of a torrent for display. Path and size are read once, Percent is refreshed
 * from the file's bitfield whenever UpdateInternal is called, and Priority writes through to the
 * underlying file. The owner-supplied TryPushPriority callback runs when the priority changes and
 * when the file reaches completion.
 */
using Common.ComponentModel;
using MonoTorrent.Common;
using System;
using Windows.Storage;

namespace Torrent.ViewModel
{
    class TorrentFileModel : ViewModelBase
    {
        /// <summary>
        /// Optional. When it is left null, priority and completion changes only raise
        /// notifications.
        /// </summary>
        public Action<TorrentFileModel> TryPushPriority;
        string _DisplayPath;

        TorrentFile torrentFile;

        public string DisplayPath
        {
            get { return _DisplayPath; }
            private set { _DisplayPath = value; OnPropertyChanged("DisplayPath"); }
        }
        long _Size;

        public long Size
        {
            get { return _Size; }
            private set { _Size = value; OnPropertyChanged("Size"); }
        }

        float _Percent;

        public float Percent
        {
            get { return _Percent; }
            private set 
            {
                if (_Percent != value)
                {
                    _Percent = value;
                    // Fires once per transition to complete, because the setter ignores unchanged
                    // values.
                    if (value == 1 && TryPushPriority != null)
                        TryPushPriority(this);
                    OnPropertyChanged("Percent");
                }
            }
        }

        MonoTorrent.Common.Priority _Priority;

        public MonoTorrent.Common.Priority Priority
        {
            get { return _Priority; }
            set
            {
                if (_Priority != value)
                {
                    _Priority = value;
                    torrentFile.Priority = value;
                    if (TryPushPriority != null)
                        TryPushPriority(this);
                    OnPropertyChanged("Priority");
                }
            }
        }

        public TorrentFileModel(TorrentFile torrentFile)
        {
            this.torrentFile = torrentFile;
            Size = torrentFile.Length;
            DisplayPath = torrentFile.Path;
            // Set on the field, so construction neither writes back to the file nor fires the
            // callback.
            _Priority = torrentFile.Priority;
            UpdateInternal();
        }

        internal void UpdateInternal()
        {
            // PercentComplete runs from 0 to 100 and is scaled to a fraction from 0 to 1, so 37.5
            // becomes 0.375.
            this.Percent = (float)torrentFile.BitField.PercentComplete * .01f;
        }
    }
}
