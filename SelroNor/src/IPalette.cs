namespace SelroNor
{
    /// <summary>A colour palette as the colour-range displays read it: its colours as packed ints.</summary>
    public interface IPalette
    {
        int[] getColors();
        int getNumColors();
    }
}
