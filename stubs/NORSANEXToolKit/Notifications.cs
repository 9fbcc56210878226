// Stand-in for the NORSANEX device toolkit: its notification centre and observers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORSANEX.Notifications
{
    /// <summary>
    /// A notification posted by the toolkit: a name, the object that posted it and its infos.
    /// </summary>
    public class Notification
    {
        public Notification(string name, object sender, NotificationInfos infos)
        {
            Name = name;
            Sender = sender;
            Infos = infos ?? new NotificationInfos();
        }

        public string Name { get; }
        public object Sender { get; }
        public NotificationInfos Infos { get; }
    }

    public class NotificationInfos : Dictionary<string, CoreObject>
    {
        public CoreObject ValueOrNull(string key) => TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// Receives the notifications posted under the names it is registered for, until it is
    /// disposed or its names are removed.
    /// </summary>
    public class Observer : IDisposable
    {
        static readonly Dictionary<string, List<Observer>> Registered = new Dictionary<string, List<Observer>>();

        readonly Action<Notification> Callback;

        public Observer(Action<Notification> callback, params string[] names)
        {
            Callback = callback;
            foreach (var name in names ?? new string[0])
            {
                Add(name);
            }
        }

        /// <summary>
        /// Listening for devices starts the device manager, as the toolkit starts its device
        /// listener for its first device observer.
        /// </summary>
        public void Add(string name)
        {
            lock (Registered)
            {
                if (!Registered.TryGetValue(name, out var observers))
                {
                    observers = Registered[name] = new List<Observer>();
                }
                if (!observers.Contains(this))
                {
                    observers.Add(this);
                }
            }
            if (name == DeviceManager.NotificationDeviceAvailable)
            {
                ToolKitThread.Run(() => DeviceManager.getInstance());
            }
        }

        public void RemoveAllNotifications()
        {
            lock (Registered)
            {
                foreach (var observers in Registered.Values)
                {
                    observers.Remove(this);
                }
            }
        }

        public void Dispose()
        {
            RemoveAllNotifications();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Delivers on the calling thread (the toolkit's thread), like the toolkit does.
        /// </summary>
        internal static void Post(string name, object sender, NotificationInfos infos = null)
        {
            List<Observer> observers;
            lock (Registered)
            {
                if (!Registered.TryGetValue(name, out var list))
                {
                    return;
                }
                observers = list.ToList();
            }
            var notification = new Notification(name, sender, infos);
            foreach (var observer in observers)
            {
                try
                {
                    observer.Callback?.Invoke(notification);
                }
                catch (Exception e)
                {
                    Console.WriteLine("NORSANEX: observer of " + name + " failed: " + e.Message);
                }
            }
        }
    }

    public class GenericObserver : Observer
    {
        public GenericObserver(Action<Notification> callback, params string[] names) : base(callback, names) { }
    }
}
