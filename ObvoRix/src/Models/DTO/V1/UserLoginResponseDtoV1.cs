/*
 * Deserializes the JSON found in the login response's "user-context" header; the "email" key is
 * exposed as UserName.
 */
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    public class UserLoginResponseDtoV1
    {
        [JsonProperty("auth_token")]
        public string AuthToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("userid")]
        public string UserId { get; set; }

        [JsonProperty("email")]
        public string UserName { get; set; }
    }
}
