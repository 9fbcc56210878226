using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ViewKit
{
    /// <summary>
    /// A tree view that asks, through the bubbling ShouldSelectItem event, before the user moves
    /// the selection (by mouse or arrow keys) to another item.
    /// </summary>
    public class AdornedTreeView : TreeView
    {
        public class ShouldSelectItemEventArgs : RoutedEventArgs
        {
            public ShouldSelectItemEventArgs(RoutedEvent routedEvent) : base(routedEvent)
            {
            }

            /// <summary>
            /// Set to false by a handler to keep the current selection.
            /// </summary>
            public bool AllowSelectionChange { get; set; } = true;
        }

        public static readonly RoutedEvent ShouldSelectItemEvent = EventManager.RegisterRoutedEvent("ShouldSelectItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdornedTreeView));

        private bool ShouldSelect()
        {
            var args = new ShouldSelectItemEventArgs(ShouldSelectItemEvent);
            RaiseEvent(args);
            return args.AllowSelectionChange;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var container = e.OriginalSource as DependencyObject;
            while (container != null && !(container is TreeViewItem))
            {
                container = container is Visual ? VisualTreeHelper.GetParent(container) : LogicalTreeHelper.GetParent(container);
            }
            if (container is TreeViewItem item && !item.IsSelected && !ShouldSelect())
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            int index = Items.IndexOf(SelectedItem);
            int target = e.Key == Key.Up ? index - 1 : e.Key == Key.Down ? index + 1 : -1;
            if (index >= 0 && target >= 0 && target < Items.Count && !ShouldSelect())
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>
    /// A sidebar list of IDisplayable items with a highlighted selection. OnSelect is called with
    /// the newly selected item; ShouldSelectItem may refuse a change made by the user.
    /// </summary>
    public class HighlightListViewController : ViewController
    {
        public static readonly RoutedEvent ShouldSelectItemEvent = AdornedTreeView.ShouldSelectItemEvent.AddOwner(typeof(HighlightListViewController));

        private readonly AdornedTreeView List = new AdornedTreeView { BorderThickness = new Thickness(0), Background = Brushes.Transparent };

        public HighlightListViewController()
        {
            List.SetResourceReference(ItemsControl.ItemTemplateProperty, new ComponentResourceKey(typeof(HighlightListViewController), "ItemTemplate"));
            List.SetResourceReference(ItemsControl.ItemContainerStyleProperty, new ComponentResourceKey(typeof(HighlightListViewController), "ItemContainerStyle"));
            List.SelectedItemChanged += (sender, e) =>
            {
                if (e.NewValue is IDisplayable item)
                {
                    OnSelect?.Invoke(item);
                }
            };
            Content = List;
        }

        public event RoutedEventHandler ShouldSelectItem
        {
            add { AddHandler(ShouldSelectItemEvent, value); }
            remove { RemoveHandler(ShouldSelectItemEvent, value); }
        }

        public Action<IDisplayable> OnSelect { get; set; }

        public void SetItems(IEnumerable<IDisplayable> items)
        {
            List.ItemsSource = items.ToList();
        }

        /// <summary>
        /// Selects the first item at once (its row is made if it is not there yet).
        /// </summary>
        public void SelectFirstItem()
        {
            if (List.Items.Count == 0)
            {
                return;
            }
            if (List.ItemContainerGenerator.ContainerFromIndex(0) == null)
            {
                List.UpdateLayout();
            }
            if (List.ItemContainerGenerator.ContainerFromIndex(0) is TreeViewItem first)
            {
                first.IsSelected = true;
            }
        }
    }
}
