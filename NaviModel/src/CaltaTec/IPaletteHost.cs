namespace CaltaTec
{
    /// <summary>An object that colours by a palette and can give its legend (PaletteLegendBridge shows the first visible one).</summary>
    public interface IPaletteHost
    {
        PaletteLegend getPaletteLegend();
    }
}
