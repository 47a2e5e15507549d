/*
 * Downloader contract where Download takes the local path first and the remote path second, and
 * progress as a double and state can be polled or cancelled.
 */
namespace NaviModel.Photogrammetry.LogDownloader
{
    internal interface ILogDownloader
    {
        void Download(string localPath, string remotePath);
        void Cancel();
        double GetProgress();
        LogDownloaderState GetState();
    }
}
