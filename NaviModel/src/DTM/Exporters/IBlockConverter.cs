/*
 * Applies a conversion to a value array and exposes a scale factor.
 */
namespace NaviModel.DTM.Exporters
{
    public interface IBlockConverter<T>
    {
        void ApplyBlockConversion(T[] xyz);

        double ScaleFactor { get; }
    }
}
