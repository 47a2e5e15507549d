/*
 * Connection contract that sends raw bytes or a status with a response, reports its state, and
 * adds its commands to an ActionEater.
 */
namespace NaviModel
{
    public interface IConnection
    {
        void sendMessage(byte[] data);
        string getStatus();
        bool isConnected();
        void close();
        object getMessage();
        void SendMessage(RequestStatus status, object response);
        void getCommands(ActionEater ae);
    }
}
