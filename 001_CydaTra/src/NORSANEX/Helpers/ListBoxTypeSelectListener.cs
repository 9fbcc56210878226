/*
 * Gathers text typed into a ListBox into a prefix and searches the items in order through
 * GetItemValues. The generic subclass supplies those values through ItemValueGetter. The prefix
 * starts over after more than a second without typing. A static weak table records which listener
 * belongs to each list.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace NORSANEX.Helpers
{
    /// <summary>
    /// Type-to-select: text typed into the list within a short pause is collected, and the first
    /// item with a value starting with it (ignoring case) is selected and scrolled into view.
    /// A new listener on a list replaces the earlier one.
    /// </summary>
    public abstract class ListBoxTypeSelectListener
    {
        private const int _ResetDelayMilliseconds = 1000;

        /// <summary>
        /// Weak keys: an entry goes away with its list, so the table does not keep lists alive. It
        /// is static, hence the lock.
        /// </summary>
        private static readonly ConditionalWeakTable<ListBox, ListBoxTypeSelectListener> _Listeners =
            new ConditionalWeakTable<ListBox, ListBoxTypeSelectListener>();

        private readonly ListBox _ListBox;
        private string _TypedText = string.Empty;
        private int _LastInputTimestamp;

        protected ListBoxTypeSelectListener(ListBox listBox)
        {
            _ListBox = listBox;

            lock (_Listeners)
            {
                if (_Listeners.TryGetValue(listBox, out var previous))
                {
                    listBox.PreviewTextInput -= previous._ListBox_PreviewTextInput;
                    _Listeners.Remove(listBox);
                }
                _Listeners.Add(listBox, this);
            }

            listBox.PreviewTextInput += _ListBox_PreviewTextInput;
        }

        protected abstract string[] GetItemValues(object item);

        private void _ListBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Text typed into an edit box inside an item is not a search.
            if (string.IsNullOrEmpty(e.Text) || e.OriginalSource is TextBox)
            {
                return;
            }

            // Timestamps are in milliseconds. For example, "a" at 1000 then "b" at 1500 searches
            // "ab"; "b" at 2100 instead starts over and searches "b".
            if (e.Timestamp - _LastInputTimestamp > _ResetDelayMilliseconds)
            {
                _TypedText = string.Empty;
            }
            _LastInputTimestamp = e.Timestamp;
            _TypedText += e.Text;

            foreach (var item in _ListBox.Items)
            {
                var values = GetItemValues(item);
                if (values == null)
                {
                    continue;
                }

                foreach (var value in values)
                {
                    if (value != null && value.StartsWith(_TypedText, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _ListBox.SelectedItem = item;
                        _ListBox.ScrollIntoView(item);
                        // The input is marked handled only on a match. Unmatched text still
                        // lengthens the prefix, so further typing keeps missing until the pause
                        // resets it.
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
    }

    public class ListBoxTypeSelectListener<T> : ListBoxTypeSelectListener where T : class
    {
        public ListBoxTypeSelectListener(ListBox listBox) : base(listBox)
        {
        }

        public Func<T, string[]> ItemValueGetter { get; set; }

        protected override string[] GetItemValues(object item)
        {
            // Items not of type T, or a missing getter, give null, which the search skips.
            return item is T value && ItemValueGetter != null ? ItemValueGetter(value) : null;
        }
    }
}
