/*
 * Exposes a scale factor and a depth-map flag, and applies extra default-map scaling.
 */
namespace NaviModel.DTM.Exporters
{
    public interface ISurfaceScaling
    {
        double ScaleFactor { get; }

        bool IsDepthMap { get; }
        void ScaleDefaultMapScaling(double additionalScaling);
    }
}
