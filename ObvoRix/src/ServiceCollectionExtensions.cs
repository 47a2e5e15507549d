/*
 * Registers the library's services in a DI container, all with scoped lifetime. It registers the
 * version configuration, token manager factory, HTTP, JWT and file helpers, and five strategy
 * interfaces. Each strategy is produced per scope by a fresh ApiVersionStrategyFactory built from
 * the scope's provider and IApiVersionService. The resolved version therefore depends on the
 * ApiVersionServiceConfig registered here.
 */
using ObvoRix.Configuration;
using ObvoRix.Factories;
using ObvoRix.Interfaces;
using ObvoRix.Services;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace ObvoRix
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddBrabeNexServices(
            this IServiceCollection services,
            Uri siteUrl,
            int tokenExpirationMinutes,
            string apiVersionToUse = "v1")
        {
            // Only siteUrl is checked here. The version string is validated later, when
            // ApiVersionService is constructed at resolution time, so a bad version fails on first
            // resolve rather than at registration.
            if(siteUrl == null)
            {
                throw new ArgumentNullException(nameof(siteUrl));
            }

            // Register configuration
            services.AddScoped(provider => new ApiVersionServiceConfig(
                siteUrl,
                apiVersionToUse,
                ApiVersionStrategyFactory.GetDefaultSupportedVersions()));

            // Register Token Manager
            services.AddScoped<ITokenManagerFactory>(provider =>
                new TokenManagerFactory(new TokenManagerConfig(tokenExpirationMinutes)));

            // Register core services
            services.AddScoped<ICustomHttpClientFactory, CustomHttpClientFactory>();
            // Resolving this builds ApiVersionService, which throws if apiVersionToUse is
            // malformed or not among the default supported versions.
            services.AddScoped<IApiVersionService, ApiVersionService>();
            services.AddScoped<IHttpClientService, HttpClientService>();
            services.AddScoped<IJwtHelper, JwtHelper>();
            services.AddScoped<IFileHelper, FileHelper>();

            // Register strategies
            RegisterServiceStrategy<ISecurityServiceStrategy>(services, factory => factory.CreateSecurityServiceStrategy());
            // Each call adds a separate scoped registration, so the five strategies each get their
            // own factory instance per scope.
            RegisterServiceStrategy<IUserServiceStrategy>(services, factory => factory.CreateUserServiceStrategy());
            RegisterServiceStrategy<IFileSystemServiceStrategy>(services, factory => factory.CreateFileSystemServiceStrategy());
            RegisterServiceStrategy<IFileTransferServiceStrategy>(services, factory => factory.CreateFileTransferServiceStrategy());
            RegisterServiceStrategy<ISurveyManagementServiceStrategy>(services, factory => factory.CreateSurveyManagementServiceStrategy());

            return services;
        }

        private static void RegisterServiceStrategy<TService>(
            IServiceCollection services,
            Func<ApiVersionStrategyFactory, TService> factoryMethod)
            where TService : class
        {
            // The lambda runs once per scope for TService. It resolves the version service from
            // that same scope and passes the new factory to factoryMethod to pick the concrete
            // strategy.
            services.AddScoped(provider =>
            {
                var versionService = provider.GetRequiredService<IApiVersionService>();
                var strategyFactory = new ApiVersionStrategyFactory(provider, versionService);
                return factoryMethod(strategyFactory);
            });
        }
    }
}
