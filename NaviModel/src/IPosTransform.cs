/*
 * Transforms a metre position into three output numbers, or formats it as three output strings.
 */
namespace NaviModel
{
    public interface IPosTransform
    {
        void transform(double x_m, double y_m, double z_m, out double ox, out double oy, out double oz);
        void format(double x_m, double y_m, double z_m, out string x1, out string y1, out string z1);
    }
}
