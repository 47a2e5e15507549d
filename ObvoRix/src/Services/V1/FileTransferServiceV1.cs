/*
 * Moves files between local disk and a survey on the server through the authenticated security
 * service. An upload takes two requests in a fixed order. First a JSON POST registers the file's
 * name, target folder and hash, and its response carries the new file id. Then a POST sends the
 * bytes to that id's content endpoint. A download GETs the content endpoint named by a FileDomain
 * and copies the response body into a new local file.
 */
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using ObvoRix.Models.DTO.V1;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ObvoRix.Services.V1
{
    /// <summary>
    /// Uploads a local file into a survey folder and downloads survey files.
    /// </summary>
    public class FileTransferServiceV1 : IFileTransferServiceStrategy
    {
        private readonly ISecurityServiceStrategy _authService;
        private readonly IFileHelper _fileHelper;
        /// <summary>
        /// This is the same listing endpoint FileSystemServiceV1 reads; here it is POSTed to
        /// register an upload.
        /// </summary>
        private readonly string _surveyFilesEndpointTemplate;
        /// <summary>
        /// Upload and download share this endpoint, and both placeholders must be replaced before
        /// use.
        /// </summary>
        private readonly string _fileContentEndpointTemplate;

        public FileTransferServiceV1(ISecurityServiceStrategy authService, IFileHelper fileHelper)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));

            _surveyFilesEndpointTemplate = "/surveys/{surveyUUID}/files";
            _fileContentEndpointTemplate = "/surveys/{surveyUUID}/files/{fileUUID}/content";
        }

        /// <summary>
        /// Registers the file (name, target folder, SHA-256) with the survey, then sends its content
        /// to the file id the server created. False when the server created no file.
        /// </summary>
        public async Task<bool> UploadFileToSurveyAsync(string surveyUUID, string sourceFilePath, string targetFolder)
        {
            // One stream serves both the hash and the upload body, and it is disposed only when
            // the using block ends, after the second request.
            using (var stream = File.OpenRead(sourceFilePath))
            {
                var requestDto = new FileUploadRequestDtoV1
                {
                    Files = new FileUploadRequestDataDtoV1
                    {
                        Files = new List<FileUploadRequestFileInfoDtoV1>
                        {
                            new FileUploadRequestFileInfoDtoV1
                            {
                                // Only the file name goes to the server and targetFolder is sent
                                // as FilePath; OnConflict asks for an existing file to be
                                // overwritten.
                                Name = Path.GetFileName(sourceFilePath),
                                FilePath = targetFolder,
                                Hash = _fileHelper.CalculateHash(stream),
                                OnConflict = "overwrite"
                            }
                        }
                    }
                };

                string filesEndpoint = _surveyFilesEndpointTemplate.Replace("{surveyUUID}", surveyUUID);
                var content = new StringContent(JsonConvert.SerializeObject(requestDto), Encoding.UTF8, "application/json");
                var response = await _authService.SendAuthenticatedPostRequestAsync(filesEndpoint, content);
                // A failed registration throws, so a false result below always means a successful
                // response that created no file.
                response.EnsureSuccessStatusCode();

                var responseDto = JsonConvert.DeserializeObject<FileUploadResponseDtoV1>(await response.Content.ReadAsStringAsync());
                // Only the first creation status across all items is used, since just one file was
                // registered.
                var created = responseDto?.Items?.SelectMany(item => item.FileCreationStatus ?? new List<FileUploadResponseStatusDtoV1>()).FirstOrDefault();
                // With no status or an empty Fid there is no file id to upload to, so the content
                // step is skipped.
                if (created == null || string.IsNullOrEmpty(created.Fid))
                {
                    return false;
                }

                string contentEndpoint = _fileContentEndpointTemplate.Replace("{surveyUUID}", surveyUUID).Replace("{fileUUID}", created.Fid);
                var upload = await _authService.SendAuthenticatedPostRequestAsync(contentEndpoint, new StreamContent(stream));
                // Unlike the first request, the second one reports its status as the return value
                // instead of throwing.
                return upload.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Writes the file's content to destinationDirectory under the file's name.
        /// </summary>
        public async Task<bool> DownloadFileAsync(FileDomain file, string destinationDirectory)
        {
            // This relies on file.SurveyId being set; FileSystemServiceV1 fills it from the
            // requested survey when the server leaves it out.
            string contentEndpoint = _fileContentEndpointTemplate.Replace("{surveyUUID}", file.SurveyId).Replace("{fileUUID}", file.Id);
            var response = await _authService.SendAuthenticatedGetRequestAsync(contentEndpoint);
            response.EnsureSuccessStatusCode();

            // File.Create overwrites an existing file of the same name in destinationDirectory.
            using (var target = File.Create(Path.Combine(destinationDirectory, file.Name)))
            {
                await response.Content.CopyToAsync(target);
            }
            // The method always returns true here, because any failure surfaces as an exception.
            return true;
        }
    }
}
