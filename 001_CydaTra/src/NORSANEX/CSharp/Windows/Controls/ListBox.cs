/*
 * Subclasses the WPF list box so it takes part in the mouse-event trait. The constructor creates a
 * trait proxy for this instance and applies the shared list style. Each behavior property (drag
 * start, double click, the three item-editing callbacks and rectangle selection) reads and writes
 * its value through the static TraitListBoxMouseEvents accessors rather than through a field of
 * its own. A type-select listener can be attached for a chosen item type. Mouse moves that arrive
 * while the list box holds mouse capture reach the base class as freshly built event args.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

using NORSANEX;
using NORSANEX.Helpers;
using NORSANEX.Traits;
using Debug = NORSANEX.Debug;


namespace NORSANEX.CSharp.Windows.Controls
{
    public class ListBox : System.Windows.Controls.ListBox, ITraitListBoxMouseEvents
    {
        //////////////////////////////////////////////////
        // Interfaces
        //////////////////////////////////////////////////
        #region Interfaces

        private TraitProxy<ListBox> _TraitProxy;
        /// <summary>
        /// The proxy is created before the style is applied, and GetTraitProxy hands out that same
        /// instance as a plain object.
        /// </summary>
        public ListBox() { _TraitProxy = new TraitProxy<ListBox>(this); ListStyles.Apply(this, "ListBoxStyle"); }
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
            // The generic argument names this subclass, and the value is stored and fetched by the
            // trait accessors for this instance.
            get { return TraitListBoxMouseEvents.GetStartDragAction<ListBox>(this); }
            set { TraitListBoxMouseEvents.SetStartDragAction<ListBox>(this, value); }
        }

        public Action<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem> DoubleClickAction
        {
            get { return TraitListBoxMouseEvents.GetDoubleClickAction<ListBox>(this); }
            set { TraitListBoxMouseEvents.SetDoubleClickAction<ListBox>(this, value); }
        }

        public Func<ItemEditingContext<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem>, bool> CanEditAction
        {
            get { return TraitListBoxMouseEvents.GetCanEditAction<ListBox>(this); }
            set { TraitListBoxMouseEvents.SetCanEditAction<ListBox>(this, value); }
        }

        public Func<ItemEditingContext<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem>, TextBox> StartEditingAction
        {
            get { return TraitListBoxMouseEvents.GetStartEditingAction<ListBox>(this); }
            set { TraitListBoxMouseEvents.SetStartEditingAction<ListBox>(this, value); }
        }

        public Action<ItemEditingContext<System.Windows.Controls.ListBox, System.Windows.Controls.ListBoxItem>> EndEditingAction
        {
            get { return TraitListBoxMouseEvents.GetEndEditingAction<ListBox>(this); }
            set { TraitListBoxMouseEvents.SetEndEditingAction<ListBox>(this, value); }
        }

        public bool AllowsRectangleSelection
        {
            get { return TraitListBoxMouseEvents.GetAllowsRectangleSelection<ListBox>(this); }
            set { TraitListBoxMouseEvents.SetAllowsRectangleSelection<ListBox>(this, value); }
        }

        public NORSANEX.Helpers.ListBoxTypeSelectListener TypeSelectListener
        {
            get;
            private set;
        }

        /// <summary>
        /// Each call builds a new listener for item type T, which must be a reference type, and
        /// replaces any earlier TypeSelectListener; the getter returns an array of strings for each
        /// item.
        /// </summary>
        public void SetTypeSelectItemValueGetter<T>(Func<T, string[]> valueGetter) where T : class
        {
            var listener = new ListBoxTypeSelectListener<T>(this);
            listener.ItemValueGetter = valueGetter;
            TypeSelectListener = listener;
        }

        #endregion // Stored Properties

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Without capture the original event args go to the base handler unchanged.
            if (Mouse.Captured != this)
            {
                base.OnMouseMove(e);
                return;
            }

            // While captured, only the device and timestamp are carried into a new args object, so
            // anything the base handler sets on its args, such as Handled, does not touch the
            // original e.
            var newArgs = new MouseEventArgs(e.MouseDevice, e.Timestamp);
            base.OnMouseMove(newArgs);
        }

        /// <summary>
        /// Left empty and not calling base, so the base list box's own reaction to capture changes
        /// does not run for this control.
        /// </summary>
        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
