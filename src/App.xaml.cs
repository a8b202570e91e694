/*
 * Runs the torrent app's lifetime around one TorrentAppModel, which is built lazily on first
 * launch, on file or protocol activation, or when the window becomes visible again. A Loading page
 * is shown until EnsureInitializedAsync finishes; then a styled ContentControl bound to the model
 * replaces it. Activation handlers wait for that initialization before running model commands such
 * as OpenFileCommand or AddMagnetCommand. Suspension clears the page, unhooks the settings pane
 * handler and shuts the model down, so the next activation rebuilds it. Hiding the window while
 * downloads run raises a toast and sets a flag in Settings that makes the next launch show a close
 * message.
 */
namespace Torrent
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torrent.Utils;
    using Windows.ApplicationModel;
    using Windows.ApplicationModel.Activation;
    using Windows.System;
    using Windows.UI.ApplicationSettings;
    using Windows.UI.Popups;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Controls.Primitives;
    using System.Threading.Tasks;
    using Torrent.ViewModel;
    using Windows.UI.Xaml;
    using Common.UI.Popups;
    using SimpleAdManagerControl;
    using MonoTorrent.Common;
    using Windows.Storage;
    using Torrent.UI;
    using Windows.UI.Xaml.Media.Animation;
    using Windows.UI.Notifications;
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using CommonLib;

    public abstract partial class App : Common.UI.Xaml.Application
    {
        /// <summary>
        /// Null before the first initialization and again after suspension; a null value is what
        /// makes InitializeMainPageAsync build a new model.
        /// </summary>
        private TorrentAppModel mvm;
        /// <summary>
        /// Kept so later callers await the same initialization instead of starting another one.
        /// </summary>
        private Task mvmInitialization;
        /// <summary>
        /// Stored so App_Suspending can remove the exact delegate that was added; each rebuild adds
        /// a new one.
        /// </summary>
        private TypedEventHandler<SettingsPane, SettingsPaneCommandsRequestedEventArgs> paneHandle;
        private ToastNotification toast;
        private IPropertySet Settings;

        public static App Current
        {
            get { return (App)Application.Current; }
        }

        protected bool ShowAds { get; set; }
        protected bool EnableSocks { get; set; }
        private ContentControl mainframe;
        /// <summary>
        /// Shared by all settings flyouts and replaced on each ShowSettingsPopup call; it is closed
        /// on window deactivation and when the premium dialog appears.
        /// </summary>
        private static Popup popup;
        private Windows.UI.Xaml.Window window;
        /// <summary>
        /// False while a paused-downloads toast is on screen, so repeated hiding does not stack
        /// toasts; dismissing or clicking the toast sets it back to true.
        /// </summary>
        private bool canShowNewToast = true;

        private async void App_Suspending(object sender, SuspendingEventArgs e)
        {
            // The deferral holds off suspension until ShutdownAsync finishes, and the finally
            // block completes it even if shutdown throws.
            var deferral = e.SuspendingOperation.GetDeferral();
            try
            {
                RootFrame.Content = null;
                SettingsPane.GetForCurrentView().CommandsRequested -= this.paneHandle;
                // The field is cleared before the await, so an activation during shutdown builds a
                // fresh model instead of using the one being shut down.
                var vm = this.mvm;
                this.mvm = null;
                await vm.ShutdownAsync();
            }
            finally
            {
                deferral.Complete();
            }
        }

        private async void App_FileActivated(object sender, FileActivatedEventArgs e)
        {
            // Only the first file is used; the as cast yields null when the item is not a
            // StorageFile, and that value goes to the command unchanged.
            var file = e.Files[0] as Windows.Storage.StorageFile;
            // Awaited first so the model and its commands exist before Execute is called.
            await InitializeMainPageAsync();

            mvm.OpenFileCommand.Execute(file);
        }
        private async void App_ProtocolActivated(object sender, ProtocolActivatedEventArgs e)
        {
            var uri = e.Uri.ToString();

            await InitializeMainPageAsync();
            mvm.AddMagnetCommand.Execute(uri);
        }

        private async void App_Launched(object sender, LaunchActivatedEventArgs e)
        {
            // Content is null only before the first initialization or after suspension cleared it;
            // otherwise the existing page is kept.
            if (RootFrame.Content == null)
                await InitializeMainPageAsync();

            // Runs on every launch, whether or not the page had to be built.
            await TryShowNotification();
        }

        /// <summary>
        /// When mvm is already set it only waits for its initialization, so calling it again from
        /// every activation path and every return to visibility is harmless.
        /// </summary>
        private async Task InitializeMainPageAsync()
        {
            RoutedEventHandler loadedHandle = null;
            if (this.mvm == null)
            {
                // Shown while the model initializes.
                RootFrame.Content = new Loading();
                this.mvm = new TorrentAppModel();
                // The task is stored before it is awaited, so a second call made during the await
                // finds mvm set and waits on this same task.
                await (this.mvmInitialization = this.mvm.EnsureInitializedAsync());
                RootFrame.Content = mainframe = new ContentControl
                {
                    DataContext = this.mvm,
                    Style = (Style)Resources["RootStyle"]
                };

                // Runs once the visual tree exists so the ad control and its grid can be found;
                // ads start only when ShowAds is set and the premium product is not active.
                loadedHandle = async delegate
                {
                    if (ShowAds && !await PurchaseMonitor.Instance.CheckProductActiveAsync(PRODUCT_PREMIUM))
                    {
                        var adControl = (SimpleAdControl)mainframe.FindSingleChild<SimpleAdControl>();
                        if (adControl != null)
                        {
                            IEnumerable<Grid> grids = mainframe.FindChildren<Grid>().Cast<Grid>();
                            Grid adGrid = grids.FirstOrDefault(i => i.Name == "adControl");
                            if (adControl != null && adGrid != null)
                            {
                                adGrid.Visibility = Visibility.Visible;
                                adControl.Start();

                                // A purchase made while running hides the ad grid and stops the
                                // control without a restart.
                                PurchaseMonitor.Instance.ProductPurchased += (s1, arg) =>
                                {
                                    if (arg == PRODUCT_PREMIUM)
                                    {
                                        adGrid.Visibility = Visibility.Collapsed;
                                        adControl.Stop();
                                    }
                                };
                            }
                        }
                    }

                    this.mvm.Log.Add("Metro torrent started");
                };
                mainframe.Loaded += loadedHandle;

                // Runs each time the settings pane opens; the proxy entry is added only when
                // EnableSocks is true.
                SettingsPane.GetForCurrentView().CommandsRequested += paneHandle = delegate(SettingsPane s,
                                                                                            SettingsPaneCommandsRequestedEventArgs
                                                                                                args)
                {
                    args.Request.ApplicationCommands.Add(new SettingsCommand("privacyPolicy",
                                                                             "Privacy Policy", onSettingsCommand));
                    args.Request.ApplicationCommands.Add(new SettingsCommand("generalSettings",
                                                                             "Settings",
                                                                             onSettingsCommand));

                    if (EnableSocks)
                    {
                        args.Request.ApplicationCommands.Add(new SettingsCommand("proxySettings",
                                                                                 "Proxy Settings",
                                                                                 onSettingsCommand));
                    }

                    args.Request.ApplicationCommands.Add(new SettingsCommand("countryFilter",
                                                                             "Country Filtering", onSettingsCommand));
                };

                // Closes any open settings flyout when the premium dialog appears, so the two do
                // not overlap.
                mvm.PremiumDialogDisplayed += delegate
                {
                    if (popup != null)
                        popup.IsOpen = false;
                };
            }
            else
                await this.mvmInitialization;
        }

        private void onSettingsCommand(IUICommand command)
        {
            // The ids match those registered in the settings pane handler; any other id throws
            // NotSupportedException.
            switch ((string)command.Id)
            {
                case "generalSettings":
                    App.ShowSettingsPopup(new UserSettings(mvm.Settings), 450);
                    break;

                case "privacyPolicy":
                    // The launch is not awaited and its result is ignored.
                    Launcher.LaunchUriAsync(new Uri("http://jujubasoftware.example/privacy/"));
                    break;

                case "countryFilter":
                    ShowSettingsPopup(new CountryFilter((Style)Application.Current.Resources["CountryFilterStyle"]), 450);
                    break;

                case "proxySettings":
                    // The proxy page is a plain ContentControl whose style supplies the UI, bound
                    // to the model's settings.
                    ContentControl content = new ContentControl();
                    content.Style = (Style)Application.Current.Resources["SocksSettingsStyle"];
                    content.DataContext = this.mvm.Settings;
                    ShowSettingsPopup(content, 450);
                    break;

                default:
                    throw new NotSupportedException((string)command.Id);
            }
        }

        /// <summary>
        /// Builds a full-height flyout settingsWidth wide on the screen edge where the settings
        /// pane sits. For example, a 1366-wide window, width 450 and the right edge give a left
        /// offset of 1366 - 450 = 916.
        /// </summary>
        internal static void ShowSettingsPopup(Windows.UI.Xaml.Controls.Control page, double settingsWidth)
        {
            Windows.Foundation.Rect rect = Windows.UI.Xaml.Window.Current.Bounds;
            popup = new Popup();
            // The Activated subscription lasts only while the popup is open, because OnPopupClosed
            // removes it.
            popup.Closed += OnPopupClosed;
			Window.Current.Activated += OnWindowActivated;

            // Light dismiss closes the flyout when the user taps outside it.
            popup.IsLightDismissEnabled = true;
            popup.Width = settingsWidth;
            popup.Height = rect.Height;
            popup.ChildTransitions = new TransitionCollection();
            popup.ChildTransitions.Add(new PaneThemeTransition ()
            {
                Edge = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? EdgeTransitionLocation.Right : EdgeTransitionLocation.Left
            });

            page.Width = settingsWidth;
            page.Height = rect.Height;
            popup.Child = page;
            Canvas.SetLeft(popup, SettingsPane.Edge == SettingsEdgeLocation.Right ? rect.Width - settingsWidth : 0);
            Canvas.SetTop(popup, 0);
            popup.IsOpen = true;
        }

        private static void OnPopupClosed(object sender, object e)
        {
            Window.Current.Activated -= OnWindowActivated;
        }

        /// <summary>
        /// Switching away from the window closes the flyout, which raises Closed and so removes
        /// this handler.
        /// </summary>
        private static void OnWindowActivated(object sender, Windows.UI.Core.WindowActivatedEventArgs e)
        {
            if (e.WindowActivationState == Windows.UI.Core.CoreWindowActivationState.Deactivated)
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Product id checked before showing ads and compared against each purchase notification.
        /// </summary>
        public static string PRODUCT_PREMIUM = "remove-ads";

        public virtual async Task ShowAboutAsync()
        {
            Windows.ApplicationModel.PackageVersion version = Windows.ApplicationModel.Package.Current.Id.Version;
            var resources = App.Current.Resources;
            var dlg = new Windows.UI.Popups.MessageDialog("By Garsavex software", string.Format("{0} {1}.{2}.{3}.{4}", resources["AppName"], version.Major, version.Minor, version.Build, version.Revision));
            dlg.Commands.Add(new UICommand("See More Apps", async delegate
            {
                await Launcher.LaunchUriAsync(new Uri("ms-windows-store:Search?query=Garsavex%20Software"));
            }));
            dlg.Commands.Add(new UICommand("Get Support", async delegate
            {
                await Launcher.LaunchUriAsync(new Uri("http://jujubasoftware.example/support/"));
            }));
            dlg.Commands.Add(new UICommand("Visit Website", async delegate
            {
                await Launcher.LaunchUriAsync(new Uri("http://jujubasoftware.example/"));
            }));

            // Each command's delegate runs its launch only when the user picks that command.
            await dlg.ShowAsync();
        }

        private async Task TryShowNotification()
        {
            // true.Equals is true only when the stored value is the boolean true, which
            // window_VisibilityChanged writes.
            bool dontCloseMessage = true.Equals(this.Settings["DontCloseMessage"]);
            if (dontCloseMessage)
            {
                UICommand dontTellCmd = new UICommand(Resources["DontTell"].ToString());
                IUICommand cmd = await Common.UI.Popups.MessageDialog.ShowAsync(Resources["CloseMessage"].ToString(), Resources["CloseMessageTitle"].ToString(), Common.UI.Popups.MessageDialog.CmdOK, dontTellCmd);

                // Writing false is permanent, because window_VisibilityChanged sets the flag to
                // true again only when the key is missing or already true.
                if (cmd == dontTellCmd)
                {
                    Settings["DontCloseMessage"] = false; // so you can never see this message again
                }
            }
        }

        private CommonLib.Telemetry Telemetry
        {
            get;
            set;
        }

        /// <summary>
        /// Errors from ThreadPool2 are reported with the caller's stack, but only once Telemetry
        /// exists.
        /// </summary>
        private void ThreadPool2_onUnhandledException(Exception ex, string callerStack)
        {
            if (Telemetry != null)
            {
                Telemetry.ReportError("UNHANDLED_THREAD_POOL2", ex.ToString(), callerStack);
            }
        }

        private void App_UnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the app running; the break happens only with a
            // debugger attached.
            e.Handled = true;
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();

            if (Telemetry != null)
            {
                Telemetry.ReportError("UNHANDLED", e.Exception.ToString(), string.Empty);
            }
        }

        private void DebugSettings_BindingFailed(object sender, BindingFailedEventArgs e)
        {
            // Binding failures are reported under BINDING_FAILED through the current app's
            // Telemetry.
            Current.Telemetry.ReportError("BINDING_FAILED", e.Message, string.Empty);
        }

        public void LogError(string errorId, string message, string details)
        {
            if (Telemetry != null)
            {
                Telemetry.ReportError(errorId, message, details);
            }
        }

        public void LogInformation(string eventId, string details)
        {
            if (Telemetry != null)
            {
                Telemetry.ReportEvent(eventId, details);
            }
        }

        protected override void OnWindowCreated(Windows.UI.Xaml.WindowCreatedEventArgs args)
        {
            base.OnWindowCreated(args);

            // Telemetry is set up when the window is created, before the visibility handler is
            // attached.
            InitializeTelemetry();

            this.window = args.Window;
            this.window.VisibilityChanged += this.window_VisibilityChanged;
        }

        private void window_VisibilityChanged(object sender, Windows.UI.Core.VisibilityChangedEventArgs e)
        {
            if (e.Visible == false)
            {
                if (this.mvm != null)
                {
                    // Counts only torrents in the Downloading state; the toast reports that count
                    // as downloads to be paused.
                    int count = (from t in this.mvm.Torrents where t.TorrentState == TorrentState.Downloading select t).Count();
                    // show a toast that says a count of torrents was paused
                    if (count > 0
                        && this.canShowNewToast)
                    {
                        var toastContent = NotificationsExtensions.ToastContent.ToastContentFactory.CreateToastText01();
                        toastContent.TextBodyWrap.Text = string.Format("{0} downloads will be paused", count);
                        this.toast = toastContent.CreateNotification();
                        this.canShowNewToast = false;
                        this.toast.Activated += this.toast_Activated;
                        // Dismissal re-enables toasts, so the next hide with active downloads can
                        // notify again.
                        this.toast.Dismissed += (s, arg) => this.canShowNewToast = true;
                        ToastNotificationManager.CreateToastNotifier().Show(this.toast);

                        // show the message so the user knows how to bring the app back
                        if (!this.Settings.ContainsKey("DontCloseMessage") || true.Equals(this.Settings["DontCloseMessage"]))
                        {
                            this.Settings["DontCloseMessage"] = true;
                        }
                    }
                }
            }
            else
            {
                 // If suspension cleared the model, becoming visible rebuilds it; otherwise this
                 // only waits on the existing initialization. The task is not awaited because this
                 // handler is synchronous.
                 this.InitializeMainPageAsync();
            }
        }

        private async void toast_Activated(ToastNotification sender, object args)
        {
            // A clicked toast is gone as a dismissed one is, so the next hide may toast again.
            this.canShowNewToast = true;
            // Clicking the toast shows the close message right away instead of waiting for the
            // next launch.
            await App.Current.RunAsync<Task>(async () => await this.TryShowNotification());
        }
    }
}
