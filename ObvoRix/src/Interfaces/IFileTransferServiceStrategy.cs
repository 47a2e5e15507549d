/*
 * Uploads and downloads survey files, each reporting success as a bool; ApiVersionStrategyFactory
 * creates the implementation for the current version.
 */
using ObvoRix.Models.Domain;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface IFileTransferServiceStrategy
    {
        Task<bool> UploadFileToSurveyAsync(string surveyUUID, string sourceFilePath, string targetFolder);
        Task<bool> DownloadFileAsync(FileDomain file, string destinationDirectory);
    }
}
