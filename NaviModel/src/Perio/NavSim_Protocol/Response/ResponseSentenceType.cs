/*
 * The two response sentence kinds, Response (0) and Status (1).
 */
namespace NaviModel.Perio.NavSim_Protocol.Response
{
    public enum ResponseSentenceType
    {
        Response,
        Status
    }
}
