/*
 * Plain data holders for a user's profile and unit preferences, returned by
 * IUserServiceStrategy.GetUserInfoAsync and carrying no behaviour. The list properties have no
 * initializer, so they stay null until they are assigned.
 */
using System.Collections.Generic;

namespace ObvoRix.Models.Domain
{
    public class UserInfoDomain
    {
        public string Email { get; set; }
        public string FullName { get; set; }
        public List<string> Groups { get; set; }
        public string NickName { get; set; }
        public List<string> Organizations { get; set; }
        public UserPreferencesDomain Preferences { get; set; }
        public bool Private { get; set; }
        public List<string> Roles { get; set; }
        public string TerrainID { get; set; }
        public string UserID { get; set; }
        public bool Active { get; set; }
        public bool LoggedIn { get; set; }
    }

    /// <summary>
    /// Unit-system choices are held as plain strings.
    /// </summary>
    public class UserPreferencesDomain
    {
        public string AreaSystemPreferencesUnits { get; set; }
        public string DistanceSystemPreferencesUnits { get; set; }
    }
}
