namespace NORSANEX.Manifests
{
    /// <summary>
    /// Settings handed down from a manifest element to its payload keys while the YAML converter
    /// walks them. The converter hands none down yet, so it carries no members.
    /// </summary>
    public struct CascadingManifestSettings
    {
    }
}
