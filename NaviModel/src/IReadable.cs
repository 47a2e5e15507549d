/*
 * Contract for an object that reads itself from a MessageInterpreter.
 */
namespace NaviModel
{
    public interface IReadable
    {
        void read(MessageInterpreter c);
    }
}
