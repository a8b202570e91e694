/*
 * Holds one RSS feed for the UI: Name, Url and FeedStatus raise change notifications through
 * ViewModelBase, and DeleteRssCommand forwards to the app-wide delete command.
 */
using System;
using Common.ComponentModel;
using Torrent.UI;
using System.Xml.Serialization;
using Torrent.ViewModel;
using System.Windows.Input;
using Common.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Torrent.ViewModel
{
    public class FeedModel : ViewModelBase
    {
        private string _Name;
        /// <summary>
        /// Excluded from XML serialization; the constructor creates it again for each new instance.
        /// </summary>
        [XmlIgnoreAttribute()]
        public RoutedCommand DeleteRssCommand { get; private set; }

        public FeedModel()
        {
            DeleteRssCommand = new RoutedCommand(DeleteRssCommandHandler);
        }

        private void DeleteRssCommandHandler(object obj)
        {
            // Assumes the root frame's content is a FrameworkElement whose DataContext is a
            // TorrentAppModel; otherwise the casts throw.
            var tvm = (TorrentAppModel)((FrameworkElement)App.Current.RootFrame.Content).DataContext;
            var del = tvm.DeleteRssCommand;
            // The command parameter is passed through unchanged, and nothing runs if the app
            // command is missing or cannot execute.
            if (del != null && del.CanExecute)
            {
                del.Execute(obj);
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _Url;
        public string Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                OnPropertyChanged("Url");
            }
        }

        private FeedStatus _FeedStatus;
        public FeedStatus FeedStatus
        {
            get { return _FeedStatus; }
            set
            {
                _FeedStatus = value;
                OnPropertyChanged("FeedStatus");
            }
        }
    }
}
