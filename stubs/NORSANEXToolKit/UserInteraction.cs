// Stand-in for the NORSANEX device toolkit: what it asks the user interface to show (notifications,
// dialog boxes, screens, hints) and the device actions it offers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORSANEX.Notifications;

namespace NORSANEX
{
    public class NotificationData : CoreObject
    {
        public enum Type { TypeSystemAlert, TypeSystemNotice, TypeSystemPrompt, TypeSystemError, TypeInternalError }

        public static string NotificationUserInteraction = "NORSANEXNotificationUserNotification";
        public static string NotificationInfoKeyNotificationData = "NORSANEXInfoKeyNotificationData";
        public static string NotificationInfoKeyDevice = "NORSANEXInfoKeyDevice";

        readonly string Text;
        readonly long Time;
        readonly Type Kind;
        readonly bool Silent;

        NotificationData(string text, long time, Type kind, bool silent)
        {
            Text = text;
            Time = time;
            Kind = kind;
            Silent = silent;
        }

        public string text() => Text;
        public long time() => Time;
        public Type type() => Kind;
        public bool silent() => Silent;

        internal static void Post(Device device, Type type, string key, bool silent = false)
        {
            var text = LocalizationManager.Text(key, new Dictionary<string, string> { ["devicename"] = device.displayName() });
            var data = new NotificationData(text, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), type, silent);
            ToolKitThread.Post(NotificationUserInteraction, device, new NotificationInfos
            {
                [NotificationInfoKeyNotificationData] = data,
                [NotificationInfoKeyDevice] = device,
            });
        }
    }

    /// <summary>
    /// A dialog box the toolkit needs answered; the user interface writes the answers back and
    /// calls clickedButton. Button 1 confirms; onAnswered then runs whichever button was clicked.
    /// </summary>
    public class DialogBoxData : CoreObject
    {
        public enum Kind { AlertKind, PromptTextStringKind, PromptTextPasswordKind, PromptNewPasswordKind, PromptChangePasswordKind, PromptTextLoginKind }
        public enum Style { InformationStyle, WarningStyle, CriticalStyle, QuestionStyle }

        public static string NotificationUserInteraction = "NORSANEXNotificationDialogBox";
        public static string NotificationInfoKeyDialogBoxData = "NORSANEXInfoKeyDialogBoxData";
        public static string NotificationInfoKeySender = "NORSANEXInfoKeySender";

        readonly Device Device;
        readonly Kind DialogKind;
        readonly string Title, Message;
        readonly Dictionary<uint, string> Buttons;
        readonly Action<DialogBoxData> OnConfirm;
        Action OnAnswered;
        string Value = "", SecondValue = "", ThirdValue = "";
        bool CheckBox;
        bool Answered, Delivered;
        uint Clicked;

        DialogBoxData(Device device, Kind kind, string title, string message, Dictionary<uint, string> buttons, Action<DialogBoxData> onConfirm)
        {
            Device = device;
            DialogKind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            OnConfirm = onConfirm;
        }

        public Kind kind() => DialogKind;
        public Style style() => DialogKind == Kind.AlertKind ? Style.WarningStyle : Style.QuestionStyle;
        public string title() => Title;
        public string messageText() => Message;
        public string image() => Device?.productType() ?? "";
        public string bezel() => Device?.productType() ?? "";
        public Dictionary<uint, string> buttons() => Buttons;
        public string checkBoxText() => "";
        public string promptTextValue() => Value;
        public void promptTextValue(string value) => Value = value;
        public string promptTextSecondValue() => SecondValue;
        public void promptTextSecondValue(string value) => SecondValue = value;
        public string promptTextThirdValue() => ThirdValue;
        public void promptTextThirdValue(string value) => ThirdValue = value;
        public bool checkBoxValue() => CheckBox;
        public void checkBoxValue(bool value) => CheckBox = value;

        /// <summary>
        /// No longer worth an answer once answered or once its device stopped answering.
        /// </summary>
        public bool canBeAutomaticallyDismissed() => Answered || Device?.reachabilityStatus() == Device.ReachabilityStatus.Unreachable;

        /// <summary>
        /// The answer counts once the dialog is done with: when the posting returns (a modal
        /// dialog writes its values before that) or, for a dialog still shown, at the click.
        /// </summary>
        public void clickedButton(uint button)
        {
            lock (Buttons)
            {
                if (Answered)
                {
                    return;
                }
                Answered = true;
                Clicked = button;
                if (!Delivered)
                {
                    return;
                }
            }
            Apply();
        }

        void Apply()
        {
            ToolKitThread.Run(() =>
            {
                if (Clicked == 1)
                {
                    OnConfirm?.Invoke(this);
                }
                OnAnswered?.Invoke();
            });
        }

        /// <summary>
        /// Posted from a thread of its own, which waits while a modal dialog is shown.
        /// </summary>
        internal static DialogBoxData Post(Device device, Kind kind, string titleKey, string messageKey, string confirmKey, Action<DialogBoxData> onConfirm, Action onAnswered = null)
        {
            var variables = new Dictionary<string, string> { ["devicename"] = device.displayName() };
            var buttons = new Dictionary<uint, string> { [1] = LocalizationManager.Text(confirmKey) };
            if (kind != Kind.AlertKind)
            {
                buttons[0] = LocalizationManager.Text("Cancel_UserAction");
            }
            var data = new DialogBoxData(device, kind, LocalizationManager.Text(titleKey, variables), LocalizationManager.Text(messageKey, variables), buttons, onConfirm) { OnAnswered = onAnswered };
            new Thread(() =>
            {
                Observer.Post(NotificationUserInteraction, device, new NotificationInfos
                {
                    [NotificationInfoKeyDialogBoxData] = data,
                    [NotificationInfoKeySender] = device,
                });
                lock (data.Buttons)
                {
                    data.Delivered = true;
                    if (!data.Answered)
                    {
                        return;
                    }
                }
                data.Apply();
            }) { IsBackground = true, Name = "NORSANEX dialog" }.Start();
            return data;
        }
    }

    public class ScreenData : CoreObject
    {
        public static string NotificationUserInteraction = "NORSANEXNotificationScreen";

        readonly Device Device;
        readonly string ScreenName, Scheme;
        readonly bool ShowImmediately;

        internal ScreenData(Device device, string screenName, string scheme, bool showImmediately)
        {
            Device = device;
            ScreenName = screenName;
            Scheme = scheme;
            ShowImmediately = showImmediately;
        }

        public Device_SafePointer device() => new Device_SafePointer(Device);
        public string screenName() => ScreenName;
        public string scheme() => Scheme;
        public bool showImmediately() => ShowImmediately;

        public override string ToString() => "ScreenData " + ScreenName + " (" + (Device?.uid() ?? "no device") + ", " + Scheme + ")";

        /// <summary>
        /// Asks the user interface to show a screen; the screen data is the notification's sender.
        /// </summary>
        internal static void Post(Device device, string screenName, string scheme, bool showImmediately)
        {
            ToolKitThread.Post(NotificationUserInteraction, new ScreenData(device, screenName, scheme, showImmediately));
        }
    }

    public class HintData : CoreObject
    {
        public static string NotificationUserInteraction = "NORSANEXNotificationHint";
        public static string NotificationInfoKeyHintData = "NORSANEXInfoKeyHintData";
        public static string NotificationInfoKeyDevice = "NORSANEXInfoKeyDevice";
        public static string NotificationInfoKeyScheme = "NORSANEXInfoKeyScheme";

        readonly string Message;

        HintData(string message)
        {
            Message = message;
        }

        public string message() => Message;

        public static void showHint(string message, bool persistent, Device_SafePointer device, string scheme)
        {
            var infos = new NotificationInfos
            {
                [NotificationInfoKeyHintData] = new HintData(message),
                [NotificationInfoKeyScheme] = new StringObject(scheme ?? ""),
            };
            if (device?.unsafePointer() is Device d)
            {
                infos[NotificationInfoKeyDevice] = d;
            }
            ToolKitThread.Post(NotificationUserInteraction, device?.unsafePointer(), infos);
        }
    }

    /// <summary>
    /// An action the toolkit can run on one or several devices.
    /// </summary>
    public class DeviceAction : CoreObject
    {
        readonly string Key, Icon;
        readonly bool Quick, Multiple, Separator, Destructive;
        readonly Action<iOSDevice> Run;

        DeviceAction(string key, string icon, bool quick, bool multiple, bool destructive, Action<iOSDevice> run)
        {
            Key = key;
            Icon = icon;
            Quick = quick;
            Multiple = multiple;
            Destructive = destructive;
            Run = run;
            Separator = run == null;
        }

        static readonly DeviceAction[] All =
        {
            new DeviceAction("Backup_UserAction", "Backup", true, true, false, d => d.backup(0, "", false, VersionedBackupInfo.VersionedBackupReason.Manual).unsafePointer().runASync()),
            new DeviceAction("RefreshDeviceInfo_UserAction", "Refresh", false, true, false, d => d.refreshDeviceInfosASync()),
            new DeviceAction("", "", false, false, false, null),
            new DeviceAction("Sleep_UserAction", "Sleep", false, true, false, d => d.sleepASync()),
            new DeviceAction("Restart_UserAction", "Restart", false, true, false, d => d.restartASync()),
            new DeviceAction("Shutdown_UserAction", "Shutdown", false, true, true, d => d.shutdownASync()),
            new DeviceAction("", "", false, false, false, null),
            new DeviceAction("ForgetDevice_UserAction", "Forget", false, false, true, d => d.forgetASync()),
        };

        public static List<DeviceAction> actions(iOSDevice device) => device.Reachability == Device.ReachabilityStatus.Unreachable ? new List<DeviceAction>() : All.ToList();

        public static List<DeviceAction> quickActions(iOSDevice device) => actions(device).Where(o => o.Quick).ToList();

        public string title() => Separator ? "" : LocalizationManager.Text(Key);
        public string subtitle() => Separator ? "" : LocalizationManager.Text(Key.Replace("_UserAction", "_Info"));
        public string iconName() => Icon.Length > 0 ? Icon + "_Stroke_Template" : "";
        public string colorIconName() => Icon.Length > 0 ? Icon + "_Color" : "";
        public bool isQuickAction() => Quick;
        public bool isAllowedOnMultipleDevices() => Multiple;
        public bool isSeparator() => Separator;
        public bool isDestructive() => Destructive;
        public bool notInTools() => Separator;
        public bool hasBadge() => false;
        public bool matches(string text) => !Separator && (text.Length == 0 || title().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);

        public void executeASync(iOSDevice_ObjectVector devices)
        {
            if (Separator)
            {
                return;
            }
            var targets = Multiple ? devices.ToList() : devices.Take(1).ToList();
            ToolKitThread.Run(() => targets.ForEach(Run));
        }
    }
}
