/*
 * Turns user-interaction notifications from the toolkit into UI. Dialog data is shown at once,
 * either as a sticky notification or as a modal alert. Screen and hint data are queued until a
 * delegate can take them, in two maps keyed by device id and then by URL scheme, with "*" as the
 * wildcard for either. A newer item for the same pair replaces the older one. ProcessPendingData
 * runs when data arrives and whenever the delegate changes: it delivers matching screen data at
 * once, delivers the hint half a second later, and removes what it delivered.
 */
using NORSANEX;
using NORSANEX.Notifications;
using CydaTra.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CydaTra.UserInteraction
{
    public class UserInteractionManager
    {
        /// <summary>
        /// One instance, created on first use; Lazy's default mode makes that creation thread-safe.
        /// </summary>
        public static UserInteractionManager Instance { get { return LazyInstance.Value; } }

        public event EventHandler WillShowAlertBox;
        public event EventHandler DidShowAlertBox;

        private static readonly Lazy<UserInteractionManager> LazyInstance
                          = new Lazy<UserInteractionManager>(
                                      () => { return new UserInteractionManager(); }
                                );

        /// <summary>
        /// Serialises toolkit notifications: each one holds this lock until its dispatcher work,
        /// including any modal alert, has finished.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// Left null when the constructor's capability check fails, in which case this class
        /// subscribes to no notifications.
        /// </summary>
        private readonly GenericObserver Observer;
        /// <summary>
        /// Device id, then scheme, maps to the latest screen data; HintData below has the same
        /// layout.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ScreenData>> ScreenData
                                                        = new Dictionary<string, Dictionary<string, NORSANEX.ScreenData>>();
        private readonly Dictionary<string, Dictionary<string, HintData>> HintData
                                                        = new Dictionary<string, Dictionary<string, NORSANEX.HintData>>();

        protected UserInteractionManager()
        {
            if (iTunes.Instance.CanUseCoreFoundation())
            {
                Observer = new GenericObserver(HandleToolKitNotification,
                                                        new string[] { DialogBoxData.NotificationUserInteraction,
                                                                        NORSANEX.ScreenData.NotificationUserInteraction,
                                                                        NORSANEX.HintData.NotificationUserInteraction });
            }
        }

        private IUserInteractionManagerDelegate DelegateObject;
        public IUserInteractionManagerDelegate Delegate
        {
            get
            {
                return DelegateObject;
            }
            set
            {
                // Setting the delegate, even to null, starts a pass over queued data; with no
                // delegate the pass returns early and the data stays queued.
                DelegateObject = value;
                ProcessPendingData();
            }
        }

        public static void PostHintDataWithMessage(string message, Device device, string scheme, bool persistent = false)
        {
            // Posts the hint on a new thread, so the caller does not wait for the toolkit call.
            new Thread(() =>
            {
                NORSANEX.HintData.showHint(message, persistent, (Device_SafePointer)device, scheme);
            }).Start();
        }

        private void HandleToolKitNotification(Notification notification)
        {
            // Started From ToolKit Thread
            string notificationName;
            lock (Lock)
            {
                notificationName = notification.Name;

                // Invoke is synchronous, so the toolkit thread stays blocked, still holding Lock,
                // until the handlers return.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // If the data is an alert box data and can be sent as a notification, send it immediately
                    // User may be using another software
                    if (notificationName == DialogBoxData.NotificationUserInteraction)
                        HandleNotificationForDialogBoxData(notification);

                    // Screen/hint data is queued even without a delegate; it is shown once a
                    // delegate is set
                    if (notificationName == NORSANEX.ScreenData.NotificationUserInteraction)
                        HandleNotificationForScreenData(notification);
                    else if (notificationName == NORSANEX.HintData.NotificationUserInteraction)
                        HandleNotificationForHintData(notification);
                });
            }
        }


        private void HandleNotificationForDialogBoxData(Notification notification)
        {
            var dialogBoxData = notification.Infos.ValueOrNull(NORSANEX.DialogBoxData.NotificationInfoKeyDialogBoxData) as NORSANEX.DialogBoxData;
            if (dialogBoxData == null)
                return;

            notification.Infos.TryGetValue(NORSANEX.DialogBoxData.NotificationInfoKeySender, out var deviceSafePointer);
            // When the data is shown as a notification, a callback that reruns this handler for
            // the same notification is handed over and no alert is shown here; otherwise a modal
            // alert follows.
            if (StickyNotificationViewController.ShowDialogBoxDataAsNotification(dialogBoxData, deviceSafePointer, () => { HandleNotificationForDialogBoxData(notification); }))
                return;
            var alert = new InteractionAlert(dialogBoxData);
            alert.Show(WillShowAlertBox, DidShowAlertBox);
        }

        private void HandleNotificationForScreenData(Notification notification)
        {
            // Screen data arrives as the notification's sender, not through its info map.
            var data = notification.Sender as ScreenData;
            if (data == null)
                return;

            // A missing device falls back to the "*" id, and an empty scheme falls back to "*".
            var deviceID = data.device().unsafePointer()?.uid() ?? "*";
            var scheme = string.IsNullOrEmpty(data.scheme()) ? "*" : data.scheme();

            // Screens with these names are stored under the wildcard device and scheme, so they
            // match whatever device and location the delegate reports.
            if (data.screenName() != null && (data.screenName() == "genericScreen" ||
                                              data.screenName() == "cydaTra" ||
                                              data.screenName() == "temporaryGenericScreen" ||
                                              data.screenName() == "changeBackupLocationScreen" ||
                                              data.screenName() == "buyScreen" ||
                                              data.screenName() == "installScreen" ||
                                              data.screenName() == "initialBackupScreen" ||
                                              data.screenName() == "removeGenericScreen"))

            {
                deviceID = "*";
                scheme = "*";
            }

            if (!ScreenData.ContainsKey(deviceID))
                ScreenData[deviceID] = new Dictionary<string, NORSANEX.ScreenData>();
            // Replaces any earlier screen data stored for the same device and scheme.
            ScreenData[deviceID][scheme] = data;

            ProcessPendingData();
        }

        private void HandleNotificationForHintData(Notification notification)
        {
            var data = notification.Infos.ValueOrNull(NORSANEX.HintData.NotificationInfoKeyHintData) as NORSANEX.HintData;
            if (data == null)
                return;

            var device = notification.Infos.ValueOrNull(NORSANEX.HintData.NotificationInfoKeyDevice) as Device;
            var deviceID = device?.uid() ?? "*";
            // A missing scheme entry falls back to "*".
            var scheme = (notification.Infos.ValueOrNull(NORSANEX.HintData.NotificationInfoKeyScheme) as StringObject)?.copy() ?? "*";
            if (!HintData.ContainsKey(deviceID))
                HintData[deviceID] = new Dictionary<string, NORSANEX.HintData>();
            HintData[deviceID][scheme] = data;

            ProcessPendingData();
        }

        public void ProcessPendingData()
        {
            // BeginInvoke queues the pass and returns at once; the delegate lookups run later, so
            // they see whatever delegate is set at that time.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var scheme = DelegateScheme();
                if (scheme == null)
                    return;

                var deviceID = DelegateDeviceID();
                if (deviceID == null)
                    return;

                ProcessPendingData<ScreenData>(deviceID, scheme, ScreenData, (o) =>
                {
                    DelegateObject?.ShowScreenData(o);
                });


                // Each pass creates its own one-shot timer that stops on its first tick, so hints
                // are checked once, 500 ms after screen data was delivered.
                var timer = new DispatcherTimer();
                timer.Tick +=
                    (object o, EventArgs a) =>
                    {
                        timer.Stop();
                        // Give the Main Window a bit of time to appear before showing the hint.
                        ProcessPendingData<HintData>(deviceID, scheme,
                            HintData, (data) =>
                            {
                                DelegateObject?.ShowHintData(data);
                            });
                    };
                timer.Interval = TimeSpan.FromMilliseconds(500.0);
                timer.Start();
            }));
        }

        /// <summary>
        /// Tries the device's own map first, and the "*" map only if the device has no map at all;
        /// inside the chosen map it tries the exact scheme, then "*". Example: with data only under
        /// "*"/"https", device "abc" with scheme "https" falls back to the "*" map and finds it. If
        /// "abc" has a map holding only "ftp", the "*" map is never tried and nothing is delivered.
        /// </summary>
        private void ProcessPendingData<T>(string deviceID, string scheme,
                                                Dictionary<string, Dictionary<string, T>> source,
                                                Action<T> delegateCallback) where T : class
        {
            var map = source.ValueOrNull(deviceID);
            var deviceIDForRemoval = deviceID;

            if (map == null)
            {
                map = source.ValueOrNull("*");
                deviceIDForRemoval = "*";
            }
            if (map == null)
                return;
            var data = map.ValueOrNull(scheme);
            if (data == null)
            {
                scheme = "*";
                data = map.ValueOrNull(scheme);
            }

            if (data != null)
            {
                delegateCallback?.Invoke(data);
                // scheme now holds the key actually found, so exactly the delivered entry is
                // removed; an emptied device map is dropped, so later lookups for that device fall
                // back to "*".
                map.Remove(scheme);
                if (map.Count == 0)
                    source.Remove(deviceIDForRemoval);
            }
        }

        private string DelegateDeviceID()
        {
            var delegateObject = DelegateObject;
            if (delegateObject == null)
                return null;

            var deviceID = delegateObject.DeviceID;
            if (!string.IsNullOrEmpty(deviceID))
                return deviceID;

            // A delegate without a device id is treated as the wildcard device.
            return "*";
        }

        private string DelegateScheme()
        {
            var delegateObject = DelegateObject;
            if (delegateObject == null)
                return null;

            var scheme = delegateObject.LocationScheme;
            if (string.IsNullOrEmpty(scheme))
                return "*";

            if (scheme != null && scheme.IndexOf("://") >= 0)
                return scheme.Substring(0, scheme.IndexOf("://"));

            return scheme;
        }
    }
}
