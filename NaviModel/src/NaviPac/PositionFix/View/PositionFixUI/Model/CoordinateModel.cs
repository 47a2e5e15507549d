/*
 * Plain data holder pairing a 3D position with an identifier string and a display label.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviPac.PositionFix.View.PositionFixUI.Model
{
    public class CoordinateModel
    {
        public EVector3D Position { get; set; }
        public string Id { get; set; }
        public string Label { get; set; }
    }
}
