/*
 * A settings control whose DataContext is an anonymous object exposing the Settings instance, a
 * random-port command, a download-folder command and a fixed list of ratio strings. Bindings in
 * its template reach these by property name. The folder command opens a picker, stores the chosen
 * folder through Settings and then shows a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torrent.ViewModel;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;

namespace Torrent.UI
{
    public class UserSettings : Control
    {        
        Settings settings;

        internal UserSettings(Settings settings)
        {
            this.DefaultStyleKey = typeof(UserSettings);
            this.settings = settings;

            // Bindings resolve by member name, so renaming a member here breaks every template
            // binding that uses it.
            this.DataContext = new { Settings = settings, GenerateRandom = new Common.Input.RoutedCommand(GenerateRandomCommandHandler), ChangeDownload = new Common.Input.RoutedCommand(ChangeDownloadFolderCommandHandler), Ratios = _Ratios };
        }

        async void ChangeDownloadFolderCommandHandler(object obj)
        {
            var picker = new FolderPicker();
            picker.SuggestedStartLocation = PickerLocationId.Downloads;
            picker.ViewMode = PickerViewMode.List;
            picker.FileTypeFilter.Add(".torrent");
            picker.CommitButtonText = "Select folder";
            var folder = await picker.PickSingleFolderAsync();

            // A cancelled picker returns null, which leaves the setting unchanged and shows no
            // dialog.
            if (folder != null)
            {
                settings.SetDownloadFolder(folder);

                await Common.UI.Popups.MessageDialog.ShowAsync(App.Current.Resources["DownFolderChanged"].ToString(), App.Current.Resources["DownFolderChangedTitle"].ToString());
            }
        }
        
        /// <summary>
        /// Static, so every instance binds the same collection.
        /// </summary>
        static ObservableCollection<string> _Ratios = new ObservableCollection<string> { "0", "1:10 ", "1:5 ", "1:4 ", "1:3 ", "1:2 ", "1:1 ", "2:1 ", "3:1 ", "4:1 ", "5:1 ", "10:1 " };

        static Random rnd = new Random();
        void GenerateRandomCommandHandler(object obj)
        {
            // Random.Next excludes its upper bound, so the port ranges from 2050 to 65534.
            settings.Port = UserSettings.rnd.Next(2050, 65535);
        }        
    }
}
