namespace ObvoRix.Models.Domain
{
    /// <summary>
    /// Outcome of a login or token refresh; StatusMessage says why it failed.
    /// </summary>
    public class LoginResultDomain
    {
        public bool IsSuccess { get; set; }
        public string StatusMessage { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }

        public static LoginResultDomain SimpleFailureResult(string statusMessage)
        {
            return new LoginResultDomain { IsSuccess = false, StatusMessage = statusMessage };
        }

        public static LoginResultDomain SimpleSuccessResult(string statusMessage)
        {
            return new LoginResultDomain { IsSuccess = true, StatusMessage = statusMessage };
        }
    }
}
