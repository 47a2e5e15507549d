/*
 * Builds each service strategy only if the version service reports "v1" at the moment of the call;
 * any other value makes the call throw NotSupportedException. ActivatorUtilities fills constructor
 * parameters from the provider, so each V1 service needs only its dependencies registered, not
 * itself.
 */
using ObvoRix.Interfaces;
using ObvoRix.Services.V1;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace ObvoRix.Factories
{
    /// <summary>
    /// Creates the service strategies for the API version the version service names, taking their
    /// dependencies from the service provider.
    /// </summary>
    public class ApiVersionStrategyFactory
    {
        private readonly IServiceProvider _provider;
        private readonly IApiVersionService _versionService;

        public ApiVersionStrategyFactory(IServiceProvider provider, IApiVersionService versionService)
        {
            // Null arguments fail here, when the factory is built, not later when a strategy is
            // requested.
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
        }

        public static List<string> GetDefaultSupportedVersions()
        {
            // A new list on every call, so a caller that changes it affects no one else.
            return new List<string> { "v1" };
        }

        public ISecurityServiceStrategy CreateSecurityServiceStrategy() => Create<SecurityServiceV1>();

        public IUserServiceStrategy CreateUserServiceStrategy() => Create<UserServiceV1>();

        public IFileSystemServiceStrategy CreateFileSystemServiceStrategy() => Create<FileSystemServiceV1>();

        public IFileTransferServiceStrategy CreateFileTransferServiceStrategy() => Create<FileTransferServiceV1>();

        public ISurveyManagementServiceStrategy CreateSurveyManagementServiceStrategy() => Create<SurveyManagementServiceV1>();

        private T Create<T>()
        {
            // Read on every call, so a later version change applies to the next strategy created.
            string version = _versionService.GetCurrentVersion();
            if (version != "v1")
            {
                throw new NotSupportedException($"API version {version} is not supported.");
            }

            // Each call returns a new instance; if the provider cannot supply a constructor
            // parameter, CreateInstance throws InvalidOperationException.
            return ActivatorUtilities.CreateInstance<T>(_provider);
        }
    }
}
