/*
 * Inline renaming of an item in an ItemsControl. TryEnterEditMode builds a fresh context, asks
 * CanEditAction, lets StartEditingAction supply the TextBox and then listens on that box. Enter or
 * loss of focus end the edit as Ended and Escape ends it as Cancelled. EndEditing unhooks the
 * listeners and then calls EndEditingAction. Context.Status is the shared state: only one edit can
 * be Entered at a time. A finished context stays in place until the next attempt or ResetContext
 * replaces it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NORSANEX.CSharp.Windows.Controls
{
    /// <summary>
    /// None for a fresh context, Entered while the box is open, and Ended or Cancelled afterwards.
    /// </summary>
    public enum ItemEditingStatus
    {
        None,
        Entered,
        Ended,
        Cancelled,
    }

    /// <summary>
    /// What is being renamed: the list, its item container, the TextBlock that was clicked and the
    /// TextBox the start action returned. The edited text is read from TextBox.
    /// </summary>
    public class ItemEditingContext<TItemsControl, TItem>
        where TItemsControl : ItemsControl
        where TItem : FrameworkElement
    {
        public TItemsControl ItemsControl { get; internal set; }
        public TItem Item { get; internal set; }
        public TextBlock TextBlock { get; internal set; }
        public TextBox TextBox { get; internal set; }
        public ItemEditingStatus Status { get; internal set; }
    }

    /// <summary>
    /// Inline editing of an item: CanEditAction decides, StartEditingAction shows and returns the
    /// edit box, EndEditingAction gets the context once Enter, Escape or loss of focus ends it.
    /// </summary>
    public class ItemsControlEditing<TItemsControl, TItem>
        where TItemsControl : ItemsControl
        where TItem : FrameworkElement
    {
        public Func<ItemEditingContext<TItemsControl, TItem>, bool> CanEditAction { get; set; }

        public Func<ItemEditingContext<TItemsControl, TItem>, TextBox> StartEditingAction { get; set; }

        public Action<ItemEditingContext<TItemsControl, TItem>> EndEditingAction { get; set; }

        public ItemEditingContext<TItemsControl, TItem> Context { get; private set; }
            = new ItemEditingContext<TItemsControl, TItem>();

        /// <summary>
        /// Replaces the whole object, so Status returns to None and TextBox to null; a caller still
        /// holding the earlier context keeps its old values.
        /// </summary>
        public void SetContext(TItemsControl itemsControl, TItem item, TextBlock textBlock)
        {
            Context = new ItemEditingContext<TItemsControl, TItem>
            {
                ItemsControl = itemsControl,
                Item = item,
                TextBlock = textBlock,
            };
        }

        public void ResetContext()
        {
            Context = new ItemEditingContext<TItemsControl, TItem>();
        }

        public bool TryEnterEditMode(TItemsControl itemsControl, TItem item, TextBlock textBlock)
        {
            // A request made while an edit is open is refused instead of taking over that edit.
            if (Context.Status == ItemEditingStatus.Entered || item == null || StartEditingAction == null)
            {
                return false;
            }

            // The context is set before CanEditAction runs so the callback can inspect the list,
            // the item and the text block. If the edit is refused, this context stays with status
            // None.
            SetContext(itemsControl, item, textBlock);

            if (CanEditAction != null && !CanEditAction(Context))
            {
                return false;
            }

            var textBox = StartEditingAction(Context);
            // A null box means the start action declined; Status stays None, so a later attempt
            // can go ahead.
            if (textBox == null)
            {
                return false;
            }

            Context.TextBox = textBox;
            Context.Status = ItemEditingStatus.Entered;

            textBox.PreviewKeyDown += _TextBox_PreviewKeyDown;
            textBox.LostKeyboardFocus += _TextBox_LostKeyboardFocus;

            // The box may only just have been made visible, so it is focused once layout ran.
            textBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                // When this runs, the edit may already have ended or a new one may have started;
                // the check keeps a stale box from taking focus.
                if (Context.TextBox == textBox && Context.Status == ItemEditingStatus.Entered)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }), System.Windows.Threading.DispatcherPriority.Input);

            return true;
        }

        public void EndEditing(ItemEditingStatus status)
        {
            // Only an open edit can end. Any later call does nothing, so EndEditingAction runs
            // once per edit.
            if (Context.Status != ItemEditingStatus.Entered)
            {
                return;
            }

            Context.Status = status;
            // The handlers are detached before the callback, so if EndEditingAction hides the box
            // and it loses focus, EndEditing does not run a second time.
            Context.TextBox.PreviewKeyDown -= _TextBox_PreviewKeyDown;
            Context.TextBox.LostKeyboardFocus -= _TextBox_LostKeyboardFocus;

            EndEditingAction?.Invoke(Context);
        }

        private void _TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                EndEditing(ItemEditingStatus.Ended);
                // Marking the key handled keeps the list and the window from also acting on Enter
                // or Escape.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                EndEditing(ItemEditingStatus.Cancelled);
                e.Handled = true;
            }
        }

        private void _TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Losing focus commits instead of cancelling: clicking elsewhere keeps the typed text.
            EndEditing(ItemEditingStatus.Ended);
        }
    }
}
