/*
 * Holds two shared buffer sizes, one for messages and one for data.
 */
namespace Alvetro.Utils.BumbleBeeGoby.Communication.Consts
{
    public static class BBGValues
    {
        public static int MESSAGE_BUFFERSIZE = 8;
        public static int DATA_BUFFERSIZE = 1260;
    }
}
