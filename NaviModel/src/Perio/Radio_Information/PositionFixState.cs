/*
 * Position fix states Received, NotReceived and NotUsed, numbered 0 to 2.
 */
namespace NaviModel.Perio.Radio_Information
{
    public enum PositionFixState
    {
        Received,
        NotReceived,
        NotUsed
    }
}
