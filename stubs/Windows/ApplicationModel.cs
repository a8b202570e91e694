// Stand-in for the Windows host: the package, activation, suspending, the share and settings
// charms, the Store (answers unpaid), message dialogs, toasts and the launcher. What the shell
// shows is printed; what the user picks is read from the next input line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.Xaml;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major, Minor, Build, Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version
        {
            get
            {
                // The version comes from the entry assembly, not from the package manifest as on
                // Windows, and an assembly version without a build or revision part gives -1,
                // which the ushort casts turn into 65535.
                var version = (Assembly.GetEntryAssembly() ?? typeof(PackageId).Assembly).GetName().Version;
                return new PackageVersion { Major = (ushort)version.Major, Minor = (ushort)version.Minor, Build = (ushort)version.Build, Revision = (ushort)version.Revision };
            }
        }
    }

    public sealed class Package
    {
        public static Package Current { get; } = new Package();
        public PackageId Id { get; } = new PackageId();
    }

    public sealed class SuspendingDeferral
    {
        private readonly TaskCompletionSource<bool> done;

        internal SuspendingDeferral(TaskCompletionSource<bool> done) { this.done = done; }

        public void Complete() { this.done.TrySetResult(true); }
    }

    public sealed class SuspendingOperation
    {
        private readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
        private bool deferred;

        /// <summary>
        /// Completes when the deferral does, or at once when none was taken.
        /// </summary>
        internal Task Completion { get { return this.deferred ? this.done.Task : Task.CompletedTask; } }

        public SuspendingDeferral GetDeferral()
        {
            this.deferred = true;
            return new SuspendingDeferral(this.done);
        }
    }

    public sealed class SuspendingEventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }
}

namespace Windows.ApplicationModel.Activation
{
    /// <summary>
    /// The values here are 0, 1 and 2, while the Windows enum numbers File as 3 and Protocol as 4,
    /// so casts to int differ.
    /// </summary>
    public enum ActivationKind
    {
        Launch,
        File,
        Protocol,
    }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
    }

    public sealed class LaunchActivatedEventArgs : IActivatedEventArgs
    {
        public ActivationKind Kind { get { return ActivationKind.Launch; } }
    }

    public sealed class FileActivatedEventArgs : IActivatedEventArgs
    {
        internal FileActivatedEventArgs(IReadOnlyList<IStorageItem> files) { this.Files = files; }
        public ActivationKind Kind { get { return ActivationKind.File; } }
        public IReadOnlyList<IStorageItem> Files { get; private set; }
    }

    public sealed class ProtocolActivatedEventArgs : IActivatedEventArgs
    {
        internal ProtocolActivatedEventArgs(Uri uri) { this.Uri = uri; }
        public ActivationKind Kind { get { return ActivationKind.Protocol; } }
        public Uri Uri { get; private set; }
    }
}

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataPackagePropertySet
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public sealed class DataPackage
    {
        public DataPackagePropertySet Properties { get; } = new DataPackagePropertySet();
        internal string Html { get; private set; }
        internal IEnumerable<IStorageItem> StorageItems { get; private set; }

        public void SetHtmlFormat(string value) { this.Html = value; }
        public void SetStorageItems(IEnumerable<IStorageItem> value) { this.StorageItems = value; }
    }

    public sealed class DataRequestDeferral
    {
        private readonly TaskCompletionSource<bool> done;

        internal DataRequestDeferral(TaskCompletionSource<bool> done) { this.done = done; }

        public void Complete() { this.done.TrySetResult(true); }
    }

    public sealed class DataRequest
    {
        private readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
        private bool deferred;

        public DataPackage Data { get; } = new DataPackage();
        internal string FailureText { get; private set; }
        internal Task Completion { get { return this.deferred ? this.done.Task : Task.CompletedTask; } }

        public DataRequestDeferral GetDeferral()
        {
            this.deferred = true;
            return new DataRequestDeferral(this.done);
        }

        public void FailWithDisplayText(string value) { this.FailureText = value; }
    }

    public sealed class DataRequestedEventArgs
    {
        public DataRequest Request { get; } = new DataRequest();
    }

    public sealed class DataTransferManager
    {
        private static readonly DataTransferManager current = new DataTransferManager();

        public static DataTransferManager GetForCurrentView() { return current; }

        public event TypedEventHandler<DataTransferManager, DataRequestedEventArgs> DataRequested;

        /// <summary>
        /// The share charm: prints the title, description and files, or the failure text.
        /// </summary>
        internal async Task ShareAsync()
        {
            var args = new DataRequestedEventArgs();
            this.DataRequested?.Invoke(this, args);
            await args.Request.Completion;
            var data = args.Request.Data;
            if (args.Request.FailureText != null)
                Host.Print("share failed: " + args.Request.FailureText);
            else
                Host.Print(string.Format("share: {0} | {1} | {2}", data.Properties.Title, data.Properties.Description, string.Join(", ", (data.StorageItems ?? new IStorageItem[0]).Select(i => i.Name))));
        }
    }

    public static class HtmlFormatHelper
    {
        public static string CreateHtmlFormat(string htmlFragment)
        {
            // The header is fixed and carries no StartHTML, EndHTML or fragment byte offsets,
            // unlike the Windows helper, which writes the full CF_HTML header.
            return "Version:0.9\r\n<!--StartFragment-->" + htmlFragment + "<!--EndFragment-->";
        }
    }
}

namespace Windows.ApplicationModel.Store
{
    public sealed class ProductLicense
    {
        public bool IsActive { get; internal set; }
    }

    /// <summary>
    /// Licences by product; a product with no entry reads as null.
    /// </summary>
    public sealed class ProductLicenseCollection
    {
        private readonly Dictionary<string, ProductLicense> licenses = new Dictionary<string, ProductLicense>();

        public ProductLicense this[string name]
        {
            get { return this.licenses.TryGetValue(name, out var license) ? license : null; }
        }
    }

    public sealed class LicenseInformation
    {
        public ProductLicenseCollection ProductLicenses { get; } = new ProductLicenseCollection();
    }

    /// <summary>
    /// The Store answers unpaid: no licence is active and a purchase buys nothing.
    /// </summary>
    public static class CurrentApp
    {
        public static LicenseInformation LicenseInformation { get; } = new LicenseInformation();

        public static IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            Host.Print("store: purchase of " + productId + " not completed");
            // The includeReceipt argument is ignored and the result is always an empty string,
            // whereas the Store returns the receipt XML when includeReceipt is true.
            return AsyncOperation<string>.Run(() => string.Empty);
        }
    }
}

namespace Windows.UI.Popups
{
    public delegate void UICommandInvokedHandler(IUICommand command);

    public interface IUICommand
    {
        object Id { get; set; }
        string Label { get; set; }
        UICommandInvokedHandler Invoked { get; set; }
    }

    public sealed class UICommand : IUICommand
    {
        public UICommand(string label) : this(label, null, null) { }
        public UICommand(string label, UICommandInvokedHandler action) : this(label, action, null) { }

        public UICommand(string label, UICommandInvokedHandler action, object commandId)
        {
            this.Label = label;
            this.Invoked = action;
            this.Id = commandId;
        }

        public object Id { get; set; }
        public string Label { get; set; }
        public UICommandInvokedHandler Invoked { get; set; }
    }

    /// <summary>
    /// Prints its title, text and numbered commands; the next input line picks one (anything else
    /// picks the first).
    /// </summary>
    public sealed class MessageDialog
    {
        private readonly string content;
        private readonly string title;

        public MessageDialog(string content, string title)
        {
            this.content = content;
            this.title = title;
        }

        public IList<IUICommand> Commands { get; } = new List<IUICommand>();

        public IAsyncOperation<IUICommand> ShowAsync()
        {
            if (this.Commands.Count == 0)
                this.Commands.Add(new UICommand("Close"));
            Host.Print(string.Format("dialog: {0} | {1}", this.title, this.content));
            for (int i = 0; i < this.Commands.Count; i++)
                Host.Print(string.Format("  {0}) {1}", i + 1, this.Commands[i].Label));
            return new AsyncOperation<IUICommand>(this.PickAsync());
        }

        private async Task<IUICommand> PickAsync()
        {
            int number;
            var line = await Host.ReadLineAsync();
            var command = int.TryParse(line, out number) && number >= 1 && number <= this.Commands.Count ? this.Commands[number - 1] : this.Commands[0];
            command.Invoked?.Invoke(command);
            return command;
        }
    }
}

namespace Windows.UI.ApplicationSettings
{
    public enum SettingsEdgeLocation
    {
        Right,
        Left,
    }

    public sealed class SettingsCommand : IUICommand
    {
        public SettingsCommand(object settingsCommandId, string label, UICommandInvokedHandler handler)
        {
            this.Id = settingsCommandId;
            this.Label = label;
            this.Invoked = handler;
        }

        public object Id { get; set; }
        public string Label { get; set; }
        public UICommandInvokedHandler Invoked { get; set; }
    }

    public sealed class SettingsPaneCommandsRequest
    {
        public IList<SettingsCommand> ApplicationCommands { get; } = new List<SettingsCommand>();
    }

    public sealed class SettingsPaneCommandsRequestedEventArgs
    {
        public SettingsPaneCommandsRequest Request { get; } = new SettingsPaneCommandsRequest();
    }

    public sealed class SettingsPane
    {
        private static readonly SettingsPane current = new SettingsPane();

        public static SettingsPane GetForCurrentView() { return current; }

        /// <summary>
        /// The edge is always Right here, while on Windows it follows the reading direction and is
        /// Left for right-to-left languages.
        /// </summary>
        public static SettingsEdgeLocation Edge { get { return SettingsEdgeLocation.Right; } }

        public event TypedEventHandler<SettingsPane, SettingsPaneCommandsRequestedEventArgs> CommandsRequested;

        /// <summary>
        /// The settings charm: the commands the app adds for this request.
        /// </summary>
        internal IList<SettingsCommand> RequestCommands()
        {
            var args = new SettingsPaneCommandsRequestedEventArgs();
            this.CommandsRequested?.Invoke(this, args);
            return args.Request.ApplicationCommands;
        }
    }
}

namespace Windows.UI.Notifications
{
    public sealed class ToastDismissedEventArgs
    {
    }

    public sealed class ToastNotification
    {
        /// <summary>
        /// The Windows constructor takes the toast's XmlDocument, whereas this stub takes the plain
        /// text to print.
        /// </summary>
        public ToastNotification(string text) { this.Text = text; }

        internal string Text { get; private set; }

        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;

        /// <summary>
        /// A click on the toast arrives off the UI thread, as on Windows.
        /// </summary>
        internal Task ActivateAsync()
        {
            return Task.Run(() => this.Activated?.Invoke(this, null));
        }

        /// <summary>
        /// A toast times out or is swiped away off the UI thread, as on Windows.
        /// </summary>
        internal Task DismissAsync()
        {
            return Task.Run(() => this.Dismissed?.Invoke(this, new ToastDismissedEventArgs()));
        }
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            Host.LastToast = notification;
            Host.Print("toast: " + notification.Text);
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() { return new ToastNotifier(); }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            Host.Print("launch: " + uri.OriginalString);
            // Nothing is launched and the answer is always true, while the Windows launcher
            // reports false when no app handles the URI.
            return AsyncOperation<bool>.Run(() => true);
        }
    }
}
