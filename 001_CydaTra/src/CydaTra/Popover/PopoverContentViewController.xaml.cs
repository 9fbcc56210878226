/*
 * Drives the device-list popover by keeping one MiniDeviceItem per paired iOS device. Rows are fed
 * by device-manager notifications and by messages from an IPC messenger, and each row mirrors its
 * device's running operation, last backup date and user notifications. Notification and operation
 * callbacks arrive off the UI thread and are marshalled to the dispatcher before touching the
 * rows. DeviceItems and AllNotifications are wrapped in default collection views that carry the
 * sort order and the title filter. Commands, clicks and drops resolve the target row, then either
 * open a wizard on the main window or push one detail view into the detail frame, which
 * HideDetailView pops while running its completion.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reflection;
using BetterDP;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using NORSANEX.UICustom.Popover;
using NORSANEX.Notifications;
using NORSANEX.Helpers;
using System.Runtime.InteropServices;
using CydaTra.Shared;
using CydaTra.Helpers;
using System.Globalization;
using System.Threading.Tasks;
using ValueTransformers;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using NORSANEX;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using LottieSharp;

namespace CydaTra.Popover
{
	using System.Collections.ObjectModel;

	public partial class PopoverContentViewController : Page
	{
		#region Private Properties

		/// <summary>
		/// Full popover height, used while a detail view is open, while exiting, when the list is
		/// empty and when it has more than MaxRows rows; shorter heights are derived from it in
		/// _AdjustTableViewHeight.
		/// </summary>
		double _InitialHeight { get; set; } = 540;
		/// <summary>
		/// Kept so that ShowDeviceInfo does not open a second advanced-info popover while this one
		/// is still visible.
		/// </summary>
		private PopoverWindow InfoPopover { get; set; }

		/// <summary>
		/// Shared by every instance; converts last-backup times into row subtitles and is handed to
		/// each row as its DateFormatter.
		/// </summary>
		static DateTimeToString _Formatter { get; set; }

		/// <summary>
		/// Rows shown without scrolling; with more devices than this the search field is shown and
		/// the list keeps the full height with a scroll bar.
		/// </summary>
		public readonly UInt32 MaxRows = 5;

		/// <summary>
		/// Held in fields because OperationStartDelegate hands the other five to OperationCallbacks
		/// again for every operation it sees start.
		/// </summary>
		private OperationCallbackDelegate OperationStartDelegate;
		private OperationCallbackDelegate OperationProgressDelegate;
		private OperationCallbackDelegate OperationCancelDelegate;
		private OperationCallbackDelegate OperationPauseDelegate;
		private OperationCallbackDelegate OperationResumeDelegate;
		private OperationCallbackDelegate OperationFinishDelegate;

		#endregion

		#region Properties

		public GenericObserver _DeviceObserver { get; set; }
		public GenericObserver _UserNotificationObserver { get; set; }

		[DP]
		public ObservableCollection<MiniDeviceItem> DeviceItems
		{
			get => this.Get<ObservableCollection<MiniDeviceItem>>(nameof(DeviceItems));
			set => this.Set(value, nameof(DeviceItems));
		}

		[DP]
		public ICollectionView DeviceItemsCollection
		{
			get => this.Get<ICollectionView>(nameof(DeviceItemsCollection));
			set => this.Set(value, nameof(DeviceItemsCollection));
		}

		[DP]
		public CompositeCollection AllNotifications
		{
			get => this.Get<CompositeCollection>(nameof(AllNotifications));
			set => this.Set(value, nameof(AllNotifications));
		}

		[DP]
		public ICollectionView AllNotificationsCollection
		{
			get => this.Get<ICollectionView>(nameof(AllNotificationsCollection));
			set => this.Set(value, nameof(AllNotificationsCollection));
		}

		[DP]
		public string AboutMenuTitle
		{
			get => this.Get<string>(nameof(AboutMenuTitle));
			set => this.Set(value, nameof(AboutMenuTitle));
		}

		/// <summary>
		/// Raised by _OperationStarted and lowered by _OperationEnded, both on the dispatcher.
		/// </summary>
		[DP]
		public uint NumberOfRunningOperations
		{
			get => this.Get<uint>(nameof(NumberOfRunningOperations));
			set => this.Set(value, nameof(NumberOfRunningOperations));
		}

		[DP]
		public UserControl? DetailViewController
		{
			get => this.Get<UserControl>(nameof(DetailViewController));
			set => this.Set(value, nameof(DetailViewController));
		}

		/// <summary>
		/// Run once by HideDetailView and then cleared; ShowBatteryInfo carries it over when it
		/// temporarily replaces the open detail view.
		/// </summary>
		[DP]
		public Action? DetailViewCompletion
		{
			get => this.Get<Action>(nameof(DetailViewCompletion));
			set => this.Set(value, nameof(DetailViewCompletion));
		}

		/// <summary>
		/// Called by ViewDidAppear while a detail view is open, so the shown detail can reload its
		/// data.
		/// </summary>
		[DP]
		public Action? DetailViewRefresh
		{
			get => this.Get<Action>(nameof(DetailViewRefresh));
			set => this.Set(value, nameof(DetailViewRefresh));
		}

		[DP]
		public bool DetailViewTransient
		{
			get => this.Get<bool>(nameof(DetailViewTransient));
			set => this.Set(value, nameof(DetailViewTransient));
		}

		[DP]
		public iOSDevice? DetailViewDevice
		{
			get => this.Get<iOSDevice>(nameof(DetailViewDevice));
			set => this.Set(value, nameof(DetailViewDevice));
		}

		[DP]
		public bool ShowSearch
		{
			get => this.Get<bool>(nameof(ShowSearch));
			set => this.Set(value, nameof(ShowSearch));
		}

		/// <summary>
		/// While true, _OperationUpdate drops every update; changing it resizes the window through
		/// DidChangeDependencyProperty.
		/// </summary>
		[DP]
		public bool Exiting
		{
			get => this.Get<bool>(nameof(Exiting));
			set => this.Set(value, nameof(Exiting));
		}

		[DP]
		public ScrollBarVisibility VerticalScrollBarVisibility
		{
			get => this.Get<ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));
			set => this.Set(value, nameof(VerticalScrollBarVisibility));
		}

		#endregion

		static PopoverContentViewController()
		{
			_Formatter = new DateTimeToString();
		}

		/// <summary>
		/// Null when the running application is not a CydaTra.Shared.Application.
		/// </summary>
		public CydaTra.Shared.Application.StartupItem LoginItem { get; set; } = (System.Windows.Application.Current as CydaTra.Shared.Application)?.LoginItem;

		public PopoverContentViewController()
		{
			// Runs before any of the dependency-property-backed members below is assigned.
			this.InitializeProperties();

			var _ = DeviceItemProvider.Shared;

			// Scrollbar
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			// Properties
			DeviceItems							= new ObservableCollection<MiniDeviceItem>();
			// Receives one CollectionContainer per row in _AddNewDeviceItemForDevice, so it
			// presents every device's notifications as a single list.
			AllNotifications					= new CompositeCollection();
			// Default views are shared by anything bound to the same collection, so the sort and
			// filter set on them apply wherever the collections are shown.
			DeviceItemsCollection				= CollectionViewSource.GetDefaultView(DeviceItems);
			AllNotificationsCollection			= CollectionViewSource.GetDefaultView(AllNotifications);
			// Instantiation
			// 	Notifications
			_DeviceObserver = new GenericObserver(n => { Dispatcher.Invoke(new Action(() => { _DeviceNotification(n); })); }, 
				new string[]
				{
					DeviceManager.NotificationDeviceAvailable,
					DeviceManager.NotificationDeviceRemoved,
					DeviceManager.NotificationDeviceStatusChanged,
					DeviceManager.NotificationDeviceConnectionFailed,
					Device.NotificationDeviceInfosRefresh,
					DeviceManager.NotificationSelectDevice
				});
			// Both observers use Dispatcher.Invoke, so the handlers run on the UI thread and the
			// posting thread waits until they finish.
			_UserNotificationObserver = new GenericObserver(n => { Dispatcher.Invoke(new Action(() => { _UserNotification(n); })); }, new string[] { NotificationData.NotificationUserInteraction });
			// 	Callbacks
			OperationProgressDelegate = op =>
			{
				// Progress, cancel, pause and resume all go to _OperationUpdate with a fresh
				// Operation wrapper; only finish goes through _OperationEnded, which also lowers
				// the running count.
				_OperationUpdate(new Operation(op));
			};

			OperationCancelDelegate = op =>
			{
				_OperationUpdate(new Operation(op));
			};

			OperationPauseDelegate = op =>
			{
				_OperationUpdate(new Operation(op));
			};

			OperationResumeDelegate = op =>
			{
				_OperationUpdate(new Operation(op));
			};

			OperationFinishDelegate = op =>
			{
				_OperationEnded(new Operation(op));
			};

			OperationStartDelegate = op =>
			{
				Operation operation = new Operation(op);

				// The count increment is queued on the dispatcher first; the five per-operation
				// callbacks are then registered, progress with an argument of 500 and the others
				// with 0.
				_OperationStarted(operation);

				//Update the MiniDevice operation to reflect the status of the device
				OperationCallbacks.onProgress(operation, OperationProgressDelegate, 500);
				OperationCallbacks.onCancel(operation, OperationCancelDelegate, 0);
				OperationCallbacks.onPause(operation, OperationPauseDelegate, 0);
				OperationCallbacks.onResume(operation, OperationResumeDelegate, 0);
				OperationCallbacks.onFinish(operation, OperationFinishDelegate, 0);
			};
			// Registered once per instance; every operation that starts afterwards gets its own
			// callbacks through OperationStartDelegate.
			OperationCallbacks.onStart(OperationStartDelegate);

			IsVisibleChanged += _OnIsVisibleChanged;

			InitializeComponent();
			// The shared DeviceItemProvider is started only when
			// HasAllRequiredAppleComponentsInstalled returns true.
			if(iTunes.Instance.HasAllRequiredAppleComponentsInstalled(true))
			{
				DeviceItemProvider.Shared.Start();
			}

			// Title and window size
			Title			= System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
			// Substitutes the application title for the appName placeholder in the localized about
			// label.
			AboutMenuTitle 	= StringTemplate.replace(L10N.Localize("AboutApp(Finder)_Label"), "appName", Title);

			// Ascending SortIndex puts rows without a group name (0) before grouped rows (1);
			// Title and then Subtitle break ties.
			DeviceItemsCollection.SortDescriptions.Add(new SortDescription("SortIndex", ListSortDirection.Ascending));
			DeviceItemsCollection.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
			DeviceItemsCollection.SortDescriptions.Add(new SortDescription("Subtitle", ListSortDirection.Ascending));

			// Without a messenger named "cydaTra", ApplicationNotification is never subscribed and
			// IPC messages are not handled here.
			CydaTra.Helpers.IPC.Messenger? messenger = IPC.Messenger.MessengerFor("cydaTra");
			if (messenger != null) {
				messenger.Received += ApplicationNotification;
			}
		}

		/// <summary>
		/// Queues the handling on the dispatcher. A string value under
		/// "UpdateInfoForDeviceWithUDID" ends handling whether or not a row matches, so
		/// "DeviceRemoved" in the same message is then not read; a non-string value falls through
		/// to the removal check.
		/// </summary>
		void ApplicationNotification(CydaTra.Helpers.IPC.Messenger.MessageDictionary info)
		{
			this.Dispatcher.BeginInvoke(() => {
				if(info.TryGetValue("UpdateInfoForDeviceWithUDID", out object udidObject)) {
					if(udidObject is string udid) {
						foreach (MiniDeviceItem deviceItem in this.DeviceItems) {
							if(deviceItem.DeviceUDID == udid) {
								// Refreshes the backup's info when the device has one, then the
								// device infos asynchronously; only the first row with that UDID
								// is refreshed.
								deviceItem.Device.getBackup().unsafePointer()?.refreshInfo();
								deviceItem.Device.refreshDeviceInfosASync(false);
								return;
							}
						}
						return;
					}
				}

				// Removes the row through the same path as a removal notification, but without
				// sending another IPC message.
				if(info.TryGetValue("DeviceRemoved", out object deviceUIDObject)) {
					if(deviceUIDObject is string deviceUID) {
						foreach(MiniDeviceItem item in this.DeviceItems) {
							if(item.Device.uid() == deviceUID) {
								this._RemoveDeviceItemForDevice(item.Device);
								break;
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Asks the application's popover window to close as a user close; nothing happens when the
		/// current application is not App or it has no popover window.
		/// </summary>
		private void _Close(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			(System.Windows.Application.Current as App)?.PopoverWindow?.UserClose();
		}

		private void _Back(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			HideDetailView();
		}

		/// <summary>
		/// Device updates are skipped while the page is hidden (_UpdateDeviceItemForDevice), so
		/// becoming visible refreshes every row to catch up.
		/// </summary>
		private void _OnIsVisibleChanged(System.Object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (!IsVisible)
				return;
			foreach (var deviceItem in DeviceItems)
			{
				if (deviceItem.Device != null)
				{
					UpdateDeviceItemForDevice(deviceItem.Device, null);
				}
			}
		}

		#region Methods

		// General
		public void _UserNotification(Notification notification)
		{
			// Both the notification data and the device must be present and of the expected types,
			// otherwise the notification is dropped.
			if (!notification.Infos.ContainsKey(NotificationData.NotificationInfoKeyNotificationData))
				return;
			if (!notification.Infos.ContainsKey(NotificationData.NotificationInfoKeyDevice))
				return;

			var notificationData = notification.Infos[NotificationData.NotificationInfoKeyNotificationData] as NotificationData;
			if (notificationData == null)
				return;

			var device = notification.Infos[NotificationData.NotificationInfoKeyDevice] as iOSDevice;
			if (device == null)
				return;

			var uid = device.uid();

			// Catch notification on views
			foreach (var deviceItem in DeviceItems)
			{
				// Only the first row with the same uid receives the notification; the break at the
				// end of the loop stops the search.
				if (deviceItem.Device.uid() != uid)
					continue;

				// A time of 0 means the data carries no timestamp, so the current time is used;
				// otherwise the value is read as a Unix timestamp.
				var deviceNotification = new DeviceNotificationItem
				{
					Text = notificationData.text(),
					DeviceName = device.displayName(),
					Date = notificationData.time() == 0 ? DateTime.Now : DateTimeExtension.FromUnixTimestamp(notificationData.time())
				};

				// Each known type picks one status icon; any other type leaves the icon unset.
				var type = notificationData.type();
				if (type == NotificationData.Type.TypeSystemAlert)
					deviceNotification.Icon = ViewKit.Image.ImageNamed("StatusOK", 0);
				if (type == NotificationData.Type.TypeSystemNotice)
					deviceNotification.Icon = ViewKit.Image.ImageNamed("StatusInfo", 0);
				if (type == NotificationData.Type.TypeSystemPrompt)
					deviceNotification.Icon = ViewKit.Image.ImageNamed("StatusQuestion", 0);
				if (type == NotificationData.Type.TypeSystemError)
					deviceNotification.Icon = ViewKit.Image.ImageNamed("StatusError", 0);
				if (type == NotificationData.Type.TypeInternalError)
					deviceNotification.Icon = ViewKit.Image.ImageNamed("StatusStop", 0);

				deviceItem.AddNotification(deviceNotification);

				// The row already holds the notification at this point, so a silent notification
				// or the disableNotifications setting only suppresses the desktop toast, which is
				// shown with an argument of 5.
				if(notificationData.silent() == false && CydaTra.Properties.Settings.Default.disableNotifications == false) {
					if(System.Windows.Application.Current is not App app) {
						return;
					}

					app.ShowNotification(deviceNotification.DeviceName, deviceNotification.Text, 5);
				}
				break;
			}
		}

		/// <summary>
		/// Both the counter change and the follow-up update are queued, so the row is updated after
		/// the count has changed.
		/// </summary>
		private void _OperationStarted(Operation operation)
		{
			this.Dispatcher.BeginInvoke(() => {
				NumberOfRunningOperations += 1;
				_OperationUpdate(operation);
			});
		}

		private void _OperationEnded(Operation operation)
		{
			this.Dispatcher.BeginInvoke(() => {
				NumberOfRunningOperations -= 1;
				_OperationUpdate(operation);
			});
		}

		/// <summary>
		/// The work is queued on the dispatcher so callbacks from any thread can call this. Message
		/// and indeterminate state are copied even for a finished operation.
		/// </summary>
		private void _OperationUpdate(Operation operation)
		{
			this.Dispatcher.BeginInvoke(() => {
				if (Exiting)
					return;
				var deviceItem = _ItemForOperation(operation);
				if (deviceItem == null)
					return;

				deviceItem.OperationMessage = operation.progress().message();
				deviceItem.OperationIsIndeterminate = operation.progress().indeterminate();
				// On finish the other process is asked, through IPC, to refresh that device's
				// info, and the row's operation and progress are reset to 0 with range 0 to 0.
				if (operation.executing() == false)//The operation has finished
				{
					IPC.SendMessageTocydaTra(new() { ["UpdateInfoForDeviceWithUDID"] = deviceItem.DeviceUDID });

					deviceItem.Operation = null;
					deviceItem.Progress = 0;
					deviceItem.ProgressMin = 0;
					deviceItem.ProgressMax = 0;
					return;
				}
				deviceItem.Operation = operation;
				// For example a fractionCompleted of 0.25 fills a quarter of the bar, since the
				// range is set to 0 to 1.
				deviceItem.Progress = operation.progress().fractionCompleted();
				deviceItem.ProgressMin = 0;
				deviceItem.ProgressMax = 1;//fractionCompleted is a value between 0 and 1
			});
		}

		/// <summary>
		/// Matches on the operation's "deviceUID" info; when that is missing the empty string is
		/// compared, so normally no row is found and the update is dropped.
		/// </summary>
		private MiniDeviceItem? _ItemForOperation(Operation operation)
		{
			return this.DeviceItems.FirstOrDefault(deviceItem => deviceItem.Device.uid() == operation.infoForKey("deviceUID").stringValueOr(""));
		}

		// Devices
		public void _DeviceNotification(Notification notification)
		{
			// Only paired iOS devices of unknown kind whose class is not "AppleTV" are kept; every
			// other device, or a missing device entry, ends handling here.
			if (!notification.Infos.ContainsKey(DeviceManager.NotificationInfoKeyDevice))
				return;

			iOSDevice? iOSDevice =
				notification.Infos[DeviceManager.NotificationInfoKeyDevice].ConvertToType<Device>() is var device &&
				device != null &&
				device.type() == Device.Type.TypeIOS &&
				device.state() == Device.State.Device_Paired &&
				device.kind() == Device.Kind.Device_Unknown &&
				device.ConvertToType<iOSDevice>() is var iosDevice &&
				iosDevice != null &&
				iosDevice.deviceClass() != "AppleTV" ? iosDevice : null;

			if (iOSDevice == null)
				return;

			// Availability adds a row, removal removes it and tells the other process through IPC,
			// and status or info refreshes update the row; other notification names fall through
			// without effect.
			if (notification.Name == DeviceManager.NotificationDeviceAvailable)
			{
				_AddNewDeviceItemForDevice(iOSDevice);
				return;
			}

			if (notification.Name == DeviceManager.NotificationDeviceRemoved)
			{
				_RemoveDeviceItemForDevice(iOSDevice);
				IPC.SendMessageTocydaTra("DeviceRemoved", iOSDevice.uid());
				return;
			}

			if (notification.Name == DeviceManager.NotificationDeviceStatusChanged || notification.Name == Device.NotificationDeviceInfosRefresh)
			{
				_UpdateDeviceItemForDevice(iOSDevice);
				return;
			}
		}

		/// <summary>
		/// Adds at most one row per device uid, so a repeated availability notification is ignored.
		/// </summary>
		private void _AddNewDeviceItemForDevice(iOSDevice device)
		{
			// Ensure we don't have an item for the device
			foreach (MiniDeviceItem existingItem in DeviceItems)
			{
				if (existingItem.Device.uid() == device.uid())
					return;
			}

			// SortIndex is 1 when the device has a non-empty group name and 0 otherwise, which
			// drives the first sort key.
			var item = new MiniDeviceItem(device)
			{
				Title = device.displayName(),
				SortIndex = (device.groupName()?.Length > 0) ? 1 : 0,
				DateFormatter = _Formatter,
				Item = DeviceItemProvider.Shared.ItemForDevice(device)
			};

			// A backup time of 0 or below means no backup, shown with the localized
			// "NoBackup_Info" text.
			if(device.timeLastBackup() > 0) {
				item.Subtitle = (string)_Formatter.Convert(DateTimeExtension.FromUnixTimestamp(device.timeLastBackup()), typeof(string), null, null);
			} else {
				item.Subtitle = L10N.Localize("NoBackup_Info");
			}

			item.BatteryViewController = new BatteryViewController(device);

			DeviceItems.Add(item);
			// The container links the row's own notification collection into AllNotifications so
			// the combined list follows it.
			AllNotifications.Add(new CollectionContainer() { Collection = item.Notifications });

			_AdjustTableViewHeight();

			// For example a sixth device makes the count 6, above MaxRows of 5, so the search
			// field appears.
			ShowSearch = DeviceItems.Count > MaxRows;
		}

		/// <summary>
		/// The row's notification container is removed from AllNotifications before the row itself,
		/// and device.remove() is called only when a row was found.
		/// </summary>
		private void _RemoveDeviceItemForDevice(iOSDevice device)
		{
			CollectionContainer? collectionContainer = null;
			MiniDeviceItem? item = null;
			bool found = false;

			foreach(MiniDeviceItem deviceItem in DeviceItems) {
				if(deviceItem.Device.uid() == device.uid()) {
					found = true;
					item = deviceItem;
					break;
				}
			}

			if(found && item != null) {
				foreach(CollectionContainer container in AllNotifications) {
					// Containers are matched by reference to the row's Notifications collection,
					// the same instance added in _AddNewDeviceItemForDevice.
					if(container.Collection == item.Notifications) {
						collectionContainer = container;
						break;
					}
				}

				if(collectionContainer != null) {
					AllNotifications.Remove(collectionContainer);
				}

				DeviceItems.Remove(item);
				device.remove();
			}

			// Search visibility and window height are recomputed even when no row matched.
			ShowSearch = DeviceItems.Count > MaxRows;

			_AdjustTableViewHeight();
		}

		/// <summary>
		/// Skipped while hidden; _OnIsVisibleChanged catches up when the page is shown again.
		/// </summary>
		private void _UpdateDeviceItemForDevice(iOSDevice device)
		{
			if (!IsVisible)
				return;
			UpdateDeviceItemForDevice(device, null);
		}

		/// <summary>
		/// Locates the row by uid, then reads title, subtitle, sort index and loading state on a
		/// background task and applies them on the UI thread.
		/// </summary>
		public void UpdateDeviceItemForDevice(iOSDevice device, Action? completion = null)
		{
			MiniDeviceItem? item = null;

			foreach (var deviceItem in DeviceItems)
			{
				if (deviceItem.Device.uid() != device.uid())
					continue;
				item = deviceItem;
				break;
			}

			// With no row for the device the completion still runs, synchronously on the caller's
			// thread.
			if (item == null)
			{
				completion?.Invoke();
				return;
			}

			// The device getters run on a thread-pool task so slow device calls do not block the
			// UI.
			var task = new Task(() =>
			{
				// Compute
				var title = device.displayName();
				string subtitle;
				if(device.timeLastBackup() > 0) {
					subtitle = (string)_Formatter.Convert(DateTimeExtension.FromUnixTimestamp(device.timeLastBackup()), typeof(string), null, null);
				} else {
					subtitle = L10N.Localize("NoBackup_Info");
				} 
				var sortIndex = (device.groupName()?.Length > 0) ? 1 : 0;
				var loading = device.reachabilityStatus() == NORSANEX.Device.ReachabilityStatus.ReachabilityStatusInitialising;
				// Refresh makes the view re-sort, because a changed SortIndex or Title can move
				// the row; the completion runs on the UI thread after the row is updated.
				Dispatcher.Invoke(() => {
					item.Title = title;
					item.Subtitle = subtitle;
					item.SortIndex = sortIndex;
					item.Loading = loading;
					DeviceItemsCollection.Refresh();
					completion?.Invoke();
				});
			});
			task.Start();
		}

		/// <summary>
		/// Sets the window to the full height when expand is set or the row count is 0 or above
		/// MaxRows; otherwise shrinks it to fit the rows and disables the scroll bar.
		/// </summary>
		private void _AdjustTableViewHeight(bool expand=false)
		{
			double height = 0;

			try
			{
				MainWindow? window = System.Windows.Application.Current.MainWindow as MainWindow;
				if (window == null)
					return;

				if (expand)
				{
					height = _InitialHeight;
					VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				}
				else if (DeviceItems.Count == 0 || DeviceItems.Count > MaxRows)
				{
					height = _InitialHeight;
					VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				}
				else
				{
					// With 2 rows and no search field: 540 − 85 × 5 + 85 × 2 − 30 = 255.
					double rowHeight = 85;
					height = _InitialHeight;
					height -= rowHeight * MaxRows;
					height += rowHeight * DeviceItems.Count;

					if (!ShowSearch)
						height -= 30;

					VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
				}

				// A dragged window keeps its top edge; otherwise Top moves by the change so the
				// bottom edge stays put, e.g. going from 540 to 255 moves Top down by 285.
				if (window.HasBeenDragged)
				{
					window.Height = height;
				}
				else
				{
					window.Top += window.Height - height;
					window.Height = height;
				}
			}
			catch
			{
				// On any exception the scroll bar returns to Auto and the window is left as it
				// was.
				height = _InitialHeight;
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				return;
			}
		}

		public void ViewWillDisappear()
		{
		}

		/// <summary>
		/// Refreshes all connected devices on a background task, and lets an open detail view
		/// reload through DetailViewRefresh.
		/// </summary>
		public void ViewDidAppear()
		{
			var task = new Task(() =>
			{
				DeviceManager.getInstance()?.refreshAllConnectedDevicesInfo();
			});
			task.Start();
			if (DetailViewController != null)
				DetailViewRefresh?.Invoke();
		}

		#endregion

		#region Detail View

		/// <summary>
		/// Only one detail view at a time: a call while one is open is ignored. The window is
		/// expanded to full height before the controller is shown.
		/// </summary>
		private void ShowDetailController(UserControl controller, iOSDevice? device, bool transient, Action? completion = null, Action? refresh = null)
		{
			if (DetailViewController != null)
				return;

			_AdjustTableViewHeight(expand: true);

			DetailViewTransient = transient;

			// NaN size lets the controller size itself to the detail frame instead of keeping a
			// fixed size.
			controller.Width = Double.NaN;
			controller.Height = Double.NaN;

			DetailViewController = controller;
			DetailViewCompletion = completion;
			DetailViewRefresh = refresh;
			DetailViewDevice = device;
			_DetailFrame.Navigate(controller);

			// With a device, its infos are refreshed and its name becomes the page title;
			// HideDetailView restores the assembly name.
			if(device != null) {
				device.refreshDeviceInfosASync(false);
				Title = device.displayName();
			}
		}

		/// <summary>
		/// DetailViewController is cleared before the completion runs, so a completion may open
		/// another detail view without being ignored by ShowDetailController.
		/// </summary>
		public void HideDetailView()
		{
			var controller = DetailViewController;

			DetailViewController = null;
			DetailViewDevice = null;
			Title = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
			DetailViewRefresh = null;

			_AdjustTableViewHeight();

			// The completion is read and cleared before it is invoked, so a completion set during
			// the call is not wiped afterwards.
			var completion = DetailViewCompletion;
			DetailViewCompletion = null;
			completion?.Invoke();
			(controller as DetailViewController)?.DidDisappear();
		}

		#endregion

		#region Methods

		/// <summary>
		/// The combined notification controller is disposed through the completion when the detail
		/// view is hidden.
		/// </summary>
		void ShowAllNotifications(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			var controller = new NotificationViewController(AllNotificationsCollection, DeviceItems);
			ShowDetailController(controller, null, false, () => { controller.Dispose(); });
		}

		/// <summary>
		/// Needs a FrameworkElement sender to anchor the popover and an open detail view with a
		/// device; it does nothing otherwise.
		/// </summary>
		void ShowDeviceInfo(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			if (sender is not FrameworkElement element) {
				return;
			}

			if (DetailViewDevice == null) {
				return;
			}

			if (InfoPopover != null && InfoPopover.IsVisible) {
				return;
			}

			InfoPopover = new PopoverWindow() {
				PopoverContent  = new DeviceAdvancedInfoViewController(DetailViewDevice),
				VerticalArrowStyle = PopoverWindow.VerticalArrowPosition.TempDeviceInfo
			};
			InfoPopover.ShowRelativeToElement(element);
		}

		#endregion

		#region Menu Actions

		/// <summary>
		/// Resolves the row from the command parameter first, then from the Tag of a menu item's
		/// parent MenuItem, then from a button's Tag; anything else gives null.
		/// </summary>
		MiniDeviceItem? DeviceItemForSender(ExecutedRoutedEventArgs? e)
		{
			if(e == null) {
				return null;
			}
				if (e.Parameter is MiniDeviceItem dItem) return dItem;

			var menuItem	= e.OriginalSource as MenuItem;
			var button		= e.OriginalSource as Button;
			if (menuItem != null)
			{
				if (menuItem.Parent is MenuItem parent)
					return parent.Tag as MiniDeviceItem;
				return null;
			}
			if (button != null)
				return button.Tag as MiniDeviceItem;
			return null;
		}

		iOSDevice? IOSDeviceForSender(ExecutedRoutedEventArgs? e)
		{
			return DeviceItemForSender(e)?.Device;
		}

		/// <summary>
		/// Like the other wizard commands, this does nothing when no device resolves or the main
		/// window is not a MainWindow.
		/// </summary>
		void ShowBackupOptions(ExecutedRoutedEventArgs e)
		{
			var device = IOSDeviceForSender(e);
			if (device == null)
				return;
			(System.Windows.Application.Current.MainWindow as MainWindow)?.ShowOptionsWizard(device);
		}

		void ChangeDeviceName(ExecutedRoutedEventArgs e)
		{
			var device = IOSDeviceForSender(e);
			if (device == null)
				return;
			device.changeNameASync();
		}

		void BackupDevice(ExecutedRoutedEventArgs e)
		{
			var device = IOSDeviceForSender(e);
			if (device == null)
				return;
			(System.Windows.Application.Current.MainWindow as MainWindow)?.ShowBackupWizard(device);
		}

		void StopBackup(ExecutedRoutedEventArgs e)
		{
			StopBackup(DeviceItemForSender(e));
		}

		/// <summary>
		/// Cancels the row's current operation; a row without one is left as is.
		/// </summary>
		void StopBackup(MiniDeviceItem? item)
		{
			item?.Operation?.cancel();
		}

		private void _OnStopOperationButtonClicked(object sender, RoutedEventArgs e)
		{
			if (sender is Button button) {
				if (button.Tag is MiniDeviceItem item) {
					StopBackup(item);
				}
			}
		}

		void RestoreDevice(ExecutedRoutedEventArgs e)
		{
			var device = IOSDeviceForSender(e);
			if (device == null)
				return;
			(System.Windows.Application.Current.MainWindow as MainWindow)?.ShowRestoreWizard(device);
		}

		/// <summary>
		/// Opens the quick-transfer wizard with no files; GridDrop opens the same wizard with the
		/// dropped file paths.
		/// </summary>
		void ShowQuickTransfer(ExecutedRoutedEventArgs e)
		{
			var device = IOSDeviceForSender(e);
			if (device == null)
				return;
			(System.Windows.Application.Current.MainWindow as MainWindow)?.ShowQuickTransferWizard(device, new List<string>());
		}

		/// <summary>
		/// The device may be null here, since no sender check is made before launching.
		/// </summary>
		void OpenCydaTra(ExecutedRoutedEventArgs e)
		{
			(System.Windows.Application.Current.MainWindow as MainWindow)?.LaunchCydaTra(IOSDeviceForSender(e));
		}

		void ShowBackups(ExecutedRoutedEventArgs e)
		{
			ShowBackups(DeviceItemForSender(e));
		}

		void ShowNotifications(ExecutedRoutedEventArgs e)
		{
			ShowNotifications(DeviceItemForSender(e));
		}

		void ShowBatteryInfo(ExecutedRoutedEventArgs e)
		{
			ShowBatteryInfo(DeviceItemForSender(e));
		}

		/// <summary>
		/// Hiding the backups view clears the row's unread flag, and ViewDidAppear reloads it
		/// through controller.Refresh.
		/// </summary>
		void ShowBackups(MiniDeviceItem? item)
		{
			if (item == null)
				return;

			var controller = new DetailViewController(item);
			controller.ShowBackups();
			ShowDetailController(controller, item.Device, false, () => { item.HasUnreadNotifications = false; }, () => { controller.Refresh(); });
		}

		void ShowNotifications(MiniDeviceItem? item)
		{
			if (item == null)
				return;

			var controller = new DetailViewController(item);
			controller.ShowNotifications();
			ShowDetailController(controller, item.Device, false, () => { item.HasUnreadNotifications = false; }, () => { controller.Refresh(); });
		}

		/// <summary>
		/// Temporarily replaces any open detail view with the battery view. HideDetailView runs the
		/// previous completion now; when the battery view closes, device observation stops and the
		/// previous controller is shown again with its saved transient flag and completion.
		/// </summary>
		void ShowBatteryInfo(MiniDeviceItem? item)
		{
			if (item == null)
				return;

			item.BatteryViewController.DisplayTitle = false;
			item.Device.startObservingDeviceInfoASync();
			var controller = DetailViewController;
			var transient = DetailViewTransient;
			var completion = DetailViewCompletion;
			HideDetailView();
			ShowDetailController(item.BatteryViewController, item.Device, false, () => { 
				item.Device.stopObservingDeviceInfo();
				if(controller != null) {
					ShowDetailController(controller, item.Device, transient, completion);
				}
			});
		}

		void ShowDeviceConsole(ExecutedRoutedEventArgs e)
		{
			// Get device
			iOSDevice? device = IOSDeviceForSender(e);
			if (device == null)
				return;
			// Get window
			Window? window = CydaTra.DeviceConsole.DeviceConsoleWindowController.ControllerForDevice(device);
			if (window == null)
				return;
			// Present window
			if (!window.Focus())
			{
				// Focus returns false for a window that cannot take focus yet, so it is then
				// centered and shown.
				window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
				window.Show();
			}
			// Ensure we open
			(System.Windows.Application.Current.MainWindow as MainWindow)?.Close();
		}

		void AppleSupportCoverage(ExecutedRoutedEventArgs e)
		{
			var device = IOSDeviceForSender(e);
			if (device == null)
				return;
			// The localized URL prefix is followed by the device's serial number, and the browser
			// opens only for a non-empty result.
			string url = L10N.Localize("URLAppleSelfSolve") + device.serialNumber();
			if(url.Length > 0)
				URL.OpenInBrowser(url);
		}

		/// <summary>
		/// Any open detail view is closed after the forget request, whichever device it belongs to.
		/// </summary>
		void ForgetDevice(ExecutedRoutedEventArgs e)
		{
			IOSDeviceForSender(e)?.forgetASync();

			if (DetailViewController != null)
				HideDetailView();
		}

		void SleepDevice(ExecutedRoutedEventArgs e)
		{
			IOSDeviceForSender(e)?.sleepASync();
		}

		void RestartDevice(ExecutedRoutedEventArgs e)
		{
			IOSDeviceForSender(e)?.restartASync();
		}

		void ShutDownDevice(ExecutedRoutedEventArgs e)
		{
			IOSDeviceForSender(e)?.shutdownASync();
		}

		/// <summary>
		/// A click on a row opens that row's backups, taken from the grid's DataContext.
		/// </summary>
		void GridMouseDown(object sender, MouseButtonEventArgs e)
		{
			var grid = sender as Grid;
			if (grid != null)
				ShowBackups(grid.DataContext as MiniDeviceItem);
		}

		/// <summary>
		/// A right click on a row opens the menu of the toolkit's actions for its device (and,
		/// being handled, does not open the row's backups).
		/// </summary>
		void GridPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Rows whose provider item is null get no menu, and the event is left unhandled.
			if ((sender as Grid)?.DataContext is MiniDeviceItem item && item.Item != null)
			{
				var menu = DeviceAction.Menu(item.Item);
				menu.PlacementTarget = (Grid)sender;
				menu.IsOpen = true;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Rows are found through the grid's Tag here, not its DataContext; the event is marked
		/// handled even when no row is found.
		/// </summary>
		void GridDragEnter(object sender, System.Windows.DragEventArgs e)
		{
			var grid = sender as Grid;
			if (grid != null)
			{
				var item = grid.Tag as MiniDeviceItem;
				if (item != null)
					item.Dragging = true;
			}
			e.Handled = true;
		}

		void GridDragLeave(object sender, System.Windows.DragEventArgs e)
		{
			var grid = sender as Grid;
			if (grid != null)
			{
				var item = grid.Tag as MiniDeviceItem;
				if (item != null)
					item.Dragging = false;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Clears the drag highlight, then hands the dropped file paths to the quick-transfer
		/// wizard for that row's device.
		/// </summary>
		void GridDrop(object sender, System.Windows.DragEventArgs e)
		{
			var grid = sender as Grid;
			if (grid != null)
			{
				var item = grid.Tag as MiniDeviceItem;
				if (item != null)
				{
					item.Dragging = false;
					(System.Windows.Application.Current.MainWindow as MainWindow)?.ShowQuickTransferWizard(item.Device, e.GetFilePaths());
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Empty text removes the filter. Otherwise rows match by case-insensitive substring on
		/// Title, and the filter reads the field's current text each time, e.g. "iph" matches "My
		/// iPhone".
		/// </summary>
		void SearchTextChanged(object sender, TextChangedEventArgs e)
		{
			var field = sender as System.Windows.Controls.TextBox;
			if (field == null)
				return;
			if(field.Text.Length == 0)
			{
				DeviceItemsCollection.Filter = null;
				return;
			}
			DeviceItemsCollection.Filter = o =>
			{
				var item = o as MiniDeviceItem;
				if (item == null)
					return false;
				return item.Title.ToLower().Contains(field.Text.ToLower());
			};
		}

		/// <summary>
		/// For the Exiting property only: true expands the window to full height, false recomputes
		/// it from the row count.
		/// </summary>
		protected virtual void DidChangeDependencyProperty(string name, object value)
		{
			if(name == "Exiting")
			{
				_AdjustTableViewHeight(expand: Exiting);
			}
		}

		#endregion
	}
}
