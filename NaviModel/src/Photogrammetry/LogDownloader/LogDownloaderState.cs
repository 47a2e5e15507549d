/*
 * Downloader states from Idle (0) to Cancelled (4), each with a display text. The two downloading
 * states display as "Fetching in progress" and "Fetching success", so their shown wording differs
 * from the member names.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel.Photogrammetry.LogDownloader
{
    public enum LogDownloaderState
    {
        [FriendlyName("Idle")]
        Idle,
        [FriendlyName("Fetching in progress")]
        DownloadingInProgress,
        [FriendlyName("Fetching success")]
        DownloadingSuccess,
        [FriendlyName("Failed")]
        Failed,
        [FriendlyName("Cancelled")]
        Cancelled
    }
}
