/*
 * Shows a syslog console window for one device. A static registry hands out one window per device
 * uid, and each window subscribes to syslog notifications and buffers messages under _Lock. While
 * the window is listening, a worker loop redraws the Log text every 500 ms. Focusing the window
 * starts listening and the loop; closing only hides the window and stops listening, so the same
 * instance comes back on the next request. Incoming messages go to _Messages and _NewMessages, or
 * to _PendingMessages while paused. Each pass of the loop drains _NewMessages or, after a search
 * change, filters all of _Messages again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ViewKit;
using NORSANEX;
using NORSANEX.Notifications;
using Notifications = NORSANEX.Notifications;
using CydaTra.UICustom;
using CydaTra.UICustom.DialogBox;

namespace CydaTra.DeviceConsole
{
	/// <summary>
	/// Interaction logic for DeviceConsoleWindowController.xaml
	/// </summary>
	public partial class DeviceConsoleWindowController : SquareWindow, IDisposable
	{
		public static DependencyProperty DeviceProperty = DependencyProperty.Register("Device",
		         typeof(iOSDevice), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(null));

		public iOSDevice Device
		{
			get { return (iOSDevice)GetValue(DeviceProperty); }
			set { SetValue(DeviceProperty, value); }
		}

		public static DependencyProperty LogProperty = DependencyProperty.Register("Log",
		         typeof(string), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(""));


		public string Log
		{
			get
			{
				return ( string )GetValue(LogProperty);
			}
			set
			{
				SetValue(LogProperty, value);
			}
		}

		public static DependencyProperty BackgroundColorProperty = DependencyProperty.Register("BackgroundColor",
		         typeof(SolidColorBrush), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(null));


		public SolidColorBrush BackgroundColor
		{
			get
			{
				return GetValue(BackgroundColorProperty) as SolidColorBrush;
			}
			set
			{
				SetValue(BackgroundColorProperty, value);
			}
		}

		public static DependencyProperty ForegroundColorProperty = DependencyProperty.Register("ForegroundColor",
		         typeof(SolidColorBrush), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(null));


		public SolidColorBrush ForegroundColor
		{
			get
			{
				return GetValue(ForegroundColorProperty) as SolidColorBrush;
			}
			set
			{
				SetValue(ForegroundColorProperty, value);
			}
		}

		public static DependencyProperty ListeningProperty = DependencyProperty.Register("Listening",
		         typeof(bool), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(false));


		public bool Listening
		{
			get
			{
				return (bool)GetValue(ListeningProperty);
			}
			set
			{
				SetValue(ListeningProperty, value);
			}
		}


		public static DependencyProperty PausedProperty = DependencyProperty.Register("Paused",
		         typeof(bool), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(false));


		public bool Paused
		{
			get
			{
				return (bool)GetValue(PausedProperty);
			}
			set
			{
				SetValue(PausedProperty, value);
			}
		}


		public static DependencyProperty HasMessagesProperty = DependencyProperty.Register("HasMessages",
		         typeof(bool), typeof(DeviceConsoleWindowController),
		         new PropertyMetadata(false));


		public bool HasMessages
		{
			get
			{
				return (bool)GetValue(HasMessagesProperty);
			}
			set
			{
				SetValue(HasMessagesProperty, value);
			}
		}


		/// <summary>
		/// Guards the three message lists, _SearchText and the Listening and Paused checks made by
		/// the event handlers.
		/// </summary>
		object _Lock { get; set; }

		Notifications.GenericObserver _Observer { get; set; }

		/// <summary>
		/// Holds every received, unpaused message, so that a search change can filter the whole
		/// history again.
		/// </summary>
		List<string> _Messages { get; set; }
		/// <summary>
		/// Holds messages that arrive while Paused; they reach the other lists only when the pause
		/// ends.
		/// </summary>
		List<string> _PendingMessages { get; set; }
		/// <summary>
		/// Holds messages not yet appended to Log; each refresh pass empties it.
		/// </summary>
		List<string> _NewMessages { get; set; }

		string _SearchText { get; set; }

		// static registry
		static object _GlobalLock = new object();
		/// <summary>
		/// Keyed by device.uid(). Nothing in this class removes entries, which matches closing only
		/// hiding the window.
		/// </summary>
		static Dictionary<string, DeviceConsoleWindowController> _Controllers = new Dictionary<string, DeviceConsoleWindowController>();

		/// <summary>
		/// Returns null for a null device. Otherwise it creates the window on the first request for
		/// a uid and returns that same instance afterwards. The lock keeps two callers from
		/// creating two windows for one device.
		/// </summary>
		public static DeviceConsoleWindowController ControllerForDevice(iOSDevice device)
		{
			lock (_GlobalLock)
			{
				if (device == null)
				{
					return null;
				}

				if(!_Controllers.ContainsKey(device.uid()))
				{
					_Controllers[device.uid()] = new DeviceConsoleWindowController(device);
				}

				return _Controllers[device.uid()];
			}
		}


		/// <summary>
		/// Chains to the public constructor first, for colors, lists and XAML, and only then binds
		/// the device, title and observer. Each syslog notification is marshalled to the UI thread
		/// with a synchronous Invoke, so _DeviceNotification runs on the UI thread and the
		/// notifying thread waits for it.
		/// </summary>
		private DeviceConsoleWindowController(iOSDevice device) : this()
		{
			Device = device;
			_DeviceDetailView.Device = device;

			Title = StringTemplate.replace(L10N.Localize("DeviceNameConsole_Title"), "devicename", device.displayName());
			_Observer = new Notifications.GenericObserver(
				(Notification n) => 
                 {
	                 Application.Current.Dispatcher.Invoke((
	                          ) => _DeviceNotification(n));
                 }, iOSDevice.NotificationSyslogNewMessageAvailable);
		}


		/// <summary>
		/// Only R, G and B are copied from the System.Drawing colors, so alpha is dropped and both
		/// brushes are opaque.
		/// </summary>
		public DeviceConsoleWindowController()
		{
			var bgColor = Properties.Settings.Default.consoleBackgroundColor;
			var fgColor = Properties.Settings.Default.consoleForegroundColor;

			BackgroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(bgColor.R, bgColor.G, bgColor.B));
			ForegroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(fgColor.R, fgColor.G, fgColor.B));

			_Lock = new object();
			_NewMessages = new List<string>();
			_Messages = new List<string>();
			_PendingMessages = new List<string>();

			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			InitializeComponent();

			this.GotFocus += _GotFocus;
			this.Closing += _Closing;

			Properties.Settings.Default.PropertyChanged += _PropertyChanged;
		}


		~DeviceConsoleWindowController()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		bool Disposed { get; set; } = false;
		/// <summary>
		/// The Disposed flag makes repeat calls do nothing. Managed members are released only on
		/// the Dispose() path, not from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (Disposed)
			{
				return;
			}

			Disposed = true;

			if (disposing)
			{
				// Free managed resources.
				_DeviceDetailView.Dispose();
				_Observer?.Dispose();
			}
		}


		/// <summary>
		/// The Listening check under _Lock makes only the first focus after opening start syslog
		/// listening and a refresh loop, so repeated focus events do not start a second loop.
		/// </summary>
		private void _GotFocus(object sender, RoutedEventArgs e)
		{
			lock(_Lock)
			{
				if(Listening)
				{
					return;
				}

				Listening = true;

				Device.startListeningSyslogASync();
				Task.Factory.StartNew(()=>_Refresh());
			}
		}


		/// <summary>
		/// Cancelling the close keeps the instance alive for the registry. Clearing Listening makes
		/// the refresh loop exit at its next check, within about 500 ms.
		/// </summary>
		private void _Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			lock(_Lock)
			{
				if(Listening)
				{
					Listening = false;
					Device.stopListeningSyslogASync();
				}

				Visibility = Visibility.Hidden;
				e.Cancel = true;
			}
		}


		/// <summary>
		/// Runs on any settings change, not only color changes, and rebuilds both brushes from the
		/// current values.
		/// </summary>
		private void _PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var bgColor = Properties.Settings.Default.consoleBackgroundColor;
			var fgColor = Properties.Settings.Default.consoleForegroundColor;

			BackgroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(bgColor.R, bgColor.G, bgColor.B));
			ForegroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(fgColor.R, fgColor.G, fgColor.B));
		}


		/// <summary>
		/// Only stores the text; the refresh loop notices the change on its next pass and rebuilds
		/// Log.
		/// </summary>
		private void _SearchTextChanged(object sender, TextChangedEventArgs args)
		{
			var textBox = sender as TextBox;
			if(textBox == null)
			{
				return;
			}

			lock(_Lock)
			{
				_SearchText = textBox.Text;
			}
		}


		/// <summary>
		/// Clearing _Messages too means a later search change filters only messages that arrive
		/// after the clear.
		/// </summary>
		private void _Clear(object sender, RoutedEventArgs e)
		{
			lock(_Lock)
			{
				_NewMessages.Clear();
				_Messages.Clear();
				Log = "";
				_PendingMessages.Clear();

				HasMessages = false;
			}
		}


		/// <summary>
		/// Toggles Paused. Resuming moves the held messages, in arrival order, into both _Messages
		/// and _NewMessages, so the next refresh appends them.
		/// </summary>
		private void _Pause(object sender, RoutedEventArgs e)
		{
			lock(_Lock)
			{
				if(Paused)
				{
					Paused = false;

					foreach (var line in _PendingMessages)
					{
						_NewMessages.Add(line);
						_Messages.Add(line);
					}

					_PendingMessages.Clear();
					// Recomputed rather than set to true, because resuming with nothing held after
					// a clear leaves _Messages empty.
					HasMessages = _Messages.Count > 0;
					return;
				}

				Paused = true;
			}
		}


		private void _Print(object sender, RoutedEventArgs e)
		{
			
		}


		/// <summary>
		/// Writes Log as currently displayed, so with a search active only the matching lines are
		/// saved. A null path ends the method without writing.
		/// </summary>
		private void _Save(object sender, RoutedEventArgs e)
		{
			var path = DialogBoxWindow.ShowSaveDialog(L10N.Localize("Save_UserConfirmation"), Title, "txt", "", this);
			if(path == null)
			{
				return;
			}

			try
			{
				lock (_Lock)
				{
					System.IO.File.WriteAllText(path, Log);
				}
			}
			catch (Exception ex)
			{
				DialogBoxWindow.ShowDialogBoxError(L10N.Localize("Error_Label"), ex.Message, "", this);
			}
		}


		/// <summary>
		/// Modal dialog; colors chosen there reach this window through the settings PropertyChanged
		/// handler.
		/// </summary>
		private void _ShowSettings(object sender, RoutedEventArgs e)
		{
			System.Windows.Window win = new DeviceConsoleSettingsWindowController();
			win.Owner = this;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.Title = Title;
			win.ShowDialog();
		}


		private void _DeviceNotification(Notification notification)
		{
			var device = notification.Sender as iOSDevice;
			// Drops notifications sent by another device, or with no message entry, no
			// StringObject value or an empty message.
			if (device == null || device.uid() != Device.uid())
			{
				return;
			}

			if (!notification.Infos.ContainsKey(iOSDevice.NotificationInfoKeySyslogMessage))
			{
				return;
			}

			var value = notification.Infos[iOSDevice.NotificationInfoKeySyslogMessage] as StringObject;
			if (value == null)
			{
				return;
			}

			var message = value.copy();
			if(message == null || message.Length == 0)
			{
				return;
			}

			lock (_Lock)
			{
				// Paused messages skip _Messages, so a search change while paused does not show
				// them until the pause ends.
				if (Paused)
				{
					_PendingMessages.Add(message);
					return;
				}

				_NewMessages.Add(message);
				_Messages.Add(message);

				HasMessages = true;
			}
		}


		/// <summary>
		/// Runs on a worker task started by _GotFocus. Listening is a dependency property and must
		/// be read on the UI thread, hence the Invoke calls. Each pass copies lines under the lock,
		/// filters and joins them outside it, and then updates the text box on the UI thread.
		/// </summary>
		private void _Refresh()
		{
			bool listening = false;
			Dispatcher.Invoke(() => listening = Listening);

			string currentSearchText = "";

			while (listening)
			{
				var searchHasChanged = false;

				List<string> lines;

				lock (_Lock)
				{
					// Compares in lowercase, so typing "Err" after the current search "err" does
					// not trigger a rebuild. Emptying the box gives "", which differs from "abc"
					// and so rebuilds with all messages.
					if (_SearchText != null && currentSearchText != _SearchText.ToLowerInvariant())
					{
						searchHasChanged = true;
						currentSearchText = _SearchText.ToLowerInvariant();
					}

					// A search change takes the whole history and replaces Log; otherwise only new
					// lines are appended. Clearing _NewMessages in both cases keeps lines from
					// being appended twice.
					if (searchHasChanged)
					{
						lines = new List<string>(_Messages);
					}
					else
					{
						lines = new List<string>(_NewMessages);
					}

					_NewMessages.Clear();
				}
				
				string newLog = "";
				foreach (var line in lines)
				{
					// Matching is a case-insensitive substring test, and an empty search passes
					// every line. No separator is added between lines, so any line breaks must
					// come from the messages themselves.
					if (currentSearchText.Length > 0)
					{
						if (!line.ToLowerInvariant().Contains(currentSearchText))
						{
							continue;
						}
					}

					newLog += line;
				}

				Dispatcher.Invoke(() =>
				{
					bool lastPos = false;

					// Checks the scroll position before the text grows, so the view follows new
					// output only if it was already at the bottom. A user who has scrolled up
					// keeps their place.
					if (_TextBox.VerticalOffset + _TextBox.ViewportHeight == _TextBox.ExtentHeight)
					{
						lastPos = true;
					}
					else
					{
						lastPos = false;
					}

					if (searchHasChanged)
					{
						Log = newLog;
					}
					else
					{
		                Log += newLog;
					}

					if (lastPos)
					{
						_TextBox.CaretIndex = _TextBox.Text.Length;
						_TextBox.ScrollToEnd();
					}
				});

				// Sets the refresh rate and also the delay before a close stops the loop.
				System.Threading.Thread.Sleep(500);
				Dispatcher.Invoke(() => listening = Listening);
			}
		}
	}
}
