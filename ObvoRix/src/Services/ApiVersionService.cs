/*
 * Checks an API version configuration at construction and builds versioned endpoint URLs of the
 * form base/api/version/relative. Construction throws on any invalid part of the config, so a live
 * instance always holds a well-formed current version that appears in its supported list.
 */
using ObvoRix.Configuration;
using ObvoRix.Interfaces;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvoRix.Services
{
    public class ApiVersionService : IApiVersionService
    {
        private readonly ApiVersionServiceConfig _config;
        /// <summary>
        /// Accepts "v" followed by digits, optional dot-separated numeric parts and an optional
        /// letter suffix after a hyphen. For example, "v1", "v2.10" and "v1-beta" match, while "1",
        /// "V1", "v1." and "v1-rc1" do not.
        /// </summary>
        private readonly Regex IsSafeVersionRegex = new Regex(@"^(v[0-9]\d*(\.\d+)*(-[a-zA-Z]+)?)$", RegexOptions.Compiled);

        public ApiVersionService(ApiVersionServiceConfig config)
        {
            _config = config;

            // IsConfigValid throws its own exception for each failing check and otherwise returns
            // true.
            if(!IsConfigValid(_config))
            {
                throw new ArgumentException("Invalid config", nameof(config));
            }
        }

        private bool IsConfigValid(ApiVersionServiceConfig config)
        {
            if(config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if(config.siteUrl == null)
            {
                throw new ArgumentNullException(nameof(config.siteUrl));
            }

            if(string.IsNullOrWhiteSpace(config.currentVersion))
            {
                throw new ArgumentNullException(nameof(config.currentVersion));
            }

            if(config.supportedVersions == null)
            {
                throw new ArgumentNullException(nameof(config.supportedVersions));
            }

            // Every supported entry must match the pattern, not just the current one, so one bad
            // entry rejects the whole config.
            foreach(var version in config.supportedVersions)
            {
                if(!IsValidVersionString(version))
                {
                    throw new ArgumentException($"Invalid version format in list of supported versions ", nameof(version));
                }
            }

            if(!IsValidVersionString(config.currentVersion))
            {
                throw new ArgumentException("Invalid version format", nameof(config.currentVersion));
            }

            // The membership test uses exact, case-sensitive string equality.
            if(!config.supportedVersions.Contains(config.currentVersion))
            {
                throw new ArgumentException("Current version is not supported", nameof(config.currentVersion));
            }

            return true;
        }

        public Uri GetFullUrl(string relativeUrl)
        {
            string trimmedBaseUrl = _config.siteUrl.AbsoluteUri.Trim('/');
            string trimmedVersion = _config.currentVersion.Trim('/');
            // A null relativeUrl throws a NullReferenceException here.
            string trimmedRelativeUrl = relativeUrl.Trim('/');

            string redirectTo = $"{trimmedBaseUrl}/api/{trimmedVersion}/{trimmedRelativeUrl}";

            return new Uri(redirectTo);
        }

        public string GetCurrentVersion()
        {
            if(!IsValidVersionString(_config.currentVersion))
            {
                throw new InvalidOperationException("Current version is not valid");
            }
            else
            {
                return _config.currentVersion;
            }
        }

        private bool IsValidVersionString(string version)
        {
            if(string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            return IsSafeVersionRegex.IsMatch(version);
        }
    }
}
