using System.Collections.Generic;
using System.Windows.Controls;

namespace NORSANEX.Helpers
{
    public static class ListBoxSelectionExtensions
    {
        /// <summary>
        /// Replaces the selection with the items from startItem to endItem, both included, in
        /// either direction. Single-selection lists and items not in the list are left alone.
        /// </summary>
        public static void SelectItemsFromTo(this ListBox listBox, object startItem, object endItem)
        {
            var startIndex = listBox.Items.IndexOf(startItem);
            var endIndex = listBox.Items.IndexOf(endItem);

            if (listBox.SelectionMode == SelectionMode.Single || startIndex < 0 || endIndex < 0)
            {
                return;
            }

            listBox.UnselectAll();

            var step = startIndex <= endIndex ? 1 : -1;
            for (var i = startIndex; i != endIndex + step; i += step)
            {
                listBox.SelectedItems.Add(listBox.Items[i]);
            }
        }

        public static void DeselectItems(this ListBox listBox, IEnumerable<object> items)
        {
            foreach (var item in items)
            {
                listBox.SelectedItems.Remove(item);
            }
        }
    }
}
