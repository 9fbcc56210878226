using ViewKit;

namespace CydaTra
{
    /// <summary>
    /// A page of the device settings window: its sidebar title, whether it scrolls, and the
    /// status shown beside its sidebar item.
    /// </summary>
    public interface IDeviceSetting
    {
        string Title { get; set; }
        bool EnableScrolling { get; }
        DisplayableStatus? GetStatus();
    }
}
