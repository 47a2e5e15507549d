/*
 * Reads survey and file listings from the server through the authenticated security service. Each
 * call fills an endpoint template with an id, sends a GET, throws on a non-success status, and
 * flattens the nested Items lists of the response DTO into domain objects. A null Items list or a
 * null inner list gives an empty result rather than an exception.
 */
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using ObvoRix.Models.DTO.V1;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObvoRix.Services.V1
{
    /// <summary>
    /// Lists a user's surveys and the files of a survey.
    /// </summary>
    public class FileSystemServiceV1 : IFileSystemServiceStrategy
    {
        /// <summary>
        /// Every request goes through this service; the constructor rejects null.
        /// </summary>
        private readonly ISecurityServiceStrategy _authService;
        private readonly string _userSurveysEndpointTemplate;
        private readonly string _surveyFilesEndpointTemplate;

        public FileSystemServiceV1(ISecurityServiceStrategy authService)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));

            // Placeholders are filled with string.Replace, so userId "42" gives
            // "/users/42/surveys".
            _userSurveysEndpointTemplate = "/users/{userId}/surveys";
            _surveyFilesEndpointTemplate = "/surveys/{surveyUUID}/files";
        }

        public async Task<List<SurveyDomain>> ListSurveysByUserAsync(string userId)
        {
            var response = await _authService.SendAuthenticatedGetRequestAsync(_userSurveysEndpointTemplate.Replace("{userId}", userId));
            // A non-success status throws HttpRequestException here, so callers never get an empty
            // list for a failed request.
            response.EnsureSuccessStatusCode();

            var responseDto = JsonConvert.DeserializeObject<UserSurveyDataResponseDtoV1>(await response.Content.ReadAsStringAsync());
            // Each item's Surveys list is flattened in order, and a null at either level adds
            // nothing.
            return (responseDto?.Items ?? new List<UserSurveyDataItemDtoV1>())
                .SelectMany(item => item.Surveys ?? new List<UserSurveyDtoV1>())
                .Select(s => new SurveyDomain { Id = s.SurveyUUID, Name = s.Name, Private = s.Private, MainEPSG = s.MainEPSG, VerticalEPSG = s.VerticalEPSG })
                .ToList();
        }

        /// <summary>
        /// The user's survey with exactly this name, or null when there is none.
        /// </summary>
        public async Task<SurveyDomain> UserSurveyPreviewByNameAsync(string userId, string surveyName)
        {
            // The match is exact and case-sensitive, and the first listed survey wins when names
            // repeat. Each call fetches the whole list again.
            return (await ListSurveysByUserAsync(userId)).FirstOrDefault(s => s.Name == surveyName);
        }

        public async Task<List<FileDomain>> ListFilesForSurveyAsync(string surveyUUID)
        {
            var response = await _authService.SendAuthenticatedGetRequestAsync(_surveyFilesEndpointTemplate.Replace("{surveyUUID}", surveyUUID));
            response.EnsureSuccessStatusCode();

            var responseDto = JsonConvert.DeserializeObject<FilesInfoResponseDtoV1>(await response.Content.ReadAsStringAsync());
            // A file entry without a SurveyUUID takes the requested one, so
            // FileTransferServiceV1.DownloadFileAsync can always build its content endpoint from
            // SurveyId.
            return (responseDto?.Items ?? new List<FileInfoItemDtoV1>())
                .SelectMany(item => item.FileStatusList ?? new List<FileInfoDtoV1>())
                .Select(f => new FileDomain
                {
                    Id = f.FileUUID,
                    SurveyId = f.SurveyUUID ?? surveyUUID,
                    Name = f.Name,
                    FilePath = f.FilePath,
                    FileSize = f.FileSize,
                    IsVirtualDir = f.IsVirtualDir,
                    Status = f.Status
                })
                .ToList();
        }
    }
}
