// Stand-in for the NORSANEX device toolkit: base objects, handles and the toolkit thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using NORSANEX.Notifications;

namespace NORSANEX
{
    public class CoreObject
    {
        public T ConvertToType<T>() where T : class => this as T;
    }

    /// <summary>
    /// A handle returned by toolkit calls; unsafePointer() opens it (null when it holds nothing).
    /// </summary>
    public class SafePointer<T> where T : class
    {
        readonly T Value;

        public SafePointer(T value) { Value = value; }

        public T unsafePointer() => Value;
    }

    public class Device_SafePointer : SafePointer<Device>
    {
        public Device_SafePointer(Device device) : base(device) { }

        public static explicit operator Device_SafePointer(Device device) => new Device_SafePointer(device);
    }

    public class iOSDevice_ObjectVector : List<iOSDevice>
    {
        public iOSDevice_ObjectVector(IEnumerable<iOSDevice> devices) : base(devices) { }
    }

    public class StringObject : CoreObject
    {
        readonly string Value;

        public StringObject(string value) { Value = value; }

        public string copy() => Value;

        public static explicit operator string(StringObject value) => value?.Value;
    }

    public class String_String_Pair
    {
        public String_String_Pair(string first, string second)
        {
            this.first = first;
            this.second = second;
        }

        public string first { get; }
        public string second { get; }
    }

    public class String_String_Map : Dictionary<string, string> { }

    /// <summary>
    /// The toolkit's own thread: every notification and callback is delivered from it, one after
    /// the other, never from the caller's thread.
    /// </summary>
    static class ToolKitThread
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        static ToolKitThread()
        {
            new Thread(() =>
            {
                foreach (var action in Queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("NORSANEX: " + e);
                    }
                }
            }) { IsBackground = true, Name = "NORSANEX toolkit" }.Start();
        }

        public static void Run(Action action) => Queue.Add(action);

        public static void Post(string name, object sender, NotificationInfos infos = null) => Run(() => Observer.Post(name, sender, infos));

        static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public static void After(int milliseconds, Action action)
        {
            Timer timer = null;
            lock (Timers)
            {
                timer = new Timer(_ =>
                {
                    lock (Timers)
                    {
                        Timers.Remove(timer);
                    }
                    timer.Dispose();
                    Run(action);
                }, null, Timeout.Infinite, Timeout.Infinite);
                Timers.Add(timer);
                timer.Change(milliseconds, Timeout.Infinite);
            }
        }
    }
}

namespace NORSANEXToolKitNET
{
    /// <summary>
    /// The assembly's own namespace; the program imports it.
    /// </summary>
    public static class ToolKitAssembly
    {
        public const string Description = "Stand-in for the NORSANEX device toolkit";
    }
}
