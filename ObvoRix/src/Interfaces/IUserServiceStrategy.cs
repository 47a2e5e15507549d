/*
 * Contract for fetching a UserInfoDomain asynchronously, with no arguments.
 */
using ObvoRix.Models.Domain;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface IUserServiceStrategy
    {
        Task<UserInfoDomain> GetUserInfoAsync();
    }
}
