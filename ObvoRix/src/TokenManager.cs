/*
 * Holds the current access and refresh tokens and the access token's expiry behind one lock,
 * replacing them together on each successful refresh. Callers poll IsAccessTokenValid, and
 * TokenUpdatedWhileWeWereWaiting lets a caller that queued behind another refresh skip its own.
 */
using ObvoRix.Configuration;
using ObvoRix.Models.Domain;
using System;
using System.Security.Cryptography;

public class TokenManager
{
    private TokenContainerDomain? _tokenContainer;
    private string? _accessToken;
    private string? _refreshToken;
    /// <summary>
    /// MinValue makes IsAccessTokenValid false until the first UpdateTokens call.
    /// </summary>
    private DateTime _accessTokenExpiration_Utc;
    private DateTime _lastSuccessfulRefresh_Utc;
    private readonly int _tokenExpirationMinutes;
    /// <summary>
    /// Every read and write of the token fields takes this lock, so a reader never sees a new
    /// access token paired with an old expiry.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Constructs a TokenManager with thread-safe property access
    /// </summary>
    public TokenManager(TokenManagerConfig config)
    {
        if(config.TokenExpirationMinutes <= 0)
        {
            throw new ArgumentException("Token expiration time must be a positive value.");
        }

        this._tokenExpirationMinutes = config.TokenExpirationMinutes;

        // Explicitly initialize timestamps to minimum values
        this._accessTokenExpiration_Utc = DateTime.MinValue;
        this._lastSuccessfulRefresh_Utc = DateTime.MinValue;

        _tokenContainer = null;
    }


    /// <summary>
    /// Gets the current access token
    /// </summary>
    public string? AccessToken
    {
        get
        {
            lock(_lock)
            {
                return _accessToken;
            }
        }
    }

    /// <summary>
    /// Gets the current refresh token
    /// </summary>
    public string? RefreshToken
    {
        get
        {
            lock(_lock)
            {
                return _refreshToken;
            }
        }
    }

    /// <summary>
    /// The caller passes the time it started waiting. For example, a caller waiting from 10:00:00
    /// gets true if a refresh finished at 10:00:02, and can reuse that token instead of refreshing
    /// again.
    /// </summary>
    public bool TokenUpdatedWhileWeWereWaiting(DateTime waitingSince_Utc)
    {
        lock(_lock)
        {
            return _lastSuccessfulRefresh_Utc >= waitingSince_Utc;
        }
    }

    public bool IsAccessTokenValid()
    {
        lock(_lock)
        {
            // No clock-skew margin is applied, so the token counts as invalid only at or after the
            // exact expiry instant.
            return DateTime.UtcNow < _accessTokenExpiration_Utc;
        }
    }

    /// <summary>
    /// Updates the token states with thread-safe synchronization. 
    /// </summary>
    /// <param name="tokenContainerInput">The container that holds the token, refreshtoken and expiration timestamp</param>
    public void UpdateTokens(TokenContainerDomain tokenContainerInput)
    {
        TokenContainerDomain tokenContainer = tokenContainerInput.DeepCopy();

        if(tokenContainer == null)
        {
            throw new ArgumentNullException(nameof(tokenContainer), "Token container cannot be null.");
        }
        if(string.IsNullOrEmpty(tokenContainer.Token))
        {
            throw new ArgumentNullException(nameof(tokenContainer.Token), "Access token cannot be null or empty.");
        }
        if(string.IsNullOrEmpty(tokenContainer.RefreshToken))
        {
            throw new ArgumentNullException(nameof(tokenContainer.RefreshToken), "Refresh token cannot be null or empty.");
        }
        // The expiry must be present and not the default value, otherwise the token would look
        // expired immediately.
        if(tokenContainer.TokenExpiration == null || tokenContainer.TokenExpiration.Value == DateTime.MinValue)
        {
            throw new ArgumentNullException(nameof(tokenContainer.TokenExpiration), "Invalid token expiration timestamp");
        }

        // Validation happens outside the lock, and only the assignments run under it, so all five
        // fields change as one step for readers.
        lock(_lock)
        {
            _tokenContainer = tokenContainer;
            _accessToken = _tokenContainer.Token;
            _refreshToken = _tokenContainer.RefreshToken;
            _accessTokenExpiration_Utc = _tokenContainer.TokenExpiration.Value;
            // The refresh time is the local UTC clock at update, not the token's issued-at time.
            // TokenUpdatedWhileWeWereWaiting compares against this value.
            _lastSuccessfulRefresh_Utc = DateTime.UtcNow;
        }
    }
}
