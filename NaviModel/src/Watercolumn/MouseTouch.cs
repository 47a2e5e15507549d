/*
 * Holds the mouse-hit point on a fan with its angle in degrees and range in metres.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Watercolumn
{
  class MouseTouch
  {
    public EVector3D p;
    public double angle_deg;
    public double range_m;

    public MouseTouch(EVector3D p, double angle_deg, double range_m)
    {
      this.p = p;
      this.angle_deg = angle_deg;
      this.range_m = range_m;
    }
  }
}
