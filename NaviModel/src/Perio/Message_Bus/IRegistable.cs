/*
 * Contract for anything that accepts BasePerioMessage messages through ConsumeMessage.
 */
namespace NaviModel.Perio.Message_Bus
{
    internal interface IRegistable
    {
        void ConsumeMessage(BasePerioMessage message);
    }
}
