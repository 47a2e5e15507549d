/*
 * Contract for a request that reports its command as a name and as a NavSimCommand, and renders
 * itself as sentence text.
 */
namespace NaviModel.Perio.NavSim_Protocol.Request
{
    internal interface INavSimRequestSentence
    {
        string GetCommandName();
        NavSimCommand GetCommand();
        string ToSentence();
    }
}
