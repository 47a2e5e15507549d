/*
 * A plain value holding the Z sign and the XY and Z unit-to-metre factors that an import prompt
 * returns.
 */
namespace NaviModel
{
    public struct SourceImportInfo
    {
        public double zOrientationScale;
        public double xyScale;
        public double zScale;

        public SourceImportInfo(double zOrientationScale, double xyScale, double zScale)
        {
            this.zOrientationScale = zOrientationScale;
            this.xyScale = xyScale;
            this.zScale = zScale;
        }
    }
}
