/*
 * Reports the current API version, which strategy creation requires to be "v1", and builds URLs.
 */
using System;

namespace ObvoRix.Interfaces
{
    public interface IApiVersionService
    {
        Uri GetFullUrl(string relativeUrl);
        string GetCurrentVersion();
    }
}
