/*
 * Reads the refresh-token reply, whose single "items" object holds the new auth and refresh tokens
 * plus the email.
 */
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    public class RefreshTokenResponseDtoV1
    {
        [JsonProperty("items")]
        public RefreshTokenItemDtoV1 Items { get; set; }
    }

    public class RefreshTokenItemDtoV1
    {
        [JsonProperty("auth_token")]
        public string AuthToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
