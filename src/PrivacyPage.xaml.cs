/*
 * Shows a privacy page as a modal dialog by making it the window's content until the user accepts.
 * ShowAsync waits on an auto-reset event that either the accept command or the tap handler signals
 * after setting the result to OK. If the wait ends any other way, the result stays Cancel, and the
 * earlier window content is put back in every case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Xaml.Controls;
using Common;
using Common.Input;
using System.Runtime.InteropServices.WindowsRuntime;
using Common.UI;

namespace Torrent
{
	public sealed class PrivacyPage: Page, IDialog<DialogResult>
	{
		/// <summary>
		/// Stays Cancel unless an accept path runs before the event is signaled.
		/// </summary>
		private DialogResult result = DialogResult.Cancel;
		private AutoResetEvent closing = new AutoResetEvent(false);

		public PrivacyPage()
		{
			this.DataContext = new
			{
				AcceptCommand = new RoutedCommand(o => { result = DialogResult.OK; closing.Set(); }),
				OpenUrlCommand = new RoutedCommand(o => Launcher.LaunchUriAsync(new Uri((string)o)))
			};
		}

		private void Accept_Tapped(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
		{
			result = DialogResult.OK;
			closing.Set();
		}

		public IAsyncOperation<DialogResult> ShowAsync()
		{
			return AsyncInfo.Run<DialogResult>(ShowAsync);
		}

		private async Task<DialogResult> ShowAsync(CancellationToken ct)
		{
			var content = Windows.UI.Xaml.Window.Current.Content;
			Windows.UI.Xaml.Window.Current.Content = this;
			Windows.UI.Xaml.Window.Current.Activate();
			try
			{
				await closing.WaitOneAsync(ct);
				return result;
			}
			finally
			{
				Windows.UI.Xaml.Window.Current.Content = content;
			}
		}
	}
}
