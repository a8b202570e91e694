/*
 * Templated control that takes an RSS feed address and enables its submit button only for an
 * absolute http or https URI. Every change to Url is parsed. The result sets IsSubmitButtonEnabled
 * and keeps the parsed URI for later. The constructor creates GoUrlCommand, which fetches the
 * add-RSS command from the TorrentAppModel data context. If that command can run, the handler
 * closes any template popup, passes the URI's absolute form, and clears the text box.
 */
using System;
using System.Linq;
using Common;
using Common.Input;
using Torrent.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Torrent.ViewModel;
using Torrent.Utils;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Torrent.UI
{
	public class RssToolbar : Control
	{
		public static readonly DependencyProperty GoUrlCommandProperty = DependencyProperty.Register(
			nameof(GoUrlCommand), typeof(RoutedCommand), typeof(RssToolbar), new PropertyMetadata(null));
		public static readonly DependencyProperty IsSubmitButtonEnabledProperty = DependencyProperty.Register(
			nameof(IsSubmitButtonEnabled), typeof(bool), typeof(RssToolbar), new PropertyMetadata(false));
		public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
			nameof(Url), typeof(string), typeof(RssToolbar), new PropertyMetadata(string.Empty, (s, e) =>
			{
				var owner = (RssToolbar)s;
				Uri uri;
				owner.IsSubmitButtonEnabled = Uri.TryCreate((string)e.NewValue, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https");
				owner.uri = uri;
			})
		);

		private RoutedCommand cmd;
		private Uri uri;
		private Popup popup;

		public RssToolbar()
		{
			this.DefaultStyleKey = typeof(RssToolbar);
			this.GoUrlCommand = new RoutedCommand(GoUrlCommandHandler);
		}

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The first Popup in the template is used, or null if there is none.
			this.popup = this.FindChildren<Popup>().Cast<Popup>().FirstOrDefault();
		}

		private void GoUrlCommandHandler(object obj)
		{
			cmd = ((TorrentAppModel)this.DataContext).AddRssUrlCommand;

			if (cmd != null && cmd.CanExecute)
			{
				if (this.popup != null)
					this.popup.IsOpen = false;

				cmd.Execute(this.uri.AbsoluteUri);
				// The empty string fails to parse, so this also turns the button off again.
				Url = string.Empty;
			}
		}

        public RoutedCommand GoUrlCommand
        {
            get { return (RoutedCommand)GetValue(GoUrlCommandProperty); }
            set { SetValue(GoUrlCommandProperty, value); }
        }

        public bool IsSubmitButtonEnabled
        {
            get { return (bool)GetValue(IsSubmitButtonEnabledProperty); }
            set { SetValue(IsSubmitButtonEnabledProperty, value); }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
    }
}
