/*
 * Wraps one connected peer for display. The constructor reads the address, country and client from
 * the peer once, while UpdateInternal refreshes the transfer speeds and has to be called
 * repeatedly by the owner to keep them current. The speed setters raise change notifications only
 * when the value really changes.
 */
using Common.ComponentModel;
using MonoTorrent.Client;
using System;
using System.Text.RegularExpressions;
using System.Net;


namespace Torrent.ViewModel
{
    class PeerModel : ViewModelBase
    {
        static Regex regIpClean = new Regex(@"\w+://|/", RegexOptions.Singleline);
        string _IP;
        string countryCode;
        string _Client;
       
        public string IP
        {
            get { return _IP; }
            set {
                _IP = regIpClean.Replace(value, string.Empty);
                OnPropertyChanged("IP"); 
            }
        }
        public string CountryCode
        {
            get { return countryCode; }
            set { countryCode = value; OnPropertyChanged("CountryCode"); }
        }
        public string Client
        {
            get { return _Client; }
            set { _Client = value; OnPropertyChanged("Client"); }
        }
        int _DownSpeed;

        public int DownSpeed
        {
            get { return _DownSpeed; }
            private set
            {
                if (_DownSpeed != value)
                {
                    _DownSpeed = value;
                    OnPropertyChanged("DownSpeed");
                }
            }
        }
        int _UpSpeed;

        public int UpSpeed
        {
            get { return _UpSpeed; }
            private set
            {
                if (_UpSpeed != value)
                {
                    _UpSpeed = value;
                    OnPropertyChanged("UpSpeed");
                }
            }
        }

        internal readonly PeerId peer;

        public PeerModel(PeerId peer)
        {
            this.peer = peer;
            IP = peer.Uri.ToString();
            // IPAddress.Parse throws FormatException when the URI host is not a literal IP
            // address, so construction fails for such a peer.
            CountryCode = GeoIP.ResolveIpToCountry(IPAddress.Parse(peer.Uri.Host));
            Client = peer.ClientApp.Client.ToString();
        }

        internal void UpdateInternal(PeerId peer)
        {
            // Reads from the peer passed in here, not from the stored field.
            DownSpeed = peer.Monitor.DownloadSpeed;
            UpSpeed = peer.Monitor.UploadSpeed;
        }
    }
}
