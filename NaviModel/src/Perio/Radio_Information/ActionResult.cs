/*
 * Outcome of an action, Success, Error or Timeout, numbered 0 to 2 by position.
 */
namespace NaviModel.Perio.Radio_Information
{
    public enum ActionResult
    {
        Success,
        Error,
        Timeout
    }
}
