using NORSANEX;

namespace CydaTra.UserInteraction
{
    /// <summary>
    /// Receives the toolkit's screens and hints queued for its device and location scheme ("*" or
    /// empty for any).
    /// </summary>
    public interface IUserInteractionManagerDelegate
    {
        string DeviceID { get; }
        string LocationScheme { get; }
        void ShowScreenData(ScreenData data);
        void ShowHintData(HintData data);
    }
}
