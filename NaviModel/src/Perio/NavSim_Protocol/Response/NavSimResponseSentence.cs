/*
 * Reads the numeric return value of a $VATONRETVAL response, taking only the text before '*' so
 * the checksum is ignored.
 */
using NaviModel.Perio.Network_communication.Connection_Events;

namespace NaviModel.Perio.NavSim_Protocol.Response
{
    internal class NavSimResponseSentence : INavSimResponseSentence
    {
        public ResponseType Response;
        public ResponseSentenceType Type { get; set; }

        public NavSimResponseSentence(string sentence)
        {
            Type = ResponseSentenceType.Response;

            // A failed parse leaves 0. Values above UnknownError are clamped to it, and negative
            // values are cast unchanged.
            int.TryParse(sentence.Split('*')[0], out int intVal);

            if (intVal > (int)ResponseType.UnknownError)
            {
                Response = ResponseType.UnknownError;
            }
            else
            {
                Response = (ResponseType)intVal;
            }

        }
    }
}
