// Stand-in for the Windows host: the shell that starts the app. One UI thread runs posted work
// in order; commands are read one a line from standard input and results printed to standard
// output (see README.md for the commands).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI.ApplicationSettings;
using Windows.UI.Notifications;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace Windows.UI.Xaml
{
    /// <summary>
    /// Runs posted work in order on one thread.
    /// </summary>
    internal sealed class UiContext : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public UiContext()
        {
            this.thread = new Thread(this.Loop) { IsBackground = true, Name = "UI" };
            this.thread.Start();
        }

        public DateTime LastWork { get; private set; } = DateTime.UtcNow;
        public bool Idle { get { return this.queue.Count == 0 && !this.busy; } }
        private volatile bool busy;

        public override void Post(SendOrPostCallback d, object state)
        {
            this.Post(() => d(state), false);
        }

        public void Post(Action action, bool timer)
        {
            if (!timer)
                this.LastWork = DateTime.UtcNow;
            this.queue.Add(() =>
            {
                if (!timer)
                    this.LastWork = DateTime.UtcNow;
                action();
            });
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == this.thread)
            {
                d(state);
                return;
            }
            var done = new ManualResetEventSlim();
            this.Post(() => { try { d(state); } finally { done.Set(); } }, false);
            done.Wait();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in this.queue.GetConsumingEnumerable())
            {
                this.busy = true;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // When no application exists or RaiseUnhandledException returns false, the
                    // exception is only printed and the loop goes on to the next work item,
                    // whereas Windows ends an app whose UnhandledException handler leaves the
                    // exception unhandled.
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
                        Host.Print("unhandled: " + ex);
                }
                this.busy = false;
            }
        }
    }

    internal static class Host
    {
        private static readonly object printLock = new object();
        private static UiContext ui;
        private static TaskCompletionSource<string> inputWaiter;

        public static Popup OpenPopup { get; set; }
        public static ToastNotification LastToast { get; set; }

        public static void Print(string line)
        {
            lock (printLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Work for the UI thread; without a running shell it runs at once.
        /// </summary>
        public static void Post(Action action, bool timer = false)
        {
            // While no shell runs, timer work is dropped and other work runs on the caller's
            // thread, whereas a Windows dispatcher queues both for its UI thread.
            if (ui != null)
                ui.Post(action, timer);
            else if (!timer)
                action();
        }

        /// <summary>
        /// The next input line, for a dialog or a picker.
        /// </summary>
        public static Task<string> ReadLineAsync()
        {
            if (ui == null)
                return Task.FromResult(Console.In.ReadLine());
            var waiter = new TaskCompletionSource<string>();
            inputWaiter = waiter;
            return waiter.Task;
        }

        public static void Run(ApplicationInitializationCallback callback)
        {
            ui = new UiContext();
            Application app = null;
            ui.Send(s =>
            {
                callback(new ApplicationInitializationCallbackParams());
                app = Application.Current;
                Window.Current = new Window();
                app.OnWindowCreated(new WindowCreatedEventArgs(Window.Current));
                var arg = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault();
                if (arg == null)
                    app.OnLaunched(new LaunchActivatedEventArgs());
                else
                    Activate(app, arg, arg.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase));
            }, null);
            Task command = null;
            WaitIdle(() => command);
            string line;
            // Suspending is raised only when input ends, or when a line reads suspend while no
            // dialog waits for a line, and Run then returns, whereas Windows suspends an app when
            // it leaves the foreground and can resume it later.
            while ((line = Console.In.ReadLine()) != null && (line.Trim() != "suspend" || inputWaiter != null))
            {
                var waiter = inputWaiter;
                if (waiter != null)
                {
                    inputWaiter = null;
                    waiter.SetResult(line);
                }
                else if (line.Trim().Length > 0)
                {
                    var text = line.Trim();
                    command = null;
                    ui.Send(s => command = ExecuteAsync(app, text), null);
                }
                WaitIdle(() => command);
            }
            Task suspended = null;
            ui.Send(s => suspended = app.RaiseSuspendingAsync(), null);
            suspended.Wait();
            WaitIdle(() => null);
            Print("suspended");
        }

        /// <summary>
        /// Waits until a dialog waits for input, or the command is done and the UI thread has been
        /// quiet for a moment.
        /// </summary>
        private static void WaitIdle(Func<Task> command)
        {
            while (true)
            {
                Thread.Sleep(20);
                if (inputWaiter != null)
                    return;
                var task = command();
                if (ui.Idle && (task == null || task.IsCompleted) && DateTime.UtcNow - ui.LastWork > TimeSpan.FromMilliseconds(150))
                    return;
            }
        }

        private static void Activate(Application app, string target, bool file)
        {
            if (file)
                app.OnFileActivated(new FileActivatedEventArgs(new[] { StorageFile.GetFileFromPathAsync(target).AsTask().Result }));
            else
                app.OnActivated(new ProtocolActivatedEventArgs(new Uri(target)));
        }

        private static async Task ExecuteAsync(Application app, string line)
        {
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var name = words[0];
            var rest = line.Substring(name.Length).Trim();
            try
            {
                switch (name)
                {
                    case "open":
                    case "uri":
                        Activate(app, rest, name == "open");
                        break;
                    case "settings":
                        var commands = SettingsPane.GetForCurrentView().RequestCommands();
                        if (rest.Length == 0)
                            foreach (var c in commands)
                                Print(string.Format("setting: {0} ({1})", c.Id, c.Label));
                        else
                            commands.First(c => Equals(c.Id, rest)).Invoked(commands.First(c => Equals(c.Id, rest)));
                        break;
                    case "share":
                        await DataTransferManager.GetForCurrentView().ShareAsync();
                        break;
                    case "hide":
                    case "show":
                        Window.Current.SetVisible(name == "show");
                        break;
                    case "toast":
                        await LastToast.ActivateAsync();
                        break;
                    case "dismiss":
                        await LastToast.DismissAsync();
                        break;
                    case "close":
                        if (OpenPopup != null && OpenPopup.IsLightDismissEnabled)
                            OpenPopup.IsOpen = false;
                        break;
                    case "view":
                        View(rest.Length == 0 ? Root() : Resolve(rest));
                        break;
                    case "click":
                        // Without ARG the command gets the object it belongs to, as an item
                        // template's CommandParameter="{Binding}" gives it; it runs as posted UI work.
                        var owner = words[1].Contains('.') ? Resolve(words[1].Substring(0, words[1].LastIndexOf('.'))) : Root();
                        var command = (ICommand)Resolve(words[1]);
                        Post(() => command.Execute(words.Length > 2 ? words[2] : owner));
                        break;
                    case "set":
                        Set(words[1], words[2]);
                        break;
                    default:
                        Print("unknown command: " + name);
                        break;
                }
            }
            catch (Exception ex)
            {
                Print(string.Format("error: {0}: {1}", ex.GetType().Name, ex.Message));
            }
        }

        /// <summary>
        /// The open popup's DataContext, else the DataContext of the window's innermost content.
        /// </summary>
        private static object Root()
        {
            var element = OpenPopup != null ? OpenPopup.Child : Window.Current.Content;
            while (element is ContentControl control && control.Content is FrameworkElement inner && control.DataContext == null)
                element = inner;
            return (element as FrameworkElement)?.DataContext ?? element;
        }

        private static object Resolve(string path)
        {
            object value = Root();
            foreach (var part in path.Split('.'))
            {
                var name = part.Split('[')[0];
                if (name.Length > 0)
                    value = value.GetType().GetProperty(name).GetValue(value);
                foreach (var index in part.Split('[').Skip(1))
                    value = ((IList)value)[int.Parse(index.TrimEnd(']'))];
            }
            return value;
        }

        private static void Set(string path, string text)
        {
            var dot = path.LastIndexOf('.');
            var target = dot < 0 ? Root() : Resolve(path.Substring(0, dot));
            var property = target.GetType().GetProperty(path.Substring(dot + 1));
            var type = property.PropertyType;
            property.SetValue(target, type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, global::System.Globalization.CultureInfo.InvariantCulture));
        }

        private static string Format(object value)
        {
            if (value == null)
                return "null";
            if (value is ICommand)
                return "command";
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is Uri)
                return Convert.ToString(value, global::System.Globalization.CultureInfo.InvariantCulture);
            if (value is IEnumerable items)
                return string.Format("[{0} items]", items.Cast<object>().Count());
            return type.Name;
        }

        private static IEnumerable<PropertyInfo> Properties(object value)
        {
            return value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// Prints the public properties, one level; collections item by item.
        /// </summary>
        private static void View(object value)
        {
            if (value is IEnumerable items && !(value is string))
            {
                int i = 0;
                foreach (var item in items)
                    Print(string.Format("[{0}] {1}", i++, Summary(item)));
                return;
            }
            if (Format(value) != value.GetType().Name)
            {
                Print(Format(value));
                return;
            }
            foreach (var property in Properties(value))
            {
                var item = property.GetValue(value);
                Print(string.Format("{0}: {1}", property.Name, Format(item)));
                if (item is IEnumerable list && !(item is string))
                {
                    int i = 0;
                    foreach (var element in list)
                        Print(string.Format("  [{0}] {1}", i++, Summary(element)));
                }
            }
        }

        private static string Summary(object item)
        {
            if (Format(item) != item?.GetType().Name)
                return Format(item);
            return string.Join(" ", Properties(item).Select(p => p.Name + "=" + Format(p.GetValue(item))).Where(s => !s.EndsWith("=command")));
        }
    }
}
