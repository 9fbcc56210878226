namespace NORSANEX.Traits
{
    /// <summary>
    /// Lists that implement this get the mouse handling of TraitListBoxMouseEvents. They keep the
    /// trait bag in a non-public read-write property named _TraitListBoxMouseEventsTraitBag.
    /// </summary>
    public interface ITraitListBoxMouseEvents : ITraitSource
    {
    }
}
