/*
 * Contract that turns one point's attribute array into a text element.
 */
namespace NaviModel.Pointcloud.Exporters
{
    public interface IFormatter
    {
        string WriteElement(double[] attributeArray);
    }
}
