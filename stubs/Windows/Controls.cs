// Stand-in for the Windows host: Windows.UI.Xaml.Controls, Primitives and Shapes, with the members
// the app calls. Templates are not applied, so GetTemplateChild finds nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;

namespace Windows.UI.Xaml.Controls
{
    public class Control : FrameworkElement
    {
        protected object DefaultStyleKey { get; set; }

        protected virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return null;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return this.content; }
            set
            {
                // Loaded is raised here at once, every time content is set, whereas Windows raises
                // it when the element joins the live visual tree.
                this.content = value;
                (value as FrameworkElement)?.RaiseLoaded();
            }
        }
    }

    public class Frame : ContentControl
    {
    }

    public class Page : Control
    {
    }

    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0d));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0d));

        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Raises TextChanged whenever Text changes.
    /// </summary>
    public class TextBox : Control
    {
        private string text = string.Empty;

        public string Text
        {
            get { return this.text; }
            set
            {
                if (this.text == value)
                    return;
                this.text = value;
                this.TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
    }

    public class ScrollViewer : ContentControl
    {
        internal double VerticalOffset { get; private set; }

        /// <summary>
        /// The offset is stored exactly as given, with no clamping, whereas the Windows
        /// ScrollViewer keeps its vertical offset between zero and ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            this.VerticalOffset = offset;
        }
    }

    public class ItemsControl : Control
    {
        public object ItemsSource { get; set; }
    }

    public sealed class ItemClickEventArgs : RoutedEventArgs
    {
        public object ClickedItem { get; internal set; }
    }

    public class ListViewBase : ItemsControl
    {
        /// <summary>
        /// Nothing in this stub raises ItemClick, whereas the Windows ListView raises it when an
        /// item is clicked while IsItemClickEnabled is true.
        /// </summary>
        public event EventHandler<ItemClickEventArgs> ItemClick;
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    /// <summary>
    /// Opening prints one line; the open popup is what the shell's view and close commands use.
    /// </summary>
    public sealed class Popup : FrameworkElement
    {
        private bool isOpen;

        public UIElement Child { get; set; }
        public bool IsLightDismissEnabled { get; set; }
        public TransitionCollection ChildTransitions { get; set; }

        public event EventHandler<object> Closed;

        public bool IsOpen
        {
            get { return this.isOpen; }
            set
            {
                if (this.isOpen == value)
                    return;
                this.isOpen = value;
                if (value)
                {
                    Host.OpenPopup = this;
                    Host.Print("popup: " + this.Child?.GetType().Name);
                    (this.Child as FrameworkElement)?.RaiseLoaded();
                }
                else
                {
                    if (Host.OpenPopup == this)
                        Host.OpenPopup = null;
                    this.Closed?.Invoke(this, null);
                }
            }
        }
    }
}

namespace Windows.UI.Xaml.Shapes
{
    public sealed class Polyline : FrameworkElement
    {
        public List<Point> Points { get; set; } = new List<Point>();
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }
}
