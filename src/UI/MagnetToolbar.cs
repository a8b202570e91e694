/*
 * Templated control that takes a magnet link, enables its submit button only for a valid one, and
 * passes it to the data context's add-magnet command. Each change to Url is parsed as an absolute
 * URI; the parse result sets IsSubmitButtonEnabled and is stored for the handler. GoUrlCommand is
 * created in the constructor. It runs the view model's command with the stored URI, closes the
 * template's popup if one was found, and then clears Url.
 */
using System;
using System.Linq;
using Common;
using Common.Input;
using Torrent.Utils;
using Torrent.UI;
using Torrent.ViewModel;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Torrent.UI
{
	public class MagnetToolbar : Control
	{
		public static readonly DependencyProperty GoUrlCommandProperty = DependencyProperty.Register(
			nameof(GoUrlCommand), typeof(RoutedCommand), typeof(MagnetToolbar), new PropertyMetadata(null));
		public static readonly DependencyProperty IsSubmitButtonEnabledProperty = DependencyProperty.Register(
			nameof(IsSubmitButtonEnabled), typeof(bool), typeof(MagnetToolbar), new PropertyMetadata(false));
		public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
			nameof(Url), typeof(string), typeof(MagnetToolbar), new PropertyMetadata(string.Empty, (s, e) =>
			{
				var owner = (MagnetToolbar)s;
				Uri uri;
				owner.IsSubmitButtonEnabled = Uri.TryCreate((string)e.NewValue, UriKind.Absolute, out uri) && uri.Scheme == "magnet";
				owner.uri = uri;
			})
		);

		private RoutedCommand cmd;
		private Uri uri;
		private Popup popup;

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Stays null when the template has no Popup, and the handler allows for that.
			this.popup = this.FindChildren<Popup>().Cast<Popup>().FirstOrDefault();
		}

		public MagnetToolbar()
		{
			this.DefaultStyleKey = typeof(MagnetToolbar);
			this.GoUrlCommand = new RoutedCommand(GoUrlCommandHandler);
		}

        private void GoUrlCommandHandler(object obj)
		{
			cmd = ((TorrentAppModel)this.DataContext).AddMagnetCommand;

			if (cmd != null && cmd.CanExecute)
			{
				if (this.popup != null)
					this.popup.IsOpen = false;

				cmd.Execute(this.uri.AbsoluteUri);
				// Clearing Url runs the change callback again, and an empty string fails to parse,
				// so the button is disabled.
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
