using System;

namespace CydaTra
{
    /// <summary>
    /// A settings page whose on/off state can change outside the sidebar's refresh; it calls the
    /// callback each time.
    /// </summary>
    public interface ISwitchable
    {
        void OnStatusChanged(Action callback);
    }
}
