/*
 * Routes an incoming sentence by the text before its first comma: a $VATONRETVAL header yields a
 * response object, $VATONSELFDIAG yields a status object, and any other header yields null, so
 * callers must check the result for null.
 */
namespace NaviModel.Perio.NavSim_Protocol.Response
{
    public static class NavSimResponseParser
    {
        private const string NavSimResponseHeader = "$VATONRETVAL";
        private const string NavSimStatusHeader = "$VATONSELFDIAG";
        private const char NavSimDelimiter = ',';

        public static INavSimResponseSentence Parse(string sentence)
        {
            // With no comma, IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int delimiterIndex = sentence.IndexOf(NavSimDelimiter);

            string navSimHeader = sentence.Substring(0, delimiterIndex);
            string dataSentence = sentence.Substring(delimiterIndex + 1);

            switch(navSimHeader)
            {
                case NavSimResponseHeader:
                    return new NavSimResponseSentence(dataSentence);

                case NavSimStatusHeader:
                    return new NavSimStatusSentence(dataSentence);

                default:
                    return null;
            }
        }
    }
}
