// Stand-in for the Windows host: Windows.UI.Xaml core types (dependency properties, elements,
// the application, the window, timers). Templates are XAML and are not applied here.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.UI.Xaml.Data;

namespace Windows.UI
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }
}

namespace Windows.UI.Core
{
    public enum CoreWindowActivationState
    {
        CodeActivated,
        Deactivated,
        PointerActivated,
    }

    public sealed class WindowActivatedEventArgs
    {
        internal WindowActivatedEventArgs(CoreWindowActivationState state) { this.WindowActivationState = state; }
        public CoreWindowActivationState WindowActivationState { get; private set; }
    }

    public sealed class VisibilityChangedEventArgs
    {
        internal VisibilityChangedEventArgs(bool visible) { this.Visible = visible; }
        public bool Visible { get; private set; }
    }
}

namespace Windows.UI.Xaml
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            this.Property = property;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private DependencyProperty(string name, PropertyMetadata metadata)
        {
            this.Name = name;
            this.Metadata = metadata ?? new PropertyMetadata(null);
        }

        internal string Name { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, defaultMetadata);
        }
    }

    /// <summary>
    /// Holds property values and calls the metadata's callback when a value changes.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            return this.values.TryGetValue(dp, out var value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = this.GetValue(dp);
            this.values[dp] = value;
            if (!Equals(old, value) && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public sealed class Style
    {
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path) { this.Path = path; }
        public string Path { get; private set; }
    }

    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        /// <summary>
        /// Measure does nothing in this stub, whereas on Windows it runs the layout measure pass
        /// and sets DesiredSize.
        /// </summary>
        public void Measure(Size availableSize)
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        public object DataContext { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// ActualWidth and ActualHeight are never set here and always read 0, whereas on Windows
        /// the layout pass fills them in.
        /// </summary>
        public double ActualWidth { get; }
        public double ActualHeight { get; }
        public Style Style { get; set; }

        public event RoutedEventHandler Loaded;
        /// <summary>
        /// SizeChanged is never raised in this stub, whereas on Windows layout raises it when the
        /// element's rendered size changes.
        /// </summary>
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        /// <summary>
        /// Bindings are evaluated by the XAML layout, which does not run here.
        /// </summary>
        public void SetBinding(DependencyProperty dp, Binding binding)
        {
        }

        /// <summary>
        /// Raised after the current work, as on Windows, so a handler added just after the element
        /// is placed still runs.
        /// </summary>
        internal void RaiseLoaded()
        {
            Host.Post(() => this.Loaded?.Invoke(this, new RoutedEventArgs()));
        }
    }

    public sealed class WindowCreatedEventArgs
    {
        internal WindowCreatedEventArgs(Window window) { this.Window = window; }
        public Window Window { get; private set; }
    }

    public sealed class Window
    {
        private static Window current;
        private UIElement content;

        public static Window Current
        {
            get { return current ?? (current = new Window()); }
            internal set { current = value; }
        }

        /// <summary>
        /// Bounds is fixed at 1366 by 768 here, whereas on Windows it follows the real window size.
        /// </summary>
        public Rect Bounds { get; } = new Rect(0, 0, 1366, 768);
        public UIElement Content
        {
            get { return this.content; }
            set
            {
                // Loaded is raised here only for the element that becomes Window.Content, never
                // for elements inside it. On Windows, each element raises Loaded when it joins the
                // live tree.
                this.content = value;
                (value as FrameworkElement)?.RaiseLoaded();
            }
        }

        public event EventHandler<Core.WindowActivatedEventArgs> Activated;
        public event EventHandler<Core.VisibilityChangedEventArgs> VisibilityChanged;

        /// <summary>
        /// Activate does nothing in this stub, whereas on Windows it shows the window and brings it
        /// to the foreground.
        /// </summary>
        public void Activate()
        {
        }

        internal void SetVisible(bool visible)
        {
            if (!visible)
                this.Activated?.Invoke(this, new Core.WindowActivatedEventArgs(Core.CoreWindowActivationState.Deactivated));
            this.VisibilityChanged?.Invoke(this, new Core.VisibilityChangedEventArgs(visible));
        }
    }

    public sealed class UnhandledExceptionEventArgs
    {
        internal UnhandledExceptionEventArgs(Exception exception) { this.Exception = exception; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class BindingFailedEventArgs
    {
        public string Message { get; internal set; }
    }

    public sealed class DebugSettings
    {
        /// <summary>
        /// BindingFailed is never raised in this stub, because bindings are not evaluated. On
        /// Windows it reports bindings that fail.
        /// </summary>
        public event EventHandler<BindingFailedEventArgs> BindingFailed;
    }

    public sealed class ResourceDictionary : Dictionary<object, object>
    {
    }

    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public sealed class ApplicationInitializationCallbackParams
    {
    }

    /// <summary>
    /// The app's base: resources, activation and lifetime events; Start runs the host shell.
    /// </summary>
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public DebugSettings DebugSettings { get; } = new DebugSettings();

        public event EventHandler<SuspendingEventArgs> Suspending;
        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        public static void Start(ApplicationInitializationCallback callback)
        {
            Host.Run(callback);
        }

        protected internal virtual void OnLaunched(LaunchActivatedEventArgs args) { }
        protected internal virtual void OnFileActivated(FileActivatedEventArgs args) { }
        protected internal virtual void OnActivated(IActivatedEventArgs args) { }
        protected internal virtual void OnWindowCreated(WindowCreatedEventArgs args) { }

        internal Task RaiseSuspendingAsync()
        {
            var args = new SuspendingEventArgs();
            this.Suspending?.Invoke(this, args);
            return args.SuspendingOperation.Completion;
        }

        internal bool RaiseUnhandledException(Exception exception)
        {
            var args = new UnhandledExceptionEventArgs(exception);
            this.UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    /// <summary>
    /// Ticks on the UI thread.
    /// </summary>
    public sealed class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }
        public event EventHandler<object> Tick;

        public void Start()
        {
            this.timer = new Timer(s => Host.Post(() => this.Tick?.Invoke(this, null), true), null, this.Interval, this.Interval);
        }

        public void Stop()
        {
            this.timer?.Dispose();
        }
    }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, string language);
        object ConvertBack(object value, Type targetType, object parameter, string language);
    }

    public sealed class Binding
    {
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
    }
}

namespace Windows.UI.Xaml.Media
{
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Controls.Primitives;

    public class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { this.Color = color; }
        public Color Color { get; private set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    /// <summary>
    /// Walks what code put in the tree: panel children, content and popup children.
    /// </summary>
    public static class VisualTreeHelper
    {
        private static IList<DependencyObject> Children(DependencyObject reference)
        {
            var children = new List<DependencyObject>();
            if (reference is Panel panel)
                children.AddRange(panel.Children);
            if (reference is ContentControl control && control.Content is DependencyObject content)
                children.Add(content);
            if (reference is Popup popup && popup.Child != null)
                children.Add(popup.Child);
            return children;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return Children(reference).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return Children(reference)[childIndex];
        }
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { this.UriSource = uriSource; }
        public Uri UriSource { get; private set; }
    }
}

namespace Windows.UI.Xaml.Media.Animation
{
    public enum EdgeTransitionLocation
    {
        Top,
        Right,
        Bottom,
        Left,
    }

    public class Transition : DependencyObject
    {
    }

    public sealed class PaneThemeTransition : Transition
    {
        public EdgeTransitionLocation Edge { get; set; }
    }

    public sealed class TransitionCollection : List<Transition>
    {
    }
}
