// Stand-in for the NORSANEX device toolkit: operations (a backup runs on a timer), their callbacks
// and the legacy operation notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORSANEX.Notifications;

namespace NORSANEX
{
    public delegate void OperationCallbackDelegate(IntPtr operation);

    public class OperationProgress
    {
        readonly string Message;
        readonly bool Indeterminate;
        readonly double Fraction;

        internal OperationProgress(string message, bool indeterminate, double fraction)
        {
            Message = message;
            Indeterminate = indeterminate;
            Fraction = fraction;
        }

        public string message() => Message;
        public bool indeterminate() => Indeterminate;
        public double fractionCompleted() => Fraction;
    }

    public class OperationError
    {
        readonly bool Success;

        internal OperationError(bool success) { Success = success; }

        public bool success() => Success;
    }

    public class MimeType
    {
        readonly string Extension;

        internal MimeType(string extension) { Extension = extension; }

        public string extension() => Extension;
    }

    public class InfoValue
    {
        readonly string Value;

        internal InfoValue(string value) { Value = value; }

        public string stringValueOr(string fallback) => Value ?? fallback;
    }

    /// <summary>
    /// A handle on a toolkit operation; every Operation made from the same IntPtr is the same
    /// operation.
    /// </summary>
    public class Operation : CoreObject
    {
        public static string wizardRequestNotificationName = "NORSANEXNotificationOperationWizardRequest";

        internal enum Event { Progress, Cancel, Pause, Resume, Finish }

        internal class State
        {
            public IntPtr Handle;
            public string Message = "";
            public bool Indeterminate = true, Executing, Finished, Started, Cancelled, Success;
            public double Fraction;
            public List<string> Files = new List<string>();
            public string Extension = "";
            public Dictionary<string, string> Infos = new Dictionary<string, string>();
            public LegacyOperation Bridge;
            public Action<Operation> Work;
            public readonly List<(Event Event, OperationCallbackDelegate Callback, int Interval, DateTime Last)> Callbacks = new List<(Event, OperationCallbackDelegate, int, DateTime)>();
        }

        static readonly Dictionary<IntPtr, State> Handles = new Dictionary<IntPtr, State>();
        static int NextHandle;
        internal static readonly List<OperationCallbackDelegate> StartCallbacks = new List<OperationCallbackDelegate>();

        internal readonly State S;

        public Operation(IntPtr handle)
        {
            lock (Handles)
            {
                S = Handles[handle];
            }
        }

        Operation(State state) { S = state; }

        internal static Operation Create(string deviceUID, Action<Operation> work)
        {
            var state = new State { Handle = new IntPtr(Interlocked.Increment(ref NextHandle)), Work = work };
            state.Infos["deviceUID"] = deviceUID;
            lock (Handles)
            {
                Handles[state.Handle] = state;
            }
            return new Operation(state);
        }

        public OperationProgress progress() { lock (S) { return new OperationProgress(S.Message, S.Indeterminate, S.Fraction); } }
        public bool executing() => S.Executing;
        public bool finished() => S.Finished;
        public OperationError error() => new OperationError(S.Success);
        public IList<string> destinationFiles() { lock (S) { return S.Files.ToList(); } }
        public MimeType mimeType() => new MimeType(S.Extension);
        public InfoValue infoForKey(string key) { lock (S) { return new InfoValue(S.Infos.TryGetValue(key, out var value) ? value : null); } }

        /// <summary>
        /// Starts the operation on the toolkit thread; a second call does nothing.
        /// </summary>
        public void runASync()
        {
            lock (S)
            {
                if (S.Started)
                {
                    return;
                }
                S.Started = true;
                S.Executing = true;
            }
            ToolKitThread.Run(() =>
            {
                List<OperationCallbackDelegate> callbacks;
                lock (StartCallbacks)
                {
                    callbacks = StartCallbacks.ToList();
                }
                callbacks.ForEach(o => o(S.Handle));
                S.Bridge?.Post(LegacyOperation.NotificationOperationStarted);
                S.Work(this);
            });
        }

        public void cancel()
        {
            lock (S)
            {
                if (!S.Executing || S.Cancelled)
                {
                    return;
                }
                S.Cancelled = true;
            }
            ToolKitThread.Run(() => Fire(Event.Cancel));
        }

        internal bool IsCancelled => S.Cancelled;

        internal void Update(string message, bool indeterminate, double fraction)
        {
            lock (S)
            {
                S.Message = message;
                S.Indeterminate = indeterminate;
                S.Fraction = fraction;
            }
            if (S.Bridge != null)
            {
                S.Bridge.Message = message;
                S.Bridge.Progress = fraction;
                S.Bridge.Post(LegacyOperation.NotificationOperationInProgress);
            }
            Fire(Event.Progress);
        }

        internal void Finish(string message, bool success)
        {
            lock (S)
            {
                S.Message = message;
                S.Indeterminate = false;
                S.Fraction = success ? 1 : S.Fraction;
                S.Success = success;
                S.Executing = false;
                S.Finished = true;
            }
            Fire(Event.Finish);
            if (S.Bridge != null)
            {
                S.Bridge.Message = message;
                S.Bridge.OperationStatus = success ? LegacyOperation.Status.Finished : LegacyOperation.Status.Cancelled;
                S.Bridge.DestinationFilenames = destinationFiles().ToArray();
                S.Bridge.Post(LegacyOperation.NotificationOperationEnded);
            }
        }

        /// <summary>
        /// Calls the callbacks registered for the event; a progress callback at most once per its
        /// interval (in milliseconds).
        /// </summary>
        void Fire(Event e)
        {
            var now = DateTime.Now;
            var callbacks = new List<OperationCallbackDelegate>();
            lock (S)
            {
                for (int i = 0; i < S.Callbacks.Count; i++)
                {
                    var c = S.Callbacks[i];
                    if (c.Event != e || (e == Event.Progress && (now - c.Last).TotalMilliseconds < c.Interval))
                    {
                        continue;
                    }
                    S.Callbacks[i] = (c.Event, c.Callback, c.Interval, now);
                    callbacks.Add(c.Callback);
                }
            }
            callbacks.ForEach(o => o(S.Handle));
        }

        internal static Operation Backup(iOSDevice device, string path, VersionedBackupInfo.VersionedBackupReason reason)
        {
            var operation = Create(device.uid(), o => BackupRun.Start(o, device, path, reason));
            operation.S.Infos["destinationPath"] = path;
            operation.S.Bridge = new LegacyOperation(device.uid(), LegacyOperation.Type.Backup) { Title = LocalizationManager.Text("Backup_UserAction") };
            return operation;
        }
    }

    public static class OperationCallbacks
    {
        public static void onStart(OperationCallbackDelegate callback)
        {
            lock (Operation.StartCallbacks)
            {
                Operation.StartCallbacks.Add(callback);
            }
        }

        public static void onProgress(Operation operation, OperationCallbackDelegate callback, int interval = 0) => Add(operation, Operation.Event.Progress, callback, interval);
        public static void onCancel(Operation operation, OperationCallbackDelegate callback, int interval = 0) => Add(operation, Operation.Event.Cancel, callback, interval);
        public static void onPause(Operation operation, OperationCallbackDelegate callback, int interval = 0) => Add(operation, Operation.Event.Pause, callback, interval);
        public static void onResume(Operation operation, OperationCallbackDelegate callback, int interval = 0) => Add(operation, Operation.Event.Resume, callback, interval);
        public static void onFinish(Operation operation, OperationCallbackDelegate callback, int interval = 0) => Add(operation, Operation.Event.Finish, callback, interval);

        static void Add(Operation operation, Operation.Event e, OperationCallbackDelegate callback, int interval)
        {
            lock (operation.S)
            {
                operation.S.Callbacks.Add((e, callback, interval, DateTime.MinValue));
            }
        }
    }

    /// <summary>
    /// The older operation kind, reported through notifications only.
    /// </summary>
    public class LegacyOperation : CoreObject
    {
        public enum Type { None, Backup, Restore, Transfer }
        public enum Status { Running, Finished, Cancelled }

        public static string NotificationOperationStarted = "NORSANEXNotificationOperationStarted";
        public static string NotificationOperationEnded = "NORSANEXNotificationOperationEnded";
        public static string NotificationOperationPaused = "NORSANEXNotificationOperationPaused";
        public static string NotificationOperationResumed = "NORSANEXNotificationOperationResumed";
        public static string NotificationOperationInProgress = "NORSANEXNotificationOperationInProgress";
        public static string NotificationOperationShowWizard = "NORSANEXNotificationOperationShowWizard";
        public static string NotificationInfoKeyOperation = "NORSANEXInfoKeyOperation";

        readonly string DeviceUID;

        internal LegacyOperation(string deviceUID, Type type)
        {
            DeviceUID = deviceUID;
            OperationType = type;
        }

        public string deviceUID() => DeviceUID;

        public Type OperationType { get; }
        public Status OperationStatus { get; internal set; } = Status.Running;
        public string Title { get; internal set; } = "";
        public string Message { get; internal set; } = "";
        public double Progress { get; internal set; }
        public string IconPath { get; internal set; } = "";
        public string[] DestinationFilenames { get; internal set; } = new string[0];
        public string DestinationFileType { get; internal set; } = "";

        internal void Post(string name)
        {
            var device = DeviceManager.getInstance().DeviceForUID(DeviceUID);
            var infos = new NotificationInfos { [NotificationInfoKeyOperation] = this };
            if (device != null)
            {
                infos[DeviceManager.NotificationInfoKeyDevice] = device;
            }
            Observer.Post(name, this, infos);
        }
    }
}
