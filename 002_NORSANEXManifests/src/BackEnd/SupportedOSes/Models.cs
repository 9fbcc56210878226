namespace NORSANEX.Manifests.BackEnd.SupportedOSes
{
    /// <summary>
    /// The platforms a setting can be supported on, one per member of SupportedOSes. Device is
    /// the iPhone and iPad platform, the only one where supervision and user-approved MDM apply.
    /// </summary>
    public enum Models
    {
        Device,
        Mac,
        TV,
        Vision,
        Watch
    }
}
