/*
 * Contract for a response whose settable Type tells a Response sentence from a Status sentence.
 */
namespace NaviModel.Perio.NavSim_Protocol.Response
{
    public interface INavSimResponseSentence
    {
        ResponseSentenceType Type { get; set; }
    }
}
