using System;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Collections.Specialized;
using Torrent.Utils;

namespace Torrent.UI
{
    /// <summary>
    /// Keeps a log list scrolled to its newest entry whenever the bound collection changes.
    /// </summary>
    public class LogViewer : Control
    {
        ItemsControl log;
        ScrollViewer scroll;
        public LogViewer()
        {
            this.SizeChanged += LogViewer_SizeChanged;
        }

        /// <summary>
        /// Looks up the template parts on every size change; the handler is removed before it is
        /// added, so the collection holds it once.
        /// </summary>
        void LogViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // First() throws if the template holds no ScrollViewer or ItemsControl.
            scroll = this.FindChildren<ScrollViewer>().First() as ScrollViewer;
            log = this.FindChildren<ItemsControl>().First() as ItemsControl;
            
            // The ItemsSource must implement INotifyCollectionChanged, or c is null and the next
            // line throws.
            var c = log.ItemsSource as INotifyCollectionChanged;
            c.CollectionChanged -= src_CollectionChanged;
            c.CollectionChanged += src_CollectionChanged;
        }

        void src_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Double.MaxValue scrolls to the bottom, because the offset is limited to the
            // scrollable extent.
            scroll.ScrollToVerticalOffset(Double.MaxValue);
        }
    }
}
