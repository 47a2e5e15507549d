/*
 * Fixed port numbers for worker UDP listening, tasks and queen UDP listening.
 */
namespace Alvetro.Utils.BumbleBeeGoby.Communication.Consts
{
    public enum PORT
    {
        WorkerUDPListening = 23579,
        Task = 31415,
        QueenUDPListening = 27182
    };

}
