/*
 * One point read back from the cleaning model, with its outlier confidence.
 */
namespace NaviModel.PointCleanNet
{
    public class PointCleanNetData
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public float OutlierConfidence { get; set; }
    }
}
