/*
 * Contract for rendering one survey file as points with a given configuration, reporting success
 * as a bool.
 */
using ObvoRix.Models.Domain;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface ISurveyManagementServiceStrategy
    {
        Task<bool> VisualizeFileAsPointsAsync(string surveyUUID, string fileUUID, RenderPointsRequestDomain renderPointsConfig);
    }
}
