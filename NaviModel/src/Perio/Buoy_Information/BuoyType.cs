/*
 * Kind of buoy: virtual or synthetic.
 */
namespace NaviModel.Perio.Buoy_Information
{
    public enum BuoyType
    {
        Virtual,
        Synthetic
    }
}
