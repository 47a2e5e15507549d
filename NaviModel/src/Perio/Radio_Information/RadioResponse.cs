/*
 * Radio reply outcome, Success, Error or TimeOut, numbered 0 to 2 by position.
 */
namespace NaviModel.Perio.Radio_Information
{
    public enum RadioResponse
    {
        Success,
        Error,
        TimeOut
    }
}
