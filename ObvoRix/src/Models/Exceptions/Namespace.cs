// JwtHelper names this namespace; no type of it is used yet.
namespace ObvoRix.Models.Exceptions
{
}
