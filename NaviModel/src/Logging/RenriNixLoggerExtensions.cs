/*
 * Registers a RenriNixLoggerProvider on a logging builder from default settings, from settings
 * edited by a callback, or from a ready configuration object; the first two build a fresh
 * configuration and all end in the third overload.
 */
using Microsoft.Extensions.Logging;
using System;

namespace NaviModel.Logging
{
    public static class RenriNixLoggerExtensions
    {
        public static ILoggingBuilder AddRenriNixLogger(this ILoggingBuilder builder)
        {
            return builder.AddRenriNixLogger(new RenriNixLoggerConfiguration());
        }

        public static ILoggingBuilder AddRenriNixLogger(this ILoggingBuilder builder, Action<RenriNixLoggerConfiguration> configure)
        {
            var config = new RenriNixLoggerConfiguration();
            configure(config); //lets the user set the config through .AddRenriNixLogger(x => x.LogLevel = LogLevel.Debug);
            return builder.AddRenriNixLogger(config);
        }

        public static ILoggingBuilder AddRenriNixLogger(this ILoggingBuilder builder, RenriNixLoggerConfiguration config)
        {
            // Returns the same builder so registration calls can be chained.
            builder.AddProvider(new RenriNixLoggerProvider(config));
            return builder;
        }
    }
}
