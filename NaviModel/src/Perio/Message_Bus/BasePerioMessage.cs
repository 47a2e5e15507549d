/*
 * Empty abstract base from which the Perio message types derive.
 */
namespace NaviModel.Perio.Message_Bus
{
    public abstract class BasePerioMessage
    {
    }
}
