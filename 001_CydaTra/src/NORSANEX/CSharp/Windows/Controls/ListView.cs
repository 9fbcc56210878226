/*
 * Subclasses the WPF list view with the same mouse-event trait wiring, trait proxy, shared list
 * style and type-select support that the list box subclass has, adding range selection. The
 * constructor creates the trait proxy and applies the list style. Behavior properties read and
 * write their values through the static TraitListBoxMouseEvents accessors. SelectItemsFromTo
 * resolves two items to indexes and hands off to SelectItemsInRange, which clears the selection
 * and then adds every item between the two indexes, raising the public SelectionIsChanging flag
 * for all but the last addition. Mouse moves received while this control holds capture reach the
 * base class as freshly built event args.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

using NORSANEX;
using NORSANEX.Helpers;
using NORSANEX.Traits;
using Debug = NORSANEX.Debug;


namespace NORSANEX.CSharp.Windows.Controls
{
    public class ListView : System.Windows.Controls.ListView, ITraitListBoxMouseEvents
    {
        //////////////////////////////////////////////////
        // Interfaces
        //////////////////////////////////////////////////
        #region Interfaces

        private TraitProxy<ListView> _TraitProxy;
        /// <summary>
        /// The proxy is created before the style is applied, and GetTraitProxy hands out that same
        /// instance.
        /// </summary>
        public ListView() { _TraitProxy = new TraitProxy<ListView>(this); ListStyles.Apply(this, "ListViewStyle"); }
        public object GetTraitProxy() { return _TraitProxy; }

        /// <summary>
        /// Typed as the trait's bag; nothing in this class reads or writes it directly.
        /// </summary>
        protected TraitListBoxMouseEvents.ListBoxMouseEventsTraitBag _TraitListBoxMouseEventsTraitBag { get; set; }

        #endregion // Interfaces

        //////////////////////////////////////////////////
        // Stored Properties
        //////////////////////////////////////////////////
        #region Stored Properties

        public Action<System.Windows.Controls.ListBox> StartDragAction
        {
            // Stored and fetched by the trait accessors for this instance, with ListView as the
            // generic argument.
            get { return TraitListBoxMouseEvents.GetStartDragAction<ListView>(this); }
            set { TraitListBoxMouseEvents.SetStartDragAction<ListView>(this, value); }
        }

        public Action<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem> DoubleClickAction
        {
            get { return TraitListBoxMouseEvents.GetDoubleClickAction<ListView>(this); }
            set { TraitListBoxMouseEvents.SetDoubleClickAction<ListView>(this, value); }
        }

        public Func<ItemEditingContext<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem>, bool> CanEditAction
        {
            get { return TraitListBoxMouseEvents.GetCanEditAction<ListView>(this); }
            set { TraitListBoxMouseEvents.SetCanEditAction<ListView>(this, value); }
        }

        public Func<ItemEditingContext<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem>, TextBox> StartEditingAction
        {
            get { return TraitListBoxMouseEvents.GetStartEditingAction<ListView>(this); }
            set { TraitListBoxMouseEvents.SetStartEditingAction<ListView>(this, value); }
        }

        public Action<ItemEditingContext<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem>> EndEditingAction
        {
            get { return TraitListBoxMouseEvents.GetEndEditingAction<ListView>(this); }
            set { TraitListBoxMouseEvents.SetEndEditingAction<ListView>(this, value); }
        }

        public bool AllowsRectangleSelection
        {
            get { return TraitListBoxMouseEvents.GetAllowsRectangleSelection<ListView>(this); }
            set { TraitListBoxMouseEvents.SetAllowsRectangleSelection<ListView>(this, value); }
        }

        public NORSANEX.Helpers.ListBoxTypeSelectListener TypeSelectListener
        {
            get;
            private set;
        }

        /// <summary>
        /// Each call builds a new listener for reference type T and replaces any earlier
        /// TypeSelectListener.
        /// </summary>
        public void SetTypeSelectItemValueGetter<T>(Func<T, string[]> valueGetter) where T : class
        {
            var listener = new ListBoxTypeSelectListener<T>(this);
            listener.ItemValueGetter = valueGetter;
            TypeSelectListener = listener;
        }

        #endregion // Stored Properties

        /// <summary>
        /// Set only by SelectItemsInRange during the bulk part of a range selection; nothing in
        /// this class reads it.
        /// </summary>
        public bool SelectionIsChanging { get; set; }

        //////////////////////////////////////////////////
        // Actions
        //////////////////////////////////////////////////
        #region Actions

        public void SelectItemsFromTo<T>(T startItem, T endItem)
        {
            // IndexOf yields -1 for an item not in Items, and either miss logs and returns before
            // SelectItemsInRange runs, so the current selection stays as it was.
            var startIndex = Items.IndexOf(startItem);
            var endIndex = Items.IndexOf(endItem);

            if (startIndex < 0)
            {
                Debug.Log("The list does not contain the 'startItem': " + startItem);
                return;
            }

            if (endIndex < 0)
            {
                Debug.Log("The list does not contain the 'endItem': " + endItem);
                return;
            }

            SelectItemsInRange(startIndex, endIndex);         
        }

        /// <summary>
        /// Selects every item between the two indexes, both ends included, in either direction; the
        /// end index is always the last item added.
        /// </summary>
        public void SelectItemsInRange(int startIndex, int endIndex)
        {
            var itemsCount = Items.Count;

            // In Single mode it returns before UnselectAll, so the existing selection is left
            // untouched.
            if (SelectionMode == SelectionMode.Single)
            {
                return;
            }

            // The selection is cleared before the bounds check, so bad indexes leave nothing
            // selected; on an empty list every index fails and the log shows the range as 0 to -1.
            UnselectAll();

            if ((startIndex < 0 || startIndex >= itemsCount) || (endIndex < 0 || endIndex >= itemsCount))
            {
                Debug.Log("startIndex and endIndex must both be in the range of the items in the list: (0-" + (itemsCount - 1) + ")");
                return;
            }

            if (startIndex < endIndex)
            {
                // With start 2 and end 5, items 2, 3 and 4 are added while the flag is true, then
                // the flag drops and item 5 is added, so the final selection change happens with
                // the flag clear.
                SelectionIsChanging = true;

                for (var i=startIndex; i < endIndex; i++)
                {
                    this.SelectedItems.Add(this.Items[i]);
                }

                SelectionIsChanging = false;

                this.SelectedItems.Add(this.Items[endIndex]);
            }
            else
            {
                // Also covers start equal to end: the loop adds nothing and only the end item is
                // selected. With start 5 and end 2, items 5, 4 and 3 go in under the flag, then
                // item 2.
                SelectionIsChanging = true;

                for (var i=startIndex; i > endIndex; i--)
                {
                    this.SelectedItems.Add(this.Items[i]);
                }

                SelectionIsChanging = false;

                this.SelectedItems.Add(this.Items[endIndex]);
            }
        }

        #endregion // Actions

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Without capture the original event args go to the base handler unchanged.
            if (Mouse.Captured != this)
            {
                base.OnMouseMove(e);
                return;
            }

            // While captured, only the device and timestamp are carried into a new args object, so
            // changes the base makes to its args do not reach e.
            var newArgs = new MouseEventArgs(e.MouseDevice, e.Timestamp);
            base.OnMouseMove(newArgs);
        }

        /// <summary>
        /// Left empty and not calling base, so the base list view's reaction to capture changes is
        /// skipped.
        /// </summary>
        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
