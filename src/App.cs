namespace Torrent
{
    using Torrent.UI;
    using Windows.Storage;
    using Windows.UI.Xaml;

    public abstract partial class App
    {
        /// <summary>
        /// Wires the handlers of App.xaml.cs, reads the settings from the local settings and fills
        /// the resources the code looks up.
        /// </summary>
        protected App()
        {
            this.Settings = ApplicationData.Current.LocalSettings.Values;

            this.Launched += this.App_Launched;
            this.FileActivated += this.App_FileActivated;
            this.ProtocolActivated += this.App_ProtocolActivated;
            this.Suspending += this.App_Suspending;
            this.UnhandledException += this.App_UnhandledException;
            this.DebugSettings.BindingFailed += this.DebugSettings_BindingFailed;

            Resources["AppName"] = "Torrent";
            Resources["CloseMessage"] = "Downloads are paused while the app is not on screen. Bring it back to let them go on.";
            Resources["CloseMessageTitle"] = "Downloads paused";
            Resources["DontTell"] = "Don't tell me again";
            Resources["ShareTitle"] = "Torrent files";
            Resources["ShareMessageHTML"] = "<p>{0} torrent file(s)</p>";
            Resources["ShareMessageText"] = "{0} torrent file(s)";
            Resources["ShareFailMessage"] = "The torrent files could not be read.";
            Resources["ShareNoTorrentsMessage"] = "There are no torrent files to share yet.";
            Resources["DownFolderChanged"] = "New downloads are saved in the folder you chose.";
            Resources["DownFolderChangedTitle"] = "Download folder changed";
            Resources["DownloadChartLineColor"] = SpeedViewer.CreateBrush(0xFF00A0E0);
            Resources["UploadChartLineColor"] = SpeedViewer.CreateBrush(0xFF60C020);
            Resources["RootStyle"] = new Style();
            Resources["CountryFilterStyle"] = new Style();
            Resources["SocksSettingsStyle"] = new Style();
        }

        private void InitializeTelemetry()
        {
            this.Telemetry = new CommonLib.Telemetry();
        }
    }
}
