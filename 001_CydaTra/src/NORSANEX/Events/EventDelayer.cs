using System;
using System.Windows.Threading;

namespace NORSANEX.Events
{
    /// <summary>
    /// One-shot timer on the owner's dispatcher. DelayEvent (re)starts it and keeps the event
    /// args; when the delay passes without a Reset, the callback runs with this delayer.
    /// </summary>
    public class EventDelayer
    {
        private readonly DispatcherTimer _Timer;
        private readonly Action<EventDelayer> _Callback;

        public EventDelayer(DispatcherObject owner, Action<EventDelayer> callback, int delayMilliseconds)
        {
            _Callback = callback;
            _Timer = new DispatcherTimer(DispatcherPriority.Input, owner.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(delayMilliseconds),
            };
            _Timer.Tick += _Timer_Tick;
        }

        public object LastEventArgs { get; private set; }

        public bool IsRunning => _Timer.IsEnabled;

        public void DelayEvent(object sender, EventArgs e)
        {
            LastEventArgs = e;
            _Timer.Stop();
            _Timer.Start();
        }

        public void Reset()
        {
            _Timer.Stop();
        }

        private void _Timer_Tick(object sender, EventArgs e)
        {
            _Timer.Stop();
            _Callback(this);
        }
    }
}
