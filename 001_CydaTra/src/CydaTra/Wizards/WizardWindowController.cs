/*
 * Runs a multi-step wizard in a WPF window: an ordered list of page controllers is shown one at a
 * time in a frame, and the Left and Right buttons move backward or forward through it, closing the
 * window at either end. Pages can be appended, inserted after the current page, or removed (never
 * the current one), and incoming screen data either refreshes a matching page or creates a new
 * one. A notification observer, marshalled to the UI dispatcher, refreshes the device header; when
 * a connection is required, it also starts the first page once the device is VPN or Remote
 * reachable. Register pages before calling Show; Dispose detaches every page and the observer.
 */
using NORSANEX;
using NORSANEX.Notifications;
using System;
using Microsoft.Web.WebView2.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ValueTransformers;
using System.Runtime.CompilerServices;

namespace CydaTra.Wizards
{
    public partial class WizardWindowController: Window, IDisposable
    {
        public static DependencyProperty CurrentControllerProperty = DependencyProperty.Register("CurrentController", typeof(WizardWindowDelegate), typeof(WizardWindowController));
        /// <summary>
        /// Button text, visibility and enabled state are all reset by _SetActiveController each
        /// time a page becomes active, so a page that wants other values must set them in
        /// DidBecomeActive or later.
        /// </summary>
        public static DependencyProperty LeftButtonTextProperty = DependencyProperty.Register("LeftButtonText", typeof(string), typeof(WizardWindowController), new PropertyMetadata(""));
        public static DependencyProperty RightButtonTextProperty = DependencyProperty.Register("RightButtonText", typeof(string), typeof(WizardWindowController), new PropertyMetadata(""));
        public static DependencyProperty LeftButtonVisibleProperty = DependencyProperty.Register("LeftButtonVisible", typeof(bool), typeof(WizardWindowController), new PropertyMetadata(false));
        public static DependencyProperty RightButtonVisibleProperty = DependencyProperty.Register("RightButtonVisible", typeof(bool), typeof(WizardWindowController), new PropertyMetadata(false));
        public static DependencyProperty LeftButtonEnabledProperty = DependencyProperty.Register("LeftButtonEnabled", typeof(bool), typeof(WizardWindowController), new PropertyMetadata(false));
        public static DependencyProperty RightButtonEnabledProperty = DependencyProperty.Register("RightButtonEnabled", typeof(bool), typeof(WizardWindowController), new PropertyMetadata(false));

        /// <summary>
        /// _DeviceImage, _DeviceName and _DeviceDescription are written by _UpdateDeviceInfo and
        /// SetAccessoryInfo, while _CustomImage is written only by SetAccessoryInfo.
        /// </summary>
        private static DependencyProperty _DeviceImageProperty = DependencyProperty.Register("_DeviceImage", typeof(ImageSource), typeof(WizardWindowController));
        private static DependencyProperty _CustomImageProperty = DependencyProperty.Register("_CustomImage", typeof(ImageSource), typeof(WizardWindowController));
        private static DependencyProperty _DeviceNameProperty = DependencyProperty.Register("_DeviceName", typeof(string), typeof(WizardWindowController), new PropertyMetadata(""));

        /// <summary>
        /// When set, a custom action runs instead of the button's navigation; both are cleared
        /// whenever a page becomes active.
        /// </summary>
        public static DependencyProperty LeftButtonCustomActionProperty = DependencyProperty.Register("LeftButtonCustomAction", typeof(Action), typeof(WizardWindowController));
        public static DependencyProperty RightButtonCustomActionProperty = DependencyProperty.Register("RightButtonCustomAction", typeof(Action), typeof(WizardWindowController));
        public static DependencyProperty UserInfoProperty = DependencyProperty.Register("UserInfo", typeof(Dictionary<string, object>), typeof(WizardWindowController));
        public static DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(object), typeof(WizardWindowController));
    
        /// <summary>
        /// Derives iOSDevice from the new Device: an iOS device or an iOSBackup device is converted
        /// to the matching class, and null clears it. Any other device type hits no case, so
        /// iOSDevice keeps its previous value.
        /// </summary>
        public static DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(Device), typeof(WizardWindowController), new PropertyMetadata(null, (d, e) => {
            if (d is not WizardWindowController controller) {
                return;
            }
            if (e.NewValue is Device deviceFromProperty) {
                switch (deviceFromProperty.type()) {
                    case Device.Type.iOS: {
                        controller.iOSDevice = deviceFromProperty.ConvertToType<iOSDevice>(); 
                        break;
                    }
                    case Device.Type.iOSBackup: {
                        controller.iOSDevice = deviceFromProperty.ConvertToType<iOSBackupDevice>(); 
                        break;
                    }
                }
            } else {
                controller.iOSDevice = null;
            }
        }));
        /// <summary>
        /// Written only through the private setter, which the Device change callback above uses.
        /// </summary>
        public static DependencyProperty iOSDeviceProperty =  DependencyProperty.Register("iOSDevice", typeof(iOSDevice), typeof(WizardWindowController));

        /// <summary>
        /// _RequiresConnection comes from the constructor and is cleared by _DeviceNotification
        /// once the device is reachable; _Connecting is true while Show is waiting for that.
        /// </summary>
        static DependencyProperty _RequiresConnectionProperty = DependencyProperty.Register("_RequiresConnection", typeof(bool), typeof(WizardWindowController), new PropertyMetadata(false));
        static DependencyProperty _ConnectingProperty = DependencyProperty.Register("_Connecting", typeof(bool), typeof(WizardWindowController), new PropertyMetadata(false));
        /// <summary>
        /// Set to the localized connect title while waiting for a connection and set to null when
        /// the first page starts.
        /// </summary>
        static DependencyProperty _DefaultTitleProperty = DependencyProperty.Register("_DefaultTitle", typeof(string), typeof(WizardWindowController), new PropertyMetadata(""));
        static DependencyProperty _DeviceDescriptionProperty = DependencyProperty.Register("_DeviceDescription", typeof(string), typeof(WizardWindowController), new PropertyMetadata(""));

        public WizardWindowDelegate CurrentController { 
            get => GetValue(CurrentControllerProperty) as WizardWindowDelegate;
            set => SetValue(CurrentControllerProperty, value);
        }

        public string LeftButtonText { 
            get => GetValue(LeftButtonTextProperty) as string;
            set => SetValue(LeftButtonTextProperty, value);
        }

        public string RightButtonText { 
            get => GetValue(RightButtonTextProperty) as string;
            set => SetValue(RightButtonTextProperty, value);
        }

        public bool LeftButtonVisible { 
            get => (bool)GetValue(LeftButtonVisibleProperty);
            set => SetValue(LeftButtonVisibleProperty, value);
        }

        public bool RightButtonVisible { 
            get => (bool)GetValue(RightButtonVisibleProperty);
            set => SetValue(RightButtonVisibleProperty, value);
        }

        public bool LeftButtonEnabled { 
            get => (bool)GetValue(LeftButtonEnabledProperty);
            set => SetValue(LeftButtonEnabledProperty, value);
        }

        public bool RightButtonEnabled { 
            get => (bool)GetValue(RightButtonEnabledProperty);
            set => SetValue(RightButtonEnabledProperty, value);
        }

        public Action LeftButtonCustomAction { 
            get => GetValue(LeftButtonCustomActionProperty) as Action;
            set => SetValue(LeftButtonCustomActionProperty, value);
        }

        public Action RightButtonCustomAction { 
            get => GetValue(RightButtonCustomActionProperty) as Action;
            set => SetValue(RightButtonCustomActionProperty, value);
        }

        public Dictionary<string, object> UserInfo
        { 
            get => (Dictionary<string, object>)GetValue(UserInfoProperty);
            set => SetValue(UserInfoProperty, value);
        }

        public object Context { 
            get => GetValue(ContextProperty);
            set => SetValue(ContextProperty, value);
        }

        public Device Device { 
            get => GetValue(DeviceProperty) as Device;
            set => SetValue(DeviceProperty, value);
        }

        public iOSDevice iOSDevice { 
            get => GetValue(iOSDeviceProperty) as iOSDevice;
            private set => SetValue(iOSDeviceProperty, value);
        }

        private bool _RequiresConnection { 
            get => (bool)GetValue(_RequiresConnectionProperty);
            set => SetValue(_RequiresConnectionProperty, value);
        }

        private bool _Connecting { 
            get => (bool)GetValue(_ConnectingProperty);
            set => SetValue(_ConnectingProperty, value);
        }

        private string _DefaultTitle {
            get => GetValue(_DefaultTitleProperty) as string;
            set => SetValue(_DefaultTitleProperty, value);
        }

        private ImageSource _DeviceImage {
            get => GetValue(_DeviceImageProperty) as ImageSource;
            set => SetValue(_DeviceImageProperty, value);
        }

        private ImageSource _CustomImage {
            get => GetValue(_CustomImageProperty) as ImageSource;
            set => SetValue(_CustomImageProperty, value);
        }

        private string _DeviceName {
            get => GetValue(_DeviceNameProperty) as string;
            set => SetValue(_DeviceNameProperty, value);
        }

        private string _DeviceDescription
        {
            get => GetValue(_DeviceDescriptionProperty) as string;
            set => SetValue(_DeviceDescriptionProperty, value);
        }

        /// <summary>
        /// The direction _SetActiveController walks when skipping pages: Left towards earlier
        /// indexes, Right towards later ones.
        /// </summary>
        private enum Direction {
            Left,
            Right
        };


        public delegate void CompletionHandler();

        /// <summary>
        /// Raised from _OnClosing after the current page has resigned and notifications are
        /// removed; Dispose sets it to null.
        /// </summary>
        public event CompletionHandler Completion;

        /// <summary>
        /// Page order; a page's index is its step number. Dispose sets the list to null, so members
        /// use null-conditional access and treat null like an empty list.
        /// </summary>
        private List<WizardWindowDelegate> _Controllers = new List<WizardWindowDelegate>();

        private GenericObserver _Observer;
    
        /// <summary>
        /// Device is assigned before _ConnectScreen.Device so the DeviceProperty callback has
        /// already derived iOSDevice. With no current page yet, the button titles computed here are
        /// Cancel and Done.
        /// </summary>
        public WizardWindowController(string title, Device device, bool requiresConnection = false)
        {
            InitializeComponent();

            UserInfo = new Dictionary<string, object>();

            Device = device;
            _RequiresConnection = requiresConnection;

            UserInfo = new Dictionary<string, object>();

            // Notifications may arrive on any thread, and the handler touches dependency
            // properties that belong to the window's thread, so Dispatcher.Invoke runs it
            // synchronously on the UI thread.
            _Observer = new GenericObserver(n => {
                Application.Current.Dispatcher.Invoke(() => {
                    _DeviceNotification(n);
                });
            }, new string[] {
                DeviceManager.NotificationDeviceStatusChanged,
                Device.NotificationDeviceInfosRefresh,
                LegacyOperation.NotificationOperationInProgress
            });
            
            // The connect screen starts in its loading state for this device.
            _ConnectScreen.Loading = true;
            _ConnectScreen.Device = Device;

            LeftButtonText = PreviousButtonTitle();
            RightButtonText = NextButtonTitle();

            // Every close path, including the Close calls made by navigation, runs _OnClosing.
            Closing += _OnClosing;
        }
        /// <summary>
        /// Finalization only marks the object disposed; managed cleanup happens only through
        /// Dispose().
        /// </summary>
        ~WizardWindowController()
        {
            Dispose(false);
        }

        bool Disposed { get; set; }

        public string DefaultHelpURL { get; set; }

        public virtual bool ShouldQuitOnClose() { return false; }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs once, guarded by Disposed. With disposing true, each page is disposed if it
        /// implements IDisposable and is detached from this window, the observer's notifications
        /// are removed, and the list, observer, context and completion handlers are all released.
        /// </summary>
        public void Dispose(bool disposing) {
            if (Disposed) {
                return;
            }
            Disposed = true;
            if (disposing) {
                CurrentController = null;
                if (_Controllers is not null) {
                    foreach (var controller in _Controllers) {
                        (controller as IDisposable)?.Dispose();
                        controller.Wizard = null;
                    }
                }
                _Observer?.RemoveAllNotifications();
                _Controllers = null;
                _Observer = null;
                Context = null;
                Completion = null;
            }
        }

        public bool HasControllers()
        { 
            // The lifted comparison is false when the list is null, so a disposed window reports
            // no pages.
            return _Controllers?.Count > 0;
        }

        /// <summary>
        /// Appends a page to the end. A null page is ignored, and a page that already has a Wizard
        /// throws, so each page belongs to at most one window.
        /// </summary>
        public void AddController(WizardWindowDelegate controller)
        {
            if (controller == null) {
                return;
            }

            if (controller.Wizard != null) {
                throw new Exception("Attempting to register a controller which already belongs to a wizard window");
            }

            controller.Wizard = this;
            _Controllers?.Add(controller);
        }

        /// <summary>
        /// step may equal Count, which appends: with 3 pages, step 3 appends and step 4 throws.
        /// When the list is null the comparison is false and nothing throws.
        /// </summary>
        public void AddControllerForStep(WizardWindowDelegate controller, uint step)
        {
            if (controller == null) {
                return;
            }

            if (controller.Wizard != null) {
                throw new Exception("Attempting to register a controller which already belongs to a wizard window");
            }

            if (step > _Controllers?.Count) {
                throw new Exception("Attempting to register a controller for a step which is out of range");
            }
            controller.Wizard = this;
            _Controllers?.Insert((int)step, controller);
        }

        /// <summary>
        /// Null is ignored, a page owned by another window throws, a page not in the list is
        /// ignored, and the current page cannot be removed.
        /// </summary>
        public void RemoveController(WizardWindowDelegate controller)
        {
            if (controller == null) {
                return;
            }

            if (controller.Wizard != null && controller.Wizard != this) {
                throw new Exception("Attempting to unregister a controller which belongs to another wizard window");
            }

            if (!_Controllers?.Contains(controller) == true) {
                return;
            }
            
            if (controller == CurrentController) {
                throw new Exception("Attempting to unregister the current controller");
            }

            controller.Wizard = null;

            _Controllers?.Remove(controller);
            // Only default labels are changed. For example, with pages A, B, C and B current,
            // removing A makes B first, so Previous becomes Cancel; removing C makes B last, so
            // Next becomes Done.
            if (CurrentController is {} currentController) {
                if (_Controllers?.IndexOf(currentController) == 0 && LeftButtonText == L10N.Localize("Previous(Navigation)_UserAction")) {
                    LeftButtonText = L10N.Localize("Cancel_UserAction");
                }

                if (_Controllers?.IndexOf(currentController) == _Controllers?.Count - 1 && RightButtonText == L10N.Localize("Next(Navigation)_UserAction")){
                    RightButtonText = L10N.Localize("Done_UserConfirmation");
                }
            }
        }
        
        /// <summary>
        /// Unlike RemoveController, this does not relabel the buttons, and the step must be below
        /// Count: with 3 pages, step 2 removes the last one and step 3 throws.
        /// </summary>
        public void RemoveControllerForStep(uint step)
        {
            if (_Controllers is null) {
                return;
            }

            if (step >= _Controllers.Count) {
                throw new Exception("Attempting to unregister a controller for a step which is out of range");
            }

            WizardWindowDelegate controller = _Controllers[(int)step];

            if (controller == CurrentController) {
                throw new Exception("Attempting to unregister the current controller");
            }

            controller.Wizard = null;
            _Controllers.Remove(controller);
        }

        /// <summary>
        /// Places the page right after the current one, at the front when no page is current, or as
        /// the only page. For example, with A, B, C and A current, X lands at index 1, giving A, X,
        /// B, C.
        /// </summary>
        public void InsertNextController(WizardWindowDelegate controller, bool makeActive = false)
        {
            if (controller == null) {
                return;
            }

            if (_Controllers?.Count > 0) {
                if (CurrentController is not null) {
                    // A current page missing from the list gives IndexOf -1, so the step becomes
                    // 0.
                    AddControllerForStep(controller, (uint)(_Controllers.IndexOf(CurrentController) + 1));
                } else {
                    AddControllerForStep(controller, 0);
                }
            } else {
                AddController(controller);
            }

            // makeActive navigates straight to the new page, walking Right if it has to be
            // skipped.
            if (makeActive) {
                _SetActiveController(controller, Direction.Right);
            } else if (CurrentController is not null && IsLastController(controller) && RightButtonText == L10N.Localize("Done_UserConfirmation")) {
                // The current page was the last one, so its default Done now leads to the new
                // page and reads Next.
                RightButtonText = L10N.Localize("Next(Navigation)_UserAction");
            }
        }

        public bool IsFirstController(WizardWindowDelegate controller)
        {
            if (controller == null) {
                return false;
            }

            return _Controllers?.IndexOf(controller) == 0;
        }

        /// <summary>
        /// On an empty list (IndexOf -1 and Count - 1 = -1), and after Dispose (both sides null),
        /// this returns true.
        /// </summary>
        public bool IsLastController(WizardWindowDelegate controller)
        {
            if (controller == null) {
                return false;
            }

            return _Controllers?.IndexOf(controller) == _Controllers?.Count - 1;
        }
        
        /// <summary>
        /// Same as pressing Left, including any custom action.
        /// </summary>
        public void Previous()
        {
            LeftButtonAction();
        }
        
        /// <summary>
        /// Same as pressing Right, including any custom action.
        /// </summary>
        public void Next()
        {
            RightButtonAction();
        }

        /// <summary>
        /// The current page resigns (Will, then Did) and is cleared before Completion runs, so
        /// handlers see no active page. The close itself is never cancelled here.
        /// </summary>
        private void _OnClosing(object sender, CancelEventArgs e) {
          if (CurrentController is not null) {
             CurrentController.WillResignActive();
             CurrentController.DidResignActive();
             CurrentController = null;
          }

          _Observer?.RemoveAllNotifications();

          Completion?.Invoke();
        }
        
        /// <summary>
        /// This hides Window.Show with new, so a call made through a Window-typed reference runs
        /// the base method and skips this setup.
        /// </summary>
        public new void Show() {
            WizardWindowDelegate controllerToShow = null;
            if (_Controllers?.Count > 0) {
                controllerToShow = _Controllers[0];
            }

            if (controllerToShow == null) {
                // With no pages, a one-second timer closes the window, and base.Show still runs
                // below, so the window appears briefly.
                DispatcherTimer timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
                timer.Tick += (o, a) => {
                    Close();
                    timer.Stop();
                };
                timer.Start();
            }

            // When a connection is required and the device is not VPN or Remote reachable, the
            // first page is held back and the window shows its connecting state. Left stays usable
            // because LeftButtonAction closes the window when no page is current.
            if (_RequiresConnection && Device is not null && Device.reachabilityStatus() != Device.ReachabilityStatus.VPN && Device.reachabilityStatus() != Device.ReachabilityStatus.Remote) {
                controllerToShow = null;
                _Connecting = true;
                    
                LeftButtonEnabled = true;
                LeftButtonVisible = true;
                    
                RightButtonEnabled = false;
                RightButtonVisible = false;
                _DefaultTitle = L10N.Localize("ConnectDeviceX_Title", "devicename", Device.name());

                if (iOSDevice is not null) {
                    // The refresh can raise a device notification, and _DeviceNotification checks
                    // reachability again when that notification arrives.
                    iOSDevice.refreshDeviceInfosASync(false, false);
                }
                _UpdateDeviceInfo();
            }

            if (controllerToShow is not null) {
              _SetActiveController(controllerToShow, Direction.Right);
              // Every page skipped: the walk has closed the window, which cannot be shown now.
              if (CurrentController is null) {
                return;
              }
            }

            base.Show();
        }
        
        /// <summary>
        /// Returns Cancel when there are no pages, no current page, or the current page is first;
        /// otherwise it returns Previous.
        /// </summary>
        public string PreviousButtonTitle()
        {
            if (_Controllers?.Count == 0 || CurrentController == null) {
                return L10N.Localize("Cancel_UserAction");
            }

            if (_Controllers?.IndexOf(CurrentController) == 0) {
                return L10N.Localize("Cancel_UserAction");
            }

            return L10N.Localize("Previous(Navigation)_UserAction");
        }

        /// <summary>
        /// Returns Done when there are no pages, no current page, or the current page is last;
        /// otherwise it returns Next.
        /// </summary>
        public string NextButtonTitle()
        {
            if (_Controllers is null || _Controllers.Count == 0) {
                return L10N.Localize("Done_UserConfirmation");
            }

            if (CurrentController == null || _Controllers.IndexOf(CurrentController) == _Controllers.Count - 1) {
                return L10N.Localize("Done_UserConfirmation");
            }

            return L10N.Localize("Next(Navigation)_UserAction");
        }

        /// <summary>
        /// Works like NextButtonTitle, but returns the caller's action text when the following page
        /// is a progress page. For example, with pages [Choose, Progress] and Choose current, index
        /// 0 &lt; 1 and page 1 is a progress page, so action is returned.
        /// </summary>
        public string NextButtonTitleWithPossibleAction(string action)
        {
            if (_Controllers is null || _Controllers.Count == 0) {
                return L10N.Localize("Done_UserConfirmation");
            }

            if (CurrentController == null || _Controllers.IndexOf(CurrentController) == _Controllers.Count - 1) {
                return L10N.Localize("Done_UserConfirmation");
            }

            if (_Controllers.IndexOf(CurrentController) < _Controllers.Count - 1 && _Controllers[_Controllers.IndexOf(CurrentController) + 1] is WizardWindowProgressViewController) {
                return action;
            }

            return L10N.Localize("Next(Navigation)_UserAction");
        }

        public void ProcessScreenData(ScreenData data)
        {
            if (data is null || data.screenName() == null) {
                return;
            }

            // Data with no device, or with an empty uid, is dropped unless its screen name is
            // buyScreen.
            if (data.device() == null || data.device()?.unsafePointer()?.uid().Length == 0) {
                if (data.screenName() != "buyScreen") {
                    return;
                }
            }

            Type controllerToBeCreated = null;

            // Maps the screen name to a page type; names not listed here end processing.
            if (data.screenName() == "genericScreen" || data.screenName() == "temporaryGenericScreen") {
                controllerToBeCreated = typeof(WizardWindowGenericScreenViewController);
            } else if (data.screenName() == "changeBackupLocationScreen") {
            } else if (data.screenName() == "installScreen") {
                controllerToBeCreated = typeof(Reinstall.ReinstallWizardChooseSystemViewController);
            } else {
                return;
            }

            // Looks for an existing page of the same type. The first one that is not a screen-data
            // page ends processing without changes.
            if (_Controllers is not null) {
                foreach(WizardWindowDelegate controller in _Controllers) {
                    if (controller.GetType() != controllerToBeCreated) {
                        continue;
                    }
                    if (controller is not WizardWindowScreenDataController screenDataController) {
                        return;
                    }
                    // When the page's data belongs to a pairing device and the new data does not,
                    // a matching udid means it is the same device; the data is replaced.
                    if (screenDataController.ScreenData is not null && screenDataController.ScreenData.device() is not null && TypeHelper.isiOSPairingDevice(screenDataController.ScreenData.device().unsafePointer()) && !TypeHelper.isiOSPairingDevice(data.device().unsafePointer()))
                    {
                        if (screenDataController.ScreenData.device().unsafePointer()?.udid() == data.device().unsafePointer()?.udid())
                        {
                            // If the window's own Device is that pairing device, it is switched to
                            // the new device object, which reruns the DeviceProperty callback and
                            // refreshes the header.
                            if (Device is not null && TypeHelper.isiOSPairingDevice(Device)) {
                                if (Device.udid() == data.device().unsafePointer()?.udid()) {
                                    Device = data.device().unsafePointer();
                                    _UpdateDeviceInfo();
                                }
                            }

                            screenDataController.ScreenData = data;
                            return;
                        }
                    }
                    
                    // Otherwise a page whose data has the same uid simply takes the new data;
                    // pages with other devices are passed over.
                    if (screenDataController.ScreenData?.device() != null) {
                        if (screenDataController.ScreenData.device().unsafePointer()?.uid() == data.device().unsafePointer()?.uid()) {
                            screenDataController.ScreenData = data;
                            return;
                        }
                    }
                }
            }

            if (controllerToBeCreated != null) {
                // With no matching page, a new one is built with Activator.CreateInstance, which
                // needs a public parameterless constructor.
                if (Activator.CreateInstance(controllerToBeCreated) is WizardWindowDelegate controller) {
                    if (controller is WizardWindowScreenDataController screenDataController) {
                        screenDataController.ScreenData = data;
                    }

                    // With pages present, the new page goes right after the current one and is
                    // shown immediately when the data asks for it; otherwise it is only appended,
                    // for Show to pick up.
                    if (_Controllers?.Count > 0) {
                        InsertNextController(controller, data.showImmediately());
                    } else {
                        AddController(controller);
                    }
                }
            }
        }

        private void _DeviceNotification(Notification notification)
        {
            if (notification is null) {
                return;
            }
        
            // Operation-in-progress notifications only refresh the header.
            if (notification.Name == LegacyOperation.NotificationOperationInProgress) {
                _UpdateDeviceInfo();
                return;
            }

            // The device comes from Sender, or from the notification's info dictionary under the
            // device key; without one, or without a window Device, the notification is ignored.
            Device notificationDevice = notification.Sender as Device;
            if (notificationDevice is null && notification.Infos.ContainsKey(DeviceManager.NotificationInfoKeyDevice)) {
                notificationDevice = notification.Infos[DeviceManager.NotificationInfoKeyDevice] as Device;
            }

            if (notificationDevice is null || Device is null) {
                return;
            }

            // The header refreshes only for the window's own device, matched by uid.
            if (notificationDevice.uid() == Device.uid()) {
                _UpdateDeviceInfo();
            }

            // This check runs for any device notification but reads the window Device's
            // reachability. Once it is VPN or Remote, the connecting state ends and the first page
            // starts.
            if (_RequiresConnection && CurrentController == null) {
                if (_Controllers?.Count > 0) {
                    if (Device.reachabilityStatus() == Device.ReachabilityStatus.VPN || Device.reachabilityStatus() == Device.ReachabilityStatus.Remote) {
                        _RequiresConnection = false;
                        _DefaultTitle = null;
                        _Connecting = false;
                        _SetActiveController(_Controllers[0], Direction.Right);
                    }
                }
            }
        }

        /// <summary>
        /// Walks past pages whose ShouldBeSkipped is true. For example, with A, B(skipped), C,
        /// moving Right to B shows C. Walking past the last page (Right) or the first page (Left)
        /// closes the window and activates nothing. A page missing from a non-empty list ends the
        /// walk and is shown as it is.
        /// </summary>
        private void _SetActiveController(WizardWindowDelegate controller, Direction direction)
        {
            while (_Controllers is not null && controller.ShouldBeSkipped()) {
                int controllerIndex = _Controllers.IndexOf(controller);
                if ( direction == Direction.Right) {
                    if (controllerIndex != -1 && _Controllers.Count > 0 && controllerIndex < _Controllers.Count - 1) {
                        controller = _Controllers[controllerIndex + 1];
                    } else if (controllerIndex == _Controllers.Count - 1) {
                        Close();
                        return;
                    } else {
                        break;
                    }
                } else {
                    if (controllerIndex != -1 && controllerIndex > 0) {
                        controller = _Controllers[controllerIndex - 1];
                    } else if (controllerIndex == 0) {
                        Close();
                        return;
                    } else {
                        break;
                    }
                }
            }

            WizardWindowDelegate controllerPrevious = CurrentController;

            if (controllerPrevious is WizardWindowGenericScreenViewController) {
                direction = Direction.Right;
            }

            // Lifecycle order: new page WillBecomeActive, old page WillResignActive, navigation
            // and button reset, old page DidResignActive, new page DidBecomeActive. Because of
            // this order, a page can override the button defaults in DidBecomeActive.
            controller.WillBecomeActive();
            controllerPrevious?.WillResignActive();

            _Frame.Navigate(controller);
            // Drops the frame's back entry when one exists, so the frame keeps no earlier pages of
            // its own; backward moves come from _Controllers.
            if (_Frame.CanGoBack) {
                _Frame.RemoveBackEntry();
            }

            CurrentController = controller;
            LeftButtonEnabled = true;
            LeftButtonVisible = true;
            LeftButtonText = PreviousButtonTitle();
            LeftButtonCustomAction = null;
            RightButtonEnabled = true;
            RightButtonVisible = true;
            RightButtonText = NextButtonTitle();
            RightButtonCustomAction = null;

            controllerPrevious?.DidResignActive();
            controller.DidBecomeActive();

            _UpdateDeviceInfo();
        }

        /// <summary>
        /// Header sources in order: the device in a screen-data page's data, then a progress page's
        /// operation device when it differs from the window Device, then the window Device,
        /// otherwise empty values. The device menu is visible only for an unpaired iOS device taken
        /// from screen data.
        /// </summary>
        protected virtual void _UpdateDeviceInfo() {
            _DeviceMenu.Visibility = Visibility.Hidden;

            // This branch sets name and description but leaves the image as it was.
            if (CurrentController is WizardWindowScreenDataController { ScreenData: not null } screenDataController) {
                var device = screenDataController.ScreenData?.device()?.unsafePointer();
                if (device is not null) {
                    _DeviceName = device.displayName();
                    _DeviceDescription = device.description();

                    if (device.type() == Device.Type.iOS) {
                        iOSDevice screenIOSDevice = device.ConvertToType<iOSDevice>();
                        if (screenIOSDevice is not null && !screenIOSDevice.isPaired()) {
                            _DeviceMenu.Visibility = Visibility.Visible;
                        }
                    }
                    return;
                }
                // A screen-data page whose data has no device clears the header.
                _DeviceImage = null;
                _DeviceName = "";
                _DeviceDescription = "";
            } else {
                if (CurrentController is WizardWindowProgressViewController { OperationDevice: { } operationDevice }) {
                    if (Device?.uid() != operationDevice.uid()) {
                        _DeviceName = operationDevice.displayName();
                        _DeviceDescription = operationDevice.description();
                        // A model icon fills in at once when there is no image yet; the
                        // asynchronous icon callback replaces it later, with Dispatcher passed in
                        // for that callback.
                        if (_DeviceImage is null) {
                            _DeviceImage = DeviceIcon.ModelIcon(operationDevice);
                        }
                        DeviceIcon.Icon(operationDevice, Dispatcher, (ImageSource image) => {
                            _DeviceImage = image;
                        });
                        return;
                    }
                }
                if (Device is not null) {
                    _DeviceName = Device.displayName();
                    if (_DeviceImage is null) {
                        _DeviceImage = DeviceIcon.ModelIcon(Device);
                    }
                    DeviceIcon.Icon(Device, Dispatcher, (ImageSource image) => {
                        _DeviceImage = image;
                    });

                    // For a known kind with an OS version, a description "D" and version "V" give
                    // "D - iOS V".
                    if (Device.kind() != Device.Kind.Unknown && Device.osVersion() != null) {
                        _DeviceDescription = Device.description() + " - iOS " + Device.osVersion().getString();
                    } else {
                        _DeviceDescription = Device.description();
                    }

                } else {
                    _DeviceImage = null;
                    _DeviceName = "";
                    _DeviceDescription = "";
                }
            }
        }

        /// <summary>
        /// Opens the current page's help address, or the fixed fallback when there is no page or it
        /// returns null or an empty string.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            string url = CurrentController?.HelpURL();
            if (url is null || url.Length == 0) {
                url = "https://help.example/guides?utm_medium=app";
            }

            NORSANEX.Helpers.URL.OpenInBrowser(url);
        }

        /// <summary>
        /// Routed-event overload that forwards to the parameterless method.
        /// </summary>
        void LeftButtonAction(object sender, RoutedEventArgs e) {
            LeftButtonAction();
        }

        /// <summary>
        /// With no current page (for example while connecting), the window closes.
        /// </summary>
        void LeftButtonAction() {
            WizardWindowDelegate controller = CurrentController;
            if (controller is null) {
                Close();
                return;
            }

            // The action is cleared before it runs so it can install a replacement. It is restored
            // only if it set none and the same page is still current; navigating away inside the
            // action leaves it cleared.
            if (LeftButtonCustomAction is not null) {
                var action = LeftButtonCustomAction;
                LeftButtonCustomAction = null;
                action.Invoke();
                if (LeftButtonCustomAction is null && CurrentController == controller) {
                    LeftButtonCustomAction = action;
                }
                return;
            }

            var index = _Controllers?.IndexOf(controller);
            // Moves to the previous page, possibly skipping leftwards; on the first page, the page
            // resigns and the window closes.
            if (index is not null && index > 0) {
                _SetActiveController(_Controllers[(int)index - 1], Direction.Left);
            } else {
                CurrentController?.WillResignActive();
                CurrentController?.DidResignActive();
                CurrentController = null;
                Close();
            }
        }

        /// <summary>
        /// Routed-event overload that forwards to the parameterless method.
        /// </summary>
        private void RightButtonAction(object sender, RoutedEventArgs e) {
            RightButtonAction();
        }

        /// <summary>
        /// Unlike Left, pressing Right with no current page does nothing.
        /// </summary>
        void RightButtonAction() {
            WizardWindowDelegate controller = CurrentController;

            if (controller is null) {
                return;
            }

            // Uses the same clear, invoke and conditional restore as the Left custom action.
            if (RightButtonCustomAction is not null) {
                var action = RightButtonCustomAction;
                RightButtonCustomAction = null;
                action.Invoke();
                if (RightButtonCustomAction is null && controller == CurrentController) {
                    RightButtonCustomAction = action;
                }
                return;
            }

            var index = _Controllers?.IndexOf(controller);
            if (index is not null) {
                // On the last page, the page resigns and the window closes. Otherwise the next
                // page is activated and may be skipped; a current page missing from the list
                // (index -1) leads to page 0.
                if (index == _Controllers.Count - 1) {
                    CurrentController.WillResignActive();
                    CurrentController.DidResignActive();
                    CurrentController = null;
                    Close();
                } else {
                    _SetActiveController(_Controllers[(int)index + 1], Direction.Right);
                }
            }
        }

        /// <summary>
        /// Overrides the header. The next _UpdateDeviceInfo, on any activation or device
        /// notification, rewrites name and description, but _CustomImage stays set.
        /// </summary>
        public void SetAccessoryInfo(ImageSource image, string title, string description)
        {
            _CustomImage = image;
            _DeviceName = title;
            _DeviceDescription = description;
        }

        private void EnterRecovery_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // Sends the asynchronous recovery-mode request only when there is an iOSDevice.
            if (iOSDevice is not null) {
                iOSDevice.enterInRecoveryModeASync();
            }
        }

        /// <summary>
        /// Acts only when the menu's first item is a MenuItem; otherwise it returns without
        /// changes.
        /// </summary>
        private void _DeviceMenu_Opened(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            ContextMenu menu = sender as ContextMenu;
            if (menu is null || menu.Items.Count == 0) {
                return;
            }

            if (menu.Items[0] is not MenuItem entermenu) {
                return;
            }

            // The first menu entry is enabled only for a device (not a computer, server, simulator or backup).
            entermenu.IsEnabled = false;

            // With no iOSDevice the entry stays disabled, because it was turned off above.
            if (iOSDevice is null)
            {
                return;
            }

            entermenu.IsEnabled = iOSDevice.kind() == Device.Kind.Device_Unknown;
        }
    }
}
