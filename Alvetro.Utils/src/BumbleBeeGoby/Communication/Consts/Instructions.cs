/*
 * Command codes 0 to 8 in a byte-based enum, so each one fits in a single byte.
 */
namespace Alvetro.Utils.BumbleBeeGoby.Communication.Consts
{
    public enum Instructions : byte
    {
        Cancel = 0,
        EndConnection = 1,
        EndSend = 2,
        QueenAccept = 3,
        QueenRequest = 4,
        TaskImpossible = 5,
        WorkerDone = 6,
        WorkerReady = 7,
        WorkableTaskLimit = 8
    }
}
