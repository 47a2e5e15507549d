using System;
using System.Collections.Generic;

namespace ObvoRix.Configuration
{
    /// <summary>
    /// The site, the API version to use and the versions this client supports; ApiVersionService
    /// checks them.
    /// </summary>
    public class ApiVersionServiceConfig
    {
        public readonly Uri siteUrl;
        public readonly string currentVersion;
        public readonly List<string> supportedVersions;

        public ApiVersionServiceConfig(Uri siteUrl, string currentVersion, List<string> supportedVersions)
        {
            this.siteUrl = siteUrl;
            this.currentVersion = currentVersion;
            this.supportedVersions = supportedVersions;
        }
    }
}
