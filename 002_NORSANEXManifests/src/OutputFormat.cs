namespace NORSANEX.Manifests
{
    /// <summary>
    /// The two manifest forms: the generic one with the older per-platform version keys, and
    /// this program's own, which adds pfmx_supported_oses (see ThirdPartyManifest).
    /// </summary>
    public enum OutputFormat
    {
        ProfileCreator,
        CydaTra
    }
}
