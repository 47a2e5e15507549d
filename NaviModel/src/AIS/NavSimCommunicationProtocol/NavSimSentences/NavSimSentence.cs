/*
 * Abstract base that holds the command name shared by the derived NavSim sentence types.
 */
namespace NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences
{
    public abstract class NavSimSentence
    {
        protected string commandName { get; set; }
        protected NavSimSentence()
        {
        }
    }
}
