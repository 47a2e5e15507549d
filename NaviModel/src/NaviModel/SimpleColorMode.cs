namespace NaviModel
{
    /// <summary>Palette names of the survey colour modes (the default palette cycle of DataModel: Shire, Moria, Bronze).</summary>
    public enum SimpleColorMode
    {
        Shire,
        Moria,
        Bronze,
    }
}
