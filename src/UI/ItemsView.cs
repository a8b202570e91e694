/*
 * A templated control that turns clicks in the list inside its template into calls on a bindable
 * command. ItemsSource and SelectedItems are plain dependency properties with no change callbacks,
 * so they only pass values through to the template's bindings. Once the template is applied, the
 * control finds the part named "ListView" and subscribes to its ItemClick. Each click reads
 * ItemClickCommand at that moment and runs it with the clicked item when it allows execution.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;

using System.Windows.Input;
namespace Torrent.UI
{
    public class ItemsView : Control
    {
        /// <summary>
        /// Registered as object while the getter casts to IEnumerable, so reading the property
        /// throws if a value that is not enumerable was set.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(ItemsView), new PropertyMetadata(null));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(object), typeof(ItemsView), new PropertyMetadata(null));
        public IEnumerable SelectedItems
        {
            get { return (IEnumerable)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public static readonly DependencyProperty ItemClickCommandProperty = DependencyProperty.Register("ItemClickCommand", typeof(object), typeof(ItemsView), new PropertyMetadata(null));
        public ICommand ItemClickCommand
        {
            get { return (ICommand)GetValue(ItemClickCommandProperty); }
            set { SetValue(ItemClickCommandProperty, value); }
        }

        ListViewBase ListView;

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A part with this name that is not a ListViewBase makes the cast throw. If the part
            // is absent, no clicks are forwarded.
            ListView = (ListViewBase)this.GetTemplateChild("ListView");

            if (ListView != null)
                ListView.ItemClick += ListView_ItemClick;
        }

        private void ListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The command is read at click time, so rebinding it takes effect on the next click.
            // The same clicked item goes to CanExecute and Execute, and a null command or a false
            // CanExecute makes the click do nothing.
            var command = ItemClickCommand;
            var param = e.ClickedItem;
            if (command != null && command.CanExecute(param))
            {
                command.Execute(param);
            }
        }
    }
}
