/*
 * Mirrors the JSON reply describing the signed-in user. Status strings surround an "items" object
 * that holds account flags, names, email, group, organisation and role lists, ids, and a nested
 * preferences object. UserServiceV1 reads this through GetUserInfoAsync and copies it into
 * UserInfoDomain.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    public class UserDataResponseDtoV1
    {
        [JsonProperty("applicationStatus")]
        public string ApplicationStatus { get; set; }

        /// <summary>
        /// Here "items" is one object rather than a list; UserServiceV1 dereferences it without a
        /// null check, so a reply lacking it throws during mapping.
        /// </summary>
        [JsonProperty("items")]
        public UserDataDtoV1 Items { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class UserDataDtoV1
    {
        /// <summary>
        /// Boolean flags absent from the JSON read as false.
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("groups")]
        public List<string> Groups { get; set; }

        [JsonProperty("logged_in")]
        public bool LoggedIn { get; set; }

        [JsonProperty("nick_name")]
        public string NickName { get; set; }

        [JsonProperty("organizations")]
        public List<string> Organizations { get; set; }

        [JsonProperty("preferences")]
        public UserDataPreferencesDtoV1 Preferences { get; set; }

        [JsonProperty("private")]
        public bool Private { get; set; }

        [JsonProperty("roles")]
        public List<string> Roles { get; set; }

        [JsonProperty("terrain_id")]
        public string TerrainID { get; set; }

        [JsonProperty("userid")]
        public string UserID { get; set; }
    }

    public class UserDataPreferencesDtoV1
    {
        /// <summary>
        /// Hyphenated JSON keys cannot be C# identifiers, so the attribute carries the exact key
        /// while the property uses PascalCase.
        /// </summary>
        [JsonProperty("area-system-preferences-units")]
        public string AreaSystemPreferencesUnits { get; set; }

        [JsonProperty("distance-system-preferences-units")]
        public string DistanceSystemPreferencesUnits { get; set; }
    }
}
