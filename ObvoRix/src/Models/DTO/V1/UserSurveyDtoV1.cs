/*
 * Survey entry that Newtonsoft.Json fills from the survey listing, with JsonProperty mapping the
 * camelCase wire names; FileSystemServiceV1 copies each field into a SurveyDomain.
 */
using Newtonsoft.Json;
namespace ObvoRix.Models.DTO.V1
{
    /// <summary>
    /// One survey in the user's survey list.
    /// </summary>
    public class UserSurveyDtoV1
    {
        [JsonProperty("surveyUuid")]
        public string SurveyUUID { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("private")]
        public bool Private { get; set; }
        /// <summary>
        /// EPSG codes are kept as strings, exactly as received.
        /// </summary>
        [JsonProperty("mainEpsg")]
        public string MainEPSG { get; set; }
        [JsonProperty("verticalEpsg")]
        public string VerticalEPSG { get; set; }
    }
}
