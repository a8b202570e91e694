using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Torrent.ViewModel;

namespace Torrent
{
	internal class ShareManager
	{
		private ShareManager() { }

		public static readonly ShareManager Instance = new ShareManager();

		// Define a member variable for storing the torrents to share.
		private IEnumerable<TorrentModel> shareTorrents;

		/// <summary>
		/// Only the first non-null collection is kept. Later calls return without replacing it or
		/// adding a second handler.
		/// </summary>
		public void Initialize(IEnumerable<TorrentModel> shareTorrents)
		{
			// Register for data requests only once.
			if (this.shareTorrents != null)
				return;
			this.shareTorrents = shareTorrents;
			DataTransferManager.GetForCurrentView().DataRequested += OnDataRequested;
		}

		// This event is raised when the user wants to share torrent
		// to another app. If there is no torrent to share, display a message to the user.
		private async void OnDataRequested(
			DataTransferManager sender,
			DataRequestedEventArgs args
		)
		{
			var request = args.Request;
			// Describe the torrent that is to share.
			var shareData = request.Data;
			// Where is deferred, so each share request filters the collection's current contents.
			var torrents = shareTorrents.Where(t => t.HasMetadata);
			var count = torrents.Count();
			if (count > 0)
			{
				shareData.Properties.Title = App.Current.Resources["ShareTitle"] as string;
				shareData.SetHtmlFormat(HtmlFormatHelper.CreateHtmlFormat(string.Format(App.Current.Resources["ShareMessageHTML"] as string, count)));
				shareData.Properties.Description = string.Format(App.Current.Resources["ShareMessageText"] as string, count);
				// Because we are making async calls in the DataRequested event handler,
				// we need to get the deferral first.
				var deferral = request.GetDeferral();
				try
				{
					// If any one torrent file cannot be opened, the whole share fails and no files
					// are offered.
					var files = await Task<StorageFile[]>.WhenAll(
						torrents.Select(i => StorageFile.GetFileFromPathAsync(i.Torrent.TorrentPath).AsTask())
					);
					// Set the files to share.
					shareData.SetStorageItems(files);

				}
				catch (Exception)
				{ // Failed
					request.FailWithDisplayText(App.Current.Resources["ShareFailMessage"] as string);
				}
				finally
				{
					// Completed in finally so the deferral ends on both success and failure.
					deferral.Complete();
				}
				App.Current.LogInformation("SHARE_CHARM", string.Empty);
			}
			else
			{ // We do not have a torrent to share, and we should inform the user accordingly.
				request.FailWithDisplayText(App.Current.Resources["ShareNoTorrentsMessage"] as string);
			}
		}
	}
}
