namespace NORSANEX.Helpers
{
    public enum ListViewScrollPolicy
    {
        /// <summary>
        /// The selected item becomes the first visible row.
        /// </summary>
        Top
    }

    public static class ListViewScrollExtensions
    {
        /// <summary>
        /// Scrolls the list to its selected item; nothing happens without a selection.
        /// </summary>
        public static void ScrollToSelection(this System.Windows.Controls.ListView listView, ListViewScrollPolicy policy)
        {
            var item = listView.SelectedItem;
            if (item == null)
            {
                return;
            }
            // Scrolling to the last row first leaves the selected row at the top once it is
            // brought into view.
            if (policy == ListViewScrollPolicy.Top)
            {
                listView.ScrollIntoView(listView.Items[listView.Items.Count - 1]);
            }
            listView.ScrollIntoView(item);
        }
    }
}
