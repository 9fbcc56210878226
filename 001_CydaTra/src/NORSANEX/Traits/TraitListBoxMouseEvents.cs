/*
 * Adds mouse handling to a list box as a trait: click and modifier selection, double-click and
 * drag callbacks, click-to-rename editing, and an optional rubber-band rectangle selection with
 * auto-scrolling. ListBoxMouseEventsTraitBag hooks the list box's press, move and release events.
 * A press records the clicked item and chooses what a later move (_MouseMoveEffect) and the
 * release (_MouseUpEffect) will do. The release acts on that choice and clears the state.
 * AutoScroller scrolls the viewer while the pointer is outside it and reports each offset change,
 * so the rectangle's anchor can follow the content. The static extension methods at the bottom
 * expose the bag's settings on any list box that implements ITraitListBoxMouseEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Functional;
using NORSANEX.CSharp.Windows.Controls;
using NORSANEX.CSharp.Windows.Documents;
using NORSANEX.Events;
using NORSANEX.Helpers;
using Array = System.Array;
using ListBox = System.Windows.Controls.ListBox;
using ListView = NORSANEX.CSharp.Windows.Controls.ListView;

namespace NORSANEX.Traits
{
	/// <summary>
	/// Holds the per-list-box trait bag, the scrolling helper, and generic get/set extensions that
	/// reach the bag through a TraitProxy.
	/// </summary>
	public static class TraitListBoxMouseEvents
	{
        /// <summary>
        /// One bag per target list box. The press handler writes the press fields, the move handler
        /// may upgrade _MouseMoveEffect to ContinueSelect, and the release handler reads
        /// _MouseUpEffect and then calls _ResetEventsState. The press handler must therefore run
        /// before the other two in each gesture.
        /// </summary>
        public class ListBoxMouseEventsTraitBag : TraitBag
        {
			/// <summary>
			/// What the next drag-distance move does. StartsDrag and StartsSelect are set on press,
			/// and ContinueSelect is set once a rectangle has begun.
			/// </summary>
			private enum _MouseMoveEffects
			{
				None,
				StartsDrag,
				StartsSelect,
				ContinueSelect,
			}

            /// <summary>
            /// What the release does: re-apply a plain selection (Neutral), nothing after a drag
            /// callback, close the rectangle, or try to enter edit mode.
            /// </summary>
            private enum _MouseUpEffects
            {
                Neutral,
                AfterStartsDrag,
                AfterContinueSelect,
				EnterEditMode,
			}

			public ListBox ListBox { get; private set; }

			public Action<ListBox> StartDragAction { get; set; } = null;

            public Action<ListBox, ListBoxItem> DoubleClickAction { get; set; } = null;

            public bool DeselectsAllOnBackgroundClick { get; set; } = true;

			/// <summary>
			/// The three editing callbacks are stored in _ListBoxItemsEditing, so setting them here
			/// and on that object is the same thing.
			/// </summary>
			public Func<ItemEditingContext<ListBox, ListBoxItem>, bool> CanEditAction {
				get => _ListBoxItemsEditing.CanEditAction;
				set => _ListBoxItemsEditing.CanEditAction = value;
			}

			public Func<ItemEditingContext<ListBox, ListBoxItem>, TextBox>
				StartEditingAction {
				get => _ListBoxItemsEditing.StartEditingAction;
				set => _ListBoxItemsEditing.StartEditingAction = value;
			}

			public Action<ItemEditingContext<ListBox, ListBoxItem>> EndEditingAction {
				get => _ListBoxItemsEditing.EndEditingAction;
				set => _ListBoxItemsEditing.EndEditingAction = value;
			}

			/// <summary>
			/// Turning this on while the list box is loaded builds the rectangle parts at once.
			/// Before loading, only the flag is set, and _InitializeElements builds them from the
			/// Loaded handler.
			/// </summary>
			public bool AllowsRectangleSelection
            {
				get => _AllowsRectangleSelection;
				set {
					if (value) {
						if (ListBox is { IsLoaded: true }) {
							_InitializeRectangleSelection();
						}
						_AllowsRectangleSelection = true;
					} else if (!value && _AllowsRectangleSelection) {
						Debug.Log("AllowsRectangleSelection cannot be set to false after having set it to true once...\n"
						          + "This still has to be done...");
					}
				}
			}

			private readonly ItemsControlEditing<ListBox, ListBoxItem>
				_ListBoxItemsEditing = new ItemsControlEditing<ListBox, ListBoxItem>();

            private AutoScroller _AutoScroller;

            private Point _RectangleStartPoint;
            private Point _RectangleEndPoint;

            private ScrollViewer _ScrollViewer;
            private SelectionAdorner _SelectionAdorner;
            private GridViewHeaderRowPresenter _GridViewRowPresenter;

            private MouseButtonEventHandler _MouseLeftButtonDownHandler;
            private MouseButtonEventHandler _MouseLeftButtonUpHandler;
            private MouseEventHandler _MouseMoveHandler;

            /// <summary>
            /// Its callback is empty, so this delayer is used only through IsRunning. It is started
            /// on each item press that has a DoubleClickAction, and it decides whether the next
            /// press on the same item counts as a double click.
            /// </summary>
            private EventDelayer _DoubleClickDelayer;
            private EventDelayer _EditingDelayer;

            private bool _MouseCaptured;
            private Point? _MouseDownPoint;
            private ListBoxItem _MouseDownItem;
            /// <summary>
            /// The item of the previous press, compared with the current one to detect a double
            /// click on the same item.
            /// </summary>
            private ListBoxItem _LastMouseDownItem;
            private _MouseMoveEffects _MouseMoveEffect;
            private _MouseUpEffects _MouseUpEffect;

            /// <summary>
            /// True when the pressed item was already selected. The press then keeps the other
            /// selected items, so several items can be dragged together. A plain release without a
            /// drag clears this flag and collapses the selection to the one item.
            /// </summary>
            private bool _RetainsPreviousSelection;

            /// <summary>
            /// Realized containers that were selected when the background was Ctrl-clicked.
            /// UpdateSelection flips their rectangle result, so the rectangle toggles them instead
            /// of replacing them.
            /// </summary>
            private List<ListBoxItem> _ItemsToInvertSelection;

            private bool _RectangleSelectionInitialized;

			private bool _AllowsRectangleSelection;

			/// <summary>
			/// The visual tree (scroll viewer, items presenter) is needed for initialization. If
			/// the list box is not loaded yet, the work waits for Loaded.
			/// </summary>
			public ListBoxMouseEventsTraitBag(TraitProxy traitProxy) : base(traitProxy)
			{
				var listBox = GetTraitTarget<ListBox>();
				ListBox = listBox;

				DeselectsAllOnBackgroundClick = true;

				if (listBox.IsLoaded) {
					_InitializeElements(listBox);
				} else {
					listBox.Loaded += _ListBox_Loaded;
				}
			}

			/// <summary>
			/// Runs only once, because it unsubscribes itself after initializing.
			/// </summary>
			private void _ListBox_Loaded(object sender, RoutedEventArgs e)
			{
				var listBox = GetTraitTarget<ListBox>();

				_InitializeElements(listBox);

				listBox.Loaded -= _ListBox_Loaded;
			}

			/// <summary>
			/// Looks up the scroll viewer, the items presenter and any GridView header row in the
			/// loaded template. The flag makes repeated calls harmless. If no items presenter is
			/// found, _SelectionAdorner stays null.
			/// </summary>
			private void _InitializeRectangleSelection()
            {
				if (_RectangleSelectionInitialized) {
					return;
				}

				_AutoScroller = new AutoScroller(ListBox);
				_AutoScroller.OffsetChanged += _OnOffsetChanged;

				_ScrollViewer = ListBox.GetVisualChild<ScrollViewer>();

				var selectionContainer = _ScrollViewer.GetVisualChild<ItemsPresenter>();
				if (selectionContainer != null) {
					_SelectionAdorner = new SelectionAdorner(selectionContainer);
				}

				_GridViewRowPresenter = _ScrollViewer.GetVisualChild<GridViewHeaderRowPresenter>();

				_RectangleSelectionInitialized = true;
			}

			private void _InitializeElements(ListBox listBox)
            {
				if (AllowsRectangleSelection) {
					_InitializeRectangleSelection();
				}

				// Both delayers use the system double-click time, so the edit delay and the
				// double-click window have the same length.
				_DoubleClickDelayer = new EventDelayer(
					listBox,
					delayer => { },
					System.Windows.Forms.SystemInformation.DoubleClickTime
				);

				// When the delay expires and the button is already up, tries to enter edit mode on
				// the pressed item's text block and clears the selection if that works. A release
				// inside the delay is left to this callback, because the release handler only
				// tries once the delayer has stopped.
				_EditingDelayer = new EventDelayer(
					listBox,
					delayer => {
						if (!(delayer.LastEventArgs is MouseButtonEventArgs e)) {
							Debug.Log(
								"this._DoubleClickDelayer.DelayEvent() has not been call with a MouseButtonEventArgs.\n"
								+ "Discarding event...");
							return;
						}

						if (e.LeftButton == MouseButtonState.Released) {
							if (_ListBoxItemsEditing.TryEnterEditMode(listBox,
								    _MouseDownItem,
								    _ListBoxItemsEditing.Context.TextBlock)) {
								listBox.UnselectAll();
							}
						}
					},
					System.Windows.Forms.SystemInformation.DoubleClickTime
				);

                _AddDragHandlers();

                _ResetEventsState();
            }

			private void _ResetEventsState()
            {
                _MouseDownPoint = null;
                _MouseMoveEffect = _MouseMoveEffects.None;
                _MouseUpEffect = _MouseUpEffects.Neutral;
                _RetainsPreviousSelection = false;
			}

			/// <summary>
			/// The handler delegates are kept in fields so that _RemoveDragHandlers unsubscribes
			/// the same instances. The tunnelling preview press runs before the items' own press
			/// handling, and marking it handled replaces the list box's default click selection.
			/// </summary>
			private void _AddDragHandlers()
			{
				var listBox = GetTraitTarget<ListBox>();

				_MouseLeftButtonDownHandler = (o, e) => _ListBox_OnPreviewMouseLeftButtonDown(listBox, e);
				_MouseLeftButtonUpHandler = (o, e) => _ListBox_OnMouseLeftButtonUp(listBox, e);
				_MouseMoveHandler = (o, e) => _ListBox_OnMouseMove(listBox, e);

				listBox.PreviewMouseLeftButtonDown += _MouseLeftButtonDownHandler;
				listBox.MouseLeftButtonUp += _MouseLeftButtonUpHandler;
				listBox.MouseMove += _MouseMoveHandler;
			}

			private void _RemoveDragHandlers()
			{
				var listBox = GetTraitTarget<ListBox>();

				listBox.PreviewMouseLeftButtonDown -= _MouseLeftButtonDownHandler;
				listBox.MouseLeftButtonUp -= _MouseLeftButtonUpHandler;
				listBox.MouseMove -= _MouseMoveHandler;
			}

			/// <summary>
			/// Classifies the press and sets up the gesture. Presses inside buttons pass through
			/// untouched. While an edit is open, only a background press matters, and it closes the
			/// edit. On an item the press can complete a double click, arm edit mode, or arm a drag
			/// or a rectangle. Any handled press captures the mouse so the release still arrives if
			/// the pointer leaves the list box.
			/// </summary>
			private void _ListBox_OnPreviewMouseLeftButtonDown(ListBox listBox, MouseButtonEventArgs e)
            {
				bool selected = false;

				if (e.OriginalSource is DependencyObject d && d.GetVisualAncestor<Button>() != null) {
					e.Handled = false;
					return;
				}

				if (_ListBoxItemsEditing.Context.Status == ItemEditingStatus.Entered) {
					var border = e.OriginalSource as Border;
					if (border != null && border.Name == "PART_ScrollContainer2") {
						_ListBoxItemsEditing.EndEditing(ItemEditingStatus.Ended);
						_ListBoxItemsEditing.ResetContext();
						e.Handled = true;
					}
					return;
				}

				// Must come before _MouseDownItem is overwritten below, or the double-click
				// comparison would always see the new item.
				_LastMouseDownItem = _MouseDownItem;

				_MouseDownPoint = e.GetPosition(listBox);

				_MouseDownItem = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;

				_MouseMoveEffect = _MouseMoveEffects.None;
				_MouseUpEffect = _MouseUpEffects.Neutral;

				// Captured before _ListBox_SelectMouseDownItem changes IsSelected. It tells
				// whether the item was selected before this click.
				if (_MouseDownItem != null) {
					selected = _MouseDownItem.IsSelected;
					_RetainsPreviousSelection = selected;
				}

				_ListBox_SelectMouseDownItem(listBox, e);

				if (_MouseDownItem != null) {
					// A second press on the same item while the double-click window is still open.
					// Both delayers are cancelled so no edit starts, and the state is cleared so
					// the release does nothing extra.
					if (_MouseDownItem == _LastMouseDownItem
						&& DoubleClickAction != null
						&& _DoubleClickDelayer.IsRunning)
					{
						_DoubleClickDelayer.Reset();
						_EditingDelayer.Reset();
						_ResetEventsState();

						DoubleClickAction(listBox, _MouseDownItem);
						e.Handled = true;
						return;
					}
					// Editing is armed only on a press on the text of an item that was already
					// selected and outside a double-click window. The release or the editing
					// delayer then decides whether edit mode is entered.
					if (StartEditingAction != null
						& selected
						&& !_DoubleClickDelayer.IsRunning
						&& e.OriginalSource is TextBlock)
					{
						_ListBoxItemsEditing.SetContext(
							listBox,
							_MouseDownItem,
							e.OriginalSource as TextBlock);

						_MouseUpEffect = _MouseUpEffects.EnterEditMode;

						_EditingDelayer.DelayEvent(listBox, e);
					}
					// Pressing the item's empty area arms a drag if the item was selected and a
					// rectangle if it was not. Pressing text or an image always arms a drag.
					if (e.OriginalSource is TextBlock is false
						&& e.OriginalSource is Image is false)
					{
						if (selected) {
							_MouseMoveEffect = _MouseMoveEffects.StartsDrag;
						} else {
							_MouseMoveEffect = _MouseMoveEffects.StartsSelect;
						}
					} else {
						_MouseMoveEffect = _MouseMoveEffects.StartsDrag;
					}

					 // Restarts the window on every item press, so the next press on the same item
					 // within the double-click time is a double click.
					 if (DoubleClickAction != null) {
					 	_DoubleClickDelayer.Reset();
					 	_DoubleClickDelayer.DelayEvent(listBox, e);
					 }

					e.Handled = true;

				} else {
					// A press on the list's background border (template part
					// PART_ScrollContainer2) can start a rectangle. Other unmatched presses stay
					// unhandled.
					var border = e.OriginalSource as Border;
					if (border != null && border.Name == "PART_ScrollContainer2") {
						_MouseMoveEffect = _MouseMoveEffects.StartsSelect;

						e.Handled = true;
					}
				}

                if (e.Handled) {
					// If capture is refused, the press is unhandled again so the list box handles
					// it as usual. It is still marked handled earlier and needs capture for the
					// release.
					if (!(_MouseCaptured = listBox.CaptureMouse())) {
						Debug.Log("ListBox has been refused to capture the mouse...");
						e.Handled = false;
						return;
					}

					listBox.Focus();
				}
			}

			/// <summary>
			/// Does nothing until the press has armed an effect and the left button is still down.
			/// Once a rectangle is running, every move extends it. Before that, a move farther than
			/// the system drag distance from the press point decides between the drag callback and
			/// the rectangle.
			/// </summary>
			private void _ListBox_OnMouseMove(ListBox listBox, MouseEventArgs e)
			{
				if (_MouseMoveEffect == _MouseMoveEffects.None || e.LeftButton != MouseButtonState.Pressed) {
					return;
				}

				if (_MouseMoveEffect == _MouseMoveEffects.ContinueSelect) {

					_ListBox_UpdateRectangleSelection(listBox, e);

				} else {
					var position = e.GetPosition(listBox);
					// The press point is non-null here, because every path that sets a non-None
					// move effect also sets _MouseDownPoint. For example, a press at (10,10) and a
					// move to (14,10) is a difference of 4 and exceeds the usual 4-pixel minimum
					// only beyond it.
					var diff = _MouseDownPoint.Value - position;

					if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
						|| Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
					{
						_MouseUpEffect = _MouseUpEffects.Neutral;

						if (_MouseMoveEffect == _MouseMoveEffects.StartsDrag) {

							// Moving past the threshold cancels any pending edit and double click
							// for this gesture.
							_DoubleClickDelayer.Reset();
							_EditingDelayer.Reset();

							if (StartDragAction != null) {

								// The reset clears _MouseMoveEffect, so later moves in this
								// gesture do nothing. The release effect must be set after the
								// reset, because the reset puts it back to Neutral.
								_ResetEventsState();

								_MouseUpEffect = _MouseUpEffects.AfterStartsDrag;

								StartDragAction(listBox);

							} else {
								// No drag means try rectangle selection if allowed
								if (AllowsRectangleSelection) {
									_MouseMoveEffect = _MouseMoveEffects.ContinueSelect;
									_MouseUpEffect = _MouseUpEffects.AfterContinueSelect;

									_ListBox_StartRectangleSelection(listBox, e);
								}
							}

						} else if (_MouseMoveEffect == _MouseMoveEffects.StartsSelect) {

							_DoubleClickDelayer.Reset();
							_EditingDelayer.Reset();

							// On an unselected item or the background, the rectangle takes
							// priority over the drag callback.
							if (AllowsRectangleSelection) {

								_MouseMoveEffect = _MouseMoveEffects.ContinueSelect;
								_MouseUpEffect = _MouseUpEffects.AfterContinueSelect;

								_ListBox_StartRectangleSelection(listBox, e);

							} else if (StartDragAction != null) {

								_ResetEventsState();
								_MouseUpEffect = _MouseUpEffects.AfterStartsDrag;

								StartDragAction(listBox);
							}
						}
					}
				}
			}

			/// <summary>
			/// Completes the gesture based on what the press and moves chose. The state is always
			/// reset and capture released afterwards, so the next press starts clean.
			/// </summary>
			private void _ListBox_OnMouseLeftButtonUp(ListBox listBox, MouseButtonEventArgs e)
            {
				if (_MouseUpEffect == _MouseUpEffects.Neutral) {
					_RetainsPreviousSelection = false;

					// Repeats the click selection with the retain flag cleared, so clicking an
					// item in a multi-selection without dragging leaves only that item selected.
					// With Shift or Ctrl held, the selection made on press stands.
					if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
						&& !Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
					{
						_ListBox_SelectMouseDownItem(listBox, e);
					}

				} else if (_MouseUpEffect == _MouseUpEffects.AfterStartsDrag) {
					// Nothing

				} else if (_MouseUpEffect == _MouseUpEffects.AfterContinueSelect) {

					_ListBox_EndRectangleSelection(listBox, e);

				} else if (_MouseUpEffect == _MouseUpEffects.EnterEditMode) {

					// Enters edit mode here only once the editing delayer has finished. While it
					// is still running, its own callback handles entry when it fires.
					if (_EditingDelayer.IsRunning is false
						&& TryEnterEditMode(
							listBox,
							_MouseDownItem,
							_ListBoxItemsEditing.Context.TextBlock)) {

						listBox.UnselectAll();
						e.Handled = true;
					}

				} else {
					Debug.Log("Unmanaged _MouseMoveEffects: " + _MouseMoveEffect.ToString());
				}

                _ResetEventsState();

				if (_MouseCaptured) {
					listBox.ReleaseMouseCapture();
					_MouseCaptured = false;
				}
            }

            /// <summary>
            /// Applies click selection for the current press. Shift selects a range from the first
            /// selected item to the clicked item, or just the item if nothing is selected. Ctrl
            /// toggles the item. A plain click selects the item and deselects the others unless
            /// _RetainsPreviousSelection is set. Shift and Ctrl are ignored in Single selection
            /// mode.
            /// </summary>
            private void _ListBox_SelectMouseDownItem(ListBox listBox, MouseButtonEventArgs e)
			{
                _ItemsToInvertSelection = null;

				if (_MouseDownItem != null) {
					if (listBox.SelectionMode != SelectionMode.Single
						&& Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
					{
						if (listBox.SelectedItems.Count == 0) {
							_MouseDownItem.IsSelected = true;
						} else if (listBox is ListView listView) {
							// The project's ListView type supplies its own SelectItemsFromTo,
							// which is chosen over the list-box version when the target is one.
							listView.SelectItemsFromTo(listBox.SelectedItems[0], _MouseDownItem.Content);
						} else {
							listBox.SelectItemsFromTo(listBox.SelectedItems[0], _MouseDownItem.Content);
						}

					} else if (listBox.SelectionMode != SelectionMode.Single
						&& Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
					{
						if (_MouseDownItem.IsSelected) {
							listBox.SelectedItems.Remove(_MouseDownItem.Content);
						} else {
							listBox.SelectedItems.Add(_MouseDownItem.Content);
						}

					} else {
						_MouseDownItem.IsSelected = true;

						// Copies SelectedItems before deselecting, because deselecting changes
						// that collection while it would be enumerated.
						if (_RetainsPreviousSelection is false) {
							var selectedItems = listBox.SelectedItems.ToList<object>();
							selectedItems.Remove(_MouseDownItem.Content);

							listBox.DeselectItems(selectedItems);
						}
					}
				}
				else if (DeselectsAllOnBackgroundClick) {
					var border = e.OriginalSource as Border;
					if (border != null && border.Name == "PART_ScrollContainer2") {
						if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
							_ItemsToInvertSelection = new List<ListBoxItem>();

							// Only realized items have containers, so selected items scrolled out
							// of a virtualized list are not recorded.
							foreach (var item in listBox.SelectedItems) {
								if (ListBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem
									containerFromItem) {
									_ItemsToInvertSelection.Add(containerFromItem);
								}
							}
                        } else {
							listBox.UnselectAll();
                        }
					}
				}
			}

			/// <summary>
			/// Anchors the rectangle at the pointer, measured against the items presenter and
			/// passed through TranslatePoint from the scroll viewer to the list box. The rectangle
			/// starts with zero size, and auto-scrolling and the adorner are switched on. This
			/// requires _InitializeRectangleSelection to have run.
			/// </summary>
			private void _ListBox_StartRectangleSelection(ListBox listBox, MouseEventArgs e)
			{
				var selectionContainer = _ScrollViewer.GetVisualChild<ItemsPresenter>();
				if (selectionContainer != null) {
					_RectangleStartPoint = _ScrollViewer.TranslatePoint(e.GetPosition(selectionContainer), listBox);
				}

				_RectangleEndPoint = _RectangleStartPoint;

				_AutoScroller.IsEnabled = true;
				_SelectionAdorner.IsEnabled = true;
				_SelectionAdorner.SelectionRect = new Rect(_RectangleStartPoint, _RectangleEndPoint);
			}

			/// <summary>
			/// Moves the free corner, lets AutoScroller scroll if the pointer is outside the
			/// viewer, then redraws the clamped rectangle and recomputes selection.
			/// </summary>
			private void _ListBox_UpdateRectangleSelection(ListBox listBox, MouseEventArgs e)
			{
				var selectionContainer = _ScrollViewer.GetVisualChild<ItemsPresenter>();
				if (selectionContainer != null) {
					_RectangleEndPoint = _ScrollViewer.TranslatePoint(e.GetPosition(selectionContainer), listBox);
				}

				_AutoScroller.Update(_RectangleEndPoint);

				_SelectionAdorner.SelectionRect = _CalculateMaxSelectionRect();
				UpdateSelection();
			}

			/// <summary>
			/// Clamps the drawn rectangle to the visible content area. That area is the viewer size
			/// minus a visible horizontal scrollbar and the GridView header row for height, and
			/// minus a visible vertical scrollbar for width. For example, height 300 with a
			/// 17-pixel scrollbar and a 25-pixel header gives maxY 258, so an end point at Y 400 is
			/// drawn at 258.
			/// </summary>
			private Rect _CalculateMaxSelectionRect()
			{
				double minY = 0;

				double maxY = _ScrollViewer.ActualHeight;
				if (_ScrollViewer.Template.FindName(
					    "PART_HorizontalScrollBarContainer",
					    _ScrollViewer) is Border horizontalScrollBarContainer) {

					if (horizontalScrollBarContainer.Visibility != Visibility.Collapsed) {
						maxY -= horizontalScrollBarContainer.ActualHeight;
					}
				}
				if (_GridViewRowPresenter != null) {
					maxY -= _GridViewRowPresenter.ActualHeight;
				}

				double maxX = _ScrollViewer.ActualWidth;
				if (_ScrollViewer.Template.FindName(
					    "PART_VerticalScrollBarContainer",
					    _ScrollViewer) is Border verticalScrollBarContainer) {

					if (verticalScrollBarContainer.Visibility != Visibility.Collapsed) {
						maxX -= verticalScrollBarContainer.ActualWidth;
					}
				}

				// Each coordinate is clamped into the range 0 to its maximum, so a corner above or
				// left of the view is drawn at 0.
				var x1 = Math.Min(Math.Max(_RectangleStartPoint.X, 0), maxX);
				var x2 = Math.Min(Math.Max(_RectangleEndPoint.X, 0), maxX);
				var y1 = Math.Min(Math.Max(_RectangleStartPoint.Y, minY), maxY);
				var y2 = Math.Min(Math.Max(_RectangleEndPoint.Y, minY), maxY);

				return new Rect(new Point(x1, y1), new Point(x2, y2));
			}

			/// <summary>
			/// Only stops scrolling and hides the adorner. The selection that UpdateSelection made
			/// during the drag stays as it is.
			/// </summary>
			private void _ListBox_EndRectangleSelection(ListBox listBox, MouseEventArgs e)
			{
				_AutoScroller.IsEnabled = false;
				_SelectionAdorner.IsEnabled = false;
			}

			/// <summary>
			/// Keeps the anchor on the same content while the view scrolls by moving it opposite to
			/// the scroll. Scrolling down 20 pixels moves a start Y of 50 to 30, which stretches
			/// the rectangle over the newly shown rows.
			/// </summary>
			void _OnOffsetChanged(object sender, OffsetChangedEventArgs e)
			{
				_RectangleStartPoint = new Point(
					_RectangleStartPoint.X
					- e.HorizontalChange,
					_RectangleStartPoint.Y
					- e.VerticalChange);

				_SelectionAdorner.SelectionRect = _CalculateMaxSelectionRect();

				UpdateSelection();
			}

			/// <summary>
			/// Sets each realized, visible item's selection from whether it overlaps the unclamped
			/// rectangle, using the item's top-left corner mapped into the items presenter. Items
			/// recorded for inversion get the opposite result.
			/// </summary>
			public void UpdateSelection()
			{
				var selectionRect = new Rect(
					_RectangleStartPoint, _RectangleEndPoint);

				foreach (var listBoxItem in ListBox.GetVisualChildren<ListBoxItem>()) {
					// Skips containers whose data has been disconnected from their items, for
					// example during a recycle or removal.
					if (listBoxItem?.Content == BindingOperations.DisconnectedSource) {
						continue;
					}

					try {

						var mappedPoint = new Point();
						var selectionContainer = _ScrollViewer.GetVisualChild<ItemsPresenter>();
						if (selectionContainer != null) {
							mappedPoint = listBoxItem
								.TransformToVisual(selectionContainer)
								.Transform(new Point(0, 0));
						}


						// Do not try to select Items out of the visible screen.
						if (mappedPoint.X + listBoxItem.ActualWidth < 0 ||
						    mappedPoint.X > _ScrollViewer.ActualWidth) {
							continue;
						}

						var itemRect = new Rect(
							mappedPoint.X,
							mappedPoint.Y,
							listBoxItem.ActualWidth,
							listBoxItem.ActualHeight);

						var isInRectangle = selectionRect.IntersectsWith(itemRect);

						// The comparison works as an exclusive or. An item that was selected at
						// the Ctrl background click and lies inside the rectangle gives true !=
						// true, which deselects it. Outside the rectangle, it stays selected.
						var shouldInvert =
							_ItemsToInvertSelection != null
							&& _ItemsToInvertSelection.Contains(listBoxItem);

						listBoxItem.SetValue(
							Selector.IsSelectedProperty,
							isInRectangle != shouldInvert);

					} catch { }
				}
			}

			/// <summary>
			/// Both of these only forward to the shared editing helper, so they can be called from
			/// outside the mouse gestures.
			/// </summary>
			public bool TryEnterEditMode(ListBox listBox,
				ListBoxItem listBoxItem,
				TextBlock textBlock) =>
				_ListBoxItemsEditing.TryEnterEditMode(
					listBox, listBoxItem, textBlock);

			public void EndEditing(ItemEditingStatus endStatus = ItemEditingStatus.Ended)
			{
				_ListBoxItemsEditing.EndEditing(endStatus);
			}
		}
		
		/// <summary>
		/// Private AutoScroller class
		/// </summary>
		private sealed class AutoScroller
		{
			/// <summary>
			/// The timer repeats a line scroll while the pointer stays outside the viewer. Its
			/// interval comes from the keyboard repeat speed.
			/// </summary>
			private readonly DispatcherTimer autoScroll = new DispatcherTimer();
			private readonly ItemsControl itemsControl;
			private readonly ScrollViewer scrollViewer;
			private bool isEnabled;
			private Point mouse;

			private readonly bool _IsGridView;

			private Point _ScrollingOffset;
			private Size _ScrollingExtentSize;

			/// <summary>
			/// The target must already have a scroll viewer in its visual tree. The GridView check
			/// decides how scroll changes are converted into pixels.
			/// </summary>
			public AutoScroller(ItemsControl itemsControl)
			{
				this.itemsControl = itemsControl
				                    ?? throw new ArgumentNullException(nameof(itemsControl));

				scrollViewer = itemsControl.GetVisualChild<ScrollViewer>();
				scrollViewer.ScrollChanged += OnScrollChanged;
				autoScroll.Tick += (_, __) => PreformScroll();

				autoScroll.Interval = TimeSpan.FromMilliseconds(GetRepeatRate());

				_IsGridView = this.itemsControl.GetVisualChild<GridViewHeaderRowPresenter>() != null;
			}

			#region OffsetChanged event
			public event EventHandler<OffsetChangedEventArgs> OffsetChanged;
			#endregion

			#region IsEnabled property
			/// <summary>
			/// Each real switch snapshots the current offset and extent, which OnScrollChanged uses
			/// as its baseline, and stops the repeat timer.
			/// </summary>
			public bool IsEnabled
			{
				get { return isEnabled; }
				set
				{
					if (isEnabled != value) {
						isEnabled = value;
						_ScrollingOffset = new Point(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
						_ScrollingExtentSize = new Size(scrollViewer.ExtentWidth, scrollViewer.ExtentHeight);
						autoScroll.IsEnabled = false;
					}
				}
			}
			#endregion

			/// <summary>
			/// Call to unregister the event handler.
			/// </summary>
			public void UnRegister()
			{
				scrollViewer.ScrollChanged -= OnScrollChanged;
			}

			/// <summary>
			/// Method to update the position of the mouse
			/// and scroll automatically if necessary.
			/// </summary>
			public void Update(Point mouse)
			{
				// Scrolls immediately only when the timer is idle. While the timer runs, its ticks
				// do the scrolling with the latest pointer position.
				this.mouse = mouse;

				if (autoScroll.IsEnabled == false) {
					PreformScroll();
				}
			}

			/// <summary>
			/// Gets the keyboard speed from the system
			/// and returns a repeat rate in milliseconds.
			/// </summary>
			private static int GetRepeatRate()
			{
				// Maps the keyboard speed (0 to 31) linearly onto 400 down to 33 milliseconds and
				// clamps to that range. Speed 0 gives 400, speed 15 gives 400 minus 177 = 223, and
				// speed 31 gives 33.
				var value = 400 - (int)(SystemParameters.KeyboardSpeed * ((400.0 - 33.0) / 31.0));

				if (value < 33) {
					value = 33;
				} else if (value > 400) {
					value = 400;
				}

				return value;
			}

			/// <summary>
			/// Adds the heights and vertical margins of the containers for indexes startIndex up to
			/// endIndex, excluding endIndex. Unrealized containers add nothing. For example,
			/// indexes 3 and 4 at 20 pixels with 1-pixel margins give 44. The caller must pass
			/// startIndex no greater than endIndex, because the loop stops only on equality.
			/// </summary>
			private double CalculateOffset(int startIndex, int endIndex)
			{
				double offset = 0;

				for (int i = startIndex; i != endIndex; i++) {
					if (itemsControl.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container ) {
						offset += container.ActualHeight;
						offset += container.Margin.Top + container.Margin.Bottom;
					}
				}
				return offset;
			}

			/// <summary>
			/// Get the offset of the scroll viewer.
			/// </summary>
			private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
			{
				// Changes are reported only while a rectangle is active, and they are converted
				// into the pixel movement of the content.
				if (IsEnabled) {
					var horizontalChange = e.HorizontalChange;
					var verticalChange = e.VerticalChange;

					if (_IsGridView) {
						if (scrollViewer.CanContentScroll) {
							//Calculate the size of the rows that have changed
							if (e.VerticalChange < 0) {
								//Scrolling Up
								var startIndex = (int)(e.VerticalOffset);
								// With item-based scrolling in a GridView, offsets count rows.
								// Scrolling up from offset 7 to 5 (change -2) sums rows 5 and 6
								// and reports the negative of that height.
								var endIndex = (int)(e.VerticalOffset - e.VerticalChange);
								verticalChange = -CalculateOffset(startIndex, endIndex);

							} else {
								//Scrolling Down
								var startIndex = (int)(e.VerticalOffset - e.VerticalChange);
								var endIndex = (int)(e.VerticalOffset);
								verticalChange = CalculateOffset(startIndex, endIndex);
							}
						}
					} else {

						// Outside a GridView the change is measured from the stored offset,
						// corrected by any change in extent, and the baseline is then refreshed.
						// For example, a stored Y of 100 with an unchanged extent and a new offset
						// of 120 reports +20.
						var extW = _ScrollingExtentSize.Width - scrollViewer.ExtentWidth;
						var extH = _ScrollingExtentSize.Height - scrollViewer.ExtentHeight;

						horizontalChange = -(_ScrollingOffset.X - (scrollViewer.HorizontalOffset + extW));
						verticalChange = -(_ScrollingOffset.Y - (scrollViewer.VerticalOffset + extH));

						_ScrollingOffset = new Point(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
						_ScrollingExtentSize = new Size(scrollViewer.ExtentWidth, scrollViewer.ExtentHeight);
					}

					OffsetChanged?.Invoke(
						this,
						new OffsetChangedEventArgs(horizontalChange, verticalChange));
				}
			}

			/// <summary>
			/// Perform the required scroll.
			/// </summary>
			private void PreformScroll()
			{
				var scroll = false;

				// The pointer is in viewer coordinates, so a position beyond the width or height,
				// or below 0, means it is outside and one line is scrolled in that direction on
				// each axis.
				if (mouse.X > scrollViewer.ActualWidth) {
					scrollViewer.LineRight();
					scroll = true;
				} else if (mouse.X < 0) {
					scrollViewer.LineLeft();
					scroll = true;
				}

				if (mouse.Y > scrollViewer.ActualHeight) {
					scrollViewer.LineDown();
					scroll = true;
				} else if (mouse.Y < 0) {
					scrollViewer.LineUp();
					scroll = true;
				}

				// Keeps the timer running only while some axis needed scrolling, so the
				// auto-scroll stops once the pointer returns inside.
				autoScroll.IsEnabled = scroll;
			}
		}

		/// <summary>
		/// Immutable pixel change of the content, passed from AutoScroller to the bag so it can
		/// move the rectangle's anchor.
		/// </summary>
		private sealed class OffsetChangedEventArgs : EventArgs
		{
			internal OffsetChangedEventArgs(double horizontal, double vertical)
			{
				this.horizontal = horizontal;
				this.vertical = vertical;
			}

			private readonly double horizontal;

			public double HorizontalChange {
				get { return horizontal; }
			}

			private readonly double vertical;

			public double VerticalChange {
				get { return vertical; }
			}
		}


		/// <summary>
		/// Each setting has two layers. Private helpers read or write the bag through a TraitProxy
		/// with the trait below, and public extensions on the list box wrap the target in
		/// TraitProxy.FromSource.
		/// </summary>
		private static Action<ListBox>
			_GetStartDragAction<T>(this TraitProxy<T> source)
			where T : ListBox, ITraitListBoxMouseEvents
		=> source.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait).StartDragAction;
		private static void _SetStartDragAction<T>(this TraitProxy<T> source, Action<ListBox> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait).StartDragAction = action;
		public static Action<ListBox> GetStartDragAction<T>(this T source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _GetStartDragAction(TraitProxy<T>.FromSource(source));
		public static void SetStartDragAction<T>(this T source, Action<ListBox> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _SetStartDragAction(TraitProxy<T>.FromSource(source), action);

		private static Action<ListBox, ListBoxItem> _GetDoubleClickAction<T>(this TraitProxy<T> source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait).DoubleClickAction;
		private static void _SetDoubleClickAction<T>(this TraitProxy<T> source, Action<ListBox, ListBoxItem> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait).DoubleClickAction = action;
		public static Action<ListBox, ListBoxItem> GetDoubleClickAction<T>(this T source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _GetDoubleClickAction(TraitProxy<T>.FromSource(source));
		public static void SetDoubleClickAction<T>(this T source, Action<ListBox, ListBoxItem> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _SetDoubleClickAction(TraitProxy<T>.FromSource(source), action);

		private static Func<ItemEditingContext<ListBox, ListBoxItem>, bool>
			_GetCanEditAction<T>(this TraitProxy<T> source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.CanEditAction;
		private static void _SetCanEditAction<T>(this TraitProxy<T> source, Func<ItemEditingContext<ListBox, ListBoxItem>, bool> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.CanEditAction = action;
		public static Func<ItemEditingContext<ListBox, ListBoxItem>, bool>
			GetCanEditAction<T>(this T source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _GetCanEditAction(TraitProxy<T>.FromSource(source));
		public static void SetCanEditAction<T>(this T source, Func<ItemEditingContext<ListBox, ListBoxItem>, bool> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _SetCanEditAction(TraitProxy<T>.FromSource(source), action);

		private static Func<ItemEditingContext<ListBox, ListBoxItem>, TextBox>
			_GetStartEditingAction<T>(this TraitProxy<T> source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.StartEditingAction;
		private static void _SetStartEditingAction<T>(
			this TraitProxy<T> source,
			Func<ItemEditingContext<ListBox, ListBoxItem>, TextBox> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.StartEditingAction = action;
		public static Func<ItemEditingContext<ListBox, ListBoxItem>, TextBox>
			GetStartEditingAction<T>(this T source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _GetStartEditingAction(TraitProxy<T>.FromSource(source));
		public static void SetStartEditingAction<T>(
			this T source,
			Func<ItemEditingContext<ListBox, ListBoxItem>, TextBox> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _SetStartEditingAction(TraitProxy<T>.FromSource(source), action);

		private static Action<ItemEditingContext<ListBox, ListBoxItem>> _GetEndEditingAction<T>(this TraitProxy<T> source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.EndEditingAction;
		private static void _SetEndEditingAction<T>(
			this TraitProxy<T> source,
			Action<ItemEditingContext<ListBox, ListBoxItem>> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.EndEditingAction = action;
		public static Action<ItemEditingContext<ListBox, ListBoxItem>>
			GetEndEditingAction<T>(this T source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _GetEndEditingAction(TraitProxy<T>.FromSource(source));
		public static void SetEndEditingAction<T>(
			this T source,
			Action<ItemEditingContext<ListBox, ListBoxItem>> action)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _SetEndEditingAction(TraitProxy<T>.FromSource(source), action);

		/// <summary>
		/// The list box itself is passed as the target, so callers only supply the item and its
		/// text block.
		/// </summary>
		private static bool
			_TryEnterEditMode<T>(
				this TraitProxy<T> source,
				ListBox listBox,
				ListBoxItem listBoxItem,
				TextBlock textBlock)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.TryEnterEditMode(listBox, listBoxItem, textBlock);
		public static bool TryEnterEditMode<T>(
			this T source,
			ListBoxItem listBoxItem,
			TextBlock textBlock)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _TryEnterEditMode(
				TraitProxy<T>.FromSource(source), source, listBoxItem, textBlock);

		private static void
			_EndEditing<T>(
				this TraitProxy<T> source,
				ItemEditingStatus endStatus = ItemEditingStatus.Ended)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.EndEditing(endStatus);
		public static void EndEditing<T>(
			this T source,
			ItemEditingStatus endStatus = ItemEditingStatus.Ended)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _EndEditing(
				TraitProxy<T>.FromSource(source), endStatus);

		private static bool _GetAllowsRectangleSelection<T>(this TraitProxy<T> source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.AllowsRectangleSelection;
		private static void _SetAllowsRectangleSelection<T>(this TraitProxy<T> source, bool allow)
			where T : ListBox, ITraitListBoxMouseEvents
			=> source
				.GetTraitBag<ListBoxMouseEventsTraitBag>(_ListBoxMouseEventsTrait)
				.AllowsRectangleSelection = allow;
		public static bool GetAllowsRectangleSelection<T>(this T source)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _GetAllowsRectangleSelection(TraitProxy<T>.FromSource(source));
		public static void SetAllowsRectangleSelection<T>(this T source, bool allow)
			where T : ListBox, ITraitListBoxMouseEvents
			=> _SetAllowsRectangleSelection(TraitProxy<T>.FromSource(source), allow);

		/// <summary>
		/// The static fields are initialized in textual order, so the generator exists before the
		/// trait built from it.
		/// </summary>
		private static readonly TraitGenerator _Generator = TraitGenerator.Get(typeof(ITraitListBoxMouseEvents));
		/// <summary>
		/// The trait that every accessor above passes to GetTraitBag. It is built from the bag
		/// type, a member property name and read-write access.
		/// </summary>
		private static readonly Trait _ListBoxMouseEventsTrait =
			_Generator.MemberPropertyTrait(typeof(ListBoxMouseEventsTraitBag),
				"_TraitListBoxMouseEventsTraitBag",
				Trait.PropertyAccess.ReadWrite);

	}
}
