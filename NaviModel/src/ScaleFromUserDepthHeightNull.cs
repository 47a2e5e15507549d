/*
 * A fallback scaler that asks nothing and reports orientation, XY and Z scales of 1.
 */
namespace NaviModel
{
    class ScaleFromUserDepthHeightNull : IScaleFromUser
    {
        public SourceImportInfo GetUserImportInfo()
        {
            return new SourceImportInfo(1d, 1d, 1d);
        }
    }
}
