/*
 * Runs the app's main popover window and routes the user into the other windows. The constructor
 * wires keyboard commands, makes this window the user-interaction delegate, lets a left-button
 * press drag the window and hosts the popover content. Through the app, it also shows the start
 * window when the login item is off. Closing only minimizes this window, and minimizing hides it.
 * Only one wizard runs at a time: setting Wizard shows it and closes this window and the start
 * window, and when the wizard closes it reopens whichever of them was open. ShowScreenData
 * dispatches incoming screen requests by their name.
 */
using BetterDP;
using NORSANEX;
using DevKit;
using DevKit.About;
using DevKit.Updates;
using CydaTra.Helpers;
using CydaTra.Popover;
using CydaTra.Preferences;
using CydaTra.Registration;
using CydaTra.StartWindow;
using CydaTra.UserInteraction;
using CydaTra.Wizards;
using CydaTra.Wizards.Backup;
using CydaTra.Wizards.QuickTransfer;
using CydaTra.Wizards.Restore;
using NORSANEX.CSharp.Windows.Input;
using NORSANEX.Markups;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace CydaTra
{
	public partial class MainWindow : Window, IUserInteractionManagerDelegate
	{
		public MainWindow()
		{
			this.InitializeProperties();

			InitializeCommands();

			UserInteractionManager.Instance.Delegate = this;

			UINotifications.StartObserving();

			// Reads the shared registration controller now and discards it, so any work its getter
			// does happens at startup.
			var _ = RegistrationWindowController.Shared;

			MouseDown += delegate(object o, MouseButtonEventArgs e)
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					var left = Left;
					var top = Top;
					DragMove();
					// Set after DragMove returns, because DragMove blocks until the left button is
					// released. A click that does not move the window is no drag.
					if (Left != left || Top != top)
						HasBeenDragged = true;
				}
			};

			// Created before InitializeComponent, but navigated to only after it, since _Frame
			// exists only once the markup is loaded; the command target selector also reads this
			// property.
			PopoverContentViewController = new PopoverContentViewController();

			InitializeComponent();

			_Frame.Navigate(PopoverContentViewController);

			if (Application.Current is App app)
			{
				// The callback tells whether the login item is enabled, and shows the start window
				// when it is not. On first launch it also enables the login item and clears the
				// first-launch setting.
				app.IsLoginItemEnabled((enabled) =>
				{
					if (!enabled)
					{
						ShowStartWindow();
					}

					if (Properties.Settings.Default.firstLaunch)
					{
						app.EnableLoginItem(null);
						Properties.Settings.Default.firstLaunch = false;
					}
				});
			}
		}

		#region Instance implementation

		#region Properties

		/// <summary>
		/// The change callback drives the wizard's lifetime. A wizard with no controllers sets the
		/// property back to null, which calls this callback again with null and does nothing.
		/// Otherwise the wizard takes this window's title and its minimum size. The reopen flags
		/// record whether a start window existed and whether this window was Normal, and the Closed
		/// handler clears Wizard and restores those windows. The wizard is shown before this window
		/// and the start window close.
		/// </summary>
		private static readonly DependencyProperty WizardProperty = DependencyProperty.Register(nameof(Wizard), typeof(WizardWindowController), typeof(MainWindow), new PropertyMetadata(null,
			(DependencyObject o, DependencyPropertyChangedEventArgs e) =>
			{
				if (o is MainWindow window)
				{
					if (e.NewValue is WizardWindowController wizard)
					{
						if (!wizard.HasControllers())
						{
							window.Wizard = null;
						}
						else
						{
							wizard.Title = window.Title;
							wizard.WindowStartupLocation = WindowStartupLocation.CenterScreen;

							// MinWidth and MinHeight default to 0, which leaves the wizard's own
							// size in place.
							if (wizard.MinWidth > 0)
								wizard.Width = wizard.MinWidth;
							if (wizard.MinHeight > 0)
								wizard.Height = wizard.MinHeight;

							window._ReopenStartWindow = window.StartWindow != null;
							window._ReopenPopover = window.WindowState == WindowState.Normal;

							wizard.Closed += delegate (object oo, EventArgs ee)
							{
								window.Wizard = null;

								if (window._ReopenPopover)
								{
									(Application.Current as App)?.OpenMainWindow();
								}

								if (window._ReopenStartWindow)
								{
									window.ReviewAllDevices();
								}
							};

							wizard.Show();

							window.StartWindow?.Close();
							window.Close();
						}
					}
				}
			}));

		public WizardWindowController Wizard
		{
			get => GetValue(WizardProperty) as WizardWindowController;
			set => SetValue(WizardProperty, value);
		}

		/// <summary>
		/// Captured when a wizard opens and read when it closes; a later wizard overwrites them.
		/// </summary>
		private bool _ReopenStartWindow { get; set; }

		private bool _ReopenPopover { get; set; }

		public PopoverContentViewController PopoverContentViewController { get; private set; }

		private PreferencesWindow PreferencesWindow { get; set; }

		private ActionCommandDispatcher ActionCommands { get; set; }

		private StartWindow.StartWindow StartWindow { get; set; }

		[DP] public bool HasBeenDragged { get => this.Get<bool>(); set => this.Set(value); }

		public string DeviceID => null;

		public string LocationScheme => null;

		#endregion

		#region Methods

		/// <summary>
		/// Makes this dispatcher the default for all action commands, then registers every public
		/// static CommandInfo field of Commands by name, with its key gesture.
		/// </summary>
		private void InitializeCommands()
		{
			ActionCommands = new ActionCommandDispatcher();

			ActionCommand.DefaultDispatcher = this.ActionCommands;

			ActionCommands.SetOwner(this);

			// Targets run from most to least specific: the detail view controller when one is
			// shown, then the popover content, then this window.
			ActionCommands.ActionLookupTargetsSelector = (command) =>
			{
				if (PopoverContentViewController.DetailViewController == null)
					return new object[] { PopoverContentViewController, this };
				else
					return new object[] { PopoverContentViewController.DetailViewController, PopoverContentViewController, this };
			};

			foreach (var field in typeof(Commands).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (field.FieldType == typeof(CommandInfo))
				{
					if (field.GetValue(null) is CommandInfo info)
					{
						// A key with modifiers is registered as is, and a bare key gets
						// ModifierKeys.None. Key.None registers no gesture even when modifiers are
						// set, so Ctrl with Key.None gives a command with no shortcut. Null field
						// values fail the type test and are skipped.
						if (info.Key != Key.None && info.Modifiers != ModifierKeys.None)
						{
							ActionCommands.AddCommand(info.Name, info.Key, info.Modifiers);
						}
						else if (info.Key != Key.None)
						{
							ActionCommands.AddCommand(info.Name, info.Key, ModifierKeys.None);
						}
						else
						{
							ActionCommands.AddCommand(info.Name, Key.None, ModifierKeys.None);
						}
					}
				}
			}

			ActionCommands.InitializeBindings();
		}

		/// <summary>
		/// Minimizing means hiding: the popover is told it will disappear and the window is hidden.
		/// Any other state, restore included, counts as appearing.
		/// </summary>
		protected override void OnStateChanged(EventArgs e)
		{
			if (this.WindowState == WindowState.Minimized)
			{
				PopoverContentViewController?.ViewWillDisappear();
				this.Hide();
			}
			else
			{
				PopoverContentViewController?.ViewDidAppear();
			}

			base.OnStateChanged(e);
		}

		/// <summary>
		/// Closing is cancelled and turned into a minimize, which OnStateChanged turns into a hide,
		/// so the same window object can be shown again.
		/// </summary>
		private void _OnClose(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			this.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Clears the dragged flag after closing, so the next showing starts as not dragged.
		/// </summary>
		public void UserClose()
		{
			Close();
			HasBeenDragged = false;
		}

		/// <summary>
		/// With no current Application, the process exits with code 0. Otherwise shutdown goes
		/// through App, and an Application of any other type does nothing.
		/// </summary>
		public void QuitCydaTra(ExecutedRoutedEventArgs e)
		{
			if (Application.Current != null)
				(Application.Current as App)?.SafeShutdown();
			else
				Environment.Exit(0);
		}

		public void ShowAboutWindow() => ShowAboutWindow(null);

		public void ShowAboutWindow(ExecutedRoutedEventArgs e)
		{
			AboutWindowController.Shared.Show();
		}

		public void ReviewAllDevices() => ReviewAllDevices(null);

		/// <summary>
		/// Refused with a beep while a wizard runs. A loaded start window is reused; a new one
		/// reopens the main window and clears this reference when it closes.
		/// </summary>
		public void ReviewAllDevices(ExecutedRoutedEventArgs e)
		{
			if (Wizard != null)
			{
				NSSound.Beep();
				return;
			}

			Close();

			if (StartWindow == null || !StartWindow.IsLoaded)
			{
				StartWindow = new StartWindow.StartWindow();

				StartWindow.Closed += delegate (object o, EventArgs a)
				{
					(Application.Current as App)?.OpenMainWindow();
					StartWindow = null;
				};

				StartWindow.Show();
			}

			// Set for both new and reused start windows, so the device list shows either way.
			StartWindow.ShowDeviceList = true;
			StartWindow.Focus();
		}

		public void ShowHelp() => ShowHelp(null);

		public void ShowHelp(ExecutedRoutedEventArgs e)
		{
			NORSANEX.Helpers.URL.OpenInBrowser("https://help.example/guides?utm_medium=app");
		}

		public void ShowPreferences() => ShowPreferences(null);

		public void ShowPreferences(ExecutedRoutedEventArgs e)
		{
			// A loaded preferences window is reused and focused instead of opening a second one.
			if (PreferencesWindow == null || !PreferencesWindow.IsLoaded)
			{
				PreferencesWindow = new PreferencesWindow();
				PreferencesWindow.ShowDialog();
			}

			PreferencesWindow.Focus();
		}

		private void CheckForUpdate() => CheckForUpdate(null);

		private void CheckForUpdate(ExecutedRoutedEventArgs e)
		{
			Updater.Shared.CheckForUpdates();
		}

		private void ShowFeedbackWindow() => ShowFeedbackWindow(null);

		private void ShowFeedbackWindow(ExecutedRoutedEventArgs e)
		{
			URL.Open("https://help.example/contact");
		}

		public void ShowStartWindow() => ShowStartWindow(null);

		/// <summary>
		/// Like ReviewAllDevices, but this window stays open, ShowDeviceList is left alone, and any
		/// exception from reopening the main window is swallowed.
		/// </summary>
		public void ShowStartWindow(ExecutedRoutedEventArgs e)
		{
			if (StartWindow == null || !StartWindow.IsLoaded)
			{
				StartWindow = new StartWindow.StartWindow();

				StartWindow.Closed += delegate (object o, EventArgs a)
				{
					try
					{
						(Application.Current as App)?.OpenMainWindow();
					}
					catch { }
					StartWindow = null;
				};

				StartWindow.Show();
			}

			StartWindow.Focus();
		}

		/// <summary>
		/// A null device does nothing, and a running wizard is refused with a beep.
		/// </summary>
		public void ShowBackupWizard(iOSDevice device)
		{
			if (device == null)
				return;

			// Make sure that another wizard is not currently running...
			if (Wizard != null)
			{
				NSSound.Beep();
				return;
			}

			Wizard = BackupWizardWindowController.CreateController(device, BackupWizardWindowController.Behavior.Auto);

			// The backup controller may come back null, and the Wizard setter drops a wizard with
			// no controllers, so Close runs only when a wizard was kept.
			if (Wizard != null)
			{
				Close();
			}
		}

		public void ShowRestoreWizard(iOSDevice device)
		{
			if (device != null)
			{
				// Make sure that another wizard is not currently running...
				if (Wizard != null)
				{
					NSSound.Beep();
					return;
				}

				// Devices of kind MobileBackup get the backup-restore wizard; any other kind gets
				// the plain restore wizard.
				if (device.kind() == Device.Kind.MobileBackup)
				{
					Wizard = new RestoreBackupWizardWindowController(device);
				}
				else
				{
					Wizard = new RestoreWizardWindowController(device);
				}

				Close();
			}
		}

		public void ShowOptionsWizard(iOSDevice device)
		{
			if (device != null)
			{
				// Make sure that another wizard is not currently running...
				if (Wizard != null)
				{
					NSSound.Beep();
					return;
				}

				Wizard = new OptionsWizardWindowController(device);
				Close();
			}
		}

		public void ShowQuickTransferWizard(iOSDevice device, List<string> paths)
		{
			if (device != null)
			{
				// Make sure that another wizard is not currently running...
				if (Wizard != null)
				{
					NSSound.Beep();
					return;
				}

				Wizard = new QuickTransferWizardWindowController(device, paths);
				Close();
			}
		}

		/// <summary>
		/// With a device, its uid is sent under DeviceUID; without one, the app is started with no
		/// target. This window closes in both cases.
		/// </summary>
		public void LaunchCydaTra(iOSDevice device)
		{
			if (device != null)
			{
				IPC.SendMessageTocydaTra("DeviceUID", device.uid(), true);
			}
			else
			{
				IPC.StartCydaTra(false);
			}

			Close();
		}

		public void LaunchcydaTraWithVersion(VersionedBackupInfo version)
		{
			// Sends as much as is known. Uid "A" with timestamp 12345 sends both keys; a uid with
			// timestamp 0 sends only DeviceUID; an empty or missing uid sends an empty dictionary
			// even when a timestamp exists.
			string deviceUID = version.deviceUID() ?? string.Empty;
			long unixTimestamp = version.unixTimestamp();

			if (deviceUID.Length > 0 && unixTimestamp != 0)
			{
				IPC.SendMessageTocydaTra(new IPC.Messenger.MessageDictionary
				{
					{ "DeviceUID", deviceUID },
					{ "VersionDate", unixTimestamp },
				}, true);
			}
			else if (deviceUID.Length > 0)
			{
				IPC.SendMessageTocydaTra("DeviceUID", deviceUID, true);
			}
			else
			{
				IPC.SendMessageTocydaTra(new IPC.Messenger.MessageDictionary(), true);
			}

			Close();
		}

		public void ShowScreenData(ScreenData data)
		{
			// MobileSyncAccess is ignored, and names not listed below are only written to the
			// console.
			if (data.screenName() == "MobileSyncAccess")
			{
				return;
			}
			else if (data.screenName() == "cydaTra")
			{
				iOSDevice targetDevice = null;
				var device = data.device().unsafePointer();
				// A missing device maps to Undefined, so targetDevice stays null and LaunchCydaTra
				// just starts the full app.
				var type = device?.type() ?? Device.Type.Undefined;

				// A device that already is an iOSDevice is used as it is. The iOS and iOSBackup
				// types are converted, and any other type leaves targetDevice null.
				if (device is iOSDevice)
				{
					targetDevice = device as iOSDevice;
				}
				else if (type == Device.Type.iOS)
				{
					targetDevice = device?.ConvertToType<iOSDevice>();
				}
				else if (type == Device.Type.iOSBackup)
				{
					targetDevice = device?.ConvertToType<iOSBackupDevice>();
				}

				LaunchCydaTra(targetDevice);
			}
			else if (data.screenName() == "genericScreen" ||
					 data.screenName() == "temporaryGenericScreen" ||
					 data.screenName() == "changeBackupLocationScreen" ||
					 data.screenName() == "installScreen" ||
					 data.screenName() == "initialBackupScreen")
			{
				// While the full app is running, these screens are left to it, except
				// changeBackupLocationScreen, which is always handled here.
				if (IPC.IscydaTraRunning() && data.screenName() != "changeBackupLocationScreen")
				{
					return;
				}

				// A running wizard gets the data. Otherwise a new untitled wizard processes it
				// before it is assigned, so the Wizard setter sees its controllers and either
				// shows it or drops it.
				if (Wizard != null)
				{
					Wizard.ProcessScreenData(data);
				}
				else
				{
					var wizard = new WizardWindowController("", data.device().unsafePointer());
					wizard.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					wizard.ProcessScreenData(data);

					Wizard = wizard;
				}
			}
			else if (data.screenName() == "buyScreen")
			{
				CydaTra.Registration.RegistrationWindowController.Shared.ShowDiscoverScreen();
			}
			else
			{
				Console.WriteLine("Warning - unhandled screen data: " + data);
			}
		}

		public void ShowHintData(HintData data)
		{
		}

		#endregion

		#endregion
	}

	public class SimultaneousOperationsItem : DependencyObject
	{
		/// <summary>
		/// Choices for the number of simultaneous operations; -1 is the entry titled with the
		/// localized Unlimited label.
		/// </summary>
		public static List<SimultaneousOperationsItem> StandardItems() =>
			new List<SimultaneousOperationsItem>
			{
				new SimultaneousOperationsItem {Title = "1", Value = 1},
				new SimultaneousOperationsItem {Title ="2", Value = 2},
				new SimultaneousOperationsItem {Title ="3", Value = 3},
				new SimultaneousOperationsItem {Title ="5", Value = 5},
				new SimultaneousOperationsItem {Title ="10", Value = 10},
				new SimultaneousOperationsItem {Title ="20", Value = 20},
				new SimultaneousOperationsItem {Title = L10N.Localize("Unlimited_Label"), Value = -1},
			};

		public SimultaneousOperationsItem()
		{
			this.InitializeProperties();
		}

		[DP] public string Title { get => this.Get<string>(); set => this.Set(value); }

		[DP] public long Value { get => this.Get<long>(); set => this.Set(value); }
	}
}
