/*
 * Reads the reply listing a user's surveys: status strings and an "items" list whose entries each
 * hold a "surveys" array of UserSurveyDtoV1 records.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    public class UserSurveyDataResponseDtoV1
    {
        [JsonProperty("applicationStatus")]
        public string ApplicationStatus { get; set; }

        [JsonProperty("items")]
        public List<UserSurveyDataItemDtoV1> Items { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class UserSurveyDataItemDtoV1
    {
        [JsonProperty("surveys")]
        public List<UserSurveyDtoV1> Surveys { get; set; }
    }
}
