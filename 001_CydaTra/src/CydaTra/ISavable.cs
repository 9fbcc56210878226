namespace CydaTra
{
    /// <summary>
    /// A settings page with pending edits that can be saved to the device or dropped.
    /// </summary>
    public interface ISavable
    {
        void Save();
        void Reset();
        bool CanLeave();
    }
}
