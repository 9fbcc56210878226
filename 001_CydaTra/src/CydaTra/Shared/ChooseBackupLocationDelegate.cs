namespace CydaTra.Shared
{
    /// <summary>
    /// Told each time the chooser selects a location, and whether its volume is mounted.
    /// </summary>
    public interface ChooseBackupLocationDelegate
    {
        void ControllerDidChooseLocation(ChooseBackupLocationViewController controller, bool mounted);
    }
}
