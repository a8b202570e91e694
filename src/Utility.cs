/*
 * Makes the user choose a download folder and returns a "Torrents" subfolder, created or opened
 * inside it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI.Popups;

namespace Torrent
{
	public class Utility
	{
		public static async Task<StorageFolder> GetDownloadFolderAsync()
		{
			var folderPicker = new Windows.Storage.Pickers.FolderPicker();
			folderPicker.FileTypeFilter.Add(".torrent");
			folderPicker.CommitButtonText = "Set download folder";
			// A cancelled picker returns null, so the loop shows a reminder and reopens the
			// picker; the method returns only after a folder is chosen.
			for (; ; )
			{
				var folder = await folderPicker.PickSingleFolderAsync();
				if (folder == null)
				{
					await new MessageDialog(
						"Please, set download folder for completed downloads",
						"Create download folder"
						).ShowAsync();
					continue;
				}
				return await folder.CreateFolderAsync("Torrents", CreationCollisionOption.OpenIfExists);
			}
		}
	}
}
