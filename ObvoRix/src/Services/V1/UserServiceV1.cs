/*
 * Fetches the current user's profile from the v1 API and turns it into UserInfoDomain.
 * GetUserInfoAsync sends an authenticated GET through the security service, throws on a
 * non-success status, deserializes the body into UserDataResponseDtoV1, and passes it to a static
 * mapper that copies each field.
 */
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using ObvoRix.Models.DTO.V1;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ObvoRix.Services.V1
{
    public class UserServiceV1 : IUserServiceStrategy
    {
        private readonly ISecurityServiceStrategy _authService;
        private string _currentUserInfoEndpoint;

        public UserServiceV1(ISecurityServiceStrategy authService)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));

            _currentUserInfoEndpoint = "/users/me";
        }

        public async Task<UserInfoDomain> GetUserInfoAsync()
        {
            // The security service adds the bearer header and refreshes the token before the call
            // or after a 401, and a failed refresh surfaces as UnauthorizedAccessException.
            var response = await _authService.SendAuthenticatedGetRequestAsync(_currentUserInfoEndpoint);
            // Non-2xx statuses throw HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();

            // Malformed JSON throws here, and an empty body yields null, which makes the mapper
            // throw.
            var responseDto = JsonConvert.DeserializeObject<UserDataResponseDtoV1>(await response.Content.ReadAsStringAsync());
            return MapToUserInfoDomain(responseDto);
        }

        /// <summary>
        /// Maps data transfer object of type <see cref="UserDataResponseDtoV1"/> to a domain model of type <see cref="UserInfoDomain"/>.
        /// </summary>
        /// <param name="userDataResponse">The data transfer object of type <see cref="UserDataResponseDtoV1"/> to map from.</param>
        /// <returns>A <see cref="UserInfoDomain"/> object representing the data from the data transfer object.</returns>
        private static UserInfoDomain MapToUserInfoDomain(UserDataResponseDtoV1 userDataResponse)
        {
            // Items and Items.Preferences are read without null checks, so a body missing either
            // throws NullReferenceException. The list properties are assigned as the same List
            // instances, so changes through the domain object show in the DTO.
            return new UserInfoDomain
            {
                Email = userDataResponse.Items.Email,
                FullName = userDataResponse.Items.FullName,
                Groups = userDataResponse.Items.Groups,
                NickName = userDataResponse.Items.NickName,
                Organizations = userDataResponse.Items.Organizations,
                Preferences = new UserPreferencesDomain
                {
                    AreaSystemPreferencesUnits = userDataResponse.Items.Preferences.AreaSystemPreferencesUnits,
                    DistanceSystemPreferencesUnits = userDataResponse.Items.Preferences.DistanceSystemPreferencesUnits
                },
                Private = userDataResponse.Items.Private,
                Roles = userDataResponse.Items.Roles,
                TerrainID = userDataResponse.Items.TerrainID,
                UserID = userDataResponse.Items.UserID,
                Active = userDataResponse.Items.Active,
                LoggedIn = userDataResponse.Items.LoggedIn
            };
        }
    }
}
