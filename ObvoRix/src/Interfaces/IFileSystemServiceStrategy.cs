/*
 * Queries for surveys and their files, implemented per API version and created by
 * ApiVersionStrategyFactory; users are found by id, surveys by name or UUID.
 */
using ObvoRix.Models.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface IFileSystemServiceStrategy
    {
        Task<List<SurveyDomain>> ListSurveysByUserAsync(string userId);
        Task<SurveyDomain> UserSurveyPreviewByNameAsync(string userId, string surveyName);
        Task<List<FileDomain>> ListFilesForSurveyAsync(string surveyUUID);
    }
}
